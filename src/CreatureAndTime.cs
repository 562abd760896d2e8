/*
 * Serializable pair holding a creature and a float deltaT value.
 */
using UnityEngine;

[System.Serializable]
public class CreatureAndTime
{
    public Creature creature;
    public float deltaT;
    public CreatureAndTime(Creature c, float t)
    {
        creature = c; deltaT = t;
    }
}

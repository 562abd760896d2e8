/*
 * A weapon whose only change is a larger icon centre offset.
 */
using System;
using UnityEngine;

[Serializable]
public class Polearm : Weapon
{
    public override Vector3 IconCenter()
    {
        return new Vector3(1.8f, 0, 1.8f);
    }
}

/*
 * Kills the activator by taking all its current HP, blaming itself.
 */
using System;
using UnityEngine;

[Serializable]
public class Suicide : MonoBehaviour
{
    public virtual void ActivateEffect(EffectInput input)
    {
        input.activator.LoseHP(input.activator.hp, "suicide", input.activator, Vector3.zero);
    }
}

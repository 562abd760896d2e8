/*
 * Charges the activator the duration of the item type's weapon attack.
 */
using System;
using UnityEngine;

[Serializable]
public class UseItemTime : MonoBehaviour
{
    public virtual void ActivateEffect(EffectInput input)
    {
        input.activator.UseTime(input.itemType.weaponAttack.duration);
    }
}

/*
 * Equip component that adds the item as a cause of the chosen intrinsic on the wearer, then
 * removes that same item on unequip.
 */
using UnityEngine;

[System.Serializable]
public class AddIntrinsicCause : MonoBehaviour {
    public Intrinsic intrinsic;

    public virtual void ActivateEquipEffect(EffectInput input) {
        input.target.intrinsic[(int)intrinsic].AddCause(input.item);
    }

    public virtual void DeactivateEquipEffect(EffectInput input) {
        input.target.intrinsic[(int)intrinsic].RemoveCause(input.item);
    }
}

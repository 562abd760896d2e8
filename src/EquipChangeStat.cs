using UnityEngine;

// Base of the equipment effects that change one stat while the item is worn (EquipIncreaseStat).
public abstract class EquipChangeStat : EffectFunctions
{
    // The change the item makes with the given enchantment, decay and erosion.
    public abstract int ChangeFor(int enchantment, int decay, int erosion);

    // Shows the player the change that a new enchantment, decay or erosion of the worn item made.
    public abstract void ShowEquipChange(EffectInput input);
}

/*
 * Applies an item's bonus to one stat while the item is worn. Equipping adds ChangeFor's amount to
 * that stat's equipmentBonus, and unequipping subtracts the same amount recomputed from the item's
 * current enchantment, decay and erosion. The two only cancel if those numbers are unchanged in
 * between. DoChange re-checks carrying capacity, shows feel messages, and may identify the item
 * for a player. ShowEquipChange reports how far the bonus moved after the item's numbers shifted
 * by input.amounts.
 */
using UnityEngine;

public class EquipIncreaseStat : EquipChangeStat
{
    public StatType stat;
    public int amountExtra;
    public float amountMultiple = 1;

    public override int ChangeFor(int enchantment, int decay, int erosion)
    {
        // When enchantment is zero or below, decay and erosion can only lower amountExtra to zero,
        // and the negative enchantment is then added unclamped. For example, with extra 2,
        // multiple 1, enchantment -3 and decay 1, the result is 1 - 3 = -2. For positive
        // enchantment the whole sum is floored at zero: with enchantment 3 and decay 1 the result
        // is 2 + 2 = 4. The cast truncates toward zero.
        return (int) (enchantment <= 0 ? Mathf.Max(0, amountExtra - (decay + erosion)*amountMultiple) + enchantment*amountMultiple : Mathf.Max(0, amountExtra + (enchantment - decay - erosion)*amountMultiple));
    }

    public override void ActivateEquipEffect(EffectInput input)
    {
        var item = input.item;
        // Deactivate checks the same enchant style, so non-Bonus items neither add nor remove
        // anything.
        if (item.type.enchantStyle != EnchantStyle.Bonus) return;
        int change = ChangeFor((int) item.enchantment, item.decay, item.erosion);
        DoChange(input, change);
        if (input.target.IsPlayer()) item.enchantmentKnown = true;
    }

    public override void DeactivateEquipEffect(EffectInput input)
    {
        var item = input.item;
        if (item.type.enchantStyle != EnchantStyle.Bonus) return;
        int change = -ChangeFor((int) item.enchantment, item.decay, item.erosion);
        DoChange(input, change);
    }

    void DoChange(EffectInput input, int change)
    {
        var stat = input.target.stats[(int) this.stat];
        float oldValue = stat.Value();
        stat.equipmentBonus += change;
        // The reported change is measured on Value() before and after, not taken from change.
        // Messages and the tutorial therefore follow the stat's resulting value.
        float valueChange = stat.Value() - oldValue;

        if (this.stat == StatType.STR || this.stat == StatType.CON)
            input.target.CheckCarryingCapacity();

        if (Player.CanSee(input.target))
        {
            if (valueChange > 0 && !string.IsNullOrEmpty(stat.adjectiveInc)) UI.DoQuickMessage(input.target.IFeel(stat.adjectiveInc) + "!");
            else if (valueChange < 0 && !string.IsNullOrEmpty(stat.adjectiveDec)) UI.DoQuickMessage(input.target.IFeel(stat.adjectiveDec) + "!");
        }

        if (input.target.IsPlayer() && valueChange != 0)
        {
            input.target.GiveStatTutorial(this.stat, valueChange > 0);
            // This relies on StatType order. Rings identify for stats up to and including AC,
            // while helms and gauntlets identify only for stats before AC.
            if (input.item.type.category == ItemCategory.Ring && this.stat <= StatType.AC
                || (input.item.type.category == ItemCategory.Helm && this.stat < StatType.AC)
                || (input.item.type.category == ItemCategory.Gauntlets && this.stat < StatType.AC))
                    input.item.IdentifyTypeAndEnchantment();
            if (this.stat < StatType.None || this.stat == StatType.AC)
                UI.ShowChange(input.target, this.stat.ToString(), (int) valueChange);
        }
    }

    public override void ShowEquipChange(EffectInput input)
    {
        var item = input.item;
        if (!input.target.IsPlayer() || item.type.enchantStyle != EnchantStyle.Bonus) return;
        // This will only really work correctly as long as all stat bonuses are additive
        if (this.stat >= StatType.None && this.stat != StatType.AC) return;
        // amounts holds the deltas of enchantment, decay and erosion in that order. Subtracting
        // them rebuilds the old values: enchantment 2 after a +1 gives old 1, so the shown change
        // is ChangeFor(2) - ChangeFor(1).
        int oldChange = ChangeFor((int) (item.enchantment - input.amounts[0]), item.decay - input.amounts[1], item.erosion - input.amounts[2]);
        int newChange = ChangeFor((int) item.enchantment, item.decay, item.erosion);
        int change = newChange - oldChange;
        if (change != 0)
            UI.ShowChange(input.target, this.stat.ToString(), change);
    }
}

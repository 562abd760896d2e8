/*
 * Adds an "Apply" inventory action for a tool that acts on another item. The action first refuses
 * a charge-style tool with no charges left, and otherwise hands the tool to
 * Player.DoApplyToolToItem. ApplyTo spends one charge from a charge-style tool, then calls
 * HaveEffect on the target.
 */
using System;

[Serializable]
public class ItemModificationTool : Item
{
    public override string[] GetValidInventoryActions(bool userActionsOnly = false)
    {
        return (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), base.GetValidInventoryActions(userActionsOnly), new[] { "Apply" });
    }

    public virtual bool ItemApplicable(Item i)
    {
        // Any item except the tool itself is a valid target.
        return i != this;
    }

    public virtual bool ApplyTo(Item i)
    {
        // Only charge-style tools use enchantment as a charge count; other styles apply without
        // spending anything.
        if (type.enchantStyle == EnchantStyle.Charge)
        {
            if (!(enchantment > 0))
            {
                UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(LabelThe(), " is empty."));
                return false;
            }

            enchantment -= 1;
            // The charge count becomes known at the moment the last charge is spent.
            if (enchantment == 0)
                enchantmentKnown = true;
        }

        HaveEffect(i);
        return true;
    }

    public override bool DoAction(string action, bool giveNegativeFeedback = false)
    {
        if (action == "Apply")
        {
            if (type.enchantStyle == EnchantStyle.Charge && !(enchantment > 0))
            {
                UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(LabelThe(), " is empty."));
                return false;
            }

            Player.DoApplyToolToItem(this);
            return false;
        }

        return base.DoAction(action, giveNegativeFeedback);
    }
}

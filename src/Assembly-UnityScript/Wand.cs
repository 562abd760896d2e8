/*
 * A wand whose enchantment is its charge count. Zapping wields the wand first if needed. For the
 * player it goes through Player.DoZap; for anyone else the wand fires at its owner and is put away
 * again. ChargeBy raises the charge count and counts recharges, and one recharge too many makes
 * the wand explode.
 */
using System;
using UnityEngine;

[Serializable]
public class Wand : Weapon
{
    public override string[] GetValidInventoryActions(bool userActionsOnly = false)
    {
        return (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), base.GetValidInventoryActions(userActionsOnly), !userActionsOnly ? new[] { "Zap", "Charge" } : new[] { "Zap" });
    }

    public override void ChargeBy(Item cause = null)
    {
        var rs = Player.creature.rnd;
        float expect;
        // The target count depends on the charging item's buc. Blessed gets at least enchantment +
        // 2 or + enchantmentExpect, whichever is larger. Cursed gets a roll scaled to a third of
        // enchantmentExpect, with at least +1. Anything else gets a roll up to enchantmentExpect,
        // with at least +2.
        if (cause && cause.buc == BUC.Blessed)
            expect = Mathf.Max(enchantment + 2, enchantment + type.enchantmentExpect);
        else if (cause && cause.buc == BUC.Cursed)
            expect = Mathf.Max(enchantment + rs.d(type.enchantmentExpect / 3 + 1), enchantment + 1);
        else
            expect = Mathf.Max(enchantment + rs.d(type.enchantmentExpect), enchantment + 2);
        // recharges counts before the checks. Example: with maxRecharges 2, the first recharge
        // hums, the second shudders as a warning and the third explodes instead of enchanting.
        recharges += 1;
        if (recharges >= type.maxRecharges)
            UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(LabelThe(), " shudders with magical energy."));
        else
            UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(LabelThe(), " hums with magical energy."));
        if (recharges > type.maxRecharges)
            Explode(cause, false);
        else
            Enchant((int)(expect - enchantment));
    }

    public override bool DoAction(string action, bool giveNegativeFeedback = false)
    {
        var wand = this;
        if (action == "Zap")
        {
            // og records whether the wand was already equipped, so an auto-wielded wand is
            // reported to DoZap or unwielded afterwards.
            bool og = equipped;
            if (!equipped && !wand.DoAction("Wield"))
                return false;
            // An empty wand costs a non-player owner nothing. The player gets a plain message if
            // the charges are known; if not, the player spends half a time unit and learns that
            // the wand is empty.
            if (!(enchantment <= 0))
            {
                if (Player.creature == owner)
                    Player.DoZap(this, !og);
                else
                {
                    ZapOwner();
                    if (!og)
                        wand.DoAction("Unwield");
                }
            }
            else if (Player.creature == owner)
            {
                if (enchantmentKnown)
                    UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(LabelThe(), " is out of charges"));
                else
                {
                    Player.creature.UseTime(.5f);
                    Player.NothingHappens(this);
                    enchantmentKnown = true;
                }
            }

            // Every "Zap" path returns true, except a failed auto-wield.
            return true;
        }

        return base.DoAction(action, giveNegativeFeedback);
    }

    public virtual void ZapOwner()
    {
        if (!(enchantment <= 0))
        {
            // Only a non-player owner that the player can see gets a message.
            if (!owner.IsPlayer() && Player.CanSee(owner))
                UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(owner.I("wield"), " "), LabelA()));
            HaveEffect();
            // Each zap at the owner spends one charge, and only when a charge remains.
            enchantment -= 1;
        }
    }

    public virtual void ZapAt(Vector3 towards)
    {
        if (!(enchantment <= 0))
        {
            HaveEffect(towards);
            // A directed zap likewise spends one charge, and only after an effect.
            enchantment -= 1;
        }
    }
}

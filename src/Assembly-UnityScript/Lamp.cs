/*
 * A lamp whose enchantment is its remaining oil, measured in the same units as the time passed to
 * TimePasses. Mathf.Infinity marks a magic lamp that never drains. While the lamp is equipped in a
 * room without light, it burns oil and gives the owner a carried light. When the oil runs out, it
 * unequips itself. Rubbing spills oil from an ordinary lamp; on a magic lamp, DoRub summons a
 * djinni.
 */
using System;
using UnityEngine;

[Serializable]
public class Lamp : EquipableTool
{
    public virtual bool IsMagic()
    {
        // A magic lamp is recognised only by an enchantment of exactly infinity.
        return enchantment == Mathf.Infinity;
    }

    public override void FirstCreated(Room room)
    {
        base.FirstCreated(room);
        int numLamps = 5;
        // Next(5) returns 0 to 4, so roughly one new lamp in five is magic.
        if (room.rnd.Next(numLamps) == 0)
            enchantment = Mathf.Infinity;
    }

    public override string EquipAdjective()
    {
        // "burning" means the lamp is lighting a dark room; in a lit room it is only "ready".
        return !owner.CurrentRoom().HasLight() ? "burning" : "ready";
    }

    public override void TimePasses(float t)
    {
        Lamp lamp = this;
        if (!equipped)
            return;
        if (!owner.CurrentRoom().HasLight())
        {
            // Oil burns only in a room without light, and only on a lamp that isn't magic.
            if (!IsMagic())
                enchantment -= t;
            if (!(enchantment > 0))
            {
                // enchantment + t is the amount before this tick, so the message fires only on the
                // tick that crosses zero. Example: 0.5 left and t = 1 gives -0.5, and the earlier
                // amount 0.5 is positive, so the message shows; an already empty lamp stays
                // silent.
                if (!(enchantment + t <= 0))
                {
                    enchantmentKnown = true;
                    UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(owner.My(), " lamp runs out of oil."));
                }

                // Clamping to exactly 0 lets OnEquip's == 0 check and the "with no oil" text
                // recognise an empty lamp.
                enchantment = 0;
                lamp.DoAction("Unequip");
            }
            else
                owner.SetCarriedLight(true);
        }
        else
            owner.SetCarriedLight(false);
    }

    public override void OnEquip()
    {
        if (enchantment == 0)
        {
            UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(owner.My(), " lamp has no oil."));
            owner.Unequip(this);
        }
        else
            owner.SetCarriedLight(true);
    }

    public override void OnUnequip()
    {
        owner.SetCarriedLight(false);
    }

    public override string[] GetValidInventoryActions(bool userActionsOnly = false)
    {
        return (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), base.GetValidInventoryActions(userActionsOnly), new[] { "Rub", "Fill" });
    }

    public override string EquipTimeDescription()
    {
        // There are three cases: magic, empty, or the remaining oil shown as a time string.
        return !IsMagic() ? (enchantment <= 0 ? "with no oil" : global::Boo.Lang.Runtime.RuntimeServices.op_Addition(global::Boo.Lang.Runtime.RuntimeServices.op_Addition("with ", Util.TimeString(enchantment)), " of oil")) : "the oil seems to last forever";
    }

    public override bool DoAction(string action, bool giveNegativeFeedback = false)
    {
        if (action == "Rub")
        {
            if (IsMagic())
                DoRub();
            else if (enchantment == 0)
                Player.QuickNothingHappens();
            else
            {
                if (!IsMagic())
                {
                    // Rubbing an ordinary lamp spills 100 units of oil. Example: 60 units becomes
                    // -40, which is clamped to 0 and reported as "all the" oil.
                    enchantment -= 100;
                    if (!(enchantment > 0))
                        enchantment = 0;
                }

                var extra = enchantment != 0 ? String.Empty : "all the ";
                // The owner spills clumsily while fumbling or with DEX below 10; either way
                // Fumble(20) follows.
                if (owner.fumbling.On() || !(owner.DEX.Value() >= 10))
                    UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(global::Boo.Lang.Runtime.RuntimeServices.op_Addition("You clumsily pour ", extra), "oil everywhere."));
                else
                    UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(extra, "oil pours out. What a mess."));

                owner.Fumble(20);
            }

            return true;
        }

        if (action == "Fill")
        {
            Player.DoFillLamp(this);
            return true;
        }

        return base.DoAction(action, giveNegativeFeedback);
    }

    public virtual void DoRub()
    {
        if (IsMagic())
        {
            int ruboption;
            MonsterType djinni = Dungeon.MonsterTypeNamed("djinni");
            // The djinni appears 4 units to whichever side the owner faces.
            Vector3 position = owner.transform.position + new Vector3(owner.IsFacingLeft() ? -4 : 4, 0, 0);
            Creature d = Dungeon.instance.GenerateMonster(position, djinni);
            // If no monster is generated, enchantment is left at infinity, so the lamp stays
            // magic.
            if (d)
            {
                d.FaceDirection(owner.transform.position);
                d.sleep.Set(false);
                d.alert.Set(true);
                // Setting 1000 ends IsMagic, so after one djinni the lamp is an ordinary lamp
                // holding 1000 units of oil.
                enchantment = 1000;

                // p is drawn once. Blessed with p below 0.8 forces the wish, and cursed with p
                // below 0.8 forces hostility. Otherwise each outcome 0..4 is equally likely: a 1/5
                // chance of a wish, 2/5 peaceful, and 2/5 hostile.
                double p = owner.rnd.NextDouble();
                ruboption = owner.rnd.Next(5);
                if (buc == BUC.Blessed && !(p >= 0.8f))
                    ruboption = 0;
                if (buc == BUC.Cursed && !(p >= 0.8f))
                    ruboption = 4;
                switch (ruboption)
                {
                    case 0:
                        d.peace.Set(true);
                        Player.DoWish("Djinni", "\"I am in your debt. I will grant one wish!\"", "That is beyond my power.");
                        break;
                    case 1:
                    case 2:
                        d.peace.Set(true);
                        UI.DoMessage("Djinni", "Thank you for freeing me!");
                        break;
                    case 3:
                    case 4:
                        UI.DoMessage("Djinni", "Fool! You dare disturb my slumber!");
                        break;
                }
            }
            else
                UI.DoQuickMessage("You see a puff of smoke.");
        }
    }
}

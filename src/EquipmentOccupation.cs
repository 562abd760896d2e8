/*
 * Carries out a queued change of equipment one item action per Proceed call. Proceed first lets
 * the base class finish any pending time, then works through four passes in order: equip items of
 * single-slot categories, unequip items sharing a category with a queued equip, unequip everything
 * else, and finally equip the remaining items with a weapon comparison message. Each successful
 * action requests 0.5 time through NeedTime unless the item is a Projectile and returns true so
 * the caller keeps going. When no pass acts, both lists are reset and Proceed returns false;
 * Interrupt also clears both lists.
 */
using System;
using System.Linq;

using UnityEngine;

using Object = UnityEngine.Object;
using Array = UnityScript.Lang.Array;

[Serializable]
public class EquipmentOccupation : Occupation
{
    /// <summary>
    /// Entries are cast to Item on read and removed during iteration as they finish or become
    /// impossible.
    /// </summary>
    public Array equipping;
    public Array unequipping;

    public EquipmentOccupation(Array eq, Array uneq)
    {
        equipping = eq;
        unequipping = uneq;
    }

    public override string Label()
    {
        return "Equipment";
    }

    public override string Description()
    {
        return "Changing equipment...";
    }

    public override void Interrupt(string cause)
    {
        // With nothing queued the interruption is not forwarded to the base class.
        if (equipping.length == 0 && unequipping.length == 0)
            return;

        base.Interrupt(cause);

        equipping = new Array();
        unequipping = new Array();
    }

    public override bool Proceed(Creature creature)
    {
        // True from the base means time from the previous action is still being waited out, so
        // nothing new is attempted.
        if (base.Proceed(creature))
            return true;
        else if (equipping.length == 0 && unequipping.length == 0)
            return false;

        // Remove stuff from the list we are no longer able to wield
        for (int i = 0; i < equipping.length; i++)
        {
            Item item = equipping[i] as Item;

            if (!item || !creature.inventory.Contains(item)) // Can no longer equip this item
            {
                equipping.RemoveAt(i);
                // Stepping back keeps the element that shifted into slot i from being skipped.
                i--;
            }
            else if (creature.monsterType.MaxEquip(item.type.category) == 1)
            {
                // Equip first, then unequip, just in case it's possible to temporarily wield Mjollnir
                if (item.DoAction("Equip"))
                {
                    equipping.Remove(item); // equipping can Interrupt (a tutorial), which empties the lists
                    // Projectiles change without spending time.
                    if (!(item as Projectile))
                        NeedTime(0.5f);
                    return true;
                }
            }
        }

        for (int i = 0; i < unequipping.length; i++)
        {
            Item item = unequipping[i] as Item;

            // An item that is no longer equipped is dropped here, which is how a successful
            // unequip from an earlier call leaves the list, since the unequip passes do not remove
            // it themselves.
            if (!item || !item.equipped || !creature.inventory.Contains(item)) // Can no longer unequip this item
            {
                unequipping.RemoveAt(i);
                i--;
            }
            else
            {
                // This point is reached only after the first pass ran to the end, so every
                // remaining equipping entry is a non-null Item still in the inventory.
                for (int j = 0; j < equipping.length; j++)
                {
                    Item newEquip = equipping[j] as Item;
                    if (item.type.category == newEquip.type.category)
                    {
                        if (item.DoAction("Unequip"))
                        {
                            if (!(item as Projectile))
                                NeedTime(0.5f);
                            return true;
                        }
                    }
                }
            }
        }

        // Finally attempt to simply unequip the rest
        for (int i = 0; i < unequipping.length; i++)
        {
            Item item = unequipping[i] as Item;
            // Both earlier passes completed without returning, so entries here are non-null,
            // equipped and still carried.
            if (item.DoAction("Unequip"))
            {
                if (!(item as Projectile))
                    NeedTime(0.5f);
                return true;
            }
            else if (item.bucKnown && item.buc == BUC.Cursed)
            {
                // No point trying to unequip it; could get stuck in an infinite loop without this
                unequipping.RemoveAt(i);
                i--;
            }
        }

        for (int i = 0; i < equipping.length; i++)
        {
            Item item = equipping[i] as Item;

            if (!item || !creature.inventory.Contains(item)) // Can no longer do this
            {
                equipping.RemoveAt(i);
                i--;
            }
            else
            {
                // Captured before equipping so the new weapon can be compared with the one already
                // held.
                Item oldEquip = creature.FirstEquipped(ItemCategory.Weapon);
                if (item.DoAction("Equip", true))
                {
                    // The tutorial and comparison appear only when the player now holds more than
                    // one weapon.
                    if (item.type.category == ItemCategory.Weapon && Player.creature.CountEquipped(ItemCategory.Weapon) > 1)
                    {
                        UI.GiveTutorial("dualweapon", "When you wield two weapons, they take turns. They are slightly slower unless you have the talent.");

                        if (Player.weaponKnowledge.Value() > 0)
                        {
                            string oldStr = oldEquip.LabelYour();

                            // Two items with the same appearance are told apart by how each is
                            // equipped.
                            if (item.type.appearance.name == oldEquip.type.appearance.name)
                                oldStr = oldEquip.LabelThe() + " " + oldEquip.HowEquipped(true);

                            // The verdict compares DPS: lower, higher or equal.
                            if (item.DPS() < oldEquip.DPS())
                                UI.DoQuickMessage(item.LabelThe() + " seems less dangerous than " + oldStr);
                            else if (item.DPS() > oldEquip.DPS())
                                UI.DoQuickMessage(item.LabelThe() + " seems more dangerous than " + oldStr);
                            else
                                UI.DoQuickMessage(item.LabelThe() + " seems the same as " + oldStr);
                        }
                    }

                    equipping.Remove(item);
                    if (!(item as Projectile))
                        NeedTime(0.5f);
                    return true;
                }
            }
        }

        // Reached only when no pass performed an action, which ends the occupation.
        equipping = new Array();
        unequipping = new Array();
        return false;
    }
}

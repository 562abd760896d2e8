/*
 * Lifts curses from items carried by the effect's target. How many it lifts depends on the
 * blessed, uncursed or cursed status of the triggering item, or on bucDefault when there is no
 * item or ignoreItemBUC is set. Cursed carried items are split into equipped and unequipped lists,
 * and each list is shuffled with the target's random source. A blessed source clears every one of
 * them, an uncursed one clears each equipped item plus random unequipped ones, and a cursed one
 * clears nothing and only reveals itself. With absorb set, the activator pays HP for each curse
 * lifted and may stop early.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class RemoveCurse : MonoBehaviour
{
    public BUC bucDefault;

    public bool ignoreItemBUC;

    public bool absorb;

    public virtual void ActivateEffect(EffectInput input)
    {
        Item item = input.item;
        // A missing item always falls back to bucDefault, since there is no item status to read.
        BUC effectiveBuc = ((bool)item && !this.ignoreItemBUC) ? input.item.buc : this.bucDefault;
        Item[] inventoryItems = input.target.inventory.items;
        Array cursedUnequipped = new Array();
        Array cursedEquipped = new Array();
        foreach (Item carriedItem in inventoryItems)
        {
            if (carriedItem.buc == BUC.Cursed)
            {
                if (carriedItem.equipped)
                {
                    cursedEquipped.Add(carriedItem);
                }
                else
                {
                    cursedUnequipped.Add(carriedItem);
                }
            }
        }
        // Shuffling randomises both which unequipped items are popped below and the order of
        // uncursing, which matters when absorbing stops partway.
        Util.Shuffle(cursedUnequipped, input.target.rnd);
        Util.Shuffle(cursedEquipped, input.target.rnd);
        Array toUncurse = null;
        BUC bucCase = effectiveBuc;
        if (bucCase == BUC.Blessed)
        {
            // Equipped items come first, so an early stop while absorbing still favours them.
            toUncurse = cursedEquipped.Concat(cursedUnequipped, new object[0]);
        }
        else if (bucCase == BUC.Cursed)
        {
            // toUncurse stays null on this path; the block below is skipped for Cursed, so it is
            // never read.
            if ((bool)item)
            {
                input.item.bucKnown = true;
                input.item.IdentifyAfterUse();
                UI.DoQuickMessage(RuntimeServices.op_Addition(input.item.LabelThe(), " removes itself."));
            }
        }
        else
        {
            int num = input.target.rnd.Exp(1, 2, 1, ((System.Array)inventoryItems).Length);
            // Every cursed equipped item is kept regardless of num, and unequipped ones are added
            // only until the list reaches num. For example, with 1 equipped, 4 unequipped and num
            // 3, two are popped, giving 3.
            while (cursedEquipped.length < num && cursedUnequipped.length > 0)
            {
                cursedEquipped.Add(cursedUnequipped.Pop());
            }
            toUncurse = cursedEquipped;
        }
        if (effectiveBuc != BUC.Cursed)
        {
            if (toUncurse.length == 0)
            {
                if (input.target == Player.creature)
                {
                    if ((bool)input.item && !input.item.type.identified)
                    {
                        Player.NothingHappens(input.item);
                    }
                    else
                    {
                        Player.QuickNothingHappens();
                    }
                }
            }
            else
            {
                if ((bool)input.item)
                {
                    input.item.IdentifyAfterUse();
                }
                IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(toUncurse);
                while (enumerator.MoveNext())
                {
                    object current = enumerator.Current;
                    Item cursedItem = current as Item;
                    UnityRuntimeServices.Update(enumerator, current);
                    // The label is taken before the status changes, so the glow message names the
                    // item as it was.
                    string text = cursedItem.LabelX();
                    cursedItem.bucKnown = true;
                    cursedItem.buc = BUC.Uncursed;
                    if (this.absorb)
                    {
                        UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(input.activator.My(), " "), input.activator.PluralVerb("absorb")), " the curse of "), cursedItem.LabelYourNoBuc()));
                        // Example: at 30 HP the first curse costs 20, leaving 10. The next curse
                        // sees 10, loses nothing, adds 5 sickness time and ends the loop. At 15 HP
                        // the activator drops to 1 HP before the same stop.
                        if (input.activator.hp <= 20)
                        {
                            if (input.activator.hp > 10)
                            {
                                input.activator.LoseHP(input.activator.hp - 1, "absorbing a curse", null);
                            }
                            input.activator.sickness.AddTime(5f);
                            break;
                        }
                        input.activator.LoseHP(20f, "absorbing a curse", null);
                    }
                    else
                    {
                        UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(cursedItem.owner.My(), " "), text), " glows briefly."));
                    }
                }
            }
        }
    }
}

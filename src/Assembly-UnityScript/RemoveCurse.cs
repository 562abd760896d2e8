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
        BUC bUC = ((bool)item && !this.ignoreItemBUC) ? input.item.buc : this.bucDefault;
        Item[] array = input.target.inventory.items;
        Array array2 = new Array();
        Array array3 = new Array();
        foreach (Item item2 in array)
        {
            if (item2.buc == BUC.Cursed)
            {
                if (item2.equipped)
                {
                    array3.Add(item2);
                }
                else
                {
                    array2.Add(item2);
                }
            }
        }
        Util.Shuffle(array2, input.target.rnd);
        Util.Shuffle(array3, input.target.rnd);
        Array array5 = null;
        BUC bUC2 = bUC;
        if (bUC2 == BUC.Blessed)
        {
            array5 = array3.Concat(array2, new object[0]);
        }
        else if (bUC2 == BUC.Cursed)
        {
            if ((bool)item)
            {
                input.item.bucKnown = true;
                input.item.IdentifyAfterUse();
                UI.DoQuickMessage(RuntimeServices.op_Addition(input.item.LabelThe(), " removes itself."));
            }
        }
        else
        {
            int num = input.target.rnd.Exp(1, 2, 1, ((System.Array)array).Length);
            while (array3.length < num && array2.length > 0)
            {
                array3.Add(array2.Pop());
            }
            array5 = array3;
        }
        if (bUC != BUC.Cursed)
        {
            if (array5.length == 0)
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
                IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(array5);
                while (enumerator.MoveNext())
                {
                    object current = enumerator.Current;
                    Item item3 = current as Item;
                    UnityRuntimeServices.Update(enumerator, current);
                    string text = item3.LabelX();
                    item3.bucKnown = true;
                    item3.buc = BUC.Uncursed;
                    if (this.absorb)
                    {
                        UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(input.activator.My(), " "), input.activator.PluralVerb("absorb")), " the curse of "), item3.LabelYourNoBuc()));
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
                        UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(item3.owner.My(), " "), text), " glows briefly."));
                    }
                }
            }
        }
    }
}

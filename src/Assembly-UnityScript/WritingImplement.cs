/*
 * A pen-like item whose "Write" action is handled by Player.DoWriteWith. WriteOn polymorphs the
 * target item into type t, insisting first on identified ink when requiresInk is set. The result
 * takes its blessing or curse from the ink and the implement. After a successful write, the ink
 * may dry up and the implement may wear out.
 */
using System;
using UnityEngine;

[Serializable]
public class WritingImplement : Item
{
    /// <summary>
    /// The chance, from 0 to 1, that one writing uses up the implement.
    /// </summary>
    public float wearOutRate;
    public bool requiresInk;

    public WritingImplement()
    {
        wearOutRate = .2f;
        requiresInk = true;
    }

    public override string[] GetValidInventoryActions(bool userActionsOnly = false)
    {
        return (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), base.GetValidInventoryActions(userActionsOnly), new[] { "Write" });
    }

    public virtual void WriteOn(Item it, ItemType t = null, Potion ink = null)
    {
        if (requiresInk)
        {
            if (!ink)
            {
                UI.DoQuickMessage("You have no ink.");
                return;
            }

            // Ink of an unidentified type is treated as no ink.
            if (!ink.type.identified)
            {
                UI.DoQuickMessage("You do not appear to have any ink.");
                return;
            }
        }

        Item product = it.Polymorph(t);
        // When polymorphing yields nothing, WriteOn returns before any ink or wear is spent.
        if (!product)
            return;
        if (Player.CanSee(owner))
            UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(owner.I("write"), " "), product.LabelA()));
        if (requiresInk)
        {
            // Ink and implement each push the status. Blessed ink with a cursed implement cancels,
            // and so does cursed ink with a blessed implement. Otherwise a blessed or cursed side
            // wins, and two uncursed sides change nothing.
            if (ink.buc == BUC.Blessed && buc != BUC.Cursed)
                product.Bless();
            else if (ink.buc == BUC.Cursed && buc != BUC.Blessed)
                product.Curse();
            else if (ink.buc != BUC.Blessed && buc == BUC.Cursed)
                product.Curse();
            else if (ink.buc != BUC.Cursed && buc == BUC.Blessed)
                product.Bless();
            // Each successful writing has a one-in-three chance of using up the ink.
            if (owner.rnd.Next(3) == 0)
            {
                if (Player.CanSee(owner))
                    UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(ink.LabelThe(), " dries up."));
                ink.UseUp();
            }
        }
        else if (buc == BUC.Cursed)
            product.Curse();
        else if (buc == BUC.Blessed)
            product.Bless();
        // NextDouble is in [0,1), so with the default .2 about one writing in five wears the
        // implement out.
        if (!(owner.rnd.NextDouble() > wearOutRate))
        {
            if (Player.CanSee(owner))
                UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(LabelThe(), " wears out."));
            UseUp();
        }
    }

    public override bool DoAction(string action, bool giveNegativeFeedback = false)
    {
        if (action == "Write")
        {
            Player.DoWriteWith(this);
            return true;
        }

        return base.DoAction(action, giveNegativeFeedback);
    }
}

/*
 * Adds "Play" to the instrument's actions, plus "Invoke" when non-user actions are requested. Both
 * actions report the playing, use a quarter unit of the owner's time and call HaveEffect.
 */
using System;

[Serializable]
public class MusicalInstrument : EquipableTool
{
    public override string[] GetValidInventoryActions(bool userActionsOnly = false)
    {
        var validActions = (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), base.GetValidInventoryActions(userActionsOnly), new[] { "Play" });
        if (!userActionsOnly)
            validActions = (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), validActions, new[] { "Invoke" });
        return validActions;
    }

    public override bool DoAction(string action, bool giveNegativeFeedback = false)
    {
        if (action == "Play" || action == "Invoke")
        {
            UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition("You play ", LabelThe()));
            owner.UseTime(.25f);
            HaveEffect();
            return false;
        }

        // Equipping, by the item's verb or "Equip", shows the music tutorial and then still falls
        // through to the base action.
        if (action == verb || action == "Equip")
            UI.GiveTutorialInventory("defmusic", "Play music", UI.input.blow, "Music");

        return base.DoAction(action, giveNegativeFeedback);
    }
}

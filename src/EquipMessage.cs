/*
 * Two item effect components. The first shows the player a titled message when an item is
 * equipped, can identify that item, and does nothing on unequip. The second increments the
 * exercise counter of each of the six stats whose flag is set.
 */
using UnityEngine;

public class EquipMessage : EffectFunctions 
{
    public string title;
    public string youMessage;
    public TextAsset youText;
    public bool identify;

    public override void ActivateEquipEffect(EffectInput input)
    {
        // Only a player wearer gets the message or the identification, so monsters equipping the
        // item stay silent.
        if (!input.activator.IsPlayer()) return;
        
        // Identifies equipment since it still gives info.
        if (identify && input.item) input.item.IdentifyAfterUse();
        
        // The body is youMessage followed by youText passed through Player.CharacterMessage, or
        // youMessage alone when no text asset is assigned.
        UI.DoMessage(title, youMessage + (youText ? Player.CharacterMessage(youText.text) : string.Empty));
    }

    public override void DeactivateEquipEffect(EffectInput input)
    {
    }
}

public class ExerciseStats : EffectFunctions
{
    public bool exerciseSTR;
    public bool exerciseDEX;
    public bool exerciseCON;
    public bool exerciseINT;
    public bool exerciseWIS;
    public bool exerciseCHA;

    public override void ActivateEffect(EffectInput input)
    {
        if (exerciseSTR) input.target.STR.exercise++;
        if (exerciseDEX) input.target.DEX.exercise++;
        if (exerciseCON) input.target.CON.exercise++;
        if (exerciseINT) input.target.INT.exercise++;
        if (exerciseWIS) input.target.WIS.exercise++;
        if (exerciseCHA) input.target.CHA.exercise++;
    }
}

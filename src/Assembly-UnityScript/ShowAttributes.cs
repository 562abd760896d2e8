/*
 * When the player activates it, identifies the used item if there is one, then shows the target's
 * probe information in a message titled with that item's label, or with an empty title.
 */
using System;
using UnityEngine;

[Serializable]
public class ShowAttributes : MonoBehaviour
{
    public virtual void ActivateEffect(EffectInput input)
    {
        if (input.activator.IsPlayer())
        {
            if ((bool)input.item)
            {
                input.item.IdentifyAfterUse();
            }
            string text = input.target.ProbeInfo();
            UI.DoMessage(((bool)input.item) ? input.item.LabelX() : string.Empty, text, input.target);
        }
    }
}

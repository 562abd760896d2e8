/*
 * Teleports every living tame creature within range of the activator into the activator's current
 * room, or shows a message when there are none.
 */
using System;
using UnityEngine;

[Serializable]
public class TeleportTame : MonoBehaviour
{
    public float range = 100f;

    /// <summary>
    /// Used as the range filter, so dead creatures are left out even if still marked tame.
    /// </summary>
    public virtual bool IsTame(Creature c)
    {
        return c.IsAlive() && c.tame.On();
    }

    public virtual void ActivateEffect(EffectInput input)
    {
        Creature[] tameCreatures = input.activator.OthersInRange(this.range, this.IsTame);
        if (tameCreatures.Length == 0)
        {
            UI.DoQuickMessage("It plays a sorrowful tune.");
        }
        else
        {
            int i = 0;
            for (int length = tameCreatures.Length; i < length; i++)
            {
                tameCreatures[i].TeleportTo(input.activator.CurrentRoom());
            }
        }
    }
}

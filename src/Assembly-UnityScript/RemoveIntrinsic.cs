/*
 * Switches off a chosen set of status conditions on the effect's target, each selected by one of
 * the bool fields, and can also cure lycanthropy. It records whether at least one selected
 * condition was on beforehand, and uses that only for messaging. A living target gets the player
 * or monster extra message, or, for the player with nothing removed, a nothing-happens notice when
 * that is enabled.
 */
using System;
using UnityEngine;

[Serializable]
public class RemoveIntrinsic : MonoBehaviour
{
    /// <summary>
    /// Each of these flags selects one condition to clear; conditions whose flag is false are left
    /// untouched.
    /// </summary>
    public bool sickness;

    public bool blindness;

    public bool hallucination;

    public bool confusion;

    public bool paralysis;

    public bool sleep;

    public bool petrification;

    public bool invisibility;

    public bool seeInvisible;

    public bool speed;

    public bool levitation;

    public bool lycanthropy;

    /// <summary>
    /// Shown only when the target is the player, is alive, and at least one selected condition was
    /// on; an empty string shows nothing.
    /// </summary>
    public string extraMessageYou = string.Empty;

    /// <summary>
    /// Same as extraMessageYou, but for any target other than the player.
    /// </summary>
    public string extraMessageMonster = string.Empty;

    /// <summary>
    /// When true, the player gets a nothing-happens notice if no selected condition was on.
    /// </summary>
    public bool nothingHappensIfNothingHappens = false;

    public virtual void ActivateEffect(EffectInput input)
    {
        // Becomes true once any selected condition is found on before being cleared; a cured
        // lycanthropy also sets it.
        bool anyRemoved = false;
        if (sickness)
        {
            // On() is queried only while nothing has been found yet, so after the first hit later
            // conditions are cleared without being checked. Set(false) runs either way, so a
            // selected condition is cleared whether or not it was on.
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.sickness.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.sickness.Set(false, input.item);
        }
        if (blindness)
        {
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.blindness.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.blindness.Set(false, input.item);
        }
        if (hallucination)
        {
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.hallucination.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.hallucination.Set(false, input.item);
        }
        if (confusion)
        {
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.confusion.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.confusion.Set(false, input.item);
        }
        if (paralysis)
        {
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.paralysis.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.paralysis.Set(false, input.item);
        }
        if (sleep)
        {
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.sleep.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.sleep.Set(false, input.item);
        }
        if (petrification)
        {
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.petrification.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.petrification.Set(false, input.item);
        }
        if (invisibility)
        {
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.invisibility.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.invisibility.Set(false, input.item);
        }
        if (seeInvisible)
        {
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.seeInvisible.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.seeInvisible.Set(false, input.item);
        }
        if (speed)
        {
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.speed.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.speed.Set(false, input.item);
        }
        if (levitation)
        {
            bool anyRemovedNow = anyRemoved;
            if (!anyRemoved)
            {
                anyRemovedNow = input.target.levitation.On();
            }
            anyRemoved = anyRemovedNow;
            input.target.levitation.Set(false, input.item);
        }
        // Lycanthropy counts as removed only when the target actually has a type, so an unaffected
        // target does not trigger the messages.
        if (lycanthropy && input.target.LycanthropyType() != null)
        {
            anyRemoved = true;
            input.target.SetLycanthropy(null);
        }
        // A dead target gets no message of any kind, even when conditions were cleared.
        if (input.target.IsAlive())
        {
            if (anyRemoved)
            {
                if (input.target == Player.creature)
                {
                    if (!string.IsNullOrEmpty(extraMessageYou))
                    {
                        UI.DoQuickMessage(extraMessageYou);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(extraMessageMonster))
                    {
                        UI.DoQuickMessage(extraMessageMonster);
                    }
                }
            }
            else if (input.target == Player.creature && nothingHappensIfNothingHappens)
            {
                // Reached only for the player, when no selected condition was on and the flag
                // allows it; other targets get no notice.
                Player.NothingHappens(input.item);
            }
        }
    }
}

/*
 * Makes the activator stick to its target for a dice-rolled time, using message verbs set per
 * instance.
 */
using System;
using UnityEngine;

[Serializable]
public class Sticky : MonoBehaviour
{
    public string verbStick = "stick to";

    public string verbSticks = "sticks to";

    public string verbStuck = "stuck to";

    public string verbRelease = "release";

    public string verbReleases = "releases";

    public string timeDice = "1d4";

    public virtual void ActivateEffect(EffectInput input)
    {
        // An activator that is already stuck does nothing and shows no message.
        if (input.activator.Stuck())
        {
            return;
        }
        Vector3 vector = input.activator.transform.position - input.target.transform.position;
        // Sticks when the vertical offset is under 0.2, which also avoids dividing by a near-zero
        // y, or when |x|/|y| exceeds 3. E.g. x 2, y 0.5 gives 4 and sticks; x 1, y 0.5 gives 2 and
        // fails.
        if (Mathf.Abs(vector.y) < 0.2f || !(Mathf.Abs(vector.x) / Mathf.Abs(vector.y) <= 3f))
        {
            UI.DoQuickMessage(input.activator.I() + " " + input.activator.PluralVerb(this.verbStick, this.verbSticks) + " " + input.target.I());
            input.activator.StickTo(input.target, (float)input.activator.rnd.Dice(this.timeDice), this.verbStuck, input.activator.PluralVerb(this.verbRelease, this.verbReleases));
        }
        else
        {
            UI.DoQuickMessage(input.activator.I() + input.activator.PluralVerb(" fail") + " to " + this.verbStick + " " + input.target.I());
        }
    }
}

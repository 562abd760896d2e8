/*
 * Tracks whether one intrinsic is active on a creature from three sources: a permanent flag, a
 * countdown timer and a count of extrinsic causes such as items. The intrinsic is on while any
 * source is present. Most mutators compare the on state before and after a change and report it
 * through the creature's GainedIntrinsic or LostIntrinsic. For the four intrinsics picked out by
 * RelevantTotal, the code also reports changes that leave the intrinsic on. The silent setters
 * skip these reports, and Deserialize only restores the visual.
 */
using UnityEngine;

[System.Serializable]
public class IntrinsicState : NoBoolean
{
    public IntrinsicState(Creature who, Intrinsic i)
    {
        creature = who;
        intrinsic = i;
    }

    public virtual bool Off()
    {
        return !On();
    }

    public virtual bool On()
    {
        if (intrinsically || timeRemaining > 0)
        {
            return true;
        }

        if (extrinsicCauses > 0)
        {
            return true;
        }

        return false;
    }

    public virtual int Total()
    {
        // Counts active sources, so a permanent flag plus two causes gives 3.
        return (intrinsically ? 1 : 0) + ((timeRemaining > 0) ? 1 : 0) + extrinsicCauses;
    }

    public virtual int Total_Protection()
    {
        // The permanent flag and a running timer weigh 3 each, so flag, timer and one cause give
        // 7.
        return (intrinsically ? 3 : 0) + ((timeRemaining > 0) ? 3 : 0) + extrinsicCauses;
    }

    /// <summary>
    /// Speed, Burden, FoodConsumption and Protection are the intrinsics whose amount, not just on
    /// or off, is reported.
    /// </summary>
    public virtual bool RelevantTotal()
    {
        if (intrinsic == Intrinsic.Speed)
        {
            return true;
        }

        if (intrinsic == Intrinsic.Burden)
        {
            return true;
        }

        if (intrinsic == Intrinsic.FoodConsumption)
        {
            return true;
        }

        if (intrinsic == Intrinsic.Protection)
        {
            return true;
        }

        return false;
    }

    public virtual float TimeRemaining()
    {
        return timeRemaining;
    }

    public virtual bool Intrinsically()
    {
        return intrinsically;
    }

    public virtual void AddTime(float t)
    {
        // For these intrinsics only a running timer counts as already on, so adding time to Speed
        // held through one item still calls GainedIntrinsic.
        bool prevState = On() && (!RelevantTotal() || timeRemaining > 0);
        timeRemaining += t;
        if (!prevState)
            creature.GainedIntrinsic(intrinsic);
    }

    public virtual void AddTime(float t, Item it)
    {
        bool prevState = On() && (!RelevantTotal() || timeRemaining > 0);
        timeRemaining += t;
        if (!prevState)
            creature.GainedIntrinsic(intrinsic, it);
    }

    /// <summary>
    /// Only lowers the timer to the cap and never raises it.
    /// </summary>
    public virtual void MaximateTime(float m)
    {
        if (timeRemaining > m)
        {
            timeRemaining = m;
        }
    }

    public virtual void TimePasses(float t)
    {
        // Nothing happens once the timer is at zero, so no further loss is reported.
        if (timeRemaining <= 0)
        {
            return;
        }

        timeRemaining = timeRemaining - t;
        if (timeRemaining < 0)
        {
            timeRemaining = 0;
        }

        // For these intrinsics, loss is reported when the timer reaches zero even if a cause or
        // the flag keeps it on.
        if (Off() || (RelevantTotal() && timeRemaining == 0))
        {
            creature.LostIntrinsic(intrinsic);
        }
    }

    public virtual void AddCause(Item it)
    {
        bool prevState = On();
        extrinsicCauses++;
        // This reads as (!prevState && On()) || RelevantTotal(), so for these intrinsics every
        // added cause is reported.
        if (!prevState && On() || RelevantTotal())
        {
            creature.GainedIntrinsic(intrinsic, it);
        }
    }

    public virtual void RemoveCause(Item it)
    {
        bool prevState = On();
        // The count is only decremented while the intrinsic is on.
        if (prevState)
        {
            extrinsicCauses--;
            if (Off() || RelevantTotal())
            {
                creature.LostIntrinsic(intrinsic, it);
            }
        }
    }

    public virtual void Set(bool i)
    {
        var oldState = On();
        intrinsically = i;
        // Clearing the permanent flag also ends any timed effect.
        if (!i)
        {
            timeRemaining = 0;
        }

        if (On() == true)
        {
            if (oldState == false)
            {
                creature.GainedIntrinsic(intrinsic);
            }
        }
        else if (oldState == true)
        {
            creature.LostIntrinsic(intrinsic);
        }
    }

    public virtual void Set(bool i, Item cause)
    {
        bool oldState = On();
        intrinsically = i;
        if (!i)
        {
            timeRemaining = 0;
        }

        if (On())
        {
            if (!oldState)
            {
                creature.GainedIntrinsic(intrinsic, cause);
            }
        }
        else if (oldState)
        {
            creature.LostIntrinsic(intrinsic, cause);
        }
    }

    /// <summary>
    /// Same state change as Set, but the creature is not told.
    /// </summary>
    public virtual void SetSilently(bool i)
    {
        intrinsically = i;
        if (!i)
        {
            timeRemaining = 0;
        }
    }

    public virtual void SetExtrinsicCauses(int i)
    {
        bool prevState = On();
        extrinsicCauses = i;
        if (On())
        {
            if (!prevState)
            {
                creature.GainedIntrinsic(intrinsic);
            }
        }
        else if (prevState)
        {
            creature.LostIntrinsic(intrinsic);
        }
    }

    public virtual void SetExtrinsicCausesSilently(int i)
    {
        extrinsicCauses = i;
    }

    public virtual int CountExtrinsicCauses()
    {
        return extrinsicCauses;
    }

    public virtual void SerializeTo(TextTree t)
    {
        // Keys here must match the ones Deserialize reads.
        t.Add("intrinsically", intrinsically);
        t.Add("extrinsicCauses", extrinsicCauses);
        t.Add("timeRemaining", timeRemaining);
    }

    public virtual void Deserialize(TextTree t)
    {
        intrinsically = t.GetBoolean("intrinsically");
        extrinsicCauses = t.GetInt("extrinsicCauses");
        timeRemaining = t.GetFloat("timeRemaining");
        // Loading restores only the visual, without sending gain reports.
        if (On() == true)
        {
            creature.AddIntrinsicVisual(intrinsic);
        }
    }


    /// <summary>
    /// Set only by the constructor; every report goes to this creature.
    /// </summary>
    private Creature creature;
    public Intrinsic intrinsic;
    private bool intrinsically = false;
    private int extrinsicCauses = 0;
    private float timeRemaining = 0f;
    public bool known = false;
    public bool isBad;
    public bool useIcon = false;
    public bool useVisual = false;
    public GameObject visual;
}

/*
 * Tracks a timed activity: NeedTime adds to the remaining and total time, Proceed counts the
 * remaining time down each frame, and Progress reports the finished fraction.
 */
using System;

using UnityEngine;

using Object = UnityEngine.Object;

[Serializable]
public class Occupation : MessageExtra
{
    public float timeNeeded = 0;
    public float totalTime = 0;

    public virtual void NeedTime(float t)
    {
        timeNeeded += t;
        totalTime += t;
    }

    public virtual string Label()
    {
        return "Busy";
    }
    
    public virtual string Description()
    {
        return String.Empty;
    }

    public virtual void Interrupt(string cause)
    {
        // Shows a message only while time remains and a cause is given.
        if (timeNeeded <= 0)
            return;

        if (!String.IsNullOrEmpty(cause))
            UI.DoQuickMessage(cause + " interrupts you.");
    }

    public virtual float Progress()
    {
        // Example: 10 total and 4 remaining gives 0.6; with no time ever added it reports 1.
        return totalTime > 0 ? (totalTime - timeNeeded)/totalTime : 1;
    }

    public virtual void DoGUI()
    {

    }

    public virtual bool Proceed(Creature creature)
    {
        // Returns true while time remains and charges the creature for this frame.
        if (timeNeeded > 0)
        {
            timeNeeded -= Time.deltaTime;
            creature.UseTime(Time.deltaTime);
            return true;
        }

        return false;
    }
}

/*
 * Restores one of the target's stats at random, every stat, or one named stat. The player is told
 * when nothing changed.
 */
using System;
using UnityEngine;

[Serializable]
public class RestoreStats : MonoBehaviour
{
    public StatType stat = StatType.All;

    public virtual void ActivateEffect(EffectInput input)
    {
        if (this.stat == StatType.Any)
        {
            // Tries up to 20 random indexes among the six stats, then each index 0–5 in order,
            // stopping at the first one RestoreStat reports restored.
            for (int i = 0; i < 20; i++)
            {
                if (input.target.RestoreStat(input.target.rnd.Next(6)))
                {
                    return;
                }
            }
            for (int j = 0; j < 6; j++)
            {
                if (input.target.RestoreStat(j))
                {
                    return;
                }
            }
            if (input.target == Player.creature)
            {
                Player.NothingHappens(input.item);
            }
        }
        else
        {
            if (this.stat == StatType.All)
            {
                // Walks stats until the first null entry and ignores the results, so All never
                // shows the nothing-happens message.
                for (int k = 0; input.target.stats[k] != null; k++)
                {
                    input.target.RestoreStat(k);
                }
                return;
            }
            // A single stat is used as its index; None does nothing.
            if (this.stat != StatType.None && !input.target.RestoreStat((int)this.stat) && input.target == Player.creature)
            {
                Player.NothingHappens(input.item);
            }
        }
    }
}

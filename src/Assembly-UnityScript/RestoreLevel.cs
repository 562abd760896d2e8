/*
 * Gives the target back one level if it is below its recorded best, then lowers that best by one
 * while it still exceeds the level.
 */
using System;
using UnityEngine;

[Serializable]
public class RestoreLevel : MonoBehaviour
{
    public virtual void ActivateEffect(EffectInput input)
    {
        if (input.target.xpLevel < input.target.xpLevelBest)
        {
            input.target.GainLevel();
            if (input.target.xpLevelBest > input.target.xpLevel)
            {
                input.target.xpLevelBest = input.target.xpLevelBest - 1;
            }
        }
    }
}

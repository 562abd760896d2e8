/*
 * Teleports the target within the configured depth change range unless it resists the item's
 * magic; outsideSection is passed straight on.
 */
using System;
using UnityEngine;

[Serializable]
public class Teleport : MonoBehaviour
{
    public bool outsideSection;

    public int depthChangeMin;

    public int depthChangeMax;

    public virtual void ActivateEffect(EffectInput input)
    {
        if (!input.target.TryResistMagic(input.item, input.activator))
        {
            input.target.Teleport(this.depthChangeMin, this.depthChangeMax, this.outsideSection);
        }
    }
}

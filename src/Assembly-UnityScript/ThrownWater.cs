/*
 * Applies the inherited curse removal only when the thrown item is blessed.
 */
using System;

[Serializable]
public class ThrownWater : RemoveCurse
{
    public override void ActivateEffect(EffectInput input)
    {
        BUC buc = input.item.buc;
        if (buc == BUC.Blessed)
        {
            base.ActivateEffect(input);
        }
    }
}

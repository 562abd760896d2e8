using System;
using UnityEngine;

[Serializable]
public class TeleportTame : MonoBehaviour
{
    public float range = 100f;

    public virtual bool IsTame(Creature c)
    {
        return c.IsAlive() && c.tame.On();
    }

    public virtual void ActivateEffect(EffectInput input)
    {
        Creature[] array = input.activator.OthersInRange(this.range, this.IsTame);
        if (array.Length == 0)
        {
            UI.DoQuickMessage("It plays a sorrowful tune.");
        }
        else
        {
            int i = 0;
            Creature[] array2 = array;
            for (int length = array2.Length; i < length; i++)
            {
                array2[i].TeleportTo(input.activator.CurrentRoom());
            }
        }
    }
}

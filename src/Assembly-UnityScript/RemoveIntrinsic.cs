using System;
using UnityEngine;

[Serializable]
public class RemoveIntrinsic : MonoBehaviour
{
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

    public string extraMessageYou = string.Empty;

    public string extraMessageMonster = string.Empty;

    public bool nothingHappensIfNothingHappens = false;

    public virtual void ActivateEffect(EffectInput input)
    {
        bool flag = false;
        if (sickness)
        {
            bool num = flag;
            if (!flag)
            {
                num = input.target.sickness.On();
            }
            flag = num;
            input.target.sickness.Set(false, input.item);
        }
        if (blindness)
        {
            bool num2 = flag;
            if (!flag)
            {
                num2 = input.target.blindness.On();
            }
            flag = num2;
            input.target.blindness.Set(false, input.item);
        }
        if (hallucination)
        {
            bool num3 = flag;
            if (!flag)
            {
                num3 = input.target.hallucination.On();
            }
            flag = num3;
            input.target.hallucination.Set(false, input.item);
        }
        if (confusion)
        {
            bool num4 = flag;
            if (!flag)
            {
                num4 = input.target.confusion.On();
            }
            flag = num4;
            input.target.confusion.Set(false, input.item);
        }
        if (paralysis)
        {
            bool num5 = flag;
            if (!flag)
            {
                num5 = input.target.paralysis.On();
            }
            flag = num5;
            input.target.paralysis.Set(false, input.item);
        }
        if (sleep)
        {
            bool num6 = flag;
            if (!flag)
            {
                num6 = input.target.sleep.On();
            }
            flag = num6;
            input.target.sleep.Set(false, input.item);
        }
        if (petrification)
        {
            bool num7 = flag;
            if (!flag)
            {
                num7 = input.target.petrification.On();
            }
            flag = num7;
            input.target.petrification.Set(false, input.item);
        }
        if (invisibility)
        {
            bool num8 = flag;
            if (!flag)
            {
                num8 = input.target.invisibility.On();
            }
            flag = num8;
            input.target.invisibility.Set(false, input.item);
        }
        if (seeInvisible)
        {
            bool num9 = flag;
            if (!flag)
            {
                num9 = input.target.seeInvisible.On();
            }
            flag = num9;
            input.target.seeInvisible.Set(false, input.item);
        }
        if (speed)
        {
            bool num10 = flag;
            if (!flag)
            {
                num10 = input.target.speed.On();
            }
            flag = num10;
            input.target.speed.Set(false, input.item);
        }
        if (levitation)
        {
            bool num11 = flag;
            if (!flag)
            {
                num11 = input.target.levitation.On();
            }
            flag = num11;
            input.target.levitation.Set(false, input.item);
        }
        if (lycanthropy && input.target.LycanthropyType() != null)
        {
            flag = true;
            input.target.SetLycanthropy(null);
        }
        if (input.target.IsAlive())
        {
            if (flag)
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
                Player.NothingHappens(input.item);
            }
        }
    }
}

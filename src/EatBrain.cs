/*
 * A brain-eating attack: an equipped helm usually blocks it or may be torn away, and a bare-headed
 * target loses intelligence, dying once it is already at its minimum.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class EatBrain : MonoBehaviour
{
	public EatBrain()
	{
	}

	public virtual void ActivateEffect(EffectInput input)
	{
		Item item = input.target.FirstEquipped(ItemCategory.Helm);
		if ((bool)item)
		{
			// Only a roll of 0 from Next(8), with an activator, tries to take the helm; a greased
			// or cursed helm stays on.
			if (!input.activator || input.activator.rnd.Next(8) != 0)
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(item.LabelYour(), " blocks the attack."));
			}
			else if (item.greased > 0)
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(input.activator.LabelThe(), " cannot grip your greased "), item.LabelX()));
			}
			else if (item.buc == BUC.Cursed)
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(input.activator.LabelThe(), " pulls at "), item.LabelYour()));
			}
			else
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(input.activator.LabelThe(), " pulls off "), item.LabelYour()));
				input.activator.AddToInventory(item);
			}
		}
		else
		{
			// This is checked before the loss, so death comes on the attack after INT has reached
			// its minimum.
			if (input.target.INT.Value() == input.target.INT.valueMin)
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(input.target.My(), " last thoughts fade away."));
				StartCoroutine(input.target.Die("brainlessness", input.activator, Vector3.zero));
			}
			input.target.DecreaseStat(3, true);
		}
	}

	public virtual void Main()
	{
	}
}

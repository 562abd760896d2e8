/*
 * Ring equipment whose labels "Wear" and "Take off" become Equip/Unequip. A successful change
 * costs the owner 0.5 time. Charging it enchants it with an explosion risk that grows with
 * enchantment.
 */
using System.Linq;
using UnityEngine;

public class Ring : Equipment
{
	public override void Awake()
	{
		base.Awake();
		equipVerb = "wear";
		unequipVerb = "take off";
	}

	public override string[] GetValidInventoryActions(bool userActionsOnly)
	{
		var a = base.GetValidInventoryActions(userActionsOnly).Concat(new[] { equipped ? "Take off" : "Wear" }).ToArray();
		// Non-user callers also get the generic equip action and "Charge".
		if (!userActionsOnly)
			a = a.Concat(new[] { equipped ? "Unequip" : "Equip", "Charge" }).ToArray();
		return a;
	}

	public override void ChargeBy(Item cause)
	{
		// Uncursed adds +1, blessed adds +d3, and cursed adds −d2. The ring explodes if Next(7) <
		// risk. For example, uncursed at +5 has risk 2, a 2/7 chance. A cursed charge is only
		// risky below −1.5, and at −3 the risk is 3.
		var us = 1;
		var risk = 0;
		if (cause.buc == BUC.Blessed) {
			us = Player.creature.rnd.d(3);
			risk = (int)(enchantment - 3);
		}
		else if (cause.buc == BUC.Cursed) {
			us = -Player.creature.rnd.d(2);
			risk = (int)(-enchantment * 2 - 3);
		}
		else
			risk = (int)(enchantment - 3);

		if (risk > 0 && Player.creature.rnd.Next(7) < risk)
			Explode(cause, false);
		else
			Enchant(us);
	}

	public override bool DoAction(string action, bool giveNegativeFeedback)
	{
		var time = 0.0f;
		if (action == "Wear") {
			time = 0.5f;
			action = "Equip";
		}
		else if (action == "Take off") {
			time = 0.5f;
			action = "Unequip";
		}
		var re = base.DoAction(action, giveNegativeFeedback);
		if (re && time > 0)
			owner.UseTime(time);
		return re;
	}

}

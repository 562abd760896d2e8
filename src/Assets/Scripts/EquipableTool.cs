/*
 * Equipment whose menu label, lowercase verbs and equip adjective are set per instance. DoAction
 * maps the custom labels onto the base "Equip"/"Unequip" actions. After a successful change it
 * charges the owner 0.5 time and runs the OnEquip/OnUnequip hooks.
 */
using System.Linq;
using UnityEngine;

public class EquipableTool : Equipment
{
	public string verb = "Equip";
	public string unverb = "Unequip";
	public string adjective = "equipped";
	public ToolSlotType toolSlot;

	public override ToolSlotType ToolSlot()
	{
		return toolSlot;
	}

	public override string EquipAdjective()
	{
		return adjective;
	}

	public override void Awake()
	{
		base.Awake();
		// The lowercase copies feed the inherited verbs. The capitalized fields stay as the menu
		// labels that DoAction compares against.
		equipVerb = verb.ToLower();
		unequipVerb = unverb.ToLower();
	}

	public override string[] GetValidInventoryActions(bool userActionsOnly)
	{
		// Only the label for the current state is offered. Non-user callers also get the generic
		// "Equip"/"Unequip", so either spelling reaches DoAction.
		var a = base.GetValidInventoryActions(userActionsOnly).Concat(new[] { !equipped ? verb : unverb }).ToArray();
		if (!userActionsOnly)
			a = a.Concat(new[] { !equipped ? "Equip" : "Unequip" }).ToArray();
		return a;
	}

	public override bool DoAction(string action, bool giveNegativeFeedback)
	{
		var time = 0.0f;
		curseEquipMessage = string.Empty;
		// Only the custom labels cost time. A direct "Equip" passes with time 0, so UseTime is
		// skipped, but the hooks still fire.
		if (action == verb) {
			time = 0.5f;
			action = "Equip";
		}
		else if (action == unverb) {
			time = 0.5f;
			action = "Unequip";
		}
		var re = base.DoAction(action, giveNegativeFeedback);
		if (re) {
			if (time > 0)
				owner.UseTime(time);
			if (action == "Equip")
				OnEquip();
			else if (action == "Unequip")
				OnUnequip();
		}
		return re;
	}

	public virtual void OnEquip()
	{
	}

	public virtual void OnUnequip()
	{
	}

}

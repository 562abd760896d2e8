/*
 * Amulet equipment: its inventory menu offers Wear or Take off, which are translated to the base
 * Equip or Unequip actions.
 */
using UnityEngine;
using System.Linq;

[System.Serializable]
public class Amulet : Equipment {
	
	public override void Awake() {
		base.Awake();
		
		equipVerb = "wear";
		unequipVerb = "take off";
	}
	
	public override string[] GetValidInventoryActions(bool userActionsOnly) {
		return base.GetValidInventoryActions(userActionsOnly).Concat(new string[] {(!equipped) ? "Wear" : "Take off"}).Concat(userActionsOnly ? new string[] {} : new string[] {(!equipped) ? "Equip" : "Unequip"}).ToArray();
	}

	public override bool DoAction (string action, bool giveNegativeFeedback) {
		// Only the Wear and Take off aliases charge the owner 0.5 time, and only on success; other
		// actions, including a direct Equip, cost nothing here.
		float timeTaken = 0.5f;
		if(action == "Wear")
			action = "Equip";
		else if(action == "Take off")
			action = "Unequip";
		else
			timeTaken = 0;
		
		bool success = base.DoAction (action, giveNegativeFeedback);
		if(success && timeTaken > 0)
			owner.UseTime(timeTaken);
		return success;
	}
}

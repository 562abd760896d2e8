/*
 * Armour equipment: Wear and Take off map onto the base Equip and Unequip actions and cost the
 * owner 0.5 time when they succeed.
 */
using UnityEngine;
using System.Linq;

[System.Serializable]
public class Armour : Equipment {
	
	public override void Awake() {
		base.Awake();
		
		equipVerb = "wear";
		unequipVerb = "take off";
	}
	
	public override string CompoundLabel(string lab) {
		// Suits are labelled by their own identified name plus "suit", other armour by the given
		// label; the compounded item's name follows with "amulet(s) " removed.
		return (type.category == ItemCategory.Suit ? type.identifiedName + " suit " : lab + " ") + compoundedItem.type.identifiedName.Replace("amulet(s) ", string.Empty);
	}
	
	public override string[] GetValidInventoryActions(bool userActionsOnly) {
		return base.GetValidInventoryActions(userActionsOnly).Concat(new string[] {(!equipped) ? "Wear" : "Take off"}).ToArray();
	}

	public override bool DoAction (string action, bool giveNegativeFeedback) {
		float timeTaken = 0;
		if(action == "Wear") {
			timeTaken = 0.5f;
			action = "Equip";
		}
		else if(action == "Take off"){
			timeTaken = 0.5f;
			action = "Unequip";
		}
		
		bool success = base.DoAction (action, giveNegativeFeedback);
		if(success && timeTaken > 0)
			owner.UseTime(timeTaken);
		return success;
	}
}

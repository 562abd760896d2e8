/*
 * Greases the targeted item, or rubs it when the item is a Lamp; once an item has 5 or more
 * layers, no grease is added and the activator fumbles instead.
 */
using UnityEngine;

[System.Serializable]
public class ApplyGrease : MonoBehaviour {
	public string countDice = "d3";
	public string noun = "grease";

	public virtual void ActivateEffect (EffectInput input) {
		if (input.targetItem) {
			// The dice roll happens before branching, so it uses up a random number even on the
			// lamp and fully greased paths.
			int gained = input.activator.rnd.Dice(countDice);

			Lamp lamp = input.targetItem as Lamp;
			if (lamp) {
				UI.DoQuickMessage("You rub a little " + noun + " on the lamp...");
				lamp.DoRub();
			} else if (input.targetItem.greased >= 5) {
				// Item categories flagged in categoryAlwaysPair are referred to as "them" rather
				// than "it".
				UI.DoQuickMessage(input.targetItem.LabelThe() + 
					" is as greased as you can make " + 
					(Dungeon.categoryAlwaysPair[(int) input.targetItem.type.category] ? "them" : "it") + 
					". Now there is " + noun + " everywhere.");
				input.activator.Fumble(10);
			} else {
				UI.DoQuickMessage("You cover " + input.targetItem.LabelThe() + " in " + 
						(input.targetItem.greased == 0 ? "a" : "another") + " layer of " + noun);
				input.targetItem.greased += gained;
			}
		}
	}
}

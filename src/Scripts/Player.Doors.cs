/*
 * Player coroutines that cast a chosen spell, move items between the player's inventory and a
 * container, and loot or handle doors and containers nearby. Most methods open a UI selection or
 * message, yield until it finishes, and then act on UI.messageAnswer or the inventory's flags. The
 * shared didInteract field is reset and set by InteractIfTouching and read by CheckDoorWithKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using UnityEngine;
using System.Xml.Serialization;

public partial class Player : MonoBehaviour {

	public IEnumerator<Coroutine> ChooseQuickSpell(int spellNumber) {
		UI.SkipTutorial("casting");
		UI.GiveTutorial("castingchance", "Your chance to cast a spell is limited by your skills and by any metal weapons and armour you are using. Being smart helps too.");
		// The one-based spell number becomes a zero-based index, so 1 maps to index 0.
		yield return StartCoroutine_Auto(ChooseSpell("Cast a spell", spellNumber-1, true, true));
		// A negative answer skips casting.
		if (UI.messageAnswer >= 0) {
			ItemType spell = creature.spells[UI.messageAnswer].type;
			if (!UI.mobile) UI.GiveTutorial("castingkeys", "You can also cast spells by pressing the number corresponding to its order in your spell list, so 1 to cast "+creature.spells[0].type.identifiedName+".");
			StartCoroutine_Auto(CastSpell(spell, null));
		}
	}

	public IEnumerator<YieldInstruction> AddItems(Container c) {
		Inventory sack = creature.inventory;
		YieldInstruction ui = UI.DoInventorySelectMultipleFiltered(sack, "Inventory", "Move to "+c.LabelX(), CompilerGenerated.ItemFilterAdapter.Adapt(c.ItemNotEquippedAndNotContainer));
		// A null UI means nothing could be offered; the else branch tells an inventory whose items
		// are all filtered out (equipped or containers) apart from an empty one.
		if (ui != null) {
			yield return ui;
			// Flags are non-null only when something was picked, so time is spent only then.
			if (sack.flags != null) {
				creature.UseTime(0.5f);
				sack.MoveFlaggedTo(c);
				c.ProcessIfMidasBag();
			}
		} else if (sack.items.Length > 0) UI.DoMessage("Inventory", "You are currently using everything you have."); else UI.DoMessage("Inventory", "You have nothing to add.");
	}

	public IEnumerator<YieldInstruction> RemoveItems(Container c) {
		Inventory sack = c.inventory;
		YieldInstruction ui = UI.DoInventorySelectAll(sack, c.LabelX(), "Remove from "+c.LabelX());
		if (ui != null) {
			yield return ui;
			if (sack.flags != null) {
				creature.UseTime(0.5f);
				sack.MoveFlaggedTo(creature);
			}
		} else UI.DoMessage(c.LabelX(), c.LabelThe()+" is empty.");
	}

    IEnumerator<Coroutine> InteractIfTouching() {
		didInteract = false;
		if (!WakeHiders()) {
			Inventory doorsNearby = Inventory.AllInRange(creature, pickUpRange, false, currentSpecialWalls as Shop);
			if (doorsNearby.items.Length > 0 && !creature.levitation.On()) {
				for (int d=0; d<doorsNearby.items.Length; d++) {
					Item item = doorsNearby.items[d];
					if (item.type.category==ItemCategory.Container && creature.DistanceTo(item) < LootDistance()) {
						yield return StartCoroutine_Auto(Loot(item as Container, null));
						// Stops after the first container that was used or whose answer was
						// nonzero, so later ones aren't offered.
						if (didInteract || UI.messageAnswer !=0) {didInteract = true; break;}
					}
				}
			}
		}
	}

	public IEnumerator<Coroutine> CheckDoorWithKey() {
		yield return StartCoroutine_Auto(LootContainer());
		if (!didInteract) yield return StartCoroutine_Auto(LockDoor());
	}

	public IEnumerator<Coroutine> CheckDoor() {
		if (creature.NearbyDoor()) yield return StartCoroutine_Auto(HandleDoor(creature.NearbyDoor(), false));
	}

	IEnumerator<object> HandleDoorLater(Door d, bool autoOpen) {
		// Handles the door one frame later.
		yield return null;
		StartCoroutine_Auto(HandleDoor(d, autoOpen));
	}
}

/*
 * Handles the player's command layer: recording click-to-move targets, running named commands a
 * couple of frames later through SendMessage, and driving the interactive item, spell, polymorph
 * and teleport flows. Most flows follow one pattern: a static Do* method forwards to the instance,
 * a Start* method launches a coroutine, and the coroutine yields on a UI dialog. Once the dialog
 * closes, the coroutine reads the answer from shared UI statics such as messageAnswer,
 * inventorySelectedItem, chosenLocation, chosenTarget and inputText. Those values are only
 * meaningful right after the matching dialog has finished, so each coroutine must read them before
 * starting another dialog.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;

public partial class Player : MonoBehaviour {

	/// <summary>
	/// Stores the movement request in the instance's going* fields for later processing. A second
	/// click on an item from the position where the previous object click was made (within 0.1
	/// units, since 0.1² is 0.01) is treated as a plain move with no object or command. For
	/// example, clicking an item while standing at (3,0,0) and clicking it again without moving
	/// gives a squared distance of 0.
	/// </summary>
	public static void DoClick (GameObject cursoredObject, Vector3 cursoredLocation, string cursoredLocationCommand, float held)
	{
		if (!creature) return;
		instance.going = true;
		instance.goingPosition = cursoredLocation;
		instance.goingFrom = creature.transform.position;
		instance.goingHeld = held;
		
		var it = cursoredObject ? cursoredObject.GetComponent<Item>() : null;
		if (it && (lastPickUpPosition - creature.transform.position).sqrMagnitude <= 0.01f) {
			// The player appears to have clicked to move
			// If we can pick up the object, consider it to be "already picked up".
			instance.goingObject = null;
			instance.goingCommand = string.Empty;
			return;
		}
		
		// Remembers where the player stood when clicking an object, so the next click can be
		// compared against it; a click on empty space resets it to the origin.
		lastPickUpPosition = cursoredObject ? creature.transform.position : Vector3.zero;
		instance.goingObject = cursoredObject;
		instance.goingCommand = cursoredLocationCommand;
	}

	/// <summary>
	/// In Object mode this reloads scene 0; in Inventory mode it ends that UI mode through a
	/// coroutine.
	/// </summary>
	public void Cancel()
	{
		if (UI.mode == UIMode.Object) {
			Application.LoadLevel(0);
		} else if (UI.mode == UIMode.Inventory) {
			StartCoroutine(UI.instance.EndMode());
		} else {
			Debug.LogError("Unexpected");
		}
	}

	/// <summary>
	/// Only stops the movement and the hold time; goingObject and goingCommand keep their last
	/// values.
	/// </summary>
	public static void CancelClick ()
	{
		instance.going = false;
		instance.goingHeld = 0;
	}

	public static void DoCommand(string cmd) {
		instance.StartCommand(cmd, null);
	}

	public static void DoCommand(string cmd, string arg) {
		instance.StartCommand(cmd, arg);
	}

	public void StartCommand(string cmd, string arg) {
		StartCoroutine(Command(cmd, arg));
	}

	/// <summary>
	/// The command runs two frames after it was requested, not immediately. SendMessage then calls
	/// the method named cmd on this GameObject's components, for example "ForceField" with the
	/// argument "20".
	/// </summary>
	public IEnumerator Command(string cmd, string arg)
	{
		yield return null;
		yield return null;
		SendMessage(cmd, arg);
	}

	public void QuickMessage(string s) {
		UI.DoQuickMessage(s);
	}

	/// <summary>
	/// Removes a percentage of current HP, rounded up. For "20" with hp 7: 20 * 7 / 100 = 1.4, so 2
	/// HP are lost. int.Parse throws on text that is not a number.
	/// </summary>
	public void ForceField(string s) {
		int amount = int.Parse(s);
		
		creature.LoseHP(Mathf.CeilToInt(amount * creature.hp / 100f), "a force field");
	}

	/// <summary>
	/// Editor gizmos: the path line is green while moving and red otherwise, and threatRect is
	/// drawn as a translucent blue box.
	/// </summary>
	public void OnDrawGizmos() 
	{
		if (creature) {
			Gizmos.color = going ? Color.green : Color.red;
			Gizmos.DrawLine(creature.transform.position, goingPosition);
			Gizmos.color = new Color(0,0,1,0.5f);
			Gizmos.DrawCube(threatRect.center, new Vector3(threatRect.width, threatRect.height, 1));
		}
	}

	public bool CreatureIsDead(Creature c)
	{
		return c.IsDead();
	}

	/// <summary>
	/// Identified items that cost nothing are skipped. Containers qualify only under weight 400.
	/// Food always qualifies on mobile, and otherwise only when FromMonster returns null.
	/// </summary>
	public bool ProbablyWantToPickUp(Item it)
	{
		if (it.type.identified && it.type.cost == 0) return false;
		if (it.type.category == ItemCategory.Container) return it.type.weight < 400; // i.e. not chests
		if (it.type.category == ItemCategory.Food) {
			var f = it as Food;
			if (UI.mobile || f.FromMonster() == null) return true;
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Merges all child renderer bounds and reports the item as raised when its lowest point is
	/// more than 0.2 above the room floor. For example, a bottom at 1.5 over a floor at 1.2 gives
	/// 0.3, so it returns true. Owned items and items without renderers count as on the floor.
	/// </summary>
	bool ItemIsNotOnFloor(Item it)
	{
		var rs = it.GetComponentsInChildren<Renderer>();
		if (it.owner || rs.Length == 0) return false;
		
		var bnd = rs[0].bounds;
		for (int i=1; i<rs.Length; i++) bnd.Encapsulate(rs[i].bounds);
		
		var floorY = it.CurrentRoom().FloorY();
		var dist = bnd.min.y - floorY;
		return dist > 0.2f;
	}

	/// <summary>
	/// Applies the identification that a newly raised talent grants. A type whose item is carried
	/// is identified with a visible message; otherwise the type is silently marked identified.
	/// </summary>
	public static void ApplySpecialKnowledge(Talent t)
	{
		if (t == Talent.Mycology) {
			// The recipe list is chosen by indexing with the current mycology level.
			foreach (var recipe in Dungeon.mycologyPotionRecipes[(int)mycology.Value()]) {
				var pt = Dungeon.ItemTypeNamed(recipe.item, ItemCategory.Potion);
				if (pt.identified) continue;
				var it = creature.inventory.FindFirst(pt);
				if (it) it.IdentifyTypeQuickVerbose();
				else pt.identified = true;
			}
		}
		if (t == Talent.Literacy) {
			var l = literacy.Value();
			foreach (ItemType i in Dungeon.instance.itemTypes) {
				var pt = i;
				if (pt.identified) continue;
				// Scrolls are identified only above literacy 2 and spellbooks only above 1. At
				// literacy 2 a scroll hits the first continue clause while a spellbook passes
				// both, so only spellbooks are learned.
				if ((l <= 2 || pt.category != ItemCategory.Scroll) && (l <= 1 || pt.category != ItemCategory.Spellbook)) continue;
				var it = creature.inventory.FindFirst(pt);
				if (it) it.IdentifyTypeQuickVerbose();
				else pt.identified = true;
			}
		}
		if (t == Talent.WeaponKnowledge || t == Talent.Gastronomy) instance.ApplySpecialKnowledge(creature.inventory, false);
	}
	
	/// <summary>
	/// Weapon enchantments are revealed above weapon knowledge 2 and food enchantments above
	/// gastronomy 1. With ignoreCrap set, the selection flag of each negatively enchanted item is
	/// cleared; flags are indexed in step with items.
	/// </summary>
	void ApplySpecialKnowledge(Inventory inv, bool ignoreCrap)
	{
		if (weaponKnowledge.Value() > 2) {
			for (int i=0; i<inv.items.Length; i++)
				if (inv.items[i].type.category == ItemCategory.Weapon) {
					inv.items[i].enchantmentKnown = true;
					if (ignoreCrap && inv.items[i].enchantment < 0) inv.flags[i] = 0;
				}
		}
		if (gastronomy.Value() > 1) {
			for (int i=0; i<inv.items.Length; i++)
				if (inv.items[i].type.category == ItemCategory.Food) {
				inv.items[i].enchantmentKnown = true;
				if (ignoreCrap && inv.items[i].enchantment < 0) inv.flags[i] = 0;
			}
		}
	}

	public void PickUpStuff()
	{
		StartCoroutine(PickUp(PickUpMode.Quick));
	}
	
	public void VerbosePickup(Item item)
	{
		UI.DoQuickMessage("You pick up " + item.LabelA());
	}

	public void MainMenu() {
		UI.DoMainMenu();
	}
	
	public void UseInventory()
	{
		UI.SkipTutorial("inventory");
		if (creature.inventory.items.Length == 0) {
			UI.DoMessage("Inventory", "You have nothing.");
			return;
		}
		// The actions callback supplies the choices for each item, and DoAction carries out the
		// chosen one.
		UI.DoInventoryWithActions(creature.inventory, "Inventory", GetActions, DoAction);
		UI.enableCategoryOpenClose = true;
	}

	/// <summary>
	/// Opens a multi-select dialog whose flags start from ItemIsEquipped. A null result means no
	/// item passed the equipable filter.
	/// </summary>
	public IEnumerator ChangeEquipment()
	{
		UI.SkipTutorial("equip");

		var inv = creature.inventory;
		var y = UI.DoInventorySelectMultipleFilteredInitialized(inv, "Equipment", "OK", CompilerGenerated.ItemFilterAdapter.Adapt(ItemIsEquipable), ItemIsEquipped);
		if (y != null) {
			yield return y;
			// Answer 1 is OK. Each item whose flag no longer matches its equipped state is queued:
			// equipped but unflagged items are unequipped, and unequipped but flagged items are
			// equipped. The occupation starts only when at least one change exists.
			if (UI.messageAnswer == 1) {
				var equipping = new UnityScript.Lang.Array();
				var unequipping = new UnityScript.Lang.Array();
				for (var i=0; i<inv.items.Length; i++)
					if (inv.items[i].equipped && inv.flags[i]==0) unequipping.Add(inv.items[i]);
					else if (!inv.items[i].equipped && inv.flags[i]!=0) equipping.Add(inv.items[i]);
				if (equipping.length > 0 || unequipping.length > 0)
					StartOccupation(new EquipmentOccupation(equipping, unequipping));
			}
		} else UI.DoMessage("Equipment", "You have nothing to equip. Watch out.");
	}

	/// <summary>
	/// An unidentified cause gets a full dialog and, if its knowledge is still empty, a note of
	/// what was seen. An identified or null item gets only a quick message.
	/// </summary>
	public static void NothingHappens(Item cause)
	{
		if (cause && !cause.type.identified) {
			if (cause.type.knowledge == String.Empty) cause.type.knowledge = "nothing happened";
			UI.DoMessage(cause ? cause.LabelX() : "Nothing", "Nothing happens.");
		} else QuickNothingHappens();
	}

	/// <summary>
	/// Unlike the Item overload, a null type here shows the full "Uncertain" dialog rather than the
	/// quick message.
	/// </summary>
	public static void UnclearHappens(ItemType cause)
	{
		if (cause == null || !cause.identified) {
			if (cause != null && cause.knowledge == String.Empty) cause.knowledge = "not clear what happened";
			UI.DoMessage("Uncertain", "It's not clear what just happened.");
		} else QuickUnclearHappens();
	}

	public static void UnclearHappens(Item cause)
	{
		if (cause && !cause.type.identified) {
			if (cause.type.knowledge == String.Empty) cause.type.knowledge = "not clear what happened";
			UI.DoMessage(cause ? cause.LabelX() : "Uncertain", "It's not clear what just happened.");
		} else QuickUnclearHappens();
	}

	/// <summary>
	/// A null type also takes the full-dialog branch here, just without recording any knowledge.
	/// </summary>
	public static void NothingHappens(ItemType cause)
	{
		if (cause == null || !cause.identified) {
			if (cause != null && cause.knowledge == String.Empty) cause.knowledge = "nothing happened";
			UI.DoMessage("Nothing", "Nothing happens.");
		} else QuickNothingHappens();
	}

	public static void QuickNothingHappens()
	{
		UI.DoQuickMessage("Nothing happens.");
	}
	
	public static void QuickUnclearHappens()
	{
		UI.DoQuickMessage("It's not clear what just happened.");
	}

	/// <summary>
	/// Returning true means only that the selection dialog was opened; the charge itself happens
	/// later in ChargeDialog. False means no item offers a "Charge" action.
	/// </summary>
	public static bool DoChargeSomething(Item cause)
	{
		var y = UI.DoInventorySelectOneFiltered(creature.inventory, "Choose something to charge...", ItemHasAction, new string[] {"Charge"});
		if (y != null) {
			instance.StartChargeDialog(cause, y);
			return true;
		} else return false;
	}
	
	public void StartChargeDialog(Item cause, YieldInstruction y)
	{
		StartCoroutine(ChargeDialog(cause, y));
	}

	public IEnumerator ChargeDialog(Item cause, YieldInstruction y)
	{
		yield return y;
		if (UI.inventorySelectedItem) UI.inventorySelectedItem.ChargeBy(cause);
	}

	public static void DoExplosion()
	{
		UI.DoQuickMessage("BOOM!");
	}

	public static void DoPourPotion(Potion potion)
	{
		instance.StartPourPotion(potion);
	}

	public void StartPourPotion(Potion potion)
	{
		StartCoroutine(PourPotion(potion));
	}
	
	/// <summary>
	/// Clearing identified on the type makes every item of that type unknown again, while the BUC
	/// and enchantment flags are cleared only on the chosen item.
	/// </summary>
	public IEnumerator Unidentify()
	{
		var title = "Forget an item...";
		yield return UI.DoInventorySelectOneFiltered(creature.inventory, title, ItemIsIdentified);
		if (!UI.inventorySelectedItem) yield break;
		
		UI.inventorySelectedItem.type.identified = false;
		UI.inventorySelectedItem.bucKnown = false;
		UI.inventorySelectedItem.enchantmentKnown = false;
	}

	public static void DoIdentify(Item cause)
	{
		instance.StartIdentify(cause);
	}

	public void StartIdentify(Item cause)
	{
		StartCoroutine(Identify(cause));
	}

	/// <summary>
	/// When the player is confused and there is a cause, only the scroll itself is identified and
	/// no choice is offered.
	/// </summary>
	public IEnumerator Identify(Item cause)
	{
		if (creature.confusion.On() && cause) {
			cause.IdentifySilently();
			UI.DoMessage("Confused", "That is identified as a scroll of identify!");
			yield break;
		}
		
		int minid = 1;
		var buc = BUC.None;
		if (cause) { // a cause is needed to allow identifying more than 1 item
			buc = cause.buc;
			if (cause.type.identified) cause.IdentifyAfterUse();
			else {
				cause.IdentifySilently();
				// Reading an unknown scroll guarantees at least two picks, through minid.
				minid = 2;
				UI.DoMessage("Identify", "That was a scroll of identify!\nYou can now choose items to identify...");
			}
			// Waits for the message dialog to close before any selection dialog opens.
			yield return UI.WaitForDialog();
		}
		
		var n = 1;
		var idBuc = true;
		// Blessed gives 2 to 4 picks, with a 1 in 25 chance of 5. Uncursed rolls 1 to 25: 25
		// becomes 5, 2 to 4 are kept, and 1 or 5 to 24 give 1, so a single pick comes up 21 times
		// in 25. Cursed or no cause gives 1.
		switch (buc) {
			case BUC.Blessed: {
				n = creature.rnd.Next(3) + 2; // 2-4
				if (creature.rnd.Next(25) == 0) n = 5;
				break;
			}
			case BUC.Uncursed: {
				n = creature.rnd.Next(25) + 1;
				if (n == 25) n = 5;
				else if (n>4) n = 1;
				break;
			}
			case BUC.Cursed: n = 1; break;
		}
		if (n < minid) n = minid;
		
		// Stops early when nothing carried has an unknown type, BUC or enchantment.
		if (!creature.inventory.items.Any(it => !it.type.identified || (idBuc && !it.bucKnown) || !it.enchantmentKnown)) {
			UI.DoMessage("Identify", "All your possessions have been identified.");
			yield break;
		}
		
		// A count of 5 or more identifies everything without asking, except in CoOp mode, where
		// the player still picks items one by one n times.
		if (n >= 5 && Dungeon.gameMode != GameMode.CoOp) {
			// no need to ask
			foreach (var it in creature.inventory.items) {
				it.IdentifyQuick(idBuc, true);
			}
			UI.DoMessage("Identify", "All your possessions have been identified!");
		} else {
			for (var id=0; id < n; id++) {
				var title = "Identify an item...";
				if (id > 0) title = "Identify another item!";
				yield return UI.DoInventorySelectAlwaysOneFiltered(creature.inventory, title, ItemIsUnidentified);
				if (UI.inventorySelectedItem)
					yield return UI.inventorySelectedItem.ModalIdentify(idBuc, true);
			}
		}
		
		if (idBuc) UI.GiveTutorial("buc", "Blessed items tend to have better effects. Cursed items can have negative effects.");
	}

	public static void DoControlledPolymorph()
	{
		instance.StartControlledPolymorph();
	}

	public void StartControlledPolymorph()
	{
		StartCoroutine(ControlledPolymorph());
	}

	/// <summary>
	/// quaffTime is taken off once before the first prompt and added back after each answer. The
	/// loop runs with attempts 3 down to 0, so it allows up to four prompts, and an empty answer
	/// also uses one up.
	/// </summary>
	public IEnumerator ControlledPolymorph()
	{
		creature.time -= quaffTime;
		
		var attempts = 3;
		while (attempts >= 0) {
			yield return UI.DoModalInputDialog("Polymorph Control", "What do you wish to become?", "Stay " + creature.monsterType.LabelA(), "Polymorph!");
			creature.time += quaffTime;
			if (UI.messageAnswer == 0) yield break; // cancel
			
			if (!String.IsNullOrEmpty(UI.inputText)) {
				// Typing "nothing" in any letter case leaves the loop without changing form.
				if (String.Compare(UI.inputText, "nothing", true)==0) {
					break;
				}
				var mt = Dungeon.MonsterTypeNamed(UI.inputText.ToLower());
				if (mt != null) {
					// Refuses a type when NotAllowSpecial returns false, and also refuses one
					// whose level exceeds the player's experience level.
					if (!Dungeon.NotAllowSpecial(mt)) UI.DoQuickMessage("The " + mt.Label1() + " is somewhere else...");
					else if (mt.level > creature.xpLevel) UI.DoQuickMessage("Becoming " + mt.LabelA() + " is currently above your ability...");
					else {
						creature.BecomeMonster(mt);
						yield break;
					}
				} else UI.DoQuickMessage("Never heard of " + ("aeiouAEIOU".IndexOf(UI.inputText[0]) < 0 ? "a " : "an ") + UI.inputText + "...");
				
				// Printed while attempts is 1, just before the final prompt, which runs with
				// attempts 0.
				if (attempts == 1) UI.DoQuickMessage("One last chance, butter-fingers...");
			}
			attempts--;
		}
	}
	
	/// <summary>
	/// Same four-prompt loop as ControlledPolymorph, but the name is looked up without lowercasing
	/// and may start with a count.
	/// </summary>
	public IEnumerator ControlledCreateMonster()
	{
		var attempts = 3;
		while (attempts >= 0) {
			yield return UI.DoModalInputDialog("Create Monster", "What creature do you wish to create?", "Cancel", "Create!");
			if (UI.messageAnswer == 0) yield break; // cancel
			
			if (!String.IsNullOrEmpty(UI.inputText)) {
				if (String.Compare(UI.inputText, "nothing", true)==0) {
					break;
				}
				var name = UI.inputText;
				var i=0;
				var populationCount = 0;
				// Leading digits form the count and the following whitespace is skipped, so "3
				// newts" gives a count of 3 and the name "newts". Input made only of digits keeps
				// the whole text as the name.
				while (i < name.Length && Char.IsDigit(name[i])) {
					populationCount = (int)(populationCount * 10 + Char.GetNumericValue(name[i++]));
				}
				while (i < name.Length && Char.IsWhiteSpace(name[i])) i++;
				if (populationCount == 0) populationCount = 1;
				if (i < name.Length) name = name.Substring(i);
				var mt = Dungeon.MonsterTypeNamed(name);
				if (mt != null) {
					var any = false;
					Creature spawn = null;
					for (var rep=1; rep<=populationCount; rep++) {
						// The first spawn appears 4 units ahead in the facing direction and each
						// later one at the previous spawn. After a failed spawn, spawn is null, so
						// the next attempt goes back to the spot ahead.
						spawn = Dungeon.instance.GenerateCreature(!spawn ? creature.transform.position + new Vector3(creature.IsFacingLeft() ? -4 : 4, 0, 0) : spawn.transform.position, mt, creature.rnd, false, true, true);
						if (spawn) any = true;
					}
					// One successful spawn is enough to end the command.
					if (any) {
						yield break;
					}
					UI.DoQuickMessage("Hmm... there seems to be a problem with the " + mt.name + " supply");
				} else UI.DoQuickMessage("Never heard of " + ("aeiouAEIOU".IndexOf(name[0]) < 0 ? "a " : "an ") + name + "...");
				
				if (attempts == 1) UI.DoQuickMessage("One last chance, butter-fingers...");
			}
			attempts--;
		}
	}

	public static void DoControlledLycanthropy()
	{
		instance.StartControlledLycanthropy();
	}

	public void StartControlledLycanthropy()
	{
		StartCoroutine(ControlledLycanthropy());
	}

	public IEnumerator ControlledLycanthropy()
	{
		var lyc = creature.LycanthropyType();
		// Answer 0 keeps the current form; any other answer triggers the lycanthropic change.
		yield return UI.DoModalDialog("Polymorph Control", "Do you wish to become " + lyc.LabelA() + "?", new string[]{"Stay " + creature.LabelA(), "Transmogrify!"});
		if (UI.messageAnswer == 0) yield break; // cancel

		creature.UncontrolledPolymorph();
	}

	public static void DoControlledTeleport()
	{
		instance.StartControlledTeleport();
	}

	public void StartControlledTeleport()
	{
		StartCoroutine(ControlledTeleport());
	}

	public IEnumerator ControlledTeleport()
	{
		if (!creature.CurrentRoom().teleportAllowed) {
			UI.DoMessage("Teleport", "Something about this place prevents you from teleporting.");
			yield break;
		}
		
		// scrollReadTime is removed for the duration of the location dialog and restored after a
		// teleport attempt.
		creature.time -= scrollReadTime;
		yield return UI.DoModalChooseLocation("Teleport", "Choose your destination.", "Teleport", new Vector3(200, 30, 0));
		if (UI.messageAnswer == 0) yield break; // cancel
		// Tries the exact spot first and then the room containing it. If both fail, the camera is
		// released.
		if (!creature.TeleportTo(UI.chosenLocation) && !creature.TeleportTo(Dungeon.instance.RoomAt(UI.chosenLocation))) {
			UI.DoQuickMessage("Mysterious forces prevent you from teleporting.");
			freezeCamera = false;
		}
		creature.time += scrollReadTime;
	}

	public static Potion FindInk()
	{
		// Returns null when the item named "ink" is missing or is not a Potion.
		var it = creature.FirstInventoryItem("ink");
		return it ? (it as Potion) : null;
	}

	public static void DoWriteWith(WritingImplement wi)
	{
		instance.StartWriteWith(wi);
	}

	public void StartWriteWith(WritingImplement wi)
	{
		StartCoroutine(WriteWith(wi));
	}

	/// <summary>
	/// Ink is looked up before the blank scroll is chosen and may be null when passed on. Write
	/// then asks which scroll to copy from and gives the blank that scroll's type.
	/// </summary>
	public IEnumerator WriteWith(WritingImplement wi)
	{
		var ink = FindInk();
		var y = UI.DoInventorySelectOneFiltered(creature.inventory, "Write on...", ItemIsBlank);
		if (y != null) {
			yield return y;
			if (UI.inventorySelectedItem) DoWrite(wi, UI.inventorySelectedItem as Scroll, ink);
		} else UI.DoQuickMessage("You have nothing blank to write on.");
	}

	public static void DoWrite(WritingImplement wi, Scroll s, Potion ink)
	{
		instance.StartWrite(wi, s, ink);
	}
	
	public void StartWrite(WritingImplement wi, Scroll s, Potion ink)
	{
		StartCoroutine(Write(wi, s, ink));
	}

	public IEnumerator Write(WritingImplement wi, Scroll s, Potion ink)
	{
		var y = UI.DoInventorySelectOneFiltered(creature.inventory, "Copy from...", ItemIsNonBlankScroll);
		if (y != null) {
			yield return y;
			if (UI.inventorySelectedItem) {
				creature.UseTime(1.5f);
				wi.WriteOn(s, UI.inventorySelectedItem.type, ink);
			}
		} else UI.DoQuickMessage("You have no scrolls to copy from.");
	}

	public static void DoZap(Wand wand, bool unwieldAfter)
	{
		instance.StartZapWand(wand, unwieldAfter);
	}
	
	public void StartZapWand(Wand wand, bool unwieldAfter)
	{
		StartCoroutine(ZapWand(wand, unwieldAfter));
	}

	/// <summary>
	/// For an unpaid wand the fee is a third of the shop price. It is announced only when the
	/// shopkeeper is alive and visible, and charged only if the zap is confirmed.
	/// </summary>
	public IEnumerator ZapWand(Wand wand, bool unwieldAfter)
	{
		var price = 0;
		if (wand.shopOwner) { // item is unpaid
			price = wand.shopOwner.Price(wand) / 3;
			if (wand.shopOwner.ShopKeeperAlive() && CanSee(wand.shopOwner.shopKeeper)) UI.DoQuickMessage("The usage fee will be " + price + " coins.");
		}
		
		var equipmentIndex = creature.FindEquipmentIndex(wand);
		if (equipmentIndex < 0) Debug.LogError("Wand not wielded");
		// An unidentified wand uses maxFiringRange instead of its own range.
		var range = !wand.type.identified ? maxFiringRange : wand.type.weaponAttack.range;
		var pivot = Util.FindRecursively(creature.transform, "Neck").position;
		yield return UI.DoModalChooseFiringDirection(wand.transform, wand.type.category, pivot, range, equipmentIndex, wand.LabelX(), "Choose a direction.");
		if (UI.messageAnswer == 1) {
			if (wand.shopOwner) { // item is unpaid
				wand.shopOwner.storeCredit -= price;
			}
			// Targeting yourself zaps the owner; any other choice may be shifted by confusion.
			if (UI.chosenTarget == creature) wand.ZapOwner();
			else wand.ZapAt(creature.MaybeConfusedTarget(UI.chosenLocation, pivot));
		}
		
		// Unwields only if the wand still exists and is still held by this creature.
		if (unwieldAfter && wand && wand.owner == creature) wand.DoAction("Unwield");
	}

	public void CastDirect(ItemType spell, Staff manaSource)
	{
		StartCoroutine(CastWithChoose(spell, manaSource, false));
	}

	public void CastDirectional(ItemType spell, Staff manaSource)
	{
		StartCoroutine(CastWithChoose(spell, manaSource, true));
	}

	public void DoStaffAttackStone(Staff staff)
	{
		var a = staff.compoundedItem as AttackStone;
		if (a) a.DoAttack(creature);
	}

	/// <summary>
	/// Checks mana against the staff when one is given and against the creature otherwise. The mana
	/// is deducted only after the target is confirmed with answer 1.
	/// </summary>
	public IEnumerator CastWithChoose(ItemType spell, Staff manaSource, bool directional)
	{
		var manaRequired = spell.ManaRequired();
		if (manaSource) {
			if (manaSource.mana < manaRequired) {
				UI.DoQuickMessage(manaSource.LabelYour() + " does not have enough mana to cast that spell.");
				yield break;
			}
		} else if (creature.mana < manaRequired) {
			UI.DoQuickMessage("You do not have enough mana to cast that spell.");
			yield break;
		}
		var range = spell.weaponAttack.range;
		var pivot = Util.FindRecursively(creature.transform, "Neck").position;
		if (directional) yield return UI.DoModalChooseFiringDirection(null, spell.category, pivot, range, -1, spell.Label(true, false, true), "Choose a direction.");
			else yield return UI.DoModalChooseTarget(spell.Label(true, false, true), "Choose a target.", "Cast", range);
		if (UI.messageAnswer == 1) {
			if (manaSource) {
				manaSource.mana -= manaRequired;
				DoStaffAttackStone(manaSource); // if some casted spells should not be enhanced, that should be decided here
			} else creature.mana -= manaRequired;
			
			ExerciseSkill(spell);
			
			EffectInput ei = null;
			if (UI.chosenTarget == creature) ei = new EffectInput(creature, "Fingers_L", spell, creature);
			else if (directional) ei = new EffectInput(creature, "Fingers_L", spell, creature.MaybeConfusedTarget(UI.chosenLocation, pivot));
			else ei = new EffectInput(creature, "Fingers_L", spell, UI.chosenTarget);
			
			var eff = spell.effects;
			eff.SendMessage("ActivateEffect", ei, SendMessageOptions.RequireReceiver);
			freezeCamera = false;

			if (directional) yield break; // no need to wait for a target in the case of directional casting
			creature.UseTime(spell.weaponAttack.duration);
		}
	}

	public static void DoFireLauncher(Weapon launcher, Projectile projectile, bool unwieldAfter)
	{
		instance.StartFireLauncher(launcher, projectile, unwieldAfter);
	}

	public void StartFireLauncher(Weapon launcher, Projectile projectile, bool unwieldAfter)
	{
		StartCoroutine(FireLauncher(launcher, projectile, unwieldAfter));
	}

	/// <summary>
	/// Range comes from the projectile's RangedAttack component. Only one projectile is split off a
	/// stack, and only after the shot is confirmed.
	/// </summary>
	public IEnumerator FireLauncher(Weapon launcher, Projectile projectile, bool unwieldAfter)
	{
		var equipmentIndex = creature.FindEquipmentIndex(launcher);
		if (equipmentIndex < 0) Debug.LogError("Launcher not wielded");
		var range = projectile.type.effects.GetComponent<RangedAttack>().Range(projectile);
		var pivot = Util.FindRecursively(creature.transform, "Neck").position;
		yield return UI.DoModalChooseFiringDirection(launcher.transform, launcher.type.category, pivot, range, equipmentIndex, launcher.LabelX() + " firing " + projectile.LabelX(), "Choose a direction.");
		if (UI.messageAnswer == 1) {
			if (projectile.count > 1) projectile = projectile.Unmerge(1) as Projectile;
			// Unpaid ammunition is charged at full price, and its shopOwner is cleared so it is no
			// longer treated as unpaid.
			if (projectile.shopOwner) { // item is unpaid
				var price = projectile.shopOwner.Price(projectile);
				if (projectile.shopOwner.ShopKeeperAlive() && CanSee(projectile.shopOwner.shopKeeper)) UI.DoQuickMessage("Damaged goods! That will be " + price + " coins.");
				projectile.shopOwner.storeCredit -= price;
				projectile.shopOwner = null;
			}
			projectile.FireAt(creature.MaybeConfusedTarget(UI.chosenLocation, pivot));
		}
		// Unwields whether or not the shot was confirmed.
		if (unwieldAfter) launcher.DoAction("Unwield");
	}

	public static void DoThrowWeapon(Weapon projectile, Item rewieldAfter)
	{
		instance.StartThrowWeapon(projectile, rewieldAfter);
	}

	public void StartThrowWeapon(Weapon projectile, Item rewieldAfter)
	{
		StartCoroutine(ThrowWeapon(projectile, rewieldAfter));
	}
}

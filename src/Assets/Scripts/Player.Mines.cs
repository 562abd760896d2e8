/*
 * Dialogue and crafting handlers for the player, written as iterator coroutines that yield UI
 * dialogs or lists and then read the shared UI.messageAnswer (and UI.inventorySelectedItem) once
 * the yield resumes, so an answer is valid only after its own dialog's yield. The gnome king's
 * progress is stored in his "quest" tag: empty before any offer, "y" while a quest is open, "n"
 * once it is settled. HelpLostLeprechaun runs SelectItemType as a nested coroutine and reads the
 * item-type index it leaves in UI.messageAnswer. The two wall checks set didInteract before
 * calling the wall's result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;


public partial class Player : MonoBehaviour {
	#region InteractiveWallResults
	/// <summary>
	/// With an empty quest tag the king's offer depends on gnome kills: 0 (or a "forgive" tag)
	/// makes the player a friend, 1 to 9 asks for the rats to be cleared, 10 to 29 asks 1000 gold,
	/// 30 or more banishes the player to the wine cellar.
	/// </summary>
	IEnumerable CheckGnomeKingMessage (Creature gnomeKing){
		// The key type is looked up by name once and kept in the field for later calls.
		if (wineCellarKey == null) wineCellarKey = Dungeon.ItemTypeOnlyNamed("wine cellar key");
		// The king must be alert, awake, alive and able to see the player; a living king who
		// cannot see the player only prints the closing message.
		if (gnomeKing.alert.On() && gnomeKing.sleep.Off() && gnomeKing.IsAlive() && gnomeKing.CanSee (creature)){
			float dx = Mathf.Abs (gnomeKing.transform.position.x - creature.transform.position.x);
			// Only horizontal distance is checked, so the player must be within 1 unit on x.
			if (dx <= 1){
					string quest = gnomeKing.Tag("quest");
					if (quest != "n"){
						int gkills = Dungeon.RaceKills(Race.Gnome);
						bool beginRevenge = false;
						if (quest == string.Empty){
							Item key = gnomeKing.inventory.FindFirst(wineCellarKey);
							String message = null;
							// Paying the 1000 gold adds "forgive" but leaves the quest tag empty,
							// so the next talk takes this branch, e.g. 15 kills plus "forgive"
							// earns the friend offer.
							if (gkills <= 0 || gnomeKing.TagBoolean("forgive")){
								Dungeon.instance.gnomishMines.ruledByPlayer = true;
								message = "you are a friend to my people. ";
								if (key) message += "I beg you, take this key to my wine cellar and slay the mighty beasts that have come to dwell there.";
								// In this branch rule passes to the player before the question;
								// answer 1 ("Yes") gives the key only if the king holds one, and
								// only then is the tag set to "y".
								yield return UI.DoModalDialog(gnomeKing.LabelThe(), message, new string[]{"No","Yes"});
								if (UI.messageAnswer == 1 && key) {
									gnomeKing.SetTag ("quest", "y");
									UI.DoQuickMessage ("You receive " + key.LabelA());
									creature.AddToInventory(key);
								}
							} else if (gkills < 10){
								message = "you have attacked my people, but we are desperate. ";
								if (key) message += "Take this key to my wine cellar. ";
								message += "Clear out the rats hiding " + (key ? "there" : "in the old wine cellar") + " and we shall forgive you.";
								yield return UI.DoModalDialog(gnomeKing.LabelThe(), message, new string[]{"No","Yes"});
								if (UI.messageAnswer == 1 && key) {
									gnomeKing.SetTag ("quest", "y");
									creature.AddToInventory(key);
									UI.DoQuickMessage ("You receive " + key.LabelA());
									// Unlike the friend branch, rule passes to the player only
									// after the quest is accepted.
									Dungeon.instance.gnomishMines.ruledByPlayer = true;
								}
							} else if (gkills < 30){
								message = "you have murdered my people, for 1000 gold, we will forgive you.";
								// A player with under 1000 coins gets a single-button dialog and
								// nothing changes.
								if (creature.inventory.TotalCoins() < 1000){
									yield return UI.DoModalDialog(gnomeKing.LabelThe(), message, new string[]{"I don't have it!"});
								} else {
									yield return UI.DoModalDialog(gnomeKing.LabelThe(), message, new string[]{"No","Yes"});
									if (UI.messageAnswer == 1 && key) {
										creature.inventory.RemoveCoins(1000);
										gnomeKing.inventory.AddCoins(1000);
										gnomeKing.AddTag("forgive");
										Dungeon.instance.gnomishMines.ruledByPlayer = true;
									}
								}
							} else {
								// The tag becomes "y" before the choice; answer 1 teleports the
								// player into the cellar, answer 0 ("Fight the King") starts
								// revenge.
								message = "you have viciously slain my people. For this, I banish you to the old wine cellar which is now home to mighty beasts.";
								gnomeKing.SetTag ("quest", "y");
								yield return UI.DoModalDialog(gnomeKing.LabelThe(), message, new string[]{"Fight the King", "Submit to punishment"});
								if (UI.messageAnswer == 1) creature.TeleportForcedTo(Dungeon.instance.gnomishMines.wineCellar);
								else beginRevenge = true;
							}
						} else if (quest == "y"){
							bool beasts_dead = Dungeon.instance.gnomishMines.AllBeastsKilled();
							string message = string.Empty;
							int goldtoremove = 0;
							// With 30 or more kills there is no question; the tag stays "y" until
							// the beasts are dead, then turns "n" and rule returns to the player.
							if (gkills >= 30){
								if (!beasts_dead)
									UI.DoMessage(gnomeKing.LabelThe(), "You! Guards!");
								else {
									UI.DoMessage(gnomeKing.LabelThe(), "So, the beasts are dead. Now begone before I tire of you.");
									Dungeon.instance.gnomishMines.ruledByPlayer = true;
									gnomeKing.SetTag ("quest", "n");
								}
							} else {
								// The second button reads "Yes (lie)" while beasts remain, so the
								// player knows the answer is false.
								yield return UI.DoModalDialog(gnomeKing.LabelThe(), "Have you slain the beasts yet?", new string[]{"No",(beasts_dead ? "Yes" : "Yes (lie)")});
								if (!beasts_dead) {
									if (UI.messageAnswer == 1){
										// A lie succeeds only with CHA above 19 and pays 500;
										// otherwise rule is revoked and revenge starts. Either way
										// the tag turns "n"; answering "No" leaves it at "y".
										if (creature.CHA.Value() > 19){
											message = "Excellent!";
											goldtoremove = 500;
										} else {
											UI.DoMessage(gnomeKing.LabelThe(), "Liar! You think I do not know the goings on in my own Kingdom? Guards!");
											Dungeon.instance.gnomishMines.ruledByPlayer = false;
											beginRevenge = true;
										}
										gnomeKing.SetTag ("quest", "n");
									}
								} else {
									// With the beasts dead the base reward is 500 after any gnome
									// kill, 1000 with none. Answering "No" adds 500 on a high
									// enough CHA roll, else takes 250: 5 kills gives 1000 or 250.
									goldtoremove = gkills != 0 ? 500 : 1000;
									if (UI.messageAnswer == 1 ) message = "Excellent!";
									else {
										message = "You are too modest! My scouts report the cellar is cleared!";
										if (creature.CHA.Value() > 20 + creature.rnd.Next (3)) goldtoremove += 500;
										else goldtoremove -= 250;
									}
									gnomeKing.SetTag ("quest", "n");
								}
							}
							// The reward moves from the king's coins to the player's, with the
							// king's line quoted in the message.
							if (goldtoremove != 0){
								gnomeKing.inventory.RemoveCoins(goldtoremove);
								creature.inventory.AddCoins(goldtoremove);
								UI.DoMessage(gnomeKing.LabelThe(), "\"" + message + "\"\n\nHe gives you " + goldtoremove + " gold coins.");
							}
						} else if (gkills >= 30) beginRevenge = true;
						// Revenge alerts the king's friends with an argument of 10, ends his peace
						// and adds 3 to its time.
						if (beginRevenge){
							gnomeKing.AlertFriends(10);
							gnomeKing.peace.Set(false);
							gnomeKing.peace.AddTime(3);
						}
					}
			}
		} else if (gnomeKing.IsAlive () && (!gnomeKing.CanSee (creature))) UI.DoMessage("Where are you?", gnomeKing.LabelThe() + " doesn't seem to notice you.");
	}
	#endregion InteractiveWallResults
	
	#region Select Item Type
	/// <summary>
	/// Builds matching index, label and icon arrays for item types that pass the filter and whose
	/// identified name does not start with "-". After the list closes, a non-negative answer is
	/// rewritten from list position to the index in Dungeon.instance.itemTypes, so callers index
	/// that array directly.
	/// </summary>
	IEnumerable SelectItemType(string title, string message, Func<ItemType, bool> filter){
		int[] index = new int[0];
		string[] labels = new string[0];
		Texture[] icons = new Texture[0];
		for (int i = 0, n = Dungeon.instance.itemTypes.Length; i < n; i++){
			ItemType type = Dungeon.instance.itemTypes[i];
			if (type.identifiedName[0] != "-"[0]){
				if (filter(type)){
					index = index.Concat(new int [] {i}).ToArray();
					labels = labels.Concat(new string[] {type.Label()}).ToArray();
					icons = icons.Concat(new Texture[] {type.Icon()}).ToArray();
				}
			}
		}
		yield return UI.DoList(labels, icons, title, message);
		if (UI.messageAnswer >= 0) UI.messageAnswer = index[UI.messageAnswer];
	}
	#endregion Select ItemType
	
	#region Help Lost Leprechaun
	/// <summary>
	/// Leaves at once if the screen is busy, the time delta is not positive, the leprechaun is more
	/// than 3 away, or it stands more than 0.1 above the player.
	/// </summary>
	IEnumerable HelpLostLeprechaun(CreatureAndTime ct, Player self_){
		if (UI.ScreenBusy()) yield break;
		if (ct.deltaT <= 0) yield break;
		if (ct.creature.DistanceTo(creature) > 3) yield break;
		if (ct.creature.transform.position.y - creature.transform.position.y > 0.1f) yield break;
		int leps_saved = creature.TagInt("mercy-Leprechaun", 0);
		int leps_killed = Dungeon.RaceKills(Race.Leprechaun);
		bool beginRevenge = false;
		// Hostility needs more kills than rescues and at least 2 kills: 2 killed with 1 saved
		// turns hostile, 1 killed with 0 saved does not.
		if (leps_killed > leps_saved && leps_killed > 1){
			UI.DoMessage(ct.creature.LabelThe(), "You're the one who has been slaying my people! Die!");
			ct.creature.peace.Set (false);
		} else if (leps_saved >= 3){
			yield return UI.DoModalDialog(ct.creature.LabelThe(),
				"You're the one who has been saving my people! We're actually cobblers, you know. I can make you some fancy shoes, or improve the ones you have.", 
				new string[]{"Later", "Improve", "New Boots"});
			if (UI.messageAnswer == 1){  // improve
				// A null result means no boots match the filter, which gives the "no boots" reply.
				YieldInstruction e = UI.DoInventorySelectOneFiltered(creature.inventory, "Improve", self_.IsBoots);
				if (e != null) {
					yield return e;
					if (UI.inventorySelectedItem){
						UI.inventorySelectedItem.Enchant(3);
						UI.DoMessage(ct.creature.LabelThe(), UI.inventorySelectedItem.LabelYour() + " glow brightly, and he disappears.");
						// Setting this flag ends with the leprechaun being removed after the boots
						// are enchanted by 3.
						beginRevenge = true;
					}
				} else {
					UI.DoMessage(ct.creature.LabelThe(), "You have no boots. Come back later.");
				}
			} else if (UI.messageAnswer == 2) {
				// The nested selection runs on self_ and must finish before the remapped item-type
				// index in UI.messageAnswer is read.
				yield return self_.StartCoroutine(self_.SelectItemType("New Shoes", "Choose your new shoes...", new Func<ItemType, bool>(self_.IsBootType)).GetEnumerator());
				if (UI.messageAnswer >= 0){
					Item item = Dungeon.instance.itemTypes[UI.messageAnswer].GenerateInactive(creature.CurrentRoom());
					if (item) {
						item.buc = BUC.Blessed;
						// The chosen boots are generated blessed at +4 and dropped next to the
						// leprechaun.
						item.enchantment = 4;
						item.DropNear (ct.creature);
						UI.DoMessage(ct.creature.LabelThe(), item.LabelA() + " appears and " + ct.creature.LabelThe() + " disappears.");
						beginRevenge = true;
					}
				}
			} else ct.creature.UseTime(5); // spend some time hanging out with his buddy
		} else {
			UI.DoMessage(ct.creature.LabelThe(), "I don't know you. Please be kind to my people.");
			ct.creature.UseTime(5);
		}
		if (beginRevenge){
			// Any death replacement is spawned at self_'s position, not the leprechaun's, before
			// the leprechaun's object is destroyed.
			if (ct.creature.deathReplacement) Instantiate(ct.creature.deathReplacement, self_.transform.position, self_.transform.rotation);
			ct.creature.DestroyGameObject ();
		}
	}
	#endregion Help Lost Leprechaun
	
	#region Mushrooms
	/// <summary>
	/// Waits one frame, then sorts every recipe from mycology levels 1 up to the current skill into
	/// those the carried red and blue mushrooms can cover and those they cannot.
	/// </summary>
	IEnumerable Mushrooms(){
		yield return null;
		PotionRecipe[] possiblePotions = new PotionRecipe[0];
		ItemType redmushroom = Dungeon.ItemTypeNamed("red mushroom", ItemCategory.Food);
		ItemType bluemushroom = Dungeon.ItemTypeNamed("blue mushroom", ItemCategory.Food);
		int hasRedMushrooms = creature.inventory.Count(redmushroom);
		int hasBlueMushrooms = creature.inventory.Count(bluemushroom);
		string[] cantMake = new string[0];
		for (int i = 1; i <= Player.mycology.Value(); i++){
			foreach (object entry in Dungeon.mycologyPotionRecipes[i]){
				PotionRecipe recipe;
				recipe = (PotionRecipe)entry;
				if (recipe.red <= hasRedMushrooms && recipe.blue <= hasBlueMushrooms)
					possiblePotions = possiblePotions.Concat(new PotionRecipe[] {recipe}).ToArray();
				else cantMake = cantMake.Concat(new string[] {recipe.item}).ToArray();
			}
		}
		string title = "Brew Potions";
		int count = possiblePotions.Length;
		string message = "You don't have enough mushrooms to make ";
		if (count == 0){
			message += "any potions.";
			UI.DoMessage(title, message);
		} else {
			string[] labels = new string[count];
			Texture[] icons = new Texture[count];
			ItemType[] types = new ItemType[count];
			for (int i = 0; i < count; i++){
				PotionRecipe recipe = possiblePotions[i];
				ItemType type = Dungeon.ItemTypeNamed(recipe.item, ItemCategory.Potion);
				types[i] = type;
				// A recipe needing 2 red and 1 blue gets a second line of the two counts joined by
				// " and "; a count of zero is left out along with the joiner.
				labels[i] = type.Label() + "\n" 
					+ (recipe.red == 0 ? string.Empty : Util.PluralNumber(recipe.red, "red mushroom")) 
					+ (recipe.blue == 0 ? string.Empty : (recipe.red == 0 ? string.Empty : " and ") + Util.PluralNumber(recipe.blue, "blue mushroom"));
				icons[i] = type.Icon();
			}
			// Names the recipes that cannot be made: with "A" and "B" the loop builds "A", then ",
			// ", "or " and "B", ending "A, or B potions."
			if (cantMake.Length > 0){
				for (int i = 0; i < cantMake.Length; i++){
					if (i > 0) message += ", ";
					if (i == cantMake.Length - 1) message += "or ";
					message += cantMake[i];
				}
				message += " potions.";
			} else message = count != 1 ? "You can make all of your mushroom recipes." : string.Empty;
			yield return UI.DoList(labels, icons, title, message, new string[]{"Cancel"});
			if (UI.messageAnswer >= 0){
				ItemType type = types[UI.messageAnswer];
				PotionRecipe recipe = possiblePotions[UI.messageAnswer];
				// Removes the recipe's red then blue counts, uses each removed item up, adds the
				// potion and spends 1 unit of time.
				Item[] used = creature.inventory.Remove(redmushroom, recipe.red).Concat(creature.inventory.Remove(bluemushroom, recipe.blue)).ToArray();
				foreach (Item item in used) item.UseUp ();
				creature.AddToInventory(type.GenerateInactive(creature.CurrentRoom()));
				UI.DoQuickMessage ("You make " + type.LabelA());
				creature.UseTime(1);
			}
		}
	}
	#endregion Mushrooms
	
	#region check spawning wall reveal
	/// <summary>
	/// Asks only when the wall has a question, with answer 1 being the wall's own answer text;
	/// otherwise it yields null so the iterator still takes one step.
	/// </summary>
	IEnumerable RevealSpawningWallCheck(SpawningWall sw){
		if (!string.IsNullOrEmpty(sw.interactQuestion)){
			yield return UI.DoModalDialog(sw.label, sw.interactQuestion, new string[]{"No", sw.interactAnswer});
			if (UI.messageAnswer == 1){
				didInteract = true;
				sw.DoInteractResult();
			}
		} else {
			yield return null;
		}
	}
	
	/// <summary>
	/// Unlike the spawning wall, an empty question here runs the result at once with no
	/// confirmation.
	/// </summary>
	IEnumerable InteractiveSpecialWallCheck(InteractiveSpecialWalls sw){
		string interactQuestion = sw.InteractQuestion();
		if (!string.IsNullOrEmpty(interactQuestion)){
			yield return UI.DoModalDialog(sw.InteractLabel(), interactQuestion, new string[]{"No", sw.interactAnswer});
			if (UI.messageAnswer == 1){
				didInteract = true;
				sw.DoInteractResult();
			}
		} else {
			didInteract = true;
			sw.DoInteractResult();
		}
	}
	
	#endregion check spawning wall reveal
	
}

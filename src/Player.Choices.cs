/*
 * Coroutines that run the player's interactive choices. Each one yields to a modal UI prompt
 * (dialog, location, direction, target, inventory pick or text input) and then reads the shared UI
 * result fields such as messageAnswer, chosenLocation, chosenTarget, inventorySelectedItem and
 * inputText. Those fields hold meaningful values only after the yield that fills them, so every
 * check must come after its prompt. Firing and throwing paths use the creature's "Neck" transform
 * as the origin and pass the chosen point through MaybeConfusedTarget. Shop-owned items charge a
 * fee by lowering shopOwner.storeCredit, and the throw paths then clear shopOwner.
 */
using UnityEngine;
using System.Collections;

public partial class Player : MonoBehaviour
{
	/// <summary>
	/// Button 0 is "Stay", so any other answer triggers the lycanthropy polymorph.
	/// </summary>
	IEnumerator DoPolymorphControlChoice() {
		MonsterType form = creature.LycanthropyType();
		yield return UI.DoModalDialog("Polymorph Control", "Do you wish to become " + form.LabelA() + "?", new string[] {"Stay " + creature.LabelA(), "Transmogrify!"});
		if (UI.messageAnswer != 0) {
			creature.UncontrolledPolymorph();
		}
	}

	IEnumerator DoTeleportChoice() {
		if (creature.CurrentRoom().teleportAllowed) {
			// scrollReadTime is taken off before the prompt and added back only when a location is
			// confirmed. Confirming leaves creature.time unchanged, and cancelling leaves it
			// reduced by scrollReadTime.
			creature.time -= scrollReadTime;
			yield return UI.DoModalChooseLocation("Teleport", "Choose your destination.", "Teleport", new Vector3(200,30,0));
			if (UI.messageAnswer != 0) {
				// The exact point is tried first and then the room at that point. The message
				// appears and the camera is released only when both attempts fail.
				if (!creature.TeleportTo(UI.chosenLocation) && !creature.TeleportTo(Dungeon.instance.RoomAt(UI.chosenLocation))) {
					UI.DoQuickMessage("Mysterious forces prevent you from teleporting.");
					freezeCamera = false;
				}
				creature.time += scrollReadTime;
			}
		} else {
			UI.DoMessage("Teleport", "Something about this place prevents you from teleporting.");
		}
	}

	IEnumerator DoCopyFromChoice(WritingImplement wi, Scroll s, Potion ink) {
		// A null instruction means no non-blank scroll is carried, so nothing is yielded and the
		// fallback message is shown.
		YieldInstruction selectionChoice = UI.DoInventorySelectOneFiltered(creature.inventory, "Copy from...", ItemIsNonBlankScroll);
		if (selectionChoice != null) {
			yield return selectionChoice;
			// The selection can be empty if the picker is dismissed. Time is spent only when a
			// scroll was chosen, and only its type is copied onto s.
			if (UI.inventorySelectedItem) {
				creature.UseTime(1.5f);
				wi.WriteOn(s, UI.inventorySelectedItem.type, ink);
			}
		} else {
			UI.DoQuickMessage("You have no scrolls to copy from.");
		}
	}

	IEnumerator DoZapWandChoice(Wand wand, bool unwieldAfter) {
		int fee = 0;
		if (wand.shopOwner) {
			// The fee is a third of the shop price, using integer division: a price of 90 gives 30
			// and a price of 100 gives 33.
			fee = wand.shopOwner.Price(wand) / 3;
			if (wand.shopOwner.ShopKeeperAlive() && CanSee(wand.shopOwner.shopKeeper))
				UI.DoQuickMessage("The usage fee will be " + fee + " coins.");
		}
		int wieldedIndex = creature.FindEquipmentIndex(wand);
		if (wieldedIndex < 0) Debug.LogError("Wand not wielded");
		// The prompt's range depends on identification: the true attack range when identified,
		// otherwise maxFiringRange.
		float range = wand.type.identified ? wand.type.weaponAttack.range : maxFiringRange;
		Vector3 origin = Util.FindRecursively(creature.transform, "Neck").position;
		yield return UI.DoModalChooseFiringDirection(wand.transform, wand.type.category, origin, range, wieldedIndex, wand.LabelX(), "Choose a direction.");
		if (UI.messageAnswer == 1) {
			// The fee is charged on every confirmed zap, even when the keeper is dead or unseen
			// and no fee message was shown.
			if (wand.shopOwner)	wand.shopOwner.storeCredit -= fee;
			if (UI.chosenTarget == creature) wand.ZapOwner();
			else wand.ZapAt(creature.MaybeConfusedTarget(UI.chosenLocation, origin));
		}
		// The wand can be destroyed or change owner during the zap, so the Unity object test and
		// the owner check guard the unwield.
		if (unwieldAfter && wand && wand.owner == creature)
			wand.DoAction("Unwield");
	}

	IEnumerator DoCastChoice(ItemType spell, Staff manaSource, bool directional, Player self_) {
		// Mana is checked against the staff when one is given, otherwise against the creature. It
		// is deducted only after the prompt is confirmed.
		float manaRequired = spell.ManaRequired();
		if (manaSource) {
			if (manaSource.mana < manaRequired) {
				UI.DoQuickMessage(manaSource.LabelYour() + " does not have enough mana to cast that spell.");
				yield break;
			}
		} else if (creature.mana < manaRequired) {
			UI.DoQuickMessage("You do not have enough mana to cast that spell.");
			yield break;
		}
		float range = spell.weaponAttack.range;
		Vector3 origin = Util.FindRecursively(creature.transform, "Neck").position;
		if (directional) {
			// A directional cast has no weapon transform and no equipment slot, so null and -1 are
			// passed.
			yield return UI.DoModalChooseFiringDirection(null, spell.category, origin, range, -1, spell.Label(true,false,true), "Choose a direction.");
		} else {
			yield return UI.DoModalChooseTarget(spell.Label(true,false,true), "Choose a target.", "Cast", range);
		}
		if (UI.messageAnswer == 1) {
			if (manaSource) {
				manaSource.mana -= manaRequired;
				self_.DoStaffAttackStone(manaSource);
			} else creature.mana -= manaRequired;

			ExerciseSkill(spell);

			EffectInput targetingParams = null;
			// Self-targeting uses the creature, a directional cast goes through
			// MaybeConfusedTarget, and a targeted cast uses chosenTarget directly.
			if (UI.chosenTarget == creature) targetingParams = new EffectInput(creature, "Fingers_L", spell, creature);
			else if (directional) targetingParams = new EffectInput(creature, "Fingers_L", spell, creature.MaybeConfusedTarget(UI.chosenLocation, origin));
			else targetingParams = new EffectInput(creature, "Fingers_L", spell, UI.chosenTarget);
			GameObject effect = spell.effects;
			EffectFunctions ef = effect.GetComponent<EffectFunctions>();
			// With RequireReceiver, Unity logs an error if nothing on the effect object handles
			// ActivateEffect.
			effect.SendMessage("ActivateEffect", targetingParams, SendMessageOptions.RequireReceiver);

			freezeCamera = false;
			// Only non-directional casts spend the spell's duration here.
			if (!directional) creature.UseTime(spell.weaponAttack.duration);
		}
	}

	IEnumerator DoFireChoice(Weapon launcher, Projectile projectile, bool unwieldAfter) {
		int wieldedIndex = creature.FindEquipmentIndex(launcher);
		if (wieldedIndex < 0) Debug.LogError("Launcher not wielded");
		// The range comes from the RangedAttack on the projectile type's effect object, computed
		// for this projectile.
		float range = projectile.type.effects.GetComponent<RangedAttack>().Range(projectile);
		Vector3 origin = Util.FindRecursively(creature.transform, "Neck").position;

		yield return UI.DoModalChooseFiringDirection(launcher.transform, launcher.type.category, origin, range, wieldedIndex, launcher.LabelX() + " firing " + projectile.LabelX(), "Choose a direction.");
		if (UI.messageAnswer == 1) {
			if (projectile.count > 1)
				projectile = projectile.Unmerge(1) as Projectile; // won't pickup when it lands, so only fire one
			if (projectile.shopOwner) {
				int fee = projectile.shopOwner.Price(projectile);
				if (projectile.shopOwner.ShopKeeperAlive() && CanSee(projectile.shopOwner.shopKeeper))
					UI.DoQuickMessage("Damaged goods! That will be " + fee + " coins.");
				// The full price is charged and shopOwner is cleared, so the fired item is no
				// longer shop property.
				projectile.shopOwner.storeCredit -= fee;
				projectile.shopOwner = null;
			}
			projectile.FireAt(creature.MaybeConfusedTarget(UI.chosenLocation, origin));
		}
		// The launcher is unwielded whether or not the shot was confirmed.
		if (unwieldAfter) launcher.DoAction("Unwield");
	}

	IEnumerator DoThrowChoice(Weapon projectile, Item rewieldAfter) {
		// Items that need a launcher are refused before any prompt.
		if (projectile.IsProjectile()) {
			UI.DoMessage("Throw", "You cannot throw " + projectile.LabelA() + " by hand.");
			yield break;
		}
		int wieldedIndex = creature.FindEquipmentIndex(projectile);
		if (wieldedIndex < 0) Debug.LogError("Weapon not wielded");
		Vector3 origin = Util.FindRecursively(creature.transform, "Neck").position;
		// The hand-throw range comes from the dungeon's shared generic throw effect.
		float range = Dungeon.instance.genericThrowEffect.GetComponent<RangedAttack>().Range(projectile);

		yield return UI.DoModalChooseFiringDirection(projectile.transform, projectile.type.category, origin, range, wieldedIndex, "Throw " + projectile.LabelA(), "Choose a direction.");
		if (UI.messageAnswer == 1) {
			if (projectile.shopOwner) {
				int fee = projectile.shopOwner.Price(projectile);
				if (projectile.shopOwner.ShopKeeperAlive() && CanSee(projectile.shopOwner.shopKeeper))
					UI.DoQuickMessage("Damaged goods! That will be " + fee + " coins.");
				projectile.shopOwner.storeCredit -= fee;
				projectile.shopOwner = null;
			}
			projectile.ThrowAt(creature.MaybeConfusedTarget(UI.chosenLocation, origin));
		}
		// The previous item is re-wielded whether or not the throw was confirmed.
		if (rewieldAfter) rewieldAfter.DoAction("Wield");
	}

	IEnumerator DoThrowChoice(Item projectile) {
		Vector3 origin = Util.FindRecursively(creature.transform, "Neck").position;
		// A generic item has no wielded slot and no computed range, so it uses -1 and
		// maxFiringRange.
		yield return UI.DoModalChooseFiringDirection(null, projectile.type.category, origin, maxFiringRange, -1, "Throw " + projectile.LabelA(), "Choose a direction.");

		if (UI.messageAnswer == 1) {
			if (UI.chosenTarget == creature)
				UI.DoQuickMessage("You can't throw things at yourself!");
			else {
				if (projectile.shopOwner) {
					int fee = projectile.shopOwner.Price(projectile);
					if (projectile.shopOwner.ShopKeeperAlive() && CanSee(projectile.shopOwner.shopKeeper))
						UI.DoQuickMessage("Damaged goods! That will be " + fee + " coins.");
					projectile.shopOwner.storeCredit -= fee;
					projectile.shopOwner = null;
				}
				projectile.ThrowAt(creature.MaybeConfusedTarget(UI.chosenLocation, origin));
			}
		}
	}

	IEnumerator DoFillLampChoice(Lamp lamp, Player self_) {
		yield return null;
		// The filter offers only potions passing IsBlackPotion, and the chosen potion is
		// identified whatever it turns out to be.
		YieldInstruction selectionChoice = UI.DoInventorySelectOneFiltered(creature.inventory, "Fill with...", IsBlackPotion);
		if (selectionChoice != null) {
			yield return selectionChoice;
			Item potion = UI.inventorySelectedItem;
			if (potion) {
				potion.IdentifyType();
				if (potion.type.identifiedName == "oil") {
					// enchantment serves as the fuel level, and each oil adds 800. For example,
					// 1500 becomes 2300, which reports "full". At 2000 or more the oil spills and
					// fumbling lasts 120.
					if (lamp.enchantment >= 2000) {
						UI.DoQuickMessage("Oil pours everywhere. What a mess.");
						creature.Fumble(120);
					} else {
						lamp.enchantment += 800;
						UI.DoQuickMessage(lamp.enchantment < 2000 ? "Your lamp is fuller." : "Your lamp is full.");
					}
				} else {
					// Any non-oil potion destroys the lamp, and the potion is used up in every
					// case.
					UI.DoQuickMessage("Your lamp is destroyed.");
					lamp.UseUp();
				}
				potion.UseUp();
			}
		} else {
			UI.DoQuickMessage("You have no potions that look like oil.");
		}
	}

	//  ~wish / wish for
	IEnumerator DoWishes(string title, string prompt, string tooMuchMessage, float value, ItemsChoosenCallback withItems) {
		// bonus holds a leading number from the wish text, and response is the message shown once
		// the loop ends.
		int bonus = 0;
		int wishC = 0;
		string response = string.Empty;
		UI.inputText = string.Empty;

		// tries counts down from 3 to 0, so up to four prompts are given.
		for(int tries = 3; tries >= 0; tries--) {
			// The previous input is passed in as the default text.
			yield return UI.DoModalInputDialog(title, prompt, UI.inputText, string.Empty, "Wish!");

			string input = UI.inputText.Trim();
			// Replace strips these phrases anywhere in the text. For example, "give me new sword"
			// becomes "sword".
			input = input.Replace("I wish for ", string.Empty);
			input = input.Replace("i wish for ", string.Empty);
			input = input.Replace("I wish ", string.Empty);
			input = input.Replace("i wish ", string.Empty);
			input = input.Replace("i want ", string.Empty);
			input = input.Replace("I want ", string.Empty);
			input = input.Replace("i had ", string.Empty);
			input = input.Replace("I had ", string.Empty);
			input = input.Replace("you to ", string.Empty);
			input = input.Replace("give me ", string.Empty);
			input = input.Replace("Give me ", string.Empty);
			input = input.Replace("better ", string.Empty);
			input = input.Replace("new ", string.Empty);
			// For example, "more powerful sword" becomes "more +3 sword".
			input = input.Replace("powerful ", "+3 "); // So it works with "more powerful", but "less powerful" won't get horribly wrong.
			if (!string.IsNullOrEmpty(input)) {
				if (string.Compare(input, "nothing", true) == 0) break; // breaking exit

				Item[] choice = null;
				// If nothing matches, the lower-cased text is tried again. The last argument is 3
				// when value is at most 100000 and 1000 above that.
				choice = Item.GenerateNamedItems(input, creature.rnd, creature.CurrentRoom(), (int) value, (value <= 100000)? 3 : 1000);
				if (choice == null || choice.Length == 0) choice = Item.GenerateNamedItems(input.ToLower(), creature.rnd, creature.CurrentRoom(), (int) value, (value <= 100000)? 3 : 1000);  // Lowercase for Keyword matching

				// A null result uses up a try with tooMuchMessage. An empty array falls through to
				// the keyword and creature handling below.
				if (choice == null) {
					UI.DoQuickMessage(tooMuchMessage);
					continue;
				} else {
					PostWish(input, title, choice.Length > 0);
					if (choice != null && choice.Length > 0) {
						withItems(choice);
						break; // breaking exit
					}
					// Consumable or Creature need to be "handled" inside this method
					response = "There you have it.";
					bonus = 0; // Local variable for this
					wishC = 0; // For parsing the begin of the input string

					// Try to parse the begin for numbers to enable ~give me 65 health"
					while(wishC < input.Length && char.IsDigit(input[wishC])) {
						bonus = (bonus * 10) + (int) char.GetNumericValue(input[wishC]);
						wishC++;
					}
					while(wishC < input.Length && char.IsWhiteSpace(input[wishC])) wishC++; // Removing spaces between number and keyword
					input = input.Substring(wishC).ToLower(); // Removing numbers and spaces
					// Now input has only the natural text String and bonus the Number; response is the output String to the player

					// --> Consumables choosen:
					if (input == "hp" || input == "heal" || input == "heal me" || input == "max health" || input == "health" || input == "hitpoints" || input == "hit points") {
						// bonus is clamped to value/100 and then to 35. With value 5000, a bonus
						// of 65 becomes 50 and then 35, while 10 stays 10.
						if(bonus < 1 || bonus > (value/100)) bonus = (int) (value/100);
						if(bonus > 35) bonus = 35;
						creature.AddHP(bonus, bonus); // Ignore the healingFactor to enable ~give me 50 health
						response = string.Empty;

						break; // breaking exit

					} else if (input == "mana" || input == "magic" || input == "power") {
						// The same clamp applies, capped at 25, raising both maximum and current
						// mana.
						if(bonus < 1 || bonus > (value/100)) bonus = (int) (value/100);
						if(bonus > 25) bonus = 25;

						creature.manaMax += bonus;
						creature.mana += bonus;
						response = "You gain some mana.";

						break; // breaking exit
					} else if (input == "butter-fingers") {
						creature.Fumble(1 + bonus);
						break;
					} else if (input == "level up" || input == "level me up") {
						response = "You feel more experienced.";
						// Level-up XP is value/20+1, so value 1000 gives 51.
						creature.GainXP((int) ((value/20) + 1));
						break; // breaking exit
					} else if (input == "xp" || input == "experience") {
						// With no number, XP defaults to value/22+1, and any number is capped at
						// value/20+1.
						if(bonus < 1) bonus = (int) ((value/22) + 1);
						response = "You feel more experienced.";
						creature.GainXP((int) (Mathf.Min(bonus, ((value/20) + 1))));
						break; // breaking exit
					} else if (input == "skill") {
						// The argument is at most 1, and below value 5000 it is a fraction: 2500
						// gives 0.5.
						GainRandomSkillLevel(Mathf.Min(1, ((value/5000))));
						break; // breaking exit
					} else if (value == 999999) { // = immortal secret wishes
						if (input == "map") {
							Minimap.RevealAllWalls();
							break; // breaking exit
						}
						if (input == "id") {
							Item[] iarr = creature.inventory.items;
							for(int i = 0; i < iarr.Length; i++) iarr[i].IdentifyFullySilently();
							break; // breaking exit
						}
						if (input == "mushroom patch") {
							Mushroom.MakePatch(creature.CurrentRoom());
							break;
						}
					}

					// --> Creatures choosen:
					input = input.Replace("a ", string.Empty); // Cleanup unnecessary words
					input = input.Replace("an ", string.Empty);
					MonsterType monType = Dungeon.MonsterTypeNamed(input);
					// A trailing "s" is dropped as a second try: "rats" becomes "rat".
					if (monType == null && input.Length > 0 && input[input.Length -1] == 's') // Try to remove trailing "s" if no creature type found yet
						monType = Dungeon.MonsterTypeNamed(input.Substring(0, input.Length-1));

					// Difficulty must be at most value/50, so value 500 allows up to 10. The new
					// monster is made alert, awake and tame.
					if (monType != null && monType.difficulty <= (value/50) && Dungeon.NotAllowSpecial(monType)) {
						Creature newMon = Dungeon.instance.GenerateMonster(creature.CurrentRoom(), monType);
						if (newMon) {
							newMon.alert.Set(true);
							newMon.sleep.Set(false);
							newMon.tame.Set(true);
							break; // breaking exit
						}
					}

					// If nothing matched, response is cleared and an article is added for the
					// message: "orb" becomes "an orb".
					response = string.Empty;
					if(!input.StartsWith("the ") && !input.StartsWith("a ") && !input.StartsWith("an "))
						input = ((input.Length == 0 || "aeiouAEIOU".IndexOf(input[0]) < 0) ? "a " : "an ") + input;
					UI.DoQuickMessage("Never heard of " + input + "..."); // As default error answer
				}
			}

			// Empty input never breaks the loop; it only earns these hints until the tries run
			// out.
			if(tries == 1) UI.DoQuickMessage("One last chance, butter-fingers...");
			else if (tries > 1 && string.IsNullOrEmpty(UI.inputText)) UI.DoQuickMessage("You want nothing?");
		}

		// "There you have it." is shown for the keyword and creature exits that leave response
		// unchanged.
		if (!string.IsNullOrEmpty(response)) UI.DoQuickMessage(response);

	}

	// The beggar hands the player the reward, as BegForLife's mercy does; false if the beggar died meanwhile.
	public virtual bool Donate(Creature beggar, Item reward, string yesMessage) {
		if (beggar.IsDead()) return false;
		// The reward may be null, in which case nothing is dropped.
		if (reward) reward.DropNear(creature);
		if (!string.IsNullOrEmpty(yesMessage)) UI.DoQuickMessage(yesMessage);
		return true;
	}

	IEnumerator DoGemPrompterChoice(Creature beggar, Item reward, string prompt, string yesMessage, Player self_) {
		/* http://nethackwiki.com/wiki/Gem_altar#Gem_altar_alignment_sacrifice says:
		 * The altar will give the deity's preferred type of gem.
		 * (In 3.4.3, the reward for Neutral-Neutral is a lump of royal jelly instead).
		 * <- so surely a nice chance for alternative content. Let's see how that will work in Venture.
		 */
		yield return UI.DoModalDialog("Gem Altar", prompt, new string[] {"Sure then", "Nevermind"});
		// Answer 0 is "Sure then". The one-second pause follows a successful donation or a
		// refusal, but not a donation to a beggar who has died.
		if (UI.messageAnswer == 0) {
			if (self_.Donate(beggar, reward, yesMessage)) {
				yield return new WaitForSeconds(1);
			}
		} else {
			yield return new WaitForSeconds(1);
		}
	}

}

using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using UnityEngine;
using System.Xml.Serialization;

public partial class Player : MonoBehaviour {

	public IEnumerator<YieldInstruction> ChooseSpell(string title, int def, bool includeStaff, bool includeSpecialAttacks) {
		int candidates = creature.spells.Length;
		int[] staves = includeStaff ? creature.SlotsOfImbuedStaves() : new int[0];
		Attack[] attacks = includeSpecialAttacks ? creature.SpecialAttacks() : new Attack[0];
		candidates += staves.Length + attacks.Length;
		if (candidates > 0) {

			LearnedSpell ls = null;
			ItemType spell = null;
			if (def < 0 || def >= creature.spells.Length) {
				string[] names = new string[candidates];
				Texture[] icons = new Texture[candidates];
				for (int s=0; s<names.Length; s++) if (s < staves.Length) {
					Staff staff = creature.equipmentSlots[staves[s]] as Staff;
					names[s] = staff.Label(1, false, true);
					icons[s] = staff.Icon();
				} else if (s-staves.Length < attacks.Length) {
					names[s] = attacks[s-staves.Length].PluralVerb(false);
					icons[s] = UI.instance.beastAbilityIcon;
				} else {
					ls = creature.spells[s-staves.Length-attacks.Length];
					spell = ls.type;
					names[s] = SpellLabel(ls);
					icons[s] = spell.Icon();
				}
				bool more = creature.spells.Length>4;
				YieldInstruction ui = UI.DoList(names, icons, title, string.Empty, more ? new string[] {"Cancel", "Arrange...", "Read..."} : new string[] {"Cancel", "Read..."});
				if (staves.Length > 0) {
					yield return null;
					UI.doubleDownInput = UI.input.castSpell;
				}
				yield return ui;
				if (UI.messageAnswer >= 0) { // not cancelled
					if (UI.messageAnswer < staves.Length) {
						Staff staff = creature.equipmentSlots[staves[UI.messageAnswer]] as Staff;
						staff.DoAction("Cast");
						UI.messageAnswer = -1-UI.messageAnswer;
						yield break;
					} else {
						UI.messageAnswer -= staves.Length;
						if (UI.messageAnswer < attacks.Length) {
							Attack a = attacks[UI.messageAnswer];
							if (creature.mana > creature.manaMax/4) {
								creature.mana -= creature.manaMax/4;
								if (a.name.IndexOf("%nyou")>=0) { // cast a spell on self
									new EffectInput(creature).Activate(a.effect);
									creature.UseTime(a.duration);
								} else {
									yield return UI.DoModalChooseTarget("Special Ability", "Choose a target.", a.PluralVerb(false), a.range);
									if (UI.messageAnswer == 1) {
										freezeCamera = false;
										UI.chosenTarget.BeAttacked(a, creature, null, null);
										creature.UseTime(a.duration);
										UI.messageAnswer = -1;
									}
								}
							} else UI.DoQuickMessage("You don't have enough mana to "+a.PluralVerb(false));
							UI.messageAnswer = -1;
							yield break;
						} else {
							UI.messageAnswer -= attacks.Length;
							ls = creature.spells[UI.messageAnswer];
							spell = ls.type;
						}
					}
				} else {
					if (more) {
						UI.messageAnswer ++;
						if (UI.messageAnswer == -1) {
							yield return null;
							StartCoroutine_Auto(ArrangeSpells()); // arrange spells
						}
					}
					if (UI.messageAnswer == -2) yield return StartCoroutine_Auto(ReadSomething()); // read something
					UI.messageAnswer = -99;
					yield break;
				}
			} else {
				UI.messageAnswer = def;
				ls = creature.spells[def];
				spell = ls.type;
			}
			if (spell != null) {
				float mana = spell.ManaRequired();
				if (creature.mana < mana) {
					UI.DoQuickMessage("You do not have enough mana to cast that spell.");
					UI.messageAnswer = -1;
				} else {
					if (ls.forgetTime <= creature.time) {
						yield return UI.DoModalMessage(spell.identifiedName, "You don't remember that spell anymore.");
						UI.messageAnswer = -1;
					} else {
						float chance = SkillCastChance(spell);
						if (chance==0) {
							if (creature.confusion.On()) UI.DoQuickMessage("You are too confused to cast that.");
							else UI.DoQuickMessage("You do not have sufficient skill with "+SkillLabel(spell)+" to cast that.");
							UI.messageAnswer = -1;
						} else {
							bool retry = true;
							while (retry) {
								if (creature.rnd.NextDouble() <= chance) yield break;
								creature.UseTime(spell.weaponAttack.duration*0.5f);
								creature.mana -= mana*0.5f;
								if (creature.mana < mana || UI.ScreenBusy()) {
									UI.DoQuickMessage("You fail to cast the spell correctly.");
									retry = false;
									UI.messageAnswer = -1;
								} else {
									int again = UI.messageAnswer;
									yield return UI.DoModalDialog(spell.identifiedName, "You fail to cast the spell correctly.", new string[] {"Cancel", "Try Again"});
									retry = UI.messageAnswer==1;
									UI.messageAnswer = retry ? again : -1;
								}
							}
						}
					}
				}
			}
		} else {
			Item book = creature.inventory.FindFirst(ItemCategory.Spellbook);
			if (book) {
				yield return UI.DoModalDialog("Spells", "You know no spells.", new string[] {"Cancel", "Read..."});
				if (UI.messageAnswer == 1) yield return StartCoroutine_Auto(ReadSomething());
			} else yield return UI.DoModalMessage("Spells", "You know no spells.");
			UI.messageAnswer = -1;
		}
	}

	public IEnumerator<Coroutine> ChooseQuickSpell(int spellNumber) {
		UI.SkipTutorial("casting");
		UI.GiveTutorial("castingchance", "Your chance to cast a spell is limited by your skills and by any metal weapons and armour you are using. Being smart helps too.");
		yield return StartCoroutine_Auto(ChooseSpell("Cast a spell", spellNumber-1, true, true));
		if (UI.messageAnswer >= 0) {
			ItemType spell = creature.spells[UI.messageAnswer].type;
			if (!UI.mobile) UI.GiveTutorial("castingkeys", "You can also cast spells by pressing the number corresponding to its order in your spell list, so 1 to cast "+creature.spells[0].type.identifiedName+".");
			StartCoroutine_Auto(CastSpell(spell, null));
		}
	}

	IEnumerator<YieldInstruction> CastSpell(ItemType spell, Staff manaSource) {
		GameObject effects = spell.effects;
		EffectFunctions fx = effects.GetComponent<EffectFunctions>();
		bool retry = true;
		while (retry) {
			retry = false;
			if (fx && fx.CastStyle()==CastSty.Direction) {
				yield return null;
				CastDirectional(spell, manaSource);
			} else if (fx && fx.CastStyle()==CastSty.Target) {
				yield return null;
				CastDirect(spell, manaSource);
			} else {
				float mana = spell.ManaRequired();
				if (manaSource) {
					manaSource.mana -= mana;
					DoStaffAttackStone(manaSource);
				} else {
					ExerciseSkill(spell);
					creature.mana -= mana;
				}
				EffectInput input = new EffectInput(creature, "Fingers_L", spell);
				effects.SendMessage("ActivateEffect", input);
				creature.UseTime(spell.weaponAttack.duration);
				if (fx && fx.WorthRecasting(input) && !UI.ScreenBusy()) {
					yield return UI.DoModalDialog(spell.identifiedName, string.Empty, new string[] {"Stop", "Again"});
					retry = UI.messageAnswer==1;
				}
			}
		}
	}

	IEnumerator<YieldInstruction> Loot(Container c, Door onDoor) {
		Shop owner = c.shopOwner;
		bool guarded = owner && owner.ShopKeeperPresent() && owner.ShopKeeperAlive();
		if (guarded) {
			yield return UI.DoModalDialog(owner.shopKeeper.characterName, "\"Leave that chest alone!\"", new string[] {"OK", "Loot it!"});
			if (UI.messageAnswer==0) yield break;
		}
		Item tool = creature.UnlockingTool(string.Empty);
		bool backToLock = true;
		if (c.locked) {
			if (tool) {
				yield return UI.DoModalDialog(c.LabelX(), c.LabelThe()+" is locked, do you want to unlock it?", new string[] {"No", "Unlock"});
				if (UI.messageAnswer > 0) c.DoAction("Unlock"); else yield break;
			} else {
				while (c.locked) {
					yield return UI.DoModalDialog(c.LabelX(), c.LabelThe()+" is locked, do you want to force the lock with a weapon, or try to kick it open?", new string[] {"No", "Force", "Kick"});
					if (UI.messageAnswer==2) c.DoAction("Kick");
					else if (UI.messageAnswer==1) {
						Item weapon = creature.FirstEquipped(ItemCategory.Weapon);
						YieldInstruction ui = UI.DoInventorySelectOneFiltered(creature.inventory, "Force with what?", ItemCanForce);
						if (ui == null) yield break;
						yield return ui;
						if (UI.inventorySelectedItem) {
							if (!UI.inventorySelectedItem.equipped) {
								if (weapon && !weapon.DoAction("Unequip")) yield break;
								if (!UI.inventorySelectedItem.DoAction("Equip")) yield break;
							}
							bool forced = c.DoAction("Force"+creature.FindEquipmentIndex(UI.inventorySelectedItem));
							if (weapon && !weapon.equipped && UI.inventorySelectedItem.DoAction("Unequip") && weapon) weapon.DoAction("Wield"); // hmmm, complicated, too complicated?
							if (!forced) yield break;
						} else yield break;
					} else yield break;
				}
			}
			backToLock = false;
		}
		if (guarded && owner.shopKeeper) owner.Steal(new Item[] {c});
		if (backToLock && c.lockable && tool) {
			string title = c.LabelX();
			string[] options = new string[] {"No", "Pick Up", "Lock", "In"};
			string things = string.Empty;
			if (c.inventory.items.Length <= 0) title = "Empty "+title; else {
				options = options.Concat(new string[] {"Out"}).ToArray();
				things = ", take stuff out";
			}
			yield return UI.DoModalDialog(title, "Do you want to put stuff in"+things+", or lock "+c.LabelThe()+"?", options);
			if (UI.messageAnswer== 2) c.locked = true;
			if (UI.messageAnswer > 2) UI.messageAnswer --;
		} else {
			string title = c.LabelX();
			string[] options = new string[] {"No", "Pick Up", "In"};
			string things = string.Empty;
			if (c.inventory.items.Length <= 0) title = "Empty "+title; else {
				options = options.Concat(new string[] {"Out"}).ToArray();
				things = ", or take stuff out";
			}
			yield return UI.DoModalDialog(title, "Do you want to put stuff in"+things+"?", options);
		}
		if (UI.messageAnswer == 1) { didInteract = true; StartCoroutine_Auto(PickUp(PickUpMode.Quick)); }
		else if (UI.messageAnswer == 2) { didInteract = true; c.DoAction("Add Stuff"); }
		else if (UI.messageAnswer == 3) { didInteract = true; c.DoAction("Remove Stuff"); }
		yield break;
	}

	public IEnumerator<YieldInstruction> AddItems(Container c) {
		Inventory sack = creature.inventory;
		YieldInstruction ui = UI.DoInventorySelectMultipleFiltered(sack, "Inventory", "Move to "+c.LabelX(), c.ItemNotEquippedAndNotContainer);
		if (ui != null) {
			yield return ui;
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
		yield return null;
		StartCoroutine_Auto(HandleDoor(d, autoOpen));
	}
}

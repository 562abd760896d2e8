/*
 * Runs the player's interactive commands as Unity coroutines: reading, eating, throwing, zapping,
 * dropping, casting spells, timed occupations, looting containers and using doors. Each static Do…
 * method forwards to the singleton instance, whose Start… method launches the matching coroutine.
 * Most coroutines yield a UI dialog and then read the shared UI.messageAnswer, and they often
 * rewrite that value to tell their caller what happened. The didInteract flag is also shared: the
 * looting and door coroutines set it, and LockLoot and EatSomething read it afterwards to decide
 * whether to try a fallback action.
 */
using System.Collections;
using UnityEngine;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

public partial class Player : MonoBehaviour {

	public virtual IEnumerator ReadSomething ()
	{
		string elsesp = string.Empty;
		// If the player stands at a Graffiti wall, it is read first and its dialog awaited, so the
		// inventory prompt's empty message becomes "You have nothing else to read."
		if ((UnityEngine.Object) (currentSpecialWalls as Graffiti)) {
			StartCoroutine_Auto (currentSpecialWalls.Interact ());
			yield return UI.WaitForDialog ();
			elsesp = "else ";
		}
		StartCoroutine_Auto (OneActionOnSomething ("Read", "Read", RuntimeServices.op_Addition (RuntimeServices.op_Addition ("You have nothing ", elsesp), "to read."), scrollReadTime));
	}

	/// <summary>
	/// The static entry forwards to the singleton, so callers without a Player reference can start
	/// the kit coroutine.
	/// </summary>
	public static void DoApplyToolToItem (ItemModificationTool tool)
	{
		instance.StartApplyToolToItem (tool);
	}

	public virtual void StartApplyToolToItem (ItemModificationTool tool)
	{
		StartCoroutine_Auto (ApplyKit (tool));
	}

	public static void StartReadingSpellbook (Spellbook sb)
	{
		int num;
		if ((UnityEngine.Object) sb.shopOwner) {
			// The library fee is a quarter of the shop price, so a price of 100 gives 25 coins. It
			// is taken from storeCredit whenever the book has a shop owner, even when the notice
			// is not shown because the keeper is dead or out of sight.
			num = sb.shopOwner.Price (sb) / 4;
			if (sb.shopOwner.ShopKeeperAlive () && CanSee (sb.shopOwner.shopKeeper))
				UI.DoQuickMessage (RuntimeServices.op_Addition (RuntimeServices.op_Addition ("The library fee is ", num), " coins, thanks."));
			sb.shopOwner.storeCredit = sb.shopOwner.storeCredit - num;
		}
		// An occupation that is already reading is told to continue with this book instead of
		// being replaced by a new one.
		ReadSpellbookOccupation readSpellbookOccupation = (object) occupation as ReadSpellbookOccupation;
		if (readSpellbookOccupation != null) {
			readSpellbookOccupation.ContinueReading (sb);
			instance.StartOccupation (readSpellbookOccupation);
		} else
			instance.StartOccupation (new ReadSpellbookOccupation (sb));
	}

	/// <summary>
	/// Nothing starts while the UI is in a mode other than None or Ending. The coroutine is started
	/// by name because StopOccupation stops it with StopCoroutine(string), and in Unity that only
	/// reaches coroutines started by name.
	/// </summary>
	public virtual void StartOccupation (Occupation occ)
	{
		if (UI.mode != UIMode.None && UI.mode != UIMode.Ending)
			return;
		occupation = occ;
		StartCoroutine ("DoOccupation");
	}

	/// <summary>
	/// This only acts while DoOccupation is running. UI.mode and occupied are reset here because
	/// the code after the coroutine's yield will not run once it is stopped.
	/// </summary>
	public virtual void StopOccupation ()
	{
		if (occupied) {
			StopCoroutine ("DoOccupation");
			UI.mode = UIMode.None;
			occupied = false;
		}
	}

	/// <summary>
	/// The occupation runs under a non-interruptible modal dialog with a single Cancel button, and
	/// messageExtra hands the occupation to the UI. When the dialog ends, the occupation is
	/// interrupted with an empty reason, unless it was cleared in the meantime.
	/// </summary>
	public virtual IEnumerator DoOccupation ()
	{
		occupied = true;
		YieldInstruction y = UI.DoModalDialogNoInterrupt (occupation.Label (), occupation.Description (), new string [] {
			"Cancel"
		});
		UI.messageExtra = occupation;
		yield return y;
		occupied = false;
		if (occupation != null)
			occupation.Interrupt (string.Empty);
	}

	public virtual bool ItemIsFood (Item it)
	{
		int num;
		// An item counts as food only if it is Food and is either not for sale, or its keeper is
		// dead, or the player is inside that same shop. Food from a living keeper's stock seen
		// from elsewhere is refused.
		if ((UnityEngine.Object) (it as Food) == (UnityEngine.Object) null)
			num = 0;
		else if ((bool)it.shopOwner &&
		         it.shopOwner.ShopKeeperAlive () &&
		         (UnityEngine.Object) (currentSpecialWalls as Shop) != (UnityEngine.Object) it.shopOwner)
			num = 0;
		else
			num = 1;
		return num != 0;
	}

	public virtual IEnumerator EatSomething ()
	{
		// didInteract is cleared first, so that only what TryEatNearby does during this call can
		// suppress the inventory prompt.
		didInteract = false;
		yield return StartCoroutine_Auto (TryEatNearby (false));
		if (!didInteract)
			StartCoroutine_Auto (OneActionOnSomething ("Eat", "Eat", "You have nothing to eat.", eatTime));
	}

	/// <summary>
	/// Throw and zap pass 0 as the time argument, where reading, eating and dropping pass their own
	/// time values.
	/// </summary>
	public virtual void ThrowAnything ()
	{
		StartCoroutine_Auto (OneActionOnSomething ("Throw", "Throw", "You have nothing to throw.", 0));
	}

	public virtual void ZapSomething ()
	{
		StartCoroutine_Auto (OneActionOnSomething ("Zap", "Zap", "You have nothing to zap.", 0));
	}

	public virtual void DropStuff ()
	{
		UI.GiveTutorialInput ("sortbyweight", "In the Drop list, you can order from heaviest to lightest", UI.input.sortWeight, "the scales button");
		StartCoroutine_Auto (OneActionOnStuff ("Drop", "Drop", "You have nothing to drop.", dropTime));
	}

	public virtual void CastSomething ()
	{
		// Spell number 0 means no spell was preset, so ChooseSpell receives -1 and shows the full
		// list.
		StartCoroutine_Auto (CastSpell (0));
	}

	/// <summary>
	/// Builds the action menu for one row of the Arrange list. Move Up is offered for every row but
	/// the first and Move Down for every row but the last. Delete appears only once forgetTime is
	/// at or before creature.time, so a spell the player still remembers cannot be deleted.
	/// </summary>
	string[] SpellActions (int sp)
	{
		var array = new string[0];
		var learnedSpell = creature.spells [sp];
		if (sp > 0)
			array = (string[]) RuntimeServices.AddArrays (typeof(string), array, new string[] {
				"Move Up"
			});
		if (!(learnedSpell.forgetTime > creature.time))
			array = (string[]) RuntimeServices.AddArrays (typeof(string), array, new string[] {
				"Delete"
			});
		if (sp < creature.spells.Length - 1)
			array = (string[]) RuntimeServices.AddArrays (typeof(string), array, new string[] {
				"Move Down"
			});
		return array;
	}

	/// <summary>
	/// Move Up and Move Down swap the spell with its neighbour, and they rely on SpellActions
	/// offering only moves that stay inside the array. Any other string, including the empty one
	/// from ArrangeSpells, changes nothing and only rebuilds the list.
	/// </summary>
	void DoSpellAction (int sp, string a)
	{
		if (a == "Move Up") {
			var learnedSpell = creature.spells [sp - 1];
			creature.spells [sp - 1] = creature.spells [sp];
			creature.spells [sp] = learnedSpell;
		} else if (a == "Move Down") {
			var learnedSpell = creature.spells [sp + 1];
			creature.spells [sp + 1] = creature.spells [sp];
			creature.spells [sp] = learnedSpell;
		} else if (a == "Delete")
			creature.spells = UtilCS.ArrayRemoveItemAt (creature.spells, sp);
		
		// Every row's label and icon are rebuilt after each action, so the displayed list always
		// matches the new order.
		var num = creature.spells.Length;
		var array = new string[num];
		var texture2DArray = new Texture[num];
		for (var i = 0; i < num; i++) {
			var learnedSpell = creature.spells [i];
			array [i] = SpellLabel (learnedSpell);
			texture2DArray [i] = learnedSpell.type.Icon ();
		}
		UI.UpdateList (array, texture2DArray);
	}

	public virtual IEnumerator ArrangeSpells ()
	{
		// The list opens empty and DoSpellAction(0, "") fills it. The two callbacks then route
		// each row's menu and the chosen action back to SpellActions and DoSpellAction.
		YieldInstruction yieldInstruction = UI.DoList (new string[0], new Texture[0], "Arrange Spells", string.Empty, new string[] {
			"OK"
		});
		DoSpellAction (0, string.Empty);
		UI.iconListActionsCallback = SpellActions;
		UI.iconListCallBackDoAction = DoSpellAction;
		yield return yieldInstruction;
	}

	/// <summary>
	/// Builds a two-line label. While the spell is remembered, the first line starts with the cast
	/// chance as a whole percentage, so a chance of 0.734 shows "73% ". The second line gives a
	/// warning if the spell is forgotten or will be forgotten within 600 time units, and otherwise
	/// "Level N &lt;skill&gt; spell", where N is skillLevelRequired minus one.
	/// </summary>
	public virtual string SpellLabel (LearnedSpell learned)
	{
		var spellType = learned.type;
		var level = (int) spellType.skillLevelRequired - 1;
		string str = null;
		if (!(learned.forgetTime <= creature.time))
			str = RuntimeServices.op_Addition (
				Mathf.FloorToInt (100 * SkillCastChance (spellType)),
				"% "
			);
		str = RuntimeServices.op_Addition (str, RuntimeServices.op_Addition (spellType.identifiedName, "\n"));
		if (!(learned.forgetTime > creature.time))
			str = RuntimeServices.op_Addition (str, "You don't remember the spell well enough!");
		else if (!(learned.forgetTime >= creature.time + 600))
			str = RuntimeServices.op_Addition (str, "You are starting to forget the details!");
		else
			str = RuntimeServices.op_Addition (
				str,
				RuntimeServices.op_Addition (
					RuntimeServices.op_Addition (
						RuntimeServices.op_Addition (
							RuntimeServices.op_Addition ("Level ", level),
							" "
						),
						Dungeon.skillLabel [(int) spellType.skillRequired]
					),
					" spell"
				)
			);
		return str;
	}

	/// <summary>
	/// Leaves its result in UI.messageAnswer. A successful choice leaves the spell's index, and -1,
	/// -99 or another negative value mean nothing should be cast. The list puts imbued staves
	/// first, then special attacks, then learned spells.
	/// </summary>
	public virtual IEnumerator ChooseSpell (string title, int def, bool includeStaff, bool includeSpecialAttacks)
	{
		var n = creature.spells.Length;
		var staves = !includeStaff ? new int[0] : creature.SlotsOfImbuedStaves ();
		var specialAttacks = !includeSpecialAttacks ? new Attack[0] : creature.SpecialAttacks ();
		n += staves.Length + specialAttacks.Length;
		if (n > 0) {
			LearnedSpell learned = null;
			ItemType spell = null;
			// A preset def within the spell range skips the list entirely. Any other value, such
			// as -1 from CastSpell(0), shows it.
			if (def < 0 || def >= creature.spells.Length) {
				var texts = new string[n];
				var icons = new Texture[n];
				Staff staff;
				// Row i maps by offset. For example, with 1 staff, 2 special attacks and 3 spells,
				// row 0 is the staff, rows 1 and 2 are the attacks, and rows 3 to 5 are spells 0
				// to 2.
				for (var i = 0; i < texts.Length; i++)
					if (i < staves.Length) {
						staff = creature.equipmentSlots [staves [i]] as Staff;
						texts [i] = staff.Label (1, false, true);
						icons [i] = staff.Icon ();
					} else if (i - staves.Length < specialAttacks.Length) {
						texts [i] = specialAttacks [i - staves.Length].PluralVerb (false);
						icons [i] = UI.instance.beastAbilityIcon;
					} else {
						learned = creature.spells [i - staves.Length - specialAttacks.Length];
						spell = learned.type;
						texts [i] = SpellLabel (learned);
						icons [i] = spell.Icon ();
					}
				// The Arrange button appears only when there are more than four learned spells.
				var mayArrange = creature.spells.Length > 4;
				var yieldInstruction = UI.DoList (texts, icons, title, string.Empty, !mayArrange ? new string[] {
					"Cancel",
					"Read..."
				} : new string[] {
					"Cancel",
					"Arrange...",
					"Read..."
				});
				// When staves are listed, the cast key is set as the list's double-press input one
				// frame after the list opens.
				if (staves.Length > 0) {
					yield return null;
					UI.doubleDownInput = UI.input.castSpell;
				}
				yield return yieldInstruction;
				if (UI.messageAnswer >= 0)
					if (UI.messageAnswer >= staves.Length) {
						UI.messageAnswer -= staves.Length;
						if (UI.messageAnswer >= specialAttacks.Length) {
							UI.messageAnswer -= specialAttacks.Length;
							learned = creature.spells [UI.messageAnswer];
							spell = learned.type;
						} else {
							var attack = specialAttacks [UI.messageAnswer];
							// A special attack costs a quarter of manaMax and needs strictly more
							// mana than that. For example, with manaMax 40 the player needs more
							// than 10 mana and pays 10. Attacks whose name contains "%nyou" act on
							// the caster at once, while the others need a chosen target, and only
							// answer 1 from the chooser applies the attack.
							if (!(creature.mana <= creature.manaMax / 4)) {
								if (attack.name.IndexOf ("%nyou") >= 0) {
									creature.mana = creature.mana - creature.manaMax / 4;
									new EffectInput (creature).Activate (attack.effect);
									creature.UseTime (attack.duration);
								} else {
									yield return UI.DoModalChooseTarget ("Special Ability", "Choose a target.", attack.PluralVerb (false), attack.range);
									if (UI.messageAnswer == 1) {
										creature.mana = creature.mana - creature.manaMax / 4;
										freezeCamera = false;
										UI.chosenTarget.BeAttacked (attack, creature, null, null);
										creature.UseTime (attack.duration);
										UI.messageAnswer = -1;
									}
								}
							} else
								UI.DoQuickMessage (RuntimeServices.op_Addition ("You don't have enough mana to ", attack.PluralVerb (false)));
							// After any special attack, the answer is forced to -1 so that
							// CastSpell does not take the row as a spell index.
							UI.messageAnswer = -1;
							yield break;
						}
					} else {
						// A staff casts through its own action. Its row is stored as -1 - index,
						// so staff 0 gives -1 and staff 2 gives -3, and both are negative, so
						// CastSpell stops.
						staff = creature.equipmentSlots [staves [UI.messageAnswer]] as Staff;
						staff.DoAction ("Cast");
						UI.messageAnswer = -1 - UI.messageAnswer;
						yield break;
					}
				else {
					// A button press leaves a negative answer. When the Arrange button is present,
					// the answer is raised by one so that Read maps to -2 in both layouts, and a
					// raw -2 becomes -1, which opens the arrangement one frame later.
					if (mayArrange) {
						UI.messageAnswer++;
						if (UI.messageAnswer == -1) {
							yield return null;
							StartCoroutine_Auto (ArrangeSpells ());
						}
					}
					if (UI.messageAnswer == -2)
						yield return StartCoroutine_Auto (ReadSomething ());
					// -99 tells CastSpell that nothing is to be cast.
					UI.messageAnswer = -99;
					yield break;
				}
			} else {
				// The preset path sets the answer to the spell index directly, so a successful
				// cast below leaves it unchanged.
				UI.messageAnswer = def;
				learned = creature.spells [def];
				spell = learned.type;
			}
			if (spell == null)
				yield break;
			var manaRequired = spell.ManaRequired ();
			// The full mana cost is checked before anything is spent.
			if (!(creature.mana >= manaRequired)) {
				UI.DoQuickMessage ("You do not have enough mana to cast that spell.");
				UI.messageAnswer = -1;
				yield break;
			}
			// Forgotten spells are refused with a modal message instead of a quick one.
			if (!(learned.forgetTime > creature.time)) {
				yield return UI.DoModalMessage (spell.identifiedName, "You don't remember that spell anymore.");
				UI.messageAnswer = -1;
				yield break;
			}
			var scc = SkillCastChance (spell);
			// A chance of zero means the spell is impossible. Confusion gets its own message, and
			// otherwise the lacking skill is named.
			if (scc == 0) {
				if (creature.confusion.On ())
					UI.DoQuickMessage ("You are too confused to cast that.");
				else
					UI.DoQuickMessage (RuntimeServices.op_Addition (RuntimeServices.op_Addition ("You do not have sufficient skill with ", SkillLabel (spell)), " to cast that."));
				UI.messageAnswer = -1;
				yield break;
			}
			// A roll at or below scc succeeds and leaves the spell index in messageAnswer, while a
			// higher roll fails. For example, with scc 0.7 a roll of 0.85 fails. Each failure
			// costs half the spell's attack duration and half its mana.
			var trying = true;
			while (trying) {
				if (!(creature.rnd.NextDouble () > scc))
					yield break;
				creature.UseTime (spell.weaponAttack.duration * 0.5f);
				creature.mana = creature.mana - manaRequired * 0.5f;
				// A retry is offered only if the remaining mana still covers the full cost and the
				// screen is free. On Try Again, the saved answer is restored so that a later
				// success still yields the spell index.
				if (!(creature.mana < manaRequired) && !UI.ScreenBusy ()) {
					var messageAnswer = UI.messageAnswer;
					yield return UI.DoModalDialog (spell.identifiedName, "You fail to cast the spell correctly.", new string[] {
						"Cancel",
						"Try Again"
					});
					trying = UI.messageAnswer == 1;
					UI.messageAnswer = !trying ? -1 : messageAnswer;
				} else {
					UI.DoQuickMessage ("You fail to cast the spell correctly.");
					trying = false;
					UI.messageAnswer = -1;
				}
			}
		} else {
			// With nothing to list, the player is offered Read… only when the inventory holds a
			// spellbook.
			var anyToRead = creature.inventory.FindFirst (ItemCategory.Spellbook);
			if ((bool)anyToRead) {
				yield return UI.DoModalDialog ("Spells", "You know no spells.", new string[] {
					"Cancel",
					"Read..."
				});
				if (UI.messageAnswer == 1)
					yield return StartCoroutine_Auto (ReadSomething ());
			} else
				yield return UI.DoModalMessage ("Spells", "You know no spells.");
			UI.messageAnswer = -1;
		}
	}

	public virtual IEnumerator CastSpell (int spellNumber)
	{
		UI.SkipTutorial ("casting");
		UI.GiveTutorial ("castingchance", "Your chance to cast a spell is limited by your skills and by any metal weapons and armour you are using. Being smart helps too.");
		yield return StartCoroutine_Auto (ChooseSpell ("Cast a spell", spellNumber - 1, true, true));
		// A negative answer covers cancelling, staves, special attacks and the Read and Arrange
		// buttons. Only the spell path leaves a non-negative index into creature.spells.
		if (UI.messageAnswer < 0)
			yield break;
		var spell = creature.spells [UI.messageAnswer].type;
		if (!UI.mobile)
			UI.GiveTutorial ("castingkeys", RuntimeServices.op_Addition (RuntimeServices.op_Addition ("You can also cast spells by pressing the number corresponding to its order in your spell list, so 1 to cast ", creature.spells [0].type.identifiedName), "."));
		// A null mana source makes the cast draw on the creature's own mana.
		StartCoroutine_Auto (CastSpell (spell, null));
	}

	public static void DoCastSpell (ItemType spell, Staff manaSource)
	{
		instance.StartCastSpell (spell, manaSource);
	}

	public virtual void StartCastSpell (ItemType spell, Staff manaSource)
	{
		StartCoroutine_Auto (CastSpell (spell, manaSource));
	}

	/// <summary>
	/// Spells with the Direction or Target cast style wait a frame and hand off to CastDirectional
	/// or CastDirect. Any other style, or an effects object without EffectFunctions, is cast at
	/// once. The loop repeats only when the player answers Again.
	/// </summary>
	public virtual IEnumerator CastSpell (ItemType spell, Staff manaSource)
	{
		var eff = spell.effects;
		var ef = eff.GetComponent<EffectFunctions>();
		var trying = true;
		while (trying) {
			trying = false;
			if ((bool)ef && ef.CastStyle () == CastSty.Direction) {
				yield return null;
				CastDirectional (spell, manaSource);
			} else {
				var direct = (bool)ef && ef.CastStyle () == CastSty.Target;
				if (direct) {
					yield return null;
					CastDirect (spell, manaSource);
				} else {
					var manaRequired = spell.ManaRequired ();
					// A staff pays from its own mana and does not exercise the spell skill.
					// Casting from the creature's own mana exercises the skill.
					if ((bool)manaSource) {
						manaSource.mana = manaSource.mana - manaRequired;
						DoStaffAttackStone (manaSource);
					} else {
						ExerciseSkill (spell);
						creature.mana = creature.mana - manaRequired;
					}
					var ei = new EffectInput (creature, "Fingers_L", spell);
					// RequireReceiver makes Unity log an error if no component on the effects
					// object handles ActivateEffect.
					eff.SendMessage ("ActivateEffect", ei, SendMessageOptions.RequireReceiver);
					creature.UseTime (spell.weaponAttack.duration);
					if ((bool)ef && ef.WorthRecasting (ei) && !UI.ScreenBusy ()) {
						yield return UI.DoModalDialog (spell.identifiedName, string.Empty, new string[] {
							"Stop",
							"Again"
						});
						trying = UI.messageAnswer == 1;
					}
				}
			}
		}
	}

	public virtual IEnumerator Loot (Container c, Door d)
	{
		// Runs in order: the shopkeeper warning, unlocking or breaking the lock, recording the
		// theft, then the action menu. The final answer 1, 2 or 3 means Pick Up, In or Out.
		var shopDanger = (bool)c.shopOwner && c.shopOwner.ShopKeeperPresent () && c.shopOwner.ShopKeeperAlive ();
		if (shopDanger) {
			yield return UI.DoModalDialog (c.shopOwner.shopKeeper.characterName, "\"Leave that chest alone!\"", new string[] {
				"OK",
				"Loot it!"
			});
			// Answer 0 is the OK button, which gives up. Only "Loot it!" continues.
			if (UI.messageAnswer == 0)
				yield break;
		}
		// An empty key type is passed, unlike doors, which pass their own keyType.
		var key = creature.UnlockingTool (string.Empty);
		var mayWantToLock = true;
		if (c.locked) {
			if ((bool)key) {
				yield return UI.DoModalDialog (c.LabelX (), RuntimeServices.op_Addition (c.LabelThe (), " is locked, do you want to unlock it?"), new string[] {
					"No",
					"Unlock"
				});
				if (UI.messageAnswer > 0)
					c.DoAction ("Unlock");
				else
					yield break;
			} else
				while (c.locked) {
					yield return UI.DoModalDialog (c.LabelX (), RuntimeServices.op_Addition (c.LabelThe (), " is locked, do you want to force the lock with a weapon, or try to kick it open?"), new string[] {
						"No",
						"Force",
						"Kick"
					});
					if (UI.messageAnswer == 2)
						c.DoAction ("Kick");
					else if (UI.messageAnswer == 1) {
						// The wielded weapon is remembered, and the chosen item is equipped if
						// needed. The lock is forced using that item's equipment slot index. The
						// original weapon is wielded again only if it is no longer equipped, is
						// still owned, and the chosen item was either lost or could be unequipped.
						var origw = creature.FirstEquipped (ItemCategory.Weapon);
						var y = UI.DoInventorySelectOneFiltered (creature.inventory, "Force with what?", ItemCanForce);
						if (y == null)
							yield break;
						yield return y;
						if (!UI.inventorySelectedItem)
							yield break;
						if (!UI.inventorySelectedItem.equipped) {
							if (origw && !origw.DoAction ("Unequip"))
								yield break;
							if (!UI.inventorySelectedItem.DoAction ("Equip"))
								yield break;
						}
						var did = c.DoAction (RuntimeServices.op_Addition ("Force", creature.FindEquipmentIndex (UI.inventorySelectedItem)));
						if (origw && !origw.equipped &&
						    (!UI.inventorySelectedItem.owner || UI.inventorySelectedItem.DoAction ("Unequip")) &&
						    origw.owner) origw.DoAction ("Wield");
						if (!did)
							yield break;
					} else
						yield break;
				}
			// A chest that had to be opened is not offered for relocking in the same visit.
			mayWantToLock = false;
		}
		// Looting counts as theft only when the keeper was present and alive at the start and the
		// player chose "Loot it!".
		if (shopDanger && c.shopOwner.shopKeeper)
			c.shopOwner.Steal (new Container[] { c });
		string lbl;
		string[] actions;
		string outtxt;
		// Lock is offered only when the chest can be locked, the player holds a key, and the chest
		// was not just unlocked.
		if (mayWantToLock && c.lockable && (bool)key) {
			lbl = c.LabelX ();
			actions = new string[] {
				"No",
				"Pick Up",
				"Lock",
				"In"
			};
			outtxt = string.Empty;
			if (c.inventory.items.Length > 0) {
				actions = (string[]) RuntimeServices.AddArrays (typeof(string), actions, new string[] {
					"Out"
				});
				outtxt = ", take stuff out";
			} else
				lbl = RuntimeServices.op_Addition ("Empty ", lbl);
			yield return UI.DoModalDialog (lbl,
				RuntimeServices.op_Addition (
					RuntimeServices.op_Addition (
						RuntimeServices.op_Addition (
							RuntimeServices.op_Addition (
								"Do you want to put stuff in",
								outtxt
							),
							", or lock "
						),
						c.LabelThe ()
					),
					"?"
				), actions);
			if (UI.messageAnswer == 2) {
				c.SetLocked (true);
				didInteract = true;
				yield break;
			}
			// Answers above Lock are shifted down, so In (3) becomes 2 and Out (4) becomes 3,
			// matching the menu without Lock.
			if (UI.messageAnswer > 2)
				UI.messageAnswer--;
		} else {
			lbl = c.LabelX ();
			actions = new string[] {
				"No",
				"Pick Up",
				"In"
			};
			outtxt = string.Empty;
			if (c.inventory.items.Length > 0) {
				actions = (string[]) RuntimeServices.AddArrays (typeof(string), actions, new string[] {
					"Out"
				});
				outtxt = ", or take stuff out";
			} else
				lbl = RuntimeServices.op_Addition ("Empty ", lbl);
			yield return UI.DoModalDialog (lbl,
				RuntimeServices.op_Addition (
					RuntimeServices.op_Addition (
						"Do you want to put stuff in",
						outtxt
					),
					"?"
				), actions);
		}
		if (UI.messageAnswer == 1) {
			didInteract = true;
			StartCoroutine_Auto (PickUp (PickUpMode.Quick));
		} else if (UI.messageAnswer == 2) {
			didInteract = true;
			c.DoAction ("Add Stuff");
		} else if (UI.messageAnswer == 3) {
			didInteract = true;
			c.DoAction ("Remove Stuff");
		}
	}

	/// <summary>
	/// The args parameter is ignored, and only the equipped flag decides.
	/// </summary>
	public static bool ItemNotEquipped (Item it, string[] args)
	{
		return !it.equipped;
	}

	public static void DoAddStuff (Container c)
	{
		instance.StartAddStuffTo (c);
	}

	public virtual void StartAddStuffTo (Container c)
	{
		StartCoroutine_Auto (AddStuffTo (c));
	}

	public virtual IEnumerator AddStuffTo (Container c)
	{
		var inv = creature.inventory;
		var y = UI.DoInventorySelectMultipleFiltered (inv, "Inventory", RuntimeServices.op_Addition ("Move to ", c.LabelX ()), CompilerGenerated.ItemFilterAdapter.Adapt(c.ItemNotEquippedAndNotContainer));
		// A null instruction means no item passed the filter, and the message then tells apart
		// "all in use" from an empty inventory. A non-null flags array means a selection was
		// confirmed, and moving it costs 0.5 time.
		if (y != null) {
			yield return y;
			if (inv.flags != null) {
				creature.UseTime (0.5f);
				inv.MoveFlaggedTo (c);
				c.ProcessIfMidasBag ();
			}
		} else if (inv.items.Length > 0)
			UI.DoMessage ("Inventory", "You are currently using everything you have.");
		else
			UI.DoMessage ("Inventory", "You have nothing to add.");
	}

	public static void DoRemoveStuff (Container c)
	{
		instance.StartRemoveStuffFrom (c);
	}

	public virtual void StartRemoveStuffFrom (Container c)
	{
		StartCoroutine_Auto (RemoveStuffFrom (c));
	}

	public virtual IEnumerator RemoveStuffFrom (Container c)
	{
		var inv = c.inventory;
		var y = UI.DoInventorySelectAll (inv, c.LabelX (), RuntimeServices.op_Addition ("Remove from ", c.LabelX ()));
		// A null instruction means the container holds nothing to select.
		if (y != null) {
			yield return y;
			if (inv.flags != null) {
				creature.UseTime (0.5f);
				inv.MoveFlaggedTo (creature);
			}
		} else
			UI.DoMessage (c.LabelX (), RuntimeServices.op_Addition (c.LabelThe (), " is empty."));
	}

	public virtual float LootDistance ()
	{
		// While levitating, the reach shrinks to 0.25.
		return !creature.levitation.On () ? pickUpRange : 0.25f;
	}

	/// <summary>
	/// A door is tried only if looting a container did nothing.
	/// </summary>
	public virtual IEnumerator LockLoot ()
	{
		yield return StartCoroutine_Auto (LootContainer ());
		if (!didInteract)
			yield return StartCoroutine_Auto (LockDoor ());
	}

	/// <summary>
	/// Peaceful creatures hiding as a large chest are woken instead of being looted. Returning true
	/// stops LootContainer before any container is opened.
	/// </summary>
	public virtual bool WakeHiders ()
	{
		var rangeList = creature.OthersInRange (pickUpRange);
		var did = false;
		foreach (var b in rangeList) {
			if (b.peace.On () && b.monsterType.ai.hideAs == "large chest") {
				b.peace.Set (false);
				didInteract = true;
				did = true;
			}
		}
		return did;
	}

	public virtual IEnumerator LootContainer ()
	{
		didInteract = false;
		if (WakeHiders ())
			yield break;
		var rangeInventory = Inventory.AllInRange (creature, pickUpRange, false, currentSpecialWalls as Shop);
		// Nothing is looted while levitating.
		if (rangeInventory.items.Length > 0 && !creature.levitation.On ()) {
			var i = 0;
			while (i < rangeInventory.items.Length) {
				var it = rangeInventory.items [i];
				if (it.type.category == ItemCategory.Container &&
				    !(creature.DistanceTo (it) >= LootDistance ())) {
					yield return StartCoroutine_Auto (Loot (it as Container, null));
					// Containers are offered one at a time in inventory order. Only answer 0
					// ("No") moves on to the next one, and any other answer or interaction ends
					// the search.
					if (didInteract || UI.messageAnswer != 0) {
						didInteract = true;
						yield break;
					}
				}
				i++;
			}
		}
	}

	public virtual IEnumerator LockDoor ()
	{
		if ((bool)creature.NearbyDoor ())
			yield return StartCoroutine_Auto (HandleDoor (creature.NearbyDoor (), false));
	}

	public static void DoDoorSoon (Door d)
	{
		instance.StartHandleDoorSoon (d, true);
	}

	public virtual void StartHandleDoorSoon (Door d, bool autoOpen)
	{
		StartCoroutine_Auto (HandleDoorSoon (d, autoOpen));
	}

	/// <summary>
	/// Waits one frame before handling the door.
	/// </summary>
	public virtual IEnumerator HandleDoorSoon (Door d, bool autoOpen)
	{
		yield return null;
		StartCoroutine_Auto (HandleDoor (d, autoOpen));
	}

	public static void DoDoor (Door d)
	{
		instance.StartHandleDoor (d, true);
	}

	public virtual void StartHandleDoor (Door d, bool autoOpen)
	{
		StartCoroutine_Auto (HandleDoor (d, autoOpen));
	}

	public virtual IEnumerator HandleDoor (Door d, bool autoOpen)
	{
		// Doors are ignored while any UI mode is active.
		if (UI.mode != UIMode.None)
			yield break;
		Item origw = default(Item);
		// An open door is closed unless it is broken or a creature stands in the doorway. Closing
		// never unlocks or opens anything.
		if (d.isOpen) {
			if (d.broken)
				UI.DoQuickMessage ("The door is broken. You cannot close it.");
			else {
				var blocker = d.CreatureBlockingClose ();
				if ((bool)blocker)
					UI.DoQuickMessage (RuntimeServices.op_Addition (blocker.IAm (), " blocking the doorway. You cannot close it."));
				else {
					d.SetOpen (false, creature.transform.position);
					UI.SkipTutorial ("closedoor");
				}
			}
			yield break;
		}
		// The search for a key passes the door's own keyType, so a door with a specific key type
		// may need a matching tool.
		var key = creature.UnlockingTool (d.keyType);
		while (!d.isOpen) {
			var kick = false;
			var force = false;
			if ((bool)key)
				if (d.locked) {
					// With autoOpen set, answer 2 (Unlock) is chosen without asking.
					if (autoOpen)
						UI.messageAnswer = 2;
					else
						yield return UI.DoModalDialog ("Door", "Do you want to kick or unlock the door?", new string[] {
							"No",
							"Kick",
							"Unlock"
						});
					if (UI.messageAnswer == 2) {
						d.SetLocked (false);
						if (!string.IsNullOrEmpty (d.keyType))
							UI.DoQuickMessage (RuntimeServices.op_Addition ("You unlock the door with the ", d.keyType));
						d.SetOpen (true, creature.transform.position);
						didInteract = true;
						yield break;
					}
					if (UI.messageAnswer == 1)
						kick = true;
					else if (UI.messageAnswer == 0)
						yield break;
				} else {
					// With a key and an unlocked door, the door is opened or locked. Any other
					// answer leaves it shut.
					yield return UI.DoModalDialog ("Door", "Do you want to open or lock the door?", new string[] {
						"No",
						"Open",
						"Lock"
					});
					if (UI.messageAnswer == 2) {
						d.SetLocked (true);
						didInteract = true;
						yield break;
					}
					if (UI.messageAnswer == 1) {
						d.SetOpen (true, creature.transform.position);
						didInteract = true;
						yield break;
					}
					yield break;
				}
			else if (d.locked) {
				// Without a key, a locked door can only be forced or kicked.
				yield return UI.DoModalDialog ("Door", "The door is locked, do you want to force the lock with a weapon, or kick it down?", new string[] {
					"No",
					"Force",
					"Kick"
				});
				if (UI.messageAnswer == 1)
					force = true;
				else if (UI.messageAnswer == 2)
					kick = true;
				else
					yield break;
			} else {
				// Without a key, an unlocked door simply opens.
				d.SetOpen (true, creature.transform.position);
				didInteract = true;
				yield break;
			}
			Item forcer = null;
			// For forcing, the wielded weapon is remembered and the chosen item equipped. This is
			// skipped when the chosen item is already the first equipped weapon.
			if (force) {
				origw = creature.FirstEquipped (ItemCategory.Weapon);
				var y = UI.DoInventorySelectOneFiltered (creature.inventory, "Force with what?", ItemCanForce);
				if (y == null)
					yield break;
				yield return y;
				if (!UI.inventorySelectedItem)
					yield break;
				forcer = UI.inventorySelectedItem;
				if (forcer != origw) {
					if (origw && !origw.DoAction ("Unequip"))
						yield break;
					if (!forcer.DoAction ("Equip"))
						yield break;
				}
			}
			didInteract = true;
			if (force) {
				// On a door with a key type, the forcing item always snaps. On any other door it
				// snaps with a 1 in 10 chance (Next(10) == 0).
				if (!string.IsNullOrEmpty (d.keyType) || creature.rnd.Next (10) == 0) {
					creature.UseTime (0.25f);
					UI.DoQuickMessage (RuntimeServices.op_Addition (RuntimeServices.op_Addition ("Your ", forcer.LabelX ()), " snaps and is destroyed!"));
					forcer.UseUp ();
					yield break;
				}
				creature.UseTime (0.25f);
				UI.DoQuickMessage ("You break the lock.");
				d.SetLocked (false);
				d.SetOpen (true, creature.transform.position);
				d.lockBroken = true;
				// The forcing item is unequipped and the original weapon is equipped again only if
				// a different item was used.
				if (forcer != origw && forcer.DoAction ("Unequip") && origw) origw.DoAction ("Equip");
				yield break;
			}
			if (kick) {
				// Kicking needs more than 5 STR. A door with a key type only breaks at STR 25 or
				// more, and STR 20 to 24 merely rattles it.
				var str = creature.STR.Value ();
				if (creature.levitation.On ()) {
					// A levitating player is pushed 3 units along x, away from the door, and the
					// door is left as it is.
					creature.Propel (new Vector3 (d.transform.position.x <= creature.transform.position.x ? 3 : -3, 0, 0));
					UI.DoQuickMessage ("You jump against the door.");
					yield break;
				}
				Sound.kickDoor.Play (d.transform.position);
				creature.UseTime (0.25f);
				if (!(str > 5))
					UI.DoQuickMessage ("Your weak kick does nothing.");
				else if (!string.IsNullOrEmpty (d.keyType) && !(str >= 25))
					if (!(str < 20))
						UI.DoQuickMessage ("The door rattles from your heavy kick.");
                    else
						UI.DoQuickMessage ("The door does not budge at all.");
				else if (str >= 18 || creature.rnd.Next ((int) (20 - str)) <= 1) {
					creature.UseTime (0.7f);
					UI.DoQuickMessage ("Your kick breaks the locked door.");
					d.SetBroken (true, creature.transform.position);
				} else if (!(str >= 14))
					UI.DoQuickMessage ("Your weak kick does little.");
				else
					UI.DoQuickMessage ("Your kick weakens the hinges.");
			}
		}
	}
}

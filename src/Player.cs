/*
 * Coroutines on the player that carry out interactive actions: opening, closing, unlocking,
 * forcing or kicking doors; picking up nearby items; changing equipment; pouring potions; reading
 * identify; and answering wish-style prompts for polymorph control and monster creation. Each one
 * yields to modal dialogs or inventory selectors from UI, then reads the answer from shared UI
 * state such as messageAnswer, inputText, inventorySelectedItem or an inventory's flags. So each
 * read must follow the yield that fills it. Most paths charge game time through UseTime and set
 * Player.didInteract once the player has acted.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class Player : MonoBehaviour
{
	/// <summary>
	/// Acts only when no UI mode is active. An open door is closed unless it is broken or blocked.
	/// A closed door loops until it is open or a branch exits: an unlocked door without a usable
	/// tool opens at once, and otherwise the player is asked what to do. With autoOpen, a locked
	/// door the player has a tool for is unlocked without asking, by presetting the answer to 2.
	/// </summary>
	public virtual IEnumerator OpenDoor(Door d, bool autoOpen)
	{
		if (UI.mode == UIMode.None)
		{
			if (d.isOpen)
			{
				if (d.broken)
				{
					UI.DoQuickMessage("The door is broken. You cannot close it.");
				}
				else
				{
					Creature creature = d.CreatureBlockingClose();
					if (creature != null)
					{
						UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition(creature.IAm(), " blocking the doorway. You cannot close it."));
					}
					else
					{
						d.SetOpen(false, Player.creature.transform.position);
						UI.SkipTutorial("closedoor");
					}
				}
			}
			else
			{
				// The tool is looked up once, outside the loop, so every pass through the loop
				// offers the same choices.
				Item tool = Player.creature.UnlockingTool(d.keyType);
				while (!d.isOpen)
				{
					bool kick = false;
					bool force = false;
					Item forceItem;
					Item weapon = null;
					if (tool != null)
					{
						if (d.locked)
						{
							if (autoOpen)
							{
								// Stands in for the "Unlock" button, so the check below takes the
								// unlock branch without a dialog.
								UI.messageAnswer = 2;
							}
							else
							{
								yield return UI.DoModalDialog("Door", "Do you want to kick or unlock the door?", new string[3] { "No", "Kick", "Unlock" });
							}
							if (UI.messageAnswer == 2)
							{
								d.SetLocked(false);
								if (!string.IsNullOrEmpty(d.keyType))
								{
									UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition("You unlock the door with the ", d.keyType));
								}
								d.SetOpen(true, Player.creature.transform.position);
								Player.didInteract = true;
								yield break;
							}
							else if (UI.messageAnswer == 1)
							{
								kick = true;
							}
							else if (UI.messageAnswer == 0)
							{
								yield break;
							}
						}
						else
						{
							yield return UI.DoModalDialog("Door", "Do you want to open or lock the door?", new string[3] { "No", "Open", "Lock" });
							if (UI.messageAnswer == 2)
							{
								d.SetLocked(true);
								Player.didInteract = true;
								yield break;
							}
							else if (UI.messageAnswer == 1)
							{
								d.SetOpen(true, Player.creature.transform.position);
								Player.didInteract = true;
								yield break;
							}
							else
							{
								yield break;
							}
						}
					}
					else if (d.locked)
					{
						yield return UI.DoModalDialog("Door", "The door is locked, do you want to force the lock with a weapon, or kick it down?", new string[3] { "No", "Force", "Kick" });
						if (UI.messageAnswer == 1)
						{
							force = true;
						}
						else if (UI.messageAnswer == 2)
						{
							kick = true;
						}
						else
						{
							yield break;
						}
					}
					else
					{
						d.SetOpen(true, Player.creature.transform.position);
						Player.didInteract = true;
						yield break;
					}
					// Reset on every pass, so a chosen forcing item only lasts for the current
					// attempt.
					forceItem = null;
					if (force)
					{
						// The currently wielded weapon is remembered so it can be put back after a
						// successful force. If the player picks a different item, the weapon is
						// unequipped and the chosen item equipped first, and any failure in that
						// swap ends the action.
						weapon = Player.creature.FirstEquipped(ItemCategory.Weapon);
						// A null instruction from the selector means no dialog was opened, so the
						// action ends without yielding.
						YieldInstruction ya = UI.DoInventorySelectOneFiltered(Player.creature.inventory, "Force with what?", Player.ItemCanForce);
						if (ya == null)
						{
							yield break;
						}
						yield return ya;
						if (!UI.inventorySelectedItem)
						{
							yield break;
						}
						forceItem = UI.inventorySelectedItem;
						if (forceItem != weapon)
						{
							if ((bool)weapon && !weapon.DoAction("Unequip"))
							{
								yield break;
							}
							if (!forceItem.DoAction("Equip"))
							{
								yield break;
							}
						}
					}
					Player.didInteract = true;
					if (force)
					{
						// A door with a key type always destroys the forcing item. A keyless door
						// destroys it only when Next(10) returns 0; otherwise the lock breaks and
						// the door opens.
						if (!string.IsNullOrEmpty(d.keyType) || 0 == Player.creature.rnd.Next(10))
						{
							Player.creature.UseTime(0.25f);
							UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("Your ", forceItem.LabelX()), " snaps and is destroyed!"));
							forceItem.UseUp();
							yield break;
						}
						else
						{
							Player.creature.UseTime(0.25f);
							UI.DoQuickMessage("You break the lock.");
							d.SetLocked(false);
							d.SetOpen(true, Player.creature.transform.position);
							d.lockBroken = true;
							// Puts the original weapon back only when the forcing item was swapped
							// in and unequips without trouble, and only if a weapon was wielded
							// before.
							if (forceItem != weapon && forceItem.DoAction("Unequip") && (bool)weapon)
							{
								weapon.DoAction("Equip");
							}
							yield break;
						}
					}
					else if (kick)
					{
						float strength = Player.creature.STR.Value();
						if (Player.creature.levitation.On())
						{
							// A levitating player cannot kick, and is pushed 3 units away from the
							// door instead: to the left when the door lies to the right of the
							// player, to the right otherwise.
							Player.creature.Propel(new Vector3((!(d.transform.position.x <= Player.creature.transform.position.x)) ? (-3f) : 3f, 0f, 0f));
							UI.DoQuickMessage("You jump against the door.");
							yield break;
						}
						else
						{
							Sound.kickDoor.Play(d.transform.position);
							Player.creature.UseTime(0.25f);
							// Kick outcomes by strength. At 5 or less nothing happens. Doors with
							// a key type need 25 or more, and 20–24 only rattles them. From 18 up
							// the door breaks outright. Below 18 it breaks when Next((int)(20 -
							// strength)) is at most 1: at strength 15 that is Next(5), and at 15.5
							// the cast gives Next(4). A kick that fails leaves the door closed, so
							// the loop prompts again.
							if (strength <= 5)
							{
								UI.DoQuickMessage("Your weak kick does nothing.");
							}
							else if (!string.IsNullOrEmpty(d.keyType) && strength < 25)
							{
								if (strength >= 20)
								{
									UI.DoQuickMessage("The door rattles from your heavy kick.");
								}
								else
								{
									UI.DoQuickMessage("The door does not budge at all.");
								}
							}
							else if (strength >= 18 || Player.creature.rnd.Next((int)(20 - strength)) <= 1)
							{
								// A successful kick adds this to the 0.25 already charged, for
								// 0.95 in total.
								Player.creature.UseTime(0.7f);
								UI.DoQuickMessage("Your kick breaks the locked door.");
								d.SetBroken(true, Player.creature.transform.position);
							}
							else if (strength >= 14)
							{
								UI.DoQuickMessage("Your kick weakens the hinges.");
							}
							else
							{
								UI.DoQuickMessage("Your weak kick does little.");
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Stops at once if WakeHiders reports true. Otherwise it gathers items in pickUpRange, and for
	/// a shop it passes the shop so shop items can be told apart. A levitating player who is not in
	/// a climb zone can only reach items that are off the floor, in a range 2 units wider. Instant
	/// mode never opens a multi-item selector.
	/// </summary>
	public virtual IEnumerator PickUp(PickUpMode mode)
	{
		UI.messageAnswer = 0;
		if (!WakeHiders())
		{
			Inventory inventory = Inventory.AllInRange(Player.creature, pickUpRange, false, currentSpecialWalls as Shop);
			if (inventory.items.Length == 0)
			{
				if (mode == PickUpMode.Full)
				{
					UI.DoQuickMessage("There are no items nearby.");
				}
			}
			else
			{
				UI.SkipTutorial("pickup");
				if (Player.creature.levitation.On() && !Player.creature.climbZone)
				{
					inventory = Inventory.FilteredInRange(Player.creature.HotSpot(), pickUpRange + 2f, ItemIsNotOnFloor);
					if (inventory.items.Length == 0)
					{
						if (mode == PickUpMode.Full)
						{
							UI.DoMessage("Pick up", "You can't reach the floor!");
						}
						yield break;
					}
				}
				// On a full pickup, nearby containers within LootDistance are offered for looting
				// first, except on mobile when more than one item is nearby. Interacting with a
				// container, or any non-zero answer, ends the pickup there.
				if (mode == PickUpMode.Full && (!UI.mobile || inventory.items.Length == 1))
				{
					for (int i = 0; i < inventory.items.Length; i++)
					{
						Item item = inventory.items[i];
						if (item.type.category == ItemCategory.Container && Player.creature.DistanceTo(item) < LootDistance())
						{
							yield return StartCoroutine_Auto(Loot(item as Container, null));
							if (Player.didInteract || UI.messageAnswer != 0)
							{
								Player.didInteract = true;
								yield break;
							}
						}
					}
				}
				bool selecting = true;
				bool verbose = false;
				YieldInstruction dialog = null;
				Shop shop = currentSpecialWalls as Shop;
				if ((bool)shop)
				{
					dialog = UI.DoInventorySelectMultipleFilteredInitialized(inventory, "Nearby items", "Pick up", UI.AnyItem, shop.NotOwnsItem);
					UI.inventoryShop = shop;
					UI.inventoryShopMode = ShopMode.Take;
				}
				else if (inventory.items.Length == 1 && inventory.items[0].type.category != ItemCategory.Container && Player.creature.CanPickupWithoutBurden(inventory.items[0]))
				{
					dialog = null;
					selecting = false;
					inventory.SetFlags(inventory.items[0].count);
					verbose = true;
				}
				else
				{
					if (mode == PickUpMode.Instant)
					{
						yield break;
					}
					// The initial selection comes from ProbablyWantToPickUp; the shop branch
					// instead preselects items the shop does not own.
					dialog = UI.DoInventorySelectMultipleFilteredInitialized(inventory, "Nearby items", "Pick up", UI.AnyItemNonShop, ProbablyWantToPickUp);
				}
				ApplySpecialKnowledge(inventory, selecting);
				for (int j = 0; j < inventory.items.Length; j++)
				{
					// Items with a zero counter, and every projectile, get their counter set to 1
					// before selection.
					if (inventory.items[j].lastPickupCounter == 0 || inventory.items[j].IsProjectile())
					{
						inventory.items[j].lastPickupCounter = 1;
					}
				}
				if (dialog != null)
				{
					yield return dialog;
				}
				// Flags stay null when nothing was chosen, and then no time passes and nothing
				// moves. The tutorial shown depends on whether any picked item is non-wand
				// equipment.
				if (inventory.flags != null)
				{
					bool pickedEquipment = false;
					for (int k = 0; !pickedEquipment && k < inventory.items.Length; k++)
					{
						if (inventory.flags[k] != 0 && (bool)(inventory.items[k] as Equipment) && inventory.items[k].type.category != ItemCategory.Wand)
						{
							pickedEquipment = true;
						}
					}
					if (pickedEquipment)
					{
						UI.GiveTutorialInventory("equip", "You can change what you are wearing or wielding", UI.input.equip, "Equip");
					}
					else
					{
						UI.GiveTutorialInventory("inventory", "Use your inventory", UI.input.inventory, "Inventory");
					}
					Player.creature.UseTime(0.5f);
					if (inventory.TotalCoins() > 0)
					{
						Sound.coins.Play(Player.creature.HotSpot());
					}
					if (verbose)
					{
						inventory.MoveFlaggedTo(Player.creature, VerbosePickup);
					}
					else
					{
						inventory.MoveFlaggedTo(Player.creature, null);
					}
					Player.didInteract = true;
				}
			}
		}
	}

	/// <summary>
	/// Opens a multi-select of equipable items with the equipped ones preselected. After OK (answer
	/// 1) it compares each item's equipped state with its flag: equipped but unflagged items are
	/// unequipped, and flagged but unequipped items are equipped, both through one
	/// EquipmentOccupation. A null selector result means there is nothing to equip.
	/// </summary>
	public virtual IEnumerator EquipSelected()
	{
		UI.SkipTutorial("equip");
		Inventory inventory = Player.creature.inventory;
		YieldInstruction ya = UI.DoInventorySelectMultipleFilteredInitialized(inventory, "Equipment", "OK", CompilerGenerated.ItemFilterAdapter.Adapt(Player.ItemIsEquipable), Player.ItemIsEquipped);
		if (ya != null)
		{
			yield return ya;
			if (UI.messageAnswer != 1)
			{
				yield break;
			}
			UnityScript.Lang.Array toEquip = new UnityScript.Lang.Array();
			UnityScript.Lang.Array toUnequip = new UnityScript.Lang.Array();
			for (int i = 0; i < inventory.items.Length; i++)
			{
				if (inventory.items[i].equipped && 0 == inventory.flags[i])
				{
					toUnequip.Add(inventory.items[i]);
				}
				else if (!inventory.items[i].equipped && 0 != inventory.flags[i])
				{
					toEquip.Add(inventory.items[i]);
				}
			}
			if (toEquip.length > 0 || toUnequip.length > 0)
			{
				StartOccupation(new EquipmentOccupation(toEquip, toUnequip));
			}
		}
		else
		{
			UI.DoMessage("Equipment", "You have nothing to equip. Watch out.");
		}
	}

	/// <summary>
	/// Waits for the given selection dialog to close, then charges whatever item was chosen using
	/// cause; cancelling charges nothing.
	/// </summary>
	public virtual IEnumerator NotifyContainerUseCR(Item cause, YieldInstruction y)
	{
		yield return y;
		if ((bool)UI.inventorySelectedItem)
		{
			UI.inventorySelectedItem.ChargeBy(cause);
		}
	}

	/// <summary>
	/// Pours at least 2 times. Each of two Next(8) rolls that comes up 0 adds one more pour, for at
	/// most 4. Choosing nothing ends early. The potion is used up only if at least one pour
	/// happened, so cancelling the first target keeps it.
	/// </summary>
	public virtual IEnumerator PourPotion(Potion potion)
	{
		yield return UI.DoModalDialog("Pour Potion", Boo.Lang.Runtime.RuntimeServices.op_Addition("You pour ", potion.LabelThe()), new string[2] { "Cancel", "Onto..." });
		if (UI.messageAnswer != 0)
		{
			BUC myBUC = potion.buc;
			int pourCount = 2;
			if (0 == Player.creature.rnd.Next(8))
			{
				pourCount++;
			}
			if (0 == Player.creature.rnd.Next(8))
			{
				pourCount++;
			}
			int i;
			for (i = 0; i < pourCount; i++)
			{
				string text = Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("Pour ", (i != 0) ? "more of " : string.Empty), potion.LabelA()), " on...");
				yield return UI.DoInventorySelectOneFiltered(Player.creature.inventory, text, potion.NotThis);
				if (!UI.inventorySelectedItem)
				{
					break;
				}
				potion.PourOn(UI.inventorySelectedItem);
			}
			if (0 != i)
			{
				potion.UseUp();
			}
		}
	}

	/// <summary>
	/// A confused reader with a cause item only learns what the scroll is. A scroll read while
	/// still unidentified guarantees at least 2 identifications.
	/// </summary>
	public virtual IEnumerator ReadCR(Item cause)
	{
		if (Player.creature.confusion.On() && (bool)cause)
		{
			cause.IdentifySilently();
			UI.DoMessage("Confused", "That is identified as a scroll of identify!");
			yield break;
		}
		int minCount = 1;
		BUC myBUC = BUC.None;
		if ((bool)cause)
		{
			myBUC = cause.buc;
			if (cause.type.identified)
			{
				cause.IdentifyAfterUse();
			}
			else
			{
				cause.IdentifySilently();
				minCount = 2;
				UI.DoMessage("Identify", "That was a scroll of identify!\nYou can now choose items to identify...");
			}
			yield return UI.WaitForDialog();
		}
		int count = 1;
		bool withBuc = true;
		if (myBUC == BUC.Blessed)
		{
			// Blessed: Next(3) + 2, so a roll of 1 gives 3. An extra Next(25) roll of 0 raises it
			// to 5, which identifies everything below.
			count = Player.creature.rnd.Next(3) + 2;
			if (0 == Player.creature.rnd.Next(25))
			{
				count = 5;
			}
		}
		else if (myBUC == BUC.Uncursed)
		{
			// Uncursed: 1 to 4 are kept as rolled, 25 becomes 5, and 5–24 become 1. For example, a
			// rolled 10 gives a single identification.
			count = Player.creature.rnd.Next(25) + 1;
			if (count == 25)
			{
				count = 5;
			}
			else if (count > 4)
			{
				count = 1;
			}
		}
		else if (myBUC == BUC.Cursed)
		{
			count = 1;
		}
		if (count < minCount)
		{
			count = minCount;
		}
		bool anyUnknown = false;
		Item[] inventoryItems = Player.creature.inventory.items;
		for (int i = 0; i < inventoryItems.Length; i++)
		{
			// An item counts as unknown if its type, its blessed/cursed state (while withBuc
			// holds), or its enchantment is not known.
			anyUnknown = anyUnknown || !inventoryItems[i].type.identified || (withBuc && !inventoryItems[i].bucKnown) || !inventoryItems[i].enchantmentKnown;
		}
		if (!anyUnknown)
		{
			UI.DoMessage("Identify", "All your possessions have been identified.");
			yield break;
		}
		// A count of 5 or more identifies the whole inventory at once, except in co-op, where it
		// falls back to picking items one by one.
		if (5 <= count && Dungeon.gameMode != GameMode.CoOp)
		{
			Item[] allItems = Player.creature.inventory.items;
			for (int j = 0; j < allItems.Length; j++)
			{
				allItems[j].IdentifyQuick(withBuc, true);
			}
			UI.DoMessage("Identify", "All your possessions have been identified!");
		}
		else
		{
			for (int k = 0; k < count; k++)
			{
				string text = "Identify an item...";
				if (k > 0)
				{
					text = "Identify another item!";
				}
				yield return UI.DoInventorySelectAlwaysOneFiltered(Player.creature.inventory, text, ItemIsUnidentified);
				if ((bool)UI.inventorySelectedItem)
				{
					yield return UI.inventorySelectedItem.ModalIdentify(withBuc, true);
				}
			}
		}
		if (withBuc)
		{
			UI.GiveTutorial("buc", "Blessed items tend to have better effects. Cursed items can have negative effects.");
		}
	}

	/// <summary>
	/// Time is taken off before the loop and added back after every prompt, so the first prompt
	/// costs nothing net and each retry costs one quaffTime. The loop allows four prompts.
	/// Cancelling (answer 0) or typing "nothing" in any case keeps the current form, and an empty
	/// entry uses up a prompt.
	/// </summary>
	public virtual IEnumerator QuaffPolymorphControl()
	{
		Player.creature.time -= quaffTime;
		for (int i = 3; i >= 0; i--)
		{
			yield return UI.DoModalInputDialog("Polymorph Control", "What do you wish to become?", Boo.Lang.Runtime.RuntimeServices.op_Addition("Stay ", Player.creature.monsterType.LabelA()), "Polymorph!");
			Player.creature.time += quaffTime;
			if (UI.messageAnswer != 0)
			{
				if (!string.IsNullOrEmpty(UI.inputText))
				{
					if (0 == string.Compare(UI.inputText, "nothing", true))
					{
						break;
					}
					MonsterType monsterType = Dungeon.MonsterTypeNamed(UI.inputText.ToLower());
					if (monsterType != null)
					{
						// A type rejected by NotAllowSpecial, or above the player's experience
						// level, uses up a prompt without polymorphing.
						if (!Dungeon.NotAllowSpecial(monsterType))
						{
							UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("The ", monsterType.Label1()), " is somewhere else..."));
						}
						else if (monsterType.level > Player.creature.xpLevel)
						{
							UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("Becoming ", monsterType.LabelA()), " is currently above your ability..."));
						}
						else
						{
							Player.creature.BecomeMonster(monsterType);
							break;
						}
					}
					else
					{
						UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("Never heard of ", "aeiouAEIOU".IndexOf(UI.inputText[0]) < 0 ? "a " : "an "), " "), UI.inputText), "..."));
					}
					if (i == 1)
					{
						UI.DoQuickMessage("One last chance, butter-fingers...");
					}
				}
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// Allows four prompts, ended by cancelling, typing "nothing", or creating at least one
	/// creature. A leading number sets the count, so "3 goblin" asks for three goblins, while "0
	/// goblin" or no number gives one.
	/// </summary>
	public virtual IEnumerator QuaffCreateMonster()
	{
		for (int i = 3; i >= 0; i--)
		{
			yield return UI.DoModalInputDialog("Create Monster", "What creature do you wish to create?", "Cancel", "Create!");
			if (UI.messageAnswer != 0)
			{
				if (!string.IsNullOrEmpty(UI.inputText))
				{
					if (string.Compare(UI.inputText, "nothing", true) == 0)
					{
						break;
					}
					string text = UI.inputText;
					int pos = 0;
					int count = 0;
					while (pos < text.Length && char.IsDigit(text[pos]))
					{
						count = (int)((double)count * 10 + char.GetNumericValue(text[pos++]));
					}
					while (pos < text.Length && char.IsWhiteSpace(text[pos]))
					{
						pos++;
					}
					if (count == 0)
					{
						count = 1;
					}
					text = text.Substring(pos);
					MonsterType monsterType = Dungeon.MonsterTypeNamed(text);
					if (monsterType != null)
					{
						bool created = false;
						Creature spawned = null;
						for (int j = 1; j <= count; j++)
						{
							// The first creature appears 4 units ahead in the direction the player
							// faces, and each later one at the previous creature's position. If a
							// spawn fails, the next one goes back to the offset from the player.
							spawned = Dungeon.instance.GenerateCreature((!spawned) ? (Player.creature.transform.position + new Vector3((!Player.creature.IsFacingLeft()) ? 4 : (-4), 0f, 0f)) : spawned.transform.position, monsterType, Player.creature.rnd, false, true, true);
							if ((bool)spawned)
							{
								created = true;
							}
						}
						if (created)
						{
							break;
						}
						// Reached only when every spawn failed, and it uses up one of the prompts.
						UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("Hmm... there seems to be a problem with the ", monsterType.name), " supply"));
					}
					else
					{
						UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("Never heard of ", (text.Length == 0 || "aeiouAEIOU".IndexOf(text[0]) < 0) ? "a " : "an "), text), "..."));
					}
					if (i == 1)
					{
						UI.DoQuickMessage("One last chance, butter-fingers...");
					}
				}
				continue;
			}
			break;
		}
	}
}

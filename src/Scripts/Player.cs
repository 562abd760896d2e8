/*
 * Player interaction coroutines that work through a fixed priority of targets and stop at the
 * first one that acts. They use a shared didInteract flag to tell each step whether an earlier one
 * has already handled the interaction. The creature menu puts the special wall first, then nearby
 * creatures, then co-op players, and decodes the chosen index in that order. The remaining
 * routines run modal dialogs (the guild guard, multi-item actions, drinking) and act on the answer
 * in UI.messageAnswer.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class Player : MonoBehaviour
{
	public IEnumerator Interact()
	{
		Room room = creature.CurrentRoom();
		if (!room.InteractWithRoomFeatures(creature))
		{
			// Reset before the chain. Each later step is skipped only if an awaited coroutine
			// before it sets the flag back to true.
			didInteract = false;
			Interactive irfi = creature.NearbyInteractive();
			// An interactive object that accepts the interaction ends the whole chain at once and
			// cancels the pending click.
			if ((bool)irfi && irfi.Interact(creature))
			{
				CancelClick();
				didInteract = true;
				yield break;
			}
			if ((bool)currentSpecialWalls)
			{
				// Special walls are awaited before looting, pickup and door locking, so they get
				// the first chance to set didInteract.
				yield return StartCoroutine_Auto(currentSpecialWalls.Interact());
			}
			if (!didInteract)
			{
				yield return StartCoroutine_Auto(LootContainer());
			}
			if (!didInteract)
			{
				yield return StartCoroutine_Auto(PickUp(PickUpMode.Quick));
			}
			if (!didInteract && !didInteract)
			{
				yield return StartCoroutine_Auto(LockDoor());
			}
			if (!didInteract)
			{
				// Started but not awaited, so Interact can finish while the creature menu is still
				// open.
				StartCoroutine_Auto(InteractCreatures(false));
			}
		}
	}

	/// <summary>
	/// Overload for one known creature: a full interaction with it, then looting, then a full
	/// pickup if nothing has acted yet.
	/// </summary>
	public IEnumerator InteractCreatures(Creature c)
	{
		didInteract = false;
		yield return StartCoroutine_Auto(InteractCreature(true, c));
		if (!didInteract)
		{
			yield return StartCoroutine_Auto(LootContainer());
		}
		if (!didInteract)
		{
			StartCoroutine_Auto(PickUp(PickUpMode.Full));
		}
	}

	public IEnumerator InteractCreature(bool full, Creature c)
	{
		// Checks run in priority order: tame pet, a message-based handler named by the creature's
		// AI, a non-peaceful living shopkeeper demanding payment, and finally the guard.
		if (c.tame.On())
		{
			if (full)
			{
				UI.SkipTutorial("petchat");
				UI.GiveTutorial("petinfo", "Your pet will follow you around and fight weaker creatures. It will only eat if it is hungry.");
				yield return StartCoroutine_Auto(PetInteraction(c));
			}
			else
			{
				UI.GiveTutorialInventory("petchat", "Interact with your pet", UI.input.chat, "Chat");
				UI.DoQuickMessage(c.BasicStatus());
			}
		}
		else if (!string.IsNullOrEmpty(c.monsterType.ai.playerInteractFunction))
		{
			SendMessage(c.monsterType.ai.playerInteractFunction, c);
		}
		else if (c.peace.Off() && c.IsAlive() && (bool)c.Shop())
		{
			yield return StartCoroutine_Auto(ShopkeeperDemandPayment(c));
		}
		else if (c == waz)
		{
			StartCoroutine_Auto(TalkToWaz());
		}
	}

	public IEnumerator InteractCreatures(bool full)
	{
		// Parallel arrays grown one entry at a time; the list index maps back to targets by
		// insertion order.
		string[] names = new string[0];
		Texture[] icons = new Texture[0];
		if (full && (bool)currentSpecialWalls && (bool)currentSpecialWalls.InteractIcon())
		{
			names = (string[])RuntimeServices.AddArrays(typeof(string), names, new string[1] { currentSpecialWalls.Label() });
			icons = (Texture[])RuntimeServices.AddArrays(typeof(Texture), icons, new Texture[1] { currentSpecialWalls.InteractIcon() });
		}
		// Only creatures within 4 units that pass IsInteractableCreature are offered.
		Creature[] cs = creature.OthersInRange(4f, IsInteractableCreature);
		for (int ci = 0; ci < cs.Length; ci++)
		{
			names = (string[])RuntimeServices.AddArrays(typeof(string), names, new string[1] { cs[ci].LabelThe() });
			icons = (Texture[])RuntimeServices.AddArrays(typeof(Texture), icons, new Texture[1] { UI.instance.beastAbilityIcon });
		}
		PlayerInfo[] netPlayers = null;
		if (full && Dungeon.gameMode == GameMode.CoOp && (bool)UI.instance.networkPlayerInfo)
		{
			netPlayers = PlayerInfo.AllOthers();
			for (int j = 0; j < netPlayers.Length; j++)
			{
				string message = netPlayers[j].playerName;
				message = ((!UI.instance.networkPlayerInfo.InRange(netPlayers[j])) ? RuntimeServices.op_Addition(message, "\nChat only - too far to trade") : RuntimeServices.op_Addition(message, "\nChat and Trade"));
				names = (string[])RuntimeServices.AddArrays(typeof(string), names, new string[1] { message });
				icons = (Texture[])RuntimeServices.AddArrays(typeof(Texture), icons, new Texture[1] { netPlayers[j].image as Texture });
			}
		}
		else
		{
			// An empty array keeps the later index arithmetic on netPlayers.Length valid outside
			// full co-op mode.
			netPlayers = new PlayerInfo[0];
		}
		if (names.Length == 0)
		{
			yield break;
		}
		int index = 0;
		// A single candidate is chosen directly with no list shown, so index stays 0.
		if (names.Length > 1)
		{
			YieldInstruction uiMsg = UI.DoList(names, icons, "Interact with what?");
			yield return uiMsg;
			index = UI.messageAnswer;
		}
		// A negative answer from the list is treated as cancel.
		if (index < 0)
		{
			yield break;
		}
		if (full && (bool)currentSpecialWalls && (bool)currentSpecialWalls.InteractIcon())
		{
			if (index == 0)
			{
				StartCoroutine_Auto(currentSpecialWalls.Interact());
				yield break;
			}
			// Example: a wall entry, 2 creatures and 1 player, with answer 3. The decrement gives
			// 2, which is not below 2, so subtracting 2 leaves 0 and selects netPlayers[0].
			index--;
		}
		if (index < cs.Length)
		{
			YieldInstruction uiMsg2 = StartCoroutine_Auto(InteractCreature(full, cs[index]));
			yield return uiMsg2;
		}
		else
		{
			index -= cs.Length;
			if (index < netPlayers.Length)
			{
				PlayerInfo info;
				if ((bool)(info = netPlayers[index]))
				{
					UI.InteractWithFriend(info);
				}
			}
			else
			{
				index -= netPlayers.Length;
			}
		}
	}

	public IEnumerator TalkToWaz()
	{
		// A logged-in player gets past the guard: after one frame the guard object is destroyed
		// and the reference cleared.
		if (UI.LoggedIn())
		{
			yield return null;
			if ((bool)waz)
			{
				Object.Destroy(waz.gameObject);
				waz = null;
			}
			yield break;
		}
		// The dialog only opens when no other UI mode is active.
		if (UI.mode != UIMode.None)
		{
			yield break;
		}
		string prompt = "\"Only members of the Hackers Guild are allowed down here!\n";
		if (waz.peace.Off())
		{
			prompt = RuntimeServices.op_Addition(prompt, "Time to pay the piper... or the sword-wielding manic!");
		}
		else
		{
			prompt = RuntimeServices.op_Addition(prompt, "Will you join the Guild?");
		}
		prompt = RuntimeServices.op_Addition(prompt, "\"");
		yield return UI.DoModalDialog(waz.LabelThe(), prompt, new string[3] { "\"No!\"", "I'm a member...", "Join..." });
		if (UI.messageAnswer == 1)
		{
			UI.OfferLoginGuild();
			yield break;
		}
		if (UI.messageAnswer == 2)
		{
			UI.OfferJoinGuild();
			yield break;
		}
		UI.DoQuickMessage("\"Then die, trespasser!\"\n(chat if you change your mind...)");
		waz.peace.Set(false);
		// Adds 3 time units to the guard's cancellation after it turns hostile.
		waz.cancellation.AddTime(3f);
	}

	public IEnumerator ManyActionOnSomething(string title, string action, string noneMessage, float time)
	{
		Inventory inv = creature.inventory;
		YieldInstruction msg = UI.DoInventorySelectMultipleFiltered(inv, title, action, new InventoryFilterCallback(ItemHasAction), new string[1] { action });
		// A null result is treated as no item offering the action, and noneMessage is shown
		// instead.
		if (msg != null)
		{
			yield return msg;
			if (UI.messageAnswer == 1)
			{
				UnityScript.Lang.Array toDo = new UnityScript.Lang.Array();
				for (int i = 0; i < inv.items.Length; i++)
				{
					// flags[i] holds the count selected from slot i. Example: a stack of 5 with
					// flag 2 unmerges 2 into a separate item, while a flag of 5 or more takes the
					// whole stack.
					if (inv.flags[i] > 0)
					{
						if (inv.flags[i] < inv.items[i].count)
						{
							toDo.Add(inv.items[i].Unmerge(inv.flags[i]));
						}
						else
						{
							toDo.Add(inv.items[i]);
						}
					}
				}
				if (toDo.length > 0)
				{
					// Time is charged once for the whole batch, and only if at least one item was
					// selected.
					creature.UseTime(time);
					IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(toDo);
					while (enumerator.MoveNext())
					{
						object item = enumerator.Current;
						(item as Item).DoAction(action);
						UnityScript.Lang.UnityRuntimeServices.Update(enumerator, item);
					}
				}
			}
		}
		else
		{
			UI.DoMessage(title, noneMessage);
		}
	}

	public IEnumerator Quaff()
	{
		// A quaffable special wall is offered first; if the player answers "No" (0), the code
		// falls through to drinking from the inventory.
		if ((bool)currentSpecialWalls && currentSpecialWalls.Quaffable())
		{
			YieldInstruction uiMsg = UI.DoModalDialog(currentSpecialWalls.Label(), RuntimeServices.op_Addition(RuntimeServices.op_Addition("Drink from the ", currentSpecialWalls.Label()), "?"), new string[2] { "No", "Drink" });
			yield return uiMsg;
			if (UI.messageAnswer > 0)
			{
				currentSpecialWalls.QuaffBy(creature);
				yield break;
			}
		}
		// After any green bottle has been drunk, the empty-inventory message adds a hint about the
		// store.
		if (greenBottlesDrunk != 0)
		{
			StartCoroutine_Auto(OneActionOnSomething("Quaff", "Quaff", "You have nothing to drink.\nGo to the store and buy some more.", quaffTime));
		}
		else
		{
			StartCoroutine_Auto(OneActionOnSomething("Quaff", "Quaff", "You have nothing to drink.", quaffTime));
		}
	}
}

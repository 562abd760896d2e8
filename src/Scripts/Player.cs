using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class Player : MonoBehaviour
{
	public IEnumerator Interact()
	{
		Room irfr = creature.CurrentRoom();
		if (!irfr.InteractWithRoomFeatures(creature))
		{
			didInteract = false;
			Interactive irfi = creature.NearbyInteractive();
			if ((bool)irfi && irfi.Interact(creature))
			{
				CancelClick();
				didInteract = true;
				yield break;
			}
			if ((bool)currentSpecialWalls)
			{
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
				StartCoroutine_Auto(InteractCreatures(false));
			}
		}
	}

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
		string[] names = new string[0];
		Texture[] icons = new Texture[0];
		if ((bool)currentSpecialWalls && (bool)currentSpecialWalls.InteractIcon())
		{
			names = (string[])RuntimeServices.AddArrays(typeof(string), names, new string[1] { currentSpecialWalls.Label() });
			icons = (Texture[])RuntimeServices.AddArrays(typeof(Texture), icons, new Texture[1] { currentSpecialWalls.InteractIcon() });
		}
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
			netPlayers = new PlayerInfo[0];
		}
		if (names.Length == 0)
		{
			yield break;
		}
		int index = 0;
		if (names.Length > 1)
		{
			YieldInstruction uiMsg = UI.DoList(names, icons, "Interact with what?");
			yield return uiMsg;
			index = UI.messageAnswer;
		}
		if (index < 0)
		{
			yield break;
		}
		if ((bool)currentSpecialWalls && (bool)currentSpecialWalls.InteractIcon())
		{
			if (index == 0)
			{
				StartCoroutine_Auto(currentSpecialWalls.Interact());
				yield break;
			}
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

	public IEnumerator PetInteraction(Creature c)
	{
		while (UI.mode != UIMode.None)
		{
			yield return null;
		}
		string[] actionLabels = new string[3] { "Nothing", "Feed", "Give" };
		if (c.tame.On())
		{
			actionLabels = (string[])RuntimeServices.AddArrays(typeof(string), actionLabels, new string[2]
			{
				"Take",
				string.IsNullOrEmpty(c.characterName) ? "Name" : "Rename"
			});
		}
		string status = c.BasicStatus();
		if (!string.IsNullOrEmpty(status))
		{
			status = RuntimeServices.op_Addition(status, "\n");
		}
		yield return UI.DoModalMessage(c.LabelThe(), RuntimeServices.op_Addition(status, "What do you want to do?"), c, actionLabels);
		switch (UI.messageAnswer)
		{
		case 1:
		{
			YieldInstruction action = UI.DoInventorySelectOneFiltered(creature.inventory, RuntimeServices.op_Addition("Feed ", c.LabelThe()), new CompilerGenerated.qi(c.WillEatOrCanBeMadeToDrink));
			if (action != null)
			{
				yield return action;
				if ((bool)UI.inventorySelectedItem)
				{
					c.AddToInventory(UI.inventorySelectedItem);
					if (UI.inventorySelectedItem.type.category == ItemCategory.Potion)
					{
						if (c.IsDead())
						{
							UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("You pour ", UI.inventorySelectedItem.LabelThe()), " into "), c.MyP()), " mouth."));
						}
						UI.inventorySelectedItem.DoAction("Quaff");
					}
					else
					{
						if (c.tame.Off())
						{
							c.nutrition = 0;
						}
						UI.inventorySelectedItem.DoAction("Eat");
						c.tame.Set(true);
					}
				}
			}
			else
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition("You have nothing ", c.LabelThe()), " will eat or drink."));
			}
			break;
		}
		case 2:
		{
			YieldInstruction action = UI.DoInventorySelectMultipleFiltered(creature.inventory, RuntimeServices.op_Addition("Give to ", c.LabelThe()), "Give", CompilerGenerated.rr.Adapt(new CompilerGenerated.qi(c.WillTake)));
			if (action != null)
			{
				yield return action;
				if (creature.inventory.flags != null)
				{
					creature.UseTime(0.5f);
					c.UseTime(0.5f);
					creature.inventory.MoveFlaggedTo(c);
				}
				if (c.burden.On())
				{
					UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(c.LabelThe(), " looks "), Creature.burdenAdjPet[c.burden.Total()]));
				}
			}
			else
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition("You have nothing ", c.LabelThe()), " will take."));
			}
			break;
		}
		case 3:
		{
			YieldInstruction action = UI.DoInventorySelectMultiple(c.inventory, c.LabelThe(), "Take");
			if (action != null)
			{
				yield return action;
				if (c.inventory.flags != null)
				{
					for (int i = 0; i < c.inventory.items.Length; i++)
					{
						if (c.inventory.flags[i] != 0)
						{
							Item takenItem = c.inventory.items[i];
							if (takenItem.equipped)
							{
								if (takenItem.buc == BUC.Cursed)
								{
									UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition("You can't take ", takenItem.LabelThe()), !takenItem.bucKnown ? " - it's cursed!" : RuntimeServices.op_Addition(RuntimeServices.op_Addition(" - it's stuck to ", c.LabelThe()), "!")));
									takenItem.bucKnown = true;
									c.inventory.flags[i] = 0;
								}
								else
								{
									takenItem.owner.Unequip(takenItem);
								}
							}
						}
					}
					creature.UseTime(0.5f);
					c.UseTime(0.5f);
					c.inventory.MoveFlaggedTo(creature);
				}
			}
			else
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(c.LabelThe(), " has nothing."));
			}
			break;
		}
		case 4:
			yield return UI.DoModalInputDialog(RuntimeServices.op_Addition("Name ", c.LabelThe()), RuntimeServices.op_Addition(RuntimeServices.op_Addition("What do you want to name ", c.MeP()), "?"), string.IsNullOrEmpty(c.characterName) ? "Later" : RuntimeServices.op_Addition(RuntimeServices.op_Addition("\"", c.characterName), "\""), "Name");
			if (UI.messageAnswer != 0)
			{
				c.characterName = UI.inputText;
			}
			break;
		}
		if (UI.messageAnswer != 0)
		{
			didInteract = true;
		}
	}

	public IEnumerator TalkToWaz()
	{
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
		waz.cancellation.AddTime(3f);
	}

	public IEnumerator ShopkeeperDemandPayment(Creature sk)
	{
		Shop s = sk.Shop();
		if (UI.mode == UIMode.None)
		{
			int demandAmount = Mathf.CeilToInt((float)(100 - s.storeCredit) / 100f) * 100;
			if (demandAmount < 100)
			{
				demandAmount = 100;
			}
			if (s.customerStatus == CustomerStatus.Bad)
			{
				demandAmount += 100;
			}
			int invGold = creature.inventory.TotalCoins();
			yield return UI.DoModalDialog(sk.characterName, RuntimeServices.op_Addition(RuntimeServices.op_Addition("\"Pay me ", demandAmount), " gold, or die!"), new string[2] { "\"No!\"", (invGold < demandAmount) ? "\"I don't have it!\"" : "Pay" });
			if (UI.messageAnswer > 0)
			{
				didInteract = true;
				string status = "Just as well.";
				if (invGold < demandAmount && s.customerStatus == CustomerStatus.Good && invGold >= demandAmount / 4)
				{
					s.storeCredit -= demandAmount - invGold;
					demandAmount = invGold;
					status = "Okay, I'll take what you've got.";
				}
				if (invGold < demandAmount)
				{
					status = "Too bad! Die, pauper!";
				}
				else
				{
					creature.inventory.RemoveCoins(demandAmount);
					sk.inventory.AddCoins(demandAmount);
					if (s.storeCredit < 0)
					{
						s.storeCredit = 0;
					}
					sk.peace.Set(true);
				}
				UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition("\"", status), "\""));
			}
			s.customerStatus = CustomerStatus.Bad;
		}
	}

	public IEnumerator OneActionOnSomething(string title, string action, string noneMessage, float time)
	{
		YieldInstruction msg = UI.DoInventorySelectOneFiltered(creature.inventory, title, new CompilerGenerated.qm(ItemHasAction), new string[1] { action });
		if (msg != null)
		{
			yield return msg;
			if ((bool)UI.inventorySelectedItem)
			{
				creature.UseTime(time);
				UI.inventorySelectedItem.DoAction(action);
			}
		}
		else if (UI.mobile)
		{
			UI.DoMessage(title, noneMessage);
		}
		else
		{
			UI.DoQuickMessage(noneMessage);
		}
	}

	public IEnumerator ManyActionOnSomething(string title, string action, string noneMessage, float time)
	{
		Inventory inv = creature.inventory;
		YieldInstruction msg = UI.DoInventorySelectMultipleFiltered(inv, title, action, new CompilerGenerated.qm(ItemHasAction), new string[1] { action });
		if (msg != null)
		{
			yield return msg;
			if (UI.messageAnswer == 1)
			{
				UnityScript.Lang.Array toDo = new UnityScript.Lang.Array();
				for (int i = 0; i < inv.items.Length; i++)
				{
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

/*
 * Drives the player's side of interactions in the game: tending pets, shopkeepers demanding
 * payment, special characters, resting, the mine lift, shopping and selling, plus per-frame time,
 * music and camera updates. Most interactions are coroutines that yield on a UI dialog and then
 * read its result from shared UI state, such as UI.messageAnswer, UI.inventorySelectedItem or an
 * inventory's flags array, before acting. Static entry points forward to the singleton instance,
 * because starting a coroutine needs an object. Completed actions charge game time through
 * UseTime, and many of them set didInteract.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

public partial class Player : MonoBehaviour
{
	/// <summary>
	/// Waits until no other UI mode is open, then offers a menu whose answer index selects the
	/// branch: 0 Nothing, 1 Feed, 2 Give, 3 Take, 4 Name or Rename. Take and Name exist only for
	/// tame creatures.
	/// </summary>
	public virtual IEnumerator PetInteraction(Creature c)
	{
		// Polls once per frame until the UI is free.
		while (UI.mode != UIMode.None)
		{
			yield return null;
		}
		string[] actions = new string[3] { "Nothing", "Feed", "Give" };
		if (c.tame.On())
		{
			// With these two appended there are five options, so answers 3 and 4 can only come
			// back for a tame creature.
			actions = (string[])RuntimeServices.AddArrays(typeof(string), actions, new string[2]
			{
				"Take",
				string.IsNullOrEmpty(c.characterName) ? "Name" : "Rename"
			});
		}
		string status = c.BasicStatus();
		// The newline is added only when there is a status, so an empty status leaves no blank
		// line before the question.
		if (!string.IsNullOrEmpty(status))
		{
			status = RuntimeServices.op_Addition(status, "\n");
		}
		yield return UI.DoModalMessage(c.LabelThe(), RuntimeServices.op_Addition(status, "What do you want to do?"), c, actions);
		int num = UI.messageAnswer;
		YieldInstruction y;
		if (num == 1)
		{
			// A null result means nothing in the player's inventory passes the filter, which the
			// else branch reports.
			y = UI.DoInventorySelectOneFiltered(creature.inventory, RuntimeServices.op_Addition("Feed ", c.LabelThe()), c.WillEatOrCanBeMadeToDrink);
			if (y != null)
			{
				yield return y;
				if ((bool)UI.inventorySelectedItem)
				{
					// The chosen item goes into the pet's inventory before its Quaff or Eat action
					// is run.
					c.AddToInventory(UI.inventorySelectedItem);
					if (UI.inventorySelectedItem.type.category == ItemCategory.Potion)
					{
						// The pouring message is extra for a dead creature; the quaff below still
						// runs either way.
						if (c.IsDead())
						{
							UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("You pour ", UI.inventorySelectedItem.LabelThe()), " into "), c.MyP()), " mouth."));
						}
						UI.inventorySelectedItem.DoAction("Quaff");
					}
					else
					{
						// An untamed creature has its nutrition set to 0 before eating, and any
						// creature fed here ends up tame.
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
		}
		else if (num == 2)
		{
			// The filter ignores the action list and only asks whether the pet will take the item.
			y = UI.DoInventorySelectMultipleFiltered(creature.inventory, RuntimeServices.op_Addition("Give to ", c.LabelThe()), "Give", (item, actionList) => c.WillTake(item));
			if (y != null)
			{
				yield return y;
				// Time is charged and items moved only when the selection left a flags array; each
				// side spends 0.5.
				if (creature.inventory.flags != null)
				{
					creature.UseTime(0.5f);
					c.UseTime(0.5f);
					creature.inventory.MoveFlaggedTo(c);
				}
				if (c.burden.On())
				{
					// The pet's total burden indexes Creature.burdenAdjPet to pick the adjective.
					UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(c.LabelThe(), " looks "), Creature.burdenAdjPet[c.burden.Total()]));
				}
			}
			else
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition("You have nothing ", c.LabelThe()), " will take."));
			}
		}
		else if (num == 3)
		{
			// Take lists the pet's whole inventory with no filter.
			y = UI.DoInventorySelectMultiple(c.inventory, c.LabelThe(), "Take");
			if (y != null)
			{
				yield return y;
				if (c.inventory.flags != null)
				{
					int i = 0;
					int length = c.inventory.items.Length;
					while (i < length)
					{
						// flags runs in step with items, and a nonzero entry marks a selected
						// item.
						if (c.inventory.flags[i] != 0)
						{
							Item item = c.inventory.items[i];
							if (item.equipped)
							{
								// A cursed equipped item is unflagged so MoveFlaggedTo leaves it
								// behind, and its curse becomes known. Other equipped items are
								// unequipped by their owner before the move.
								if (item.buc == BUC.Cursed)
								{
									UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition("You can't take ", item.LabelThe()), (!item.bucKnown) ? " - it's cursed!" : RuntimeServices.op_Addition(RuntimeServices.op_Addition(" - it's stuck to ", c.LabelThe()), "!")));
									item.bucKnown = true;
									c.inventory.flags[i] = 0;
								}
								else
								{
									item.owner.Unequip(item);
								}
							}
						}
						i++;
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
		}
		else if (num == 4)
		{
			// The prompt's default text is "Later" for an unnamed pet or the current name in
			// quotes.
			yield return UI.DoModalInputDialog(RuntimeServices.op_Addition("Name ", c.LabelThe()), RuntimeServices.op_Addition(RuntimeServices.op_Addition("What do you want to name ", c.MeP()), "?"), string.IsNullOrEmpty(c.characterName) ? "Later" : RuntimeServices.op_Addition(RuntimeServices.op_Addition("\"", c.characterName), "\""), "Name");
			if (UI.messageAnswer != 0)
			{
				c.characterName = UI.inputText;
			}
		}
		// messageAnswer holds whatever the last dialog in the chosen branch left; after naming,
		// that is the name dialog's answer.
		if (UI.messageAnswer != 0)
		{
			didInteract = true;
		}
	}

	/// <summary>
	/// Returns true only when a shopkeeper payment demand is started. Beyond 10 units nothing
	/// happens. Under 4 units, a hostile creature with a shop demands payment; a Bad customer gets
	/// this only by chance, at 0.1 per second. Otherwise a peaceful creature's
	/// peacefulPlayerFunction is run, or Waz under 4 units is handled. All of these paths return
	/// false.
	/// </summary>
	public static bool DoSpecialCharacterInteraction(Creature c, float deltaT)
	{
		float distance = c.DistanceTo(creature);
		int handled;
		if (!(distance <= 10f))
		{
			handled = 0;
		}
		else if (!(distance >= 4f) && c.peace.Off() && (bool)c.Shop() && (c.Shop().customerStatus != CustomerStatus.Bad || c.rnd.PerSecond(0.1f, deltaT)))
		{
			DoShopkeeperDemandPayment(c);
			handled = 1;
		}
		else
		{
			if (c.peace.On() && !string.IsNullOrEmpty(c.monsterType.ai.peacefulPlayerFunction))
			{
				// SendMessage calls the named method on the instance's GameObject; TouchSpiderWeb
				// has the matching CreatureAndTime parameter.
				instance.SendMessage(c.monsterType.ai.peacefulPlayerFunction, new CreatureAndTime(c, deltaT));
				handled = 0;
			}
			else if (!(distance >= 4f) && c == waz)
			{
				instance.DoWaz(deltaT);
				handled = 0;
			}
			else
			{
				handled = 0;
			}
		}
		return handled != 0;
	}

	/// <summary>
	/// Makes a peaceful creature hostile, awake and targeting the player when the player is within
	/// 0.4 units horizontally. The local creature hides the static field, so the player is reached
	/// as Player.creature.
	/// </summary>
	public virtual void TouchSpiderWeb(CreatureAndTime ct)
	{
		Creature creature = ct.creature;
		if (creature.peace.On() && !(Mathf.Abs(creature.transform.position.x - Player.creature.transform.position.x) >= 0.4f))
		{
			// The state changes sit between PushSilence and PopSilence, and the pair has to stay
			// balanced.
			UI.PushSilence();
			creature.peace.Set(false);
			creature.sleep.Set(false);
			creature.targetCreature = Player.creature;
			UI.PopSilence();
		}
	}

	/// <summary>
	/// Needs both the instance and Waz. The rumour is reworded as a question: a "do not X" rumour
	/// becomes "not to X?" (Substring(7) drops "do not "), "don't X" becomes "you shouldn't X?"
	/// (Substring(6) drops "don't "), and anything else just gets "?".
	/// </summary>
	public static void MakeWazHappy()
	{
		if ((bool)instance && (bool)waz)
		{
			string text = Graffiti.GetTrueRumour(waz.rnd);
			text = ((!text.StartsWith("do not ")) ? (!text.StartsWith("don't ") ? RuntimeServices.op_Addition(text, "?") : RuntimeServices.op_Addition(RuntimeServices.op_Addition("you shouldn't ", text.Substring(6)), "?")) : RuntimeServices.op_Addition(RuntimeServices.op_Addition("not to ", text.Substring(7)), "?"));
			UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Waz says, \"Welcome to the Guild, ", creature.characterName), "! Did you know, "), text), "\""));
			UnityEngine.Object.Destroy(waz.gameObject);
			// Clearing waz means the c == waz check in DoSpecialCharacterInteraction no longer
			// matches.
			waz = null;
		}
	}

	public virtual void DoWaz(float deltaT)
	{
		// Skips when no time passed. With cancellation on, the talk starts only by chance, at 0.05
		// per second; otherwise it starts on every qualifying call.
		if (!(deltaT <= 0f) && (!waz.cancellation.On() || waz.rnd.PerSecond(0.05f, deltaT)))
		{
			StartCoroutine_Auto(TalkToWaz());
		}
	}

	public static void DoShopkeeperDemandPayment(Creature sk)
	{
		instance.StartShopkeeperDemandPayment(sk);
	}

	public virtual void StartShopkeeperDemandPayment(Creature sk)
	{
		StartCoroutine_Auto(ShopkeeperDemandPayment(sk));
	}

	/// <summary>
	/// Returns early, without changing customerStatus, if another UI mode is open. The demand
	/// rounds the shortfall below 100 credit up to whole hundreds, with a floor of 100.
	/// </summary>
	public virtual IEnumerator ShopkeeperDemandPayment(Creature sk)
	{
		Shop shop = sk.Shop();
		if (UI.mode != UIMode.None)
		{
			yield break;
		}
		// Example: storeCredit -250 gives 350/100 = 3.5, ceil 4, so 400. storeCredit 300 gives
		// -200, which is raised to 100.
		int recompense = Mathf.CeilToInt((float)(100 - shop.storeCredit) / 100f) * 100;
		if (recompense < 100)
		{
			recompense = 100;
		}
		if (shop.customerStatus == CustomerStatus.Bad)
		{
			recompense += 100;
		}
		int tc = creature.inventory.TotalCoins();
		// Answer 0 is "No!"; answer 1 is Pay when the player can afford it, otherwise a plea.
		yield return UI.DoModalDialog(sk.characterName, RuntimeServices.op_Addition(RuntimeServices.op_Addition("\"Pay me ", recompense), " gold, or die!"), new string[2]
		{
			"\"No!\"",
			(tc >= recompense) ? "Pay" : "\"I don't have it!\""
		});
		if (UI.messageAnswer > 0)
		{
			didInteract = true;
			string msg = "Just as well.";
			// A Good customer holding at least a quarter is let off the rest as debt. Example:
			// demand 400 and 150 coins; since 150 >= 100, credit drops by 250 and 150 is taken.
			if (tc < recompense && shop.customerStatus == CustomerStatus.Good && tc >= recompense / 4)
			{
				shop.storeCredit -= recompense - tc;
				recompense = tc;
				msg = "Okay, I'll take what you've got.";
			}
			// Anyone still short stays unpaid, and the shopkeeper is not made peaceful.
			if (tc < recompense)
			{
				msg = "Too bad! Die, pauper!";
			}
			else
			{
				creature.inventory.RemoveCoins(recompense);
				sk.inventory.AddCoins(recompense);
				// After payment, negative credit is cleared and the shopkeeper becomes peaceful.
				if (shop.storeCredit < 0)
				{
					shop.storeCredit = 0;
				}
				sk.peace.Set(true);
			}
			UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition("\"", msg), "\""));
		}
		// Every outcome that reached the dialog, refusal included, leaves the customer Bad, so
		// later demands become chance-gated.
		shop.customerStatus = CustomerStatus.Bad;
	}

	/// <summary>
	/// Reveals bless and curse status for the whole inventory. Only unknown cursed or blessed items
	/// get a message: the first uses the altar sentence and the rest use a continuation line.
	/// Uncursed items become known silently.
	/// </summary>
	public virtual void TempleBUC()
	{
		bool flag = true;
		Item[] items = creature.inventory.items;
		int i = 0;
		int length = items.Length;
		while (i < length)
		{
			Item item = items[i];
			string msg;
			if (!item.bucKnown && (item.buc == BUC.Cursed || item.buc == BUC.Blessed))
			{
				msg = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("your ", item.LabelX()), " emits a faint "), (item.buc != BUC.Cursed) ? "golden glow" : "dark cloud");
				if (flag)
				{
					UI.DoQuickMessage(RuntimeServices.op_Addition("As you approach the altar, ", msg));
					flag = false;
				}
				else
				{
					UI.DoQuickMessage(RuntimeServices.op_Addition("    ... ", msg));
				}
			}
			item.bucKnown = true;
			i++;
		}
	}

	/// <summary>
	/// With no threat, asks first, with the prompt chosen by missing hp before missing mana; answer
	/// 0 cancels. Under threat there is no dialog, and restStart and controlRest are set instead.
	/// Both paths start RestTime by name.
	/// </summary>
	public virtual IEnumerator DoRestTime()
	{
		if (threat <= 0f)
		{
			string msg = "Rest for a while?";
			if (!(creature.hp >= creature.hpMax))
			{
				msg = "Rest until healed?";
			}
			else if (!(creature.mana >= creature.manaMax))
			{
				msg = "Rest until mana recovered?";
			}
			yield return UI.DoModalDialog("Rest", msg, new string[2] { "No", "Rest" });
			if (UI.messageAnswer == 0)
			{
				yield break;
			}
		}
		else
		{
			restStart = Time.time;
			creature.controlRest = true;
		}
		StartCoroutine("RestTime");
	}

	/// <summary>
	/// resting is true only while the non-interruptible dialog is open; choosing Cancel ends it.
	/// </summary>
	public virtual IEnumerator RestTime()
	{
		UI.SkipTutorial("rest");
		UI.GiveTutorial("restfood", "Resting still uses up your food.");
		resting = true;
		yield return UI.DoModalDialogNoInterrupt("Rest", "Resting...", new string[1] { "Cancel" });
		resting = false;
	}

	/// <summary>
	/// Caps each frame at 0.1 seconds and keeps the player clock time in step with creature.time.
	/// If time runs ahead, the creature proceeds by the gap and time snaps to its clock; otherwise
	/// it proceeds 90% of the frame. The camera moves even after game over.
	/// </summary>
	public virtual void MovePlayerCreature()
	{
		if (!creature)
		{
			return;
		}
		if (!gameOver)
		{
			float num = Time.deltaTime;
			if (num > 0.1f)
			{
				num = 0.1f;
			}
			time += num;
			if (time > creature.time)
			{
				creature.Proceed((float)(time - creature.time));
				time = (float)creature.time;
			}
			else
			{
				creature.Proceed(num * 0.9f);
			}
		}
		MoveCamera();
	}

	/// <summary>
	/// Music updates on every room change. The energy-field notice appears only when going from a
	/// teleport-allowed room to one that is not. A full dialog shows unless the same target room
	/// was the last one announced, which gets a short message.
	/// </summary>
	public static void OnRoomChange(Room from, Room to)
	{
		if ((bool)instance)
		{
			instance.UpdateMusic();
			if ((bool)from && (bool)to && from.teleportAllowed != to.teleportAllowed && from.teleportAllowed)
			{
				if (lastAntiMagicFieldMessageRoom != to)
				{
					lastAntiMagicFieldMessageRoom = to;
					UI.DoMessage("Anti-Magic Field", "The walls here seem to crackle with some kind of energy field.");
				}
				else
				{
					UI.DoQuickMessage("The walls crackle with that energy field again.");
				}
			}
		}
	}

	/// <summary>
	/// Room music wins. Otherwise ceil(threat) indexes musicIntensities, clamped to the last entry;
	/// for example threat 0.3 picks index 1.
	/// </summary>
	public virtual void UpdateMusic()
	{
		string text = creature.CurrentRoom().RoomMusic();
		if (!string.IsNullOrEmpty(text))
		{
			Sound.PlayMusic(text);
			return;
		}
		int num = Mathf.CeilToInt(threat);
		if (num >= musicIntensities.Length)
		{
			num = musicIntensities.Length - 1;
		}
		Sound.PlayMusic(musicIntensities[num]);
	}

	/// <summary>
	/// Sets a target plus offset for the smoother. Location mode looks at the chosen spot. Game
	/// over or blindness centres on the hotspot with a downward offset. Normal play looks ahead
	/// along focus, and on mobile with a threat area and no room extras it zooms to fit the threat
	/// rectangle.
	/// </summary>
	public virtual void MoveCamera()
	{
		if (!freezeCamera && (bool)Camera.main)
		{
			if (gameOver)
			{
				smoother.smoothPosition = 1f;
			}
			Vector3 to = default(Vector3);
			Vector3 offset = default(Vector3);
			float zoom = 1f;
			if (UI.mode == UIMode.Location)
			{
				to = UI.chosenLocation;
				offset = Vector3.zero;
			}
			else
			{
				RoomCameraExtra roomCameraExtra = creature.currentRoom.CameraExtras(creature.transform.position);
				if (gameOver)
				{
					to = creature.HotSpot();
					offset = new Vector3(0f, -2f, 0f);
				}
				else if (creature.blindness.On())
				{
					to = creature.HotSpot();
					offset = new Vector3(0f, -2.5f, 0f);
				}
				else if (!UI.mobile || roomCameraExtra != null || threatRect.width == 0f)
				{
					to = creature.transform.position;
					float aheadX = focus.x * ((!UI.mobile) ? focusAheadX : focusAheadXMobile);
					float scaledFocusY = focus.y * ((!UI.mobile) ? 1f : 1.2f);
					// The vertical look-ahead factor depends on the sign of focus.y: focusAheadUp
					// for zero or up, focusAheadDown for down.
					offset = new Vector3(aheadX, scaledFocusY * ((!(focus.y < 0f)) ? focusAheadUp : focusAheadDown), 0f);
				}
				else
				{
					// Fits the threat rectangle. Example: factors 10 and 8 over width 4 and height
					// 2 give min(2.5, 4) = 2.5, then clamped to 1..3.
					zoom *= Mathf.Min(extraZoomFactor.x / threatRect.width, extraZoomFactor.y / threatRect.height);
					if (zoom < 1f)
					{
						zoom = 1f;
					}
					if (zoom > 3f)
					{
						zoom = 3f;
					}
					to = threatRect.center;
					offset = mobileLookOffset + mobileLookOffsetPerZoom * zoom;
				}
				if (roomCameraExtra != null)
				{
					// Room extras blend by influence. Example: influence 0.5 with room zoom 2
					// multiplies zoom by 1.5, moves the target halfway and halves the offset.
					zoom *= Mathf.Lerp(1f, roomCameraExtra.zoom, roomCameraExtra.influence);
					to = Vector3.Lerp(to, roomCameraExtra.position, roomCameraExtra.influence);
					offset *= 1f - roomCameraExtra.influence;
				}
			}
			UI.cameraVisualControls.extraZoom = zoom;
			smoother.MoveTo(to + offset);
		}
	}

	public virtual void AttackSomething()
	{
		attackCommanded = true;
	}

	public static void DoContainerInventory(Container c)
	{
		if (c.inventory.items.Length == 0)
		{
			UI.DoMessage(c.LabelX(), RuntimeServices.op_Addition(c.LabelThe(), " is empty."));
		}
		else
		{
			// An empty container only gets a message; otherwise the inventory opens with
			// GetActions and DoAction.
			UI.DoInventoryWithActions(c.inventory, c.LabelX(), GetActions, DoAction);
		}
	}

	public virtual IEnumerator OneActionOnSomething(string title, string action, string noneMessage, float time)
	{
		// Lists items that offer this action. Time is charged only if an item is chosen. With no
		// match, mobile shows a titled message and desktop a quick one.
		YieldInstruction y = UI.DoInventorySelectOneFiltered(creature.inventory, title, ItemHasAction, new string[1] { action });
		if (y != null)
		{
			yield return y;
			if ((bool)UI.inventorySelectedItem)
			{
				creature.UseTime(time);
				UI.inventorySelectedItem.DoAction(action);
			}
		}
		else
		{
			if (UI.mobile)
			{
				UI.DoMessage(title, noneMessage);
			}
			else
			{
				UI.DoQuickMessage(noneMessage);
			}
		}
	}

	public virtual IEnumerator OneActionOnStuff(string title, string action, string noneMessage, float time)
	{
		Inventory inv = creature.inventory;
		YieldInstruction y = UI.DoInventorySelectMultipleFiltered(inv, title, action, ItemHasAction, new string[1] { action });
		if (y != null)
		{
			yield return y;
			// Acts only when the dialog returned 1. A flagged count smaller than the stack is
			// split off with Unmerge, so just that many are acted on.
			if (UI.messageAnswer == 1)
			{
				UnityScript.Lang.Array todo = new UnityScript.Lang.Array();
				for (int i = 0; i < inv.items.Length; i++)
				{
					if (inv.flags[i] > 0)
					{
						if (inv.flags[i] < inv.items[i].count)
						{
							todo.Add(inv.items[i].Unmerge(inv.flags[i]));
						}
						else
						{
							todo.Add(inv.items[i]);
						}
					}
				}
				// Items are gathered first and acted on afterwards, so the scan over inv.items
				// ends before any action runs. Time is charged once for the whole batch.
				if (todo.length > 0)
				{
					creature.UseTime(time);
					IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(todo);
					while (enumerator.MoveNext())
					{
						object current = enumerator.Current;
						(current as Item).DoAction(action);
						UnityRuntimeServices.Update(enumerator, current);
					}
				}
			}
		}
		else
		{
			UI.DoMessage(title, noneMessage);
		}
	}

	public virtual IEnumerator QuaffSomething()
	{
		// A quaffable special wall is offered first; declining falls through to choosing from the
		// inventory.
		if ((bool)currentSpecialWalls && currentSpecialWalls.Quaffable())
		{
			yield return UI.DoModalDialog(currentSpecialWalls.Label(), RuntimeServices.op_Addition(RuntimeServices.op_Addition("Drink from the ", currentSpecialWalls.Label()), "?"), new string[2] { "No", "Drink" });
			if (UI.messageAnswer > 0)
			{
				currentSpecialWalls.QuaffBy(creature);
				yield break;
			}
		}
		// After any green bottle has been drunk, the empty message adds the store hint.
		if (greenBottlesDrunk != 0)
		{
			StartCoroutine_Auto(OneActionOnSomething("Quaff", "Quaff", "You have nothing to drink.\nGo to the store and buy some more.", quaffTime));
		}
		else
		{
			StartCoroutine_Auto(OneActionOnSomething("Quaff", "Quaff", "You have nothing to drink.", quaffTime));
		}
	}

	public static IEnumerator DoFountain(FountainWall f)
	{
		// Returns the enumerator without starting it, so the caller has to run it.
		return instance.EatFountain(f);
	}

	public static void DoLift(LiftControl lc)
	{
		instance.StartOperateLift(lc);
	}

	public virtual void StartOperateLift(LiftControl lc)
	{
		StartCoroutine_Auto(OperateLift(lc));
	}

	/// <summary>
	/// Refuses while busy, at the top (depth &lt;= top+1) or bottom (depth &gt;= top+height-1),
	/// when creatures block the cage, or when the player is not inside. Example: top 5, height 10
	/// stops up at depth 6 and down at 14.
	/// </summary>
	public virtual IEnumerator OperateLift(LiftControl lc)
	{
		if (busy)
		{
			lc.TurnOff();
			yield break;
		}
		Vector3 liftpos = lc.lift.transform.position;
		Room room = Dungeon.instance.RoomAt(liftpos);
		if (lc.up)
		{
			if (room.depth <= Dungeon.instance.gnomishMines.top + 1)
			{
				UI.DoQuickMessage("You are already at the top.");
				lc.TurnOff();
				yield break;
			}
		}
		else if (room.depth >= Dungeon.instance.gnomishMines.top + Dungeon.instance.gnomishMines.height - 1)
		{
			UI.DoQuickMessage("You are already at the bottom.");
			lc.TurnOff();
			yield break;
		}
		Creature[] creaturesInLift = Creature.AllInRange(liftpos, 3f, lc.BlockingLift);
		if (creaturesInLift.Length > 0)
		{
			if (System.Array.IndexOf(creaturesInLift, creature) >= 0)
			{
				UI.DoQuickMessage("Your body is blocking the lift cage.");
			}
			else if (creaturesInLift.Length == 1)
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(creaturesInLift[0].LabelThe(), " is blocking the lift cage."));
			}
			else
			{
				UI.DoQuickMessage("Creatures are blocking the lift cage.");
			}
			lc.TurnOff();
			yield break;
		}
		Creature[] moving = Creature.AllInRange(liftpos, 3f, LiftControl.InLift);
		if (System.Array.IndexOf(moving, creature) < 0)
		{
			UI.DoQuickMessage("You're not in the lift cage!");
			lc.TurnOff();
			yield break;
		}
		// If any rider's clock is behind the player's, this returns without moving and leaves the
		// control on.
		for (int i = 0; i < moving.Length; i++)
		{
			if (!(moving[i].time >= creature.time))
			{
				yield break;
			}
		}
		// One run of the lift moves 10 units up or down over 2 seconds.
		yield return StartCoroutine_Auto(MoveLift(2f, (!lc.up) ? (-10f) : 10f));
		lc.TurnOff();
	}

	public virtual void MoveLiftTo(int depth)
	{
		Vector3 position = Dungeon.instance.gnomishMines.lift.position;
		// Duration is |dy|/5 capped at 4 seconds; dy -30 gives 4, dy 10 gives 2.
		float dy = (float)depth * Dungeon.instance.spacing.y - position.y;
		StartCoroutine_Auto(MoveLift(Mathf.Min(4f, Mathf.Abs(dy / 5f)), dy));
	}

	/// <summary>
	/// Non-player riders are removed from the dungeon grid before the ride and set back afterwards.
	/// busy blocks new lift or shop actions during the move. The new room's PlayerEnter runs before
	/// the animation.
	/// </summary>
	public virtual IEnumerator MoveLift(float liftTime, float dy)
	{
		Vector3 liftpos = Dungeon.instance.gnomishMines.lift.position;
		Creature[] moving = Creature.AllInRange(liftpos, 3f, LiftControl.InLift);
		Vector3[] ipos = new Vector3[moving.Length];
		for (int j = 0; j < moving.Length; j++)
		{
			ipos[j] = moving[j].transform.position;
			if (!moving[j].IsPlayer())
			{
				Dungeon.instance.RemoveCreatureAt(ipos[j], moving[j]);
			}
		}
		float tstart = Time.time;
		float v = 0f;
		Vector3 displace = new Vector3(0f, dy, 0f);
		busy = true;
		Room newRoom = Dungeon.instance.RoomAt(liftpos + displace);
		newRoom.PlayerEnter();
		while (tstart + liftTime > Time.time)
		{
			v = Mathf.Lerp(0f, 1f, (Time.time - tstart) / liftTime);
			// Progress eases through InCubic and then OutBackE with 0.25.
			v = Easing.OutBackE(0f, 1f, Easing.InCubic(0f, 1f, v), 0.25f);
			Vector3 vector = displace * v;
			for (int i = 0; i < moving.Length; i++)
			{
				if ((bool)moving[i])
				{
					// Riders move 0.1% differently from the lift and end slightly higher in both
					// directions: dy 10 gives 10.01, dy -10 gives -9.99. A rider destroyed
					// mid-ride is skipped.
					moving[i].transform.position = ipos[i] + vector * ((!(dy <= 0f)) ? 1.001f : 0.999f);
				}
			}
			Dungeon.instance.gnomishMines.lift.position = liftpos + vector;
			yield return null;
		}
		for (int k = 0; k < moving.Length; k++)
		{
			if ((bool)moving[k])
			{
				moving[k].transform.position = ipos[k] + displace * ((!(dy <= 0f)) ? 1.001f : 0.999f);
				if (!moving[k].IsPlayer())
				{
					Dungeon.instance.SetCreatureAt(moving[k].transform.position, moving[k]);
				}
			}
		}
		Dungeon.instance.gnomishMines.lift.position = liftpos + displace;
		busy = false;
		// The player's room changes and 0.25 time is charged only after the lift is placed.
		creature.SetNewPlayerRoom(newRoom);
		creature.UseTime(0.25f);
	}

	public virtual void CallLift()
	{
		if (Dungeon.instance.gnomishMines.mineShaftOperational)
		{
			UI.DoMessage("Lever", "You hear gears grinding in the distance.");
			// The lift is sent to the depth of the room the player is in.
			MoveLiftTo(creature.CurrentRoom().depth);
		}
		else
		{
			UI.DoMessage("Oh dear", "Nothing happens");
		}
	}

	public static IEnumerator DoShop(Shop s)
	{
		return instance.DoShopping(s);
	}

	public virtual IEnumerator DoShopping(Shop s)
	{
		// Nothing happens while busy, while the screen is busy, or with no shopkeeper present. The
		// rest also needs a peaceful keeper within 1.4 units.
		if (busy || UI.ScreenBusy())
		{
			yield break;
		}
		bool buying = true;
		bool services = false;
		Inventory forSale = s.GetInventory();
		ApplySpecialKnowledge(forSale, false);
		UI.messageAnswer = 0;
		if (!s.ShopKeeperPresent())
		{
			if (!string.IsNullOrEmpty(s.shopKeeperCreature))
			{
				if (!s.shopKeeper || s.shopKeeper.IsDead())
				{
					UI.DoQuickMessage("The store seems abandoned.");
				}
				else
				{
					UI.DoQuickMessage(RuntimeServices.op_Addition(s.shopKeeper.LabelThe(), " is not here to serve you."));
				}
			}
			yield break;
		}
		if (!s.shopKeeper.peace.Off() && s.shopKeeper.DistanceTo(creature) <= 1.4f)
		{
			bool willBuy = s.buy != ShopBuyType.Nothing;
			bool willSell = forSale.items.Length > 0;
			bool everSell = s.sellCountDice != "0";
			int willService = s.services.Length;
			// The question lists only what the shop offers: it sells to the player (willSell),
			// buys from them (willBuy), or has services. Notes about stock and credit or debt are
			// added around it.
			string msg = "Are you here ";
			if (willBuy && willSell && willService != 0)
			{
				msg = RuntimeServices.op_Addition(msg, "for services, to sell, or to buy?");
			}
			else if (willBuy && willSell)
			{
				msg = RuntimeServices.op_Addition(msg, "to sell or to buy?");
			}
			else if (willBuy && willService != 0)
			{
				msg = RuntimeServices.op_Addition(msg, "for services or to sell?");
			}
			else if (!willBuy && willSell && willService != 0)
			{
				msg = RuntimeServices.op_Addition(msg, "for services or to buy?");
			}
			else if (!willBuy && willSell)
			{
				msg = RuntimeServices.op_Addition(msg, "to buy?");
			}
			else if (willBuy && !willSell)
			{
				msg = RuntimeServices.op_Addition(msg, "to sell?");
			}
			else if (!willBuy && willService != 0)
			{
				msg = RuntimeServices.op_Addition(msg, "for services?");
			}
			else
			{
				msg = string.Empty;
			}
			if (everSell && !willSell)
			{
				msg = RuntimeServices.op_Addition("I'm out of stock. ", msg);
			}
			if (s.storeCredit > 0)
			{
				msg = RuntimeServices.op_Addition(msg, RuntimeServices.op_Addition(RuntimeServices.op_Addition(" You have ", s.storeCredit), " coins of store credit."));
			}
			else if (s.storeCredit < 0)
			{
				msg = RuntimeServices.op_Addition(msg, RuntimeServices.op_Addition(RuntimeServices.op_Addition(" You still owe me ", -s.storeCredit), " coins."));
			}
			// Options are appended conditionally, so the answer indexes ans. Example: without
			// services, ans is Nothing, Sell, Buy, and answer 2 means Buy.
			string[] ans = new string[1] { "Nothing" };
			if (willService != 0)
			{
				ans = (string[])RuntimeServices.AddArrays(typeof(string), ans, new string[1] { "Services" });
			}
			if (willBuy)
			{
				ans = (string[])RuntimeServices.AddArrays(typeof(string), ans, new string[1] { "Sell" });
			}
			if (willSell)
			{
				ans = (string[])RuntimeServices.AddArrays(typeof(string), ans, new string[1] { "Buy" });
			}
			// The dialog is skipped for a shop that neither buys nor ever sells; such a shop can
			// only offer services.
			if (willBuy || everSell)
			{
				yield return UI.DoModalDialog(s.shopKeeper.LabelA(), RuntimeServices.op_Addition(RuntimeServices.op_Addition("\"", msg), "\""), ans);
				if (UI.messageAnswer == 0)
				{
					yield break;
				}
				didInteract = true;
				// When both flags are false the player chose Sell, which reaches SellToShop below.
				buying = ans[UI.messageAnswer] == "Buy";
				services = ans[UI.messageAnswer] == "Services";
			}
			else
			{
				if (willService == 0)
				{
					UI.DoQuickMessage("\"I'm out of stock. Come back later, maybe.\"");
					yield break;
				}
				services = true;
			}
			if (services)
			{
				yield return StartCoroutine_Auto(s.DoServices());
			}
			else if (buying)
			{
				YieldInstruction y = UI.DoInventorySelectMultiple(forSale, (!s.ShopKeeperPresent()) ? "Unkept Shop" : s.shopKeeper.LabelA(), "Buy");
				if (y != null)
				{
					UI.inventoryShop = s;
					UI.inventoryShopMode = ShopMode.Buy;
					yield return y;
					if (forSale.flags != null)
					{
						creature.UseTime(0.5f);
						s.SellFlagged(forSale);
					}
				}
			}
			else
			{
				// The sell coroutine is started but not waited on here.
				SellToShop(s);
			}
		}
	}

	public static YieldInstruction SellToShop(Shop s)
	{
		return instance.StartCoroutine(instance.SellStuffToShop(s));
	}

	public virtual IEnumerator SellStuffToShop(Shop s)
	{
		Inventory inv = creature.inventory;
		// s.OwnsItem is passed as the selection's initializer. The filter ignores the action list
		// and asks only whether the shop will buy the item.
		YieldInstruction y = UI.DoInventorySelectMultipleFilteredInitialized(inv, s.shopKeeper.LabelA(), "Sell", (item, actionList) => s.WillBuy(item), s.OwnsItem);
		if (y != null)
		{
			UI.inventoryShop = s;
			UI.inventoryShopMode = ShopMode.Sell;
			yield return y;
			// Sales go through, costing 0.5 time, only when the dialog leaves a flags array.
			if (inv.flags != null)
			{
				creature.UseTime(0.5f);
				s.BuyFlagged();
			}
		}
		else
		{
			UI.DoQuickMessage("\"You have nothing I want, sorry.\"");
		}
	}
}

/*
 * Decides what a non-player creature does each tick: which items it wants, eats, picks up, uses or
 * drops, which creature it targets, and when it fires wands or launchers. It also keeps the
 * creature's on-screen look in step with hallucination, invisibility and room visibility, and
 * holds the range queries and teleport logic. DoBasicIntelligence is the hub. It calls WillEat,
 * Wants, GrowlIfSensitive and FireWeapon, and shares targetItem, targetCreature and the
 * controlAttack fields with them across ticks. A local flag records that an action was already
 * taken, so later steps in the same tick are skipped.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;

public partial class Creature : MonoBehaviour, SimpleIndexable
{
	public virtual bool WillEat(Item it)
	{
		// A tame creature refuses food while the integer value of HungerStatus() is 1 or less. A
		// dead creature eats nothing.
		if (IsDead() || (tame.On() && (int)HungerStatus() <= 1))
		{
			return false;
		}
		// The item's vore bits must overlap the species' bits; Vore.Anything accepts every item.
		return (it.VoreType() & monsterType.voreType) != 0 || monsterType.voreType == Vore.Anything;
	}

	public virtual bool CanBeMadeToDrink(Item it)
	{
		// Only tame creatures can be made to drink, and only potions.
		return (!(tame.Off()) ? (it.type.category == ItemCategory.Potion) : false);
	}

	public virtual bool WillEatOrCanBeMadeToDrink(Item it)
	{
		bool flag = WillEat(it);
		if (!(flag))
		{
			flag = CanBeMadeToDrink(it);
		}
		return flag;
	}

	public virtual bool Wants(Item it)
	{
		// Only cats and dogs sense cursed items. The same test is repeated in WillTake.
		bool sensitiveToItem = it.buc == BUC.Cursed;
		if (sensitiveToItem)
		{
			sensitiveToItem = monsterType.race == Race.Feline;
			if (!(sensitiveToItem))
			{
				sensitiveToItem = monsterType.race == Race.Canine;
			}
		}
		bool sensesCurse = sensitiveToItem;
		int num = (int)it.type.category;
		if (tame.On())
		{
			// A tame cat or dog wants only a cursed item whose curse is still unknown. Once it
			// reaches the item, DoBasicIntelligence calls GrowlIfSensitive on it, and that can
			// reveal the curse. Every other item is unwanted by tame creatures here.
			return sensesCurse && !it.bucKnown;
		}
		if (sensesCurse)
		{
			return false;
		}
		// Food the species cannot digest is unwanted unless the species eats anything.
		if (it.type.category == ItemCategory.Food && (it.VoreType() & monsterType.voreType) == 0)
		{
			if (monsterType.voreType != Vore.Anything)
			{
				return false;
			}
		}
		// The category number picks one bit of likeItemCategories. Category 3 tests mask 8, and
		// the & 0x1F keeps the shift within the 32 bits of an int.
		bool likesItem = 0 != (1 << (num & 0x1F) & monsterType.ai.likeItemCategories);
		if (likesItem && (bool)(it as PortalStone))
		{
			likesItem = false;
		}
		return likesItem;
	}

	public virtual bool WillTake(Item it)
	{
		bool sensitiveToItem = it.buc == BUC.Cursed;
		if (sensitiveToItem)
		{
			sensitiveToItem = monsterType.race == Race.Feline;
			if (!(sensitiveToItem))
			{
				sensitiveToItem = monsterType.race == Race.Canine;
			}
		}
		bool sensesCurse = sensitiveToItem;
		int num = (int)it.type.category;
		bool result;
		if (tame.On())
		{
			// Tame creatures ignore category likes. They refuse a cursed item only once its curse
			// is known, any item whose shopkeeper is alive, and any item the player has equipped.
			if (sensesCurse && it.bucKnown)
			{
				result = false;
			}
			else if ((bool)it.shopOwner && it.shopOwner.ShopKeeperAlive())
			{
				result = false;
			}
			else
			{
				if (it.equipped && it.owner.IsPlayer())
				{
					result = false;
				}
				else
				{
					result = true;
				}
			}
		}
		else
		{
			// An untamed creature takes what its species likes, as in Wants, except cursed items
			// it can sense.
			result = ((!sensesCurse) ? (0 != (1 << (num & 0x1F) & monsterType.ai.likeItemCategories)) : false);
		}
		return result;
	}

	public virtual bool GrowlIfSensitive(Item it)
	{
		// The sound plays whether or not the player sees it. Its last argument falls as xpLevel
		// rises: xpLevel 6 gives 1 - 0.4 = 0.6, and from xpLevel 9 on it stays at 0.5.
		if (it.buc == BUC.Cursed && (monsterType.race == Race.Feline || monsterType.race == Race.Canine))
		{
			((monsterType.race == Race.Feline) ? Sound.catHiss : Sound.dogGrowl).Play(base.transform.position, 1f, 1f - Mathf.Min(0.5f, (float)(4 + xpLevel) / 25f));
			if (Player.CanSee(this))
			{
				UI.DoQuickMessage(I() + ((monsterType.race == Race.Feline) ? " hisses at " : " growls at ") + it.LabelThe());
				// The curse becomes known only when the player sees the reaction. A tame creature
				// out of sight produces only a heard message.
				it.bucKnown = true;
			}
			else if (tame.On())
			{
				UI.DoQuickMessage("You hear " + I() + ((monsterType.race == Race.Feline) ? " hissing" : " growling") + " at something");
			}
			// Returning true tells callers the item was handled by growling instead of being
			// taken, dropped or eaten.
			UseTime(0.1f);
			return true;
		}
		return false;
	}

	public virtual bool TryTargetItem(ItemCategory cat)
	{
		float num = 7f;
		// Returns the first item of the category in the order AllInRange yields, not the nearest
		// one.
		Inventory inventory = Inventory.AllInRange(this, num, monsterType.ai.canSteal, null);
		Item[] array = inventory.items;
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i].type.category == cat)
			{
				targetItem = array[i];
				return true;
			}
		}
		return false;
	}

	public virtual void DoBasicIntelligence(float deltaT)
	{
		Creature creature = this;
		float intelligence = INT.Value();
		bool flag = false;
		Item weapon = FirstEquipped(ItemCategory.Weapon);
		// Step one handles an item chosen on an earlier tick, once it is within 1.2 units.
		if ((bool)targetItem)
		{
			float reach = 1.2f;
			float distanceToItem = DistanceTo(targetItem);
			if (!(distanceToItem > reach))
			{
				Item reachedItem = targetItem;
				// The target is cleared before any branch runs. Growled-at, eaten or skipped items
				// are not chased again.
				targetItem = null;
				if (GrowlIfSensitive(reachedItem))
				{
					UseTime(0.075f);
					flag = true;
				}
				else if (tame.On() && (int)hungerStatus > 2 && WillEat(reachedItem))
				{
					if (reachedItem.type.category == ItemCategory.Potion)
					{
						AddToInventory(reachedItem);
						reachedItem.DoAction("Quaff");
					}
					else
					{
						reachedItem.EatBy(this);
					}
				}
				else if (tame.Off() || !(Player.creature.DistanceTo(reachedItem) <= 1.5f))
				{
					if (Player.CanSee(this))
					{
						if ((bool)reachedItem.owner)
						{
							UI.DoQuickMessage(I() + PluralVerb((!(reachedItem.owner.IsDead())) ? " steal" : " take") + " " + reachedItem.LabelYour());
						}
						else
						{
							UI.DoQuickMessage(I() + PluralVerb(" pick") + " up " + reachedItem.LabelThe());
						}
					}
					AddToInventory(reachedItem);
					// A picked-up weapon is equipped only when nothing was wielded at the start of
					// this tick.
					if (reachedItem.type.category == ItemCategory.Weapon && !(weapon))
					{
						TryEquip(reachedItem);
					}
					UseTime(0.2f);
					flag = true;
				}
			}
		}
		// The decision phase runs at a random rate per second that grows with INT cubed. INT 10
		// gives 1000 × 0.001 = 1, plus 0.05 when untamed or 0.25 when tame.
		if (!flag && rnd.PerSecond((intelligence * intelligence * intelligence * 0.001f) + ((!tame.On()) ? 0.05f : 0.25f), deltaT))
		{
			float targetingRange = 8f;
			if (!peace.On())
			{
				Creature[] candidates = OthersInRange(targetingRange, WantToTarget);
				// The player is the default target unless invisible to this creature. The sorted
				// candidate list below may replace it.
				if (Player.creature.invisibility.Off() || seeInvisible.On())
				{
					if (Dungeon.instance.debugCreatureTargeting)
					{
						Debug.Log(LabelThe() + " targets player.");
					}
					targetCreature = Player.creature;
				}
				else
				{
					if (Dungeon.instance.debugCreatureTargeting)
					{
						Debug.Log(LabelThe() + " targets nothing.");
					}
					targetCreature = null;
				}
				string text = string.Empty;
				if (candidates.Length > 0)
				{
					Array.Sort<Creature>(candidates, ByTargetValue);
					if (tame.On())
					{
						// A tame creature takes the top candidate only if it can ride it or the
						// candidate is less than two levels above it. At xpLevel 5, a level 6
						// candidate passes (5 > 4) and a level 7 one does not (5 > 5 is false).
						if (CanRide(candidates[0]) || xpLevel > candidates[0].xpLevel - 2)
						{
							targetCreature = candidates[0];
						}
					}
					else
					{
						targetCreature = candidates[0];
					}
					if (Dungeon.instance.debugCreatureTargeting)
					{
						int i = 0;
						for (int candidateCount = candidates.Length; i < candidateCount; i++)
						{
							if (!string.IsNullOrEmpty(text))
							{
								text += ", ";
							}
							text += candidates[i].monsterType.Label1();
						}
					}
				}
				if (Dungeon.instance.debugCreatureTargeting)
				{
					Debug.Log(LabelThe() + " targets " + ((!targetCreature) ? "no-one" : targetCreature.I()) + " out of: " + text);
				}
			}
			// When it is tame, next to the player (under 1 unit) and burdened, or is a cat or dog,
			// the creature drops one item. If burdened, the inventory is first sorted by
			// Item.ByWeight.
			if (tame.On() && inventory.items.Length > 0 && !(DistanceTo(Player.creature) >= 1f) && (burden.On() || monsterType.race == Race.Feline || monsterType.race == Race.Canine))
			{
				if (burden.On())
				{
					inventory.Sort(Item.ByWeight);
				}
				foreach (Item carriedItem in inventory.items)
				{
					// GrowlIfSensitive runs as part of the test on each unequipped item until one
					// item qualifies. The loop stops after the first drop.
					if (!(carriedItem.equipped) && (GrowlIfSensitive(carriedItem) || burden.On()))
					{
						if (Player.CanSeeLocation(this))
						{
							UI.DoQuickMessage(I("drop") + " " + carriedItem.LabelA());
						}
						carriedItem.DropNear(this);
						break;
					}
				}
			}
			// Item hunting needs all of these: no mount; tame or liking some category; no nearby
			// enemy (the player does not count for a tame creature); a tame creature within 9
			// units of the player; not in a shop; not peaceful; hp above half.
			if (!mount && (tame.On() || monsterType.ai.likeItemCategories > 0) && (!targetCreature || DistanceTo(targetCreature) > 3.4f || (targetCreature == Player.creature && tame.On())) && (!tame.On() || !(DistanceTo(Player.creature) >= 9)) && !this.Shop() && peace.Off() && !(hp <= hpMax / 2))
			{
				// A tame creature gives up an item that a living creature still owns.
				if ((bool)targetItem && tame.On() && (bool)targetItem.owner && targetItem.owner.IsAlive())
				{
					targetItem = null;
				}
				float searchRange = 7f;
				Inventory nearbyItems = Inventory.AllInRange(this, searchRange, monsterType.ai.canSteal, null);
				float closestDistance = 999f;
				if (Dungeon.instance.debugCreatureTargeting && nearbyItems.items.Length > 0)
				{
					Debug.Log(LabelThe() + " considers " + nearbyItems.items.Length + " items...");
				}
				foreach (Item candidate in nearbyItems.items)
				{
					int categoryIndex = (int)candidate.type.category;
					// Skipped in this loop: single projectiles, for untamed creatures with INT
					// over 10; and for an untamed creature below 80% hp, every category other than
					// 5, 2 and 3.
					if (intelligence > 10 && tame.Off() && candidate.IsProjectile() && candidate.count == 1)
					{
						continue;
					}
					if (tame.Off() && categoryIndex != 5 && categoryIndex != 2 && categoryIndex != 3 && !(hp >= (float)hpMax * 0.8f))
					{
						continue;
					}
					bool wantsToEat = (int)hungerStatus > 2 && tame.On() && WillEat(candidate);
					// Liked items count only at hunger 2 or less. Hungry tame creatures go for
					// edibles instead.
					if (Wants(candidate) && (int)hungerStatus <= 2 || wantsToEat)
					{
						float candidateDistance = DistanceTo(candidate);
						// The nearest visible wanted item wins. An edible item for a hungry tame
						// creature ignores distance, so the last visible one in the list is
						// chosen.
						if ((candidateDistance < closestDistance || wantsToEat) && CanSee(candidate))
						{
							if (Dungeon.instance.debugCreatureTargeting)
							{
								Debug.Log(LabelThe() + " targets " + candidate.LabelThe());
							}
							closestDistance = candidateDistance;
							targetItem = candidate;
						}
						else if (Dungeon.instance.debugCreatureTargeting)
						{
							Debug.Log(LabelThe() + " doesn't go for " + candidate.LabelThe() + " because " + ((!(candidateDistance < closestDistance)) ? "something closer" : "can't see it"));
						}
					}
					else if (Dungeon.instance.debugCreatureTargeting)
					{
						Debug.Log(LabelThe() + " doesn't like " + candidate.type.category);
					}
				}
			}
			// Item use runs on about half of the decision ticks, and only with a target or when
			// tame.
			if (((bool)targetCreature || tame.On()) && !peace.On() && inventory.items.Length > 0 && !(rnd.NextSingle() <= 0.5f))
			{
				// Scanning starts at a random index and wraps. With 4 items and start 2, the order
				// is 2, 3, 0, 1, so no item is always tried first.
				int startIndex = rnd.Next(inventory.items.Length);
				// damageFraction is the share of hp lost. hp 30 of hpMax 40 gives 0.25, enough for
				// SaveSelf items but not emergency ones.
				float damageFraction = 1f - hp / (float)hpMax;
				for (int j = 0; !flag && j < inventory.items.Length; j++)
				{
					Item heldItem = inventory.items[(j + startIndex) % inventory.items.Length];
					int categoryIndex = (int)heldItem.type.category;
					// Tame creatures only use SaveSelf and Useful items.
					if (heldItem.type.aiUse != ItemUse.SaveSelf && heldItem.type.aiUse != ItemUse.Useful && tame.On())
					{
						continue;
					}
					if (heldItem.type.aiUse == ItemUse.SaveSelf && !(damageFraction >= 0.25f))
					{
						continue;
					}
					// EmergencySaveSelf items wait for 66% damage unless the creature is fleeing.
					// EmergencySuicide items need 90%.
					if (heldItem.type.aiUse == ItemUse.EmergencySaveSelf && !(damageFraction >= 0.66f) && flee.Off())
					{
						continue;
					}
					if (heldItem.type.aiUse == ItemUse.EmergencySuicide && !(damageFraction >= 0.9f))
					{
						continue;
					}
					if (0 == (1 << (categoryIndex & 0x1F) & monsterType.ai.likeItemCategories))
					{
						continue;
					}
					if (heldItem.type.IsArmour())
					{
						// Only tame creatures put on armour here.
						if (tame.On() && !heldItem.equipped && TryEquip(heldItem) == EquipResult.Success)
						{
							if (Player.CanSee(this))
							{
								UI.DoQuickMessage(I() + " puts on " + heldItem.LabelA());
							}
							flag = true;
						}
					}
					else
					{
						ItemCategory category = heldItem.type.category;
						if (category == ItemCategory.Weapon)
						{
							if (!heldItem.equipped)
							{
								if (heldItem.IsProjectile())
								{
									if (TryEquip(heldItem) == EquipResult.Success)
									{
										UseTime(0.25f);
										flag = true;
									}
								}
								else if (heldItem != weapon && (!weapon || heldItem.Goodness() > weapon.Goodness()) && (!weapon || weapon.buc != BUC.Cursed))
								{
									if ((bool)weapon)
									{
										Unequip(weapon);
									}
									if (TryEquip(heldItem) == EquipResult.Success)
									{
										weapon = heldItem;
										if (Player.CanSee(this))
										{
											UI.DoQuickMessage(I() + " wields " + heldItem.LabelA());
										}
										flag = true;
									}
									else if ((bool)weapon)
									{
										TryEquip(weapon);
									}
								}
							}
						}
						else if (category == ItemCategory.Ring)
						{
							// IfEquip tests whether equipping would succeed. The message is shown
							// before TryEquip actually equips the ring.
							if (!heldItem.equipped && (int)heldItem.type.aiUse >= 2 && IfEquip(heldItem) == EquipResult.Success)
							{
								if (Player.CanSee(this))
								{
									UI.DoQuickMessage(I("put") + " on " + heldItem.LabelA());
								}
								TryEquip(heldItem);
								flag = true;
							}
						}
						else if (category == ItemCategory.Wand)
						{
							// Wands need charges (enchantment above 0) and a positive aiUse. An
							// unequipped wand is equipped first, and a harmful one only while the
							// player sees the creature. Later ticks then use it.
							if (heldItem.enchantment > 0 && (int)heldItem.type.aiUse > 0)
							{
								if (!(heldItem.equipped))
								{
									if (Player.CanSee(this) || heldItem.type.aiUse != ItemUse.HarmOther)
									{
										if (heldItem.DoAction("Equip", false))
										{
											if (Player.CanSee(this))
											{
												UI.DoMessage(LabelA(), I() + " wields " + heldItem.LabelA() + "!");
											}
											UseTime(0.5f);
											flag = true;
										}
									}
								}
								else if (flee.On() && heldItem.type.effects.name.StartsWith("Teleport") && CanSeeLocation(Player.creature))
								{
									if (Player.CanSeeLocation(this))
									{
										UI.DoQuickMessage(I() + " fires " + heldItem.LabelA() + " at " + Myself());
									}
									((Wand)heldItem).ZapOwner();
									flag = true;
								}
								else if (heldItem.type.aiUse == ItemUse.HarmOther)
								{
									// Clearing the launcher makes FireWeapon aim and zap the wand
									// itself.
									controlAttackLauncher = null;
									controlAttackItem = heldItem;
									if (FireWeapon())
									{
										flag = true;
									}
								}
								else if ((int)heldItem.type.aiUse > 0)
								{
									if (Player.CanSeeLocation(this))
									{
										UI.DoQuickMessage(I() + " fires " + heldItem.LabelA() + " at " + Myself());
									}
									else if (Player.CanSee(targetCreature))
									{
										UI.DoQuickMessage("Something fires " + heldItem.LabelA() + " at " + targetCreature.Me());
									}
									((Wand)heldItem).ZapOwner();
									flag = true;
								}
							}
						}
						else if (category == ItemCategory.Potion)
						{
							if (heldItem.type.aiUse != ItemUse.HarmOther)
							{
								bool shouldQuaff = false;
								if (heldItem.type.aiUse == ItemUse.Useful)
								{
									// Useful potions are quaffed only if they are mana, the
									// creature has spells and its mana is below half.
									if (heldItem.type.identifiedName == "mana" && spells.Length > 0 && !(mana >= manaMax / 2))
									{
										shouldQuaff = true;
									}
								}
								else if ((int)heldItem.type.aiUse > 0)
								{
									shouldQuaff = true;
								}
								if (shouldQuaff)
								{
									heldItem.DoAction("Quaff");
									flag = true;
								}
							}
						}
						else if (category == ItemCategory.Scroll)
						{
							if (heldItem.type.aiUse != ItemUse.HarmOther && (int)heldItem.type.aiUse > 0)
							{
								if (Player.CanSee(this))
								{
									UI.DoQuickMessage(I() + " reads " + heldItem.LabelA());
								}
								heldItem.UseUpForEffect();
								flag = true;
							}
						}
					}
					// When nothing else happened, a hungry tame creature eats the held item it is
					// looking at.
					if (!(flag) && tame.On() && WillEat(heldItem) && (int)hungerStatus > 2)
					{
						heldItem.EatBy(this);
					}
				}
			}
			if (!flag && (bool)weapon && weapon.buc != BUC.Cursed)
			{
				// With no target creature or item, a peaceful creature in a shop puts its weapon
				// away.
				if (!targetCreature && !targetItem)
				{
					flag = peace.On() && this.Shop() != null;
				}
				else
				{
					Attack[] attacks = monsterType.attacks;
					for (int k = 0; k < attacks.Length; k++)
					{
						// With a target, the weapon is unequipped if any named attack of the
						// species has range under 0.8. A cursed weapon never reaches this point.
						if (attacks[k].name != string.Empty && !(attacks[k].range >= 0.8f) && weapon.buc != BUC.Cursed)
						{
							flag = true;
							break;
						}
					}
				}
				if (flag)
				{
					Unequip(weapon);
				}
			}
		}
		if (Player.DoSpecialCharacterInteraction(this, deltaT))
		{
			flag = true;
		}
		// Final target cleanup runs every tick, even when the random decision phase did not.
		// Peaceful creatures drop the player, dead or inactive targets.
		if (peace.On())
		{
			if ((bool)targetCreature && (targetCreature == Player.creature || targetCreature.IsDead() || !(targetCreature.gameObject.activeSelf)))
			{
				if (Dungeon.instance.debugCreatureTargeting)
				{
					Debug.Log(LabelThe() + " targets nothing, because peaceful.");
				}
				targetCreature = null;
			}
		}
		else if (!targetCreature || targetCreature.IsDead() || !(targetCreature.gameObject.activeSelf))
		{
			// A missing, dead or inactive target falls back to the player if this creature would
			// target the player or is fleeing. Otherwise the target is cleared.
			if (creature.WantToTarget(Player.creature) || flee.On())
			{
				if (targetCreature != Player.creature)
				{
					if (Dungeon.instance.debugCreatureTargeting && Player.CanSee(this))
					{
						Debug.Log(LabelThe() + " falls back to Player target", this);
					}
					targetCreature = Player.creature;
				}
			}
			else
			{
				if ((bool)targetCreature && Dungeon.instance.debugCreatureTargeting)
				{
					Debug.Log(LabelThe() + " falls back to nothing, because dead: " + targetCreature.LabelX(), this);
				}
				targetCreature = null;
			}
		}
	}

	public virtual bool FireWeapon()
	{
		// The launcher, when set, is the item whose angle and slot are used. controlAttackItem is
		// always what gets fired and sets the range.
		Item item = controlAttackLauncher;
		if (!item)
		{
			item = controlAttackItem;
		}
		Vector3 toTarget = targetCreature.HotSpot() - HotSpot();
		// Refuses when the target is beyond 90% of the weapon's range.
		if (!(toTarget.magnitude < controlAttackItem.type.weaponAttack.range * 0.9f))
		{
			return false;
		}
		// Aim error in degrees. xpLevel 5 with DEX 15 divides by 100, giving about ±25°. A
		// launcher halves it.
		float num = (float)rnd.Next(-2500, 2500) / (25f + (float)xpLevel * DEX.Value());
		if ((bool)controlAttackLauncher)
		{
			num *= 0.5f;
		}
		// Creatures with INT 10 or more hold fire when the error reaches 40 - INT (28° at INT 12).
		// Less intelligent ones fire anyway.
		if (!(Mathf.Abs(num) < 40 - INT.Value()) && INT.Value() >= 10)
		{
			return false;
		}
		string text = ((!(Mathf.Abs(num) <= 30f)) ? " wildly" : string.Empty);
		if (Player.CanSeeLocation(this))
		{
			UI.DoQuickMessage(I() + " fires " + controlAttackItem.Label1() + text + " at " + targetCreature.Me());
		}
		else if (Player.CanSee(targetCreature))
		{
			UI.DoQuickMessage("Something fires " + controlAttackItem.Label1() + text + " at " + targetCreature.Me());
		}
		// The offset is rotated about the z axis, so aiming stays in the x-y plane. The angle
		// converts radians to degrees and adds 90.
		Quaternion quaternion = Quaternion.AngleAxis(num, Vector3.forward);
		Vector3 aimVector = quaternion * toTarget;
		float angle = Mathf.Atan2(aimVector.y, aimVector.x) * 57.29578f + 90f;
		Vector3 dest = HotSpot() + aimVector;
		if ((bool)controlAttackLauncher)
		{
			SetBowAngle(angle, FindEquipmentIndex(item));
			Projectile projectile = controlAttackItem as Projectile;
			if (projectile.count > 1)
			{
				// Only one projectile of a stack is split off and fired.
				projectile = ((Item)projectile).Unmerge(1) as Projectile;
			}
			projectile.FireAt(dest);
		}
		else
		{
			SetZapAngle(angle, FindEquipmentIndex(item));
			(item as Wand).ZapAt(dest);
		}
		return true;
	}

	public virtual void Update()
	{
		// roomVis caches the room's visibility, so alternate materials are updated only when it
		// changes.
		if ((bool)currentRoom && roomVis != currentRoom.visibility)
		{
			roomVis = currentRoom.visibility;
			int i = 0;
			AlternateMaterials[] array = alternateMaterials;
			int num = array.Length;
			while (i < num)
			{
				array[i].SetVisibility(roomVis);
				i++;
			}
		}
		CheckPlayerHallucination();
		CheckInvisibility();
		UpdateESP();
	}

	// While the player hallucinates, the other creatures show as a random thing (Dungeon's hallucinatedFormPrefab).
	public virtual void CheckPlayerHallucination()
	{
		bool hallucinated = !IsPlayer() && (bool)Player.creature && Player.creature.hallucination.On();
		if (hallucinated == (bool)hallucinatedForm || hallucinated && !Dungeon.instance.hallucinatedFormPrefab)
		{
			return;
		}
		if (hallucinated)
		{
			// The form is parented before UpdateRenderersShown runs, so its renderers are found
			// and excluded from hiding.
			hallucinatedForm = Instantiate(Dungeon.instance.hallucinatedFormPrefab, HotSpot(), transform.rotation) as GameObject;
			hallucinatedForm.transform.parent = transform;
		}
		else
		{
			Destroy(hallucinatedForm);
			hallucinatedForm = null;
		}
		UpdateRenderersShown();
	}

	// An invisible creature is not drawn, unless the player sees invisible (or is the one).
	public virtual void CheckInvisibility()
	{
		SpecialVisualization v = SpecialVisualization.None;
		if (invisibility.On())
		{
			v = IsPlayer() || ((bool)Player.creature && Player.creature.seeInvisible.On()) ? SpecialVisualization.InvisibleSeen : SpecialVisualization.Invisible;
		}
		if (v != specialVisualization)
		{
			specialVisualization = v;
			UpdateRenderersShown();
		}
	}

	// Hides the creature's own renderers (remembering those that were on) while it is invisible or hallucinated.
	private void UpdateRenderersShown()
	{
		bool hide = specialVisualization == SpecialVisualization.Invisible || (bool)hallucinatedForm;
		// otherRenderers is non-null exactly while renderers are hidden. The early return keeps a
		// second hide from overwriting the saved list.
		if (hide == (otherRenderers != null))
		{
			return;
		}
		if (hide)
		{
			Renderer[] form = hallucinatedForm ? hallucinatedForm.GetComponentsInChildren<Renderer>() : new Renderer[0];
			// Only renderers enabled now are saved, so ones that were already off stay off when
			// shown again.
			otherRenderers = Array.FindAll(GetComponentsInChildren<Renderer>(), r => r.enabled && Array.IndexOf(form, r) < 0);
			foreach (Renderer r in otherRenderers)
			{
				r.enabled = false;
			}
		}
		else
		{
			foreach (Renderer r in otherRenderers)
			{
				// Saved renderers may have been destroyed meanwhile, so each is checked before
				// re-enabling.
				if ((bool)r)
				{
					r.enabled = true;
				}
			}
			otherRenderers = null;
		}
	}

	public virtual bool EmitsInfrared()
	{
		// Dead creatures never emit infrared, even when the species does.
		bool emitsInfrared = monsterType.emitsInfrared;
		if (emitsInfrared)
		{
			emitsInfrared = IsAlive();
		}
		return emitsInfrared;
	}

	public virtual bool IsMyFriend(Creature c)
	{
		bool result;
		// Friendship depends on which side is the player. Two non-player creatures of the same
		// race are always friends; different races need both peaceful or both tame.
		if (c.IsPlayer())
		{
			result = tame.On();
		}
		else if (IsPlayer())
		{
			bool flag = c.tame.On();
			if (!(flag))
			{
				flag = c.peace.On();
			}
			result = flag;
		}
		else if (c.monsterType.race != monsterType.race)
		{
			result = (c.peace.On() && peace.On()) || (tame.On() && c.tame.On());
		}
		else
		{
			result = true;
		}
		return result;
	}

	public virtual void AlertFriends(float r)
	{
		// IsMyFriend is judged from this creature's side. Each living friend in range is woken,
		// made alert and angered.
		Creature[] friends = OthersInRange(r, IsMyFriend);
		int i = 0;
		int num = friends.Length;
		while (i < num)
		{
			Creature creature = friends[i];
			if (creature.IsAlive())
			{
				creature.sleep.Set(false);
				creature.alert.Set(true);
				creature.GetAngry();
			}
			i++;
		}
	}

	public virtual void GetAngry()
	{
		// A creature inside a PrisonCell stays peaceful.
		if ((bool)specialWalls)
		{
			PrisonCell prisonCell = specialWalls as PrisonCell;
			if ((bool)prisonCell)
			{
				return;
			}
		}
		peace.Set(false);
	}

	public virtual IEnumerator SuckParticles(ParticleSystem ps, float force)
	{
		if (!ps)
		{
			yield break;
		}
		// The buffer is sized once from the starting count. If the system spawns more particles
		// later, only as many as fit are pulled.
		ParticleSystem.Particle[] buffer = new ParticleSystem.Particle[10 + ps.particleCount * 2];
		while ((bool)ps && ps.particleCount > 0)
		{
			int count = ps.GetParticles(buffer);
			Vector3 pos = transform.position;
			int index = 0;
			while (index < count)
			{
				Vector3 dir = pos - buffer[index].position;
				if (dir.sqrMagnitude < 0.01f)
				{
					// Particles within 0.1 units (squared 0.01) get negative lifetime, so the
					// system removes them.
					buffer[index].lifetime = -1f;
				}
				else
				{
					dir = dir.normalized;
					// Velocity eases toward the pull by a frame-time fraction, so particles curve
					// in instead of snapping.
					buffer[index].velocity = Vector3.Lerp(buffer[index].velocity, dir * force, Time.deltaTime);
				}
				index++;
			}
			ps.SetParticles(buffer, count);
			// Repeats each frame until the system is destroyed or empty.
			yield return null;
		}
	}

	public static Creature[] All(Func<Creature, bool> f)
	{
		UnityScript.Lang.Array array = new UnityScript.Lang.Array();
		// Walks creatureIndex by position and keeps those passing the filter, in index order.
		for (int i = 0; i < creatureIndex.Count(); i++)
		{
			Creature creature = creatureIndex.Find(i);
			if (f(creature))
			{
				array.Add(creature);
			}
		}
		return array.ToBuiltin(typeof(Creature)) as Creature[];
	}

	public static Creature[] AllWithTag(string t)
	{
		UnityScript.Lang.Array array = new UnityScript.Lang.Array();
		for (int i = 0; i < creatureIndex.Count(); i++)
		{
			Creature creature = creatureIndex.Find(i);
			if (creature.TagBoolean(t))
			{
				array.Add(creature);
			}
		}
		return array.ToBuiltin(typeof(Creature)) as Creature[];
	}

	public virtual Creature[] OthersInRange(float r)
	{
		// The public overloads all reach the private AllInRange. Only OthersInRange leaves out
		// this creature.
		return AllInRange(this, HotSpot(), r, null);
	}

	public virtual Creature[] OthersInRange(float r, Func<Creature, bool> filter)
	{
		return AllInRange(this, HotSpot(), r, filter);
	}

	public virtual Creature[] AllInRange(float r, Func<Creature, bool> filter)
	{
		return AllInRange(HotSpot(), r, filter);
	}

	public static Creature[] AllInRange(Vector3 pos, float r)
	{
		return AllInRange(null, pos, r, null);
	}

	public static Creature[] AllInRange(Vector3 pos, float r, Func<Creature, bool> filter)
	{
		return AllInRange(null, pos, r, filter);
	}

	private static Creature[] AllInRange(Creature exclude, Vector3 pos, float range, Func<Creature, bool> filter)
	{
		// The sphere is 2 units larger than range, then each creature is checked with DistanceTo.
		// A creature found through several colliders is added once.
		Collider[] colliders = Physics.OverlapSphere(pos, range + 2f, Layers.AllCreatures | (1<<Layers.Corpse));
		Creature[] found = new Creature[0];
		for (int i = 0; i < colliders.Length; i++)
		{
			Creature creature = Util.GetComponentInParent(colliders[i].gameObject, typeof(Creature)) as Creature;
			if (!creature)
			{
				continue;
			}
			if (creature.DistanceTo(pos) > range || Array.IndexOf(found, creature) >= 0 || exclude == creature || (filter != null && !filter(creature)))
			{
				continue;
			}
			// Each hit builds a new, longer array.
			found = (Creature[])RuntimeServices.AddArrays(typeof(Creature), found, new Creature[1] { creature });
		}
		return found;
	}

	private void TeleportMessages(bool vis)
	{
		if (IsPlayer())
		{
			Player.Interrupt();
			UI.DoQuickMessage("You feel a wrenching sensation.");
			return;
		}
		string text = " jumps.";
		// vis is visibility before the move. A change gives "appears" or "disappears"; staying
		// unseen prints nothing.
		if (vis != Player.CanSee(this))
		{
			text = ((!vis) ? " suddenly appears." : " disappears.");
		}
		else if (!vis)
		{
			return;
		}
		UI.DoQuickMessage(I() + text);
	}

	public virtual bool TeleportTo(Vector3 p)
	{
		return TeleportTo(p, true);
	}

	public virtual bool TeleportTo(Vector3 p, bool visual)
	{
		Creature creature = this;
		bool flag = Player.CanSee(this);
		Room fromRoom = currentRoom;
		Vector3 fromLocation = HotSpot();
		// The destination room is looked up before the move. It may be null for a non-player,
		// which is then placed anyway.
		Room destRoom = Dungeon.instance.RoomAt(p);
		if (!fromRoom.teleportAllowed)
		{
			if (IsPlayer())
			{
				UI.DoQuickMessage("Something about this place prevents you from teleporting.");
			}
			return false;
		}
		if ((bool)destRoom && !destRoom.teleportAllowed && !Player.InDebugMode())
		{
			if (IsPlayer())
			{
				UI.DoQuickMessage("Something about that place prevents you from teleporting.");
			}
			return false;
		}
		if (IsPlayer())
		{
			if (!destRoom)
			{
				return false;
			}
			// Player teleports to rooms of depth 9 or more (9 / 3 = 3) need UI.LoggedIn().
			int num = destRoom.depth / 3;
			if (num >= 3 && !UI.LoggedIn())
			{
				return false;
			}
			if (visual)
			{
				Player.freezeCamera = true;
			}
		}
		if ((bool)destRoom && fromRoom != destRoom)
		{
			// The destination room is resumed before the creature is moved into it.
			destRoom.Resume();
		}
		UnstickFromAll();
		if (!Dungeon.instance.MoveCreatureToNear(this, p))
		{
			// The camera freeze set above is released when placement fails.
			Player.freezeCamera = false;
			return false;
		}
		if (visual)
		{
			StartCoroutine_Auto(DoTeleportVisual(fromLocation, IsPlayer() && fromRoom != currentRoom));
		}
		if (IsPlayer())
		{
			currentRoom.PlayerEnter();
			standingOnObject = null;
			// A tiny downward controller move follows the player's arrival.
			controller.Move(new Vector3(0f, -0.001f, 0f));
			if (!MapLayer.SameSection(fromRoom, currentRoom))
			{
				Player.OnChangeSection();
			}
		}
		if (visual)
		{
			creature.TeleportMessages(flag);
		}
		return true;
	}
}

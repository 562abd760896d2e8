using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;

public partial class Creature : MonoBehaviour, SimpleIndexable
{
	public virtual bool WillEat(Item it)
	{
		if (IsDead() || (tame.On() && (int)HungerStatus() <= 1))
		{
			return false;
		}
		return (it.VoreType() & monsterType.voreType) != 0 || monsterType.voreType == Vore.Anything;
	}

	public virtual bool CanBeMadeToDrink(Item it)
	{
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
		bool flag = it.buc == BUC.Cursed;
		if (flag)
		{
			flag = monsterType.race == Race.Feline;
			if (!(flag))
			{
				flag = monsterType.race == Race.Canine;
			}
		}
		bool flag2 = flag;
		int num = (int)it.type.category;
		if (tame.On())
		{
			return flag2 && !it.bucKnown;
		}
		if (flag2)
		{
			return false;
		}
		if (it.type.category == ItemCategory.Food && (it.VoreType() & monsterType.voreType) == 0)
		{
			if (monsterType.voreType != Vore.Anything)
			{
				return false;
			}
		}
		bool flag3 = 0 != (1 << (num & 0x1F) & monsterType.ai.likeItemCategories);
		if (flag3 && (bool)(it as PortalStone))
		{
			flag3 = false;
		}
		return flag3;
	}

	public virtual bool WillTake(Item it)
	{
		bool flag = it.buc == BUC.Cursed;
		if (flag)
		{
			flag = monsterType.race == Race.Feline;
			if (!(flag))
			{
				flag = monsterType.race == Race.Canine;
			}
		}
		bool flag2 = flag;
		int num = (int)it.type.category;
		bool result;
		if (tame.On())
		{
			if (flag2 && it.bucKnown)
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
			result = ((!flag2) ? (0 != (1 << (num & 0x1F) & monsterType.ai.likeItemCategories)) : false);
		}
		return result;
	}

	public virtual bool GrowlIfSensitive(Item it)
	{
		if (it.buc == BUC.Cursed && (monsterType.race == Race.Feline || monsterType.race == Race.Canine))
		{
			((monsterType.race == Race.Feline) ? Sound.catHiss : Sound.dogGrowl).Play(base.transform.position, 1f, 1f - Mathf.Min(0.5f, (float)(4 + xpLevel) / 25f));
			if (Player.CanSee(this))
			{
				UI.DoQuickMessage(I() + ((monsterType.race == Race.Feline) ? " hisses at " : " growls at ") + it.LabelThe());
				it.bucKnown = true;
			}
			else if (tame.On())
			{
				UI.DoQuickMessage("You hear " + I() + ((monsterType.race == Race.Feline) ? " hissing" : " growling") + " at something");
			}
			UseTime(0.1f);
			return true;
		}
		return false;
	}

	public virtual bool TryTargetItem(ItemCategory cat)
	{
		float num = 7f;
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
		Item item = FirstEquipped(ItemCategory.Weapon);
		if ((bool)targetItem)
		{
			float num = 1.2f;
			float num2 = DistanceTo(targetItem);
			if (!(num2 > num))
			{
				Item item2 = targetItem;
				targetItem = null;
				if (GrowlIfSensitive(item2))
				{
					UseTime(0.075f);
					flag = true;
				}
				else if (tame.On() && (int)hungerStatus > 2 && WillEat(item2))
				{
					if (item2.type.category == ItemCategory.Potion)
					{
						AddToInventory(item2);
						item2.DoAction("Quaff");
					}
					else
					{
						item2.EatBy(this);
					}
				}
				else if (tame.Off() || !(Player.creature.DistanceTo(item2) <= 1.5f))
				{
					if (Player.CanSee(this))
					{
						if ((bool)item2.owner)
						{
							UI.DoQuickMessage(I() + PluralVerb((!(item2.owner.IsDead())) ? " steal" : " take") + " " + item2.LabelYour());
						}
						else
						{
							UI.DoQuickMessage(I() + PluralVerb(" pick") + " up " + item2.LabelThe());
						}
					}
					AddToInventory(item2);
					if (item2.type.category == ItemCategory.Weapon && !(item))
					{
						TryEquip(item2);
					}
					UseTime(0.2f);
					flag = true;
				}
			}
		}
		if (!flag && rnd.PerSecond((intelligence * intelligence * intelligence * 0.001f) + ((!tame.On()) ? 0.05f : 0.25f), deltaT))
		{
			float num3 = 8f;
			if (!peace.On())
			{
				Creature[] array = OthersInRange(num3, WantToTarget);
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
				if (array.Length > 0)
				{
					Array.Sort<Creature>(array, ByTargetValue);
					if (tame.On())
					{
						if (CanRide(array[0]) || xpLevel > array[0].xpLevel - 2)
						{
							targetCreature = array[0];
						}
					}
					else
					{
						targetCreature = array[0];
					}
					if (Dungeon.instance.debugCreatureTargeting)
					{
						Creature[] array2 = array;
						int i = 0;
						for (int num4 = array2.Length; i < num4; i++)
						{
							if (!string.IsNullOrEmpty(text))
							{
								text += ", ";
							}
							text += array2[i].monsterType.Label1();
						}
					}
				}
				if (Dungeon.instance.debugCreatureTargeting)
				{
					Debug.Log(LabelThe() + " targets " + ((!targetCreature) ? "no-one" : targetCreature.I()) + " out of: " + text);
				}
			}
			if (tame.On() && inventory.items.Length > 0 && !(DistanceTo(Player.creature) >= 1f) && (burden.On() || monsterType.race == Race.Feline || monsterType.race == Race.Canine))
			{
				if (burden.On())
				{
					inventory.Sort(Item.ByWeight);
				}
				foreach (Item item3 in inventory.items)
				{
					if (!(item3.equipped) && (GrowlIfSensitive(item3) || burden.On()))
					{
						if (Player.CanSeeLocation(this))
						{
							UI.DoQuickMessage(I("drop") + " " + item3.LabelA());
						}
						item3.DropNear(this);
						break;
					}
				}
			}
			if (!mount && (tame.On() || monsterType.ai.likeItemCategories > 0) && (!targetCreature || DistanceTo(targetCreature) > 3.4f || (targetCreature == Player.creature && tame.On())) && (!tame.On() || !(DistanceTo(Player.creature) >= 9)) && !this.Shop() && peace.Off() && !(hp <= hpMax / 2))
			{
				if ((bool)targetItem && tame.On() && (bool)targetItem.owner && targetItem.owner.IsAlive())
				{
					targetItem = null;
				}
				float num5 = 7f;
				Inventory inventory2 = Inventory.AllInRange(this, num5, monsterType.ai.canSteal, null);
				float num6 = 999f;
				if (Dungeon.instance.debugCreatureTargeting && inventory2.items.Length > 0)
				{
					Debug.Log(LabelThe() + " considers " + inventory2.items.Length + " items...");
				}
				foreach (Item item4 in inventory2.items)
				{
					int num7 = (int)item4.type.category;
					if (intelligence > 10 && tame.Off() && item4.IsProjectile() && item4.count == 1)
					{
						continue;
					}
					if (tame.Off() && num7 != 5 && num7 != 2 && num7 != 3 && !(hp >= (float)hpMax * 0.8f))
					{
						continue;
					}
					bool flag2 = (int)hungerStatus > 2 && tame.On() && WillEat(item4);
					if (Wants(item4) && (int)hungerStatus <= 2 || flag2)
					{
						float num9 = DistanceTo(item4);
						if ((num9 < num6 || flag2) && CanSee(item4))
						{
							if (Dungeon.instance.debugCreatureTargeting)
							{
								Debug.Log(LabelThe() + " targets " + item4.LabelThe());
							}
							num6 = num9;
							targetItem = item4;
						}
						else if (Dungeon.instance.debugCreatureTargeting)
						{
							Debug.Log(LabelThe() + " doesn't go for " + item4.LabelThe() + " because " + ((!(num9 < num6)) ? "something closer" : "can't see it"));
						}
					}
					else if (Dungeon.instance.debugCreatureTargeting)
					{
						Debug.Log(LabelThe() + " doesn't like " + item4.type.category);
					}
				}
			}
			if (((bool)targetCreature || tame.On()) && !peace.On() && inventory.items.Length > 0 && !(rnd.NextSingle() <= 0.5f))
			{
				int num10 = rnd.Next(inventory.items.Length);
				float num11 = 1f - hp / (float)hpMax;
				for (int j = 0; !flag && j < inventory.items.Length; j++)
				{
					Item item5 = inventory.items[(j + num10) % inventory.items.Length];
					int num12 = (int)item5.type.category;
					if (item5.type.aiUse != ItemUse.SaveSelf && item5.type.aiUse != ItemUse.Useful && tame.On())
					{
						continue;
					}
					if (item5.type.aiUse == ItemUse.SaveSelf && !(num11 >= 0.25f))
					{
						continue;
					}
					if (item5.type.aiUse == ItemUse.EmergencySaveSelf && !(num11 >= 0.66f) && flee.Off())
					{
						continue;
					}
					if (item5.type.aiUse == ItemUse.EmergencySuicide && !(num11 >= 0.9f))
					{
						continue;
					}
					if (0 == (1 << (num12 & 0x1F) & monsterType.ai.likeItemCategories))
					{
						continue;
					}
					if (item5.type.IsArmour())
					{
						if (tame.On() && !item5.equipped && TryEquip(item5) == EquipResult.Success)
						{
							if (Player.CanSee(this))
							{
								UI.DoQuickMessage(I() + " puts on " + item5.LabelA());
							}
							flag = true;
						}
					}
					else
					{
						ItemCategory category = item5.type.category;
						if (category == ItemCategory.Weapon)
						{
							if (!item5.equipped)
							{
								if (item5.IsProjectile())
								{
									if (TryEquip(item5) == EquipResult.Success)
									{
										UseTime(0.25f);
										flag = true;
									}
								}
								else if (item5 != item && (!item || item5.Goodness() > item.Goodness()) && (!item || item.buc != BUC.Cursed))
								{
									if ((bool)item)
									{
										Unequip(item);
									}
									if (TryEquip(item5) == EquipResult.Success)
									{
										item = item5;
										if (Player.CanSee(this))
										{
											UI.DoQuickMessage(I() + " wields " + item5.LabelA());
										}
										flag = true;
									}
									else if ((bool)item)
									{
										TryEquip(item);
									}
								}
							}
						}
						else if (category == ItemCategory.Ring)
						{
							if (!item5.equipped && (int)item5.type.aiUse >= 2 && IfEquip(item5) == EquipResult.Success)
							{
								if (Player.CanSee(this))
								{
									UI.DoQuickMessage(I("put") + " on " + item5.LabelA());
								}
								TryEquip(item5);
								flag = true;
							}
						}
						else if (category == ItemCategory.Wand)
						{
							if (item5.enchantment > 0 && (int)item5.type.aiUse > 0)
							{
								if (!(item5.equipped))
								{
									if (Player.CanSee(this) || item5.type.aiUse != ItemUse.HarmOther)
									{
										if (item5.DoAction("Equip", false))
										{
											if (Player.CanSee(this))
											{
												UI.DoMessage(LabelA(), I() + " wields " + item5.LabelA() + "!");
											}
											UseTime(0.5f);
											flag = true;
										}
									}
								}
								else if (flee.On() && item5.type.effects.name.StartsWith("Teleport") && CanSeeLocation(Player.creature))
								{
									if (Player.CanSeeLocation(this))
									{
										UI.DoQuickMessage(I() + " fires " + item5.LabelA() + " at " + Myself());
									}
									((Wand)item5).ZapOwner();
									flag = true;
								}
								else if (item5.type.aiUse == ItemUse.HarmOther)
								{
									controlAttackLauncher = null;
									controlAttackItem = item5;
									if (FireWeapon())
									{
										flag = true;
									}
								}
								else if ((int)item5.type.aiUse > 0)
								{
									if (Player.CanSeeLocation(this))
									{
										UI.DoQuickMessage(I() + " fires " + item5.LabelA() + " at " + Myself());
									}
									else if (Player.CanSee(targetCreature))
									{
										UI.DoQuickMessage("Something fires " + item5.LabelA() + " at " + targetCreature.Me());
									}
									((Wand)item5).ZapOwner();
									flag = true;
								}
							}
						}
						else if (category == ItemCategory.Potion)
						{
							if (item5.type.aiUse != ItemUse.HarmOther)
							{
								bool flag3 = false;
								if (item5.type.aiUse == ItemUse.Useful)
								{
									if (item5.type.identifiedName == "mana" && spells.Length > 0 && !(mana >= manaMax / 2))
									{
										flag3 = true;
									}
								}
								else if ((int)item5.type.aiUse > 0)
								{
									flag3 = true;
								}
								if (flag3)
								{
									item5.DoAction("Quaff");
									flag = true;
								}
							}
						}
						else if (category == ItemCategory.Scroll)
						{
							if (item5.type.aiUse != ItemUse.HarmOther && (int)item5.type.aiUse > 0)
							{
								if (Player.CanSee(this))
								{
									UI.DoQuickMessage(I() + " reads " + item5.LabelA());
								}
								item5.UseUpForEffect();
								flag = true;
							}
						}
					}
					if (!(flag) && tame.On() && WillEat(item5) && (int)hungerStatus > 2)
					{
						item5.EatBy(this);
					}
				}
			}
			if (!flag && (bool)item && item.buc != BUC.Cursed)
			{
				if (!targetCreature && !targetItem)
				{
					flag = peace.On() && this.Shop() != null;
				}
				else
				{
					Attack[] attacks = monsterType.attacks;
					for (int k = 0; k < attacks.Length; k++)
					{
						if (attacks[k].name != string.Empty && !(attacks[k].range >= 0.8f) && item.buc != BUC.Cursed)
						{
							flag = true;
							break;
						}
					}
				}
				if (flag)
				{
					Unequip(item);
				}
			}
		}
		if (Player.DoSpecialCharacterInteraction(this, deltaT))
		{
			flag = true;
		}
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
		Item item = controlAttackLauncher;
		if (!item)
		{
			item = controlAttackItem;
		}
		Vector3 vector = targetCreature.HotSpot() - HotSpot();
		if (!(vector.magnitude < controlAttackItem.type.weaponAttack.range * 0.9f))
		{
			return false;
		}
		float num = (float)rnd.Next(-2500, 2500) / (25f + (float)xpLevel * DEX.Value());
		if ((bool)controlAttackLauncher)
		{
			num *= 0.5f;
		}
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
		Quaternion quaternion = Quaternion.AngleAxis(num, Vector3.forward);
		Vector3 vector2 = quaternion * vector;
		float angle = Mathf.Atan2(vector2.y, vector2.x) * 57.29578f + 90f;
		Vector3 dest = HotSpot() + vector2;
		if ((bool)controlAttackLauncher)
		{
			SetBowAngle(angle, FindEquipmentIndex(item));
			Projectile projectile = controlAttackItem as Projectile;
			if (projectile.count > 1)
			{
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
		if (hide == (otherRenderers != null))
		{
			return;
		}
		if (hide)
		{
			Renderer[] form = hallucinatedForm ? hallucinatedForm.GetComponentsInChildren<Renderer>() : new Renderer[0];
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
		Creature[] array = OthersInRange(r, IsMyFriend);
		int i = 0;
		Creature[] array2 = array;
		int num = array2.Length;
		while (i < num)
		{
			Creature creature = array2[i];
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
					buffer[index].lifetime = -1f;
				}
				else
				{
					dir = dir.normalized;
					buffer[index].velocity = Vector3.Lerp(buffer[index].velocity, dir * force, Time.deltaTime);
				}
				index++;
			}
			ps.SetParticles(buffer, count);
			yield return null;
		}
	}

	public static Creature[] All(Func<Creature, bool> f)
	{
		UnityScript.Lang.Array array = new UnityScript.Lang.Array();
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
		Collider[] array = Physics.OverlapSphere(pos, range + 2f, Layers.AllCreatures | 8192);
		Creature[] array2 = new Creature[0];
		Collider[] array3 = array;
		for (int i = 0; i < array3.Length; i++)
		{
			Creature creature = Util.GetComponentInParent(array3[i].gameObject, typeof(Creature)) as Creature;
			if (!creature)
			{
				continue;
			}
			if (creature.DistanceTo(pos) > range || Array.IndexOf(array2, creature) >= 0 || exclude == creature || (filter != null && !filter(creature)))
			{
				continue;
			}
			array2 = (Creature[])RuntimeServices.AddArrays(typeof(Creature), array2, new Creature[1] { creature });
		}
		return array2;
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
		Room room = currentRoom;
		Vector3 fromLocation = HotSpot();
		Room room2 = Dungeon.instance.RoomAt(p);
		if (!room.teleportAllowed)
		{
			if (IsPlayer())
			{
				UI.DoQuickMessage("Something about this place prevents you from teleporting.");
			}
			return false;
		}
		if ((bool)room2 && !room2.teleportAllowed && !Player.InDebugMode())
		{
			if (IsPlayer())
			{
				UI.DoQuickMessage("Something about that place prevents you from teleporting.");
			}
			return false;
		}
		if (IsPlayer())
		{
			if (!room2)
			{
				return false;
			}
			int num = room2.depth / 3;
			if (num >= 3 && !UI.LoggedIn())
			{
				return false;
			}
			if (visual)
			{
				Player.freezeCamera = true;
			}
		}
		if ((bool)room2 && room != room2)
		{
			room2.Resume();
		}
		UnstickFromAll();
		if (!Dungeon.instance.MoveCreatureToNear(this, p))
		{
			Player.freezeCamera = false;
			return false;
		}
		if (visual)
		{
			StartCoroutine_Auto(DoTeleportVisual(fromLocation, IsPlayer() && room != currentRoom));
		}
		if (IsPlayer())
		{
			currentRoom.PlayerEnter();
			standingOnObject = null;
			controller.Move(new Vector3(0f, -0.001f, 0f));
			if (!MapLayer.SameSection(room, currentRoom))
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

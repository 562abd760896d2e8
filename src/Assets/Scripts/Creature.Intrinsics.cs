/*
 * Turns one creature into another form and manages its status effects. BecomeMonster hands name,
 * spells, timers, status flags, equipment, tools, mount links, inventory and player control from
 * this creature to an already built replacement, then destroys or deactivates this one and grants
 * carried-over XP. Polymorph and UncontrolledPolymorph choose a target form, deferring to
 * prevention and control intrinsics, and pass it to a BecomeMonster(MonsterType) overload that
 * reports success. Generated inventory is equipped by category rules. Intrinsic flags are set up,
 * resistances combine intrinsic states with worn items, and GainedIntrinsic attaches visuals and
 * messages for each intrinsic.
 */
using UnityEngine;
using System;

public partial class Creature : MonoBehaviour, SimpleIndexable {

	/// <summary>
	/// Moves this creature's state onto newcreature, which must already exist. The order matters:
	/// spells and timers first, then XP is measured from the old form, equipment and mounts are
	/// moved while UI silence is pushed, inventory follows, and control switches to the new
	/// creature before XP is granted. This creature is destroyed or, for the player's original
	/// body, deactivated.
	/// </summary>
	virtual public void BecomeMonster(Creature newcreature) {
		newcreature.characterName = characterName;

		// The new creature's own spells are kept aside because its array is replaced by this
		// creature's array, and the old entries are merged back in below.
		LearnedSpell[] cspells = newcreature.spells;
		newcreature.spells = spells;
		if (cspells != null)
			foreach (LearnedSpell ls in cspells) {
				// found stays true when this creature has no spell of the same type; a match keeps
				// the later forgetTime instead. Example: old form knows A (forget 100), new form
				// knows A (150) and B, giving A at 150 plus B appended.
				bool found = true;
				foreach (LearnedSpell ls2 in spells)
					if (ls2.type == ls.type) {
						ls2.forgetTime = Math.Max(ls2.forgetTime, ls.forgetTime);
						found = false;
						break;
					}
				if (found)
					newcreature.spells = (LearnedSpell[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(LearnedSpell),newcreature.spells, new LearnedSpell[] { ls });
			}

		// Lycanthropy follows the player only; a monster's new form keeps whatever lycanthropeType
		// it was built with.
		if (IsPlayer())
			newcreature.lycanthropeType = lycanthropeType;
		
		newcreature.nextTeleportTime = nextTeleportTime;
		newcreature.nextPolymorphTime = nextPolymorphTime;
		newcreature.nextLycanthropicTime = nextLycanthropicTime;
		
		newcreature.time = time;
		
		// Facing is copied only to forms that can rotate.
		if (newcreature.rotateSpeed > 0)
			newcreature.faceDirection = faceDirection;

		// The new form starts awake and alert but keeps the tame and peaceful flags of the old
		// one.
		newcreature.sleep.Set (false);
		newcreature.alert.Set (true);
		newcreature.tame.Set (tame.On ());
		newcreature.peace.Set (peace.On ());
		
		// Any rider the new creature was created with is removed; an existing rider is moved
		// across further down.
		if (newcreature.rider)
			newcreature.rider.DestroyGameObject ();

		// XP transfer: [monsterType.level for the monster we were as X OR xpLevel if monsterType was the same], to [monsterType.level for
		// the monster we are now as Y OR xpLevel if monsterType was the same], so that
		// if X>Y, we lose some xp.
		// if Y>X, we gain some xp.

		int extraXp = 0;

		// Growing up, or staying the same type, keeps the XP earned past the current level
		// threshold. Example: xp 250, xpLevel 3 and nextLevelXP[2] of 200 give 50. Any other
		// change keeps half the XP past the old type's level threshold, except for the player's
		// original body, which gets none.
		if (monsterType.growUpTo == newcreature.monsterType || monsterType == newcreature.monsterType) {
			// The maturing case
			newcreature.sex = sex;
			extraXp = xp - (xpLevel <= 0 ? 0 : nextLevelXP[xpLevel-1]);
			newcreature.CopyRandomizationsFrom(this);
		} else if (this != Player.originalCreature) {
			extraXp = (xp - (monsterType.level <= 0 ? 0 : nextLevelXP[monsterType.level-1])) / 2;
		}
		// Negative carry-over, such as XP below the type's level threshold, is clamped to zero.
		if (extraXp < 0)
			extraXp = 0;
		
		// Silence is pushed for the equipment and mount transfer and must stay paired with the
		// PopSilence call below.
		UI.PushSilence ();

		if (equipmentSlots != null) {
			// Unequip all currently wielded items and drop them, but equip all wielded items into our new monster if possible.
			newcreature.GenerateEquipmentSlots();
			if (newcreature.equipmentSlots != null) {
				for (int i = 0; i < equipmentSlots.Length; ++i) {
					Item item = equipmentSlots[i];
					if (item) {
						// The item is unequipped first and its owner set to the new creature so
						// TryEquip handles it as that creature's item. On failure, ownership goes
						// back to this creature before the item is dropped next to it.
						Unequip(item);
						item.owner = newcreature;
						EquipResult result = newcreature.TryEquip(item);
						if (result == EquipResult.Success)
							equipmentSlots[i] = null;
						else {
							item.owner = this;
							string txt = string.Empty;
							if (result == EquipResult.TooHeavy)
								txt = "heavy ";
							if (this == Player.creature)
								UI.DoQuickMessage("You drop your " + txt + item.LabelX());
							else if (Player.CanSeeLocation(this))
								UI.DoQuickMessage(I() + " drops " + item.LabelYourP());
							item.DropNear(this);
						}
					}
				}
			}
		}

		// Tools are moved slot by slot, so newcreature.tool must have at least as many slots as
		// this creature's.
		for (int i = 0; i < tool.Length; ++i) {
			newcreature.tool[i] = tool[i];
			tool[i] = null;
		}

		// The projectile reference is handed over and cleared here, so it is not held by both
		// creatures.
		newcreature.equippedProjectiles = equippedProjectiles;
		equippedProjectiles = null;
		
		// The mount is released first, then remounted only if the new form can ride it; otherwise
		// it stays free.
		if (mount) {
			Creature temp = mount;
			Mount(null);
			if (newcreature.CanRide(temp))
				newcreature.Mount(temp);
		}
		// A rider likewise dismounts and climbs back on only if it can ride the new form.
		if (rider) {
			Creature temp = rider;
			rider.Mount(null);
			if (temp.CanRide(newcreature))
				temp.Mount (newcreature);
		}

		UI.PopSilence();

		// Inventory is moved after equipment so items that could not be equipped were already
		// dropped rather than carried over.
		inventory.TransferTo( newcreature );	// inventory is inventory, so it's ok
		
		// For the player, intrinsics are cured and the old body is handled by case. Returning to
		// the original body destroys the current form. Otherwise the MonsterAI is removed from the
		// new form, and the original body is only deactivated so it can be restored later.
		if (this == Player.creature) {
			CureAllIntrinsics();
			if (newcreature == Player.originalCreature) {
				DestroyGameObject();	// visuals
			} else {
				Destroy(newcreature.GetComponent(typeof(MonsterAI)));	// Make sure we don't have any non-playerish AIs running

				if (this == Player.originalCreature)
					gameObject.SetActive(false);	// Deactivate, so that its inventory can come and go
				else
					DestroyGameObject();
			}
			
			Player.creature = newcreature;
			// started is forced true only for the carrying capacity check and then restored to its
			// earlier value.
			bool oldStarted = newcreature.started;
			newcreature.started = true;
			// Do carrying capacity check
			newcreature.CheckCarryingCapacity();

			newcreature.started = oldStarted;
			
			// Needed to update the portrait
			UI.RedrawPlayerPortrait();
		} else
			DestroyGameObject();
			

		// XP is granted last, after Player.creature already points at the new form.
		newcreature.GainXP(extraXp);
	}

	/// <summary>
	/// Polymorph prevention blocks the change with a message. The player with polymorph control
	/// picks the form through Player.DoControlledPolymorph, and every other case is random.
	/// </summary>
	virtual public void Polymorph()
	{
		if (polymorphPrevention.On())
		{
			if (Player.CanSee(this))
				UI.DoQuickMessage( I() + PluralVerb(" do(|es)n't change") );
		}
		else if (this == Player.creature && polymorphControl.On())
			Player.DoControlledPolymorph();
		else 
			UncontrolledPolymorph();
	}

	/// <summary>
	/// Picks a form and transforms, falling back to a "slightly different" message when no distinct
	/// form is found or the transformation fails. A set lycanthropeType is used directly and skips
	/// the random search.
	/// </summary>
	public virtual void UncontrolledPolymorph()
	{
		if (polymorphPrevention.On())
		{
			if (Player.CanSee(this))
				UI.DoQuickMessage( I() + PluralVerb(" do(|es)n't change") );
			return;
		}

		// "When a creature is lycanthropic, 
		//  it has a lycanthropeType that it will poly into from time to time. 
		//  If the creature becomes lycanthropic, polymorphs into its lycanthropeType."

		MonsterType newType = lycanthropeType;
		// nIters ends at 20 only when all random attempts are used up; it stays 0 when a
		// lycanthrope form is used.
		int nIters = 0;

		if (newType == null) {
			// Then we pick it from the local dungeon pool, but no more than 20 times
			for (nIters = 0; nIters<20; ++nIters) {
				// Polymorphing goes -7 to +13 levels
				int maxLevelOfNewForm = Mathf.Max(monsterType.difficulty+rnd.Next (21)-7, 0);
				if (maxLevelOfNewForm > Dungeon.MaxDepth())
					maxLevelOfNewForm = Dungeon.MaxDepth();
				newType = Dungeon.RandomMonsterType( currentRoom.branch, maxLevelOfNewForm, rnd, Dungeon.NotAllowSpecial );
				Creature c = newType == null ? null : newType.GetPrefab().GetComponent<Creature>();
				// Rejected picks are null types, types born with polymorph prevention and, for the
				// player, forms without attacks or with walk speed below 2 or climb speed below 1.
				if (newType == null || newType.Initially(Intrinsic.PolymorphPrevention) || (this == Player.creature && (newType.attacks.Length == 0 || c.walkSpeed < 2.0f || c.climbSpeed < 1.0f)))
					continue;
				if (newType != monsterType)
					break;
			}
		}
			
		// This also catches a lycanthrope form equal to the current type.
		if (nIters == 20 || newType == monsterType) {
			if (Player.CanSee(this)) {
				UI.DoQuickMessage ( I() + " " + PluralVerb("seem") + " slightly different." );
			}
			return;
		}

		// The message is built before transforming, so I() still describes the old form.
		string msg = null;
		if (Player.CanSee(this))
			msg = I() + " " + PluralVerb("turn") + " into " + newType.LabelA();

		if (BecomeMonster(newType)) {
			if (!string.IsNullOrEmpty(msg))
				UI.DoQuickMessage( msg );
		} else {
			if (!string.IsNullOrEmpty(msg))
				UI.DoQuickMessage( I() + " " + PluralVerb("seem") + " slightly different." );
		}
	}

	public virtual MonsterType LycanthropyType() {
		return lycanthropeType;
	}

	/// <summary>
	/// Mindless creatures ignore lycanthropy. Clearing it makes the player unpolymorph; setting it
	/// schedules the first change 2 plus rnd.Next(20) time units from now.
	/// </summary>
	public virtual void SetLycanthropy(MonsterType type) {
		if (lycanthropeType == type)
			return;
		if (monsterType.statBasis == StatBasis.Mindless)
			return;
		lycanthropeType = type;
		if (type == null) {
			if (IsPlayer()) {
				UI.DoQuickMessage("You feel purified.");
				Unpolymorph();
			}
			return;
		} else {
			UI.DoQuickMessage( IFeel("feverish") + "!");
			nextLycanthropicTime = (float) (time + 2 + rnd.Next(20));
		}
	}

	virtual public void CreateInitialInventory() {
		AddInventory( monsterType.initialInventory );
	}
	
	virtual public void CreateInitialMountedInventory() {
		AddInventory( monsterType.initialMountedInventory );
	}

	virtual public void LearnSpells(InventorySpec[] newItemSpecs) {
		ItemType[] newspells = InventorySpec.GenerateTypes(newItemSpecs, ItemCategory.Spellbook, rnd);
		foreach (ItemType newspell in newspells) 
			LearnSpell(newspell);
	}
	
	/// <summary>
	/// Items are generated with invrnd in the current room, or in the dungeon's startRoomBelow when
	/// there is none. Wands are never equipped inside the loop. Non-weapon equippables are tried.
	/// Weapons are tried only when the first attack is a weapon attack and the item is a projectile
	/// or no weapon is equipped yet.
	/// </summary>
	virtual public void AddInventory( InventorySpec[] newItemSpecs, bool equip=true ) {

		Item[] newitems = InventorySpec.Generate( newItemSpecs, invrnd, (!currentRoom ? Dungeon.instance.startRoomBelow : currentRoom) );
		bool weaponEquipped = false;
		// firstWand is overwritten by each wand, so it ends up holding the last wand generated.
		Item firstWand = null;
		foreach (Item newitem in newitems) {
			AddToInventory( newitem );
			
			// Let's try to equip it
			if (newitem.type.category == ItemCategory.Wand)
				firstWand = newitem;
			if (equip && newitem.type.category != ItemCategory.Wand && newitem.IsValidInventoryAction("Equip")) {
				// Don't equip melee weapons unless we're melee type
				if (newitem.type.category != ItemCategory.Weapon
				    || (monsterType.attacks.Length > 0 
				    && monsterType.attacks[0].type == AttackType.Weapon
				    && (newitem.IsProjectile() || !FirstEquipped(ItemCategory.Weapon))
				) ) {
					if (TryEquip(newitem) == EquipResult.Success) {
						if (newitem.type.category == ItemCategory.Weapon)
							weaponEquipped = true;
					}
				}
			}
		}
		// If no weapon equipped but there is a wand, equip that wand
		if (equip && !weaponEquipped && firstWand)
			TryEquip(firstWand);
	}

	virtual public void InitIntrinsics() {
		// Native resistances are done in TryResist()
		
		sickness.known = true;
		// Only these effects are flagged as known, alongside sickness. Several bad effects below,
		// such as fumbling, are not flagged as known.
		blindness.known = 
			hallucination.known =
			confusion.known =
			paralysis.known =
			sleep.known =
			petrification.known =
			speed.known =
			levitation.known =
			stun.known =
			conflict.known =
			burden.known =
			tame.known =
			strangulation.known = true;

		sickness.isBad = blindness.isBad = hallucination.isBad = confusion.isBad = 
			paralysis.isBad = sleep.isBad = petrification.isBad = stun.isBad = 
			fumbling.isBad = sleepiness.isBad = foodConsumption.isBad = flee.isBad 
			= strangulation.isBad = cancellation.isBad = true;

		sickness.useVisual = confusion.useVisual = stun.useVisual = conflict.useVisual = tame.useVisual = sleep.useVisual = frozen.useVisual = true;
		
		petrification.useIcon = sickness.useIcon = strangulation.useIcon = speed.useIcon = burden.useIcon = true;

		// Special case resistances are done in TryResist() too
	}
	
	/// <summary>
	/// Fire is resisted by a non-burnable cloak or robe, and cold while frozen; otherwise the
	/// intrinsic state decides. A missing state counts as no resistance.
	/// </summary>
	virtual public bool TryResist(AttackForm damageForm) {
		IntrinsicState resistance = attackFormResistance[(int)(damageForm)];
		if (damageForm == AttackForm.Fire) {
			Item helmet = FirstEquipped(ItemCategory.Cloak);
			if (helmet && !helmet.CanBurn())
				return true;
			helmet = FirstEquipped(ItemCategory.Robe);
			if (helmet && !helmet.CanBurn())
				return true;
			
		} else if (damageForm == AttackForm.Cold && frozen.On()) {
			return true;
		}
		
		return (resistance != null && resistance.On());
	}
	
	virtual public bool TryResistMagic( Item item, Creature attacker ) {
		string msg = ResistMagicResult(item, attacker);
		if (!string.IsNullOrEmpty(msg)) {
			if (Player.CanSee(this))
				UI.DoQuickMessage(msg);
			return true;
		} else
			return false;
	}

	/// <summary>
	/// Returns the resistance message, or an empty string when the magic gets through;
	/// TryResistMagic depends on that. A creature never resists itself. Example: magicRes 30
	/// against a wand at xpLevel 2 gives maxMRCheck 110, so resistance happens when rnd.Next(110)
	/// is below 30.
	/// </summary>
	virtual public string ResistMagicResult(Item item, Creature attacker) {
		if (attacker == this)
			return string.Empty;
		float magicResValue = magicRes.Value();
		if (magicResValue != 0) {
			int maxMRCheck = 100;

			if (item) {
				ItemCategory cat = item.type.category;
				if (cat == ItemCategory.Spellbook) {
					if (attacker)
						maxMRCheck += attacker.xpLevel;
					else
						maxMRCheck += 10;	// Spellcasting lich possibility and other
				} else if (cat == ItemCategory.Wand) {
					maxMRCheck += 12;
				} else if (cat == ItemCategory.Tool || cat == ItemCategory.Weapon) {
					maxMRCheck += 10;
				} else if (cat == ItemCategory.Scroll) {
					maxMRCheck += 9;
				} else if (cat == ItemCategory.Potion) {
					maxMRCheck += 6;
				} else if (cat == ItemCategory.Ring) {
					maxMRCheck += 5;
				}
			}
			
			maxMRCheck -= xpLevel;

			if (rnd.Next(Mathf.RoundToInt(maxMRCheck)) < magicResValue) {
				string msg = I() + PluralVerb(" resist");
				if (attacker) {
					msg += " " + attacker.My();
					if (item) {
						if (item.type.category == ItemCategory.Spellbook)
							msg += " magic";
						else
							msg += " " + Dungeon.categoryName[ (int)item.type.category ] + "'s magic";
					} else
						msg += " magic";
				} else
					msg += " the magic";
				return msg;
			}
		}
		return string.Empty;
	}

	virtual public float IntrinsicDigestionMultiplier() {
		// Example: slow digestion with a foodConsumption total of 1 gives 35 + 45 = 80, returned
		// as 0.8.
		float mult = (slowDigestion.On() ? 35 : 100) + foodConsumption.Total() * 45;
		return mult * 0.01f;
	}

	/// <summary>
	/// The visual prefab is found by matching its name to the intrinsic's enum name. It is parented
	/// to the Head hotspot, or to the root when there is none. The player's hallucination camera
	/// effect is turned on whether or not a visual exists.
	/// </summary>
	virtual public void AddIntrinsicVisual(Intrinsic intr) {
		if (IsDead())
			return;
		if (intrinsic[(int)intr].useVisual) {
			string s = intr.ToString();
			
			foreach (GameObject g in UI.instance.intrinsicVisualPrefabs) {
				if (g.name == s) {
					var visual = Instantiate(g) as GameObject;
					intrinsic[(int)intr].visual = visual;
					
					Transform head = HotSpotTransform("Head");
					
					visual.transform.parent = (!head ? transform : head);
					visual.transform.localPosition = intrinsicVisualPosition;
					visual.transform.localRotation = Quaternion.Euler(intrinsicVisualRotation);
					
					break;
				}
			}
		}
		
		
		
		if (IsPlayer() && intr == Intrinsic.Hallucination) {
			Camera.main.GetComponent<CameraVisualControls>().SetHallucinating(true);
		}
	}
	
	/// <summary>
	/// Destroys the visual stored by AddIntrinsicVisual and turns off the player's hallucination
	/// camera effect.
	/// </summary>
	virtual public void RemoveIntrinsicVisual(Intrinsic intr) {
		
		if (intrinsic[(int)intr].useVisual) {
			var visual = intrinsic[(int)intr].visual;
			if (visual)
				Destroy (visual);
		}


		if (IsPlayer() && intr == Intrinsic.Hallucination) {
			UI.mainCamera.GetComponent<CameraVisualControls>().SetHallucinating(false);
		}
	}

	/// <summary>
	/// Serves as the predicate passed to OthersInRange for SeeInvisible.
	/// </summary>
	public static bool IsInvisible(Creature c) {
		return c.invisibility.On();
	}

	virtual public void GainedIntrinsic(Intrinsic intr)
	{
		GainedIntrinsic(intr, (Item)null);
	}
	
	/// <summary>
	/// Adds the visual, then reacts to each intrinsic type. A source item is mostly identified only
	/// when the player can see it, and messages depend on whether this creature is the player and
	/// whether it is visible.
	/// </summary>
	virtual public void GainedIntrinsic(Intrinsic intr, Item it)
	{	
		AddIntrinsicVisual(intr);
		
		bool isPlayer = this == Player.creature;

		switch (intr) 
		{ 
			case Intrinsic.Sickness:
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				if (isPlayer)
					UI.DoQuickMessage("You feel deathly sick!");
				else if (Player.CanSee(this))
					UI.DoQuickMessage(I() + " looks very sick!");
				break;			
			
			case Intrinsic.Blindness:
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				if (isPlayer)
					UI.DoQuickMessage("You cannot see properly!");
				else if (Player.CanSee(this))
					UI.DoQuickMessage(I() + " looks worried!");
				
				break;
			
			case Intrinsic.Hallucination:
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				if (isPlayer) 
					UI.DoQuickMessage("Far out! Everything is all cosmic!");
				else if (Player.CanSee(this))
					UI.DoQuickMessage(I() + " looks worried!");
				
				break;
			
			// Gaining confusion resistance ends any current confusion.
			case Intrinsic.ConfusionResistance:
				if (confusion.On())
					confusion.Set(false);
				break;
			
			// Confusion gained while resistant is cleared at once, though the message still shows.
			case Intrinsic.Confusion:
				if (confusionResistance.On())
					confusion.Set(false);
				if (isPlayer)
					UI.DoQuickMessage("You feel strange.");	
				else if (Player.CanSee(this))
					UI.DoQuickMessage(I() + " looks worried!");	
				break;			
			
			case Intrinsic.Paralysis:
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				if (isPlayer)
					UI.DoMessage(!it ? "Paralysis" : it.LabelXNoBuc(), "You are frozen stiff!");				
				else if (Player.CanSee(this))
					UI.DoQuickMessage(I() + " is frozen stiff!");
				break;			
			
			case Intrinsic.Frozen:
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				if (isPlayer)
					UI.DoMessage(!it ? "Frozen" : it.LabelXNoBuc(), "You are frozen stiff!");
				else if (Player.CanSee(this))
					UI.DoQuickMessage (I () + " is frozen stiff!");
				break;
			
			case Intrinsic.Sleep:
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				if (isPlayer) {
					if (it) UI.DoMessage(it.LabelXNoBuc(), "You fall asleep.");
				} else if (Player.CanSee(this))
					UI.DoQuickMessage (I() + " falls asleep!");
				break;			
			
			case Intrinsic.Petrification:
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				if (isPlayer)
					UI.DoQuickMessage("You feel yourself slowing down.");
				else if (Player.CanSee(this))
					UI.DoQuickMessage(I() + " turns to stone!");
				break;			

			case Intrinsic.Invisibility:
				{
					if (Player.creature.seeInvisible.Off() && Player.CanSeeLocation(this)) {
						if (it) it.IdentifyAfterUse();
						if (isPlayer)
							UI.DoQuickMessage("You can see right through yourself");
						else {
							// He was actually rendered invisible = ok, but make sure the player cannot see
							IntrinsicState tempState = this.invisibility;
							this.invisibility = new IntrinsicState(this, Intrinsic.Invisibility);
							UI.DoQuickMessage(I() + " disappears!");
							this.invisibility = tempState;
						}
					}
				}
				break;
				
			case Intrinsic.SeeInvisible:
				if (isPlayer) {
					Creature[] othersInvisible = OthersInRange(20, IsInvisible);
					foreach (Creature invisible in othersInvisible) {
						if (Player.CanSee(invisible)) {
							UI.DoQuickMessage(invisible.LabelA () + " suddenly appears!");
							if (it) it.IdentifyAfterUse();
						}
					}
				} else {
					if (Player.creature.invisibility.On() && Player.CanSee(this)) {
						UI.DoQuickMessage(I() + " looks straight at you!");
						if (it) it.IdentifyAfterUse();
					}
				}
				break;
				
			case Intrinsic.Speed:
				if (IsAlive() && Player.CanSee(this)) {
					// Total 2 and 1 get distinct messages and identify the item type; other totals
					// only tell the player.
					if (speed.Total() == 2) {
						if (isPlayer)
							UI.DoQuickMessage("You move even faster!");
						else
							UI.DoQuickMessage(I() + " moves very fast!");
						if (it) it.IdentifyType();
					} else if (speed.Total() == 1) {
						if (isPlayer)
							UI.DoQuickMessage("You speed up!");
						else
							UI.DoQuickMessage(I() + " moves faster!");
						if (it) it.IdentifyType();
					} else if (isPlayer)
						UI.DoQuickMessage("You feel maybe a little faster.");
				}
				break;			
			
			case Intrinsic.Levitation:
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				if (isPlayer) {
					UI.GiveTutorial("levmana", "Mana regenerates more slowly while you are levitating.");
					UI.DoQuickMessage("You float above the ground!");
				} else if (Player.CanSee(this))
					UI.DoQuickMessage(I() + " floats above the ground!");
				
				// Levitation gained here is flagged as not stoppable.
				levitationStoppable = false;
				break;
			
			case Intrinsic.FireResistance:
				if (it && IsPlayer() && it.type.category == ItemCategory.Food) 
					UI.DoMessage( it.LabelX(), "You feel a momentary chill.");
				break;
			
			case Intrinsic.ColdResistance:
				if (it && IsPlayer() && it.type.category == ItemCategory.Food) 
					UI.DoMessage( it.LabelX(), "You feel full of hot air.");
				break;
			
			case Intrinsic.ShockResistance:
				if (it && IsPlayer() && it.type.category == ItemCategory.Food) 
					UI.DoMessage( it.LabelX(), "Your health currently feels amplified.");
				break;
		
			case Intrinsic.PolymorphControl:
				if (it && IsPlayer() && it.type.category == ItemCategory.Food) 
					UI.DoMessage( it.LabelX(), "You feel you can be anything you want to be.");
				break;
			
			case Intrinsic.Polymorph:
				// The next polymorph comes 2 plus rnd.Next(98) time units from now.
				nextPolymorphTime = (float) (time + 2 + rnd.Next(98));
				break;
				
			case Intrinsic.Teleportitis:
				// Monsters teleport again after a fixed 15; the player waits 2 plus rnd.Next(98).
				nextTeleportTime = (float) (time +  (!IsPlayer() ? 15 : 2 + rnd.Next(98)));
				if (it && IsPlayer() && it.type.category == ItemCategory.Food) 
					UI.DoMessage( it.LabelX(), "You feel jumpy.");
				break;
			
			case Intrinsic.Stun:
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				if (Player.CanSee(this))
					UI.DoQuickMessage(IAm() + " stunned!");
				break;
			
			case Intrinsic.Tameness:
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				// The message is skipped before the creature has started, and the move target is
				// reset either way.
				if (started && Player.CanSee(this))
					UI.DoQuickMessage(IAm() + " happy!");
				targetLocation = Vector3.zero;
				break;
			
			case Intrinsic.Strangulation:
				if (it && Player.CanSee(it)) {
					it.IdentifyType();
					if (Player.CanSee(this)) 
						UI.DoQuickMessage(it.LabelThe() + " constricts " + My() + " throat!");
				}
				break;

			case Intrinsic.Peace:
			case Intrinsic.Protection:
				// Peace and Protection share this branch; only Peace plays the peaceful idle
				// animation.
				if (intr == Intrinsic.Peace && _animation && !string.IsNullOrEmpty(idlePeacefulAnim))
					_animation.CrossFade(idlePeacefulAnim);
				if (it && Player.CanSee(it))
					it.IdentifyAfterUse();
				if (isPlayer)
					UI.DoQuickMessage("You feel protected.");
				break;
		
			case Intrinsic.Flee:
				if (!isPlayer && Player.CanSee(this))
					UI.DoQuickMessage(I () + " runs away.");
				break;
		
			case Intrinsic.Conflict:
				// The current target is dropped when conflict begins.
				targetCreature = null;
				if (Player.CanSee(this))
					UI.DoQuickMessage (I ("get") + " very " + Word ("angry!"));
				break;
		}
	}
	
	virtual public void LostIntrinsic(Intrinsic intr)
	{
		LostIntrinsic(intr, (Item)null);
	}
}

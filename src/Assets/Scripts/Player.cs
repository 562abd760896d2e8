/*
 * Turns player input into actions for the controlled creature each frame, and holds the debug and
 * wizard-mode hooks. Update first handles entering and leaving special walls and sets the time
 * scale. Only when nothing is in progress and the screen is free does it read the click-to-go
 * destination, the action buttons and the movement axes, then choose an attack and handle resting.
 * It finishes by moving the creature and the camera. Fields such as going, goingObject,
 * attackCommanded and the one-shot tutorial flags carry state from frame to frame, and the static
 * helpers reach the player through instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class Player : MonoBehaviour {
	
	/// <summary>
	/// An item counts as equipable when either Equip or Unequip is a valid inventory action, so
	/// items already worn still qualify.
	/// </summary>
	public static bool ItemIsEquipable(Item it) {
		return it.IsValidInventoryAction("Equip") || it.IsValidInventoryAction("Unequip");
	}
	
	public static bool ItemIsEquipped(Item it) {
		return it.equipped;
	}

	/// <summary>
	/// In debug mode, keypad digits exercise the skill one above the digit (Keypad3 gives skill 4,
	/// Keypad9 gives skill 10), and a key-down with no UI mode open runs the wizard controls.
	/// Outside debug mode, only an admin pressing F5 turns on forceWizardMode.
	/// </summary>
	public virtual void OnGUI() {
		if (InDebugMode()) {
			KeyCode key = Event.current.keyCode;
			if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) ExerciseSkill((Skill)(key - KeyCode.Keypad0 + 1), 1);
			if (Event.current.type == EventType.KeyDown && UI.mode == UIMode.None) StartCoroutine(DoWizardModeControls());
		}
		else if (UI.IsAdmin() && Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.F5) forceWizardMode = true;
	}

	/// <summary>
	/// The chosen row index selects the command of the same index in debugModeFunction; a negative
	/// answer runs nothing.
	/// </summary>
	public virtual IEnumerator DebugPopup() {
		forceWizardMode = true;
		yield return UI.DoList(debugModeLabel, null, "Debug Mode", "", new string[] { "Cancel" });
		if (UI.messageAnswer >= 0) DoCommand(debugModeFunction[UI.messageAnswer]);
	}

	public virtual void DebugModeOff() {
		forceWizardMode = false;
	}

	public virtual void DebugWish() {
		StartCoroutine(Wish("Wish", "What awesome things do you wish for?", "Try again, \"Wizard\"!", 999999, AppearInInventory));
	}

	public virtual void DebugIdentify() {
		StartCoroutine(Identify(null));
	}

	public virtual void NormalWish() {
		DoWish();
	}

	public virtual void ShowLogs() {
		new DebugWindowChooser();
	}

	/// <summary>
	/// The key code is read before the yield because Event.current is only meaningful inside the
	/// OnGUI call that started this coroutine; the dispatch then happens one frame later.
	/// </summary>
	public virtual IEnumerator DoWizardModeControls() {
		KeyCode key = Event.current.keyCode;
		yield return null;
		if (key == KeyCode.Insert) DebugWish();
		else if (key == KeyCode.Delete) DoWish();
		else if (key == KeyCode.Home) StartCoroutine(Identify(null));
		else if (key == KeyCode.End) StartCoroutine(Unidentify());
		else if (key == KeyCode.PageUp) StartCoroutine(ControlledPolymorph());
		else if (key == KeyCode.PageDown) StartCoroutine(ControlledCreateMonster());
		else if (key == KeyCode.J) StartCoroutine(ControlledTeleport());
	}

	/// <summary>
	/// Each call flips detecting, so a second call ends the loop started by the first. Spawned
	/// monsters go into a ring of 5 slots, and the creature already in a slot is destroyed before
	/// the slot is reused, so this loop keeps at most 5 of its monsters alive.
	/// </summary>
	public virtual IEnumerator BugDetector() {
		detecting = !detecting;
		int n = 5;
		Creature[] buf = new Creature[n];
		int i = 0;
		while (detecting) {
			if (buf[i]) buf[i].DestroyGameObject();		// Just in case
			yield return 0;
			MonsterType mt = creature.rnd.Next(Dungeon.instance.monsterTypes);
			// The generation cap is raised so the type is never refused for having been generated
			// too often; only main-branch types with nonzero frequency are spawned.
			mt.maxGenerated = 999999;
			if (mt.branch == Branch.Main && mt.frequency > 0) {
				Debug.Log("Create " + mt.name);		// Keep track of what it is so we can go after it
				buf[i] = Dungeon.instance.GenerateMonster(creature.CurrentRoom(), mt);
				i = (i + 1) % n;
		    }
			yield return 0;
 		}
 	}
	
	/// <summary>
	/// Gives 1 at the centre of the current special walls, falling linearly to 0 at their edge. For
	/// example, with width 10 centred at x=5, a player at x=7.5 gets 1 - 2.5/10*2 = 0.5. Beyond the
	/// edge the value goes negative, and it is 0 when there are no walls or no creature.
	/// </summary>
	private float InSpecialRoomness() {
		return (!instance || !instance.currentSpecialWalls || !creature) ? 0 : 1 - Mathf.Abs(instance.currentSpecialWalls.Center().x - creature.transform.position.x)
			/ instance.currentSpecialWalls.Width() * 2;
	}
	
	public static float Zoom() {
		// Mathf.Lerp clamps its t to 0..1, so the negative roomness outside the walls still yields
		// the normal zoom of 1.
		return (!instance || !instance.currentSpecialWalls || !creature) ? 1 : Mathf.Lerp(1, instance.currentSpecialWalls.type.cameraZoom, instance.InSpecialRoomness());
	}

	public virtual bool ShouldAutoPickUp(Item it) {
		// Items held by a living owner, or sitting in a shop whose keeper is present, are never
		// auto-picked.
		if (it.owner && it.owner.IsAlive()) return false;
		if (it.shopOwner && it.shopOwner.ShopKeeperPresent()) return false;
		// A positive lastPickupCounter blocks auto-pickup. The exception is a single item with a
		// counter above 1 that is a projectile of the same type as the equipped projectiles.
		if (it.lastPickupCounter > 0 && !(it.count <= 1 && it.lastPickupCounter > 1 && it.IsProjectile() && creature.equippedProjectiles && creature.equippedProjectiles.type == it.type)) return false;
		// Beyond those checks, the item must be within three quarters of pickUpRange, belong to a
		// small category (or be a tool lighter than 5), and be liftable without becoming burdened.
		return (creature.DistanceTo(it) <= pickUpRange * 0.75f) && 
			(it.type.category == ItemCategory.Ring ||
			it.type.category == ItemCategory.Amulet ||
			it.type.category == ItemCategory.Coin ||
			it.type.category == ItemCategory.EyeWear ||
			it.IsProjectile() ||
			it.type.category == ItemCategory.Tool && it.Weight() < 5
		) && creature.CanPickupWithoutBurden(it);
	}
	
	public static bool ActionAllowed() {
		// Same as ActionAllowedExceptOccupation, but also false while an occupation is running.
		return ActionAllowedExceptOccupation() && !instance.occupied;
	}
	
	public static bool ActionAllowedExceptOccupation() {
		// Returns true when the creature or instance is missing. Otherwise it is false while
		// paralysed, frozen, asleep or resting.
		return (creature && instance)
			? (!creature.paralysis.On()) && (!creature.frozen.On()) && !creature.sleep.On() && !instance.resting
			: true;
	}

	/**
		The main action per frame.
	*/
	public virtual void Update() {
		// Nothing is done until both creature and originalCreature exist.
		if (!creature || !originalCreature) return;
		Creature.lastNounCreature = null;
		// Control is cleared every frame so stale input never carries over; the branches below set
		// it again when input or a path calls for it.
		creature.control = Vector2.zero;		// May be changed in a moment
		creature.controlRest = false;
		// When dead or after game over, the camera still follows, but no input is read and the
		// path line is hidden.
		if (creature.IsDead() || gameOver) {
			MoveCamera();
			goingLine.gameObject.SetActive(false);
			return;
		}

		if (waz && UI.LoggedIn()) waz.peace.Set(true);

		Room room = creature.CurrentRoom();
		SpecialWalls newSpecialWalls = room.SpecialWallsAt(creature.transform.position.x);
		// The old walls' exit coroutine is started before the new walls' PlayerEnter, and this
		// happens only on the frame the walls change.
		if (newSpecialWalls != currentSpecialWalls) {
			if (currentSpecialWalls) StartCoroutine(currentSpecialWalls.PlayerExit());
			currentSpecialWalls = newSpecialWalls;
			if (currentSpecialWalls) currentSpecialWalls.PlayerEnter();
		}

		// progress starts as busy; any branch below that sets it true skips all input reading for
		// this frame.
		bool progress = busy;
		float shorter = 2;
		if (!ActionAllowedExceptOccupation()) {
			// While the player can't act, time runs faster: 2x normally, 4x with shift, and 6x
			// while resting. fixedDeltaTime is doubled by shorter, for example 0.06 here.
			Time.timeScale = !resting ? (!Util.GetInputShift() ? 2 : 4) : 6;
			Time.fixedDeltaTime = 0.03f * shorter;
			timeFakeScale = !resting ? 1.5f : 4;
			creature.controlRest = true;
			progress = true;
		}
		else { 
			timeFakeScale = 1;
			// A running occupation advances at a uniform 4x; when it returns false or there is
			// none, StopOccupation ends it.
			if (occupation != null && occupation.Proceed(creature)) {
				Time.timeScale = 4;		// Uniform
				Time.fixedDeltaTime = 0.02f * shorter;
				progress = true;
			}
			else {
				StopOccupation();
				if (!gaveHSTute && UI.mobile && goingHeld > 0.5f) {
				    gaveHSTute = true;
					UI.GiveTutorial("holdshift", "Holding down on a destination speeds up the action... but be careful, patience is a lifesaver. Maybe just tap...");
				}
				// Normal play speed is eased from 1.25x to 2.5x by goingHeld (0.5 held gives
				// 1.875x), or is 2.5x with shift. It is then multiplied by the game speed setting
				// and the creature's intrinsic time scale.
				Time.timeScale = ((!Util.GetInputShift() ? Mathf.Lerp(1.25f, 2.5f, goingHeld) : 2.5f) * UI.gameSpeed) * creature.IntrinsicTimeScale();
				Time.fixedDeltaTime = 0.016f * shorter;
			}
		}

		// Input is read only when nothing is progressing and no screen is busy; otherwise the path
		// line is just hidden.
		if (!progress && !UI.ScreenBusy()) {
			Vector3 newPos = goingPosition;
			newPos.z = creature.transform.position.z;
			Creature newSteed = null;
			creature.control = Vector2.zero;
			bool isPath = false;
			string invokeCommand = null;

			/**
				Read input
			*/
			if (going && (goingObject || !creature.climbZone || creature.climbZoneBottom || !creature.climbZoneTop || !creature.IsThoroughlyJumping())) {
					// Path following is skipped only while jumping on a climb zone that has a top
					// but no bottom, with no target object.
					isPath = true;
					Vector3 vo = goingPosition - creature.transform.position;
					Vector3 vf = goingPosition - goingFrom;
					// Any axis whose remaining offset points opposite to the whole trip has been
					// overshot and stops being steered. For example, going from x=0 to x=5 while
					// now at x=6 gives vo.x=-1 against vf.x=5, so x is zeroed.
					if (vo.x < 0 != vf.x < 0) vo.x = 0;
					if (vo.y < 0 != vf.y < 0) vo.y = 0;
					vo.z = 0;
					if (vo.x < 0) creature.control = new Vector2(-1, 0);
					else if (vo.x > 0) creature.control = new Vector2(1, 0);
					// With low gravity or levitation the creature steers straight up or down; a
					// zero vertical offset counts as up.
					if (creature.gravity < 1 || creature.levitation.On()) {
						if (vo.y < 0) creature.control.y = -1;
						else creature.control.y = 1;
					}
					else {
						// On a climb zone, vertical steering is used when the vertical offset
						// outweighs half the horizontal one and the target is within 1.5 sideways,
						// or when the creature is outside the room's vertical band.
						if (creature.climbZone && (Mathf.Abs(vo.y) > Mathf.Abs(vo.x) / 2 && Mathf.Abs(vo.x) < 1.5f || !creature.InRoomV(-0.1f, 6 - creature.monsterType.ySize))) {
							if (vo.y < 0) creature.control.y = -1;
							else creature.control.y = 1;
							// Sideways motion is dropped when nearly aligned (under 0.5) or when
							// stranded off a bottomless zone, so the creature climbs instead.
							if (!creature.climbZoneTop && (Mathf.Abs(vo.x) < 0.5f || !creature.climbZoneBottom && !creature.InRoomV(-0.1f, 6 - creature.monsterType.ySize))) {		// Sideways if you can
								creature.control.x = 0;
								vo.x = 0;
							}
						}
						else {
							// On the ground, a target above by 1.2 to 6 body heights and within
							// 1.5 sideways triggers a jump and ends the path. With ySize 1, that
							// means 1.2 < vo.y < 6.
							if (vo.y > creature.monsterType.ySize * 1.2f && vo.y < 6 && Mathf.Abs(vo.x) < 1.5f) {
								going = false;
								creature.controlJump = true;
							}
							// Ground movement ignores height, so the distance tests below use
							// horizontal distance only.
							vo.y = 0;
						}
					}
					Creature steed = !goingObject ? null : goingObject.GetComponent<Creature>();		// Chasing a mount
					// Within 0.5 of the spot, unless chasing a live creature, a nearby interactive
					// is used and the path is cancelled.
					if (going && vo.magnitude < 0.5f && (!steed || steed.IsDead())) {		// Close enough to drop
						Interactive ia = creature.NearbyInteractive();
						if (ia) {
							ia.Interact(creature);
							CancelClick();
							isPath = false;
							goingObject = null;
						}
					}

					/**
						Normal destination
					*/
					if (goingObject) {		// Chasing an item or creature
						// An item target is looted if it is a container within LootDistance, or
						// else picked up within pickUpRange; the 0.1 adds a little margin to the
						// measured distance.
						Item it = goingObject.GetComponent<Item>();
						if (it) {
							newPos = it.HotSpot();
							float itDist = creature.DistanceTo(it) + 0.1f;
							if (it as Container) {
								if (itDist < LootDistance()) {
									isPath = false;
									if (UI.mobile) UI.AlertObject(null, "");
									StartCoroutine(LootContainer());
								}
							}
							else if (itDist < pickUpRange) {
								isPath = false;
								if (UI.mobile) UI.AlertObject(null, "");
								StartCoroutine(PickUp(PickUpMode.Full));
							}
						}
						else if (steed) {
							// A creature target is reached at 0.75 if alive or 0.5 if dead.
							newPos = steed.HotSpot();
							newSteed = steed;
							if (vo.magnitude < (!steed.IsDead() ? 0.75f : 0.5f)) {
								isPath = false;
								// The first match wins: a dead untamed body in range is interacted
								// with or picked up, then special walls that use it, then a
								// peaceful or tame non-conflicting creature. A hostile target
								// keeps the path so the attack logic below can engage it.
								if (steed.IsDead() && steed.tame.Off() && creature.DistanceTo(steed) < pickUpRange) {
									StartCoroutine(InteractCreatureOrPickup(steed));
									newSteed = null;
								}
								else if (currentSpecialWalls && currentSpecialWalls.UsesCreature(newSteed)) StartCoroutine(currentSpecialWalls.Interact());
								else if ((steed.peace.On() || steed.tame.On()) && !steed.conflict.On()) {
									if (IsInteractableCreature(steed)) StartCoroutine(InteractCreatureOrPickup(steed));
									else if (newSteed.monsterType.ai.hideAs == "large chest") StartCoroutine(LootContainer());
								}
								else isPath = true;
							}
							else if (steed.IsDead() && !steed.tame.On()) newSteed = null;
						}
						else {
							// A door target is handled only once it is the door next to the
							// creature.
							Door dr = goingObject.GetComponent<Door>();
							if (dr && dr == creature.NearbyDoor()) {
								isPath = false;
								StartCoroutine(HandleDoor(dr, false));
							}
						}
					}
					else if (vo.magnitude < 0.25f) {
						// A plain destination within 0.25 counts as arrival: the special walls are
						// interacted with and the pending goingCommand is queued.
						if (currentSpecialWalls) StartCoroutine(Interact());
						invokeCommand = goingCommand;
						isPath = false;
					}
				}
				// going is cleared each frame and set again below only if nothing else claimed
				// this frame's input.
				going = false;
			
			/**
				Buttons
			*/
			for (int i = (int)KeyCode.Alpha1; i <= (int)KeyCode.Alpha9; i++) if (Input.GetKeyDown((KeyCode)i)) {
				// Alpha1 to Alpha9 cast spells 1 to 9.
				int d = (int)KeyCode.Alpha0;
				StartCoroutine(CastSpell(i - d));
			}

			if (!quickPickUpTute && Inventory.AnyInRange(creature, pickUpRange, false, currentSpecialWalls as Shop)) {
				quickPickUpTute = true;
				UI.GiveTutorial("pickup", !UI.mobile ? "Press F to pickup items, or to interact with other things." : "Tap on items to pick them up.");
			}
			// This else-if chain handles at most one action per frame, and each branch clears its
			// events so it won't fire again. Pick-up and interact react on release, the others on
			// press.
			if (UI.input.pickUp.Up()) {
			    UI.input.pickUp.ClearEvents();
				StartCoroutine(PickUp(PickUpMode.Full));
			}
			else if (UI.input.lootLock.Down()) {
			    UI.input.lootLock.ClearEvents();
				StartCoroutine(LockLoot());
			}
			else if (UI.input.interact.Up()) {
			    UI.input.interact.ClearEvents();
				StartCoroutine(Interact());
			}
			else if (UI.input.chat.Down()) {
			    UI.input.chat.ClearEvents();
				ChatSomething();
			}
			else if (UI.input.blow.Down()) {
			    UI.input.blow.ClearEvents();
				PlayMusicalInstrument();
			}
			else if (UI.input.drop.Down()) {
			    UI.input.drop.ClearEvents();
				DropStuff();
			}
			else if (UI.input.quaff.Down()) {
			    UI.input.quaff.ClearEvents();
				StartCoroutine(QuaffSomething());
			}
			else if (UI.input.read.Down()) {
			    UI.input.read.ClearEvents();
				StartCoroutine(ReadSomething());
			}
			else if (UI.input.eat.Down()) {
			    UI.input.eat.ClearEvents();
				StartCoroutine(EatSomething());
			}
			else if (UI.input.thro.Down()) {
			    UI.input.thro.ClearEvents();
				StartCoroutine(ThrowAny());
			}
			else if (UI.input.castSpell.Down()) {
			    UI.input.castSpell.ClearEvents();
				CastSomething();
			}
			else if (UI.input.zap.Down()) {
			    UI.input.zap.ClearEvents();
			    // Shift turns zap into casting.
			    if (Util.GetInputShift()) CastSomething();
			    else ZapSomething();
			}
			else if (UI.input.equip.Down()) {
			    UI.input.equip.ClearEvents();
				StartCoroutine(ChangeEquipment());
			}
			else if (UI.input.inventory.Down()) {
			    UI.input.inventory.ClearEvents();
			    if (Util.GetInputShift()) StartCoroutine(ChangeEquipment());
				else UI.ChooseInventoryAction();
			}
			else if (!string.IsNullOrEmpty(invokeCommand)) DoCommand(invokeCommand);		// This has order over control, so the creature doesn't bolt right away
			else if (isPath) going = true;
			else {
				// With no button, command or path, the axes drive the creature, and isPath is set
				// so attacks and resting below also apply to manual movement.
				creature.control = new Vector2(UI.input.GetAxisH(), UI.input.GetAxisV());
				if (!quickMovementTute && creature.control != Vector2.zero) {
					quickMovementTute = true;
					UI.ConfirmTutorial("movement");
				}
				isPath = true;
			}

			/**
				Attacks
			*/
			if (isPath) {
				// The creature looks for an enemy within 5 in the control direction. Only when
				// none is found and it is moving does it instantly pick up items within 3 that
				// pass ShouldAutoPickUp.
				Creature enemyAhead = creature.EnemyAhead(creature.control, 5f);
				if (!enemyAhead && creature.control != Vector2.zero && Inventory.AnyInRange(creature.HotSpot(), 3, f => ShouldAutoPickUp(f))) StartCoroutine(PickUp(PickUpMode.Instant));
				creature.faceEnemy = enemyAhead;
				Attack newAttack = null;
				bool enemyAttackButtons = attackCommanded || UI.input.attack.Down() || UI.input.attack.Up();
				if (enemyAhead || enemyAttackButtons) {
					float enemyDist = !enemyAhead ? 0 : creature.DistanceTo(enemyAhead);
					// Moving into an enemy attacks it only if confused, if the enemy can't be
					// seen, or if it isn't peaceful and has no passive attacks, has active
					// attacks, is chased, or the player is hallucinating. A prepared attack is
					// reused before a new one is chosen.
					if (enemyAttackButtons || creature.control != Vector2.zero && (creature.confusion.On()
						 || !CanSee(enemyAhead)
						 || !enemyAhead.peace.On() &&
						 (enemyAhead.monsterType.passiveAttacks.Length == 0 || creature.hallucination.On() || enemyAhead.monsterType.attacks.Length != 0
						 || going && newSteed == enemyAhead)))
						if (creature.controlAttackReady && creature.controlAttack != null) newAttack = creature.controlAttack;
						else if (!creature.attacking) newAttack = creature.NextAttack(enemyAhead, enemyAttackButtons);
					if (!quickAttackTute && enemyAhead && newAttack != null && creature.controlAttackItem && creature.controlAttackItem.type.category == ItemCategory.Weapon) {
						quickAttackTute = true;
						if (SkillWith(creature.controlAttackItem.type) < SkillLevel.Basic) UI.GiveTutorial("wizattack", "You are totally unskilled at attacking with " + creature.controlAttackItem.LabelYour() + ". Be careful while you \"practice\".");
					}
					if (!quickPassiveTute && enemyAhead && enemyAhead.monsterType.passiveAttacks.Length != 0 && newAttack == null) {
						quickPassiveTute = true;
						UI.GiveTutorial("passiveattack", "To attack a passive creature, " + (!UI.mobile ? "click the Attack button or press V. Or just jump over it with Space." : "tap the sword icon. Or jump over it by tapping well above it"));
					}
				}

				// A chased creature other than the one ahead is attacked directly when allowed;
				// being farther than 1.5 is passed to NextAttack as its flag.
				if (enemyAhead != newSteed && newSteed && !creature.attacking && newSteed.AllowPlayerDirectAttack()) {
					float steedDist = creature.DistanceTo(newSteed);
					newAttack = creature.NextAttack(newSteed, steedDist > 1.5f);
				}
				// An attack while walking a path ends the walk. If the chased creature refuses
				// direct attack, its mount becomes the target. If something else is ahead, the
				// chased creature is retargeted, or the attack is cancelled with a blocking
				// message for non-magic attacks.
				if (newAttack != null && going) {
					if (UI.mobile) UI.AlertObject(null, "");
					if (newSteed && newSteed != enemyAhead && !newSteed.AllowPlayerDirectAttack() && newSteed.mount) {
						enemyAhead = newSteed.mount;
						newSteed = enemyAhead;
					}
					if (newSteed != enemyAhead) {
						if (newSteed && !creature.attacking && newSteed.AllowPlayerDirectAttack()) {
							float steedDist = creature.DistanceTo(newSteed);
							newAttack = creature.NextAttack(newSteed, steedDist > 1.5f);
							if (newAttack != null) enemyAhead = newSteed;
							else UI.DoQuickMessage(newSteed.LabelThe() + " is out of range.");
						}
						else {
							if (enemyAhead && newAttack.type < AttackType.Magic) {
								if (UI.mobile) UI.AlertObject(enemyAhead.gameObject, enemyAhead.LabelX());
								else UI.DoQuickMessage(enemyAhead.LabelThe() + " is in your way.");
							}
							newAttack = null;
						}
					}
					creature.control = Vector3.zero;
					going = false;
				}
				if (newAttack != null) {
					// An unnamed non-magic attack counts as unarmed. Each warning shows once per
					// unarmed stretch, as a dialog the first time and as a quick message after
					// that, and resets once a named attack is used.
					if (newAttack.name == "" && newAttack.type < AttackType.Magic) {
						if (creature.FirstEquipped(ItemCategory.Gauntlets)) {
						    if (!glovedHandWarning) {
						        glovedHandWarning = true;
							    if (glovedHandFirstWarning) {
							        glovedHandFirstWarning = false;
								    UI.DoMessage("No Weapon", "You begin bashing monsters with your gloved hands.");
							    }
							    else UI.DoQuickMessage("You begin bashing monsters with your gloved hands.");
							}
						}
						else if (!bareHandWarning) {
						    bareHandWarning = true;
							if (bareHandFirstWarning) {
							    bareHandFirstWarning = false;
								UI.DoMessage("No Weapon", "You begin bashing monsters with your bare hands.");
							}
							else UI.DoQuickMessage("You begin bashing monsters with your bare hands.");
						}
					}
					else {
						bareHandWarning = false;
						glovedHandWarning = false;
					}
					// With a launcher, firing the equipped projectiles replaces the melee attack
					// setup.
					if (creature.controlAttackLauncher) creature.equippedProjectiles.DoAction("Fire");
					else {
						creature.controlJump = false;
						creature.controlAttack = newAttack;
						// Pressing attack this frame prepares the attack for later; otherwise
						// controlAttackNow makes it strike at once.
						creature.controlAttackReady = !attackCommanded && UI.input.attack.Down();
						creature.controlAttackTarget = enemyAhead;
						creature.controlAttackNow = !creature.controlAttackReady;
					}
					creature.control = Vector2.zero;
				}
				else {
					if (UI.input.jump.Down()) creature.controlJump = true;
					creature.controlAttackNow = false;
				}

				// AttackRoomFeatures runs only for its effect, when a commanded attack has no
				// target.
				if (!creature.controlAttackTarget && newAttack != null && attackCommanded && room.AttackRoomFeatures(creature)) {}
				// attackCommanded lasts for one frame only.
				attackCommanded = false;

				/**
					Rest
				*/
				creature.controlRest = UI.input.rest.Pressed();
				// restStart marks the press; any threat keeps resetting it, so rest begins only
				// after holding for 0.5 in safety. RestTime is started by name, which lets a
				// matching StopCoroutine string end it.
				if (UI.input.rest.Down()) restStart = Time.time;

				if (threat > 0) restStart = Time.time;
				else if (creature.controlRest) {
				    if (Time.time - restStart > 0.5f) StartCoroutine("RestTime");
				}
			}

			/**
				Update goingLine display
			*/
			if (going && UI.mobile) {
				// The line's tint moves from off to on as its squared length nears
				// goingLineMinLengthSqr (Color.Lerp clamps), and the line extends goingLineLength
				// back from the target toward the player.
				Vector3 dt = newPos - creature.HotSpot();
				goingLine.material.SetColor("_TintColor", Color.Lerp(goingLineOff, goingLineOn, dt.sqrMagnitude / goingLineMinLengthSqr));
				goingLine.gameObject.SetActive(true);
				goingLine.SetPosition(0, newPos - dt.normalized * goingLineLength);
				goingLine.SetPosition(1, newPos);
			}
			else {
				goingLine.gameObject.SetActive(false);
			}
		}
		else {
			goingLine.gameObject.SetActive(false);
		}

		/**
			Change what we are focusing on
		*/
		if (creature.control.x != 0) focus.x = Mathf.Lerp(focus.x, creature.control.x, Time.deltaTime * focusSmoothX);
		else if (creature.control.y != 0 && creature.climbZone) focus.x = Mathf.Lerp(focus.x, creature.control.x, Time.deltaTime * focusSmoothX * 0.25f);
		// Vertical focus eases toward the control only while moving vertically and otherwise back
		// to 0. It is left alone when on a climb zone with no vertical input.
		if (creature.control.y != 0 || !creature.climbZone) focus.y = Mathf.Lerp(focus.y, creature.MovingVertically() ? creature.control.y : 0, Time.deltaTime * focusSmoothY);

		// The creature is moved before the camera so the camera follows this frame's position and
		// focus.
		MovePlayerCreature();
		MoveCamera();
	}

	/// <summary>
	/// An equipped instrument is preferred over the first one in the inventory.
	/// </summary>
	public virtual void PlayMusicalInstrument() {
		Item mi = creature.EquippedMusicalInstrument();
		if (!mi) mi = creature.FirstInventoryItem(typeof(MusicalInstrument));
		if (mi) mi.DoAction("Play");
		else UI.DoQuickMessage("You have no musical instrument.");
	}

	public virtual void DoTemple() {
		if (currentSpecialWalls) StartCoroutine(currentSpecialWalls.Interact());
	}

	public virtual void ChatSomething() {
		StartCoroutine(InteractCreatures(true));
	}

	public virtual bool IsInteractableCreature(Creature c) {
		// A creature counts as interactable if it is tame, a non-peaceful shop, waz, or has an
		// interact function named.
		return c.tame.On() || c.peace.Off() && c.Shop() || c == waz || !string.IsNullOrEmpty(c.monsterType.ai.playerInteractFunction);
	}

	public static void DoBumped() {
		instance.StartBumped();
	}
	
	public virtual void StartBumped() {
		Bumped();
	}
	
	/**
		React to a push, bump, or other action
	*/
	public virtual void Bumped() {
		// Every bump interrupts the current action.
		if (going && !goingObject && currentSpecialWalls) Interrupt();
		else Interrupt();
	}

	public virtual IEnumerator InteractCreatureOrPickup(Creature c) {
		// didInteract is cleared first so only this call's steps count. Interaction is tried
		// first, then looting, then picking up, each only if the previous one did nothing.
		didInteract = false;
		yield return StartCoroutine(InteractCreature(true, c));
		if (!didInteract) {
			yield return StartCoroutine(LootContainer());
			if (!didInteract) StartCoroutine(PickUp(PickUpMode.Full));
		}
	}

}

/*
 * Advances a creature through game time and moves it through the level. UseTime takes a slice of
 * seconds and, in order, regenerates hp and mana, ages items and intrinsics, rolls chance effects
 * (telepathy, enchantment identification, fumbling, teleport, polymorph, lycanthropy, sickness,
 * strangulation) and drains nutrition, which HungerStatus maps to hunger stages; CatchUpTime feeds
 * it the gap to the player's clock. Motion is split into UpdateSmoothedMovementDirection,
 * ApplyGravity and ApplyJumping, which share control, moveDirection, moveSpeed, verticalSpeed,
 * jumpInProgress and _characterState. Death helpers record ragdoll colliders, break a body into
 * physics pieces, rot or regenerate corpses, and swap forms through BecomeMonster replacements
 * that the dungeon generates.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class Creature : MonoBehaviour {

	/// <summary>
	/// Turns to face the horizontal move side (+x when moveDirection.x is zero), then scrubs the
	/// zap-circle clip to a pose for the angle instead of playing it: speed 0 freezes it,
	/// normalizedTime = angle / 360 picks the frame and Sample applies it at once. When facing left
	/// the angle is mirrored, so 90 becomes 270 and the pose sits at 0.75 of the clip.
	/// </summary>
	public virtual void SetCastAngle(float angle) {
		zapping = true;

		faceDirection = Vector3.RotateTowards(faceDirection, new Vector3(moveDirection.x != 0 ? moveDirection.x : 1, 0, 0), rotateSpeed * Mathf.Deg2Rad * Time.deltaTime, 1000);


		if (string.IsNullOrEmpty (zapCircleAnim))
			return;
		// Wraps the angle into 0..360: -30 becomes 330 and 400 becomes 40; exactly 360 stays 360
		// and maps to the clip's end.
		while (angle < 0)
			angle += 360;
		while (angle > 360)
			angle -= 360;
		_animation.CrossFade(zapCircleAnim);
		_animation[zapCircleAnim].speed = 0;
		if (faceDirection.x < 0) {
			angle = 360 - angle;
		}
		_animation[zapCircleAnim].normalizedTime = angle / 360;
		_animation.Sample();
	}

	/// <summary>
	/// Only clears the flag; the frozen zap pose is left until another animation replaces it.
	/// </summary>
	public virtual void ClearCastAngle() {
		zapping = false;
	}

	/// <summary>
	/// A dead creature or a non-positive slice returns before anything changes, including time, so
	/// the regen, timers and random rolls below all scale with t and run once per call.
	/// </summary>
	public virtual void UseTime(float t) {

		if (IsDead () || t <= 0)
			return;
		// Base rates for monsters, and for the player while polymorphed, since the scaled rates
		// apply only to the player's original body.
		float hpPerSec = 0.2f;
		float manaPerSec = 0.2f;

		// Scale regen by level and other attributes, only for player
		// Scaling regen by player level is not very nethack, but it'd be boring otherwise
		if (this == Player.creature && Player.creature == Player.originalCreature) {
			// Example: level 5 with regeneration 0 gives (5 + 0 + 10) / 65 ≈ 0.23 hp per second;
			// at level 50 the raw 0.92 is capped to 0.8 + 0.05 per regeneration point. The
			// first-aid table is indexed by the truncated skill value.
			hpPerSec = (xpLevel + regeneration.Value() * 5 + 10) / 65.0f;
			if (hpPerSec < 0) hpPerSec = 0;
			if (hpPerSec > 0.8f + regeneration.Value() * 0.05f)
				hpPerSec = 0.8f + regeneration.Value() * 0.05f;
			hpPerSec *= Dungeon.firstAidMultiplier[(int)Player.firstAid.Value()];
			
			// Example: level 1 with magicRegeneration 0 gives 1.75 / 19 ≈ 0.09, raised to the 0.1
			// floor; from level 17 up the divisor stays at 3, so the same creature gets 0.58.
			// Levitation then quarters the rate before the wizardry table scales it.
			manaPerSec = (magicRegeneration.Value() * 1.25f + 1.75f) / Mathf.Max(3, 20 - xpLevel);
			if (manaPerSec < 0.1f) manaPerSec = 0.1f;
			if (levitation.On()) manaPerSec *= 0.25f;
			manaPerSec *= Dungeon.wizardryManaRateMultiplier[(int)Player.wizardry.Value()];
		}

		// Sleep speeds healing for every creature, not only the player, and leaves mana alone.
		if (sleep.On())
			hpPerSec *= 2.5f;

		manaPerSec *= Player.timeFakeScale;
		hpPerSec *= Player.timeFakeScale;

		// Healing only runs below the maximum; the step that reaches it clamps to hpMax and wakes
		// a resting player. The mana block does the same, so whichever fills first ends the rest.
		if (hp < hpMax) {
			hp += hpPerSec * t;
			if (hp >= hpMax) {
				hp = hpMax;
				if(IsPlayer() && Player.IsResting())
					Player.Interrupt();
			}
		}

		if (mana < manaMax) {
			mana += manaPerSec * t;
			if (mana >= manaMax) {
				mana = manaMax;
				if(IsPlayer() && Player.IsResting())
					Player.Interrupt();
			}
		}

		// The creature's own clock; the teleport, polymorph, lycanthropy and unstick schedules
		// below compare against it, and CatchUpTime compares it with the player's.
		time += t;

		// Only the player's and tame creatures' items age.
		if( IsPlayer() || ( tame.On() ) ) {
			foreach (Item item in inventory.items) {
				item.TimePasses(t);
			}
		}

		if (IsPlayer() ) {
			if (telepathy.On()) {
				// Telepathy detects at 0.25 per second when not blind and no extrinsic cause is
				// counted, otherwise at 3 per second.
				if (rnd.PerSecond(!blindness.On() && telepathy.CountExtrinsicCauses() == 0 ? 0.25f : 3, t)) {
					Player.DoDetectMonsters(20, true);
				}
			}
			float dweomeryLevel = Player.dweomery.Value();
			int dweomeryCauses = dweomery.Total();
			// Rate comes from the table row for the player's dweomery value plus 0.05 per counted
			// dweomery cause.
			float appearRate = Dungeon.dweomeryRate[(int)Player.dweomery.Value()] + 0.05f * dweomery.Total();
			if (appearRate > 0) { // because perpersecond doesn't work for zero or less than zero prob
				if (rnd.PerSecond(appearRate, t)) {
					// Choose a random unidentified item
					Item it = null;
					// The scan starts at a random slot and wraps, so with 5 items and rIndex 3 it
					// visits 3, 4, 0, 1, 2. If IdentifyBUC returns true for any visited item the
					// scan ends with nothing picked; otherwise the last eligible item in that
					// order is kept.
					int rIndex = rnd.Next(inventory.items.Length);
					for (int i = 0; i < inventory.items.Length; i++) {
						Item checkIt = inventory.items[(i + rIndex) % inventory.items.Length];
						if (checkIt.IdentifyBUC()) {
							it = null;
							break;
						}
						// Eligible: enchantment not yet known, the type can carry one, and either
						// the type is identified or it is not a ring or gem.
						if (!checkIt.enchantmentKnown && checkIt.type.enchantStyle != EnchantStyle.None)
							if (checkIt.type.identified || (checkIt.type.category != ItemCategory.Ring && checkIt.type.category != ItemCategory.Gem))
								it = checkIt;
					}
					if (it)
						it.IdentifyEnchantment();
				}
			}
		}
		
		foreach (IntrinsicState ins in intrinsic) {
			ins.TimePasses(t);
		}
		// Fumbling triggers at 0.05 per second.
		if (fumbling.On() && rnd.PerSecond(0.05f, t))
			Fumble(0);
		// Once the clock reaches nextTeleportTime a teleporting creature reschedules: the player
		// 120 plus rnd.Next(300) seconds ahead, a monster 5 seconds with teleport control or 30
		// without. Without teleportitis the time goes to infinity, so this branch stays idle until
		// something lowers it.
		if (nextTeleportTime <= time) {
			if (teleportitis.On()) {
				nextTeleportTime = (float)(time + (IsPlayer() ? 120 + rnd.Next(300) : (teleportControl.On() ? 5 : 30)));
				if (IsPlayer() || alert.On()) // just prevents charmed monster teleports
					Teleport();
			} else
				nextTeleportTime = float.PositiveInfinity;
		}
		// Same pattern for polymorph, 2 plus rnd.Next(98) seconds apart; when polymorph has ended,
		// the first due check reverts the form once and parks the schedule at infinity.
		if (nextPolymorphTime <= time) {
			if (polymorph.On()) {	
				nextPolymorphTime = (float)(time + 2 + rnd.Next(98));
				Polymorph();
			}
			else {
				Unpolymorph();
				nextPolymorphTime = float.PositiveInfinity;
			}
		}
		if (lycanthropeType != null && nextLycanthropicTime <= time) {
			// One draw both decides a player cure (values under 10 clear the lycanthropy) and sets
			// the next change, 2 + rh seconds later; e.g. rh 40 means the next change comes 42
			// seconds on. Monsters never take the cure branch, so a low draw just gives them a
			// short interval.
			int rh = rnd.Next(98);
			if (rh < 10 && IsPlayer())
				SetLycanthropy(null);
			else {
				nextLycanthropicTime = (float)(time + 2 + rh);
				if (IsPlayer() && polymorphControl.On())
					Player.DoControlledLycanthropy();
				else if (monsterType == lycanthropeType)
					Unpolymorph();
				else
					UncontrolledPolymorph();
			}
		}
		
		if (stuckTo && time >= stickReleaseTime)
			Unstick();

		// Sleepiness causes sleep spells
		if (sleepiness.On() && rnd.PerSecond(100 * 0.001f, t))
			sleep.AddTime(2 + (float)rnd.NextDouble());

		// Each hit takes a fifth of current hp at 0.2 per second, and none fires at or below a
		// quarter of hpMax; with hpMax 40 and hp 30 one hit costs 6. The message reflects hp after
		// the loss.
		if (sickness.On() && hp > hpMax * 1 / 4 && rnd.PerSecond(0.2f, t)) {
			LoseHP(hp * 0.2f, "illness");
			if (Player.CanSee(this)) {
				if (hp > hpMax / 2)
					UI.DoQuickMessage(IFeel("sick") + "!");
				else
					UI.DoQuickMessage(IFeel("very sick") + "!");
			}
		}

		// Like sickness but different causes with different messages, also prevents breathing
		if (strangulation.On() && magicalBreathing.Off() && hp > hpMax / 3 && rnd.PerSecond(0.25f, t)) {
			// Takes 30% of current hp at 0.25 per second, only above a third of hpMax and only
			// without magical breathing; the third message shows when the loss drops hp to a third
			// or less.
			LoseHP(hp * 0.3f, "strangulation");
			if (Player.CanSee(this)) {
				if (hp > hpMax / 2)
					UI.DoQuickMessage(I("find") + " it hard to breathe!");
				else if (hp > hpMax / 3)
					UI.DoQuickMessage(IAm() + " gasping for air!");
				else
					UI.DoQuickMessage(I() + " can just barely breathe now.");
			}
		}

		// Only the player's current body and tame creatures get hungry; every other creature, and
		// any form that needs no food, reports NotHungry.
		if (this == Player.creature || tame.On()) {
			if (monsterType.NeedsFood()) {
				Hunger oldHungerStatus = this.HungerStatus();
				// Drain is 1.25 per second for the player and 0.5 for pets before the digestion
				// and time scales; e.g. the player over 10 seconds with both at 1 loses 12.5
				// nutrition.
				float u = (IsPlayer() ? 1.25f : 0.5f) * t * IntrinsicDigestionMultiplier();
				u *= Player.timeFakeScale;
				nutrition -= u;
				
				hungerStatus = HungerStatus();
				// Messages and effects fire only on the step where the stage changes, so each
				// stage announces itself once per crossing.
				if (oldHungerStatus != hungerStatus) {
					if (IsPlayer()) {
						Player.Interrupt();
						switch (hungerStatus) {
							case Hunger.Satiated:
								UI.DoQuickMessage ("Your stomach relaxes slightly.");
								break;
							case Hunger.NotHungry:
								UI.DoQuickMessage ("Your stomach feels normal again.");
								break;
							case Hunger.Hungry:
								UI.GiveTutorial ("hunger",
								                 "You need to eat. Some creatures leave tasty remains. Not skeletons though.");
								UI.DoQuickMessage ("You are beginning to feel hungry.");
								break;
							case Hunger.Weak:
								UI.DoMessage ("Hungry", "You are weak from hunger.");
								break;
							case Hunger.Fainting:
								Faint ("lack of food", false);
								break;
							case Hunger.Starved:
								UI.DoQuickMessage ("You starve to death.");
								StartCoroutine (Die ("lack of food", null, Vector3.zero)); // should make sure we didn't die already, but it's ok
								break;
						}
					} else {
						// For a pet only weakness is reported (seen or heard), and reaching the
						// fainting stage ends its tameness.
						switch (hungerStatus) {
							case Hunger.Weak:
								if (Player.CanSee (this))
									UI.DoMessage (LabelThe (), LabelThe () + " is looking weak from hunger.");
								else
									UI.DoMessage(LabelThe (), "You hear " + LabelThe () + " howling.");
								break;
                            case Hunger.Fainting:
                                tame.Set(false);
                                break;
						}
					}
				} else if (hungerStatus == Hunger.Fainting && sleep.Off() && rnd.PerSecond(0.1f, t)) {
					// While the stage stays at Fainting, an awake creature keeps fainting at 0.1
					// per second.
					Faint("lack of food", true);
				}
			}
			else {
				hungerStatus = Hunger.NotHungry;
			}
		}
		else {
			hungerStatus = Hunger.NotHungry;
		}
	}

	/// <summary>
	/// Brings a creature that lagged behind the player's clock up to it in one slice; e.g. player
	/// time 105 and creature time 100 runs UseTime(5). Nothing happens without a player creature or
	/// when the creature is not behind.
	/// </summary>
	public virtual void CatchUpTime() {
		if (Player.creature && Player.creature.time > time)
			UseTime((float)(Player.creature.time - time));
	}

	// Yes, you can die from eating.  Yes, so can the player
	public virtual bool GainNutrition(float n) {
		// The stage is captured before adding. Food scales by (90 + CON) / 100, so CON 10 keeps it
		// unchanged and CON 18 gives 1.08 times. An oversatiated eater always chokes, and a
		// satiated one chokes when rnd.Next(20) exceeds CON; choking adds 50 seconds of
		// strangulation and returns false, yet the nutrition has already been added.
		Hunger oldHungerStatus = HungerStatus();
		n *= (90 + CON.Value()) / 100.0f; // NetHack food formula is more complicated.
		nutrition += n;
		if (nutrition > maxFoodStore)
			nutrition = maxFoodStore;

		if (oldHungerStatus == Hunger.Oversatiated || (oldHungerStatus == Hunger.Satiated && !(rnd.Next(20) <= CON.Value()))) {
			UI.DoQuickMessage(I("choke") + " on " + MyP() + " food.");
			strangulation.AddTime(50);
			return false;
		} else {

			hungerStatus = HungerStatus();
			if (IsPlayer() && oldHungerStatus != hungerStatus) {
				switch (hungerStatus) {
					case Hunger.Oversatiated:
						UI.DoMessage("Gluttony", "Your stomach feels about to explode.");
						break;
					case Hunger.Satiated:
						UI.DoMessage("Full", "You are full.");
						break;
					case Hunger.NotHungry:
						UI.DoQuickMessage("Your stomach feels content.");
						break;
					case Hunger.Hungry:
						UI.DoQuickMessage("You are still hungry.");
						break;
					case Hunger.Weak:
						UI.DoQuickMessage("You are still weak from hunger.");
						break;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Only the player actually sleeps, for 1 plus twice rnd.NextDouble() seconds, and is
	/// interrupted; a monster just gets the message when visible.
	/// </summary>
	public virtual void Faint(string reason, bool quick) {
		if (this == Player.creature) {
			if (quick)
				UI.DoQuickMessage("You faint from " + reason);
			else
				UI.DoMessage("Fainting", "You faint from " + reason);
			sleep.AddTime((float)(rnd.NextDouble() * 2 + 1));
			Player.Interrupt();
		} else if (Player.CanSee(this)) {
			UI.DoQuickMessage(I("faint") + " from " + reason);
		}
	}

	/// <summary>
	/// Besides adding sickness, the player's nutrition is capped at 201, one above the 200 where
	/// HungerStatus turns from Hungry to NotHungry.
	/// </summary>
	public virtual void Vomit() {
		if (Player.CanSee(this))
			UI.DoQuickMessage(I("vomit"));
		sickness.AddTime(2);
		if (this == Player.creature && nutrition > 201)
			nutrition = 201;
	}

	/// <summary>
	/// Stages by nutrition: 800+ Oversatiated, 500 to 800 Satiated, 200 to 500 NotHungry, 50 to 200
	/// Hungry, 0 to 50 Weak. Below zero the fainting floor is -100 - 10 * CON, so with CON 12
	/// anything from -220 up to 0 is Fainting and -230 is Starved.
	/// </summary>
	public virtual Hunger HungerStatus() {
		Hunger r;
		if (nutrition >= 200 && nutrition < 500)
			r = Hunger.NotHungry;
		else if (nutrition >= 800)
			r = Hunger.Oversatiated;
		else if (nutrition >= 500)
			r = Hunger.Satiated;
		else if (nutrition >= 0) 
		{
			if (nutrition >= 50) 
				r = Hunger.Hungry;
			else 
				r = Hunger.Weak;
		} 
		else 
		{
			float fainting = -100 - 10 * CON.Value();
			if (nutrition >= fainting)
				r = Hunger.Fainting;
			else
				r = Hunger.Starved;
		}
		return r;
	}

	public virtual void FreezeActiveAnimation() {
		if (_animation) {
			// A pet that is free to act keeps looping its idle clip; in every other case each
			// playing state is frozen at speed 0, except clips whose names start with "sleep" or
			// "fromdrain". The sweep object is hidden either way.
			if (tame.On() && !sleep.On() && !frozen.On() && !stuckTo && _characterState != CharacterState.Climbing && _characterState != CharacterState.Jumping && !attacking) {
				// just play the idle animation
				_animation[IdleAnim()].speed = idleAnimationSpeed;
				_animation.CrossFade(IdleAnim());
			} else {
				// don't let any active animations move
				// except for sleep animations
				// because game never gets to start them othewise
				foreach (AnimationState state in _animation) {
					if (state.enabled && state.speed != 0) {
						string clipName = state.clip.name;
						// The first-character compare is a cheap filter before StartsWith.
						if (clipName [0] == "s" [0] && clipName.StartsWith ("sleep")
						    || clipName [0] == "f" [0] && clipName.StartsWith ("fromdrain")) {
							continue;
						} else {
							state.speed = 0;
						}
					}
				}
			}
		}
		// And turn off any sheath
		if (sweep)
			sweep.SetActive(false);
	}

	// True=go through door successfully, false=hit it
	// Set justTest to test if it would be possible
	public virtual bool TryPassDoor(Door d, Vector3 newPos, bool justTest) {

		// Relies on the enum's numeric order: bypass types above Open always pass, and report only
		// when the move would carry the creature across the door's x. Openers pass an unlocked
		// door, or a locked one they have a tool for; without one, STR 18 or more breaks a door
		// that has no key type. justTest skips all changes to the door and messages, but any
		// failure still clears flee.
		if (monsterType.doorBypassType > DoorBypass.Open) {
			if (!justTest && (newPos.x < d.transform.position.x) != (this.transform.position.x < d.transform.position.x)) {
				// It's a hack to only do the message if we move partway through the door
				if (Player.CanSee(d))
					UI.DoQuickMessage(I() + " " + PluralVerb(Dungeon.doorBypassVerb[(int)monsterType.doorBypassType]) + " the door.");
			}
			return true;
		} else if (monsterType.doorBypassType == DoorBypass.Open) {
			if (!d.locked || UnlockingTool(d.keyType)) {
				if (!justTest)
					d.SetOpen(true, transform.position);
				return true;
			}// Busting doors!
			else if (STR.Value() >= 18 && string.IsNullOrEmpty(d.keyType)) {
				if (!justTest) {
					d.SetBroken(true, transform.position);
					if (Player.CanSee(this))
						UI.DoQuickMessage(I() + " busts open the door!");
				}
				return true;
			}
		}
		if (flee.On())
			flee.Set(false);
		return false;
	}

	/// <summary>
	/// A contact whose normal points mostly up (y above 0.3) records what the creature stands on.
	/// Walking into a door acts on nearbyDoor only when moving toward its side and the creature
	/// opens doors rather than bypassing them; a locked one is passed to Player.DoDoorSoon.
	/// </summary>
	public virtual void OnControllerColliderHit(ControllerColliderHit hit) {
		if (showHits)
			Debug.Log(name + " HIT " + hit.gameObject.name, hit.gameObject);
		Rigidbody body = hit.collider.attachedRigidbody;
		if (hit.normal.y > 0.3f)
			standingOnObject = hit.gameObject;
		if (hit.gameObject.tag == "Door" && nearbyDoor) {
			// You should only open it if you are facing it pretty much
			if (Mathf.Sign(moveDirection.x) == Mathf.Sign(nearbyDoor.transform.position.x - transform.position.x) 
				&& monsterType.doorBypassType <= DoorBypass.Open) {
				if (!nearbyDoor.locked) {
					nearbyDoor.SetOpen(true, transform.position);
					UI.GiveTutorialInput("closedoor", "Doors open just by walking into them. You can close them", UI.input.interact, "the door handle");
				} else {
					Player.DoDoorSoon(nearbyDoor);
				}
			}
		}
		if (body == null || body.isKinematic) {
			return;
		}
		
		Vector3 pushDir = -hit.normal;
		
		// Pushes along the contact, scaled by alignment of travel with the push; moving away gives
		// zero, so bodies are never pulled. Example: pushPower 2, mass 4, moveSpeed 3, head-on
		// adds 1.5 to the velocity.
		body.velocity += pushDir * pushPower / Mathf.Max (1, body.mass) * moveSpeed * Mathf.Max (0, Vector3.Dot (pushDir.normalized, controller.velocity.normalized));
	}
	// Movement, after Unity's platformer controller: control gives the way (x walks, y climbs, or flies), gravity pulls
	// down, a jump gives the speed that reaches jumpHeight. The player moves by its CharacterController, the others on
	// the dungeon's map (Proceed).

	public virtual void UpdateSmoothedMovementDirection (float deltaT) {
		// While propel counts down, control, climbing and facing are all skipped; when it ends
		// moveSpeed is zeroed so the push does not turn into a walk.
		if (propel > 0) { // knocked about: the push carries on for a moment
			propel -= deltaT;
			if (propel <= 0) {
				propel = 0;
				moveSpeed = 0;
			}
			return;
		}
		Vector2 c = control;
		if (c != Vector2.zero && stun.On()) { // stunned: staggers about
			// Under stun, any control is replaced by stunDirection, rerolled at a rate of once per
			// second from rnd.Next(3) - 1 on each axis; a zero roll stands still.
			if (rnd.PerSecond(1, deltaT)) stunDirection = new Vector2(rnd.Next(3) - 1, rnd.Next(3) - 1);
			c = stunDirection;
		}
		// The timeout keeps a creature that just left an edge counted as grounded for a moment, so
		// it can still walk and jump.
		bool grounded = IsGroundedWithTimeout();

		// on a ladder
		if (_characterState != CharacterState.Climbing && climbZone && climbSpeed > 0 && gravity >= 1 && levitation.Off()
		    && (c.y > 0 && climbZoneRoomAbove || c.y < 0 && !climbZoneBottom) && !jumpInProgress)
			_characterState = CharacterState.Climbing;
		// Climbing starts in a climb zone with climbSpeed, normal gravity, no levitation and no
		// jump, when pushing up with room above or down above the bottom. It ends outside the
		// zone, pushing down at the bottom, or pushing sideways at either end. Otherwise x is
		// pulled toward climbZoneX at four times the offset, clamped: 0.1 off gives 0.4, 0.5 off
		// gives 1.
		if (_characterState == CharacterState.Climbing) {
			bool atEnd = climbZoneTop || climbZoneBottom;
			if (!climbZone || c.y < 0 && climbZoneBottom || c.x != 0 && atEnd)
				_characterState = CharacterState.Idle; // off the ladder
			else {
				if (c.y > 0 && climbZoneTop && !climbZoneRoomAbove) c.y = 0; // at the top
				climbDir = c.y;
				faceDirection = new Vector3(0, 0, 1);
				moveDirection = new Vector3(Mathf.Clamp((climbZoneX - transform.position.x) * 4, -1, 1), c.y, 0);
				moveSpeed = c.y != 0 ? climbSpeed : 0;
				return;
			}
		}

		// Gravity below 1 means free flight in x and y; otherwise input only steers horizontally.
		Vector3 targetDirection = gravity < 1 ? new Vector3(c.x, c.y, 0) : new Vector3(c.x, 0, 0);
		bool isMoving = targetDirection != Vector3.zero;
		if (isMoving && rotateSpeed > 0 && c.x != 0) {
			faceDirection = Vector3.RotateTowards(faceDirection, new Vector3(c.x, 0, 0), rotateSpeed * Mathf.Deg2Rad * deltaT, 1000);
			faceDirectionTarget = Vector3.zero;
		}
		// Speed eases toward walkSpeed times the input strength capped at 1, by a Lerp factor of
		// min(1, speedSmoothing * deltaT): speedSmoothing 10 at 0.02 seconds closes 20% of the gap
		// per step. moveDirection is kept when input stops, so slowing follows the last heading.
		if (grounded || gravity < 1 || levitation.On()) {
			if (isMoving) moveDirection = targetDirection.normalized;
			float targetSpeed = isMoving ? walkSpeed * Mathf.Min(targetDirection.magnitude, 1) : 0;
			moveSpeed = Mathf.Lerp(moveSpeed, targetSpeed, Mathf.Min(1, speedSmoothing * deltaT));
			if (!jumpInProgress) _characterState = isMoving ? CharacterState.Walking : CharacterState.Idle;
		}
		else {
			// in the air: a little steering
			if (isMoving) inAirVelocity += targetDirection.normalized * deltaT * inAirControlAcceleration;
			// Any time in the air, falls included, counts as Jumping.
			_characterState = CharacterState.Jumping;
		}
	}

	/// <summary>
	/// Climbing, flying and levitating hold vertical speed at zero. The apex is flagged when the
	/// rise stops, and grounded creatures that are not rising rest at zero.
	/// </summary>
	public virtual void ApplyGravity (float deltaT) {
		if (_characterState == CharacterState.Climbing || gravity < 1 || levitation.On()) {
			verticalSpeed = 0;
			return;
		}
		if (jumpInProgress && !jumpReachedApex && verticalSpeed <= 0) jumpReachedApex = true;
		if (IsGrounded() && verticalSpeed <= 0) verticalSpeed = 0;
		else verticalSpeed -= gravity * deltaT;
	}

	// The player's jump: when the jump control was given a moment ago, on the ground or a ladder
	public virtual void ApplyJumping () {
		// Rate-limited by jumpRepeatTime; a press made up to jumpTimeout seconds earlier still
		// counts, so slightly early presses are not lost.
		if (lastJumpTime + jumpRepeatTime > Time.time) return;
		if ((IsGrounded() || _characterState == CharacterState.Climbing) && canJump && Time.time < lastJumpButtonTime + jumpTimeout)
			Jump();
	}

	public virtual void Jump () {
		if (jumpInProgress) return;
		// Launch speed from v² = 2gh reaches jumpHeight under constant gravity: height 2 with
		// gravity 20 gives about 8.94. Resetting lastJumpButtonTime to -10 uses up the press so
		// ApplyJumping cannot fire it again.
		verticalSpeed = Mathf.Sqrt(2 * jumpHeight * gravity);
		jumpInProgress = true;
		jumpReachedApex = false;
		lastJumpTime = Time.time;
		lastJumpStartHeight = transform.position.y;
		lastJumpButtonTime = -10;
		_characterState = CharacterState.Jumping;
	}

	// The player stands on what its CharacterController last met below; the others where the map has no room to fall
	public virtual bool IsGrounded () {
		// Tests the Below bit of the last move's collision flags; other creatures probe 0.05
		// below, and being in no room counts as grounded.
		if (this == Player.creature) return ((int)collisionFlags & (int)CollisionFlags.Below) != 0;
		Room room = CurrentRoom();
		return !room || room.CreatureFits(this, transform.position + new Vector3(0, -0.05f, 0)).hit;
	}

	public virtual float GetSpeed () {
		return this.moveSpeed;
	}

	public virtual bool IsJumping () {
		return _characterState == CharacterState.Jumping;
	}

	/// <summary>
	/// True only for a jump state entered by a jump started less than a quarter second ago, so
	/// falls and late jump phases return false.
	/// </summary>
	public virtual bool IsThoroughlyJumping () {
		bool retVal = _characterState == CharacterState.Jumping;
		// also be in the jump at least a little while
		if (retVal) {
			retVal &= lastJumpTime > Time.time - 0.25f;
		}
		return retVal;
	}

	public virtual Vector3 GetDirection () {
		return moveDirection;
	}

	/// <summary>
	/// Reports the given control, not actual motion.
	/// </summary>
	public virtual bool IsMoving () {
		return this.control != Vector2.zero;
	}

	public virtual bool HasJumpReachedApex () {
		return this.jumpReachedApex;
	}

	/// <summary>
	/// Ungrounded still counts for groundedTimeout seconds after lastGroundedTime.
	/// </summary>
	public virtual bool IsGroundedWithTimeout () {
		bool retVal = IsGrounded();
		
		// Do timeout too
		if (!retVal) {
			retVal = (lastGroundedTime + groundedTimeout > Time.time);
		}
		
		return retVal;
	}

	public virtual bool InRoomRange (Creature other) {
		Room m = other.CurrentRoom ();
		Room rm = CurrentRoom ();
		return m.IsDirectlyVisiblyConnectedTo (rm);
	}

	// This should be pretty much the inverse of being able to be targeted in combat.
	public virtual Creature EnemyAhead (Vector2 dir, float range) {
		// An engulfer is always the answer. Otherwise points are sampled along dir and along rays
		// turned 20 degrees each way, at 0.25, 1.25, 2.25... up to range, straight ray first; the
		// nearest creature this one would attack wins if alive, within range, less than 70 degrees
		// off dir and in a visibly connected room. Range 3 gives samples at 0.25, 1.25 and 2.25.
		Creature arg = Engulfer ();
		if (arg) {
			return arg;
		}
		if (dir == Vector2.zero) 
			dir = faceDirection;

		dir.Normalize ();
		Vector3 pt = transform.position;
		Quaternion r = Quaternion.AngleAxis (-20, Vector3.forward);
		Quaternion r2 = Quaternion.AngleAxis (+20, Vector3.forward);
		
		for (float t = 0.25f; t <= range; ++t) {
			Creature c = Dungeon.instance.CreatureNearest(pt + (Vector3)(dir*t), this, x => WillAttack(x));
			if (c && !c.IsDead() && DistanceTo(c) <= range && Vector3.Angle(dir, c.transform.position - pt) < 70 && InRoomRange(c)) {
				return c;
			}
			c = Dungeon.instance.CreatureNearest(pt + r*dir*t, this, x => WillAttack(x));
			if (c && !c.IsDead() && DistanceTo(c) <= range && Vector3.Angle(dir, c.transform.position - pt) < 70 && InRoomRange(c)) {
				return c;
			}
			c = Dungeon.instance.CreatureNearest(pt + r2*dir*t, this, x => WillAttack(x));
			if (c && !c.IsDead() && DistanceTo(c) <= range && Vector3.Angle(dir, c.transform.position - pt) < 70 && InRoomRange(c)) {
				return c;
			}
		}
		return null;
	}

	// Ragdoll-related

	static int ByDepth (RagdollInfo x, RagdollInfo y) { 
		// Null entries sort as depth 999, after every real entry.
		int xd = x == null ? 999 : x.depth; 
		int yd = y == null ? 999 : y.depth; 
		return xd.CompareTo(yd); 
	}

	/// <summary>
	/// Records each capsule collider under the animation root (shape and depth below the root),
	/// skipping the names reserved for the play-area colliders, and destroys the originals when a
	/// dungeon exists. Sorting moves skipped null slots to the end and orders the rest shallow to
	/// deep. Any non-null ragdollInfo, even empty, stops later calls.
	/// </summary>
	public virtual void ExtractRagdollColliders () {
		// Only run once per object
		if (ragdollInfo != null)
			return;

		if (!_animation)
			ragdollInfo = new RagdollInfo[0];
		else {
			Component [] comps = _animation.GetComponentsInChildren<CapsuleCollider> ();
			ragdollInfo = new RagdollInfo[comps.Length];


			if (comps.Length > 0) {
				for (int i = 0; i < ragdollInfo.Length; ++i) {
					CapsuleCollider col = comps[i] as CapsuleCollider;
					// Skip the play area capsule collider
					if (col.name == "Collider" || col.name == "VisualCollider")
						continue;
					ragdollInfo[i] = new RagdollInfo();
					ragdollInfo[i].gameObject = col.gameObject;
					ragdollInfo[i].depth = TransformDepth (_animation.transform, col.transform);
					ragdollInfo[i].radius = col.radius;
					ragdollInfo[i].height = col.height;
					ragdollInfo[i].direction = col.direction;
					ragdollInfo[i].center = col.center;

					// When switching from rigidbody to animation-controlled system, destroy the primitive colliders first
					if (Dungeon.instance)
						DestroyImmediate (col);
				}
				Array.Sort (ragdollInfo, ByDepth);
			}
		}
	}

	/// <summary>
	/// Counts parent steps from bottom up to top: top itself is 0 and a direct child 1. Reaching
	/// the scene root without meeting top returns -1.
	/// </summary>
	public virtual int TransformDepth (Transform top, Transform bottom) {
		int count = 0;
		for (; bottom != top && bottom; bottom = bottom.parent) {
			++count;
		}
		return bottom ? count : -1;
	}

	/// <summary>
	/// Sorts highest renderer top first.
	/// </summary>
	int ByDecoY (Decoration a, Decoration b) { return b.renderer.bounds.max.y.CompareTo(a.renderer.bounds.max.y); }

	/// <summary>
	/// Strips the AI, detaches every mesh renderer into a physical Decoration, then gives each, top
	/// first, a convex collider and a rigidbody. The top piece pops straight up; the rest get
	/// killforce plus jitter scaled by (n - i) / n, so with 4 pieces the second gets 3/4 and the
	/// last 1/4. The short wait after every second piece spreads the setup over frames; the
	/// detached pieces survive the final destroy.
	/// </summary>
	IEnumerator FallToPieces(Vector3 killforce) {
		Destroy (GetComponent<MonsterAI> ());
		MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
		Decoration[] decos = new Decoration[0];
		foreach (MeshRenderer mr in mrs) {
			mr.gameObject.layer = Layers.PhysicalDecoration;
			mr.transform.parent = null;
			Decoration added = mr.gameObject.AddComponent<Decoration>();
			Array.Resize (ref decos, decos.Length + 1);
			decos[decos.Length - 1] = added;
		}
		Array.Sort (decos, ByDecoY);

		int i = 0;
		while (i < decos.Length) {
			Decoration dec = decos[i];
			MeshCollider col = dec.gameObject.AddComponent<MeshCollider> ();
			col.material = Dungeon.instance.creaturePieceMaterial;
			col.convex = true; // apparently being convex actually prevents penetration better
			dec.BecomeRigidbody ();
			if (i == 0)
				dec.rigidbody.AddForce (new Vector3 (0, 3, 0), ForceMode.VelocityChange);
			else
				dec.rigidbody.AddForce ((killforce + UnityEngine.Random.onUnitSphere*1.5f) * (decos.Length - i)  / (float) decos.Length, ForceMode.VelocityChange);

			if ((i & 1) == 1)
				yield return new WaitForSeconds(0.016f);
			i++;
		}
		DestroyGameObject ();
		yield break;
	}

	public virtual void DestroyGameObject () {
		Destroy (gameObject);
	}

	/// <summary>
	/// A corpse gets one last 10-second regeneration roll; if that revives it, nothing is dropped
	/// or destroyed.
	/// </summary>
	public virtual void CorpseRotAway () {
		if (CheckRegeneration (10))
			return;
		DropAll ();
		DestroyGameObject ();
	}

	/// <summary>
	/// Needs regeneration 50 or more and rolls at 0.001 per point per second, so 60 gives 0.06 over
	/// t. Foods made from this monster type are gathered; if the first is below 0.9 freshness, all
	/// are used up before Revive, so they are gone even when it fails. True only after a revival.
	/// </summary>
	public virtual bool CheckRegeneration (float t) {
		if (regeneration.Value() >= 50 && rnd.PerSecond(0.001f * regeneration.Value(), t)) {
			Food[] foodS = new Food[0];
			foreach(Item i in inventory.items) {
				Food f = i as Food;
				if (f != null && f.FromMonster() == monsterType) {
					Array.Resize (ref foodS, foodS.Length + 1);
					foodS[foodS.Length - 1] = f;
				}
			}
			// Nethack's "shortfall" algorithm doesn't map well onto a game, since we have nutrition instead of time passing.
			if (foodS.Length > 0 && foodS[0].Freshness () < 0.9f) {
				foreach (Food f in foodS)
					f.UseUp ();
				// Be sure to check BEFORE we revive since identifyPartiallyUnknown will change.
				bool canSee = Player.CanSee(this);
				string beWholeAgain = I ("regenerate");
				if (Revive()) {
					if (canSee)
						UI.DoQuickMessage( beWholeAgain + "!");
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Eight seconds after ragdolling, every recorded rigidbody turns kinematic; the flag is set
	/// only if at least one existed, so later calls keep retrying until then.
	/// </summary>
	public virtual void SettleRagdoll() {
		if (ragdollKinematicized)
			return;
		if (ragdolledTime + 8 <= Time.time) {
			for (int i = 0; i < ragdollInfo.Length; ++i) {
				if (ragdollInfo[i] != null && ragdollInfo[i].rigidbody) {
					ragdollInfo[i].rigidbody.isKinematic = true;
					ragdollKinematicized = true;
				}
			}
		}
	}

	/// <summary>
	/// A target item takes precedence over a target creature.
	/// </summary>
	public virtual void OnDrawGizmosSelected() {
		if (Application.isPlaying) {
			Transform tr = null;
			if (targetItem) {
				Gizmos.color = Color.green;
				tr = targetItem.transform;
			}
			else if (targetCreature) {
				Gizmos.color = Color.red;
				tr = targetCreature.transform;
			}
			if (tr)
				Gizmos.DrawLine(transform.position, tr.position);
		}
	}

	/// <summary>
	/// An unknown name returns false.
	/// </summary>
	public virtual bool BecomeMonster(string name) {
		var mt = Dungeon.MonsterTypeNamed(name);
		return mt != null && BecomeMonster(mt);
	}

	/// <summary>
	/// A monster takes itself off the map first so its cell is free, then generation is tried
	/// twice, the second time with the next flag set; on failure it puts itself back. Hp keeps
	/// mostly the old fraction: old 10/20 and a new form rolled at 40/40 gives (40 + 10 * 40 / 20 *
	/// 3) / 4 = 25. Mana carries over, then the Creature overload finishes the swap.
	/// </summary>
	public virtual bool BecomeMonster(MonsterType mt) {
		if (monsterType == mt) {
			return false;
		}
		if (monsterType != null && this != Player.creature)
			Dungeon.instance.RemoveCreatureAt(transform.position, this); // monster removes self
		Creature replacement = Dungeon.instance.GenerateCreature(transform.position, mt, rnd, 
				this == Player.creature, false, false);
		if (!replacement)
			replacement = Dungeon.instance.GenerateCreature(transform.position, mt, rnd, this == Player.creature, true, false);
		if (!replacement) {
			Dungeon.instance.SetCreatureAt(transform.position, this);
			return false;
		}
		replacement.hp = (replacement.hp + hp * replacement.hpMax/hpMax * 3) / 4; // scale but mostly keep original
		replacement.manaMax = manaMax;
		replacement.mana = mana; // and cast more spells!
		BecomeMonster(replacement);
		return true;
	}

	/// <summary>
	/// No animation counts as idle; otherwise the idle clip must weigh over 0.8.
	/// </summary>
	public virtual bool MainlyIdleAnimation() {
		return _animation == null || _animation[IdleAnim()].weight > 0.8f;
	}

	/// <summary>
	/// A living creature counts as revived but is capped at half its max hp. A dead one is refused
	/// when it has a death replacement or shatters into pieces; otherwise a fresh one is generated
	/// at the floor position with two attempts, its own-type food is used up, it starts at half max
	/// hp with mana carried, and this creature's clock is set to the player's before the swap.
	/// </summary>
	public virtual bool Revive() {
		if (IsAlive()) {
			hp = Mathf.Min(hp, hpMax / 2);
			return true;
		}

		if (deathReplacement || ragdollJointType == RagdollJointType.Pieces)
			return false;

		MonsterType mt = monsterType;
		Vector3 pos = FloorPos();
		Creature replacement = Dungeon.instance.GenerateCreature(pos, mt, rnd, 
				this == Player.creature, false, false); 
		if (!replacement)
			replacement = Dungeon.instance.GenerateCreature(pos, mt, rnd, this == Player.creature, true, false);
		if (!replacement)
			return false;

		foreach (Item i in inventory.items) {
			Food f = i as Food;
			if (f && f.FromMonster() == monsterType)
				f.UseUp ();
		}

		replacement.hp = replacement.hpMax/2;
		replacement.manaMax = manaMax;
		replacement.mana = mana; // and cast more spells!
		time = Player.creature.time;
		BecomeMonster(replacement);
		return true;
	}
	
	// This copies appearance-affecting randomizations - useful for copy constructors
	public virtual void CopyRandomizationsFrom(Creature other) {
		// Copies color results slot by slot, so other needs at least as many entries, then the
		// material index, and SetRandomizations reapplies them.
		for (int j = 0; j < randomizedColors.Length; ++j) {
			randomizedColors[j].result = other.randomizedColors[j].result;
		}
		Creature cr = this;
		cr.randomMaterialIndex = other.randomMaterialIndex;
		SetRandomizations ();
	}
}

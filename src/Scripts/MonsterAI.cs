/*
 * Per-frame monster controller that decides how far a creature's simulated time may advance, then
 * steers it by setting its control vector and attack fields before stepping it forward. Update
 * deals with missing or suspended rooms and picks a time step that lets a lagging creature catch
 * up with the player's clock. It calls Think only when the creature is awake and alerted. Think
 * resolves a destination, then either steers directly within connected rooms, attacking or casting
 * where it can, or asks the room for a route; fleeing is applied last by reversing that control.
 */
using UnityEngine;
using System;

public class MonsterAI : MonoBehaviour {
	[NonSerialized]
	public Creature creature;
	/// <summary>
	/// An optional sibling component; when it is present, Think leaves the at-goal facing to it.
	/// </summary>
	private PeacefulFaceDirection pfd;
	public virtual void Awake() {
		creature = GetComponent<Creature>();
		pfd = GetComponent<PeacefulFaceDirection>();
	}
	public void Start() {
	}
	/// <summary>
	/// Sets the starting alert, sleep, peace and facing from the monster type and random rolls,
	/// with UI messages muted between PushSilence and PopSilence.
	/// </summary>
	public virtual void InitNewCreature() {
		UI.PushSilence();
		MonsterType type = creature.monsterType;
		Room room = creature.CurrentRoom();
		if (room.branch != Branch.FortLudios) {
			// Alert if a ladder is within 0.3 of the spawn; otherwise the roll must exceed 0.4 at
			// depth 5 or more (a 60% chance) or 0.8 when shallower (20%). Creatures in FortLudios
			// skip this step.
			creature.alert.Set(room.HasLadderWithin(transform.position, 0.3f) || ((creature.rnd.NextDouble() > (room.depth >= 5 ? 0.4f : 0.8f)))); // Room danger_level
		}
		// Only unalerted creatures without a rider, and with sleepResistance off, can start
		// asleep, with probability startSleepingRate.
		if (!creature.alert.On() && !creature.rider && type.ai.startSleepingRate > creature.rnd.NextDouble() && creature.sleepResistance.Off())
			creature.sleep.Set(true);
		// Types ruled by the player always start peaceful; other types start peaceful with
		// probability startPeacefulRate.
		if (type.ai.startPeacefulRate > creature.rnd.NextDouble() || type.RuledByPlayer()) {
			if (!string.IsNullOrEmpty(type.ai.hideAs)) {
				float zorder = 1.2f;
				Vector3 position = transform.position;
				position.z = zorder;
				transform.position = position;
			}
			creature.peace.Set(true);
			if (creature.rider)
				creature.rider.peace.Set(true);
		}
		if (type.ai.startFaceDirection != Vector3.zero)
			creature.FaceDirection(type.ai.startFaceDirection);
		
		UI.PopSilence();
	}
	/// <summary>
	/// Sleeping creatures never think and already alert ones always do. Otherwise the rooms must be
	/// visibly connected along x. Detection happens within 30/(2+stealth), if CanSee holds and the
	/// creature faces the player, or within 10/(1+stealth) on a 5-per-second random roll. With
	/// stealth 0 these ranges are 15 and 10; with stealth 1 they are 10 and 5.
	/// </summary>
	bool CheckAlerted(float deltaT) {
		if (creature.sleep.On())
			return false;
		if (creature.alert.On())
			return true;
		if (!(creature.CurrentRoom().IsVisiblyXConnectedTo(Player.creature.CurrentRoom())))
			return false;
		float distance = creature.DistanceTo(Player.creature);
		float see = 10.0f / (1 + Player.creature.stealth.Total());
		float smell = creature.CanSee(Player.creature) ? (30.0f / (2 + Player.creature.stealth.Total())) : 0;
		if ((distance <= smell && creature.IsFacing(Player.creature.transform.position)) || (distance <= see && creature.rnd.PerSecond(5, deltaT))) {
			creature.alert.Set(true);
			// Only hostile creatures that can rotate turn toward the player, using the x offset
			// alone.
			if (creature.peace.Off() && creature.rotateSpeed > 0)
				creature.FaceDirectionAnimated(new Vector3(Player.creature.transform.position.x - transform.position.x,0,0));
			return true;
		}
		return false;
	}
	public virtual void Log(string s) {}
	public virtual void Update() {
		if (!Player.creature || !creature.started) return;
		Room room = creature.CurrentRoom();
		if (!room) {
			if (creature.IsDead()) {
				// A dead creature outside any room is kept while its hotspot is no more than one
				// screen height below the view; after that, or for a living one, the object is
				// destroyed.
				if (Camera.main.WorldToViewportPoint(creature.HotSpot()).y >= -1) // blows off screen
					return;
			} else if (Application.isEditor)
				Debug.LogError("No Room", gameObject);
			creature.DestroyGameObject();
			return;
		}
		if (creature.IsDead()) {
			// A corpse in a suspended room rots away instead of being simulated.
			if (room.suspended) {
				creature.CorpseRotAway();
				return;
			}
		} else {
			if (room.suspended) {
				// A living creature in a suspended room catches up its time and registers as
				// suspended. A creature with a mount is not added itself, and its rider is added
				// in the rider's own room.
				creature.CatchUpTime();
				if (!creature.mount)
					room.AddSuspendedObject(creature);
				if (creature.rider)
					creature.rider.CurrentRoom().AddSuspendedObject(creature.rider);
				return;
			}
		}
		// deltaT stays 0 when the creature's clock has reached the player's, which freezes it
		// until the player's time moves on.
		float deltaT = 0;
		// Mid-action creatures run in real time so that attacks, jumps and propulsion can finish.
		if (creature.attacking || creature.IsJumping() || creature.propel != 0) {
			deltaT = Time.deltaTime;
		} else if (creature.time < 0) { // starting horde
			deltaT = Time.deltaTime;
		} else if (Player.creature.time > creature.time) { // time is behind
			// A lagging creature runs at up to twice real time but never past the player's clock.
			// E.g. a 0.016 s frame with 0.5 s of lag gives 0.032, while 0.01 s of lag gives 0.01.
			deltaT = Mathf.Min(Time.deltaTime * 2, (float) (Player.creature.time - creature.time)); // speed-up up to 200%
			creature.ClearZapAngle(-1);
		}
		
		if (creature.mount)
			creature.DoRiding(deltaT);
		
		creature.UpdateThreatRect();
		if (creature.logger != null && deltaT > 0) creature.logger.ClearLog();
		// At zero hp there is no steering, and the creature is not stepped if no time passes or
		// CheckRegeneration returns true.
		if (creature.hp <= 0) {
			creature.control = Vector2.zero;
			if (deltaT <= 0 || creature.CheckRegeneration(deltaT))
				return; // dying or about to be corpse-ized
		} else {
			if (deltaT <= 0) {
				// With no time to spend, the current animation is frozen and stepping is skipped.
				creature.FreezeActiveAnimation();
				return;
			}
			// Types that need a rider idle with their targets cleared until one is present.
			if (creature.monsterType.riderRequirement == RiderRequirement.InactiveWithout && !creature.rider) {
				creature.targetCreature = null;
				creature.targetItem = null;
				creature.control = Vector2.zero; // waiting for a rider
			} else if (CheckAlerted(deltaT)) {
				Think(room, deltaT);
			}
		}
		// Steps in slices of at most 0.1; e.g. 0.25 runs as 0.1, 0.1 and a remaining 0.05.
		for (; deltaT > 0.1f; deltaT -= 0.1f)
			creature.Proceed(0.1f);
		if (deltaT > 0)
			creature.Proceed(deltaT);
	}
	void Think(Room room, float deltaT) {
		// Faces the target creature, or the player when the creature is peaceful and has no
		// target.
		creature.faceEnemy = creature.targetCreature;
		if (!creature.faceEnemy && creature.peace.On())
			creature.faceEnemy = Player.creature;
		
		// Busy, frozen or paralysed creatures get no steering this step.
		if (creature.attacking || creature.frozen.On() || creature.paralysis.On() || creature.IsJumping() || creature.propel != 0) {
			creature.control = Vector2.zero;
			return;
		}
		// Player-ruled types keep their peace topped up: when less than 2 seconds remain, 3 are
		// added.
		if (creature.peace.TimeRemaining() < 2 && creature.monsterType.RuledByPlayer())
			creature.peace.AddTime(3);
		
		creature.DoBasicIntelligence(deltaT);
		Vector3 from = transform.position;
		// canFly here means only that climbSpeed is nonzero.
		bool canFly = creature.climbSpeed != 0;
		Room toRoom = null;
		Vector3 to = creature.targetLocation;
		bool isMoving = false;
		bool targetFriend = false;
		// Destination precedence is the target item, then the target creature, then
		// targetLocation; to starts as targetLocation.
		if (creature.targetItem) {
			if (creature.targetItem.owner)
				toRoom = creature.targetItem.owner.CurrentRoom();
			else
				toRoom = creature.targetItem.CurrentRoom();
			// stayInRoom types drop goals outside their room and fall back to the room at
			// targetLocation.
			if (creature.monsterType.ai.stayInRoom && toRoom != room) {
				toRoom = Dungeon.instance.RoomAt(creature.targetLocation);
				creature.targetItem = null;
				if (creature.targetCreature && Dungeon.instance.debugCreatureTargeting)
					Debug.Log(creature.LabelThe() + " fallback to nothing to stay in room.", this);
				creature.targetCreature = null;
			} else if (!creature.targetItem.owner) {
				to = creature.targetItem.transform.position;
			} else {
				to = creature.targetItem.owner.HotSpot();
				if (creature.targetItem.owner == creature) { // picked-up itself!
					creature.targetItem = null;
				} else {
					// An item held by another creature makes that holder the target creature.
					creature.targetCreature = creature.targetItem.owner;
					if (Dungeon.instance.debugCreatureTargeting)
						Debug.Log(creature.LabelThe() + " targets " + creature.targetCreature.LabelThe() + " to get item.", this);
				}
			}
		} else if (creature.targetCreature) {
			toRoom = creature.targetCreature.CurrentRoom();
			if (creature.monsterType.ai.stayInRoom && toRoom != room) {
				toRoom = Dungeon.instance.RoomAt(creature.targetLocation);
				if (Dungeon.instance.debugCreatureTargeting)
					Debug.Log(creature.LabelThe() + " stays in room.", this);
				creature.targetCreature = null;
			} else {
				to = creature.targetCreature.transform.position;
				// Following a friend adds a noise-driven x offset and, for creatures with gravity
				// below 1, a noise-driven lift around 1 above.
				if (creature.IsMyFriend(creature.targetCreature)) {
					targetFriend = true;
					// follow, but goof around a bit instead of standing still like a idiot
					to += new Vector3(SimplexNoise.Noise(0.345f, (float) creature.time) * 2, 
						creature.gravity >= 1 ? 0 : SimplexNoise.Noise(0.123f, (float) creature.time) * 1.5f + 1, 0); 
				}
				// A jumping target sets isMoving, which later skips the give-up-by-fleeing height
				// check.
				isMoving = creature.targetCreature.IsJumping();
			}
		} else if (creature.targetLocation != Vector3.zero)
			toRoom = Dungeon.instance.RoomAt(creature.targetLocation);
		// With no destination or no room for it, the creature stops. Types whose doorBypassType is
		// None or below steer directly only across a directly visible connection; other types need
		// any direct connection. Everything else is routed through FindConnectedRoom.
		if (to == Vector3.zero || !toRoom) {
			if (!toRoom && creature.targetLocation != Vector3.zero)
				Log("Cannot reach " + creature.targetLocation);
			creature.control = Vector2.zero;
		} else if (creature.monsterType.doorBypassType <= DoorBypass.None 
		    ? toRoom.IsDirectlyVisiblyConnectedTo(room) : toRoom.IsDirectlyConnectedTo(room)
		   ) {
			// target directly reachable
			bool fleeing = creature.flee.On();
			// toss holds the remaining distance to the goal and decides below whether the creature
			// still needs to approach.
			float toss = 0;
			bool castSpell = false;
			// Walkers that are not fleeing, flying, chasing a jumping target or tame check height.
			// If the target is between 1.25 ySize and 10 above within 20 in x, or, for creatures
			// unable to jump, more than 0.1 below within 5 in x, they flee for 2 to 4 seconds to
			// find another way.
			if (!fleeing && !canFly && !isMoving && !creature.tame.On()) {
				float deltaY = to.y - from.y;
				if (deltaY >= 0 || !creature.canJump) {
					if (Mathf.Abs(to.x - from.x) < 20 && deltaY < 10 && deltaY > creature.monsterType.ySize * 1.25f
					    || deltaY < -0.1f && Mathf.Abs(to.x - from.x) < 5) {
						UI.PushSilence();
						creature.flee.AddTime((float) (creature.rnd.NextDouble() * 2 + 2));
						UI.PopSilence();
						fleeing = true; // target a different way
					}
				}
			}
			// Fleeing from anything but a loose item sets toss to 99.9, so the approach code below
			// still moves the creature; that movement is reversed at the end.
			if (fleeing && (!creature.targetItem || creature.targetItem.owner)) { // targeting a monster: use "Flee" for "Target a different way"
				toss = 99.9f;
				creature.controlAttackNow = false;
			} else {
				bool canAttack = false;
				if (creature.targetItem) {
					toss = creature.DistanceTo(creature.targetItem);
				} else if (creature.targetCreature) {
					toss = creature.DistanceTo(creature.targetCreature);
					// Rideable targets are never attacked; they are mounted once within distance 1
					// and within 0.75 in x.
					if (creature.CanRide(creature.targetCreature)) {
						if (toss < 1)
							if (Mathf.Abs(transform.position.x - creature.targetCreature.transform.position.x) < 0.75f) {
								if (Player.CanSee(creature))
									UI.DoQuickMessage(creature.LabelThe() + " mounts " 
										+ creature.targetCreature.LabelThe());
								creature.Mount(creature.targetCreature);
								creature.targetCreature = null;
							}
						canAttack = false;
					} else if (creature.tame.On())
						canAttack = creature.WillAttack(creature.targetCreature);
					else
						canAttack = true;
				} else
					toss = creature.DistanceTo(creature.targetLocation);
				if (canAttack && creature.monsterType.attacks != null && creature.monsterType.attacks.Length > 0) {
					// attack!
					Attack attack = creature.NextAttack(creature.targetCreature, true);
					Log("attack with " + attack);
					if (attack != null) {
						// Weapon, bodily and gaze attacks need sight of the target's location, and
						// no attack starts mid-jump; these cases leave the controls untouched.
						if ((attack.type == AttackType.Weapon || attack.type == AttackType.Bodily || attack.type == AttackType.Gaze) 
						    && !creature.CanSeeLocation(creature.targetCreature) || creature.IsJumping()) {
							// out of range
						} else if (creature.controlAttackLauncher) {
							// the attack is through a launcher: rather than re-define all the launcher-attack logic, simply use the Hurl action.
							creature.FireWeapon();
						} else {
							creature.controlAttackNow = true;
							creature.controlAttackTarget = creature.targetCreature;
							creature.controlAttack = attack;
							creature.control = Vector2.zero;
						}
					} else
						creature.controlAttackNow = false;
				}
				if (!creature.controlAttackNow) {
					// When not attacking, the creature tries a spell; the fallbacks below run only
					// if that fails.
					castSpell = creature.CastSpell();
					if (!castSpell) {
						// A grounded, non-levitating creature below a levitating target throws its
						// weapon when within half its xSize horizontally. If it cannot throw, and
						// it either has a weapon or finds none to target, it flees for 6 to 9
						// seconds.
						if (creature.targetCreature && creature.targetCreature.levitation.On() && creature.gravity >= 1
						    && !creature.levitation.On()) {
							if (Mathf.Abs(creature.targetCreature.transform.position.x - transform.position.x) < creature.monsterType.xSize / 2) {
								Item weapon = creature.FirstEquipped(ItemCategory.Weapon);
								if (!creature.ThrowWeapon(weapon as Weapon, creature.targetCreature.HotSpot())) {
									if ((weapon || !creature.TryTargetItem(ItemCategory.Weapon)) && creature.flee.Off()) // throw a garbage away as a weapon isn't ready
										creature.flee.AddTime(6 + creature.rnd.Next(4));
								}
							}
						} else if (creature.mount) { // isn't getting shot (since flee turns on) and has wand
							Item wand = creature.FirstEquipped(ItemCategory.Wand);
							// A rider with a zero-enchantment wand occasionally, by a
							// PerSecond(0.5) roll, makes an attackless mount flee for 6 to 9
							// seconds.
							if (wand && wand.enchantment == 0
								&& creature.mount.flee.Off() && creature.rnd.PerSecond(0.5f, deltaT) && creature.mount.monsterType.attacks.Length == 0)
								creature.mount.flee.AddTime(6 + creature.rnd.Next(4));
						}
					}
				}
			}
			// A tame creature with gravity above 1 within 0.8 of the player stops. Attacking or
			// casting keeps the controls already set. Otherwise the creature approaches while toss
			// exceeds 0.1 or it is following a friend.
			if (creature.tame.On() && !creature.targetItem && creature.targetCreature && creature.targetCreature.IsPlayer()
			    && toss < 0.8f && creature.gravity > 1)
				creature.control = Vector2.zero;
			else if (castSpell || creature.controlAttackNow)
				{} // no control
			else if (toss > 0.1f || targetFriend) { // not near, so get near
				// The 0.1 dead zone keeps the creature from jittering around the target x.
				if (to.x < from.x - 0.1f)
					creature.control = new Vector2(-1, 0); // move left
				else if (to.x > from.x + 0.1f)
					creature.control = new Vector2(1, 0); // move right
				else
					creature.control = Vector2.zero;
				// Creatures with gravity below 1 steer y toward the item height, or toward
				// flyAttackPoint of the target's height. Their top is capped at FloorY plus 3 in a
				// passage or across rooms, and FloorY plus 6 otherwise; e.g. with the floor at 0
				// and ySize 1 in the same room, targetY is capped at 5.
				if (creature.gravity < 1) {
					float targetY = 0.1f;
					if (creature.targetItem)
						targetY = to.y;
					else if (creature.targetCreature) {
						targetY = to.y + creature.targetCreature.monsterType.ySize * creature.monsterType.ai.flyAttackPoint;
						if (targetY + creature.monsterType.ySize > room.FloorY() + (toRoom != room || room.isPassage ? 3 : 6))
							targetY = room.FloorY() + (toRoom != room || room.isPassage ? 3 : 6) - creature.monsterType.ySize;
					}
					if (targetY < from.y)
						creature.control.y = -1;
					else if (targetY > from.y)
						creature.control.y = 1;
				} else if (creature.climbZone) {
					// On a climb zone within 1 of the target's x, the creature moves vertically
					// when able, otherwise its x movement stops.
					if (Mathf.Abs(to.x - from.x) < 1) {
						if (to.y < from.y - 0.01f) // move down
							if (canFly || creature.canJump)
								creature.control.y = -1;
							else 
								creature.control.x = 0;
						else if (to.y > from.y - 0.01f) // move up
							if (canFly)
								creature.control.y = 1;
							else 
								creature.control.x = 0;
						if (!creature.climbZoneTop && creature.control.y != 0 && Mathf.Abs(to.y - from.y) > 0.1f) // don't back away if there's a jump opportunity
							creature.control.x = 0;
						else if (creature.climbZoneTop && Mathf.Abs(to.y - from.y) < 0.05f) // don't drop off the ladder once at the target
							creature.control.y = 0;
					} else {
						if (to.y > from.y) {
							if (!creature.climbZoneTop) { // don't climb the ladder since it'll just wiggle back out when moving downwards
								if (canFly) {
									creature.control.y = 1;
									creature.control.x = 0;
								}
							}
						} else {
							// Descend only when the room below is the target room and the creature
							// is not already at the zone's bottom.
							if (creature.climbZoneRoomBelow == toRoom) { // climb down
								if (!creature.climbZoneBottom && (canFly || creature.canJump)) {
									creature.control.y = -1;
									creature.control.x = 0;
								}
							} else if (creature.climbZoneTop || creature.climbZoneBottom) 
								creature.control.y = 0;
							else {
								// Otherwise y is pushed toward the room's floor height, and x
								// stops only once the creature is within 0.1 of it.
								if (Mathf.Abs(Dungeon.instance.FloorY(room) - from.y) < 0.1f)
									creature.control.x = 0;
								creature.control.y = Dungeon.instance.FloorY(room) >= from.y ? 1 : -1;
							}
						}
					}
				}
			} else {
				// At the goal, a targetLocation z above 1.1 turns the creature to face (0,0,-1),
				// unless a PeacefulFaceDirection handles facing.
				if (!pfd && creature.targetLocation.z > 1.1f)
					creature.FaceDirectionAnimated(new Vector3(0, 0, -1));
				creature.control = Vector2.zero;
			}
		} else { // target somewhere else
			// Route search ranges are 6 when hostile, 12 when peaceful and 7 when tame. Downward
			// links are allowed for climbers, or for tame creatures in rooms lighter than Dark;
			// upward links are allowed for jumpers.
			Vector2 control = room.FindConnectedRoom(toRoom, transform.position.x, !creature.tame.On() ? (!creature.peace.On() ? 6 : 12) : 7, creature.monsterType.doorBypassType > DoorBypass.None, 
			                                         (canFly || (creature.tame.On() && creature.CurrentRoom().visibility < Visibility.Dark) 
			                                          ? ConnectivityOption.AllowDownward : ConnectivityOption.None) | 
			                                         (creature.canJump ? ConnectivityOption.AllowUpward : ConnectivityOption.None) | 
			                                         ConnectivityOption.IgnorePlayer | ConnectivityOption.StrikeOutDilemmas);
			if (creature.gravity < 1) {
				creature.control = control;
				// Creatures with gravity below 1 sink when their top is more than 3 above the
				// floor.
				if (creature.control.y == 0 && transform.position.y + creature.monsterType.ySize > room.FloorY() + 3)
					creature.control.y = -1;
			} else {
				if (creature.climbZone && control.y == 0) { // climb around obstacles
					if (room.FloorY() + 0.5f < transform.position.y) { // higher than floor
						if (canFly || creature.canJump)
							control.y = -1;
					} else if (room.FloorY() > transform.position.y) { // lower than floor
						if (canFly)
							control.y = 1;
					}
				}
				if (control.y != 0 && creature.climbZone && !creature.climbZoneTop && !creature.climbZoneBottom)
					control.x = 0; // don't leave the ladder
				
				// Tame creatures climbing up stop x, and when neither they nor the room above is
				// visible to the player, they teleport there directly.
				if (creature.climbZone && control.y > 0 && creature.tame.On()) {
					control.x = 0;
					if (!Player.CanSee(creature) && creature.climbZoneRoomAbove && !Player.CanSee(creature.climbZoneRoomAbove))
						creature.TeleportTo(creature.climbZoneRoomAbove, false);
				}
				creature.control = control;
			}
			// With no route, one goal is dropped per step: the item if there is one, otherwise the
			// target creature.
			if (control == Vector2.zero) {
				if (creature.targetItem) // can't get it - give up. so icky. but i want him to hunt amulets and other cool stuff.
					creature.targetItem = null;
				else {
					if (creature.targetCreature && Dungeon.instance.debugCreatureTargeting && Player.CanSee(creature))
						Debug.Log(creature.LabelThe() + " targets nothing, no way to get to " + creature.targetCreature.LabelThe(), this);
					creature.targetCreature = null;
				}
			}
		}
		if (creature.flee.On()) { // running away
			// Fleeing reverses the chosen control, then near the ends of a climb zone runs
			// sideways away from the target instead.
			creature.control = -creature.control;
			if (creature.targetCreature) {
				if (creature.climbZoneBottom && (creature.control == new Vector2(0,-1) || creature.climbSpeed == 0)) { // getting away, jump up and down, try not to get trapped
					creature.control = new Vector2(from.x >= creature.targetCreature.transform.position.x ? 1 : -1, 0);
				} else if (creature.climbZoneTop && creature.control == new Vector2(0, 1)) {
					creature.control = new Vector2(from.x >= creature.targetCreature.transform.position.x ? 1 : -1, 0);
				} else if (creature.climbZone) { // flee in zone is only for entering & leaving
					// Inside a climb zone, while climbing or on a 5-per-second roll, the creature
					// climbs vertically away from the target.
					if (creature.IsClimbing() || creature.rnd.PerSecond(5, deltaT)) {
						if (from.y < creature.targetCreature.transform.position.y) { // target is above
							if (!creature.climbZoneBottom)
								creature.control = new Vector2(0, -1);
						} else { // target is below
							if (!creature.climbZoneTop && room.depth > 0) // don't climb out of the dungeon!
								creature.control = new Vector2(0, 1);
						}
					}
				}
			}
		}
	}
}

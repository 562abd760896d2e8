/*
 * Runs a creature's per-tick behaviour: starting and timing attacks, moving it through the
 * dungeon, picking its animation and spending its time. Proceed is the driver. It copies nothing
 * itself but calls DoAttack, which turns the control* fields into the attack* fields and a timed
 * clip. While attacking, Proceed counts attackTimeRemaining down and calls BeAttacked on the
 * target once, when the count passes attackTimePoint. BeAttacked resolves to-hit, resistance,
 * damage, effects and passive counterattacks. The zap, bow and cast methods set the zapping flag,
 * which stops Proceed from choosing a new clip until it is cleared.
 */
using UnityEngine;

public partial class Creature : MonoBehaviour, SimpleIndexable {
	
	/// <summary>
	/// Latches the control* request into the attack* fields and builds the clip name step by step.
	/// A "T" clip falls back to its plain form when the clip is missing or HaveFreeOffhand fails.
	/// Any name not ending in 'T' then gets the slot number plus "H1", so an item found at
	/// equipment index 0 turns "swing" into "swing1H1". If FindEquipmentIndex gives -1, index
	/// becomes 0 and no suffix is added. It also sets attackTimeRemaining, which Proceed counts
	/// down.
	/// </summary>
	public virtual void DoAttack() {
		Creature cr = this;
		this.attack = this.controlAttack;
		this.attackNumber = this.controlAttackNumber;
		this.attackItem = this.controlAttackItem;
		this.attackLauncher = this.controlAttackLauncher;
		
		string attackAnim = this.attack.animationName;
		
		if (this.attackItem && this.attackItem.type.category == ItemCategory.Weapon) {
			if (attackAnim == "swingT" && (this._animation["swingT"] == null || !this.HaveFreeOffhand(this.attackItem))) {
				attackAnim = "swing";
			}
			else if (attackAnim == "thrustT" && (this._animation["thrustT"] == null || !this.HaveFreeOffhand(this.attackItem))) {
				attackAnim = "thrust";
			}
			if (!string.IsNullOrEmpty(attackAnim) && attackAnim[attackAnim.Length-1] != 'T') {
				int index = this.FindEquipmentIndex(this.attackItem) + 1;
				if (index != 0) {
					int hands = 1;
					attackAnim += index + "H" + hands;
				}
			}
		}
		else if (attackAnim == string.Empty && this._animation) {
			// Reached when no weapon is used, the attack names no clip and an Animation component
			// exists.
			attackAnim = "swing1H1";
		}
		
		this.attackTarget = this.controlAttackTarget;
		this.currentAttackAnim = attackAnim;
		AnimationState animationState = null;
		if (!string.IsNullOrEmpty(attackAnim)) {
			// Adds "Up" or "Down" when the target is well above or below. A directional "swingT"
			// is first replaced, so the clip sought becomes, for example, "swing1H1Up".
			var dirSuffix = cr.AttackDirSuffix(this.attackTarget);
			if (attackAnim == "swingT" && dirSuffix != string.Empty) {
				attackAnim = "swing1H1";
			}
			this.currentAttackAnim = attackAnim + dirSuffix;
			animationState = this._animation[this.currentAttackAnim];
			// use fallback animation if something went wrong
			if (animationState == null) {
				// Fallback example: "thrust2H1Up" is missing, so "swing2H1Up" is tried. If that is
				// missing too, attackAnim has also been rewritten, so the last try is "swing2H1"
				// without the direction suffix.
				if (attackAnim.StartsWith("thrust")) {
					attackAnim = "swing" + attackAnim.Substring(6);
					this.currentAttackAnim = "swing" + this.currentAttackAnim.Substring(6);
					animationState = this._animation[this.currentAttackAnim];
				}
				else if (attackAnim.StartsWith("pound")) {
					attackAnim = "swing" + attackAnim.Substring(5);
					this.currentAttackAnim = "swing" + this.currentAttackAnim.Substring(5);
					animationState = this._animation[this.currentAttackAnim];
				}
				if (animationState == null) {
					this.currentAttackAnim = attackAnim;
					animationState = this._animation[this.currentAttackAnim];
				}
			}
		}
		
		// start the attack?
		if (this.controlAttackNow) {
			// attacking stays true only if the intrinsic speed check below passes.
			this.attacking = true;
			
			if (this.sweepMaterial) this.sweepMaterial.mainTexture = this.attackItem ? this.attackItem.type.weaponSweepTexture : null;
			
			var totalDuration = this.attack.duration;
			// When the weapon's attack differs from the monster's own attack at attackNumber, its
			// duration acts as a factor on the base one. For example, a base of 0.8 s with a
			// factor of 1.25 gives 1.0 s. A player with more than one weapon equipped has this
			// divided by the dualWieldSpeed entry for the dual-wielding skill value.
			if (this.attack.type == AttackType.Weapon && !(this.attack == monsterType.attacks[attackNumber])) {
				totalDuration = monsterType.attacks[attackNumber].duration * totalDuration;
				if (IsPlayer() && CountEquipped(ItemCategory.Weapon) > 1) {
					totalDuration /= Dungeon.dualWieldSpeed[(int)Player.dualWielding.Value()];
				}
			}
			var intrinsicSpeed = IntrinsicSpeedMultiplier();
			// A zero multiplier would make the division below infinite, so the attack is cancelled
			// instead.
			if (intrinsicSpeed == 0) {
				if (IsPlayer()) UI.DoQuickMessage("You're too burdened to fight.");
				this.attacking = false;
			}
			else {
				totalDuration /= intrinsicSpeed;
				if (IsPlayer() && this.attack.type == AttackType.Weapon) Sound.swoosh.Play(transform.position, 1.0f, 0.3f/totalDuration-0.9f);
				this.attackTimeRemaining = totalDuration;
				// The blow lands when the countdown falls below 75% of the duration, that is after
				// a quarter has passed. For 1.0 s the hit point is 0.75 and the hit comes 0.25 s
				// in.
				this.attackTimePoint = this.attackTimeRemaining*0.75f;
				if (animationState != null) {
					// Scales the clip so it ends exactly when the attack does. A 0.5 s clip over a
					// 1.0 s attack plays at speed 0.5.
					this.attackAnimationSpeed = animationState.speed = animationState.length / this.attackTimeRemaining;
					// When the attack was already readied, the held clip is neither rewound nor
					// faded in. It continues from the pose set in the branch below.
					if (!controlAttackReady) this._animation.Rewind(this.currentAttackAnim);
					this._animation.CrossFade(this.currentAttackAnim, controlAttackReady ? 0 : 0.05f);
					if (this.sweep) this.sweep.SetActive(false);
					if (this.sweepMaterial && this.sweepMaterial.mainTexture) {
						// Each attack clip may have a matching child object named "Sweep-" plus
						// the clip name. Without one, sweep stays null and no sweep is shown.
						var child = transform.Find("Sweep-"+currentAttackAnim);
						this.sweep = child ? child.gameObject : null;
					}
				}
				else if (this._animation) Debug.LogError("No anim named "+currentAttackAnim+" or "+attack.animationName+cr.AttackDirSuffix(this.attackTarget), this);
			}
		}
		else if (animationState != null) {
			// Only readying: the clip is rewound and frozen at speed 0, so the creature holds the
			// first frame until the attack is actually started.
			this.attackAnimationSpeed = animationState.speed = 0;
			this._animation.Rewind(this.currentAttackAnim);
			this._animation.CrossFade(this.currentAttackAnim);
		}
		
		if (animationState == null && !string.IsNullOrEmpty(currentAttackAnim)) {
			// Clearing the name makes the IsNullOrEmpty checks in Proceed skip the attack clip on
			// later ticks.
			Debug.LogError("No animation for = "+currentAttackAnim, this);
			this.currentAttackAnim = string.Empty;
		}
	}
	
	public virtual bool PushAround(Creature oc, float deltaT) {
		// Creatures that are climbing or jumping never take part in pushing.
		if (oc._characterState == Creature.CharacterState.Climbing || oc._characterState == Creature.CharacterState.Jumping) return false;
		if (this._characterState == Creature.CharacterState.Climbing || this._characterState == Creature.CharacterState.Jumping) return false;
		var tz = transform.position.z;
		var otz = oc.transform.position.z;
		// The pair is always resolved from the creature at the larger or equal z. That one is
		// pushed toward +z and the other toward -z, so a swapped call gives the same result.
		if (tz < otz) return oc.PushAround(this, deltaT);
		// Example: zSpeed 1 and deltaT 0.1 give a step of 0.2 each way, clamped to the z limits
		// minus half of each creature's zSize.
		float move = this.monsterType.zSpeed * deltaT * 2;
		float move2 = -move;
		float maxZ = this.CurrentRoom().isPassage ? maxCreatureZPassage : maxCreatureZ;
		maxZ -= this.monsterType.zSize/2;
		float minZ = minCreatureZ + oc.monsterType.zSize/2;
		// A creature at its limit or unable to act stays put while the other moves twice as far.
		// When both sides are blocked, move is zeroed before it is doubled, so neither moves.
		if (tz >= maxZ || paralysis.On() || frozen.On() || sleep.On()) {
			move2 *= 2; move = 0;
		}
		else if (tz + move > maxZ) move = maxZ - tz;
		if (otz <= minZ || oc.paralysis.On() || oc.frozen.On() || oc.sleep.On()) {
			move *= 2; move2 = 0;
		}
		else if (otz + move2 < minZ) move2 = minZ - otz;
		var hit1 = !Dungeon.instance.TryMoveCreatureAt(transform.position, transform.position+new Vector3(0,0,move), this   ).hit;
		var hit2 = !Dungeon.instance.TryMoveCreatureAt(oc.transform.position, oc.transform.position+new Vector3(0,0,move2), oc).hit;
		// True when at least one of the two moves went through without a hit.
		return hit1 || hit2;
	}

	public virtual void SetNewPlayerRoom(Room newRoom) {
		// Null rooms and re-entering the same room are ignored.
		if (newRoom != this.currentRoom && newRoom) {
			// Computed before currentRoom is replaced, because afterwards the old room is only
			// held in lastRoom.
			var changeSection = !MapLayer.SameSection(newRoom, this.currentRoom);
			if (this.currentRoom) this.currentRoom.PlayerExit();
			var lastRoom = this.currentRoom;
			this.currentRoom = newRoom;
			if (this.currentRoom) {
				this.currentRoom.PlayerEnter();
				Player.OnRoomChange(lastRoom, this.currentRoom);
			}
			if (changeSection) Player.OnChangeSection();
		}
	}
	
	/// <summary>
	/// Advances the creature by deltaT. It collects in restTime how much of that time it actually
	/// spent, and passes the total to UseTime at the end.
	/// </summary>
	public virtual void Proceed(float deltaT) {
		// dead
		if (hp <= 0) {
			// A dead creature returns here without calling UseTime.
			attacking = false;
			control = Vector2.zero;
			SettleRagdoll();
			return;
		}

		float restTime = 0;
		bool onlyMovingUpDown = false;
		
		// asleep?
		if (paralysis.On() || frozen.On() || sleep.On()) {
			// Time spent helpless counts as spent. For the player this holds only while no UI mode
			// is open.
			if (this != Player.creature || UI.mode == UIMode.None) restTime += deltaT;
			control = Vector2.zero;
			controlJump = false;
			controlAttackNow = false;
			controlAttackReady = false;
		}
		
		// An attack starts only from a standstill: not mid-jump, not propelled, and either ordered
		// now or readied with no movement input.
		if (!this.attacking) {
			if (!jumpInProgress && propel <= 0) {
				if (this.controlAttackNow || (this.controlAttackReady && this.control == Vector2.zero)) {
					Log ("Attack");
					DoAttack();
					// Stops here if the creature's hp dropped to 0 or below during DoAttack.
					if (hp <= 0) return;
				}
			}
			else if (logger != null) Log("jumpInProgress = "+jumpInProgress);
			// The one-shot attack order is consumed even when the attack could not start.
			controlAttackNow = false;
		}
		else {
			control = Vector2.zero;
			if (attackTarget) {
				var d = attackTarget.transform.position - transform.position;
				d.y = 0;
				// Turns toward the target at rotateSpeed degrees per second, ignoring height.
				faceDirection = Vector3.RotateTowards(faceDirection, d, rotateSpeed * Mathf.Deg2Rad * deltaT, 1000);
				faceDirectionTarget = Vector3.zero;
			}
		}

		if (controlJump) {
			// A burdened creature can jump only while its jumping ability is on.
			if (burden.Total() > 0 && jumping.Off()) {
				if (this == Player.creature) {
					UI.DoQuickMessage("You cannot jump with your heavy load.");
					Player.Interrupt();
				}
			}
			else {
				lastJumpButtonTime = Time.time;
				// Puts the last grounded time more than groundedTimeout plus 100 seconds in the
				// past.
				lastGroundedTime = Time.time - 100 - groundedTimeout;
			}
			controlJump = false;
		}
		
		UpdateSmoothedMovementDirection(deltaT);

		if (this.attacking) {
			
			// Fires on the single tick in which the countdown crosses attackTimePoint. With point
			// 0.75, remaining 0.8 and deltaT 0.1, 0.7 < 0.75 triggers the hit once.
			if ((this.attackTimeRemaining >= this.attackTimePoint) && (this.attackTimeRemaining-deltaT < this.attackTimePoint) && this.attackTarget) {
				this.attackTarget.BeAttacked(this.attack, this, attackItem, attackLauncher);
				// If the creature has no room after the blow, the tick ends early after spending
				// deltaT.
				if (!currentRoom) {
					this.attacking = false;
					UseTime(deltaT);
					return;
				}
			}
			
			this.attackTimeRemaining -= deltaT;
			if (this.attackTimeRemaining <= 0) {
				this.attacking = false;
				this.controlAttackNow = false;
				// Only the overshoot past zero is added. Remaining 0.05 with deltaT 0.1 ends at
				// -0.05 and adds 0.05.
				restTime += -this.attackTimeRemaining;
				this.attackTimeRemaining = 0;
			}
			else restTime += deltaT;
		}
			
		// mounted on something?
		if (mount) {
		}
		else {
			
			// A mounted creature skips all of the movement below.
			ApplyGravity (deltaT);

			// Main player?
			if (this == Player.creature) ApplyJumping();
			
			// calculate actual motion
			var movement = moveDirection * moveSpeed * IntrinsicSpeedMultiplier() + new Vector3(0, verticalSpeed * (_characterState != Creature.CharacterState.Jumping ? IntrinsicSpeedMultiplier() : 1), 0) + inAirVelocity;
			movement *= deltaT;
			movement.z = 0;
			
			// try to stay on the track's z position
			float targetZ = fixedZ;
			// Tame or peaceful creatures settle a third of the way from the player's z toward the
			// far limit if large (zSize >= 0.4), or toward the near limit if small. With player z
			// 0 and limit 1.5, the target is 1.0.
			if (climbZone) targetZ = fixedZ + climbZOffset;
			else if (tame.On() || peace.On()) {
				var monsterZSize = this.monsterType.zSize;
				if (monsterZSize >= 0.4f) targetZ = (Player.creature.fixedZ+2*(currentRoom.isPassage ? maxCreatureZPassage : maxCreatureZ))/3;
				else targetZ = (Player.creature.fixedZ+2*minCreatureZ)/3;
			}
			if (targetLocation != Vector3.zero && !targetItem && !targetCreature && DistanceTo(targetLocation) < 3) targetZ = targetLocation.z;
			// z is moved toward the target by at most zSpeed*deltaT per tick, with a 0.01 dead
			// band to stop jitter.
			if (this.transform.position.z > (targetZ+0.01f)) movement.z = Mathf.Max(targetZ - this.transform.position.z, -monsterType.zSpeed*deltaT);
			else if (this.transform.position.z < (targetZ-0.01f)) movement.z = Mathf.Min(targetZ - this.transform.position.z, monsterType.zSpeed*deltaT);
			
			onlyMovingUpDown = false;
			// Any movement clears standingOnObject before the move is tried.
			if (movement != Vector3.zero) {
				standingOnObject = null;
				// Move our character!
				var useDeltaT = deltaT;
				if (this.Stuck()) {
					this.GiveStuckMessage(true);
					if (IsPlayer()) Player.Interrupt();
				}
				else {
					// try moving
					var targetPos = this.transform.position + movement;
					ObstacleInfo info;
					if (this == Player.creature) {
						// Player? -- uses unity CharacterController to move.
						var oldPos = this.transform.position;
						// Cleared before Move so that only a normal set during this move counts
						// below.
						hitNormal = Vector3.zero;
						collisionFlags = controller.Move (movement);
						if (((int)collisionFlags & (int)CollisionFlags.Sides) != 0) {
							moveSpeed = 0;
							Player.DoBumped();
						}
						if (((int)collisionFlags & (int)CollisionFlags.Below) != 0) {
							if (verticalSpeed < 0) {
								// Landing faster than 15 hurts unless jumping is on: floor(-v/6),
								// so -18 costs 3 HP.
								if (verticalSpeed < -15f) {
									if (jumping.Off()) LoseHP(Mathf.FloorToInt(-verticalSpeed / 6), "falling");
									Sound.hitGround.Play(transform.position, verticalSpeed*verticalSpeed*0.01f, 0.2f);
								}
								verticalSpeed = 0;
							}
							if (climbZoneBottom && this.control.y < 0 && this.control.x == 0) Player.Interrupt();
						}
						if (verticalSpeed > 0 && ((int)collisionFlags & (int)CollisionFlags.Above) != 0) verticalSpeed = 0;
						// keep on target z
						if (!Mathf.Approximately(transform.position.z, targetZ)) {
							// Snaps z back, since the CharacterController move may drift off the
							// track.
							var pos = transform.position;
							pos.z = targetZ;
							transform.position = pos;
						}
						// avoid wall sticking
						if (hitNormal != Vector3.zero && hitNormal.y <= 0.9f) {
							// A surface whose normal has y at or below 0.9 is treated as a wall.
							// The creature is nudged out along the normal by half the move length,
							// and its speeds are zeroed.
							controller.Move( new Vector3(hitNormal.x,0,hitNormal.z)*movement.magnitude*0.5f );
							moveSpeed = 0;
							verticalSpeed = 0;
							var slidPos = transform.position;
							slidPos.z = targetZ;
							transform.position = slidPos;
						}
						// update room view if necessary
						if (oldPos == this.transform.position) useDeltaT = 0;
						// A blocked move counts no time. The room is re-resolved from the new
						// position on every move.
						var room = Dungeon.instance.RoomAt(transform.position);
						SetNewPlayerRoom(room);
						currentRoom.UpdateClimbZoneInfo(this);
					}
					else {
						// NPC?
						// try moving easy path
						info = Dungeon.instance.TryMoveCreatureAt(transform.position, targetPos, this);
						// The NPC fallback chain for a diagonal move is: drop y, then drop x, then
						// keep only y. A result that names a blocking creature is preferred, so
						// the code below can push or fight it.
						if (info.hit) {
							// maybe hit, try without y
							if (movement.x != 0 && movement.y != 0) {
								targetPos = transform.position + new Vector3(movement.x, 0, movement.z);
								info = Dungeon.instance.TryMoveCreatureAt(transform.position, targetPos, this);
								if (info.hit) {
									// still hit, try without x
									targetPos = transform.position + new Vector3(0, movement.y, movement.z);
									var withoutXInfo = Dungeon.instance.TryMoveCreatureAt(transform.position, targetPos, this);
									if (withoutXInfo.hit) {
										if (withoutXInfo.creature && !info.creature) info = withoutXInfo;
										targetPos = transform.position + new Vector3(0, movement.y, 0);
										var onlyYInfo = Dungeon.instance.TryMoveCreatureAt(transform.position, targetPos, this);
										if (onlyYInfo.hit) {
											if (onlyYInfo.creature && !info.creature) info = onlyYInfo;
											onlyMovingUpDown = true;
										}
									}
								}
								else {
									// Horizontal travel worked but vertical did not, so the
									// creature stands on something. A falling jump ends and
									// vertical speed is reset.
									if (verticalSpeed <= 0 && jumpInProgress) {
										jumpInProgress = false;
										_characterState = Creature.CharacterState.Idle;
									}
									verticalSpeed = 0;
									movement.y = 0;
								}
							}
							// maybe hit, try alternative if z != 0
							else if (movement.z != 0) {
								// With z movement, the move is retried without z and then with z
								// alone. onlyMovingUpDown ends true only when every try hits.
								if (movement.x != 0 || movement.y != 0) {
									// try without z
									targetPos = transform.position + new Vector3(movement.x, movement.y, 0);
									var withoutZInfo = Dungeon.instance.TryMoveCreatureAt(transform.position, targetPos, this);
									if (withoutZInfo.hit) {
										if (withoutZInfo.creature && !info.creature) info = withoutZInfo;
										onlyMovingUpDown = true;
									}
								}
								if (((movement.x == 0 && movement.y == 0) || onlyMovingUpDown)) {
									// try without x and y
									targetPos = transform.position + new Vector3(0, 0, movement.z);
									var onlyZInfo = Dungeon.instance.TryMoveCreatureAt(transform.position, targetPos, this);
									if (onlyZInfo.hit) {
										if (onlyZInfo.creature && !info.creature) info = onlyZInfo;
										// ok, really stuck; no path
										onlyMovingUpDown = true;
									}
									else onlyMovingUpDown = false;
								}
							}
							else onlyMovingUpDown = true;
							
							// blocked by no creature: check whether a small sideways shift would free the way
							if (onlyMovingUpDown && !info.creature) {
								// Probes sideways shifts of 0.05, 0.15 and so on while a step is
								// below sizeDiff + 0.151, trying +x before -x. With sizeDiff 0.2
								// it tries 0.05, 0.15, 0.25 and 0.35. The first free probe clears
								// onlyMovingUpDown.
								if (movement.x != 0 || movement.y > 0) {
									var sizeDiff = Mathf.Abs(monsterType.xSize - monsterType.zSize);
									if (sizeDiff > 0) {
										flee.Set(false);
										for (float step = 0.05f; step < sizeDiff + 0.151f; step += 0.1f) {
											targetPos = transform.position + new Vector3(step, 0, 0);
											var stepInfo = Dungeon.instance.TryMoveCreatureAt(transform.position, targetPos, this);
											if (!stepInfo.hit) {
												onlyMovingUpDown = false;
												break;
											}
											targetPos = transform.position + new Vector3(-step, 0, 0);
											stepInfo = Dungeon.instance.TryMoveCreatureAt(transform.position, targetPos, this);
											if (!stepInfo.hit) {
												onlyMovingUpDown = false;
												break;
											}
										}
									}
								}
							}
						}
						
						// Still blocked: the item target is dropped, and a tame creature drops a
						// creature target other than the blocker.
						if (onlyMovingUpDown) {
							if (movement.x != 0 || movement.y > 0) {
								targetItem = null;
								if (tame.On() && targetCreature && targetCreature != info.creature) {
									if (Dungeon.instance.debugCreatureTargeting) Debug.Log(LabelThe()+" can't get to "+targetCreature.LabelThe()+" because "+info+", so gives up.");
									targetCreature = null;
								}
							}
							
							// but wait -- maybe there is something to hit
							if (info.creature) {
								// A blocker that can walk is pushed aside. If pushing fails and
								// the blocker is tame but this creature is not, the blocker
								// becomes the target.
								if (info.creature.walkSpeed > 0) {
									if (!PushAround(info.creature, deltaT)) {
										if (info.creature.tame.On() && tame.Off()) {
											if (Dungeon.instance.debugCreatureTargeting) Debug.Log(LabelThe()+" can't get around "+info.creature.LabelThe()+", so fights.");
											targetCreature = info.creature;
										}
										useDeltaT = 0;
										if (verticalSpeed <= 0) jumpInProgress = false;
										verticalSpeed = 0;
										_characterState = Creature.CharacterState.Idle;
										lastGroundedTime = Time.time + 0.5f;
										if (movement.x != 0 || movement.y > 0) flee.Set(false);
									}
								}
								else if (canJump && jumping.Off() && movement.x != 0 && movement.y > -2) {
									// A blocker with no walk speed is jumped over when this
									// creature can jump, is moving in x and is not falling faster
									// than 2.
									lastJumpButtonTime = Time.time;
									lastGroundedTime = Time.time - 100 - groundedTimeout;
									Jump();
								}
								else {
									useDeltaT = 0;
									_characterState = Creature.CharacterState.Idle;
								}
							}
							else {
								// no way around, doggone
								useDeltaT = 0;
								// Holds lastGroundedTime half a second ahead, as it does after a
								// failed push.
								if (verticalSpeed <= 0) jumpInProgress = false;
								verticalSpeed = 0;
								_characterState = Creature.CharacterState.Idle;
								lastGroundedTime = Time.time + 0.5f;
								if (movement.x != 0 || movement.y > 0) flee.Set(false);
							}
						}
						else {
							// horizontal movement ok, check specials
							var specialWall = currentRoom.SpecialWallsAt(transform.position.x);
							if (specialWall) specialWall.OnMonsterMoving(this);
							else specialWallTriggerState = -1;
							currentRoom.UpdateClimbZoneInfo(this);
							if (Player.IsResting() && OnScreen() && tame.Off() && peace.Off()) Player.Interrupt();
						}
					}
				}

				// A blocked NPC or a player who did not move adds nothing here.
				restTime += useDeltaT;

			} else if (this.Stuck()) {
				this.GiveStuckMessage(onlyMovingUpDown);
				if (IsPlayer()) Player.Interrupt();
			}
		}
		
		// Clips are chosen by priority: sleep, then paralysis or freezing, then attacking or
		// readied, then idle or blocked, then jumping, walking and climbing. Zapping and being
		// stuck to something leave the current clip alone.
		if (!this.speciallyAnimated && IsAlive()) {
			if (_animation && !zapping && stuckTo == null) {
				if (sleep.On()) {
					_animation[this.SleepAnim()].speed = paralysis.On() || frozen.On() ? 0 : sleepAnimSpeed;
					_animation.CrossFade(this.SleepAnim(), 0.2f);
				}
				else if (paralysis.On() || frozen.On()) {
					_animation[paralysisAnim].speed = 0;
					_animation.CrossFade(paralysisAnim, 0.1f);
				}
				else if (attacking || (controlAttackReady && control == Vector2.zero)) {
					// The attack clip keeps its speed until it ends or stops playing. After that,
					// a readied creature falls back to the fly or idle clip.
					if (!string.IsNullOrEmpty(currentAttackAnim) && _animation.IsPlaying(currentAttackAnim) && _animation[currentAttackAnim].normalizedTime <= 1) {
						_animation[currentAttackAnim].speed = attackAnimationSpeed;
					}
					else if (levitation.On()) {
						_animation[flyAnim].speed = flyAnimationSpeed;
						_animation.CrossFade(flyAnim);
					}
					else {
						_animation[this.IdleAnim()].speed = idleAnimationSpeed;
						_animation.CrossFade(this.IdleAnim());
					}
				}
				else if (onlyMovingUpDown && _characterState != CharacterState.Climbing || _characterState == CharacterState.Idle) {
					// && binds first, so this branch covers a blocked creature that is not
					// climbing, and any idle one.
					if (levitation.On()) {
						_animation[flyAnim].speed = flyAnimationSpeed;
						_animation.CrossFade(flyAnim);
					}
					else {
						_animation[this.IdleAnim()].speed = idleAnimationSpeed;
						_animation.CrossFade(this.IdleAnim());
					}
				}
				else if (_characterState == CharacterState.Jumping) {
					// Rising faster than 2.5 shows the jump clip and falling between 2 and 5 the
					// land clip. Anything else plays the fall clip backwards, at negative speed.
					if (verticalSpeed > 2.5f) {
						_animation[jumpAnim].speed = jumpAnimationSpeed;
						_animation.CrossFade(jumpAnim);
					}
					else if (verticalSpeed < -2 && verticalSpeed > -5) {
						_animation[landAnim].speed = landAnimationSpeed;
						_animation.CrossFade(landAnim);
					}
					else {
						_animation[fallAnim].speed = -landAnimationSpeed;
						_animation.CrossFade(fallAnim);
					}
				}
				else if (_characterState == CharacterState.Walking) {
					if (gravity < 1) {
						// A tick that spent no time, such as one where the creature was blocked,
						// freezes the walk cycle at speed 0.
						_animation[flyAnim].speed = (restTime <= 0 ? 0 : moveSpeed) * walkAnimationSpeed * IntrinsicSpeedMultiplier();
						_animation.CrossFade(flyAnim);
					}
					else if (levitation.On()) {
						_animation[jumpAnim].speed = (restTime <= 0 ? 0 : moveSpeed) * walkAnimationSpeed * IntrinsicSpeedMultiplier();
						_animation.CrossFade(jumpAnim);
					}
					else {
						_animation[walkAnim].speed = (restTime <= 0 ? 0 : moveSpeed) * walkAnimationSpeed * IntrinsicSpeedMultiplier();
						_animation.CrossFade(walkAnim, 0.18f);
					}
				}
				else if (_characterState == CharacterState.Climbing) {
					if (climbDir == 0 && walkAnimationForLadderCrossing) {
						_animation[walkAnim].speed = (restTime <= 0 ? 0 : moveSpeed) * walkAnimationSpeed * IntrinsicSpeedMultiplier();
						_animation.CrossFade(walkAnim);
					}
					else if (climbDir < 0) {
						_animation[climbDownAnim].speed = (restTime <= 0 ? 0 : moveSpeed) * climbAnimationSpeed * IntrinsicSpeedMultiplier();
						_animation.CrossFade(climbDownAnim);
					}
					else {
						_animation[climbUpAnim].speed = (restTime <= 0 ? 0 : moveSpeed) * climbAnimationSpeed * IntrinsicSpeedMultiplier();
						_animation.CrossFade(climbUpAnim);
					}
				}
				
				if (this.sweep) {
					// The sweep follows the attack clip's progress t. In VertexLit the tint fades
					// in to 0.25 white at t = 0.5 and back out. Otherwise _AlphaAdd = 1 - 6t,
					// which is 1 at the start and 0 at t ≈ 0.17. The sweep is hidden and dropped
					// once the clip stops.
					if (!string.IsNullOrEmpty(currentAttackAnim) && _animation.IsPlaying(currentAttackAnim) && !controlAttackReady) {
						this.sweep.SetActive(true);
						var normalizedTime = _animation[currentAttackAnim].normalizedTime;
						if (Camera.main.actualRenderingPath == RenderingPath.VertexLit) {
							sweepMaterial.SetColor("_TintColor", normalizedTime >= 0.5 ? Color.Lerp(new Color(1, 1, 1, 0.25f), new Color(0, 0, 0, 0), (normalizedTime * 2) - 1) : Color.Lerp(new Color(0, 0, 0, 0), new Color(1, 1, 1, 0.25f), normalizedTime * 2));
						} else {
							sweepMaterial.SetFloat("_AlphaAdd", normalizedTime * -6 + 1);
						}
					}
					else {
						this.sweep.SetActive(false);
						this.sweep = null;
					}
				}
			}
		
			if (!mount) {
				var oldPos2 = this.transform.position;	// workaround for orientation rotating position!
				
				// Eases toward faceDirectionTarget at a quarter of the normal turn rate.
				if (faceDirectionTarget != Vector3.zero) faceDirection = Vector3.RotateTowards(faceDirection, faceDirectionTarget, rotateSpeed*0.25f*Mathf.Deg2Rad * deltaT, 1000);
				if (faceDirection.y != 0) {
					var fd = faceDirection;
					// A vertical component tilts the model's parent by -50 degrees per unit of y,
					// while the body turns only in the horizontal plane.
					if (_animation) _animation.transform.parent.localRotation = Quaternion.Euler(fd.y * -50f, 0, 0);
					fd.y = 0;
					if (fd != Vector3.zero) this.transform.localRotation = Quaternion.LookRotation(fd);
				}
				else if (faceDirection != Vector3.zero) {
					var rot = Quaternion.LookRotation(faceDirection);
					if (this.transform.localRotation != rot) this.transform.localRotation = rot;
				}

				if (transform.position != oldPos2) transform.position = oldPos2;
			}
		}
		
		// Touching the ground or climbing clears air velocity and ends a jump that is no longer
		// rising.
		if (IsGrounded() || (_characterState == Creature.CharacterState.Climbing)) {
			if (IsGrounded()) lastGroundedTime = Time.time;
			inAirVelocity = Vector3.zero;
			if (jumpInProgress || _characterState == Creature.CharacterState.Jumping) {
				if (verticalSpeed <= 0) {
					jumpInProgress = false;
					verticalSpeed = 0;
				}
			}
		}

		// A creature ordered to rest spends at least deltaT, even when nothing else used time.
		if (restTime == 0 && this.controlRest) restTime = deltaT;
		UseTime(restTime);
	}
	
	public virtual void SetZapSelf(int equipmentIndex) {
		this.zapping = true;
		// The wand's position among wand slots picks the clip: the first slot uses "zapself", the
		// second "zapself2", and so on.
		var abilityValue = equipmentIndex - FirstEquipmentSlotIndex(ItemCategory.Wand) + 1;
		_animation.CrossFade("zapself"+(abilityValue==1 ? string.Empty : abilityValue.ToString()));
	}
	
	/// <summary>
	/// Poses the zap clip by angle instead of playing it. The clip is frozen at speed 0, and its
	/// normalized time is set to the angle divided by 360, then sampled.
	/// </summary>
	public virtual void SetZapAngle(float angle, int equipmentIndex) {
		this.zapping = true;
		var abilityValue = equipmentIndex - FirstEquipmentSlotIndex(ItemCategory.Wand) + 1;
		_animation.CrossFade("zapcircle"+(abilityValue==1 ? string.Empty : abilityValue.ToString()));
		_animation["zapcircle"+(abilityValue==1 ? string.Empty : abilityValue.ToString())].speed = 0;
		while (angle < 0) angle += 360; while (angle > 360) angle -= 360;
		// Turns toward the x sign of moveDirection, or +x when it is 0. Facing -x mirrors the
		// angle: -90 wraps to 270, becomes 90 and gives time 0.25.
		faceDirection = Vector3.RotateTowards(faceDirection, new Vector3(moveDirection.x != 0 ? moveDirection.x : 1,0,0), rotateSpeed*Mathf.Deg2Rad * Time.deltaTime, 1000);
		if (faceDirection.x < 0) angle = 360 - angle;
		_animation["zapcircle"+(abilityValue==1 ? string.Empty : abilityValue.ToString())].normalizedTime = angle / 360;
		_animation.Sample();
	}

	public virtual void ClearZapAngle(int equipmentIndex) {
		// Clearing zapping lets Proceed choose clips again.
		this.zapping = false;
	}
	
	public virtual void SetBowAngle(float angle, int equipmentIndex) {
		this.zapping = true;
		// The turn is applied even when there is no bow clip and the method returns early.
		faceDirection = Vector3.RotateTowards(faceDirection, new Vector3(moveDirection.x != 0 ? moveDirection.x : 1,0,0), rotateSpeed*Mathf.Deg2Rad * Time.deltaTime, 1000);
		if (string.IsNullOrEmpty(bowCircleAnim)) return;
		_animation.CrossFade(bowCircleAnim);
		var weapon = equipmentSlots[equipmentIndex] as Weapon;
		if (weapon.anim) weapon.anim.CrossFade("ready");
		_animation[bowCircleAnim].speed = 0;
		while (angle < 0) angle += 360; while (angle > 360) angle -= 360;
		// An angle of exactly 360 is not wrapped, so it maps to normalized time 1.
		if (faceDirection.x < 0) angle = 360 - angle;
		_animation[bowCircleAnim].normalizedTime = angle / 360;
		_animation.Sample();
	}

	public virtual void ClearBowAngle(int equipmentIndex) {
		this.zapping = false;
		// The weapon's own animation goes back to the creature's idle clip name.
		var weapon = equipmentSlots[equipmentIndex] as Weapon;
		if (weapon.anim) weapon.anim.CrossFade(idleAnim);
	}

	public virtual void SetCastSelf() {
		this.zapping = true;
		// zapping stays set even when there is no clip to play.
		if (string.IsNullOrEmpty(zapSelfAnim)) return;
		_animation.CrossFade(zapSelfAnim);
	}

	// Takes an attack from attacker, made with weapon (shot from launcher; any of them may be null): blows may miss,
	// the attack's form may be resisted; then the damage and the attack's effect, and the passive attacks strike back.
	// True if it hit.
	public virtual bool BeAttacked(Attack attack, Creature attacker, Item weapon, Item launcher) {
		if (IsDead()) return false;
		// Uses the attacker's random stream when there is an attacker, so its rolls come from the
		// same source.
		RandomStream r = attacker ? attacker.rnd : rnd;
		// Weapon and bodily attacks are blows. Only blows roll to hit, add bonuses, have a minimum
		// damage of 1 and provoke passive attacks.
		bool blow = attack.type == AttackType.Weapon || attack.type == AttackType.Bodily;
		bool seen = Player.CanSee(this) || (attacker && Player.CanSee(attacker));
		if (attacker && attacker != this) {
			sleep.Set(false);
			alert.Set(true);
			if (attacker.IsPlayer()) GetAngry();
			if (!IsPlayer() && !targetCreature && WillAttack(attacker)) targetCreature = attacker;
		}
		// A gaze has no effect on a target that is blind or cannot see its attacker.
		if (attack.type == AttackType.Gaze && attacker && (blindness.On() || !CanSee(attacker))) return false;
		
		if (attacker && blow) {
			// Example: level 3, no to-hit or burden bonus, armour 5 and no protection give 1 + 3 +
			// 10 - 5 = 9. The blow hits only when the d(20) result is below 9, and a helpless
			// target adds 4.
			float toHitRoll = 1 + attacker.xpLevel + attacker.toHit.Value() + attacker.BurdenToHitBonus()
				+ 10 - armour.Value() - protection.Total_Protection();
			if (sleep.On() || paralysis.On() || frozen.On()) toHitRoll += 4;
			if (!string.IsNullOrEmpty(attack.toHitBonus)) toHitRoll += r.Dice(attack.toHitBonus);
			if (weapon) {
				toHitRoll += weapon.NetEnchantment();
				if (weapon.type.category == ItemCategory.Weapon) toHitRoll += attacker.SkillToHitWith(weapon.type);
			}
			if (launcher) toHitRoll += launcher.NetEnchantment();
			if (toHitRoll <= r.d(20)) {
				if (seen) UI.DoQuickMessage(attacker.I("miss(es)") + " " + Me());
				if (IsPlayer()) Player.Interrupt("the attack");
				return false;
			}
		}

		// Magic uses its own resistance check. Physical and irresistible forms can never be
		// resisted.
		bool resisted = false;
		if (attack.form == AttackForm.Magic)
			resisted = TryResistMagic(weapon, attacker);
		else if (attack.form != AttackForm.Physical && attack.form != AttackForm.Irresistable && TryResist(attack.form)) {
			resisted = true;
			string resist = attackFormResistanceDescription[(int)attack.form];
			if (seen && resist != null) UI.DoQuickMessage(I() + " " + PluralVerb(resist));
		}

		bool byPlayer = attacker && attacker.IsPlayer();
		string name = string.IsNullOrEmpty(attack.name) ? "hit" : attack.name;
		string verb = Util.Plural(name, !byPlayer);
		if (seen) {
			string what = verb.IndexOf("%you") >= 0 ? verb.Replace("%you", Me())
				: verb.IndexOf("%nyou") >= 0 ? verb.Replace("%nyou", string.Empty) : verb + " " + Me();
			UI.DoQuickMessage((attacker ? attacker.I() : weapon ? weapon.LabelThe() : "something") + " " + what);
		}

		int damage = 0;
		// Targets whose xSize*ySize*zSize is over 1.5 use the dice against large targets when such
		// dice are given. For example, 1×1×2 = 2 qualifies.
		string dice = !string.IsNullOrEmpty(attack.damageDiceVsLarge) && monsterType.xSize * monsterType.ySize * monsterType.zSize > 1.5f
			? attack.damageDiceVsLarge : attack.damageDice;
		if (!resisted && !string.IsNullOrEmpty(dice)) {
			damage = r.Dice(dice);
			if (attacker && blow) {
				damage += (int)attacker.damageBonus.Value();
				if (weapon) {
					damage += weapon.NetEnchantment();
					if (weapon.type.category == ItemCategory.Weapon) damage += attacker.SkillDamageWith(weapon.type);
				}
				// A blow that hits always does at least 1 damage, but only when dice were rolled.
				if (damage < 1) damage = 1;
			}
			// Weakness to the attack's form doubles the damage after the minimum is applied.
			if (System.Array.IndexOf(monsterType.weaknesses, attack.form) >= 0) damage *= 2;
		}
		// Skill is exercised on any hit that is not a miss, even when the form was resisted.
		if (byPlayer && blow && weapon && weapon.type.category == ItemCategory.Weapon) Player.ExerciseSkill(weapon.type);
		if (damage > 0) {
			string noun = Util.Plural(name, false).Split(' ')[0];
			string cause = attacker ? "a " + noun + " from " + attacker.LabelKiller() : weapon ? weapon.LabelA() : "a " + noun;
			// Death knockback has magnitude 2 and points away from the attacker.
			Vector3 killforce = attacker ? (transform.position - attacker.transform.position).normalized * 2 : Vector3.zero;
			LoseHP(damage, cause, attacker, killforce);
		}

		// An effectRate of 1 or more always applies the effect. Lower rates act as a chance per
		// hit.
		if (attack.effect && !resisted && IsAlive() && (attack.effectRate >= 1 || r.NextDouble() < attack.effectRate))
			attack.effect.SendMessage("ActivateEffect", weapon ? new EffectInput(attacker, string.Empty, this, weapon)
				: new EffectInput(attacker, string.Empty, this), SendMessageOptions.DontRequireReceiver);

		// Passive attacks answer blows, but not other passive attacks
		if (attacker && attacker != this && blow && System.Array.IndexOf(attacker.monsterType.passiveAttacks, attack) < 0)
			foreach (Attack passive in monsterType.passiveAttacks)
				if (attacker.IsAlive()) attacker.BeAttacked(passive, this, null, null);
		// True for every attack that was not a miss or a blocked gaze, even one that was resisted
		// or did no damage. Passive answers call BeAttacked with the defender as attacker. The
		// passive attack is then in that attacker's passiveAttacks, so the nested call does not
		// answer again.
		return true;
	}

	// The attack clips have variants against foes well above or below ("Up", "Down"); DoAttack falls back to the plain clip
	public virtual string AttackDirSuffix(Creature target) {
		if (!target) return string.Empty;
		float dy = target.HotSpot().y - HotSpot().y;
		// The threshold is half of this creature's height. With ySize 2, a target hot spot 1.5
		// higher gives "Up".
		if (dy > monsterType.ySize * 0.5f) return "Up";
		if (dy < -monsterType.ySize * 0.5f) return "Down";
		return string.Empty;
	}

	// Where an aim from "from" at target really goes: stunned anywhere, confused now and then anywhere
	public virtual Vector3 MaybeConfusedTarget(Vector3 target, Vector3 from) {
		// A stunned creature is always deflected, and a confused one on a roll of 0 from Next(5).
		if (stun.Off() && (confusion.Off() || rnd.Next(5) != 0)) return target;
		// Rotates the aim about the z axis around "from", so the distance to the aim point is
		// kept.
		return from + Quaternion.AngleAxis(rnd.Next(360), Vector3.forward) * (target - from);
	}

	// Whether the attack under way is made with the item and strikes within window seconds of now
	public virtual bool IsAttackingWith(Item item, float window) {
		// Example: window 0.1, remaining 0.8 and hit point 0.75 differ by 0.05, so this is true.
		return attacking && (attackItem == item || attackLauncher == item) && Mathf.Abs(attackTimeRemaining - attackTimePoint) <= window;
	}
}

/*
 * Holds the creature's frame-by-frame coroutines as generator state machines, where each MoveNext
 * call is one step and _state picks where to resume. One drives the start-room behaviour: idling,
 * stepping forward, backing off and jumping down to the ladder. It reads creature.startRoomMode
 * every frame, so other code switches the behaviour by writing that field. Another plays the
 * victory jump and then lifts the amulet, and a third hides the creature during a teleport and
 * restores it in timed steps. The enums at the end name the modes and states that creature code
 * branches on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Boo.Lang.Runtime;

public partial class Creature : MonoBehaviour, SimpleIndexable 
{
	// DoStartRoomBehaviour(startRoomLadderPos, alreadySelected) (Creature.Text.cs)
	internal sealed partial class StartRoomBehaviourGenerator : Boo.Lang.GenericGenerator<object>
	{
		/// <summary>
		/// These arguments are copied into each new enumerator, so every enumeration restarts the
		/// behaviour from its own setup.
		/// </summary>
		internal UnityEngine.Vector3 startRoomLadderPos;
		internal bool alreadySelected;
		internal Creature creature;

		public StartRoomBehaviourGenerator(UnityEngine.Vector3 startRoomLadderPos, bool alreadySelected, Creature self_)
		{
			this.startRoomLadderPos = startRoomLadderPos;
			this.alreadySelected = alreadySelected;
			this.creature = self_;
		}

		public override System.Collections.Generic.IEnumerator<object> GetEnumerator()
		{
			return new Creature.StartRoomBehaviourGenerator.Enumerator(startRoomLadderPos, alreadySelected, creature);
		}

		internal sealed partial class Enumerator : Boo.Lang.GenericGeneratorEnumerator<object>, System.Collections.IEnumerator
		{
			/// <summary>
			/// Per-run state kept across frames; forward and localPos are captured once at setup
			/// and reused on every step.
			/// </summary>
			internal UnityEngine.Vector3 forward;
			internal UnityEngine.Vector3 localPos;
			internal string idle;
			internal UnityEngine.Vector3 pos;
			internal Creature.StartRoomMode mode;
			internal float arc;
			internal UnityEngine.Vector3 ladderPos;
			internal UnityEngine.Vector3 position;
			internal UnityEngine.Quaternion petFace;
			internal UnityEngine.Vector3 startRoomLadderPos;
			internal bool alreadySelected;
			internal Creature creature;

			public Enumerator(UnityEngine.Vector3 startRoomLadderPos, bool alreadySelected, Creature self_)
			{
				this.startRoomLadderPos = startRoomLadderPos;
				this.alreadySelected = alreadySelected;
				this.creature = self_;
			}

			public override bool MoveNext()
			{
				// State 1 means finished and 2 and 3 resume the per-frame loop; any other value,
				// including the initial one, runs the one-time setup first.
				switch (_state)
				{
				case 1:
					return false;
				case 2:
				case 3:
					break;
				default:
					// Setup stops current animations and plays idle, then picks the starting mode:
					// an already selected creature steps up to forwardness 1, and others wait.
					creature.noSweeps = true;
					creature.ProcessAnimations();
					creature._animation.Stop();
					creature._animation[creature.IdleAnim()].speed = creature.idleAnimationSpeed;
					creature._animation.CrossFade(creature.IdleAnim());
					creature.startRoomMode = (alreadySelected ? Creature.StartRoomMode.StepUp : Creature.StartRoomMode.Wait);
					if (!UI.mobile)
					{
						// On desktop the creature starts at forwardness -2.1 to -3.6, which is
						// 1.47 to 2.52 units behind its spot at 0.7 per unit, and walks in under
						// Wait; on mobile it starts on its spot.
						creature.startRoomForwardness = -2.1f - UnityEngine.Random.value * 1.5f;
					}
					else
					{
						creature.startRoomForwardness = 0f;
					}
					if (alreadySelected)
					{
						creature.startRoomForwardness = 1f;
					}
					forward = creature.transform.forward;
					localPos = creature.transform.localPosition;
					idle = creature.IdleAnim();
					// On desktop the staff idle replaces the normal idle whenever the animation
					// component has that clip.
					if (!UI.mobile && creature._animation["idlestaff"]!=null)
					{
						idle = "idlestaff";
					}
					break;
				}
				// Ends the loop once the creature has been destroyed; otherwise the loop runs for
				// as long as the owner keeps iterating.
				if (!creature)
				{
					YieldDefault(1);
					return false;
				}
				// The base point is recomputed every frame from the captured local position, so it
				// follows the parent if the parent moves.
				pos = creature.transform.parent.TransformPoint(localPos);
				mode = creature.startRoomMode;
				// Forwardness 0 is the home spot and 1 is 0.7 units ahead along the captured
				// forward; each mode moves it at its own rate per second.
				if (mode == Creature.StartRoomMode.StepUp)
				{
					if (creature.startRoomForwardness < 1f)
					{
						creature._animation[creature.walkAnim].speed = 0.5f;
						creature.startRoomForwardness += UnityEngine.Time.deltaTime * 2f;
						creature._animation.CrossFade(creature.walkAnim);
					}
					else
					{
						creature.startRoomForwardness = 1f;
						creature._animation.CrossFade(idle);
					}
				}
				else if (mode == Creature.StartRoomMode.Wait)
				{
					// Wait returns to 0 from either side: it backs up slowly at 1 per second from
					// in front, or walks in at 4 per second from behind, clamping so it does not
					// overshoot 0.
					if (creature.startRoomForwardness > 0f)
					{
						creature._animation[creature.walkAnim].speed = -0.25f;
						creature.startRoomForwardness -= UnityEngine.Time.deltaTime;
						if (creature.startRoomForwardness < 0f)
						{
							creature.startRoomForwardness = 0f;
						}
						creature._animation.CrossFade(creature.walkAnim);
					}
					else if (creature.startRoomForwardness < 0f)
					{
						creature._animation[creature.walkAnim].speed = 1.1f;
						creature.startRoomForwardness += UnityEngine.Time.deltaTime * 4f;
						if (creature.startRoomForwardness > 0f)
						{
							creature.startRoomForwardness = 0f;
						}
						creature._animation.CrossFade(creature.walkAnim);
					}
					else
					{
						creature._animation.CrossFade(idle);
					}
				}
				else if (mode == Creature.StartRoomMode.WalkAway)
				{
					// WalkAway keeps decreasing with no floor, so the creature keeps backing away
					// in a straight line.
					creature._animation[creature.walkAnim].speed = -0.5f;
					creature.startRoomForwardness -= UnityEngine.Time.deltaTime * 2f;
					creature._animation.CrossFade(creature.walkAnim);
				}
				else if (mode == Creature.StartRoomMode.GoDownStairs || mode == Creature.StartRoomMode.PetGoDownStairs)
				{
					creature.startRoomForwardness += UnityEngine.Time.deltaTime * 2f;
					creature._animation.CrossFade(creature.jumpAnim);
					// The height bonus 2.5*(0.36-arc²) is zero at forwardness 1 and 2.2 and peaks
					// at 0.9 when forwardness is 1.6.
					arc = creature.startRoomForwardness - 1f - 0.6f;
					ladderPos = startRoomLadderPos;
					if (creature.startRoomMode == Creature.StartRoomMode.PetGoDownStairs)
					{
						ladderPos += Creature.petStartOffset;
					}
					// The Hermite parameter is (forwardness-1)*0.8, so it runs from the stepped-up
					// spot at forwardness 1 to the ladder point at 2.25; the position is set here
					// and the shared positioning below is skipped.
					position = Easing.Hermite(pos + forward * 0.7f, creature.transform.parent.TransformPoint(ladderPos), (creature.startRoomForwardness - 1f) * 0.8f);
					position.y += 2.5f * (0.36f - arc * arc);
					creature.transform.position = position;
					if (creature.startRoomMode == Creature.StartRoomMode.PetGoDownStairs)
					{
						// The pet turns along x toward the side where the room below has a path,
						// at 200 degrees per second; other creatures turn to face +z.
						petFace = UnityEngine.Quaternion.LookRotation(new UnityEngine.Vector3(Dungeon.instance.startRoomBelow.HasPathLeft() ? -1f : 1f, 0f, 0f));
						creature.transform.rotation = UnityEngine.Quaternion.RotateTowards(creature.transform.rotation, petFace, UnityEngine.Time.deltaTime * 200f);
					}
					else
					{
						creature.transform.rotation = UnityEngine.Quaternion.RotateTowards(creature.transform.rotation, UnityEngine.Quaternion.LookRotation(new UnityEngine.Vector3(0f, 0f, 1f)), UnityEngine.Time.deltaTime * 200f);
					}
					return YieldDefault(2);
				}
				// Outside 0..1 the offset is linear, so the behind-start and walk-away distances
				// scale directly; inside that range it is eased between 0 and 0.7.
				if (!(creature.startRoomForwardness >= 0f) || !(creature.startRoomForwardness <= 1f))
				{
					creature.transform.position = pos + forward * creature.startRoomForwardness * 0.7f;
				}
				else
				{
					creature.transform.position = pos + forward * Easing.InOutQuad(0, 0.7f, creature.startRoomForwardness);
				}
				return YieldDefault(3);
			}
		}
	}

	/// <summary>
	/// Victory animation: the creature jumps and turns to face 180 degrees, then its amulet is
	/// lifted, glowing and drifting, until t reaches 20.
	/// </summary>
	[System.Serializable]
	internal sealed class VictorySequence : Boo.Lang.GenericGenerator<object>
	{
		[System.Serializable]
		internal sealed class VictorySequenceEnumerator
			: Boo.Lang.GenericGeneratorEnumerator<object>, System.Collections.IEnumerator
		{
			internal UnityEngine.Vector3 from;

			internal UnityEngine.Quaternion fromRot;

			internal UnityEngine.Quaternion toRot;

			/// <summary>
			/// riseSpeed and floatSpeed scale how fast t advances per second in the jump phase and
			/// the float phase.
			/// </summary>
			internal float riseSpeed;

			internal float floatSpeed;

			internal float t;

			internal Item amulet;

			internal UnityEngine.GameObject amuletVisual;

			internal UnityEngine.Light pointLight;
			
			internal UnityEngine.Rigidbody[] rigidBodies;

			internal UnityEngine.Rigidbody body;

			internal float blast;

			internal int index;

			internal UnityEngine.Rigidbody[] bodies;

			internal int count;
			
			internal Creature self_;

			public VictorySequenceEnumerator(Creature self_)
			{
				this.self_ = self_;
			}

			public override bool MoveNext()
			{
				// State 2 is the jump phase until t reaches 1, then the one-time amulet setup;
				// state 3 is the float phase, state 1 is finished, and any other value starts the
				// jump.
				switch (_state)
				{
				case 1:
					return false;
				case 2:
					if (t < 1f)
					{
						t += Time.deltaTime * riseSpeed;
						return Rise();
					}
					// The amulet setup runs once after the jump; with no such item the sequence
					// ends at the check below.
					amulet = self_.FirstInventoryItem(Dungeon.ItemTypeNamed("Amulet of Zaw", ItemCategory.Amulet));
					amuletVisual = (GameObject)UnityEngine.Object.Instantiate(Dungeon.instance.winAmuletParticles);
					if ((bool)amulet)
					{
						// The particles are parented under the amulet's point light child and
						// centred on it; their light is kept so its intensity can grow.
						amuletVisual.transform.parent = Util.FindRecursively(amulet.transform, "Point light");
						amuletVisual.transform.localPosition = Vector3.zero;
						pointLight = amuletVisual.GetComponentInChildren<Light>();
						if (!amulet.equipped)
						{
							// An unequipped amulet is placed 2 units above the creature and
							// activated so it can be shown rising.
							amulet.transform.position = self_.transform.position + new Vector3(0f, 2f, 0f);
							amulet.SetActive(true);
						}
						rigidBodies = amulet.gameObject.GetComponentsInChildren<Rigidbody>(true);
						index = 0;
						bodies = rigidBodies;
						count = bodies.Length;
						while (index < count)
						{
							body = bodies[index];
							// The bodies are made kinematic so physics does not fight the position
							// that is written every frame.
							body.isKinematic = true;
							index++;
						}
						from = amulet.transform.position;
						// t restarts at 0 for the float phase.
						t = 0f;
					}
					break;
				case 3:
					t += Time.deltaTime * floatSpeed;
					break;
				default:
					from = self_.transform.position;
					fromRot = self_.transform.rotation;
					toRot = Quaternion.Euler(0f, 180f, 0f);
					if ((bool)self_._animation)
					{
						self_._animation.Stop();
						self_._animation[self_.IdleAnim()].speed = self_.idleAnimationSpeed;
						self_._animation.Play(self_.jumpAnim);
					}
					riseSpeed = 1.5f;
					floatSpeed = 0.7f;
					t = 0f;
					return Rise();
				}
				// While floating, the amulet rises t units from where it started, with noise drift
				// whose scale grows to 2 by t=1 and then stays there; at floatSpeed 0.7, reaching
				// t=20 takes about 28.6 seconds.
				if (!(t >= 20f) && (bool)amulet)
				{
					blast = Mathf.Lerp(0f, 2f, t);
					amulet.transform.position = from + new Vector3((float)(SimplexNoise.Noise(from, Time.time / 3f) * blast), t, (float)(SimplexNoise.Noise(from, Time.time / 3f + 100f) * blast));
					// The light intensity grows linearly and reaches 14 at t=20.
					pointLight.intensity = t * 0.7f;
					return YieldDefault(3);
				}
				YieldDefault(1);
				return false;
			}

			private bool Rise()
			{
				if (t > 1f)
				{
					t = 1f;
				}
				// The height follows two square-root curves: 9 at t=0, 12 at t=0.5 and 10 at t=1;
				// depth moves from 0.5 to 3 while x is kept.
				from.y = ((!(t <= 0.5f)) ? (10f + 2f * Mathf.Sqrt(2f - t * 2f)) : (9f + 3f * Mathf.Sqrt(t * 2f)));
				from.z = Mathf.Lerp(0.5f, 3f, t);
				self_.transform.position = from;
				self_.transform.rotation = Quaternion.Lerp(fromRot, toRot, t);
				// Past the jump's peak, the jump clip crossfades to idle.
				if ((bool)self_._animation && t > 0.5f)
				{
					self_._animation.CrossFade(self_.idleAnim);
				}
				return YieldDefault(2);
			}
		}

		internal Creature self_;

		public VictorySequence(Creature self_)
		{
			this.self_ = self_;
		}

		public override System.Collections.Generic.IEnumerator<object> GetEnumerator()
		{
			return new Creature.VictorySequence.VictorySequenceEnumerator(self_);
		}
	}

	/// <summary>
	/// Teleport effect: hides the creature and spawns departure and arrival particles. After 0.3,
	/// 0.4, 0.05 and 1 seconds it updates the rooms, shows the creature again, clears the flags and
	/// destroys the particles.
	/// </summary>
	[System.Serializable]
	internal sealed class TeleportVisual
		: Boo.Lang.GenericGenerator<UnityEngine.WaitForSeconds>
	{
		[System.Serializable]
		internal sealed class TeleportVisualEnumerator
			: Boo.Lang.GenericGeneratorEnumerator<UnityEngine.WaitForSeconds>, System.Collections.IEnumerator
		{
			internal UnityEngine.Renderer[] renderers;

			internal bool[] wasActive;

			internal int i;

			internal GameObject p1;

			internal GameObject p2;

			internal Vector3 from;

			internal bool suspends;

			internal Creature self_;

			public TeleportVisualEnumerator(Vector3 from, bool suspends, Creature self_)
			{
				this.from = from;
				this.suspends = suspends;
				this.self_ = self_;
			}

			public override bool MoveNext()
			{
				switch (_state)
				{
				default:
					// doingTeleportVisual blocks overlapping runs; a start made while one run is
					// active yields nothing.
					if (self_.doingTeleportVisual)
					{
						return false;
					}
					self_.doingTeleportVisual = true;
					if (self_.IsPlayer())
					{
						UI.AddActiveVisualEffect();
					}
					renderers = self_.GetComponentsInChildren<Renderer>(true);
					wasActive = new bool[renderers.Length];
					i = 0;
					while (i < renderers.Length)
					{
						// Each renderer's own active flag is saved, so only the objects that were
						// showing are re-enabled later.
						wasActive[i] = renderers[i].gameObject.activeSelf;
						renderers[i].gameObject.SetActive(false);
						i++;
					}
					p1 = (GameObject)UnityEngine.Object.Instantiate(Dungeon.instance.teleportOutVisual, from, Quaternion.identity);
					p2 = (GameObject)UnityEngine.Object.Instantiate(Dungeon.instance.teleportInVisual, self_.HotSpot(), Quaternion.identity);
					return Yield(2, new WaitForSeconds(0.3f));
				case 1:
					return false;
				case 2:
					// After the first delay the camera is released, the departure room's connected
					// rooms are suspended when asked, and the player enters the new room.
					if (self_.IsPlayer())
					{
						Player.freezeCamera = false;
					}
					if (suspends)
					{
						Dungeon.instance.RoomAt(from).SuspendConnected();
					}
					if (self_.IsPlayer())
					{
						self_.currentRoom.PlayerEnter();
					}
					return Yield(3, new WaitForSeconds(0.4f));
				case 3:
					i = 0;
					while (i < renderers.Length)
					{
						// A renderer is re-enabled only if it was active, still exists and still
						// sits under a Creature, so objects detached in the meantime stay hidden.
						if (wasActive[i] && (bool)renderers[i]
						    && (bool)Util.GetComponentInParent(renderers[i].transform, typeof(Creature)))
						{
							renderers[i].gameObject.SetActive(true);
						}
						i++;
					}
					return Yield(4, new WaitForSeconds(0.05f));
				case 4:
					if (self_.IsPlayer())
					{
						UI.RemoveActiveVisualEffect();
					}
					// The flags clear before the last wait, so another teleport may start while
					// these particles are still alive.
					self_.doingTeleportVisual = false;
					return Yield(5, new WaitForSeconds(1f));
				case 5:
					UnityEngine.Object.Destroy(p1);
					UnityEngine.Object.Destroy(p2);
					YieldDefault(1);
					return false;
				}
			}
		}

		internal Vector3 from;

		internal bool suspends;

		internal Creature self_;

		public TeleportVisual(Vector3 from, bool suspends, Creature self_)
		{
			this.from = from;
			this.suspends = suspends;
			this.self_ = self_;
		}

		public override System.Collections.Generic.IEnumerator<WaitForSeconds> GetEnumerator()
		{
			return new Creature.TeleportVisual.TeleportVisualEnumerator(from, suspends, self_);
		}
	}

	[System.Serializable]
	public enum CharacterState
	{
		Idle = 0,
		Walking = 1,
		Climbing = 2,
		Jumping = 4,
	}

	/// <summary>
	/// The start-room behaviour reads these modes every frame; other code steers it by changing the
	/// creature's startRoomMode.
	/// </summary>
	[System.Serializable]
	public enum StartRoomMode
	{
		Wait = 0,
		StepUp = 1,
		WalkAway = 2,
		GoDownStairs = 3,
		PetGoDownStairs = 4,
	}

	[System.Serializable]
	public enum SpecialVisualization
	{
		None = 0,
		Invisible = 1,
		InvisibleSeen = 2,
		InfraSeen = 3,
	}

	[System.Serializable]
	public enum RagdollJointType
	{
		Skeletal = 0,
		Blob = 1,
		Pieces = 2,
		SkeletalFallAway = 3,
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Boo.Lang.Runtime;

public partial class Creature : MonoBehaviour, SimpleIndexable 
{
	// DoStartRoomBehaviour(startRoomLadderPos, alreadySelected) (Creature.Text.cs)
	internal sealed partial class aj : Boo.Lang.GenericGenerator<object>
	{
		internal UnityEngine.Vector3 aad;
		internal bool aae;
		internal Creature aaf;

		public aj(UnityEngine.Vector3 startRoomLadderPos, bool alreadySelected, Creature self_)
		{
			this.aad = startRoomLadderPos;
			this.aae = alreadySelected;
			this.aaf = self_;
		}

		public override System.Collections.Generic.IEnumerator<object> GetEnumerator()
		{
			return new Creature.aj.al(aad, aae, aaf);
		}

		internal sealed partial class al : Boo.Lang.GenericGeneratorEnumerator<object>, System.Collections.IEnumerator
		{
			internal UnityEngine.Vector3 zu;
			internal UnityEngine.Vector3 zv;
			internal string zw;
			internal UnityEngine.Vector3 zx;
			internal Creature.StartRoomMode zy;
			internal float zz;
			internal UnityEngine.Vector3 aaa;
			internal UnityEngine.Vector3 aab;
			internal UnityEngine.Quaternion aac;
			internal UnityEngine.Vector3 aad;
			internal bool aae;
			internal Creature aaf;

			public al(UnityEngine.Vector3 startRoomLadderPos, bool alreadySelected, Creature self_)
			{
				this.aad = startRoomLadderPos;
				this.aae = alreadySelected;
				this.aaf = self_;
			}

			public override bool MoveNext()
			{
				switch (_state)
				{
				case 1:
					return false;
				case 2:
				case 3:
					break;
				default:
					aaf.noSweeps = true;
					aaf.ProcessAnimations();
					aaf._animation.Stop();
					aaf._animation[aaf.IdleAnim()].speed = aaf.idleAnimationSpeed;
					aaf._animation.CrossFade(aaf.IdleAnim());
					aaf.startRoomMode = (aae ? Creature.StartRoomMode.StepUp : Creature.StartRoomMode.Wait);
					if (!UI.mobile)
					{
						aaf.startRoomForwardness = -2.1f - UnityEngine.Random.value * 1.5f;
					}
					else
					{
						aaf.startRoomForwardness = 0f;
					}
					if (aae)
					{
						aaf.startRoomForwardness = 1f;
					}
					zu = aaf.transform.forward;
					zv = aaf.transform.localPosition;
					zw = aaf.IdleAnim();
					if (!UI.mobile && aaf._animation["idlestaff"]!=null)
					{
						zw = "idlestaff";
					}
					break;
				}
				if (!aaf)
				{
					YieldDefault(1);
					return false;
				}
				zx = aaf.transform.parent.TransformPoint(zv);
				zy = aaf.startRoomMode;
				if (zy == Creature.StartRoomMode.StepUp)
				{
					if (aaf.startRoomForwardness < 1f)
					{
						aaf._animation[aaf.walkAnim].speed = 0.5f;
						aaf.startRoomForwardness += UnityEngine.Time.deltaTime * 2f;
						aaf._animation.CrossFade(aaf.walkAnim);
					}
					else
					{
						aaf.startRoomForwardness = 1f;
						aaf._animation.CrossFade(zw);
					}
				}
				else if (zy == Creature.StartRoomMode.Wait)
				{
					if (aaf.startRoomForwardness > 0f)
					{
						aaf._animation[aaf.walkAnim].speed = -0.25f;
						aaf.startRoomForwardness -= UnityEngine.Time.deltaTime;
						if (aaf.startRoomForwardness < 0f)
						{
							aaf.startRoomForwardness = 0f;
						}
						aaf._animation.CrossFade(aaf.walkAnim);
					}
					else if (aaf.startRoomForwardness < 0f)
					{
						aaf._animation[aaf.walkAnim].speed = 1.1f;
						aaf.startRoomForwardness += UnityEngine.Time.deltaTime * 4f;
						if (aaf.startRoomForwardness > 0f)
						{
							aaf.startRoomForwardness = 0f;
						}
						aaf._animation.CrossFade(aaf.walkAnim);
					}
					else
					{
						aaf._animation.CrossFade(zw);
					}
				}
				else if (zy == Creature.StartRoomMode.WalkAway)
				{
					aaf._animation[aaf.walkAnim].speed = -0.5f;
					aaf.startRoomForwardness -= UnityEngine.Time.deltaTime * 2f;
					aaf._animation.CrossFade(aaf.walkAnim);
				}
				else if (zy == Creature.StartRoomMode.GoDownStairs || zy == Creature.StartRoomMode.PetGoDownStairs)
				{
					aaf.startRoomForwardness += UnityEngine.Time.deltaTime * 2f;
					aaf._animation.CrossFade(aaf.jumpAnim);
					zz = aaf.startRoomForwardness - 1f - 0.6f;
					aaa = aad;
					if (aaf.startRoomMode == Creature.StartRoomMode.PetGoDownStairs)
					{
						aaa += Creature.petStartOffset;
					}
					aab = Easing.Hermite(zx + zu * 0.7f, aaf.transform.parent.TransformPoint(aaa), (aaf.startRoomForwardness - 1f) * 0.8f);
					aab.y += 2.5f * (0.36f - zz * zz);
					aaf.transform.position = aab;
					if (aaf.startRoomMode == Creature.StartRoomMode.PetGoDownStairs)
					{
						aac = UnityEngine.Quaternion.LookRotation(new UnityEngine.Vector3(Dungeon.instance.startRoomBelow.HasPathLeft() ? -1f : 1f, 0f, 0f));
						aaf.transform.rotation = UnityEngine.Quaternion.RotateTowards(aaf.transform.rotation, aac, UnityEngine.Time.deltaTime * 200f);
					}
					else
					{
						aaf.transform.rotation = UnityEngine.Quaternion.RotateTowards(aaf.transform.rotation, UnityEngine.Quaternion.LookRotation(new UnityEngine.Vector3(0f, 0f, 1f)), UnityEngine.Time.deltaTime * 200f);
					}
					return YieldDefault(2);
				}
				if (!(aaf.startRoomForwardness >= 0f) || !(aaf.startRoomForwardness <= 1f))
				{
					aaf.transform.position = zx + zu * aaf.startRoomForwardness * 0.7f;
				}
				else
				{
					aaf.transform.position = zx + zu * Easing.InOutQuad(0, 0.7f, aaf.startRoomForwardness);
				}
				return YieldDefault(3);
			}
		}
	}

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
					amulet = self_.FirstInventoryItem(Dungeon.ItemTypeNamed("Amulet of Zaw", ItemCategory.Amulet));
					amuletVisual = (GameObject)UnityEngine.Object.Instantiate(Dungeon.instance.winAmuletParticles);
					if ((bool)amulet)
					{
						amuletVisual.transform.parent = Util.FindRecursively(amulet.transform, "Point light");
						amuletVisual.transform.localPosition = Vector3.zero;
						pointLight = amuletVisual.GetComponentInChildren<Light>();
						if (!amulet.equipped)
						{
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
							body.isKinematic = true;
							index++;
						}
						from = amulet.transform.position;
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
				if (!(t >= 20f) && (bool)amulet)
				{
					blast = Mathf.Lerp(0f, 2f, t);
					amulet.transform.position = from + new Vector3((float)(SimplexNoise.Noise(from, Time.time / 3f) * blast), t, (float)(SimplexNoise.Noise(from, Time.time / 3f + 100f) * blast));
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
				from.y = ((!(t <= 0.5f)) ? (10f + 2f * Mathf.Sqrt(2f - t * 2f)) : (9f + 3f * Mathf.Sqrt(t * 2f)));
				from.z = Mathf.Lerp(0.5f, 3f, t);
				self_.transform.position = from;
				self_.transform.rotation = Quaternion.Lerp(fromRot, toRot, t);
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

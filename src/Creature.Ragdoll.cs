/*
 * Turns a dying creature into its corpse form as a coroutine. It waits until
 * UI.activeVisualEffects is zero, stops all particle emission in its children, and adds a push
 * from propel to the kill force. It then takes exactly one path: a frozen-death prefab, a
 * configured deathReplacement, falling to pieces, a single-body death animation, or a jointed
 * ragdoll built from ragdollInfo. The animation path ends before any colliders are removed, while
 * the ragdoll path strips the controller and visual colliders before it adds joints.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang.Runtime;

public partial class Creature : MonoBehaviour, SimpleIndexable {
	public virtual IEnumerator DeathEffects (Vector3 killforce) {
		while (UI.activeVisualEffects != 0) yield return null;
		ParticleEmitter[] particles = GetComponentsInChildren<ParticleEmitter>();
		foreach (ParticleEmitter particle in particles) particle.emit = false;
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem system in systems) system.enableEmission = false;
		// With propel 2 and moveDirection (1,0,0), the kill force gains (10,0,0).
		if (propel != 0) killforce += moveDirection * propel * 5;
		if (frozen.On()) {
			Transform replacement = ((GameObject) GameObject.Instantiate(Dungeon.instance.genericFrozenDeathPrefab, transform.position, transform.rotation)).transform;
			// The axes are crossed: x scale comes from zSize and z scale from xSize.
			replacement.localScale = new Vector3(monsterType.zSize, monsterType.ySize, monsterType.xSize);
			DestroyGameObject();
		}
		else if (deathReplacement) {
			DropAll();
			Transform replacement = ((GameObject) GameObject.Instantiate(deathReplacement, transform.position, transform.rotation)).transform;
			if (replacement.rigidbody) replacement.rigidbody.velocity = killforce;
			if (deathReplacementKeepChildren) {
				// The children are first copied into an array and only reparented afterwards,
				// because changing parents while enumerating the transform would alter the list
				// being walked.
				Transform[] toMove = new Transform[]{};
				IEnumerator children = UnityRuntimeServices.GetEnumerator(transform);
				while (children.MoveNext()) {
					object child = children.Current;
					toMove = (Transform[]) RuntimeServices.AddArrays(typeof(Transform), toMove, new Transform[]{ child as Transform });
					UnityRuntimeServices.Update(children, child);
				}
				foreach (Transform moved in toMove) moved.parent = replacement;
			}
			DestroyGameObject();
		}
		else if (ragdollJointType == RagdollJointType.Pieces) {
			DropAll();
			StartCoroutine(FallToPieces(killforce));
		}
		else {
			// The remaining branch keeps the creature's own object as the corpse, so the time it
			// became a ragdoll is recorded.
			ragdolledTime = Time.time;
			if (_animation) {
				_animation.Stop();
				if (!System.String.IsNullOrEmpty(dieAnim)) {
					// A death animation replaces the ragdoll with one rigidbody and a box
					// collider. The collider centre is raised to 0.5 and the centre of mass
					// lowered to -0.5, and ragdollInfo is overwritten with this single entry.
					Rigidbody rb = (Rigidbody) _animation.gameObject.AddComponent(typeof(Rigidbody));
					BoxCollider c = (BoxCollider) _animation.gameObject.AddComponent(typeof(BoxCollider));
					Vector3 center = c.center;
					center.y = 0.5f;
					c.center = center;
					rb.centerOfMass = new Vector3(0, -0.5f, 0);
					ragdollInfo = new RagdollInfo[1];
					ragdollInfo[0] = new RagdollInfo();
					ragdollInfo[0].gameObject = rb.gameObject;
					ragdollInfo[0].rigidbody = rb;
					_animation.gameObject.layer = Layers.Corpse;
					_animation[dieAnim].speed = dieAnimationSpeed;
					_animation.Play(dieAnim);
					yield break;
				}
			}
			if (controller) Destroy(controller);
			BoxCollider coll = GetComponent<BoxCollider>();
			if (coll) Destroy(coll);
			controller = null;
			// Only colliders on the CreatureVisualColliders layer are removed. Other child
			// colliders stay.
			Component[] cols = GetComponentsInChildren(typeof(Collider));
			foreach (Component col in cols) {
				if (col.gameObject.layer == Layers.CreatureVisualColliders) Destroy(col);
			}
			BroadcastMessage("OnRagdollize", this, SendMessageOptions.DontRequireReceiver);
			if (ragdollInfo != null) {
				foreach (RagdollInfo info in ragdollInfo) {
					// Each entry gets its components together with a random vector whose parts
					// each lie in [0,1).
					if (info != null) info.AddComponents(info.gameObject, 1*new Vector3 ((float) rnd.NextDouble(), (float) rnd.NextDouble(), (float) rnd.NextDouble()));
				}
				for (int i = 0; i < ragdollInfo.Length; i++) {
					if (ragdollInfo[i] == null) continue;
					// Each part joins its parent's rigidbody. For every entry but index 0, a
					// missing body is searched for further up the hierarchy.
					Rigidbody rbb = ragdollInfo[i].gameObject.transform.parent.rigidbody;
					if (i != 0 && !rbb) rbb = Util.GetComponentInParent(ragdollInfo[i].gameObject.transform.parent, typeof(Rigidbody)) as Rigidbody;
					if (rbb) {
						// With ragdollSwingLimit 40, swing1 is 40, swing2 is 20 and twist spans
						// -60 to 60, all with spring 10.
						if (ragdollJointType == RagdollJointType.Skeletal || ragdollJointType == RagdollJointType.SkeletalFallAway) {
							CharacterJoint chj = ragdollInfo[i].gameObject.AddComponent(typeof(CharacterJoint)) as CharacterJoint;
							chj.connectedBody = rbb;
							SoftJointLimit swing1 = chj.swing1Limit;
							swing1.limit = ragdollSwingLimit;
							swing1.damper = ragdollDamper;
							swing1.spring = 10f;
							chj.swing1Limit = swing1;
							SoftJointLimit swing2 = chj.swing2Limit;
							swing2.limit = ragdollSwingLimit/2;
							swing2.spring = 10f;
							swing2.damper = ragdollDamper;
							chj.swing2Limit = swing2;
							SoftJointLimit lowTwist = chj.lowTwistLimit;
							lowTwist.limit = -ragdollSwingLimit*1.5f;
							lowTwist.spring = 10f;
							lowTwist.damper = ragdollDamper;
							chj.lowTwistLimit = lowTwist;
							SoftJointLimit highTwist = chj.highTwistLimit;
							highTwist.limit = ragdollSwingLimit*1.5f;
							highTwist.spring = 10f;
							highTwist.damper = ragdollDamper;
							chj.highTwistLimit = highTwist;
							chj.axis = ragdollAxis;
						}
						else {
							// Other joint types use a ConfigurableJoint with every linear and
							// angular axis limited. The linear reach is ragdollMaxDistance and its
							// bounciness is 0.8.
							ConfigurableJoint cj = ragdollInfo[i].gameObject.AddComponent(typeof(ConfigurableJoint)) as ConfigurableJoint;
							cj.connectedBody = rbb;
							cj.axis = ragdollAxis;
							cj.xMotion = ConfigurableJointMotion.Limited;
							cj.yMotion = ConfigurableJointMotion.Limited;
							cj.zMotion = ConfigurableJointMotion.Limited;
							cj.angularXMotion = ConfigurableJointMotion.Limited;
							cj.angularYMotion = ConfigurableJointMotion.Limited;
							cj.angularZMotion = ConfigurableJointMotion.Limited;
							SoftJointLimit linear = cj.linearLimit;
							linear.limit = ragdollMaxDistance;
							linear.spring = ragdollSpringForce;
							linear.damper = ragdollDamper;
							linear.bounciness = 0.8f;
							cj.linearLimit = linear;
							SoftJointLimit lowX = cj.lowAngularXLimit;
							lowX.limit = -ragdollSwingLimit;
							cj.lowAngularXLimit = lowX;
							SoftJointLimit highX = cj.highAngularXLimit;
							highX.limit = ragdollSwingLimit;
							cj.highAngularXLimit = highX;
							SoftJointLimit angularY = cj.angularYLimit;
							angularY.limit = ragdollSwingLimit;
							cj.angularYLimit = angularY;
							SoftJointLimit angularZ = cj.angularZLimit;
							angularZ.limit = ragdollSwingLimit;
							cj.angularZLimit = angularZ;
						}
						// Only parts still on the default layer are moved to CorpseLimb.
						if (ragdollInfo[i].gameObject.layer == 0) ragdollInfo[i].gameObject.layer = Layers.CorpseLimb;
						// Each jointed part is thrown at the kill force times a random factor from
						// 1 to 2.
						ragdollInfo[i].gameObject.rigidbody.velocity = killforce*UnityEngine.Random.Range(1f, 2f);
					}
					else if (ragdollJointType == RagdollJointType.SkeletalFallAway) {
						ragdollInfo[i].gameObject.layer = Layers.CorpseLimb;
						ragdollInfo[i].gameObject.rigidbody.AddForce(new Vector3 (0, 0, -20), ForceMode.VelocityChange);
					}
					else {
						ragdollInfo[i].gameObject.layer = Layers.Corpse;
					}
				}
			}
			yield return null;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang.Runtime;

[System.Serializable]
public partial class Creature : MonoBehaviour, SimpleIndexable {
	public virtual IEnumerator DeathEffects (Vector3 killforce) {
		while (UI.activeVisualEffects != 0) yield return null;
		ParticleEmitter[] particles = GetComponentsInChildren<ParticleEmitter>();
		foreach (ParticleEmitter particle in particles) particle.emit = false;
		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem system in systems) system.enableEmission = false;
		if (propel != 0) killforce += moveDirection * propel * 5;
		if (frozen.On()) {
			Transform replacement = ((GameObject) GameObject.Instantiate(Dungeon.instance.genericFrozenDeathPrefab, transform.position, transform.rotation)).transform;
			replacement.localScale = new Vector3(monsterType.zSize, monsterType.ySize, monsterType.xSize);
			DestroyGameObject();
		}
		else if (deathReplacement) {
			DropAll();
			Transform replacement = ((GameObject) GameObject.Instantiate(deathReplacement, transform.position, transform.rotation)).transform;
			if (replacement.rigidbody) replacement.rigidbody.velocity = killforce;
			if (deathReplacementKeepChildren) {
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
			ragdolledTime = Time.time;
			if (_animation) {
				_animation.Stop();
				if (!System.String.IsNullOrEmpty(dieAnim)) {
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
					_animation.gameObject.layer = 13;
					_animation[dieAnim].speed = dieAnimationSpeed;
					_animation.Play(dieAnim);
					yield break;
				}
			}
			if (controller) Destroy(controller);
			BoxCollider coll = GetComponent<BoxCollider>();
			if (coll) Destroy(coll);
			controller = null;
			Component[] cols = GetComponentsInChildren(typeof(Collider));
			foreach (Component col in cols) {
				if (col.gameObject.layer == 14) Destroy(col);
			}
			BroadcastMessage("OnRagdollize", this, SendMessageOptions.DontRequireReceiver);
			if (ragdollInfo != null) {
				foreach (RagdollInfo info in ragdollInfo) {
					if (info != null) info.AddComponents(info.gameObject, 1*new Vector3 ((float) rnd.NextDouble(), (float) rnd.NextDouble(), (float) rnd.NextDouble()));
				}
				for (int i = 0; i < ragdollInfo.Length; i++) {
					if (ragdollInfo[i] == null) continue;
					Rigidbody rbb = ragdollInfo[i].gameObject.transform.parent.rigidbody;
					if (i != 0 && !rbb) rbb = Util.GetComponentInParent(ragdollInfo[i].gameObject.transform.parent, typeof(Rigidbody)) as Rigidbody;
					if (rbb) {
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
						if (ragdollInfo[i].gameObject.layer == 0) ragdollInfo[i].gameObject.layer = 15;
						ragdollInfo[i].gameObject.rigidbody.velocity = killforce*UnityEngine.Random.Range(1f, 2f);
					}
					else if (ragdollJointType == RagdollJointType.SkeletalFallAway) {
						ragdollInfo[i].gameObject.layer = 15;
						ragdollInfo[i].gameObject.rigidbody.AddForce(new Vector3 (0, 0, -20), ForceMode.VelocityChange);
					}
					else {
						ragdollInfo[i].gameObject.layer = 13;
					}
				}
			}
			yield return null;
		}
	}

	public virtual IEnumerator Die (string cause, Creature attacker, Vector3 killforce) {
		hp = 0;
		UnstickFromAll();
		bool showMessage = true;
		bool wasInvisible = invisibility.On();
		invisibility.Set(false);
		if (wasInvisible && !invisibility.On()) showMessage = false;
		if (sweep) sweep.SetActive(false);
		if (this == Player.creature) {
			if (this != Player.originalCreature) {
				if (polymorphPrevention.On()) UI.DoQuickMessage("You stay " + LabelA() + "!");
				else {
					UI.DoQuickMessage("Your " + (!hallucinatedForm ? monsterType.Label1() : hallucinatedForm.name) + " form dies.");
					Unpolymorph();
					yield break;
				}
			}
			UI.DoQuickMessage("You die.");
		}
		else if (attacker) {
			string verb = "kill";
			if (monsterType.race == Race.Construct || monsterType.race == Race.Elemental || monsterType.race == Race.Machine || monsterType.race == Race.Vortex || monsterType.race == Race.Gargoyle || monsterType.isUndead) verb = "destroy";
			if (attacker == this) {
				if (Player.CanSee(this) && showMessage) UI.DoQuickMessage(attacker.I(verb) + " " + Myself());
			}
			else if (Player.CanSee(this) && showMessage) UI.DoQuickMessage(attacker.I(verb) + " " + Me());
		}
		else if (Player.CanSee(this) && showMessage) UI.DoQuickMessage(I() + " is killed.");
		if (lifeSaving.On()) {
			Item amulet = FirstEquippedOrCompounded(Dungeon.ItemTypeOnlyNamed("amulet of life saving"));
			string amuletName = "amulet";
			if (amulet.compoundedWith) {
				amuletName = amulet.compoundedWith.type.Label();
				amulet = amulet.compoundedWith;
			}
			if (IsPlayer()) {
				UI.DoMessage("But wait!", My() + " " + amuletName + " begins to glow!");
				amulet.IdentifyType();
			}
			else if (Player.CanSee(this)) UI.DoQuickMessage("But wait! " + My() + " " + amuletName + " begins to glow!");
			amulet.UseUp();
			CureAllDeadly();
			if (IsPlayer()) UI.DoMessage("Saved!", IFeel("much better") + "! The " + amuletName + " crumbles to dust.");
			else if (Player.CanSee(this)) UI.DoQuickMessage(IFeel("much better") + "! The " + amuletName + " crumbles to dust.");
			yield break;
		}
		cause = "You died from " + cause + ".";
		cause = cause.Replace("You died from a hit from", "You were killed by");
		cause = cause.Replace("You died from a bite from", "You were killed by");
		string condition = string.Empty;
		if ((int) hungerStatus >= 5) condition = "starving";
		else if (paralysis.On()) condition = "paralysed";
		if (!System.String.IsNullOrEmpty(condition)) {
			cause = cause.Replace("died from ", "died while " + condition + ", from ");
			cause = cause.Replace("killed by ", "killed while " + condition + ", by ");
		}
		cause = cause.Replace("a possessed weapon wielding a ", "a possessed ");
		cause = cause.Replace("a possessed weapon wielding an ", "a possessed ");
		foreach (IntrinsicState state in intrinsic) {
			if (state.useVisual) {
				GameObject visual = state.visual;
				if (visual) Destroy(visual);
			}
		}
		if (this != Player.creature) {
			AddInventory(monsterType.deathDrops, false);
			if (!tame.On()) DropAllUnworn();
			Room room = currentRoom;
			Dungeon.instance.RemoveCreatureAt(transform.position, this);
			if (!System.String.IsNullOrEmpty(monsterType.meatItemType) && meatCount > 0) {
				float multiplier = Dungeon.gastronomyMeatMultiplier[(int) Player.gastronomy.Value()];
				int count = Mathf.FloorToInt((float) ((rnd.NextDouble() + rnd.NextDouble() * multiplier * 1.5f) * (meatCount + 0.95f) / 2.95f));
				for (int i = 0; i < count; i++) {
					Item meat = Dungeon.ItemTypeNamed(monsterType.meatItemType, rnd).GenerateInactive(room);
					(meat as Food).SetFromMonster(monsterType);
					AddToInventory(meat);
				}
			}
			StartCoroutine(Ragdollize(killforce));
			CleanUpExcessiveNearbyRagdolls();
			if (tame.On()) {
				bool seen = Player.CanSee(this);
				string message = !seen ? "You have a sad feeling for a moment, then it passes." : "You have a sad feeling as " + LabelThe() + " dies.";
				if (firstDeadPet) {
					firstDeadPet = false;
					UI.DoMessage(!seen ? "R.I.P." : LabelThe(), message);
				}
				else UI.DoQuickMessage(message);
			}
			yield return null;
			yield break;
		}
		if (Player.InDebugMode()) {
			yield return UI.DoModalDialog("Cheat", "Die?", new string[]{"No","Die"});
			if (UI.messageAnswer == 0) {
				if (Player.CanSee(this)) UI.DoQuickMessage("But wait!");
				CureAllDeadly();
				if (Player.CanSee(this)) UI.DoQuickMessage(IFeel("much better") + "!");
				yield break;
			}
		}
		StartCoroutine(Ragdollize(killforce));
		Player.GameOver(cause);
		yield return null;
	}
}

/*
 * Kills creatures that touch or sit inside this object. Contact on the Player layer kills the
 * player. A nonzero monsterKillBox makes OnEnable start a loop that kills, every tenth of a
 * second, any living non-player creature whose distance to the box is zero or less. Listed
 * creatures are spared, and so are vortex-race ones while excludeAmorphous is set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;

[System.Serializable]
public class KillerCollider : MonoBehaviour {
	public string deathDescription;
	public string causeOfDeath;
	public Vector3 monsterKillBox;
	public Vector3 killForce;
	public bool excludeAmorphous;
	private Creature[] exclude;

	public KillerCollider() {
		// %c is replaced by the victim's Me() text in Kill.
		deathDescription = "something hits %c";
		causeOfDeath = "a collision with something";
		monsterKillBox = Vector3.zero;
		killForce = Vector3.forward;
		excludeAmorphous = true;
	}
	public virtual void Exclude(Creature c) {
		// Each call builds a new array one entry longer; a creature already listed is added again.
		if (exclude != null) exclude = exclude.Concat(new Creature[] { c }).ToArray();
		else exclude = new Creature[] { c };
	}
	// Called on awake or when enabled
	public virtual void OnEnable() {
		// They just want you to be dead if you're a monster inside them
		if (monsterKillBox != Vector3.zero) StartCoroutine_Auto(MonitorMonsterCollisions());
	}
	public virtual bool InKillZone(Creature c) {
		if (c.IsDead()) return(false);
		if (excludeAmorphous && c.monsterType.race == Race.Vortex) return(false);
		if (exclude != null && Array.IndexOf(exclude, c) >= 0) return(false);
		float dist = c.DistanceTo(transform.position, monsterKillBox.x, monsterKillBox.y, monsterKillBox.z);
		return(dist <= 0);
	}
	public virtual IEnumerator MonitorMonsterCollisions() {
		while (enabled) {
			// Find monsters that are inside our collider box and kill them
			Creature[] monsters = Creature.AllInRange(transform.position, monsterKillBox.magnitude * 1.7f, InKillZone);
			// The player is skipped here and dies only through the collision and trigger handlers.
			foreach (Creature c in monsters) if (!c.IsPlayer()) Kill(c);
			yield return new WaitForSeconds(0.1f);
		}
	}
	public virtual void OnCollisionEnter(Collision col) {
		if (col.gameObject.layer == Layers.Player) Kill(Player.creature);
	}
	public virtual void OnTriggerEnter(Collider col) {
		if (col.gameObject.layer == Layers.Player) Kill(Player.creature);
	}
	public virtual void Kill(Creature c) {
		if (c.IsAlive()) {
			// The exclusion list is checked again because the collision and trigger paths do not
			// go through InKillZone.
			if (exclude != null && Array.IndexOf(exclude, c) >= 0) return;
			if (Player.CanSee(c)) UI.DoQuickMessage(deathDescription.Replace("%c", c.Me()));
			// killForce is turned from local into world space, so the push follows this object's
			// orientation.
			StartCoroutine_Auto(c.Die(causeOfDeath, null, transform.TransformDirection(killForce)));
		}
	}
}

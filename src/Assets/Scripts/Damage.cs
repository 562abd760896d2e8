/*
 * Hits the target with its Attack, crediting the activator, and identifies the item only when
 * BeAttacked returns true for a target that was alive beforehand.
 */
using UnityEngine;

[System.Serializable]
public class Damage : MonoBehaviour {
	public Attack attack = Attack.EffectAttack("damage", AttackForm.Irresistable);
	public bool identify = true;

	/// <summary>
	/// The effect prefab is swapped for an instance parented to this object.
	/// </summary>
	public virtual void Awake () {
		if (attack.effect) {
			attack.effect = (GameObject) Instantiate(attack.effect);
			attack.effect.transform.parent = transform;
		}
	}

	public virtual void ActivateEffect (EffectInput input) {
		bool dead = input.target.IsDead();
		if (input.target.BeAttacked(attack, input.activator, input.item, null) && 
			!dead && identify && input.item) {
			input.item.IdentifyAfterUse();
		}
	}
}

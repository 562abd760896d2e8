/*
 * Applies one Attack to every creature and item within attack.range of the target creature, or of
 * the target location when there is no target creature. ActivateEffect prepares the visual effect
 * and then calls the static helpers, which other code can also call. The flag decides whether the
 * target or the activator is credited as the attacker.
 */
using UnityEngine;

[System.Serializable]
public class AreaOfEffect : MonoBehaviour {
	public Attack attack;
	public bool targetDoesDamageNotActivator;
	public bool attackCreatures = true;
	public bool attackItems = true;
	
	public virtual void ActivateEffect (EffectInput input) {

		// An inactive effect object is treated as a prefab and replaced with a live instance
		// before any attack uses it.
		if (attack.effect && !attack.effect.activeSelf) {
			attack.effect = (GameObject) Instantiate(attack.effect);
		}

		if (attackCreatures) {
			AreaOfEffect.AttackCreatures(attack, input, targetDoesDamageNotActivator);
		}
		if (attackItems) {
			AreaOfEffect.AttackItems(attack, input, targetDoesDamageNotActivator);
		}
	}
		
	public static void AttackCreatures (Attack attack, EffectInput input, bool targetDoesDamageNotActivator) {
		Creature[] creatures = null;
		if (input.target) {
			creatures = input.target.OthersInRange(attack.range);
		} else {
			creatures = Creature.AllInRange(input.targetLocation, attack.range);
		}
		foreach (Creature c in creatures) {
			if (targetDoesDamageNotActivator) {
				c.BeAttacked(attack, input.target, input.item, null);
				// When the target is the one doing the damage and the player triggered this, the
				// target is also made angry.
				if (input.activator == Player.creature) {
					input.target.GetAngry();
				}
			} else {
				c.BeAttacked(attack, input.activator, input.item, null);
			}
		}
	}
		
	/// <summary>
	/// Filter for Inventory.FilteredInRange that accepts every item.
	/// </summary>
	public static bool SelectItems (Item it) {
		return true;
	}

	public static void AttackItems (Attack attack, EffectInput input, bool targetDoesDamageNotActivator) {
		// Items are gathered around the target's HotSpot, or around targetLocation when there is
		// no target.
		Vector3 location = !input.target ? input.targetLocation : input.target.HotSpot();
		Inventory items = Inventory.FilteredInRange(location, attack.range, SelectItems);
		foreach (Item it in items.items) {
			if (targetDoesDamageNotActivator) {
				it.BeAttacked(attack, input.target, input.item);
			} else {
				it.BeAttacked(attack, input.activator, input.item);
			}
		}		
	}
}

/*
 * Makes a sound and points every tame creature within range at the activator, clearing any item
 * each one was heading for.
 */
using UnityEngine;

[System.Serializable]
public class AttractTame : MonoBehaviour {
	public float range = 100;

	public virtual bool IsTame (Creature c) {
		return c.tame.On();
	}

	public virtual void ActivateEffect (EffectInput input) {
		Creature[] creatures = input.activator.OthersInRange(range, IsTame);
		UI.DoQuickMessage("It makes a high pitched sound.");		
		foreach(Creature c in creatures) {
			c.targetCreature = input.activator;
			c.targetItem = null;
		}
	}
}

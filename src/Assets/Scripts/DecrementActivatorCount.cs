/*
 * Lowers the activator's monster type generated count by one, never below zero.
 */
using UnityEngine;

[System.Serializable]
public class DecrementActivatorCount : MonoBehaviour {

	public virtual void ActivateEffect (EffectInput input) {
		if (input.activator.monsterType.countGenerated > 0) {
			input.activator.monsterType.countGenerated--;
		}
	}
}

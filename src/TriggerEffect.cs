/*
 * Activates the configured effect objects on a creature that enters or leaves this trigger, one
 * frame after the event.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class TriggerEffect : MonoBehaviour {
	public GameObject onEnterEffect;
	public GameObject onExitEffect;
	
	/// <summary>
	/// Replaces each prefab reference with a scene instance, so every trigger activates its own
	/// copy.
	/// </summary>
	public virtual void Awake() {
		if (onEnterEffect)
			onEnterEffect = (GameObject)Object.Instantiate(onEnterEffect);
		if (onExitEffect)
			onExitEffect = (GameObject)Object.Instantiate(onExitEffect);
	}
	
	public virtual IEnumerator OnTriggerEnter(Collider other) {
		if (onEnterEffect) {
			// Colliders without a Creature component are ignored.
			Creature p = other.GetComponent<Creature>();
			if (p) {
				yield return null; // Tick delay
				new EffectInput(p).Activate(onEnterEffect);
			}
		}
	}

	public virtual IEnumerator OnTriggerExit(Collider other) {
		if (onExitEffect) {
			Creature p = other.GetComponent<Creature>();
			if (p) {
				yield return null; // Tick delay
				new EffectInput(p).Activate(onExitEffect);
			}
		}
	}	
	
	public void Main() {
		
	}
}

/*
 * Burning only identifies the item that caused it, if there is one.
 */
using UnityEngine;

[System.Serializable]
public class Burn : MonoBehaviour {
	public virtual void ActivateEffect (EffectInput input) {
		if (input.item) input.item.IdentifyAfterUse();
	}
}

/*
 * ActivateEffect accepts an EffectInput and does nothing with it.
 */
using UnityEngine;

[System.Serializable]
public class AggravateMonsters : MonoBehaviour {

	public virtual void ActivateEffect (EffectInput input) {
	}
}

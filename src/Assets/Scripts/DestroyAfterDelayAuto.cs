using UnityEngine;
using System.Collections;

// Lets an effect die away: its particles stop emitting and are destroyed once the last ones have faded
// (their maxEnergy), even when the effect's own object is destroyed at once.
[System.Serializable]
public class DestroyAfterDelayAuto : MonoBehaviour {

	public virtual IEnumerator Die () {
		foreach (ParticleEmitter pe in GetComponentsInChildren<ParticleEmitter>()) {
			pe.emit = false;
			pe.transform.parent = null;
			Destroy(pe.gameObject, pe.maxEnergy);
		}
		yield break;
	}
}

/*
 * Removes this object after duration seconds; with a particle emitter it stops emission first and
 * lets the particles already emitted finish.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class AutoDestroy : MonoBehaviour {

	public float duration = 1;

	public virtual IEnumerator Start () {
		if (particleEmitter) {
			yield return new WaitForSeconds(duration);
			particleEmitter.emit = false;
			ParticleAnimator pa = GetComponent<ParticleAnimator>();
			if (pa) {
				pa.autodestruct = true;
			} else {
				// Without a ParticleAnimator, destruction waits maxEnergy seconds, the longest a
				// particle can live.
				Destroy(gameObject, particleEmitter.maxEnergy);
			}
		} else {
			Destroy(gameObject, duration);
		}
	}
}

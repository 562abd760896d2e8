/*
 * Vents steam from a piston each frame while forceEffect is enabled. The low exhaust runs while
 * local x is below low, and the high exhaust while it is above high. Rate is proportional to x
 * velocity, and sound pitch follows it too.
 */
using UnityEngine;

[System.Serializable]
public class PistonSteam : MonoBehaviour {
	public ConstantForce forceEffect;
	public ParticleSystem lowExhaust;
	public ParticleSystem highExhaust;
	public float low;
	public float lowRate;
	public float high;
	public float highRate;
	public float soundPitchMultiplier;

	public PistonSteam () {
		lowRate = 10f;
		high = 1f;
		highRate = 10f;
		soundPitchMultiplier = 1f;
	}
	public virtual void Update() {
		float pistonX = transform.localPosition.x;
		float velocityX = rigidbody.velocity.x;
		
		if (lowExhaust) {
			if (pistonX < low && forceEffect.enabled) {
				// Negated so motion toward negative x gives a positive rate.
				lowExhaust.emissionRate = -velocityX * lowRate;
			} else lowExhaust.emissionRate = 0;
		}
		if (highExhaust) {
			if (pistonX > high && forceEffect.enabled) {
				highExhaust.emissionRate = velocityX * highRate;
			} else highExhaust.emissionRate = 0;
		}
		
		audio.pitch = velocityX * soundPitchMultiplier;
	}	
}

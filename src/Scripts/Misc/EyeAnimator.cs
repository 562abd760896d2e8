/*
 * Each frame, rotates an eye by simplex noise driven by its creature's time. While the creature
 * has an attack target, the rotation is blended toward the target by the stare fraction. Once the
 * creature is dead, the eye is left as it is.
 */
using UnityEngine;

public class EyeAnimator : MonoBehaviour {
	public float stare = 0;
	public float wanderSpeed = 0.1f;
	public float wanderSpeedMoving = 0.1f;
	public float upDownWander = 60;
	Creature creature;
	public void Awake() {
		creature = Util.GetComponentInParent (transform, typeof(Creature)) as Creature;
		if (!creature)
			Debug.LogError ("Eye has no Creature (including parents)", this);
	}
	public void Update () {
		if (creature.IsDead())
			return;
		double time = creature.time * wanderSpeed;
		// Pitch noise is sampled faster as upDownWander shrinks; at 60 it runs 200/60, about 3.3
		// times the yaw rate.
		float toSpeed = 200 / upDownWander;
		Quaternion wander = Quaternion.AngleAxis((float)(SimplexNoise.Noise(transform.position * wanderSpeedMoving, time) * 100 + 180), Vector3.up)
			* Quaternion.AngleAxis((float)(SimplexNoise.Noise(transform.position * wanderSpeedMoving * toSpeed, time * toSpeed + 1234) * upDownWander), Vector3.right);
		if (creature.controlAttackTarget) {
			Quaternion look = Quaternion.LookRotation(creature.controlAttackTarget.transform.position - transform.position);
			// A stare of 0 keeps the pure wander, and 1 looks straight at the target.
			transform.rotation = Quaternion.Slerp(wander, look, stare);
		} else 
			transform.rotation = wander;
	}
}

/*
 * At Start, sets the rigidbody's velocity and angular velocity, each only while its flag is on.
 * Each value is a base plus a random extra per axis.
 */
using UnityEngine;

[System.Serializable]
public class RigidbodyInitialVelocity : MonoBehaviour {
	public bool setVelocity;
	public Vector3 velocity;
	public Vector3 velocityRandom;
	public bool setAngularVelocity;
	public Vector3 angularVelocity;
	public Vector3 angularVelocityRandom;

	public RigidbodyInitialVelocity() {
		setVelocity = true;
		velocity = Vector3.zero;
		velocityRandom = Vector3.zero;
		setAngularVelocity = true;
		angularVelocity = Vector3.zero;
		angularVelocityRandom = Vector3.zero;
	}
	public virtual void Start() {
		// Each axis takes its own random fraction from 0 to 1 of the random vector, so base 1 and
		// random 2 on x give 1 to 3.
		if (setVelocity) rigidbody.velocity = velocity + Vector3.Scale(velocityRandom, new Vector3(Random.value, Random.value, Random.value));
		if (setAngularVelocity) rigidbody.angularVelocity = angularVelocity + Vector3.Scale(angularVelocityRandom, new Vector3(Random.value, Random.value, Random.value));
	}
}

/*
 * At Start, gives the rigidbody a spin cap and a sleep threshold. With startAsleep set, it also
 * puts the rigidbody to sleep at once.
 */
using UnityEngine;

[System.Serializable]
public class RigidbodyMaxAngularVelocity : MonoBehaviour {
	public float maxAngularVelocity;
	public float sleepAngularVelocity;
	public bool startAsleep;

	public RigidbodyMaxAngularVelocity () {
		maxAngularVelocity = 10f;
		sleepAngularVelocity = 0.1f;
	}
	public virtual void Start() {
		rigidbody.maxAngularVelocity = maxAngularVelocity;
		rigidbody.sleepAngularVelocity = sleepAngularVelocity;
		if (startAsleep) rigidbody.Sleep();
	}
}

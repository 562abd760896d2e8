/*
 * Repeatedly waits a random time between minPeriod and maxPeriod, then applies an explosion force
 * to the rigidbodies near a random point inside a box around the object.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class RandomPhysicalExplosion : MonoBehaviour
{
	public float minPeriod = 0.5f;
	public float maxPeriod = 1;
	public Vector3 range = new Vector3(2,0,1);
	public float radius = 0.5f;
	public float power = 10;
	public float upwardsModifier;
	
	public IEnumerator Start ()
	{
		while (Application.isPlaying) {
			yield return new WaitForSeconds(Random.Range(minPeriod, maxPeriod));
			// Each offset lies between -0.5 and 0.5 times range, so the default (2,0,1) gives x
			// within ±1, y equal to 0 and z within ±0.5, matching the gizmo box.
			var pos = transform.position + Vector3.Scale(range, new Vector3(Random.value-.5f, Random.value-.5f, Random.value-.5f));
			Collider[] colliders = Physics.OverlapSphere(pos, radius);
			for (var i = 0; i < colliders.Length; i++) {
				if (!colliders[i]) continue; // if one explodes, the others may no longer be valid
				if (colliders[i].attachedRigidbody) colliders[i].attachedRigidbody.AddExplosionForce(power, pos, radius, upwardsModifier);
			}
		}
	}
	
	public void OnDrawGizmosSelected ()
	{
		Gizmos.DrawCube(transform.position, range);
	}
}

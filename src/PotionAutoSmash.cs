/*
 * Hooks into the parent's collisions through a TellCollision component. On a hard enough impact,
 * it replaces the potion with a shattered prefab tinted like its contents, then strips the parent
 * of its item, physics and collision components.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PotionAutoSmash : MonoBehaviour {
	public float smashSpeedSquared = 3;
	public GameObject shatteredPotionPrefab;
	
	public void Start ()
	{
		TellCollision tell = transform.parent.gameObject.AddComponent<TellCollision>();
		tell.tell = Collided;
	}
	
	public void Collided(Collision collision)
	{
		// The threshold is a squared speed: the default of 3 means a relative speed of about 1.73
		// units per second.
		if (collision.relativeVelocity.sqrMagnitude >= smashSpeedSquared && shatteredPotionPrefab) {
			// swap out for smashed potion!
			var smashed = Instantiate(shatteredPotionPrefab, transform.position, transform.rotation) as GameObject;
			// Clearing the prefab makes the check above fail on any later collision, so one potion
			// smashes only once.
			shatteredPotionPrefab = null;
			var ps = smashed.GetComponentInChildren<ParticleSystem>();
			var color = transform.parent.Find("Contents0").renderer.sharedMaterial.color;
			ps.startColor = color;
			smashed.transform.parent = transform;
			
			var togo = new List<GameObject>();
			foreach (var child in transform.parent) {
				if (child!=transform) togo.Add((child as Transform).gameObject);
			}
			foreach (GameObject ob in togo) Destroy(ob);
			
			var item = transform.parent.GetComponent<Item>();
			Destroy(item);
			var rigidBody = transform.parent.GetComponent<Rigidbody>();
			Destroy(rigidBody);
			Destroy(transform.parent.GetComponent<TellCollision>());
			Destroy(transform.parent.GetComponent<PotionContentsLevel>());
			foreach (var c in transform.parent.GetComponents<Collider>()) Destroy(c);
		}
	}
}

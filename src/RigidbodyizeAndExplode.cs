/*
 * Once explode is set, breaks the toExplode hierarchy into physics pieces and blasts them away
 * from this object. Rigidbodyize walks the children. Existing rigidbodies lose their constraints,
 * get a box collider if nothing under them has a collider, and are not searched further. Other
 * children get a rigidbody if they have a mesh and are searched either way.
 */
using UnityEngine;
using System.Linq;

[System.Serializable]
public class RigidbodyizeAndExplode : MonoBehaviour {
	public Transform toExplode;
	public bool explode;
	public float explosionForce;
	public float explosionRadius;
	public float upwardsModifier;
	public ForceMode mode;

	public RigidbodyizeAndExplode () {
		explosionForce = 100;
		explosionRadius = 5;
		mode = ForceMode.VelocityChange;
	}
	public virtual void Update () {
		if (explode) {
			Explode();
			// Removing this component stops the explosion repeating on later frames.
			Destroy(this);
		}
	}
	public virtual void Explode () {
		Rigidbody[] rbs = Rigidbodyize(toExplode);
		Vector3 pos = transform.position;
		foreach (Rigidbody rb in rbs) rb.AddExplosionForce(explosionForce, pos, explosionRadius, upwardsModifier, mode);
	}
	private Rigidbody[] Rigidbodyize(Transform from) {
		Rigidbody[] rigidbodys = new Rigidbody[0];
		foreach (Transform child in from) {
			if (child.rigidbody) {
				child.rigidbody.constraints = RigidbodyConstraints.None;
				Collider[] colliders = child.GetComponentsInChildren<Collider>();
				if (colliders.Length == 0) child.gameObject.AddComponent<BoxCollider>();
				rigidbodys = rigidbodys.Concat(new Rigidbody[] { child.rigidbody }).ToArray();
			} else {
				if (child.GetComponent<MeshFilter>()) {
					rigidbodys = rigidbodys.Concat(new Rigidbody[] { child.gameObject.AddComponent<Rigidbody>() }).ToArray();
					// Make sure the element has some sort of hit box
					if (!child.GetComponent<Collider>()) child.gameObject.AddComponent<BoxCollider>();
				}
				rigidbodys = rigidbodys.Concat(Rigidbodyize(child)).ToArray();
			}
		}
		return rigidbodys;
	}
}

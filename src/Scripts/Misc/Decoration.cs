/*
 * Turns a static prop into a physics object the first time it is attacked. It first drops
 * generated items near the prop, then either swaps the prop for a replacement object or adds a
 * Rigidbody. Once the prop is physical, a coroutine keeps calling CheckRelevance: every frame
 * while the body is awake, and once per second after it sleeps. The object is destroyed when it is
 * in no room or its room is suspended.
 */
using UnityEngine;
using System.Collections;

public class Decoration : MonoBehaviour {
	public InventorySpec[] createOnBecomeRigidbody;
	public GameObject destructionReplacement; // eg smashing a jar
	public string label = string.Empty;
	public void Start() {
		if (rigidbody)
			StartCoroutine("DestroyEventually");
	}
	public void BecomeRigidbody() {
		if (!rigidbody) {
			if (createOnBecomeRigidbody != null && createOnBecomeRigidbody.Length > 0) {
				Room room = CurrentRoom();
				if (room) {
					Item[] items = InventorySpec.Generate(createOnBecomeRigidbody, room.rnd, room);
					foreach (Item item in items)
						if (!item.DropNear(transform.position, room.rnd))
							item.UseUp();
				}
			}
			if (destructionReplacement) {
				GameObject.Instantiate(destructionReplacement, transform.position, transform.rotation);
				Destroy(gameObject);
			} else {
				Rigidbody body = gameObject.AddComponent<Rigidbody>();
				StartCoroutine("DestroyEventually");
			}
		}
	}
	public IEnumerator DestroyEventually() {
		while (true) {
			CheckRelevance();
			while (!rigidbody.IsSleeping()) {
				CheckRelevance();
				yield return null;
			}
			yield return new WaitForSeconds(1);
		}
	}
	public void OnDisable() {
		if (rigidbody) {
			Destroy (rigidbody);
			Destroy (gameObject);
		}
	}
	public Room CurrentRoom() {
		return Dungeon.instance.RoomAt(transform.position);
	}
	public void CheckRelevance() {
		Room room = CurrentRoom();
		if (!room || room.suspended)
			Destroy(gameObject);
	}
	public bool BeAttacked(Attack attack, Creature attacker, Item weapon) {
		// Only the first hit converts the prop; later hits find a Rigidbody and return false.
		if (!rigidbody){
			BecomeRigidbody();
			return true;
		}
		return false;
	}
	public string Label() {
		// Falls back to the lowercased object name and caches it in label.
		if (string.IsNullOrEmpty(label))
			label = gameObject.name.ToLower();
		return label;
	}
}

/*
 * Base class for objects creatures can use. While a Creature is inside the trigger, this object is
 * listed as nearby on that creature. At Awake it registers with Dungeon for saving when
 * RequiresSerialization is true. Interact returns false here.
 */
using UnityEngine;

[System.Serializable]
public class Interactive : MonoBehaviour {
	public Interactive() {
	}
	public virtual void Awake() {
		// Registration is skipped when no Dungeon instance exists.
		if (Dungeon.instance && RequiresSerialization()) Dungeon.AddSerializedComponent(this);
	}
	public virtual bool RequiresSerialization () {
		return true;
	}
	public virtual void SerializeTo(TextTree t) {
	}
	public virtual void Deserialize(TextTree t) {
	}
	public virtual void OnTriggerEnter(Collider other) {
		Creature monster = other.gameObject.GetComponent<Creature>();
		if (monster) monster.AddNearbyInteractive(this);
	}
	public virtual void OnTriggerExit(Collider other) {
		Creature monster = other.gameObject.GetComponent<Creature>();
		if (monster) monster.RemoveNearbyInteractive(this);
	}
	public virtual bool Interact(Creature c) {
		return false;
	}
}

using UnityEngine;

// The mark (Dungeon.espPrefab) showing where a detected creature is, kept on the creature while it is about.
[System.Serializable]
public class ESP : MonoBehaviour {

	// Follows the creature; false once the creature is no longer active in the world (its room put away).
	public virtual bool UpdateFromCreature (Creature c) {
		if (!c.gameObject.activeInHierarchy)
			return false;
		transform.position = c.HotSpot();
		return true;
	}
}

/*
 * In LateUpdate, turns an alert, peaceful, living non-player creature one way when the player's
 * hotspot is within range and another way when it is not. The creature's peaceful idle animation
 * is swapped to match.
 */
using UnityEngine;

public class PeacefulFaceDirection : MonoBehaviour {
	public float range = 6.0f;
	public Vector3 inRangeDirection = new Vector3(0,0,-1);
	public Vector3 outRangeDirection = new Vector3(0,0,1);
	public string inIdleAnimation = string.Empty;
	public string outIdleAnimation = string.Empty;
	public float leftRightExtra = 0.1f;
	Creature creature;
	public void Awake() {
		creature = GetComponent<Creature>();
	}
	public void LateUpdate() {
		if (!creature || !creature.alert.On() || creature.IsPlayer() || !Player.creature || !creature.IsAlive() || !creature.peace.On())
			return;
		
		Vector3 hotspot = Player.creature.HotSpot();
		// With no in-range animation set, both fields take the creature's current peaceful idle,
		// so switching range changes no animation.
		if (string.IsNullOrEmpty(inIdleAnimation)) {
			inIdleAnimation = creature.idlePeacefulAnim;
			outIdleAnimation = creature.idlePeacefulAnim;
		}

		// Tilts the in-range facing slightly toward the player's side along x; the out-of-range
		// facing gets no tilt.
		Vector3 extra = new Vector3(hotspot.x < creature.transform.position.x ? -leftRightExtra : leftRightExtra, 0, 0);
		// Squared distances avoid a square root; a range of 6 compares against 36.
		if ((hotspot - transform.position).sqrMagnitude < range * range) {
			creature.FaceDirectionAnimated(inRangeDirection + extra);
			creature.idlePeacefulAnim = inIdleAnimation;
		} else { 
			creature.FaceDirectionAnimated(outRangeDirection);
			creature.idlePeacefulAnim = outIdleAnimation;
		}
	}
}

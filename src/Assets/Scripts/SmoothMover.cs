using UnityEngine;

// Moves the camera smoothly after the point it is told to look at.
[System.Serializable]
public class SmoothMover : MonoBehaviour {
	public float smoothPosition = 0.3f; // time the camera takes to close most of the way to its target
	public Vector3 offset = new Vector3(0, 0, -12); // from the point looked at to the camera
	private Vector3 target;
	private bool hasTarget;

	public virtual void MoveTo (Vector3 p) {
		target = p + offset;
		hasTarget = true;
	}

	public virtual void MoveDirectlyTo (Vector3 p) {
		MoveTo(p);
		transform.position = target;
	}

	public virtual void LateUpdate () {
		if (hasTarget)
			transform.position = Vector3.Lerp(transform.position, target,
				smoothPosition > 0 ? Mathf.Min(1, Time.deltaTime / smoothPosition) : 1);
	}
}

using UnityEngine;

// The main camera's view: its field of view (kept as wide whatever the screen's shape, closed in by extraZoom),
// the swimming view of a hallucinating player, and a walls-only view behind full-screen panels on mobile.
[System.Serializable]
public class CameraVisualControls : MonoBehaviour {
	public float horizontalFOV = 60;
	public float extraZoom = 1; // set by the player's camera each frame; above 1 closes in
	public float hallucinationSwim = 4; // degrees the view swims by while hallucinating
	private float normalFOV;
	private bool hallucinating;
	private int normalCullingMask;

	public virtual void Awake () {
		normalCullingMask = camera.cullingMask;
		CalculateNormalFOV();
	}

	public virtual void CalculateNormalFOV () {
		float aspect = (float)Screen.width / Screen.height;
		normalFOV = 2 * Mathf.Atan(Mathf.Tan(horizontalFOV * 0.5f * Mathf.Deg2Rad) / aspect) * Mathf.Rad2Deg;
	}

	public virtual void SetHallucinating (bool on) {
		hallucinating = on;
	}

	public virtual void SetWallsOnly (bool on) {
		camera.cullingMask = on ? Layers.AllWalls : normalCullingMask;
	}

	// From a point of the screen's viewport to the camera's: the controls change only the camera's own projection,
	// which the camera's rays already follow, so the two agree.
	public virtual Vector2 TransformViewportPoint (Vector2 p) {
		return p;
	}

	public virtual void LateUpdate () {
		float fov = 2 * Mathf.Atan(Mathf.Tan(normalFOV * 0.5f * Mathf.Deg2Rad) / extraZoom) * Mathf.Rad2Deg;
		if (hallucinating)
			fov += hallucinationSwim * Mathf.Sin(Time.time * 2);
		camera.fieldOfView = fov;
	}
}

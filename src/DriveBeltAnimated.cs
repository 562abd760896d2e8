/*
 * Each frame, reads the playback speed of driveFrom's clip. It turns driveTo by that amount along
 * driveToRotation and scrolls the shared material along uv by the same amount.
 */
using UnityEngine;

[System.Serializable]
public class DriveBeltAnimated : MonoBehaviour {
	public Animation driveFrom;
	public Transform driveTo;
	public Vector3 driveToRotation;
	public Vector2 uv;
	private Material mat;

	public DriveBeltAnimated() {
		driveToRotation = new Vector3(0, 0, 1);
		uv = new Vector2(1, 0);
	}
	public virtual void  Awake (){
		mat = this.renderer.material;
		this.renderer.sharedMaterial = mat;
	}

	public virtual void CopyMaterialTo(Renderer[] rs) {
		foreach(Renderer up in rs) up.sharedMaterial = mat;
	}
	
	public virtual void Update (){
		// Multiplied by frame time, so rotation and scroll advance at the clip speed per second.
		float speed = driveFrom[driveFrom.clip.name].speed * Time.deltaTime;
		if (driveTo) driveTo.transform.Rotate(speed * driveToRotation);
		mat.mainTextureOffset = mat.mainTextureOffset + uv * speed;
	}
}

/*
 * Each physics step, copies driveFrom's spin, scaled by driveRatio, to driveTo if one is set. It
 * also scrolls the material's texture along uv.
 */
using UnityEngine;

[System.Serializable]
public class DriveBelt : MonoBehaviour {
	public Rigidbody driveFrom;
	public Rigidbody driveTo;
	public float driveRatio;
	public float velocityWhenKinematic;
	public Vector2 uv;
	private Material mat;

	public DriveBelt() {
		driveRatio = 1f;
		uv = new Vector2(1, 0);
	}
	public virtual void  Awake (){
		// This renderer's own material instance is shared, so renderers given to CopyMaterialTo
		// scroll in step.
		mat = this.renderer.material;
		this.renderer.sharedMaterial = mat;
	}

	public virtual void CopyMaterialTo(Renderer[] rs) {
		foreach(Renderer up in rs) up.sharedMaterial = mat;
	}
	
	public virtual void FixedUpdate (){
		if (driveTo) driveTo.angularVelocity = driveFrom.angularVelocity * driveRatio;
		// While driveFrom is kinematic its spin does not drive the scroll, so the fixed
		// velocityWhenKinematic is used.
		float speed = !driveFrom.isKinematic ? driveFrom.angularVelocity.z : velocityWhenKinematic;
		mat.mainTextureOffset = mat.mainTextureOffset + uv * (Time.deltaTime * speed);
	}
}

/*
 * Each LateUpdate rotates this transform and every descendant away from its first recorded local
 * rotation by simplex noise that moves over time. The amplitude changes at each level down the
 * hierarchy. Rotations are stored and read in depth-first order.
 */
using UnityEngine;

[System.Serializable]
public class WriggleBones : MonoBehaviour
{
	public Vector3 wriggle = new Vector3(5, 5, 5);
	public Vector3 childWriggleMultiply = new Vector3(1.5f, 1.5f, 1.5f);
	public Vector3 childWriggleAdd = new Vector3(0, 0, 0);
	public float speed = 1;
	
	Vector3 space;
	Vector3[] initialRotation;
	float time;
	
	public virtual void LateUpdate () 
	{
		if (initialRotation == null){
			// Seeds the noise from the starting position and orientation, so separate instances
			// move differently.
			space = (transform.position + transform.eulerAngles)*123;
			initialRotation = new Vector3[0];
			GetInitialRotation(transform, 0);
		}
		time += Time.deltaTime*speed;
		Wriggle(transform, wriggle, 0);
	}

	public virtual void GetInitialRotation(Transform t, int index){
		initialRotation = (Vector3[]) Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Vector3), initialRotation, new Vector3[]{t.localRotation.eulerAngles});
		foreach (Transform child in t) GetInitialRotation(child, ++index);
	}

	// Returns the index after t's bones (initialRotation holds them depth first)
	public virtual int Wriggle(Transform t, Vector3 w, int index){
		// A different time offset per axis keeps the three axes from moving together.
		var rot = initialRotation[index] + Vector3.Scale(w, new Vector3((float) SimplexNoise.Noise(space, 12.3f+time),
			(float) SimplexNoise.Noise(space, 45.6f+time), (float) SimplexNoise.Noise(space, 7.89f+time)));
		Quaternion qt = t.localRotation;
		qt.eulerAngles = rot;
		t.localRotation = qt;
		// With the default settings the amplitude grows from 5 to 7.5 to 11.25 degrees down three
		// levels.
		var childW = Vector3.Scale(w, childWriggleMultiply) + childWriggleAdd;
		int next = index + 1;
		foreach (Transform child in t) next = Wriggle(child, childW, next);
		return next;
	}
	
	/// <summary>
	/// The component removes itself when the creature turns into a ragdoll.
	/// </summary>
	public virtual void OnRagdollize(Creature c){Object.Destroy(this);}

}

/*
 * On Awake, turns the object in its local space about the `rotation` axis by a random whole-number
 * angle.
 */
using System;
using UnityEngine;

[Serializable]
public class RotateRandomStart : MonoBehaviour
{
	public Vector3 rotation;
	public int randomRange;
	
	public RotateRandomStart (){
		rotation = new Vector3(0, 1, 0);
		randomRange = 360;
	}
	
	    public  virtual void  Awake (){
		    Quaternion rotation1 = new Quaternion();
		    // The integer Range excludes its maximum, so the default picks from 0 to 359 degrees.
		    rotation1.eulerAngles = rotation * UnityEngine.Random.Range(0, randomRange);
		    transform.localRotation = transform.localRotation * rotation1;
    }
    	    public  virtual void  Main (){}
}

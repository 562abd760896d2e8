/*
 * Spins the object from its starting local rotation at `rotation` degrees per second. The loop
 * runs once per frame and ends after OnRagdollize is received, leaving the last pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

[Serializable]
public class RotateWhileAlive : MonoBehaviour
{
	public Vector3 rotation;
	private Vector3 initRot;
	private bool alive;

	public RotateWhileAlive (){
		rotation = new Vector3(0, 360, 0);
		alive = true;
	}

	    public  virtual IEnumerator Start (){
		    initRot = transform.localRotation.eulerAngles;
		    // Checked after each frame's yield, so the loop exits on the first resume after alive
		    // is cleared.
		    while (alive){
		        Vector3 r = initRot + rotation*Time.time;
	    		transform.localRotation = Quaternion.Euler(r);
	    		yield return null;
		    }
		}
		
    	    public virtual void OnRagdollize ( Creature c  ){
    		    alive = false;
    	    }
    	    public  virtual void  Main (){}
}

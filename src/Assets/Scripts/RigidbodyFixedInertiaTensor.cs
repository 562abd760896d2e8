/*
 * Reads the inertia tensor and its rotation at Start and writes them back, so Unity keeps these
 * values instead of recomputing them automatically.
 */
using System;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(Rigidbody))]
public class RigidbodyFixedInertiaTensor : MonoBehaviour
{
		    public  virtual void  Start (){
		      	Vector3 d = rigidbody.inertiaTensor;
		     	rigidbody.inertiaTensor = d;
		     	Quaternion r = rigidbody.inertiaTensorRotation;
  		     	rigidbody.inertiaTensorRotation = r;
		     }

		    	    public  virtual void  Main (){}
}

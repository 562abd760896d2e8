/*
 * On Start, finds the nearest Rigidbody on this object or its ancestors and moves its center of
 * mass to this object's position.
 */
using System;
using UnityEngine;

[Serializable]
public class RigidbodyCenterOfMass : MonoBehaviour
{
		    public  virtual void  Start (){
		    	var t = transform;
		    	var p = t.position;
		    	Rigidbody r = null;
		    	while (t){
		    		r = (Rigidbody) t.GetComponent(typeof(Rigidbody)) as Rigidbody;
		    		if (r) break;
		    		t = t.parent;
		    	}
		     	// Converted into the rigidbody's local space; a Rigidbody must exist somewhere up
		     	// the chain.
		     	r.centerOfMass = t.InverseTransformPoint(p);
		     }
		    	    public  virtual void  Main (){}
}

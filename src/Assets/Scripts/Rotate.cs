/*
 * Spins the object from its starting local rotation at `rotation` degrees per second on each axis.
 */
using System;
using UnityEngine;

[Serializable]
public class Rotate : MonoBehaviour
{
     public Vector3 rotation;
     private Vector3 initRot;
     	
     	public Rotate (){
     		rotation = new Vector3(0, 360, 0);
     	}
     	
     	    public  virtual void  Start (){
     		    initRot = transform.localRotation.eulerAngles;
     	}
     	
     	    public  virtual void  Update (){
     		// The angle comes from total time rather than accumulating, so the default (0,360,0)
     		// gives one turn per second; % 360 keeps the values bounded.
     		Vector3 r = initRot + rotation*Time.time;
     		r.x%=360;
     		r.y%=360;
     		r.z%=360;
     		transform.localRotation = Quaternion.Euler(r);
     	}
     	    public  virtual void  Main (){}
}

/*
 * On Start, sets the world rotation from Euler angles, regardless of the parent's rotation.
 */
using System;
using UnityEngine;

[Serializable]
public class SetWorldRotation : MonoBehaviour
{
	public Vector3 rotation;
	
	    public  virtual void  Start (){
	    	transform.rotation = Quaternion.Euler(rotation);
	    }
	    	    public  virtual void  Main (){}
}

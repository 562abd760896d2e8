/*
 * Turns the object every frame so its forward axis points at the main camera.
 */
using System;
using UnityEngine;

[Serializable]
public class LookAtCamera : MonoBehaviour
{
		    public  virtual void  Update (){
		      	transform.LookAt(Camera.main.transform.position);
		     }
		     public  virtual void  Main (){}
}

/*
 * When enabled, turns off physics contacts between this object's collider and each collider in the
 * list.
 */
using System;
using UnityEngine;

[Serializable]
public class IgnoreCollisions : MonoBehaviour
{
     public Collider[] colliders;
		       public  virtual void  OnEnable (){
		      	foreach (Collider c in colliders){
     			Physics.IgnoreCollision(collider, c);
     		}
     	}
     	    public  virtual void  Main (){}

}

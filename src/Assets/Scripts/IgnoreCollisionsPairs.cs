/*
 * When enabled, reads the list as consecutive pairs, activates both objects of each pair, then
 * stops those two colliders from touching.
 */
using System;
using UnityEngine;

[Serializable]
public class IgnoreCollisionsPairs : MonoBehaviour
{
	public Collider[] colliders;
		       public  virtual void  OnEnable (){
		      	// Steps by two, so the array is expected to have an even length, with index i+1
		      	// present for each i.
		      	for (int i = 0; i < colliders.Length; i+=2)
     			{
     				colliders[i].gameObject.SetActive(true);
     				colliders[i+1].gameObject.SetActive(true);
     				Physics.IgnoreCollision(colliders[i], colliders[i+1]);
     			}
     		}
     		    public  virtual void  Main (){}

}

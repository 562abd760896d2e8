/*
 * Caches this object's Rigidbody on Awake in a public field for other components to read.
 */
using System;
using UnityEngine;

[Serializable]
public class PrimaryRigidbody : MonoBehaviour
{
 	/// <summary>
 	/// Not serialized, so it is neither saved nor shown in the inspector and only gets a value in
 	/// Awake.
 	/// </summary>
 	[NonSerialized]
 	public Rigidbody primaryRigidbody;
 	
		    public  virtual void  Awake (){
		     	primaryRigidbody = rigidbody;
		     }
		     	    public  virtual void  Main (){}
}

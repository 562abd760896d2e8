/*
 * A ScriptableObject asset that holds ragdoll setup data: source prefab, root transform, two
 * mirror name patterns, and per-transform collider size and joint kind.
 */
using System;
using UnityEngine;

[Serializable]
 public class Ragdollizer : ScriptableObject
 {
	public GameObject prefab;
 	public Transform root;
 	public string mirror1 = "_L$";
 	public string mirror2 = "_R$";
 	public TransformSetting[] transformSettings;
 	
 	
 	[Serializable]
 	public enum RagdollJoint
 	{
 		Ignore,
 		None,
 		Hinge,
 		NoCollider
 	}
 	
 	[Serializable]
 	public class TransformSetting
 	{
 		public Transform t;
 		public float radius = 0.1f;
 		public float length;
 		public bool foldOut;
 		public RagdollJoint joint = RagdollJoint.Ignore;
 	}
 }

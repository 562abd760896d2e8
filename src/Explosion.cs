using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class Explosion : MonoBehaviour
{
	public Vector3 offset;

	public float force;

	public float radius;

	public float upwardsModifier;

	public ForceMode mode;

	public bool childrenOnly;

	public Explosion()
	{
		mode = ForceMode.Force;
		childrenOnly = true;
	}

	public virtual void Start()
	{
		Vector3 vector = base.transform.TransformPoint(offset);
		Rigidbody[] array = null;
		if (childrenOnly)
		{
			array = GetComponentsInChildren<Rigidbody>();
		}
		else
		{
			array = new Rigidbody[0];
			Collider[] array2 = Physics.OverlapSphere(vector, radius);
			int i = 0;
			for (int num = array2.Length; i < num; i++)
			{
				if ((bool)array2[i].attachedRigidbody)
				{
					array = (Rigidbody[])RuntimeServices.AddArrays(typeof(Rigidbody), array, new Rigidbody[1] { array2[i].attachedRigidbody });
				}
			}
		}
		int j = 0;
		Rigidbody[] array3 = array;
		for (int k = array3.Length; j < k; j++)
		{
			array3[j].AddExplosionForce(force, vector, radius, upwardsModifier, mode);
		}
	}

	public virtual void Main()
	{
	}
}

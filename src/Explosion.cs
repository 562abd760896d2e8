/*
 * Applies a one-off explosion force in Start at a world point derived from offset. Targets are
 * either the rigidbodies on this object and its children, or each attached rigidbody found by
 * colliders within radius.
 */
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
		// TransformPoint applies position, rotation and scale, so offset is in local units.
		Vector3 vector = base.transform.TransformPoint(offset);
		Rigidbody[] bodies = null;
		if (childrenOnly)
		{
			bodies = GetComponentsInChildren<Rigidbody>();
		}
		else
		{
			bodies = new Rigidbody[0];
			Collider[] colliders = Physics.OverlapSphere(vector, radius);
			int i = 0;
			for (int num = colliders.Length; i < num; i++)
			{
				if ((bool)colliders[i].attachedRigidbody)
				{
					// The array grows by one element per hit.
					bodies = (Rigidbody[])RuntimeServices.AddArrays(typeof(Rigidbody), bodies, new Rigidbody[1] { colliders[i].attachedRigidbody });
				}
			}
		}
		int j = 0;
		for (int k = bodies.Length; j < k; j++)
		{
			bodies[j].AddExplosionForce(force, vector, radius, upwardsModifier, mode);
		}
	}

	public virtual void Main()
	{
	}
}

/*
 * Moves this object along a path of points and sends "ActivateEffect" to the effect object at each
 * effective point as it passes. Callers set the points, their effective flags, the effect and the
 * duration before Start runs, and pointsEffective needs an entry for every point. Start plays the
 * flight, charges the activator the remaining time and fires any points not yet reached. It then
 * removes the visual, drops an optional item at the end, and destroys itself once the particles
 * have died out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class EffectMoveAlongPath : MonoBehaviour
{
	public float scaleTo;
	
	public bool scaleEnergy;
	
	public Vector3 placeRotation;
	
	public Vector3 placeOffset;
	
	/// <summary>
	/// Caps the on-screen flight time, while duration is the time charged to the activator.
	/// </summary>
	public float maxVisualDuration;
	
	private float totalLength;
	
	private Vector3[] points;
	
	private bool[] pointsEffective;
	
	private float duration;
	
	private GameObject effect;
	
	private Creature activator;
	
	private Item item;
	
	[NonSerialized]
	public Item placeAtFinalLocation;
	
	[NonSerialized]
	public bool continueThrowingPotion;
	
	[NonSerialized]
	public bool freezeUI;
	
	/// <summary>
	/// Counts Stop coroutines whose emitter still has live particles. Start destroys the object
	/// only after this returns to zero.
	/// </summary>
	private int waiters;

	public EffectMoveAlongPath()
	{
		scaleTo = 1f;
		placeRotation = Vector3.zero;
		placeOffset = Vector3.zero;
		maxVisualDuration = 0.5f;
		duration = 1f;
	}

	public virtual void SetDuration(float d)
	{
		duration = d;
	}

	public virtual void SetPoints(Vector3[] p)
	{
		totalLength = Util.PathLength(p);
		points = p;
	}

	public virtual void SetPointsEffective(bool[] p)
	{
		pointsEffective = p;
	}

	public virtual void SetEffect(Creature act, Item it, GameObject ef)
	{
		activator = act;
		item = it;
		effect = ef;
	}

	public virtual IEnumerator Start()
	{
		GameObject visgo = default(GameObject);
		Component[] pes = GetComponentsInChildren(typeof(ParticleEmitter));
		if (points.Length < 2)
		{
			yield break;
		}
		if (freezeUI)
		{
			UI.AddActiveVisualEffect();
		}
		Transform vis = transform.Find("Visual");
		// With no "Visual" child, a weapon or potion is shown by a copy of the item with physics
		// off and no Item component, posed by placeRotation and placeOffset.
		if (!vis && (bool)item && (item.type.category == ItemCategory.Weapon || item.type.category == ItemCategory.Potion))
		{
			visgo = (GameObject)Instantiate(item.gameObject);
			Component[] b = visgo.GetComponentsInChildren(typeof(Rigidbody));
			for (int i = 0; i < b.Length; i++)
			{
				Rigidbody obj = b[i] as Rigidbody;
				obj.isKinematic = true;
				obj.detectCollisions = false;
			}
			Destroy(visgo.GetComponent<Item>());
			vis = visgo.transform;
			vis.parent = transform;
			vis.localRotation = Quaternion.Euler(placeRotation);
			vis.localPosition = vis.localRotation * placeOffset;
		}
		float startTime = Time.time;
		Vector3 initialScale = transform.localScale;
		float[] initialMinSize = new float[pes.Length];
		float[] initialMaxSize = new float[pes.Length];
		float[] initialMaxEnergy = new float[pes.Length];
		for (int k = 0; k < pes.Length; k++)
		{
			ParticleEmitter pe = pes[k] as ParticleEmitter;
			initialMinSize[k] = pe.minSize;
			initialMaxSize[k] = pe.maxSize;
			initialMaxEnergy[k] = pe.maxEnergy;
		}
		int m = 0;
		while (true)
		{
			float t = Time.time - startTime;
			// The flight ends once t passes the smaller of duration and maxVisualDuration. For
			// example, duration 1 and maxVisualDuration 0.5 end after about 0.5 s and charge the
			// remaining 0.5 at once.
			if (t > duration || !(t <= maxVisualDuration))
			{
				float xs = duration - t;
				if (!(xs <= 0))
				{
					activator.UseTime(xs);
				}
				// Points skipped by fast frames are fired here, so each effective point fires
				// once.
				while (m < points.Length)
				{
					if (pointsEffective[m])
					{
						effect.SendMessage("ActivateEffect", new EffectInput(activator, item, points[m]));
					}
					m++;
				}
				break;
			}
			// d is the distance travelled so far, and the loop subtracts whole segments until it
			// finds the one holding d. For example, with points at x=0, 3, 5 and a 0.5 s flight,
			// t=0.4 gives d=4. The first segment (3) is passed, leaving 1 of the second, so the
			// object is placed at x=4.
			float d = totalLength * t / Mathf.Min(duration, maxVisualDuration);
			int n = 0;
			while (n + 1 < points.Length)
			{
				float dd = (points[n] - points[n + 1]).magnitude;
				if (!(dd < d))
				{
					transform.position = Vector3.Lerp(points[n], points[n + 1], d / dd);
					transform.LookAt(points[n + 1]);
					if (scaleTo != 1f)
					{
						// Scale goes linearly from 1 to scaleTo over the flight, applied to the
						// transform and to the emitters' starting sizes.
						float s = Mathf.Lerp(1f, scaleTo, t / Mathf.Min(duration, maxVisualDuration));
						transform.localScale = initialScale * s;
						for (int k = 0; k < pes.Length; k++)
						{
							ParticleEmitter pe = pes[k] as ParticleEmitter;
							pe.minSize = initialMinSize[k] * s;
							pe.maxSize = initialMaxSize[k] * s;
							if (scaleEnergy)
							{
								pe.maxEnergy = initialMaxEnergy[k] * s;
							}
						}
					}
					// m is the first unfired point. Every point up to the start of the current
					// segment fires once as m moves past it.
					for (; n >= m; m++)
					{
						if (pointsEffective[m])
						{
							effect.SendMessage("ActivateEffect", new EffectInput(activator, item, points[m]));
						}
					}
					break;
				}
				d -= dd;
				n++;
			}
			yield return new WaitForFixedUpdate();
		}
		if ((bool)visgo)
		{
			Destroy(visgo);
		}
		else if ((bool)item && (bool)vis)
		{
			Destroy(vis.gameObject);
		}
		waiters = 0;
		for (int emitterIndex = 0; emitterIndex < pes.Length; emitterIndex++)
		{
			Component emitterComponent = pes[emitterIndex];
			// Each Stop raises waiters before its first yield, so the count is complete before the
			// final wait.
			StartCoroutine(Stop(emitterComponent as ParticleEmitter));
		}
		if ((bool)placeAtFinalLocation)
		{
			// The item is turned along the last segment, offset in its own frame and pushed along
			// it at 10 units per second.
			Vector3 dir = points[points.Length - 1] - points[points.Length - 2];
			placeAtFinalLocation.blameOwner = placeAtFinalLocation.owner;
			placeAtFinalLocation.RemoveFromInventories();
			placeAtFinalLocation.transform.position = transform.position;
			placeAtFinalLocation.transform.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(placeRotation);
			placeAtFinalLocation.transform.position = placeAtFinalLocation.transform.TransformPoint(placeOffset);
			placeAtFinalLocation.SetActive(true);
			Component componentInChildren = placeAtFinalLocation.GetComponentInChildren(typeof(Rigidbody));
			Rigidbody rb = componentInChildren as Rigidbody;
			if ((bool)rb)
			{
				rb.AddForce(dir.normalized * 10f, ForceMode.VelocityChange);
			}
			if (placeAtFinalLocation.type.category == ItemCategory.Potion)
			{
				if (continueThrowingPotion)
				{
					yield return StartCoroutine(placeAtFinalLocation.MonitorThrow(true));
				}
				else
				{
					placeAtFinalLocation.Break(Player.CanSee(placeAtFinalLocation), string.Empty, false);
				}
			}
			// This is checked again because the throw or the break may have destroyed the item.
			if ((bool)placeAtFinalLocation)
			{
				placeAtFinalLocation.blameOwner = null;
			}
		}
		if ((bool)item && !item.type.identified && item.type.category == ItemCategory.Wand && (bool)item.owner && item.owner.IsPlayer())
		{
			Player.UnclearHappens(item);
		}
		if (freezeUI)
		{
			UI.RemoveActiveVisualEffect();
		}
		while (waiters != 0)
		{
			yield return null;
		}
		Destroy(gameObject);
	}

	public virtual IEnumerator Stop(ParticleEmitter pe)
	{
		waiters++;
		if ((bool)pe)
		{
			pe.emit = false;
		}
		while ((bool)pe && pe.particleCount > 0)
		{
			yield return null;
		}
		waiters += -1;
	}

	public virtual void OnDrawGizmos()
	{
		if (points != null)
		{
			Gizmos.color = Color.white;
			for (int i = 0; i + 1 < points.Length; i++)
			{
				Gizmos.DrawLine(points[i], points[i + 1]);
			}
		}
	}

	public virtual void Main()
	{
	}
}

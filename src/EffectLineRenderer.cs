/*
 * Shows a line effect along the given points for a set time, then stops its child particle
 * emitters, waits until their particles are gone, and destroys its object. SetPoints must be
 * called before Start runs, since Start reads the points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class EffectLineRenderer : MonoBehaviour
{
	private float totalLength;
	
	private Vector3[] points;
	
	private float duration;
	
	private LineRenderer lineRenderer;
	
	private int waiters;

	public EffectLineRenderer()
	{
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

	public virtual IEnumerator Start()
	{
		lineRenderer = GetComponent<LineRenderer>();
		lineRenderer.SetVertexCount(points.Length);
		int i = 0;
		while (i < points.Length)
		{
			lineRenderer.SetPosition(i, points[i]);
			i++;
		}
		yield return new WaitForSeconds(duration);
		Component[] pes = GetComponentsInChildren(typeof(ParticleEmitter));
		// Each Stop coroutine increments waiters before its first yield and decrements it once its
		// emitter is empty, so the loop below waits for all of them.
		waiters = 0;
		for (int num = 0; num < pes.Length; num++)
		{
			StartCoroutine(Stop(pes[num] as ParticleEmitter));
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
		pe.emit = false;
		while (pe.particleCount > 0)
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

/*
 * Plays a two-stage particle effect between two creatures. ActivateEffect starts a copy of
 * activatorParticles at the activator's hot spot, waits delayBeforeTarget seconds, then starts a
 * copy of targetParticles near the target's targetHotSpot. Each copy runs its own coroutine that
 * re-aims its velocity and particle rotation along the line between the hot spots every frame,
 * until the copy or either creature is destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class VisualRotatedParticles : MonoBehaviour
{
	public ParticleEmitter activatorParticles;

	public ParticleEmitter targetParticles;

	public float speedOut;

	public float speedIn;

	public float targetDistance;

	public string targetHotSpot;

	public float delayBeforeTarget;

	public VisualRotatedParticles()
	{
		speedOut = 1f;
		speedIn = 1f;
		targetDistance = 1f;
		targetHotSpot = "Head";
		delayBeforeTarget = 0.5f;
	}

	public virtual IEnumerator ActivateEffect(EffectInput input)
	{
		StartCoroutine_Auto(CreateParticles(activatorParticles, true, input.activator, input.target, input.activatorHotSpot, targetHotSpot));
		yield return new WaitForSeconds(delayBeforeTarget);
		StartCoroutine_Auto(CreateParticles(targetParticles, false, input.activator, input.target, input.activatorHotSpot, targetHotSpot));
	}

	public virtual IEnumerator CreateParticles(ParticleEmitter pe, bool atFrom, Creature fromc, Creature toc, string fh, string th)
	{
		if (!(bool)pe || !(bool)fromc || !(bool)toc)
		{
			yield break;
		}
		ParticleEmitter emitter = (ParticleEmitter)UnityEngine.Object.Instantiate(pe);
		while ((bool)emitter && (bool)fromc && (bool)toc)
		{
			Vector3 from = fromc.HotSpot(fh);
			Vector3 to = toc.HotSpot(th);
			Vector3 direction = (to - from).normalized;
			emitter.worldVelocity = direction * (atFrom ? speedOut : speedIn);
			if (atFrom)
			{
				emitter.transform.position = from;
			}
			else
			{
				// The emitter sits targetDistance back toward the activator, so with the default
				// it is 1 unit short of the target's hot spot.
				emitter.transform.position = to - direction * targetDistance;
			}
			// This is the angle in degrees from +y toward +x; the target stage turns it 180 so its
			// particles face back along the line.
			float angle = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
			if (!atFrom)
			{
				angle += 180f;
			}
			Particle[] particles = emitter.particles;
			for (int i = 0; i < particles.Length; i++)
			{
				particles[i].rotation = angle;
			}
			emitter.particles = particles;
			yield return null;
		}
	}

	public virtual void Main()
	{
	}
}

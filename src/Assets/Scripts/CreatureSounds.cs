/*
 * Plays footstep and ladder sounds from animation events through the creature's audio source,
 * using the current room's reverb and a small random pitch jitter on each step.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[System.Serializable]
public class CreatureSounds : MonoBehaviour 
{
	private AudioSource aud;

	private AudioReverbFilter reverb;

	private Creature creature;

	public virtual void Awake()
	{
		// An existing AudioSource is reused together with any reverb filter already present;
		// otherwise both are added.
		if ((this.audio))
		{
			this.aud = ((AudioSource)this.audio);
			this.reverb = ((AudioReverbFilter)this.gameObject.GetComponent(typeof(AudioReverbFilter)));
		}
		else
		{
			this.aud = ((AudioSource)this.gameObject.AddComponent(typeof(AudioSource)));
			this.aud.playOnAwake = false;
			this.aud.minDistance = Sound.instance.soundMinDistance;
			this.reverb = ((AudioReverbFilter)this.gameObject.AddComponent(typeof(AudioReverbFilter)));
		}
		this.creature = (Util.GetComponentInParent(this, typeof(Creature)) as Creature);
	}
	
	public virtual void FootStep(AnimationEvent e)
	{
		// A step sounds only when the creature is grounded and the event's clip weight is above
		// 0.1, so clips fading out of a crossfade stay silent.
		if (this.creature.IsGroundedWithTimeout() && !(e.animationState.weight <= 0.1f))
		{
			if (!this.aud.isPlaying)
			{
				// The reverb is switched only while the source is silent, so a sound that is
				// playing keeps its reverb.
				this.reverb.reverbPreset = Dungeon.ReverbAt(this.creature.CurrentRoom());
			}
			// The jitter adds -0.075 to 0.175 to the pitch, and the volume follows the clip's
			// weight.
			this.aud.pitch = Sound.footStep.basePitch * e.floatParameter + (UnityEngine.Random.value - 0.3f) * 0.25f;
			this.aud.PlayOneShot(Sound.footStep.clip, e.animationState.weight * Sound.footStep.baseVolume);
		}
	}
	public virtual void ClimbLadder(AnimationEvent e)
	{
		if (this.creature.IsClimbing())
		{
			if (!this.aud.isPlaying)
			{
				this.reverb.reverbPreset = Dungeon.ReverbAt(this.creature.CurrentRoom());
			}
			// The ladder jitter is smaller, from -0.015 to 0.035.
			this.aud.pitch = Sound.climbLadder.basePitch * e.floatParameter + (UnityEngine.Random.value - 0.3f) * 0.05f;
			this.aud.PlayOneShot(Sound.climbLadder.clip, e.animationState.weight * Sound.climbLadder.baseVolume);
		}
	}
}

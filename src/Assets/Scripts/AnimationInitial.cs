/*
 * Sets up a clip's playback when the object starts: an optional wrap mode, a randomized speed
 * multiplier on the default clip, and extra mixing transforms for each listed clip.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[System.Serializable]
public class InitialMixingTransform 
{
	public AnimationClip clip;

	public Transform transform;
}

[System.Serializable]
public class AnimationInitial : MonoBehaviour 
{
	public float initialSpeed;

	public float initialSpeedRandom;

	public WrapMode wrapMode;

	public InitialMixingTransform[] mixingTransforms;

	public AnimationInitial()
	{
		this.initialSpeed = 1f;
	}

	public virtual void Start()
	{
		if (this.wrapMode != WrapMode.Default)
		{
			this.animation.wrapMode = this.wrapMode;
		}
		// The speed is multiplied by initialSpeed plus up to initialSpeedRandom; with 1 and 0.5
		// and a random value of 0.4, the factor is 1.2.
		this.animation[this.animation.clip.name].speed = this.animation[this.animation.clip.name].speed * (this.initialSpeed + this.initialSpeedRandom * UnityEngine.Random.value);
		InitialMixingTransform[] items = this.mixingTransforms;
		for (int j = 0, up = items.Length; j < up; j += 1)
		{
			InitialMixingTransform it = items[j];
			this.animation[it.clip.name].AddMixingTransform(it.transform);
		}
	}
}

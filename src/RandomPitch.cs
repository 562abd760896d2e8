/*
 * Every frame, sets the AudioSource pitch to its starting pitch plus range times simplex noise
 * sampled at time multiplied by speed.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class RandomPitch : MonoBehaviour
{
	public float range = 1;
	public float speed = 1;
	
	public IEnumerator Start ()
	{
		var basePitch = audio.pitch;
		while (Application.isPlaying) {
			audio.pitch = basePitch + range*SimplexNoise.Noise(1, Time.time*speed);
			yield return null;
		}
	}
}

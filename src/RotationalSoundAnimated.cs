/*
 * Drives this object's audio from the playback speed of driveFrom's clip. Pitch is speed times
 * pitchMultiplier, held at minimumPitch when lower. Volume eases toward the starting volume times
 * the multiplier times speed, or toward zero while the watched object is inactive.
 */
using UnityEngine;

[System.Serializable]
public class RotationalSoundAnimated : MonoBehaviour {
	public Animation driveFrom;
	public float volumeMultiplier;
	public float pitchMultiplier;
	public float minimumPitch;
	public GameObject volumeOffIfObjectDisabled;
	private float initVolume;
	public float volumeChangeSpeed;

	public RotationalSoundAnimated() {
		volumeMultiplier = 1f;
		pitchMultiplier = 1f;
		minimumPitch = float.NegativeInfinity;
		volumeChangeSpeed = 1f;
	}
	public virtual void Awake () {
		initVolume = audio.volume;
	}
	public virtual void Update () {
		float speed = driveFrom[driveFrom.clip.name].speed;
		float pitch = pitchMultiplier * speed;
		if (pitch < minimumPitch) audio.pitch = minimumPitch;
		else audio.pitch = pitch;
		// At speed 2, multiplier 1 and starting volume 0.5, the target is 1. With
		// volumeChangeSpeed 1 at 60 fps, each frame closes about a sixtieth of the gap.
		float volume = volumeOffIfObjectDisabled && !volumeOffIfObjectDisabled.activeSelf ? 0 : initVolume * volumeMultiplier * speed;
		audio.volume = Mathf.Lerp(audio.volume, volume, Time.deltaTime * volumeChangeSpeed);
	}
}

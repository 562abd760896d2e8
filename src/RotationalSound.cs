/*
 * Each frame, sets this object's audio pitch and volume from the rigidbody's spin speed. Pitch is
 * zero below minimumPitch. Volume eases toward its target, which is zero while the watched object
 * is inactive.
 */
using UnityEngine;

[System.Serializable]
public class RotationalSound : MonoBehaviour {
	public float volumeMultiplier;
	public float pitchMultiplier;
	public float minimumPitch;
	public GameObject volumeOffIfObjectDisabled;
	private float initVolume;
	public float volumeChangeSpeed;

	public RotationalSound() {
		volumeMultiplier = 1f;
		pitchMultiplier = 1f;
		minimumPitch = float.NegativeInfinity;
		volumeChangeSpeed = 1f;
	}
	public virtual void Start () {
		initVolume = audio.volume;
	}
	public virtual void Update () {
		float speed = rigidbody.angularVelocity.magnitude;
		float pitch = pitchMultiplier * speed;
		// Below the minimum, pitch drops to 0, unlike RotationalSoundAnimated, which holds it at
		// the minimum.
		if (pitch < minimumPitch) audio.pitch = 0;
		else audio.pitch = pitch;
		float volume = volumeOffIfObjectDisabled && !volumeOffIfObjectDisabled.activeSelf ? 0 : initVolume * volumeMultiplier * speed;
		// Lerping by deltaTime times volumeChangeSpeed eases the volume toward its target instead
		// of jumping.
		audio.volume = Mathf.Lerp(audio.volume, volume, Time.deltaTime * volumeChangeSpeed);
	}
}

/*
 * Shakes the camera by rebuilding its pose from the position and rotation saved in Start before
 * every cull, adding simplex-noise offsets sampled along time. Yaw, pitch and positional offsets
 * all scale with cameraShake, so zero holds the camera at its start pose.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class CameraShake : MonoBehaviour
{
	public float cameraShake;

	private int step;

	private Vector3 startPos;

	private Quaternion startRot;

	public CameraShake()
	{
		cameraShake = 0.2f;
	}

	public virtual void Start()
	{
		startPos = base.transform.position;
		startRot = base.transform.rotation;
	}

	public virtual void OnPreCull()
	{
		float time = Time.time;
		float shake = cameraShake;
		float yawAmplitude = 2f * shake;
		float pitchAmplitude = 2f * shake;
		// Speeds also scale with cameraShake, so stronger shake also changes faster.
		float rotationSpeed = 2f * shake;
		Vector3 positionAmplitude = Vector3.one * (1f * shake);
		float positionSpeed = 0.2f * shake;
		float noiseSeed = 123.45f;
		float yaw = SimplexNoise.Noise(noiseSeed, 200f + time * rotationSpeed) * yawAmplitude;
		float pitch = SimplexNoise.Noise(noiseSeed, 1000f + time * rotationSpeed) * pitchAmplitude;
		Quaternion quaternion = Quaternion.AngleAxis(yaw, Vector3.up) * Quaternion.AngleAxis(pitch, Vector3.right);
		Vector3 shakeOffset = Vector3.Scale(positionAmplitude, new Vector3(SimplexNoise.Noise(noiseSeed, 2000f + time * positionSpeed), SimplexNoise.Noise(noiseSeed, 3000f + time * positionSpeed), SimplexNoise.Noise(noiseSeed, 4000f + time * positionSpeed)));
		// Offsets are added to the saved start pose rather than the current pose, so shake never
		// accumulates across frames.
		base.transform.position = startPos + shakeOffset;
		base.transform.rotation = startRot * quaternion;
	}

	public virtual void Main()
	{
	}
}

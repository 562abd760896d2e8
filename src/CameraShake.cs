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
		float num = cameraShake;
		float num2 = 2f * num;
		float num3 = 2f * num;
		float num4 = 2f * num;
		Vector3 vector = Vector3.one * (1f * num);
		float num5 = 0.2f * num;
		float num6 = 123.45f;
		float angle = SimplexNoise.Noise(num6, 200f + time * num4) * num2;
		float angle2 = SimplexNoise.Noise(num6, 1000f + time * num4) * num3;
		Quaternion quaternion = Quaternion.AngleAxis(angle, Vector3.up) * Quaternion.AngleAxis(angle2, Vector3.right);
		Vector3 vector2 = Vector3.Scale(vector, new Vector3(SimplexNoise.Noise(num6, 2000f + time * num5), SimplexNoise.Noise(num6, 3000f + time * num5), SimplexNoise.Noise(num6, 4000f + time * num5)));
		base.transform.position = startPos + vector2;
		base.transform.rotation = startRot * quaternion;
	}

	public virtual void Main()
	{
	}
}

/*
 * At start, creates a square ARGB32 texture of textureSize pixels without mipmaps and assigns it
 * as the main texture of this object's own material instance.
 */
using UnityEngine;

[System.Serializable]
public class Snowfall : MonoBehaviour
{
	public Renderer texturePlane;
	public Vector3 textureScale = Vector3.one;
	public Vector3 textureOffset = Vector3.zero;
	public int textureSize = 256;

	private Texture2D texture;

	public void Start ()
	{
		texture = new Texture2D(textureSize, textureSize, TextureFormat.ARGB32, false);
		renderer.material.mainTexture = texture;
	}

	public void OnParticleCollision ()
	{
	}

	public void Update ()
	{
	}
}

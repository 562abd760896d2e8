/*
 * Sets the renderer's material colour once, on Awake.
 */
using UnityEngine;

[System.Serializable]
public class TextMeshSetColor : MonoBehaviour {
	public Color color = Color.black;
	
	public virtual void Awake() {
		// renderer.material gives this object its own material instance, so other objects sharing
		// that material keep their colour.
		this.renderer.material.color = color;
	}
	
	public void Main() {
		
	}
}

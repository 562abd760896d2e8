/*
 * While hovered, holding the right mouse button swaps the object for its explosion prefab;
 * otherwise a left click opens the configured URL.
 */
using UnityEngine;

[System.Serializable]
public class ClickToURL : MonoBehaviour {
	public Material hoverMaterial;
	public string clickUrl;
	public GameObject explosion;
	public Renderer[] renderers;
	
    Material exitMaterial;
	bool hovered;
	
	public void Start ()
    {
		exitMaterial = renderer.sharedMaterial;
	}
	
	public void Update ()
    {
		if (hovered) {
			if (Input.GetMouseButton(1) && explosion) {
				// The spawned copy gets its own Rigidbody carrying this object's velocity, so the
				// debris keeps moving as the original did.
				var obj = Instantiate(explosion, transform.position, transform.rotation) as GameObject;
				var rb = obj.AddComponent<Rigidbody>();
				rb.velocity = rigidbody.velocity;
				Destroy(gameObject);
			} else if (Input.GetMouseButtonDown(0) && !string.IsNullOrEmpty(clickUrl)) {
				UI.OpenURL(clickUrl, true);
			}
        }
	}
}

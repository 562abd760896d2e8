/*
 * While the object is hovered, pressing the left mouse button switches a target on, and releasing
 * the button anywhere switches it off again. The pressed flag ensures only a release that follows
 * a hovered press turns the target off.
 */
using UnityEngine;

[System.Serializable]
public class ClickToEnable : MonoBehaviour {
	public Material hoverMaterial;
	public Renderer[] renderers;
	public GameObject enableObject;
	public string specificComponentType;
	public ParticleSystem particles;
	
    /// <summary>
    /// Looked up by type name in Start; when set, only this component is toggled instead of the
    /// whole enableObject, and a component that is not a Behaviour leaves it null.
    /// </summary>
    Behaviour specificComponent;
    Material exitMaterial;
	bool hovered, pressed;
	
	void SetTargetEnabled (bool on) {
		if (enableObject) {
			if (specificComponent) specificComponent.enabled = on;
			else enableObject.SetActive(on);
		}
		if (particles) particles.enableEmission = on;
	}
	
	public void Start ()
    {
		if (renderers.Length > 0) exitMaterial = renderers[0].sharedMaterial;
		if (!string.IsNullOrEmpty(specificComponentType)) specificComponent = enableObject.GetComponent(specificComponentType) as Behaviour;
	}
	
	public void Update ()
    {
		if (hovered) {
			if (Input.GetMouseButtonDown(0)) {
				SetTargetEnabled(true);
				pressed = true;
			}
        }
        if (Input.GetMouseButtonUp(0)) {
			if (pressed) SetTargetEnabled(false);
			pressed = false;
		}
	}
}

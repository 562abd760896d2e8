/*
 * Records the assigned light's colour at start as the exit colour, so changeLight must be assigned
 * before Start runs.
 */
using UnityEngine;

[System.Serializable]
public class ClickToURLWithLight : MonoBehaviour {
	public Color hoverColor;
	public string clickUrl;
	public Light changeLight;
	
    Color exitColor;
	
	public void Start ()
    {
		exitColor = changeLight.color;
	}
}

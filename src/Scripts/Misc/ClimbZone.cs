/*
 * A component with no behavior, holding only two public boolean flags, top and bottom.
 */
using UnityEngine;

public class ClimbZone : MonoBehaviour {
	public bool top = false;
	public bool bottom = false;
}

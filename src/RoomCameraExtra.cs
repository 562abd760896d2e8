/*
 * Serializable bundle of a camera position, zoom value and influence weight.
 */
using UnityEngine;

[System.Serializable]
public class RoomCameraExtra {
	
	public Vector3 position;
	public float	zoom;
	public float	influence;
	
}

/*
 * Wobbles the object around its starting pose every frame, using simplex noise over time for each
 * position and rotation axis.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class RandomMovement : MonoBehaviour
{
	public Vector3 movement = new Vector3(1,1,1);
	public float moveSpeed = 1;
	public Vector3 rotation = new Vector3(10,10,10);
	public float rotateSpeed = 1;
	
	public IEnumerator Start ()
	{
		var baseP = transform.position;
		var baseR = transform.localRotation;
		while (Application.isPlaying) {
			
			// Seeds 4 to 6 drive rotation and seeds 1 to 3 drive position, so no two axes move in
			// step; the two vectors scale each axis.
			transform.localRotation = baseR * Quaternion.Euler(Vector3.Scale(rotation, new Vector3(SimplexNoise.Noise(4, Time.time*rotateSpeed), SimplexNoise.Noise(5, Time.time*rotateSpeed), SimplexNoise.Noise(6, Time.time*rotateSpeed))));
			transform.position = baseP + Vector3.Scale(movement, new Vector3(SimplexNoise.Noise(1, Time.time*moveSpeed), SimplexNoise.Noise(2, Time.time*moveSpeed), SimplexNoise.Noise(3, Time.time*moveSpeed)));
			yield return null;
		}
	}
}

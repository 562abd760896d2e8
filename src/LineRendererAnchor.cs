/*
 * Each frame while playing, pins the first point of this object's LineRenderer to the object's own
 * world position.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class LineRendererAnchor : MonoBehaviour
{
	public IEnumerator Start ()
	{
		LineRenderer lr = GetComponent<LineRenderer>();
		while (Application.isPlaying) {
			lr.SetPosition(0,transform.position);
			yield return null;
		}
	}
}

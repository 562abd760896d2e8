/*
 * While the main menu is shown, repeatedly spawns random prefabs, launches them with a velocity
 * and keeps them in a list. Objects that fall below minY are destroyed. Once the list reaches
 * maxObjects, the oldest objects are handed to SlowDestroy, which shrinks them and moves them away
 * before removing them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class SpawnPhysicalObjects : MonoBehaviour
{
	// the rest is configurable
	public int maxObjects = 40;
	public float minPeriod = 0.5f;
	public float maxPeriod = 1;
	public float randomDirection = 0.1f; // in addition to normal up
	public bool aboutForward;// instead of up
	public Vector3 randomOffset = Vector3.zero;
	public bool randomRotation = true;
	public float minSpeed = 1;
	public float maxSpeed = 2;
	public float minScale = 1;
	public float maxScale = 1;
	public float minY = -10; // destroys object when it goes this far down
	
	public GameObject[] objects;
	public GameObject addChild;
	
	public Vector3 disappearVector = new Vector3(0,-2,0);
	public Vector3 disappearScale = Vector3.one;
	public float disappearTime = 1;
	public bool disappearKinematic = true;
	
	public IEnumerator Start ()
	{
        var obj = new List<GameObject>();// max 40 flying about at a time!
		while (Application.isPlaying) {
			// Outside these conditions the loop only waits one frame and checks again, so spawning
			// resumes as soon as they hold.
			if (UI.mode==UIMode.Menus && UI.menu==Menu.Main && objects.Length > 0 && (UI.serverVersion==ServerVersion.Stable || UI.LoggedIn())) {
				var ob = Instantiate(objects[Random.Range(0,objects.Length)], transform.position + Vector3.Scale(new Vector3(Random.value*2-1, Random.value*2-1, Random.value*2-1), randomOffset), !randomRotation ? Quaternion.identity : Random.rotation) as GameObject;
				// Multiplying two random values biases the scale towards minScale: with min 1, max
				// 3 and both values at 0.5, the scale is 1 + 0.25*2 = 1.5.
				ob.transform.localScale = (minScale + Random.value*Random.value*(maxScale-minScale)) * Vector3.one;
				ob.rigidbody.AddForce(((!aboutForward ? transform.up : transform.forward) + Random.onUnitSphere*randomDirection).normalized * Random.Range(minSpeed, maxSpeed), ForceMode.VelocityChange);
				obj.Add(ob);
				if (addChild) {
					var child = Instantiate(addChild, transform.position, ob.transform.rotation) as GameObject;
					child.transform.parent = ob.transform;
				}
				// Fallen objects are gathered first because removing them from obj while iterating
				// over it would throw.
				var togo = new List<GameObject>();
				foreach (GameObject other in obj) {
					if (!other) continue;
					if (other.transform.position.y < minY) togo.Add(other);
				}
				foreach (GameObject other in togo) {
					obj.Remove(other);
					Destroy(other);
				}
				// Trimming to one below maxObjects leaves room for the next spawn; the oldest
				// entry is always at index 0.
				while (obj.Count >= maxObjects) {
					// wait top destroy it slowly
					if (obj[0]) StartCoroutine(SlowDestroy(obj[0]));
					obj.RemoveAt(0);
				}
				yield return new WaitForSeconds(Random.Range(minPeriod, maxPeriod));
			} else yield return null;
		}
	}
	
	public IEnumerator SlowDestroy (GameObject ob)
	{
		if (disappearKinematic) foreach (Rigidbody rb in ob.GetComponentsInChildren<Rigidbody>()) rb.isKinematic = true;
		var st = Time.time + disappearTime;
		var iscale = ob.transform.localScale;
		while (Time.time < st) {
			if (!ob) yield break;
			// The fraction (Time.time-st+disappearTime)/disappearTime grows from 0 to 1, so the
			// object drifts along disappearVector ever faster while its scale lerps towards iscale
			// times disappearScale.
			ob.transform.position = ob.transform.position + disappearVector*(Time.deltaTime*(Time.time-st+disappearTime)/disappearTime);
			ob.transform.localScale = Vector3.Lerp(iscale, Vector3.Scale(iscale,disappearScale), (Time.time-st+disappearTime)/disappearTime);
			yield return null;
		}
		Destroy(ob);
	}
}

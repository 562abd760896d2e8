/*
 * Shows and spins the rotator only while dungeon prewarm progress is strictly between 0 and 1, and
 * hides it otherwise.
 */
using UnityEngine;

[System.Serializable]
public class PrewarmProgressDisplay : MonoBehaviour {
	
	public GameObject rotator = null;
	
	public Vector3 rotation = Vector3.forward;
	
	void  Update (){
		float p = Dungeon.PrewarmProgress();
		if (p > 0 && p < 1) {
			rotator.SetActive(true);
			rotator.transform.Rotate(rotation * Time.deltaTime);
		} else {
			rotator.SetActive(false);
		}
	}
	void  Main (){
	}
}

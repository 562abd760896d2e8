using UnityEngine;

[System.Serializable]
public class UnparentFromRoom : MonoBehaviour {
	/// <summary>
	/// A null parent makes this a scene root, unaffected by former parent's transform.
	/// </summary>
	public virtual void Awake() {		
		if(gameObject.activeInHierarchy) //If just instatiaited, not created in prefab
			transform.parent = null;
	}
	
	public virtual void Main() {
		
			
	}
}

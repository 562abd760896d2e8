/*
 * Forwards each OnCollisionEnter to the tell callback, when one is set.
 */
using UnityEngine;

[System.Serializable]
public class TellCollision : MonoBehaviour {
    public System.Action<Collision> tell;
	
	public void OnCollisionEnter (Collision collision)
	{
		if (tell!=null) tell(collision);
	}
}

/*
 * Hands this object's world position to the configured sound's Play method once, when Unity calls
 * Start.
 */
using UnityEngine;

[System.Serializable]
public class PlayGameSound : MonoBehaviour {
    public SoundInfo sound;

    // Use this for initialization
    public virtual void Start () {
        sound.Play(transform.position);
	}
}

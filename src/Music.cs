/*
 * Crossfades looping background music between two child AudioSources that Awake creates. A clip is
 * looked up by name in `music`, and the SetBackground coroutine switches to the other source,
 * raises its volume over `fadeTime` and lowers the old one. Volumes are scaled by the UI music
 * settings and by the clip's own `volume`. Each call takes a new `fadeId` token, so a later call
 * stops any earlier fade that is still running. OnVolumeChange reapplies the volume only when no
 * fade is in progress.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class MusicClip {
	public AudioClip clip;
	public float volume = 1;
	public bool isSpecialMusic = true;
}

[System.Serializable]
public class Music : MonoBehaviour
{
	public MusicClip[] music;
	/// <summary>
	/// Index into `music` played from Awake; a negative value plays nothing.
	/// </summary>
	public int autoPlay = -1;
	/// <summary>
	/// The clip playing or fading in; null while silent.
	/// </summary>
	[System.NonSerialized] public MusicClip current;
	public float fadeTime = 1.0f;

	AudioSource[] background;
	/// <summary>
	/// Index (0 or 1) of the source holding `current`; it flips on every switch.
	/// </summary>
	int buffer;
	bool fading;
	int fadeId;

	public virtual MusicClip MusicRec(string name){
		// Returns the first entry whose clip name matches, or null if there is none.
		for (var i=0; i < music.Length; i++) if (music[i].clip.name == name) return music[i];
		return null;
	}

	public virtual void Awake(){
		background = new AudioSource[2];
		for (var i = 0; i < 2; i++){
			var go = new GameObject("Source"+(i+1));
			go.transform.parent = transform;
			background[i] = go.AddComponent(typeof(AudioSource)) as AudioSource;
			background[i].loop = true;
			background[i].dopplerLevel = 0;
			background[i].panLevel = 0;
		}
		background[0].volume = 0.3f;
		background[1].volume = 0.5f;
		if (autoPlay >= 0) StartCoroutine(SetBackground(music[autoPlay].clip.name));
	}

	public virtual void StartSetBackground(string name){
		StartCoroutine(SetBackground(name));
	}

	public virtual IEnumerator SetBackground(string name)
	{
		// Asking for the clip already current does nothing, so it is not restarted.
		if (current != null && current.clip.name == name) yield break;
		// Each call gets its own token; an older coroutine sees the mismatch after its next frame
		// and stops.
		var fadeToken = ++fadeId;
		var fadingOut = current;
		current = null;
		MusicClip m = null;
		// "none" leaves `current` null, so the old clip just fades to silence.
		if (name != "none") {
			current = MusicRec(name);
			if (current == null) Debug.Log("Music not found: "+name);
		}
		m = current;
		// get new buffer
		buffer = 1-buffer;
		background[buffer].Stop();
		if (m != null){
			background[buffer].clip = m.clip;
			background[buffer].volume = 0;
			background[buffer].Play();
			// The new clip continues from the old source's playback position instead of starting
			// at zero.
			if (background[1-buffer].isPlaying) background[buffer].time = background[1-buffer].time;
		}
		//fade
		var startTime = Time.time;
		fading = true;
		// v runs from 0 to 1 over fadeTime, and the square roots keep the summed power constant:
		// at v = 0.25 the new source is at 0.5 and the old at about 0.87 of full level.
		for (var v = 0.0f; v < 1; v = Mathf.Lerp(0.0f, 1.0f, (Time.time-startTime)/fadeTime)){
			if (m != null) background[buffer].volume = (m.isSpecialMusic ? UI.volumeMusicSpecial : UI.volumeMusic) 
				* m.volume * Mathf.Sqrt(v);
			if (fadingOut != null) background[1-buffer].volume = (fadingOut.isSpecialMusic ? UI.volumeMusicSpecial : UI.volumeMusic) 
				* fadingOut.volume * Mathf.Sqrt(1-v);
			else background[1-buffer].volume = 0;
			yield return null;
			// A newer call has taken over both sources, so this one quits without touching their
			// final volumes.
			if (fadeToken != fadeId) yield break;
		}
		if (m != null) background[buffer].volume = (m.isSpecialMusic ? UI.volumeMusicSpecial : UI.volumeMusic) 
			* m.volume;
		background[1-buffer].Stop();
		
		fading = false;
		yield break;
	}

	public virtual void OnVolumeChange() {
		// While fading, the loop sets volumes every frame and picks up the new settings anyway.
		if (fading || current == null) return;
		background[buffer].volume = (current.isSpecialMusic ? UI.volumeMusicSpecial : UI.volumeMusic) 
			* current.volume;
	}
}

/*
 * Plays game sound effects and background music through Unity audio. SoundInfo bundles a clip with
 * volume, pitch, optional on-screen text and an alert radius, and its overloads funnel into one
 * Play that spawns a temporary AudioSource through Sound.PlayAudioClip. Sound is a scene
 * singleton: Awake stores it in instance and fills the static SoundInfo shortcuts by clip name.
 * The static helpers read instance, so Awake must run first. Two small components play a SoundInfo
 * at an effect's object and pause an Animation while its creature is asleep, paralysed or frozen.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class PlayGameSoundEffect : MonoBehaviour {
	public  SoundInfo 				sound;
	/// <summary>
	/// Array order is the priority order that ActivateEffect tries.
	/// </summary>
	public  SoundEffectPosition[]	positions = new SoundEffectPosition[] { SoundEffectPosition.Item, SoundEffectPosition.Activator, SoundEffectPosition.Target };
	public  bool					track = true;
	
	/// <summary>
	/// Walks positions in order and plays at the first one whose object in input tests true, then
	/// returns, so each call plays at most one sound. With the default order, an item wins over the
	/// activator, which wins over the target; if none is set, nothing plays.
	/// </summary>
	public virtual void ActivateEffect(EffectInput input)
	{
		foreach (SoundEffectPosition sep in positions)
		{
			switch (sep)
			{
				case SoundEffectPosition.Activator:
					if (input.activator)
					{
						PlayAt(input.activator.transform);
						return;
					}
					break;
					
				case SoundEffectPosition.Target:
					if (input.target)
					{
						PlayAt(input.target.transform);
						return;
					}
					break;
					
				case SoundEffectPosition.Item:
					if (input.item)
					{
						PlayAt(input.item.transform);
						return;
					}
					break;
			}
		}
	}
	
	public virtual void PlayAt(Transform t)
	{
		AudioSource s = sound.Play(t.position);
		// Parenting the source to t keeps the sound moving with that object. Play returns null
		// when the SoundInfo has no clip, and in that case nothing is parented.
		if (s) s.transform.parent = t;
	}
}

[Serializable]
public class SoundInfo {
	public	AudioClip	clip;
	public  string      verbal;
	/// <summary>
	/// Zero or less disables the creature alert in Play.
	/// </summary>
	public  float		alertRange;
	public  float		basePitch = 1;
	public  float 		pitchRnd = 0.2f;
	public  float 		baseVolume = 1;
	
	public virtual AudioSource Play(Vector3 position)
	{
		return Play(position, 1, 0);
	}
	
	public virtual AudioSource PlayUI()
	{
	    return PlayUI(0);
	}
	
	/// <summary>
	/// Plays at the world origin at UI volume with reverb Off, so PlayAudioClip adds no reverb
	/// filter.
	/// </summary>
	public virtual AudioSource PlayUI(float pitchAdjust)
	{
	    return Play(Vector3.zero, UI.volumeUI, pitchAdjust, pitchRnd, AudioReverbPreset.Off);
	}
	
	public virtual AudioSource Play(Vector3 position, float volume, float pitchAdjust)
	{
	    // Reverb is chosen by the dungeon at the sound's own position.
	    return Play(position, volume, pitchAdjust, pitchRnd, Dungeon.ReverbAt(position));
	}

	/// <summary>
	/// Pitch is basePitch + pitchAdjust + (random in 0..1 − 0.3) × pitchRandomization. With
	/// defaults 1, 0 and 0.2, this gives 0.94 to 1.14. The text message and the alert still happen
	/// when clip is null.
	/// </summary>
	public virtual AudioSource Play(Vector3 position, float volume, float pitchAdjust, float pitchRandomization, AudioReverbPreset reverbPreset)
	{
		AudioSource retval   = null;
		if (clip)
			retval			 = Sound.PlayAudioClip(clip, position, volume * baseVolume, basePitch + pitchAdjust + (UnityEngine.Random.value - 0.3f) * pitchRandomization, reverbPreset);
		if (!string.IsNullOrEmpty(verbal)) UI.DoQuickMessage(verbal);
		// The alert radius scales with volume, so alertRange 10 played at volume 0.5 alerts
		// creatures within 5.
		if (alertRange > 0) Creature.AlertAll(position, alertRange * volume);	
		return retval;
	}
}

[Serializable]
public class Sound : MonoBehaviour {
	/// <summary>
	/// Set in Awake; PlayAudioClip and the static helpers dereference it.
	/// </summary>
	[System.NonSerialized]
	public  static	Sound	instance;
	
	[System.NonSerialized]
	public  static SoundInfo kickDoor;
	[System.NonSerialized]
	public  static SoundInfo openDoor;
	[System.NonSerialized]
	public  static SoundInfo closeDoor;
	
	[System.NonSerialized]
	public  static SoundInfo footStep;
	[System.NonSerialized]
	public  static SoundInfo climbLadder;
	
	[System.NonSerialized]
	public  static SoundInfo hitGround;
	
	[System.NonSerialized]
	public  static SoundInfo createMonster;
	
	[System.NonSerialized]
	public  static SoundInfo potionDrink;
	[System.NonSerialized]
	public  static SoundInfo eat;
	
	[System.NonSerialized]
	public  static SoundInfo coins;
	
	[System.NonSerialized]
	public  static SoundInfo swoosh;
	[System.NonSerialized]
	public  static SoundInfo hit;
	[System.NonSerialized]
	public  static SoundInfo deflectSword;
	
	[System.NonSerialized]
	public  static SoundInfo[] malePlayerHit = new SoundInfo[3];
	[System.NonSerialized]
	public  static SoundInfo[] femalePlayerHit = new SoundInfo[3];
	
	[System.NonSerialized]
	public  static SoundInfo catHiss;
	
	[System.NonSerialized]
	public  static SoundInfo dogGrowl;
	
	[System.NonSerialized]
	public  static SoundInfo UIfocus;
	[System.NonSerialized]
	public  static SoundInfo UIconfirm;
	[System.NonSerialized]
	public  static SoundInfo UIcancel;
	        
	/// <summary>
	/// Applied to every one-shot source as the linear rolloff range.
	/// </summary>
	public	float 		soundMinDistance = 3;
	public	float 		soundMaxDistance = 10;
	
	public	SoundInfo[] clips;
	
	private Dictionary<string, SoundInfo> soundDict;
	
	private Music  music;
	private string backgroundMusic = String.Empty;
	
	/// <summary>
	/// Builds a throwaway GameObject at position carrying an AudioSource. It adds a reverb filter
	/// only when a preset other than Off is given, and schedules its destruction after the clip's
	/// length in seconds.
	/// </summary>
	public static AudioSource PlayAudioClip(AudioClip clip, Vector3 position, float volume, float pitch, AudioReverbPreset reverbPreset)
	{
		GameObject s = new GameObject("One shot audio");
		s.transform.position = position;
		AudioSource source   = (AudioSource) s.AddComponent(typeof(AudioSource));
		if (reverbPreset != AudioReverbPreset.Off)
		{
		    AudioReverbFilter reverbFilter = (AudioReverbFilter) s.AddComponent(typeof(AudioReverbFilter));
		    reverbFilter.reverbPreset = reverbPreset;
	    }
		source.clip		     = clip;
		source.volume        = volume;
		source.pitch         = pitch;
		source.rolloffMode   = AudioRolloffMode.Linear;
		source.minDistance   = instance.soundMinDistance;
		source.maxDistance   = instance.soundMaxDistance;
		source.Play();
		GameObject.Destroy(s, clip.length);
		return source;
	}
	
	private SoundInfo FindSoundInfo(string s)
	{
		// The lookup table is built on the first call from clips, keyed by each clip's name;
		// Dictionary.Add throws if two entries share a clip name.
		if (soundDict == null) {
			soundDict = new Dictionary<string, SoundInfo>();
			foreach (SoundInfo i in clips)
				soundDict.Add(i.clip.name, i);
		}
		
		SoundInfo retval = null;
		// A missing name returns null; the error is logged only when the loaded level index is 2.
		if (!soundDict.TryGetValue(s, out retval) && Application.loadedLevel == 2)
			Debug.LogError("No sound: " + s);
		
		return retval;
	}
	
	/// <summary>
	/// Fills each static shortcut by clip name, including three pain sounds for each sex; any name
	/// absent from clips leaves its field null.
	/// </summary>
	public virtual void Awake() {
	    instance       = this;
		kickDoor       = FindSoundInfo("KickDoor");
		openDoor       = FindSoundInfo("OpenDoor");
		closeDoor      = FindSoundInfo("CloseDoor");
		footStep       = FindSoundInfo("FootStep");
		climbLadder    = FindSoundInfo("ClimbLadder");
		hitGround      = FindSoundInfo("HitGround");
		createMonster  = FindSoundInfo("CreateMonster");
		potionDrink    = FindSoundInfo("PotionDrink");
		eat            = FindSoundInfo("Eat");
		coins          = FindSoundInfo("Coins");
		swoosh         = FindSoundInfo("Swoosh");
		hit            = FindSoundInfo("Hit");
		deflectSword   = FindSoundInfo("DeflectSword");
		malePlayerHit[0]         = FindSoundInfo("PainMale1");
		malePlayerHit[1]         = FindSoundInfo("PainMale2");
		malePlayerHit[2]         = FindSoundInfo("PainMale3");		
		femalePlayerHit[0]         = FindSoundInfo("PainFemale1");
		femalePlayerHit[1]         = FindSoundInfo("PainFemale2");
		femalePlayerHit[2]         = FindSoundInfo("PainFemale3");
		catHiss        = FindSoundInfo("CatHiss");
		dogGrowl       = FindSoundInfo("DogGrowl");
		UIfocus		   = FindSoundInfo("UI-focus");
		UIconfirm      = FindSoundInfo("UI-confirm");
		UIcancel       = FindSoundInfo("UI-cancel");
	}

	/// <summary>
	/// Does nothing in the level named Loader-Steam. Otherwise it waits until level 3 can stream,
	/// loads it additively, takes the Music component from /Music, and applies any background track
	/// requested earlier through PlayMusic.
	/// </summary>
	public virtual IEnumerator Start() {
		if (Application.loadedLevelName == "Loader-Steam") yield break;
		if (!music) {
		    while (!Application.CanStreamedLevelBeLoaded(3))
		        yield return null;
	        yield return Application.LoadLevelAdditiveAsync(3);
			music = GameObject.Find("/Music").GetComponent<Music>();
			if (!string.IsNullOrEmpty(backgroundMusic))
				StartCoroutine(music.SetBackground(backgroundMusic));
		}
	}
	
	public static void PlayMusic(string name)
	{
		// Stores the name so that a request made before Music is loaded is applied by Start once
		// it is.
		instance.backgroundMusic = name;
		if (instance.music) instance.music.StartSetBackground(name);
	}

	/// <summary>
	/// name must match a clip name in clips, since the looked-up SoundInfo is used directly.
	/// </summary>
	public static void Play(string name, Vector3 position)
	{
		instance.FindSoundInfo(name).Play(position);
	}
	
	/// <summary>
	/// Returns null for a name with no matching clip.
	/// </summary>
	public static SoundInfo Find(string name)
	{
		return instance.FindSoundInfo(name);
	}
}

[Serializable]
public class StopAnimationIfCreatureAsleep : MonoBehaviour {
    private Creature  creature;
    private Animation anim;
    
    /// <summary>
    /// Caches the Animation and the Creature found through this object's parents, which Update uses
    /// every frame.
    /// </summary>
    public virtual void Start()
    {
        anim = animation;
        creature = Util.GetComponentInParent(this, typeof(Creature)) as Creature;
    }
    
    public virtual void Update()
    {
        // Animation is disabled while any of sleep, paralysis or frozen is on, and re-enabled as
        // soon as all three are off.
        anim.enabled = !(creature.sleep.On() || creature.paralysis.On() || creature.frozen.On());
    }
}

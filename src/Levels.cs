/*
 * Scene index constants used for loading levels, plus one scene that is referenced by name.
 */
using UnityEngine;

[System.Serializable]
public class Levels {
    [System.NonSerialized]
	public const int Loader = 0, LoaderExtras = 1, Game = 2, Music = 3, GameMobile = 4, Preview = 5;
	
	// dynamically built scenes
	[System.NonSerialized]
	public const string TestLevel = "Loader-Steam";
}

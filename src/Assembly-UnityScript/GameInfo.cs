/*
 * Serializable record of a game's ids, version, seed, mode, build, names, timestamp, time and
 * depth.
 */
using System;
					
[Serializable]
public class GameInfo {
	public int id;
	public int version;
	public int seed;
	public GameMode gameMode;
	public string build;
	public string name;
	public string info;
	public DateTime timeStamp;
	public float time;
	public int depth;
}

/*
 * Serializable record of one game's player, character, race, level, score, time, ending and depth.
 */
using System;

using UnityEngine;

using Object = UnityEngine.Object;

[Serializable]
public class HighScore
{
    public string user;
    public string character;
    public string race;
    public int level;
    public int score;
    public float time;
    public string end;
    public int depth;
}

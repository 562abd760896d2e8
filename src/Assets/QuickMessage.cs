/*
 * Short white message stamped with the player creature's time, or time since level load when there
 * is no player creature.
 */
using System;
using UnityEngine;

[System.Serializable]
public class QuickMessage
{
	public double time;
	public string text;
	public Color color;
	
	public QuickMessage(string message)
	{
		time = Player.creature?Player.creature.time:Time.timeSinceLevelLoad;
		text = message;
		color = Color.white;
	}
}

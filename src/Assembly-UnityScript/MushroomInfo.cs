/*
 * Serializable settings for a blue and a red variant, each with a particle system, monster names,
 * minimum and tame flag, plus one rate.
 */
using UnityEngine;
using System;
					
[Serializable]
public class MushroomInfo {
	public float rate = (float)(0.04);
	public ParticleSystem blueSparkler;
	public String[] blueMonsters;
	public int blueMinimum = (int)(20);
	public bool blueTame = true;
	public ParticleSystem redSparkler;
	public String[] redMonsters;
	public int redMinimum = (int)(20);
	public bool redTame;
}

/*
 * Serializable hive tuning: comb and cap prefabs, mess prefab, hex spacing and rates.
 */
using System;

using UnityEngine;


[Serializable]
public class BeeHiveSettings
{
	public Decoration hex;
	public Decoration cap;
	public GameObject mess;
	public float hexW = 0.8f;
	public float hexH = 0.7f;
	public int minDepth;
	public float rate = 0.25f;
}

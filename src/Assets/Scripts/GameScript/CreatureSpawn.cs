/*
 * Serializable spawn entry: creature name, depth threshold, animation, optional loot, burst size
 * (default 1) and lifetime cap (default 20).
 */
using UnityEngine;
using System;

[System.Serializable]
public class CreatureSpawn
{
	public string creature;
	public string animation;
	public int depth;
	public int count;
	public int max;
	public InventorySpec[] loot;

	public CreatureSpawn()
	{
		count = 1;
		max = 20;
	}
}

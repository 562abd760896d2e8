/*
 * Serializable slot description: category, body part, mesh, names, two index lists, a preposition
 * and a weight limit that defaults to infinity.
 */
using UnityEngine;
using System;
					
[Serializable]
public class EquipmentSlot {
	public ItemCategory category;
	public string bodyPart;
	public Mesh mesh;
	public string noneName;
	public string extraName;
	public int[] incompatibilities;
	public int[] coveredBy;
	public string preposition = "on";
	public float weightLimit = Mathf.Infinity;
	public string transformPath;
}

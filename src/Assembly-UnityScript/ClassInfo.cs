/*
 * Serializable record grouping a monster type name, an icon, talents and two InventorySpec lists.
 */
using UnityEngine;
using System;
					
[Serializable]
public class ClassInfo {
	public string monsterType;
	public Texture icon;
	public Talent[] talentAvailable;
	public InventorySpec[] prisonerInventory;
	public InventorySpec[] prisonerSpells;
}

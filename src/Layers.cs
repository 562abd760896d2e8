/*
 * Holds the project's physics layer numbers and prebuilt bitmasks combining them, plus a table of
 * layer names indexed by layer number.
 */
using UnityEngine;

[System.Serializable]
public class Layers {
    /// <summary>
    /// Each constant is a layer index from 0 to 31; the masks below set bit 1&lt;&lt;index for each
    /// layer they include.
    /// </summary>
    [System.NonSerialized]
	public const int 
		IgnoreRaycast = 2,
		Walls = 9,
		Player = 10,
		Creature = 11,
		Item = 12,
		Corpse = 13,
		CreatureVisualColliders = 14,
		CorpseLimb = 15,
		FrontCollider = 1,
		ItemNoCollide = 17,
		PhysicalDecoration = 18,
		NoCollide = 19,
		GUI = 20,
		PhysicalDecorationHittable = 22,
		ForceField = 23,
		VehicleShield = 24
	;
	
	//The entire 'item' mask
	[System.NonSerialized]
	public static readonly int AllItems = ((1<<Item) | (1<<ItemNoCollide));

	//The entire 'wall' mask
	[System.NonSerialized]
	public static readonly int AllWalls = (1<<FrontCollider) | (1<<Walls) | (1<<ForceField);
	
	/// <summary>
	/// Same bits as AllWalls plus VehicleShield, so vehicle shields count as barriers but not as
	/// walls.
	/// </summary>
	[System.NonSerialized]
	public static readonly int AllBarriers = (1<<FrontCollider) | (1<<Walls) | (1<<ForceField) | (1<<VehicleShield);
	
	//The entire monster mask
	[System.NonSerialized]
	public static readonly int AllMonsters = ((1<<Creature) | (1<<CreatureVisualColliders));
	
	/// <summary>
	/// Player and VehicleShield on top of the AllMonsters bits; AllMonsters itself is
	/// (1&lt;&lt;11)|(1&lt;&lt;14) = 2048 + 16384 = 18432.
	/// </summary>
	[System.NonSerialized]
	public static readonly int AllCreatures = ((1<<Player) | (1<<Creature) | (1<<CreatureVisualColliders) | (1<<VehicleShield));
	
	/// <summary>
	/// Creature and Corpse bits only: (1&lt;&lt;11)|(1&lt;&lt;13) = 2048 + 8192 = 10240.
	/// </summary>
	[System.NonSerialized]
	public static readonly int HallucinationInvisible = ((1<<Creature) | (1<<Corpse));
	
	/// <summary>
	/// The index is the layer number, so name[Walls] gives the entry at index 9; all 32 layers have
	/// an entry.
	/// </summary>
	[System.NonSerialized]
	public static readonly string[] name = new string[32] {
		"Default",
		"TransparentFX",
		"Ignore Raycast",
		"_Layer3",
		"Water",
		"_Layer5",
		"_Layer6",
		"_Layer7",
		"_UserLayer8",
		"Walls",
		"Player",
		"Creature",
		"Item",
		"Corpse",
		"CreatureVisualColliders",
		"CorpseLimb",
		"FrontCollider",
		"ItemNoCollider",
		"PhysicalDecoration",
		"NoCollide",
		"GUI",
		"ForceDR",
		"_UserLayer22",
		"_UserLayer23",
		"_UserLayer24",
		"_UserLayer25",
		"_UserLayer26",
		"_UserLayer27",
		"_UserLayer28",
		"_UserLayer29",
		"_UserLayer30",
		"_UserLayer31",
	};
}

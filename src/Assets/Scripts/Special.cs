/*
 * Declares the calls a room makes on its special walls: saving and loading through TextTree, the
 * player's entering and leaving, the map and interaction display, quaffing, floor height and
 * passability, and building or taking down their parts. Every member is abstract, so each kind has
 * to supply all of them.
 */
using System;
using System.Collections;
using UnityEngine;

// The base of every special walls room (SpecialWalls and its kinds): what a room asks of its special walls.
[Serializable]
public abstract class Special : MonoBehaviour
{
	/// <summary>
	/// An enumerator over an empty array yields nothing, so this can stand in for an IEnumerator
	/// that has no steps.
	/// </summary>
	public static readonly IEnumerator EmptyEnumerator = new object[0].GetEnumerator();

	public abstract void Init();
	public abstract void SerializeTo(TextTree t);
	public abstract void Deserialize(TextTree t);
	public abstract void FirstEnabled();
	public abstract void PlayerEnter();
	public abstract IEnumerator PlayerExit();
	public abstract void OnMonsterMoving(Creature c);
	public abstract bool ShowOnMap();
	public abstract Texture InteractIcon();
	public abstract string Label();
	public abstract Color MapColor();
	public abstract Texture MapIcon();
	public abstract bool Quaffable();
	public abstract void QuaffBy(Creature c);
	public abstract bool IsSecure();
	public abstract float PushLights();
	public abstract float Width();
	public abstract Vector3 Center();
	public abstract float FloorHeight(Vector3 pos);
	public abstract bool IsPassable(Vector3 pos, float w, float h);
	public abstract bool UsesCreature(Creature c);
	public abstract IEnumerator Interact();
	public abstract void Build();
	public abstract void Unbuild();
}

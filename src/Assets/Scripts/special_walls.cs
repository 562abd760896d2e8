/*
 * SpecialWalls is a Special whose hooks are mostly empty; its size, icons and walkable space come
 * from its SpecialWallsInfo. SpecialWallsSettings picks an info for a room by weighted random
 * choice, limited by count and depth spacing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpecialWalls : Special
{
	[NonSerialized] public SpecialWallsInfo type;
	[NonSerialized] public Room room;

	public override void Init()
	{
	}

	public override void SerializeTo(TextTree t)
	{
	}

	public override void Deserialize(TextTree t)
	{
	}	

	public override void FirstEnabled()
	{
	}

	public override void PlayerEnter()
	{
	}

	public override IEnumerator PlayerExit() { return EmptyEnumerator; }

	public override void OnMonsterMoving(Creature c)
	{
	}
	
	public override bool ShowOnMap()
	{ return MapIcon() || Player.InDebugMode(); }

	public override Texture InteractIcon() { return type.interactIcon; }

	public override string Label()
	{ return ""; }

	public override Color MapColor()
	{ return new Color(1, 1, 0); }

	public override Texture MapIcon() { return type.mapIcon; }
	public override bool Quaffable() { return false; }
	public override void QuaffBy(Creature c) { }

	public override bool IsSecure() { return false; }

	public override float PushLights()
	{ return 0; }

	/// <summary>
	/// The full width is twice widthInWalls spacings, and Center sits at the midpoint of that
	/// width.
	/// </summary>
	public override float Width()
	{ return type.widthInWalls * Dungeon.instance.spacing.x * 2; }

	public override Vector3 Center()
	{ return transform.position + new Vector3(type.widthInWalls * Dungeon.instance.spacing.x, 0, 1); }

	public override float FloorHeight(Vector3 pos)
	{ return pos.z <= 2.1f ? 0 : 0.199f; }
	
	/// <summary>
	/// Passable only when the height above this object's origin runs from the floor height to 6: a
	/// creature of height 1.5 at relative y 4.6 reaches 6.1 and is blocked.
	/// </summary>
	public override bool IsPassable(Vector3 pos, float w, float h)
	{
		float floorHeight = FloorHeight(pos);
		pos -= transform.position;
		if (pos.y < floorHeight) return false;
		if (pos.y + h > 6) return false;
		return true;
	}
	
	public override bool UsesCreature(Creature c)
	{ return false; }

	public override IEnumerator Interact()
	{
		yield return null;
	}

	public override void Build()
	{
	}

	public override void Unbuild()
	{
	}
}


[Serializable]
public class SpecialWallsSettings
{
	public SpecialWallsInfo[] specials;
	public float baseRate = 0.02f;
	public int targetCount = 20;
	[NonSerialized] public int count;

	SpecialWallsInfo[] specialsFreq;

	/// <summary>
	/// The weighted table is built once and cached: frequencies 3 and 1 give four entries, three of
	/// them the first info. Up to ten draws are tried; each is rejected at maxCount or, with
	/// spacing above 1, when lastDepth is not below room.depth minus a random amount under spacing.
	/// Null is returned when all ten draws fail.
	/// </summary>
	public virtual SpecialWallsInfo Choose(Room room, RandomStream rnd)
	{
		if (specialsFreq == null)
		{
			int total = 0;
			for (int i = 0; i < specials.Length; i++)
				total += specials[i].frequency;
			specialsFreq = new SpecialWallsInfo[total];
			int j = 0;
			for (int i = 0; i < specials.Length; i++)
				for (int f = 0; f < specials[i].frequency; f++)
					specialsFreq[j++] = specials[i];
		}

		for (int attempt = 0; attempt < 10; attempt++)
		{
			var s = specialsFreq[rnd.Next(specialsFreq.Length)];
			if (s.count < s.maxCount)
				if (s.spacing <= 1 || s.lastDepth < room.depth - rnd.Next(s.spacing))
					return s;
		}
		return null;
	}
}

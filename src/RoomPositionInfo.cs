/*
 * Tracks the creatures at one room position, bit flags for ladders, passage height and closed
 * doors, and the rooms above and below. Creature slots are reused before the array grows, and
 * Remove only nulls a slot.
 */
using UnityEngine;

[System.Serializable]
public class RoomVerticalConnection {
	
	public Room room;
	public int holePos;
	public bool ladder;
	
	public RoomVerticalConnection (Room destination, int pos, bool hasLadder) {
		room = destination;
		holePos = pos;
		ladder = hasLadder;
	}
	
}

[System.Serializable]
public class RoomPositionInfo {
	
	public Creature[] creatures;
	
	public int	flags;
	
	public Room roomAbove;
	public Room roomBelow;
	
	public Room room;
	
	
	[System.NonSerialized]
	public const int LadderUp = 1;
	[System.NonSerialized]
	public const int LadderDown = 2;
	[System.NonSerialized]
	public const int PassageHeight = 4;
	
	[System.NonSerialized]
	public const int ClosedDoorToLeft = 8;
	[System.NonSerialized]
	public const int ClosedDoorToRight = 16;
	
	// The flags Door sets on the places either side of it: the left place has the closed door to its right, and so on
	public static class Flag {
		public const int leftHasDoor = ClosedDoorToRight;
		public const int rightHasDoor = ClosedDoorToLeft;
	}
	
	public RoomPositionInfo(Room r) {
		room = r;
		creatures = new Creature[2];
	}
	
	/// <summary>
	/// Setting a set bit or clearing a clear one does nothing, so the add or subtract never
	/// disturbs other bits.
	/// </summary>
	public virtual void  SetFlag (int f, bool on){
		if ((flags & f) != 0) {
			if (!on)
				flags -= f;
		} else {
			if (on)
				flags += f;
		}
	}
	
	public virtual float  Height (){
		// The PassageHeight bit halves the clear height from 6 to 3.
		return (float)((flags & PassageHeight) == 0? 6.0f : 3.0f);
	}
	
	public virtual Creature AnyCreatureAtX (float x, float range) {
		for (int i = 0; i < creatures.Length; i++) {
			Creature c = creatures[i];
			// This matches within half the creature's width plus range; a width of 2 and a range
			// of 0.5 match within 1.5.
			if (c && Mathf.Abs(c.transform.position.x - x) < c.monsterType.xSize / 2 + range)
				return c;
		}
		if (Player.creature && Mathf.Abs(Player.creature.transform.position.x - x) < Player.creature.monsterType.xSize / 2 + range)
			return Player.creature;
		return null;
	}
	
	public virtual ObstacleInfo  AddOrCollideWithCreature (Creature c, MonsterType mt, Vector3 pos, bool justTest){
		int open = -1;
		for (int i = 0; i < creatures.Length; i++) {
			Creature c1 = creatures[i];
			if (c1 && c1 != c) {
				float d = c1.DistanceTo(pos, mt);
				// With no mover, any occupant blocks; otherwise only an unmounted occupant whose
				// peace state matches the unmounted mover's blocks, and then only at distance zero
				// or less.
				if (!c || (c1.peace.On() == c.peace.On() && !c1.mount && !c.mount)) {
					if (d <= 0) {
						return new ObstacleInfo(c1);
					}
				}
			} else {
				// The first empty slot is kept unless a slot already holding c appears, so
				// re-adding c reuses its own slot.
				if (open < 0 || c1 == c)
					open = i;
			}
		}
		if (!justTest) {
			if (open < 0) {
				// The array grows by one only when no slot is free.
				System.Array.Resize(ref creatures, creatures.Length + 1);
				creatures[creatures.Length - 1] = c;
			}
			else
				creatures[open] = c;
		}
		return new ObstacleInfo(false);
	}
	
	public virtual void  Remove (Creature c){
		for (int i = 0; i < creatures.Length; i++) {
			Creature c1 = creatures[i];
			if (c1 == c) {
				creatures[i] = null;
				break;
			}
		}
	}
	
	public virtual Creature  CreatureNearest (Vector3 pos, Creature exclude, System.Func<Creature, bool> filter){
		float dist = Mathf.Infinity;
		Creature probe = null;
		for (int i = 0; i < creatures.Length; i++) {
			Creature c1 = creatures[i];
			if (c1 && exclude != c1 && filter(c1)) {
				float d = c1.DistanceTo(pos);
				// Because of <=, ties go to the later slot.
				if (d <= dist) {
					probe = c1;
					dist = d;
				}
			}
		}
		return probe;
	}
	
	public virtual void  DrawGizmos (Vector3 lineTo){
		for (int i = 0; i < creatures.Length; i++) {
			Creature c1 = creatures[i];
			if (c1)
				Gizmos.DrawLine(c1.HotSpot(), lineTo);
		}
	}
	
}

/*
 * Gives a room a clock-driven behaviour: Update compares the player creature's time with
 * nextUpdateTime and passes the elapsed time to Advance, whose return value is leftover time
 * carried into the next schedule. BeeHive builds on this with a grid of hex cells that grow, get a
 * cap when full and release killer or queen bees. Cells live both in the cell grid, for lookup by
 * coordinate, and in usedCells, for random picks and saving, and each add or removal updates both.
 * After construction, either FirstCreated grows a fresh hive or Deserialize rebuilds one from
 * saved coordinates and growth.
 */
using System;
using UnityEngine;

[Serializable]
public class RoomFeature
{
	public float updatePeriod = 1f;
	public float nextUpdateTime;

	public virtual void FirstCreated()
	{
	}

	public virtual void SerializeTo(TextTree t)
	{
		t.Add("updatePeriod", updatePeriod);
		t.Add("nextUpdateTime", nextUpdateTime);
	}

	public virtual void Deserialize(TextTree t)
	{
		updatePeriod = t.GetFloat("updatePeriod");
		nextUpdateTime = t.GetFloat("nextUpdateTime");
	}

	public virtual bool CanInteract(Creature c)
	{ return false; }

	public virtual bool Interact(Creature c)
	{ return false; }

	public virtual bool BeAttacked(Creature c)
	{ return false; }

	/// <summary>
	/// Leftover time is folded into the next deadline: with updatePeriod 1, nextUpdateTime 10 and
	/// time 12.5, BeeHive's Advance gets 3.5, consumes nothing and returns 3.5, so the next
	/// deadline is 10 again; at time 13 it gets 4, runs one step and the deadline becomes 14.
	/// </summary>
	public virtual void Update()
	{
		if (Player.creature && Player.creature.time >= nextUpdateTime)
			nextUpdateTime = (float)(Player.creature.time + 
				updatePeriod - Advance((float)(Player.creature.time - nextUpdateTime + updatePeriod)));
	}
	
	/// <summary>
	/// Returning 0 means no time is carried, so the next update falls one period after now.
	/// </summary>
	public virtual float Advance(float time)
	{ return 0; }
}


[Serializable]
public class BeeHive : RoomFeature
{
	/// <summary>
	/// One hex cell at grid (x, y), holding its comb object, an optional cap and growth, which
	/// Advance keeps between 0 and 1.
	/// </summary>
	[Serializable]
	public class BeeHiveCell
	{
		public int x, y;
		public Decoration obj, cap;
		public float growth;
		
		public BeeHiveCell(Decoration o, int nx, int ny)
		{
			obj = o; x = nx; y = ny;
		}

		/// <summary>
		/// Removes the objects outright, unlike Kill, which leaves them in the scene as loose
		/// rigidbodies and drops the references.
		/// </summary>
		public virtual void Destroy()
		{
			if (obj) UnityEngine.Object.Destroy(obj.gameObject);
			if (cap) UnityEngine.Object.Destroy(cap.gameObject);
		}
		
		public virtual void Kill()
		{
			growth = 0;
			if (obj) obj.BecomeRigidbody();
			if (cap) cap.BecomeRigidbody();
			obj = null;
			cap = null;
		}
	}

	public Creature queen;
	public BeeHiveCell[] usedCells;
	public Room room;
	public int w, h;
	public BeeHiveCell[,] cell;
	/// <summary>
	/// Fraction of the grid seeded by FirstCreated.
	/// </summary>
	[NonSerialized] public static float cellRate = 0.02f;
	/// <summary>
	/// Looked up once by the first hive built and shared by all hives.
	/// </summary>
	[NonSerialized] public static MonsterType killerBee, queenBee;

	public BeeHive(Room r) 
	{ 
		r.AddRoomFeature(this);

		if (killerBee == null)
		{
			killerBee = Dungeon.MonsterTypeNamed("killer bee");
			queenBee = Dungeon.MonsterTypeNamed("queen bee");
		}

		usedCells = new BeeHiveCell[0];
		room = r; 
		// Columns are the room width minus 3, divided by hexW and truncated; the row count is
		// fixed at 6.
		w = (int)((r.width - 3) / Dungeon.instance.beeHives.hexW);
		h = 6;
		cell = new BeeHiveCell[w, h];
	}

	/// <summary>
	/// Neighbour offsets for six directions. Odd rows sit half a cell to the right (see
	/// TryEnsureCell), so even rows use dx0 and odd rows dx1: from (3,2) direction 1 leads to
	/// (3,1), and from (3,1) it leads to (4,0).
	/// </summary>
	[NonSerialized] public static int[] dx0 = { 1, 0, -1, -1, -1, 0 };
	[NonSerialized] public static int[] dx1 = { 1, 1, 0, -1, 0, 1 };
	[NonSerialized] public static int[] dy = { 0, -1, -1, 0, 1, 1 };

	/// <summary>
	/// Only coordinates and growth are saved; comb and cap objects are rebuilt on load, and a cap
	/// reappears only for cells at growth 1.
	/// </summary>
	public override void SerializeTo(TextTree t)
	{
		base.SerializeTo(t);

		t.Add("queen", queen);

		var info = t.Add("usedCells");
		info.Add("count", usedCells.Length);
		for (int i = 0; i < usedCells.Length; i++)
		{
			var bcell = usedCells[i];
			var cinfo = info.Add(i.ToString());
			cinfo.Add("x", bcell.x);
			cinfo.Add("y", bcell.y);
			cinfo.Add("growth", bcell.growth);
		}
	}

	public override void Deserialize(TextTree t)
	{
		base.Deserialize(t);
		
		queen = t.GetCreature("queen");

		var info = t.Subtree("usedCells");
		// Existing cells are destroyed first so loading doesn't stack objects on the grid.
		RemoveAllCells();
		int count = info.GetInt("count");
		for (int i = 0; i < count; i++)
		{
			var cinfo = info.Subtree(i.ToString());
			var cell = TryEnsureCell(cinfo.GetInt("x"), cinfo.GetInt("y"));
			cell.growth = cinfo.GetFloat("growth");
			UpdateObjAndCap(cell);
		}
		
		// Mess objects are not saved, so a fresh random set is scattered on every load.
		MakeMess();
	}

	public virtual void RemoveAllCells()
	{
		for (int x = 0; x < w; x++)
			for (int y = 0; y < h; y++)
			{
					if (cell[x, y] != null)
				{
					cell[x, y].Destroy();
					cell[x, y] = null;
				}
			}
		usedCells = new BeeHiveCell[0];
	}

	/// <summary>
	/// Compacts usedCells, keeping order ([a, null, b] becomes [a, b]), and leaves the array
	/// untouched when nothing is null.
	/// </summary>
	void RemoveNullCells()
	{
		int count = 0;
		for (int i = 0; i < usedCells.Length; i++)
			if (usedCells[i] != null) count++;
		if (count == usedCells.Length) return;
		
		var newCells = new BeeHiveCell[count];
		int j = 0;
		for (int i = 0; i < usedCells.Length; i++)
			if (usedCells[i] != null)
				newCells[j++] = usedCells[i];
		usedCells = newCells;
	}

	/// <summary>
	/// Returns the existing cell when there is one, so growing onto an occupied spot reuses it. Odd
	/// rows shift half a hexW: with hexW 0.8, cell (2,1) sits at room.x + 1.5 + 2.5 * 0.8 = room.x
	/// + 3.5. Returns null and changes nothing when a ladder is within 1.3 of that spot.
	/// </summary>
	public virtual BeeHiveCell TryEnsureCell(int x, int y)
	{
		if (cell[x, y] != null)
			return cell[x, y];
		
		Vector3 relativePos = new Vector3(
			room.x + 1.5f + (x + (y & 1) * 0.5f) * Dungeon.instance.beeHives.hexW, 
			room.depth * Dungeon.instance.spacing.y + 1.2f + y * Dungeon.instance.beeHives.hexH, 2.1f);

		if (room.HasLadderWithin(relativePos, 1.3f))
			return null;

		Decoration o = (Decoration)UnityEngine.Object.Instantiate(Dungeon.instance.beeHives.hex, relativePos, Quaternion.identity);
		o.transform.parent = room.transform;
		o.transform.localPosition = new Vector3 
		{ 
			x = o.transform.localPosition.x,
			y = o.transform.localPosition.y,
			z = 2.5f
		};

		var c = new BeeHiveCell(o, x, y);
		cell[x, y] = c;
		usedCells = (BeeHiveCell[])Boo.Lang.Runtime.RuntimeServices.AddArrays(
			typeof(BeeHiveCell), usedCells, new BeeHiveCell[] { c });
		return c;
	}

	public override void FirstCreated()
	{
		// With a 10 by 6 grid, 60 * 0.02 + 1 = 2.2, so 2 cells are seeded; a seed refused near a
		// ladder does not count, and another random spot is tried.
		int target = Mathf.FloorToInt(w * h * cellRate + 1);
		for (int i = 0; i < target; i++)
			if (TryEnsureCell(room.rnd.Next(w), room.rnd.Next(h)) == null)
				i--;

		// Grow out the whole hive.
		bool grownAnything = false;
		// Runs at least w * h steps and keeps going until some step reports a cap made or a bee
		// released.
		for (int j = w * h; j > 0 || !grownAnything; j--)
			if (Advance(true))
				grownAnything = true;
		
		MakeMess();
	}

	public virtual void MakeMess()
	{
		// One mess object per four cells, rounded up: 5 cells give 2. Draws from
		// UnityEngine.Random, not room.rnd, and gets a random spin and a scale of 0.75 to 1.25.
		for (int j = (usedCells.Length + 3) / 4; j > 0; j--)
		{
			var chosen = usedCells[UnityEngine.Random.Range(0, usedCells.Length)];
			Vector3 pos = chosen.obj.transform.position;
			pos.z = 2.2f - UnityEngine.Random.value * 0.3f;
			var obj = UnityEngine.Object.Instantiate(Dungeon.instance.beeHives.mess,
				pos, Quaternion.AngleAxis(UnityEngine.Random.value * 360, Vector3.forward)) as GameObject;

			obj.transform.parent = room.transform;
			obj.transform.localScale = obj.transform.localScale * (UnityEngine.Random.value * 0.5f + 0.75f);
		}
	}

	public static bool IsBee(Creature c)
	{
		return c.monsterType == killerBee || c.monsterType == queenBee;
	}

	public override float Advance(float time)
	{
		// The hive grows only while the player's room is not directly visibly connected to this
		// one and bees live in the room.
		bool growHive = !Player.creature.CurrentRoom().IsDirectlyVisiblyXConnectedTo(room) && room.CountCreatures(IsBee) > 0;
		// At most 40 time units count, giving 10 steps of 4; anything beyond 40 is lost, and the
		// remainder under 4 is returned to Update.
		if (time > 40) time = 40;
		for (; time >= 4; time -= 4)
			Advance(growHive);
		return time;
	}
	
	/// <summary>
	/// Works on one randomly chosen cell per call and returns true only when a cap is made or a bee
	/// spawned.
	/// </summary>
	public virtual bool Advance(bool growHive)
	{
		var self = this;
		if (usedCells.Length == 0) return false;
		int i = room.rnd.Next(usedCells.Length);
		var c = usedCells[i];
		
		if (!c.obj || c.obj.rigidbody)
		{
			// Cell was destroyed; remove it along with its cap.
			if (c.cap && !c.cap.rigidbody)
				c.cap.BecomeRigidbody();
			
			cell[c.x, c.y] = null;
			usedCells[i] = null;
			self.RemoveNullCells();
			return false;
		}
		if (c.cap && c.cap.rigidbody)
			// Cell's cap was destroyed; no longer allow this cell to grow, but don't destroy it entirely.
			c.cap = null;
		if (!growHive && !c.cap) return false;

		// Capped cells always act; uncapped ones spread only if NextDouble * 0.25 < growth, so a
		// fresh cell at 0 never spreads, one at 0.21 spreads with chance 0.84, and one at 0.25 or
		// more always does.
		if (c.cap || growHive && room.rnd.NextDouble() * 0.25f < c.growth)
		{
			if (c.cap && Player.creature && room.rnd.Next(8) == 0)
			{
				// Release a bee!
				if (Player.creature.CurrentRoom().IsDirectlyVisiblyXConnectedTo(room))
				{
					c.cap.createOnBecomeRigidbody = null;
					c.cap.BecomeRigidbody();
				}
				else
					UnityEngine.Object.Destroy(c.cap.gameObject);
				
				c.cap = null;
				c.growth = 0;
				c.obj.transform.position = new Vector3 
				{
					x = c.obj.transform.position.x,
					y = c.obj.transform.position.y,
					z = 2.5f
				};

				// With no living queen, a release has a 1 in 4 chance of being a queen instead of
				// a killer bee.
				if (!queen || queen.IsDead())
					if (room.rnd.Next(4) == 0)
					{
						queen = Dungeon.instance.GenerateMonster(c.obj.transform.position, queenBee);
						return true;
					}
				
				Dungeon.instance.GenerateMonster(c.obj.transform.position, killerBee);
				return true;
			}
			
			if (growHive)
			{
				// Grow out the hive
				int d = room.rnd.Next(6);
				int tx = c.x + ((c.y & 1) == 0 ? dx0 : dx1) [d];
				int ty = c.y + dy[d];
				if (tx >= 0 && ty >= 0 && tx < w && ty < h)
				{
					// From here on c is the neighbour, which is the cell that grows below; a
					// spread off the grid grows the original cell instead.
					c = TryEnsureCell(tx, ty);
					
					if (c == null)
						return false;
				}
			}
		}
		
		if (growHive && !c.cap)
		{
			// Growth runs 0.21, 0.42, 0.63, 0.84, then clamps 1.05 to exactly 1, so the fifth step
			// triggers the cap.
			c.growth += 0.21f;
			if (c.growth > 1) c.growth = 1;
			return UpdateObjAndCap(c);
		}
		return false;
	}

	/// <summary>
	/// Sinks and stretches the comb by growth, and creates the cap only at exactly 1, returning
	/// true only then; Advance calls it only for uncapped cells, so a cell gets one cap.
	/// </summary>
	public virtual bool UpdateObjAndCap(BeeHiveCell c)
	{
		c.obj.transform.localPosition = new Vector3
		{
			x = c.obj.transform.localPosition.x,
			y = c.obj.transform.localPosition.y,
			z = 2.1f - (float)c.growth * 0.7f // goes from 2.1f down to 1.4f
		};
		c.obj.transform.localScale = new Vector3
		{
			x = c.obj.transform.localScale.x,
			y = c.obj.transform.localScale.y,
			z = (float)c.growth
		};
		if (c.growth == 1)
		{
			// New cell.
			c.cap = (Decoration)UnityEngine.Object.Instantiate(Dungeon.instance.beeHives.cap, 
				c.obj.transform.position, c.obj.transform.rotation);
			c.cap.transform.parent = room.transform;
			return true;
		}
		return false;
	}

	public override bool CanInteract(Creature c)
	{
		foreach (var cell in usedCells)
			if (cell.obj && c.AttackThatCanReach(cell.obj.transform.position, 0.5f) != null)
				return true;
		return false;
	}

	/// <summary>
	/// Attacks every reachable cell in one call. Entries are nulled inside the loop so indexes stay
	/// valid, and the array is compacted once afterwards.
	/// </summary>
	public override bool Interact(Creature c)
	{
		var self = this;
		bool anyCell = false;
		for (int i = 0; i < usedCells.Length; i++)
		{
			var cell = usedCells[i];
			if (cell.obj && c.DoAttackThatCanReach(cell.obj.transform.position, 0.5f))
			{
				c.FaceDirectionAnimated(new Vector3 { x = 0, y = 0, z = 1});
				cell.Kill();
				this.cell[cell.x, cell.y] = null;
				usedCells[i] = null;
				anyCell = true;
			}
		}

		if (anyCell) 
		{
			self.RemoveNullCells();
			return true;
		}
		return false;
	}

	public override bool BeAttacked(Creature c)
	{ return Interact(c); }
}

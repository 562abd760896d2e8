/*
 * A floor special wall that holds one trap chosen from a depth-filtered list and forwards creature
 * movement to it. FirstEnabled picks the trap index, MakeTrapFloor instantiates it as a child, and
 * save data restores both the index and the trap's own state. Map visibility starts only after the
 * trap is revealed and has appeared on screen.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class TrapSpec
{
	public Trap trap;
	public int depthMin;
	public int depthMax = 100;

	public virtual bool AllowedIn(Room r)
	{
		// Both bounds are inclusive, so the default range covers depths 0 to 100.
		return r.depth >= depthMin && r.depth <= depthMax;
	}
}

//A special floor trap: Can do stuff like go down the dungeon etc.
//(most traps will be floor traps)
[System.Serializable]
public class TrapWall : SpecialWalls
{
	public TrapSpec[] traps;
	/// <summary>
	/// A value of -1 means no trap has been chosen yet, and Init then builds nothing.
	/// </summary>
	public int trapType = -1;
	public bool seenByPlayer;
	private Trap builtTrap;

	public override bool ShowOnMap()
	{
		return seenByPlayer;
	}

	public override string Label()
	{
		return builtTrap && builtTrap.isRevealed ? builtTrap.label : "";
	}

	public override Color MapColor()
	{
		if(!builtTrap)
			return new Color(0, 0, 0, 0);
		if(!builtTrap.isRevealed)
			return new Color(0, 0, 0, 0);
		// A trap with no activations left is drawn in the dim colour; a live one uses its texture
		// tinted, or red without one.
		if(builtTrap.activations <= 0)
			return UI.instance.unimportantMapIconColor;
		else
			return builtTrap.texture ? new Color(1, 1, 1, .6f) : Color.red;
	}

	public override Texture MapIcon()
	{
		if(!builtTrap || !builtTrap.isRevealed)
			return null;
		if(builtTrap.activations > 0 && builtTrap.texture)
			return builtTrap.texture;
		return type.mapIcon;
	}

	public virtual void Update()
	{
		// seenByPlayer is set once and saved, so the trap stays on the minimap afterwards.
		if(builtTrap && builtTrap.isRevealed && !seenByPlayer && UI.OnScreen(Center()))
		{
			seenByPlayer = true;
			Minimap.instance.UpdateSpecialWalls();
		}
	}

	void MakeTrapFloor(TextTree t)
	{
		if(builtTrap)
			return;
		// The guard above makes repeated calls harmless; saved state is applied before Initialize
		// so both use the same instance.
		builtTrap = (Trap)Instantiate(traps[trapType].trap, transform.position, transform.rotation);
		builtTrap.transform.parent = transform;
		if(t != null)
			builtTrap.Deserialize(t);
		builtTrap.Initialize(room.depth, room.rnd);
	}

	public override void Init()
	{
		if(trapType >= 0)
			MakeTrapFloor(null);
	}

	public override void FirstEnabled()
	{
		if(Dungeon.instance.debugTrapIndex >= 0)
			trapType = Dungeon.instance.debugTrapIndex;
		else
		{
			// A debug index skips the depth check; otherwise random indices are drawn until one
			// allows this room's depth.
			while(trapType < 0 || !traps[trapType].AllowedIn(room))
				trapType = room.rnd.Next(0, traps.Length);
		}
		MakeTrapFloor(null);
	}

	public override void SerializeTo(TextTree t)
	{
		t.Add("type", trapType);
		t.Add("seenByPlayer", seenByPlayer);
		if(builtTrap)
			builtTrap.SerializeTo(t);
	}

	public override void Deserialize(TextTree t)
	{
		trapType = t.GetInt("type");
		seenByPlayer = t.GetBoolean("seenByPlayer");
		if(trapType >= 0)
			MakeTrapFloor(t);
	}

	public override void PlayerEnter()
	{
	}

	public override void OnMonsterMoving(Creature c)
	{
		if(!builtTrap)
			return;
		// A creature is marked with state 1 when it sets off the trap, so it does not set off this
		// trap again while the state stays above zero.
		if(c.specialWallTriggerState > 0)
			return;
		if(builtTrap.InRange(c))
		{
			//Stealthed creatures don't trigger traps unless it's an obvious trap
			if(c.stealth.Off() || builtTrap.isRevealed)
			{
				c.specialWallTriggerState = 1;
				// Off-screen creatures are hit only with the trap's offScreenHitChance, though the
				// trigger state is set either way.
				if(c.OnScreen() || c.rnd.NextSingle() < builtTrap.offScreenHitChance)
					builtTrap.Activate(c);
			}
		}
	}

	//Interacting with a trap apparently isn't something you can do.
	public override IEnumerator Interact()
	{
		yield return null;
	}
}

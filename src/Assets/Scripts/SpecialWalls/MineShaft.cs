/*
 * Mine-shaft wall that tints its drive belt, saves the lift's position, and limits how high or low
 * bodies may be relative to the shaft.
 */
using System;
using UnityEngine;
using Boo.Lang;
using System.Collections;

[Serializable]
public class MineShaft : SpecialWalls
{
	public GameObject lift;
	public bool bottom;

	public override void SerializeTo(TextTree t)
	{
		if (this.lift)
			t.Add("liftPosition", this.lift.transform.position);
	}
	public override void Deserialize(TextTree t)
	{
		if (this.lift && t.GetBoolean("liftPosition"))
			this.lift.transform.position = t.GetVector3("liftPosition");
	}
	public override void Init ()
	{
		// Only direct children named DriveBelt get the mines belt material.
		IEnumerator enumerator = this.transform.GetEnumerator();
		while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				Transform t = (current as Transform);
				if (t.name == "DriveBelt")
					t.renderer.sharedMaterial = Dungeon.instance.gnomishMines.mineShaftBeltMaterial;
			}
	}
	public override bool IsPassable(Vector3 pos, float w, float h)
	{
		// While the mines lift is in this room, a body below the shaft base must keep its top
		// under -0.2. A body starting under 3.2 is blocked if its top passes 2.9, so rela 1 with h
		// 2 reaches 3 and fails. A bottom shaft also blocks anything at or below -1.2.
		float rela = pos.y - this.transform.position.y;
		if (Dungeon.instance.RoomAt(Dungeon.instance.gnomishMines.lift.position) == this.room)
		{
			if (rela < 0)
			{
				return rela + h < -0.2f;
			}
			if (rela < 3.2f)
			{
				if (rela + h > 2.9f)
					return false;
			}
		}
		if (this.bottom && rela <= -1.2f)
			return false;
		return true;
	}
	public override void FirstEnabled ()
	{
	}
	public override void PlayerEnter ()
	{
	}
	
	public override IEnumerator PlayerExit ()
	{
		yield break;
	}
	
	public virtual void OnEnable ()
	{
	}
	public virtual void OnDisable ()
	{
	}
	
	public override bool UsesCreature(Creature c)
	{
		return false;
	}
}

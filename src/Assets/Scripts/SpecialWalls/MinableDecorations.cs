/*
 * Wall decorations that a player with an equipped pickaxe can dig at, with saving of which ones
 * are still in place.
 */
using System;
using UnityEngine;
using Boo.Lang;
using System.Collections;

[Serializable]
public class MinableDecorations : SpecialWalls
{
	public Decoration[] minables;

	public override void SerializeTo(TextTree t)
	{
		// A decoration that still exists and has no rigidbody is saved as true under its index; on
		// load, each decoration whose index does not read true is destroyed.
		for (int i = 0; i < this.minables.Length; i++)
		{
			Decoration decoration = this.minables[i];
			if (decoration && !decoration.rigidbody)
				t.Add(i.ToString(), true);
		}
	}
	public override void Deserialize(TextTree t)
	{
		for (int i = 0; i < this.minables.Length; i++)
		{
			Decoration decoration = this.minables[i];
			if (!t.GetBoolean(i.ToString()))
				UnityEngine.Object.Destroy(decoration.gameObject);
		}
	}
	public override void Init ()
	{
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
	public override bool UsesCreature(Creature c)
	{
		return false;
	}
	public override IEnumerator Interact ()
	{
		Item digger = Player.creature.FirstEquipped(ItemCategory.Weapon);
		if (!digger)
			UI.DoQuickMessage("You need something to dig with here.");
		else if (digger.type.identifiedName != "pickaxe")
			UI.DoQuickMessage("You can't dig with " + digger.LabelA());
		else
		{
			for (int i = 0; i < this.minables.Length; ++i)
			{
				Decoration d = this.minables[i];
				// Digs at the first standing decoration whose attack succeeds, then stops.
				if (d && !d.rigidbody && Player.DoAttackDecoration(d))
					yield break;
			}
		}
		yield return null;
	}
}

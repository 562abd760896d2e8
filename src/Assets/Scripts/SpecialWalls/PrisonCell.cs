/*
 * Prison cell wall holding a peaceful, awake prisoner generated from a random class when the room
 * is first enabled. The player is asked to release it. Holding the right unlocking tool tames the
 * prisoner, sets it to follow the player and unlinks it from the cell, and the door then swings
 * open. The door's angle follows whether a prisoner is still linked, both when animated and when
 * restored on load.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang;

[Serializable]
public partial class PrisonCell : InteractiveSpecialWalls
{
	public Transform spawnPoint;
	public Transform door;
	public Vector3 doorOpenRotation;
	public GameObject doorLock;
	public string keyType = string.Empty;
	private Creature prisoner;
	
	public override Color MapColor()
	{
		// An emptied cell in an already enabled room shows as unimportant on the map.
		if (!this.prisoner && this.room.EverEnabled())
			return UI.instance.unimportantMapIconColor;
		else
			return base.MapColor();
	}
	
	public override void Init ()
	{
	}
	public override void FirstEnabled()
	{
		ClassInfo ci = this.room.rnd.Next<ClassInfo>(Dungeon.instance.classes);
		MonsterType t = Dungeon.MonsterTypeNamed(ci.monsterType);
		this.prisoner = Dungeon.instance.GenerateMonster(this.spawnPoint.position, t, false);
		if (this.prisoner)
		{
			// The level grows with depth: depth 9 and a roll of 0.5 give floor(3 * 1.3 + 1 + 1) =
			// 5, and hp and mana are then rerolled for that level.
			int depth = Mathf.FloorToInt(Mathf.Sqrt(this.room.depth) * 1.3f + 1 + (float)room.rnd.NextDouble() * 2 );
			this.prisoner.SetXPLevel(depth);
			this.prisoner.hpMax = (int)MonsterType.LevelHP(depth, this.room.rnd);
			this.prisoner.hp = this.prisoner.hpMax;
			this.prisoner.manaMax = (int)MonsterType.ManaBasedOnHP(this.prisoner.hp, Mathf.Max(this.prisoner.INT.valueBase, this.prisoner.WIS.valueBase), this.room.rnd);
			this.prisoner.mana = this.prisoner.manaMax;
			this.prisoner.LearnSpells(ci.prisonerSpells);
			this.prisoner.AddInventory(ci.prisonerInventory, true);
			this.prisoner.sleep.Set(false);
			this.prisoner.alert.Set(true);
			this.prisoner.peace.Set(true);
			this.prisoner.FaceDirection(this.spawnPoint.forward);
			this.prisoner.targetLocation = this.spawnPoint.position;
			// If the prisoner cannot be moved to the spawn point it is destroyed and the cell
			// stays empty; otherwise it links back to this cell.
			if (Dungeon.instance.TryMoveCreatureAt(this.prisoner.transform.position, this.spawnPoint.position, this.prisoner).hit)
			{
				Debug.LogError("Prisoner cannot be positioned.");
				this.prisoner.DestroyGameObject();
				this.prisoner = null;
			}
			else
			{
				this.prisoner.GenerateCharacterName();
				this.prisoner.specialWalls = this;
			}
		}
	}
	public override void SerializeTo(TextTree t)
	{
		t.Add("prisoner", this.prisoner);
	}
	public override void Deserialize(TextTree t)
	{
		// On load the link is restored and the door is snapped to match without animation.
		this.prisoner = t.GetCreature("prisoner");
		if (this.prisoner)
			this.prisoner.specialWalls = this;
		this.SetDoor();
	}
	public override void PlayerEnter()
	{
		if (this.prisoner)
			if (this.prisoner.IsDead())
				UI.DoQuickMessage("The prisoner is dead.");
			else
				UI.DoQuickMessage("\"Please, " + Player.creature.RaceHonorLabel() + ", release me!\"");
	}
	public override string InteractLabel()
	{
		return this.prisoner.LabelThe() + " the Prisoner";
	}
	public override string InteractQuestion()
	{
		if (this.prisoner && this.prisoner.IsAlive())
			return "\"Please, " + Player.creature.RaceHonorLabel() + ", release me!\"";
		return string.Empty;
	}
	public override void DoInteractResult()
	{
		// Without the tool the door still animates, toward closed, since the prisoner remains.
		if (this.prisoner)
			if (Player.creature.UnlockingTool(this.keyType))
			{
				this.prisoner.tame.Set(true);
				this.prisoner.ForcePlayAnim("walk");
				this.prisoner.targetCreature = Player.creature;
				this.prisoner.targetLocation = Vector3.zero;
				this.prisoner.time -= 1f;
				this.prisoner.peace.Set(false);
				this.prisoner.specialWalls = null;
				// Heal the prisoner.
				this.prisoner.hp = this.prisoner.hpMax * 0.5f;
				this.prisoner.nutrition = 100;
				this.prisoner = null;
			}
			else
				UI.DoMessage("Locked", "You don't have the key.");
		StartCoroutine(this.AnimateDoor());
	}
	// Swings the door to where SetDoor puts it: open once the prisoner is gone
	private IEnumerator AnimateDoor()
	{
		Quaternion startRot = this.door.rotation;
		Quaternion targetRot = !this.prisoner ? Quaternion.Euler(this.doorOpenRotation) : Quaternion.identity;
		// The duration scales with the angle left to turn: 90 degrees take Door.openTime, 45 take
		// half, and 0 skips the loop.
		float totalTime = Quaternion.Angle(targetRot, startRot) / 90 * Door.openTime;
		float startTime = Time.time;
		while (Time.time - startTime < totalTime)
		{
			this.door.rotation = Quaternion.Slerp(startRot, targetRot, Easing.InOutQuad(0f, 1f, (Time.time - startTime) / totalTime));
			yield return null;
		}
		this.door.rotation = targetRot;
	}
	private void SetDoor()
	{
		this.door.rotation = (!this.prisoner ? Quaternion.Euler(this.doorOpenRotation) : Quaternion.identity);
	}
}

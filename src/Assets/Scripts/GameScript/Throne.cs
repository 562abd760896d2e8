/*
 * A throne wall that places a named ruler creature on its seat when first enabled, and lets the
 * player claim a dungeon branch once that ruler is gone. While the ruler lives in this or a
 * directly connected room, interacting only lets the player wake it if it sleeps on the seat.
 * Otherwise the player may claim the throne, which marks the branch as ruled by the player and
 * destroys the destroyOnClaim objects. Init repeats that destruction on later loads whenever the
 * branch is already ruled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//A wall where you can see a creature sitting or inspect a throne
//and take over the dungeon
[System.Serializable]
public class Throne : SpecialWalls
{
	public string monsterType = "Roman god";
	public string monsterName = "Bacchus";
	public Transform spawnPoint;
	public bool peaceful;

	public Branch claimBranch = Branch.FortLudios;
	public string claimedMessage = "Fort Ludios is under your rule.";
	public GameObject[] destroyOnClaim;

	public string mapLabel = "Throne";

	[System.NonSerialized]
	public Creature creature;

	public override void SerializeTo(TextTree t)
	{
		t.Add("creature", creature);
	}

	public override void Deserialize(TextTree t)
	{
		// Restores the link from the creature back to this wall and its sleeping pose, which
		// FirstEnabled otherwise sets up.
		creature = t.GetCreature("creature");
		if(creature)
		{
			creature.specialWalls = this;
			if(creature.sleep.On())
				creature.ForcePlaySleepAnim();
		}
	}

	public override void Init()
	{
		//Takes effect in UI.
		type.mapLabel = mapLabel;

		if(Dungeon.BranchInfoFor(claimBranch).ruledByPlayer)
			DestroyOnClaim();
	}

	public override void FirstEnabled()
	{
		MonsterType type = Dungeon.MonsterTypeNamed(monsterType);
		creature = Dungeon.instance.GenerateCreature(spawnPoint.position, type, room.crnd, false, true, true);
		creature.targetLocation = spawnPoint.position;
		creature.characterName = monsterName;
		creature.FaceDirection(spawnPoint.forward);
		// Keeps the generated x and y but forces z onto the seat's depth.
		Vector3 creaturePos = creature.transform.position;
		creaturePos.z = spawnPoint.position.z;
		creature.transform.position = creaturePos;
		creature.specialWalls = this;
		if(peaceful)
			creature.peace.Set(true);
	}

	public override void PlayerEnter()
	{
	}

	public override IEnumerator PlayerExit()
	{
		yield break;
	}

	public override bool UsesCreature(Creature c)
	{
		// The creature counts as using the throne only while asleep within 0.5 of the seat.
		return c == creature && c.sleep.On() && creature.DistanceTo(spawnPoint.position) < .5f;
	}

	public override IEnumerator Interact()
	{
		//Did the creature die in the meantime?
		if(creature && creature.IsAlive() && creature.CurrentRoom().IsDirectlyConnectedTo(room))
		{
			//Spawn point occupied
			if(creature.DistanceTo(spawnPoint.position) < .5f)
			{
				if(creature.sleep.On())
				{
					yield return UI.DoModalDialog("Throne", creature.LabelThe() + " sleeps upon " + creature.MyP() + " throne.",
						new string[] {"Leave", "Wake"});
					// Answer index 1 is the second button, "Wake"; a peaceful awake ruler gets no
					// response.
					if(UI.messageAnswer == 1)
					{
						Player.didInteract = true;
						creature.sleep.Set(false);
					}
				}
				else if(creature.peace.On())
				{
				}
			}
			else
				UI.DoQuickMessage(creature.LabelThe() + " still reigns here.");
		}
		else
		{
			if(Dungeon.BranchInfoFor(claimBranch).ruledByPlayer)
				UI.DoQuickMessage(claimedMessage);
			else
			{
				// The title falls back from the character name to the type name, and to a bare
				// "Throne" when no type is set.
				yield return UI.DoModalDialog(string.IsNullOrEmpty(monsterType) ? "Throne" : "Throne of " + (string.IsNullOrEmpty(monsterName) ? monsterType : monsterName),
					"What do you want to do?",
					new string[] {"Nothing", "Claim the Throne"});
				if(UI.messageAnswer == 1)
				{
					Player.didInteract = true;
					Dungeon.BranchInfoFor(claimBranch).ruledByPlayer = true;
					DestroyOnClaim();
					UI.DoMessage("Throne Claimed", claimedMessage);
				}
			}
		}
	}

	public virtual void DestroyOnClaim()
	{
		foreach(GameObject obj in destroyOnClaim)
		{
			if(obj)
				Destroy(obj);
		}
	}

	public override float FloorHeight(Vector3 pos)
	{
		// Points at z 2.1 or less stand on flat floor; beyond that a ray is cast from 4 above the
		// room's floor down 5 units against walls, so a hit at distance 3.5 gives height 0.5, and
		// no hit gives 0.
		if(pos.z <= 2.1f)
			return 0;

		pos.y = Dungeon.instance.FloorY(room);
		RaycastHit hit = new RaycastHit();
		if(Physics.Raycast(pos + new Vector3(0, 4, 0), Vector3.down, out hit, 5, Layers.AllWalls))
			return 4 - hit.distance;
		return 0;
	}
}

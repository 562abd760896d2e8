/*
 * A wall that may release creatures when the player enters its room, and gives up loot once the
 * spawning is spent. Init picks one CreatureSpawn entry by room depth and resolves its monster
 * type. PlayerEnter or an interaction starts a burst, and Update then generates one creature each
 * time the player's clock passes spawnTime. A burst stops after spawn.count creatures, and the
 * whole wall stops at spawn.max. The first creature ever spawned triggers the one-time scene
 * changes in FirstSpawnDone, which Deserialize replays after loading.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//Spawning wall with an interactive look at
//This is a special wall instead of a trap because we want the interaction to cover
//the whole wall

[System.Serializable]
public class AnimationClipNameAttribute : PropertyAttribute
{
}

[System.Serializable]
public class SpawningWall : SpecialWalls
{
	public string label;
	public string interactQuestion = "Investigate?";
	public string interactAnswer = "Yes";
	public CreatureSpawn[] spawns;
	public Transform spawnPoint;
	public GameObject destroyWhenSpawned;
	[AnimationClipName]
	public string playAnimationWhenSpawned;
	public Rigidbody[] unkinematicWhenSpawned;
	public float spawnRate = .37f;
	public float stealthRateMultiplier = .25f;

	public float spawnDelay = 1;
	public string firstSpawnMessage;
	public string extraInitialSpawn;
	public Transform extraInitialSpawnPoint;

	public InventorySpec[] loot;

	private bool spawning;
	private CreatureSpawn spawn;
	private double spawnTime;
	private int spawned;
	private int spawnedTotal;
	private bool looted;
	private MonsterType mt;

	public string interactMessage;

	public bool quaffable;

	public override void Init()
	{
		//Find correct depth
		int i;
		// Takes the last entry whose successor is not deeper than the room, so spawns should be
		// sorted by depth; with depths 0, 5, 10 and room depth 7 the loop breaks at i = 1. The
		// first entry is used even if it is deeper than the room.
		for(i = 0; i+1 < spawns.Length; i++)
		{
			if(spawns[i+1].depth > room.depth)
				break;
		}
		spawn = spawns[i];

		mt = Dungeon.MonsterTypeNamed(spawn.creature);
	}

	public override Color MapColor()
	{
		if(spawning)
			return new Color(1, 0, 0, .7f);
		else if(looted)
			return UI.instance.unimportantMapIconColor;
		else
			return new Color(.8f, .8f, .8f, .5f);
	}

	public override void FirstEnabled()
	{
		if(!string.IsNullOrEmpty(extraInitialSpawn))
		{
			MonsterType type = Dungeon.MonsterTypeNamed(extraInitialSpawn);
			Creature creature = Dungeon.instance.GenerateMonster(extraInitialSpawnPoint.position, type);
		}
	}

	public override void SerializeTo(TextTree t)
	{
		t.Add("spawning", spawning);
		// spawned and spawnTime are written only mid-burst, and spawnedTotal is left out when it
		// is 0.
		t.Add("spawnedTotal", spawnedTotal, 0);
		if(spawning)
		{
			t.Add("spawned", spawned);
			t.Add("spawnTime", spawnTime);
		}
		t.Add("looted", looted);
	}

	public override void Deserialize(TextTree t)
	{
		spawning = t.GetBoolean("spawning");
		spawnedTotal = t.GetInt("spawnedTotal", 0);
		if(spawning)
		{
			spawned = t.GetInt("spawned");
			spawnTime = t.GetDouble("spawnTime");
		}
		looted = t.GetBoolean("looted");
		//If the player already saw one spawn (and we're saving in the middle of spawning),
		//we don't need to do the one-time spawn actions.
		if(spawnedTotal > 0)
			FirstSpawnDone();
	}

	public virtual void Update()
	{
		if(spawning && Player.creature.time >= spawnTime)
		{
			// Jitter factor is in [0.875, 1.125), so with spawnDelay 1 the next spawn comes 0.875
			// to 1.125 time units later; the time advances even if generation fails, so a failed
			// spawn is retried after one more delay.
			spawnTime += (room.rnd.NextDouble() * .25f - .125f + 1) * spawnDelay;
		
			Creature c = Dungeon.instance.GenerateMonster(spawnPoint.position, mt);
			if(c)
			{
				c.FaceDirection(spawnPoint.forward);
				c.sleep.Set(false);
				if(!string.IsNullOrEmpty(spawn.animation))
					c.ForcePlayAnim(spawn.animation);
				spawned++;
				// Ends the current burst; spawnedTotal keeps counting across bursts toward
				// spawn.max.
				if(spawned >= spawn.count)
					spawning = false;
				spawnedTotal++;
				//Do this stuff only the first time it spawns
				if(spawnedTotal == 1)
				{
					if(!string.IsNullOrEmpty(firstSpawnMessage) && Player.CanSee(c))
					{
						// The message is pluralised when the burst has several creatures, and %c
						// becomes the plural type label or the single creature's label.
						bool plural = (spawn.count > 1);
						string s = Util.Plural(firstSpawnMessage, plural).Replace("%c",
							plural ? c.monsterType.LabelPlural() : c.LabelA());
						UI.DoQuickMessage(s);
					}
					FirstSpawnDone();
				}
				// Once spawn.max is reached, StartSpawning refuses any later burst.
				if(spawnedTotal >= spawn.max)
					spawning = false;
			}
		}
	}

	public virtual void FirstSpawnDone()
	{
		//Actions in the spawning wall:
		if(destroyWhenSpawned)
			Destroy(destroyWhenSpawned);
		if(!string.IsNullOrEmpty(playAnimationWhenSpawned))
			animation.Play(playAnimationWhenSpawned);
		foreach(Rigidbody r in unkinematicWhenSpawned)
			r.isKinematic = false;
	}

	public override void PlayerEnter()
	{
		// Stealth scales the chance, e.g. 0.37 × 0.25 = 0.0925 with the defaults.
		float rateHere = Player.creature.stealth.On() ?
			spawnRate * stealthRateMultiplier : spawnRate;
		if(room.rnd.NextDouble() <= rateHere)
			StartSpawning();
	}

	public virtual bool StartSpawning()
	{
		// Returns true both for a new burst and for one already running; false only once the
		// lifetime cap is spent.
		if(!spawning && (spawnedTotal < spawn.max))
		{
			spawning = true;
			spawned = 0;
			spawnTime = Player.creature.time +
				(room.rnd.NextDouble() * .25f - .125f + 1) * spawnDelay;
		}
		return spawning;
	}

	public override IEnumerator Interact()
	{
		return Player.DoSpawningWall(this);
	}

	public virtual void DoInteractResult()
	{
		//So you don't teleport away to get more loot with no penalty.
		if(StartSpawning())
		{
			// Interacting while creatures can still come pulls the next spawn to now and withholds
			// the loot.
			spawnTime = Player.creature.time;
			return;
		}

		Item[] items = null;
		// Wall loot and the chosen entry's loot are merged into one array and handed out only
		// once, since looted is set here.
		if(loot != null || spawn.loot != null)
		{
			if(!looted)
			{
				items = new Item[0];
				if(loot != null)
					items = (Item[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Item), items, InventorySpec.Generate(loot, room.rnd, room));
				if(spawn.loot != null)
					items = (Item[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Item), items, InventorySpec.Generate(spawn.loot, room.rnd, room));
				looted = true;
			}
		}

		// After the loot is taken or when there is none, further interactions show only
		// interactMessage.
		if(items != null && items.Length > 0)
		{
			Player.didInteract = true;
			UI.DoQuickMessage("You find "
				+ (items.Length == 1 ? items[0].LabelA() : "some items in the " + label) + "!");
			foreach(Item it in items)
				it.DropNear(Player.creature);
		}
		else if(!string.IsNullOrEmpty(interactMessage))
			UI.DoQuickMessage(interactMessage);
	}

	public override bool Quaffable()
	{
		return quaffable;
	}

	public override void QuaffBy(Creature creature)
	{
		// Drinking from the wall makes the creature vomit and adds 10 to both confusion and
		// sickness.
		creature.Vomit();
		creature.confusion.AddTime(10);
		creature.sickness.AddTime(10);
	}
}

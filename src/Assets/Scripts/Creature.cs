/*
 * Creature save and load, the creature registry, string tags, burden and speed, and equipment
 * slots. On load, DeserializeAllEarly first creates an unloaded creature for each saved node.
 * DeserializeAllLate then fills them in, starting with the player, so that references between
 * creatures resolve to instances that already exist. Equipping goes through TryEquip, which picks
 * a slot and calls EquipToSlot. EquipToSlot either swaps the slot's skinned mesh and materials or
 * parents the item under the slot's bone. IfEquip runs TryEquip's slot rules without equipping
 * anything. Burden comes from inventory weight against carrying capacity, and it feeds the speed
 * and time-scale multipliers.
 */
using Boo.Lang;
using Boo.Lang.Runtime;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Creature : MonoBehaviour, SimpleIndexable
{
	public virtual void Deserialize(TextTree t)
	{
		// The transform is restored first because the creature's grid cell and room below are
		// looked up from its position.
		t.GetTo("transform", transform);
		hp = t.GetFloat("hp");
		// hpMax is read straight from the tree here because the hpMax field is only assigned
		// further down; for example, a saved hpMax of 40 revives the player with 20 hp.
		if (hp == 0 && Dungeon.forceLoadPlayerAlive && IsPlayer())
			hp = t.GetFloat("hpMax") * 0.5f;
		if (hp > 0) //don't bother placing dead corpses
			Dungeon.instance.SetCreatureAt(transform.position, this);
		currentRoom = Dungeon.instance.RoomAt(transform.position);
		currentRoom.UpdateClimbZoneInfo(this);
		
		// The slot arrays are rebuilt before the inventory is read, because the inventory is given
		// this creature while it loads.
		GenerateEquipmentSlots();
		
		inventory.Deserialize(t.Subtree("inventory"), this);
		attackCycle = t.GetInt("attackCycle");
		faceDirection = t.GetVector3("faceDirection");

		// A missing key gives Infinity, which leaves that timed effect unscheduled; a missing
		// specialWallTriggerState gives -1.
		nextTeleportTime = t.GetFloat("nextTeleportTime", Mathf.Infinity);
		nextPolymorphTime = t.GetFloat("nextPolymorphTime", Mathf.Infinity);
		nextLycanthropicTime = t.GetFloat("nextLycanthropicTime", Mathf.Infinity);
		specialWallTriggerState = t.GetInt("specialWallTriggerState", -1);

		characterName = t.Get("characterName");
		sex = (Sex)t.GetInt("sex", 0);
		alignment = (Alignment)t.GetInt("alignment", (int)Alignment.Neutral);
		tags = t.GetCommaList("tags");

		levitationStoppable = t.GetBoolean("levitationStoppable");
		lycanthropeType = t.GetMonsterType("lycanthropeType");
		time = t.GetDouble("time");
		xp = t.GetInt("xp");
		xpLevel = t.GetInt("xpLevel");
		xpLevelBest = t.GetInt("xpLevelBest");
		hpMax = (int)t.GetFloat("hpMax");
		mana = t.GetFloat("mana");
		manaMax = (int)t.GetFloat("manaMax");

		TextTree spellTree = t.Subtree("spells");
		// Spells are stored as a count plus child nodes named "0", "1" and so on; each node is
		// read into a new LearnedSpell.
		spells = new LearnedSpell[spellTree.GetInt("count")];
		for (int i=0; i<spells.Length; i++)
		{
			TextTree spellNode = spellTree.Subtree(i.ToString());
			spells[i] = new LearnedSpell();
			spells[i].Deserialize(spellNode);
		}
		nutrition = t.GetFloat("nutrition");
		meatCount = t.GetInt("meatCount");
		
		rnd = t.GetRandomStream("rnd");
		invrnd = t.GetRandomStream("invrnd");

		Mount(t.GetCreature("mount"));

		targetItem = t.GetItem("targetItem");
		targetCreature = t.GetCreature("targetCreature");
		targetLocation = t.GetVector3("targetLocation");
		
		stuckTo = t.GetCreature("stuckTo");
		// The other creature was already created in the early pass, so this creature can be
		// appended to its stickers array now; a null array is replaced by a one-element array.
		if (stuckTo)
		{
			stuckVerb = t.Get("stuckVerb");
			stickReleaseVerb = t.Get("stickReleaseVerb");
			stickReleaseTime = t.GetFloat("stickReleaseTime");
			if (stuckTo.stickers != null)
				stuckTo.stickers = (Creature[])RuntimeServices.AddArrays(typeof(Creature), stuckTo.stickers, new Creature[] {this});
			else
				stuckTo.stickers = new Creature[] {this};
		}

		if (hp <= 0)
		{
			ProcessAnimations();
			StartCoroutine_Auto(DeathEffects(Vector3.zero));
			// Each ragdoll bone is looked up under its transform path, with spaces turned into
			// underscores. Velocities are zeroed, and if the saved bodies were asleep they are
			// made kinematic so the corpse stays where it was saved.
			if (ragdollInfo!=null)
			{
				spellTree = t.Subtree("rigidbodies");
				bool awake = spellTree.GetBoolean("awake");
				foreach (RagdollInfo ri in ragdollInfo)
				{
					if (ri != null)
					{
						Transform tr = ri.gameObject.transform;
						spellTree.GetTo(Util.TransformPath(transform, tr).Replace(" ","_"), tr);
						ri.rigidbody.velocity = Vector3.zero;
						ri.rigidbody.angularVelocity = Vector3.zero;
						if (!awake)
							ri.rigidbody.isKinematic = true;
					}
				}
			}
		}
		
		spellTree = t.Subtree("intrinsics");
		// Intrinsic i reads child node i; the loop length comes from the existing intrinsic array,
		// not from a stored count.
		for (int index = 0; index < intrinsic.Length; ++index)
		{
			TextTree spellNode = spellTree.Subtree(index.ToString());
			intrinsic[index].Deserialize(spellNode);
		}
		// A tame creature loads with no target location.
		if (tame.On())
			targetLocation = Vector3.zero;
		spellTree = t.Subtree("stats");
		// Null stat entries are skipped but still use up their index, so node i always belongs to
		// stats[i].
		for (int i=0; i<stats.Length; i++) if (stats[i] != null)
		{
			TextTree spellNode = spellTree.Subtree(i.ToString());
			stats[i].Deserialize(spellNode);
		}

		if (randomizedColors.Length > 0)
		{
			spellTree = t.Subtree("randomizedColors");
			for (int i=0; i<randomizedColors.Length; i++)
				randomizedColors[i].result = spellTree.GetColor(i.ToString());
		}
		randomMaterialIndex = t.GetInt("randomMaterialIndex");
		
		// This applies the randomized colours and material index that were just read.
		SetRandomizations();

		detectionType = (DetectionType)t.GetInt("detectionType", 0);
		if (detectionType != DetectionType.None)
			Detect(detectionType);
		
		if (_animation)
		{
			ProcessAnimations();
			// If the death animation is playing, it is jumped to its end so a loaded corpse shows
			// its final pose at once.
			if (!string.IsNullOrEmpty(dieAnim) && _animation.IsPlaying(dieAnim))
			{
				_animation.Play(dieAnim);
				_animation[dieAnim].normalizedTime = 1;
			}
			else if (IsAlive() && sleep.On())
				ForcePlaySleepAnim();
		}
	}
	
	public virtual void ForcePlaySleepAnim()
	{
		if (_animation)
		{
			// Speed 0 holds the sleep pose still while the creature is paralysed or frozen.
			_animation[SleepAnim()].speed = paralysis.On() || frozen.On() ? 0 : sleepAnimSpeed;
			_animation.Play(SleepAnim());
		}
	}
	
	public virtual void ForceStopAnims()
	{
		ProcessAnimations();
		if (_animation)
			_animation.Stop();
	}
	
	public virtual void ForcePlayAnim(string a)
	{
		ProcessAnimations();
		if (_animation)
			_animation.Play(a);
	}
	
	public virtual void SetIndex(int i) {index = i;}
	public virtual int GetIndex() {return index;}

	public static string DebugText()
	{
		return "C: " + creatureIndex.Count();
	}
	
	public static Creature FindIndex(int i)
	{
		// A negative index always gives null without searching.
		return i >= 0 ? creatureIndex.Find(i) : null;
	}
	
	void Index()
	{
		// An index below zero means the creature is not registered yet; OnDestroy uses the same
		// test before removing it.
		if (index < 0)
		{
			creatureIndex.Add (this);
		}
	}
	
	public virtual void OnDestroy()
	{
		// While the application is still running, owned items are detached and destroyed along
		// with the creature, and so is the esp object. Removal from the registry happens in either
		// case.
		if (!Dungeon.applicationIsQuitting)
		{
			foreach (Item it in inventory.items)
			{
				if (it)
				{
					it.owner = null;
					UnityEngine.Object.Destroy(it.gameObject);
				}
			}
			if (esp)
				UnityEngine.Object.Destroy(esp.gameObject);
		}
		if (index >= 0)
		{
			creatureIndex.Remove(this);
		}
	}
	
	public static void SerializeAllTo(TextTree t)
	{
		// Creatures are written by their position in the registry, so node i holds
		// creatureIndex.Find(i).
		t.Add("count", creatureIndex.Count());
		for(int i = 0; i < creatureIndex.Count(); i++)
		{
			try{
				TextTree monsterNode = t.Add(i.ToString());
				creatureIndex.Find(i).SerializeTo(monsterNode);
			}
			catch (Exception e)
			{
				// The failing creature is named in the log and the exception is thrown again, so
				// the save stops.
				Debug.LogError("Error saving "+creatureIndex.Find(i).LabelA());
				throw e;
			}
		}
	}

	public static void DeserializeAllEarly(TextTree t)
	{
		if (creatureIndex.Count() != 0)
			Debug.LogError(RuntimeServices.op_Addition(creatureIndex.Count(), " creatures exist already."));
		int count = t.GetInt("count");
		for(int i = 0; i < count; i++)
		{
			TextTree monsterNode = t.Subtree(i.ToString());
			// Only the monster type is read at this stage. The late pass reads node i into
			// creatureIndex.Find(i), so it expects creatures to be registered in the order this
			// loop creates them.
			Creature m = monsterNode.GetMonsterType("monsterType").GenerateUnloaded();
			m.SetActive(true);
		}
	}

	public static void DeserializeAllLate(TextTree t)
	{
		int count = t.GetInt("count");
		//we deserialize creatures' stuff in two stages so that the total data in their serialized forms
		//can refer to each other. First we create the Creature instances, then we deal with the references
		//between serialized trees.
		//We have a special case for the player creatures though, because they might be holding things that
		//created duplicate's of the player's transform - by creating the player object first, we can render
		//the Creature transform useless by destroying it!
		
		TextTree monsterNode = t.Subtree(Player.creature.index.ToString());
		Player.creature.Deserialize(monsterNode);
		// When the creature the player controls differs from Player.originalCreature, both are
		// loaded before all others.
		if (Player.creature != Player.originalCreature)
		{
			monsterNode = t.Subtree(Player.originalCreature.index.ToString());
			Player.originalCreature.Deserialize(monsterNode);
		}
		
		// Creatures that fail to load are logged and collected, then destroyed only after every
		// creature has had its turn.
		Creature[] failed = new Creature[0];
		for(int i = 0; i < count; i++)
		{
			Creature m = creatureIndex.Find(i);
			if (m != Player.creature && m != Player.originalCreature)
			{
				try{
					monsterNode = t.Subtree(i.ToString());
					m.Deserialize(monsterNode);
				}
				catch (Exception e) {
					Debug.LogError(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Error loading ", m.LabelA()), ": "), e));
					failed = (Creature[])RuntimeServices.AddArrays(typeof(Creature), failed, new Creature[] {m});
				}
			}
		}
		
		foreach(Creature m in failed)
			m.DestroyGameObject();
	}
	
	public virtual bool IsSecure()
	{
		// This is false when there are no special walls.
		return specialWalls && specialWalls.IsSecure();
	}
	
	public virtual Shop Shop()
	{
		// This gives null when there are no special walls or when they are not a Shop.
		return specialWalls as Shop;
	}

	/// <summary>
	/// Tags are plain flags or "key=value" strings. AddTag appends without checking for duplicates.
	/// </summary>
	public virtual void AddTag(string t)
	{
		if (tags == null)
			tags = new string[] {t};
		else
			tags = (string[])RuntimeServices.AddArrays(typeof(string), tags, new string[] {t});
	}
	
	public virtual void SetTag(string t, string v)
	{
		if (tags != null)
		{
			// With "=" added, StartsWith matches only key=value entries for this key; the first
			// match is overwritten, otherwise a new entry is appended.
			t = RuntimeServices.op_Addition(t, "=");
			for (int i=0; i<tags.Length; i++) if (tags[i].StartsWith(t))
			{
				tags[i] = RuntimeServices.op_Addition(t, v);
				return;
			}
			tags = (string[])RuntimeServices.AddArrays(typeof(string), tags, new string[] {RuntimeServices.op_Addition(t, v)});
		}
		else
			tags = new string[] {RuntimeServices.op_Addition(RuntimeServices.op_Addition(t, "="), v)};
	}
	
	public virtual void SetTagInt(string t, int v)
	{
		SetTag(t, RuntimeServices.op_Addition(v, string.Empty));
	}
	
	public virtual bool TagBoolean(string t)
	{
		// This matches only a bare flag with exactly this text, so an entry like "t=1" does not
		// count.
		return tags == null ? false : Array.IndexOf(tags, t) >= 0;
	}
	
	public virtual int TagInt(string t, int def)
	{
		string v = Tag(t);
		// An absent key gives def; for example, the tag "kills=3" gives 3 for "kills".
		return v != string.Empty ? int.Parse(v) : def;
	}
	
	public virtual string Tag(string t)
	{
		if (tags != null)
		{
			t = RuntimeServices.op_Addition(t, "=");
			foreach(string tu in tags)
				if (tu.StartsWith(t))
					return tu.Substring(t.Length);
		}
		return string.Empty;
	}
	
	public virtual int IncTag(string t)
	{
		// A missing tag counts as 0, so the first call stores "t=1" and returns 1.
		int v = TagInt(t, 0);
		v++;
		SetTagInt(t,v);
		return v;
	}
	
	public virtual Door NearbyDoor()
	{
		if (nearbyDoor)
		{
			// Distance is measured along x only, from the door to the creature's edge. For
			// example, a door 3 units away with xSize 2 gives 3 - 1 = 2, which is beyond 1.5, so
			// null is returned.
			float extentX = Mathf.Abs(nearbyDoor.transform.position.x - transform.position.x) - monsterType.xSize / 2;
			return extentX <= 1.5f ? nearbyDoor : null;
		}
		else
			return nearbyDoor;
	}
	
	public virtual void OnTriggerEnter(Collider c)
	{
		// The door entered most recently is remembered. Leaving only clears it if it is that same
		// door.
		Door d = c.GetComponent(typeof(Door)) as Door;
		if (d)
			nearbyDoor = d;
	}

	public virtual void OnTriggerExit(Collider c)
	{
		Door d = c.GetComponent(typeof(Door)) as Door;
		if (d == nearbyDoor)
			nearbyDoor = null;
	}
	
	public virtual float IntrinsicSpeedMultiplier()
	{
		// The speed and burden totals are clamped to the last entry of their tables.
		int su = speed.Total();
		if (su >= speedSpeed.Length)
			su = speedSpeed.Length - 1;
		
		int bu = burden.Total();
		// Levitation lowers burden by one level only when it is above 1 and below the table's top
		// entry; for example, 2 becomes 1, while 1 stays 1.
		if (levitation.On())
			bu = bu > 1 && bu < burdenSpeed.Length-1 ? bu-1 : bu;
		if (bu >= burdenSpeed.Length)
			bu = burdenSpeed.Length - 1;
		
		return speedSpeed[su] * burdenSpeed[bu];
	}
	
	public virtual float IntrinsicTimeScale()
	{
		int su = speed.Total();
		if (su >= speedSpeed.Length)
			su = speedSpeed.Length - 1;
		
		// Unlike IntrinsicSpeedMultiplier, levitation does not reduce burden here.
		int bu = burden.Total();
		if (bu >= burdenSpeed.Length)
			bu = burdenSpeed.Length - 1;
		
		return speedTimeScale[su] * burdenTimeScale[bu];
	}

	public virtual int BurdenToHitBonus()
	{
		return burdenToHit[burden.Total()];
	}

	public virtual float CarryingCapacity()
	{
		// For example, STR 10, CON 10 and a carrying ability of 1 give 20 * 40 + 100 = 900.
		return (STR.Value()+CON.Value())*monsterType.CarryingAbility()*40+100;
	}
	
	public virtual bool CanPickupWithoutBurden(Item it)
	{
		float cc = CarryingCapacity();
		// For example, with capacity 900, carrying 880 and an item weighing 30, the total is 910,
		// so the result is false.
		return inventory.weight + it.Weight() <= cc;
	}

	public virtual void CheckCarryingCapacity()
	{
		if (!IsPlayer() && !tame.On())
			return;
		if (!started)
			return; //don't do mid-load stuff
		float cc = CarryingCapacity();
		
		float f = inventory.weight / cc;
		// Each half of capacity above full adds one burden level, and anything up to capacity
		// gives 0. For example, weight/capacity of 1.2 gives ceil(2.4) - 2 = 1, and 1.6 gives 2.
		int ne = Mathf.CeilToInt(f * 2) - 2;
		
		if (ne < 0)
			ne = 0;
		else if (ne >= burdenAdj.Length)
			ne = burdenAdj.Length - 1;
		if (IsPlayer())
		{
			// The player gets a message only when the level changes; an unchanged level returns
			// before SetExtrinsicCauses.
			if (ne < burden.Total())
				UI.DoQuickMessage(burdenDec[ne]);
			else if (ne > burden.Total())
			{
				UI.GiveTutorial("burden", "The amount you can carry is determined by your Strength and Constitution.");
				UI.GiveTutorial("speed", "Note that the game is sped up to compensate for your slowness. Monsters will seem to move faster now.");
				
				UI.GiveTutorialInput("stats", "You can see your stats ", UI.input.character, "your portrait");
				UI.DoMessage(burdenAdj[ne], burdenInc[ne]);
			}
			else
				return;
			burden.SetExtrinsicCauses(ne);
		}
		else
			burden.SetExtrinsicCausesSilently(ne);
	}
	
	public virtual void AddToInventory(Item item)
	{
		// The item is taken out of any other owner's inventory before being added here.
		if (item.owner && item.owner != this)
			item.RemoveFromInventories();
		if (IsPlayer())
		{
			// Player pickups are stamped with an increasing counter shared across the dungeon.
			item.lastPickupCounter = Dungeon.instance.lastPickupCounter++;
		}
		inventory.Add(item);
		item.owner = this;
		item.SetShopForm(false);
	}
	
	// The creature's equipment slots as its monster type lists them, each with the body part (found by name once per
	// monster type) that shows what is equipped there, and that part's own mesh and materials for when nothing is.
	public virtual void GenerateEquipmentSlots()
	{
		EquipmentSlot[] slots = monsterType.equipmentSlots;
		equipmentSlots = new Item[slots.Length];
		equipmentSlotTransform = new Transform[slots.Length];
		equipmentSlotSMR = new SkinnedMeshRenderer[slots.Length];
		equipmentSlotMesh = new Mesh[slots.Length];
		equipmentSlotMaterial0 = new Material[slots.Length];
		equipmentSlotMaterial1 = new Material[slots.Length];
		for (int i = 0; i < slots.Length; i++)
		{
			// The body part search runs only for the first creature of a monster type. The path it
			// finds is stored on the shared slot data, and later creatures use the cheaper
			// transform.Find.
			if (!monsterType.transformPathsCalculated)
			{
				Transform found = string.IsNullOrEmpty(slots[i].bodyPart) ? null : Util.FindRecursively(transform, slots[i].bodyPart);
				slots[i].transformPath = found ? Util.TransformPath(transform, found) : string.Empty;
			}
			Transform t = string.IsNullOrEmpty(slots[i].transformPath) ? null : transform.Find(slots[i].transformPath);
			equipmentSlotTransform[i] = t;
			SkinnedMeshRenderer smr = t ? t.GetComponent<SkinnedMeshRenderer>() : null;
			equipmentSlotSMR[i] = smr;
			if (smr)
			{
				// A renderer that starts disabled records no original mesh, which
				// UpdateEquipmentSlotMaterial treats as "no mesh to restore".
				equipmentSlotMesh[i] = smr.enabled ? smr.sharedMesh : null;
				Material[] mats = smr.sharedMaterials;
				equipmentSlotMaterial0[i] = mats.Length > 0 ? mats[0] : null;
				equipmentSlotMaterial1[i] = mats.Length > 1 ? mats[1] : null;
			}
		}
		monsterType.transformPathsCalculated = true;
	}
	
	public virtual int FindEquipmentIndex(Item item)
	{
		for (int i = 0; i < equipmentSlots.Length; i++)
			if (equipmentSlots[i] == item)
				return i;
		// Tool slots are encoded as negative numbers, with tool 0 as -1 and tool 1 as -2. -1000
		// means the item is not equipped, so callers must test for i >= 0 before using a slot
		// index.
		for (int i = 0; i < tool.Length; i++)
			if (tool[i] == item)
				return -1 - i;
		return -1000;
	}
	
	public virtual string FindEquipmentHotSpot(Item item)
	{
		// Only body slots are searched, so tools and projectiles give an empty string.
		for (int i = 0; i < equipmentSlots.Length; i++)
			if (equipmentSlots[i] == item)
				return equipmentSlotTransform[i].name;
		return string.Empty;
	}

	int EquipmentSlotIsBlocker(int i)
	{
		EquipmentSlot es = monsterType.equipmentSlots[i];
		if (es.incompatibilities == null) return -1;
		// This returns the first incompatible slot that is occupied, or -1 if none is.
		for (int j=0;j<es.incompatibilities.Length;j++)
			if (equipmentSlots[es.incompatibilities[j]])
				return es.incompatibilities[j];
		return -1;
	}

	public virtual void EquipToSlot(Item item, int i)
	{
		// With Weapon Knowledge above 1, equipping a weapon reveals its enchantment to the player,
		// but a message is shown only for a nonzero enchantment.
		if (IsPlayer() && item.type.category == ItemCategory.Weapon && Player.weaponKnowledge.Value() > 1 && !item.enchantmentKnown)
		{
			item.enchantmentKnown = true;
			if (item.enchantment != 0)
				UI.DoMessage("Weapon Knowledge", RuntimeServices.op_Addition("That is ", item.LabelA()));
		}
		if (item.IsProjectile())
		{
			// Equipping projectiles or a tool replaces whatever held that place, marking the old
			// item unequipped.
			if (equippedProjectiles)
				equippedProjectiles.SetEquipped(false);
			equippedProjectiles = item;
			item.SetEquipped(true);
		}
		else if (item.ToolSlot() != ToolSlotType.None)
		{
			if (tool[(int)(item.ToolSlot())])
				tool[(int)(item.ToolSlot())].SetEquipped(false);
			tool[(int)(item.ToolSlot())] = item;
			item.SetEquipped(true);
		}
		else if (i < 0)
		{
			Debug.LogError(RuntimeServices.op_Addition(item.LabelA(), " is not a tool!"));
		}
		else
		{
			item.SetEquipped(true);
			equipmentSlots[i] = item;
			if (!string.IsNullOrEmpty(monsterType.equipmentSlots[i].noneName))
			{
				Transform nn = Util.FindRecursively(transform, monsterType.equipmentSlots[i].noneName) as Transform;
				if (nn)
				{
					// For helms with a helmedHair mesh, the hair mesh is swapped instead of
					// hidden. The bare mesh is remembered only once, so a later swap does not
					// overwrite it with the helmed one.
					if (monsterType.equipmentSlots[i].category == ItemCategory.Helm && helmedHair)
					{
						if (!unhelmedHair)
							unhelmedHair = (nn.renderer as SkinnedMeshRenderer).sharedMesh;
						(nn.renderer as SkinnedMeshRenderer).sharedMesh = helmedHair;
					}
					else
						nn.renderer.enabled = false;
				}
			}
			if (!string.IsNullOrEmpty(monsterType.equipmentSlots[i].extraName))
			{
				Transform nn = Util.FindRecursively(transform, monsterType.equipmentSlots[i].extraName) as Transform;
				if (nn)
					nn.renderer.enabled = true;
			}
			if (equipmentSlotSMR[i])
			{
				SkinnedCloth sc = equipmentSlotSMR[i].GetComponent<SkinnedCloth>();
				// A slot with its own mesh shows that mesh; otherwise the body part is hidden.
				// Cloth simulation follows UI.animateCloth only while the mesh is shown.
				if (monsterType.equipmentSlots[i].mesh)
				{
					equipmentSlotSMR[i].sharedMesh = monsterType.equipmentSlots[i].mesh;
					equipmentSlotSMR[i].enabled = true;
					if (sc)
						sc.enabled = UI.animateCloth;
				}
				else
				{
					equipmentSlotSMR[i].enabled = false;
					if (sc)
						sc.enabled = false;
				}
				UpdateEquipmentSlotMaterial(i);
			}
			else if (equipmentSlotTransform[i])
			{
				//disable layer masks and such for held items.
				Component[] rbs = item.GetComponentsInChildren(typeof(PrimaryRigidbody),true);
				// The item's primary rigidbody, or failing that the item's own, is made kinematic
				// so it follows the bone.
				Rigidbody rb = rbs.Length > 0 ? (rbs[0] as PrimaryRigidbody).primaryRigidbody : item.rigidbody;
				Transform hotSpot = item.transform;
				if (rb)
				{
					rb.isKinematic = true;
					hotSpot = rb.transform;
					item.transform.parent = equipmentSlotTransform[i];
				}
				else
					item.transform.parent = equipmentSlotTransform[i];
				if (Dungeon.categoryScaleWhenEquipped[(int)(item.type.category)])
					item.transform.localScale = Vector3.one;
				item.transform.localPosition = new Vector3(0,-1.2f,0);
				item.transform.localRotation = Quaternion.identity;
				// When the rigidbody sits on a child, that child is zeroed while the item keeps
				// the -1.2 y offset. When it sits on the item itself, the zeroing overrides the
				// offset.
				hotSpot.transform.localPosition = Vector3.zero;
				hotSpot.transform.localRotation = Quaternion.identity;
				Collider[] cs = item.GetComponentsInChildren<Collider>(true);
				// Colliders move one layer along: Item becomes ItemNoCollide, and ItemNoCollide
				// becomes NoCollide.
				foreach (Collider c in cs)
					if (c.gameObject.layer == Layers.ItemNoCollide)
						c.gameObject.layer = Layers.NoCollide;
					else if (c.gameObject.layer == Layers.Item)
						c.gameObject.layer = Layers.ItemNoCollide;
				item.SetActive(true);
			}
			if (this == Player.creature)
				UI.RedrawPlayerPortrait();
		}
	}
	
	void UpdateEquipmentSlotMaterials()
	{
		if (equipmentSlotSMR != null)
			for (int i=0; i<equipmentSlotSMR.Length; i++)
				UpdateEquipmentSlotMaterial(i);
	}
	
	void UpdateEquipmentSlotMaterial(int i)
	{
		if (equipmentSlotSMR[i])
		{
			Item it = equipmentSlots[i];
			Material[] sms = equipmentSlotSMR[i].sharedMaterials;
			if (it)
			{
				Renderer[] rs = null;
				// Renderers are fetched when the item type has no cached equipped material or when
				// the slot uses several materials. Randomized items are read from the instance;
				// other items are read from the prefab, whose first material is then cached on the
				// type.
				if (!it.type.appearance.equippedMaterial || sms.Length > 1)
				{
					if (it.randomizedColors.Length > 0)
						rs = it.GetComponentsInChildren<Renderer>(true); //randomized items have their sharedMaterials changed, so we need to pull these from their renderer
					else
					{
						rs = it.type.appearance.prefab.GetComponentsInChildren<Renderer>(true); //default item - we can pull these from prefab
						it.type.appearance.equippedMaterial = rs[0].sharedMaterial;
					}
				}
				// Multi-material slots copy every material of the item's first renderer, or use
				// specialMaterial in all positions.
				if (sms.Length > 1 || !it.type.appearance.equippedMaterial)
				{
					if (specialMaterial)
					{
						Material[] sms2 = new Material[sms.Length];
						for (int j=0; j<sms2.Length; j++)
							sms2[j] = specialMaterial;
						equipmentSlotSMR[i].sharedMaterials = sms2;
					}
					else
						equipmentSlotSMR[i].sharedMaterials = rs[0].sharedMaterials;
				}
				else if (specialMaterial)
					equipmentSlotSMR[i].sharedMaterial = specialMaterial;
				else
					equipmentSlotSMR[i].sharedMaterial = it.type.appearance.equippedMaterial;
			}
			else if (!equipmentSlotMesh[i] || equipmentSlotSMR[i].sharedMesh == equipmentSlotMesh[i])
			{
				if (specialMaterial)
				{
					if (sms.Length > 1)
					{
						Material[] sms2 = new Material[sms.Length];
						for (int j=0; j<sms2.Length; j++)
							sms2[j] = specialMaterial;
						equipmentSlotSMR[i].sharedMaterials = sms2;
					}
					else
						equipmentSlotSMR[i].sharedMaterial = specialMaterial;
				}
				else
				{
					equipmentSlotSMR[i].sharedMaterial = equipmentSlotMaterial0[i];
					Material[] mats = equipmentSlotSMR[i].sharedMaterials;
					if (mats.Length > 1)
					{
						mats[1] = equipmentSlotMaterial1[i];
						equipmentSlotSMR[i].sharedMaterials = mats;
					}
				}
			}
		}
	}
	
	public virtual EquipResult TryEquip(Item item)
	{
		// Projectiles and tools need no body slot and always succeed.
		if (item.IsProjectile() || item.ToolSlot() != ToolSlotType.None)
		{
			EquipToSlot(item,-1);
			return EquipResult.Success;
		}
		if (item.owner != this)
			Debug.LogError ("Item not mine!", item);
		ItemCategory cat = item.type.category;
		EquipResult failure = EquipResult.NoSlot;
		for (int i=0; i<equipmentSlots.Length; i++)
		{
			// Each slot of the item's category moves failure up: the first matching slot sets
			// FullSlot (if failure is lower) and the next sets FullSlots. Later checks on a free
			// slot can overwrite this with a more specific reason.
			if (monsterType.equipmentSlots[i].category == cat)
			{
				if (failure < EquipResult.FullSlot)
					failure = EquipResult.FullSlot;
				else if (failure == EquipResult.FullSlot)
					failure = EquipResult.FullSlots;
				// A greatsword in any matching slot blocks the whole category.
				if (equipmentSlots[i] && equipmentSlots[i].type.skillRequired == Skill.Greatswords)
					return EquipResult.FullSlot;
			}
			if (!equipmentSlots[i] && monsterType.equipmentSlots[i].category == cat)
			{
				int bl = EquipmentSlotIsBlocker(i);
				if (bl >= 0)
				{
					// A shield and a robe may share incompatible slots only if the shield weighs
					// 30 or less; any other blocking slot skips this slot.
					if (monsterType.equipmentSlots[bl].category == ItemCategory.Robe && cat == ItemCategory.Shield)
					{
						if (item.type.weight > 30)
						{
							failure = EquipResult.RobeTangle;
							continue;
						}
					}
					else if (monsterType.equipmentSlots[bl].category == ItemCategory.Shield && cat == ItemCategory.Robe)
					{
						if (equipmentSlots[bl].type.weight > 30)
						{
							failure = EquipResult.RobeTangle;
							continue;
						}
					}
					else
						continue;
				}
				// A launcher only fits an odd slot whose preceding slot is empty; for example,
				// slot 3 needs slot 2 free, and slot 2 is refused outright.
				if (item.IsLauncher() && ((i & 1) == 0 || equipmentSlots[i-1]))
				{
					failure = EquipResult.LauncherBlocked;
					continue;
				}
				if (monsterType.equipmentSlots[i].weightLimit < item.type.weight)
					failure = EquipResult.TooHeavy;
				else
				{
					// A greatsword is refused when any weapon is already equipped.
					if (item.type.skillRequired == Skill.Greatswords && CountEquipped(ItemCategory.Weapon) > 0)
						return EquipResult.FullSlot;
					EquipToSlot(item, i);
					return EquipResult.Success;
				}
			}
		}
		return failure;
	}
	
	/// <summary>
	/// This applies the same slot, blocking, launcher and weight rules as TryEquip without the
	/// greatsword checks, and it changes nothing.
	/// </summary>
	public virtual EquipResult IfEquip(Item item)
	{
		if (item.IsProjectile() || item.ToolSlot() != ToolSlotType.None)
			return EquipResult.Success;
		
		if (item.owner != this)
			Debug.LogError ("Item not mine!", item);
		ItemCategory cat = item.type.category;
		EquipResult failure = EquipResult.NoSlot;
		for (int i=0; i<equipmentSlots.Length; i++)
		{
			if (monsterType.equipmentSlots[i].category == cat)
			{
				if (failure < EquipResult.FullSlot)
					failure = EquipResult.FullSlot;
				else if (failure == EquipResult.FullSlot)
					failure = EquipResult.FullSlots;
			}
			if (!equipmentSlots[i] && monsterType.equipmentSlots[i].category == cat)
			{
				int bl = EquipmentSlotIsBlocker(i);
				if (bl >= 0)
				{
					if (monsterType.equipmentSlots[bl].category == ItemCategory.Robe && cat == ItemCategory.Shield)
					{
						if (item.type.weight > 30)
						{
							failure = EquipResult.RobeTangle;
							continue;
						}
					}
					else if (monsterType.equipmentSlots[bl].category == ItemCategory.Shield && cat == ItemCategory.Robe)
					{
						if (equipmentSlots[bl].type.weight > 30)
						{
							failure = EquipResult.RobeTangle;
							continue;
						}
					}
					else
						continue;
				}
				if (item.IsLauncher() && ((i & 1) == 0 || equipmentSlots[i-1]))
				{
					failure = EquipResult.LauncherBlocked;
					continue;
				}
				if (monsterType.equipmentSlots[i].weightLimit < item.type.weight)
					failure = EquipResult.TooHeavy;
				else
					return EquipResult.Success;
			}
		}
		return failure;
	}

	public virtual Bounds EquippedBounds(Item item)
	{
		for (int i=0; i<equipmentSlots.Length; i++)
			if (equipmentSlots[i] == item && equipmentSlotSMR[i])
				return equipmentSlotSMR[i].bounds;
		// Items that are not in a skinned slot use the bounds of their first MeshRenderer child.
		return (item.GetComponentInChildren(typeof(MeshRenderer)) as MeshRenderer).bounds;
	}
	
	public virtual Item EquipmentCoveringSlot(int i)
	{
		// The first occupied slot in the coveredBy list, in list order, is returned.
		foreach (int j in monsterType.equipmentSlots[i].coveredBy)
			if (equipmentSlots[j])
				return equipmentSlots[j];
		return null;
	}

	public virtual Item EquipmentCovering(Item it)
	{
		int i = FindEquipmentIndex(it);
		// Tools and unequipped items get negative indices from FindEquipmentIndex, so they are
		// never covered.
		return i >= 0 ? EquipmentCoveringSlot(i) : null;
	}
}

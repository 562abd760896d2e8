// The data set's places: the dungeon's features the generation places (special walls, special rooms, room
// features), their settings, and the monster and item types they need; blank placeholder art.
using System.Collections.Generic;
using UnityEngine;

public static partial class Data {

	/// <summary>
	/// "water nymph", "goblin king" and "cave spider" are asked for by name in FountainInfo,
	/// ThroneInfo and SpawningWallInfo. A rename must be made in both places.
	/// </summary>
	static partial void PlacesMonsters(List<MonsterType> monsters) {
		monsters.AddRange(new MonsterType[] {
			// Comes out of a fountain after what is dipped into it
			new MonsterType {
				name = "water nymph", description = "A nymph of the springs, fair and light-fingered.",
				race = Race.Human, sex = Sex.Female, ySize = 1.6f, difficulty = 3, frequency = 0, level = 3, statBasis = StatBasis.Human,
				stats = Stats("2d4+4", "2d4+10", "2d4+6", "2d4+8", "2d4+6", "2d4+12"),
				hitPointsBase = 6,
				attacks = new Attack[] {new Attack {name = "hit", animationName = "swing", type = AttackType.Bodily, damageDice = "1d2", range = 0.8f}},
				equipmentSlots = new EquipmentSlot[0], meatSize = 0.8f, ai = new AIHints {startSleepingRate = 0}},
			// Sits upon the main branch's throne
			new MonsterType {
				name = "goblin king", description = "A goblin who has made himself king of the upper dungeon. He sleeps a lot.",
				race = Race.Human, ySize = 1.2f, difficulty = 2, frequency = 0, level = 1, statBasis = StatBasis.Human,
				stats = Stats("2d4+6", "2d4+6", "2d4+4", "2d4+4", "2d4+4", "2d4+6"),
				hitPointsBase = 1,
				attacks = new Attack[] {new Attack {name = "hit", animationName = "swing", type = AttackType.Bodily, damageDice = "1d2", range = 0.8f}},
				equipmentSlots = new EquipmentSlot[0], meatSize = 0.6f, ai = new AIHints {startSleepingRate = 1}},
			// Crawls out of the cracks of a spawning wall
			new MonsterType {
				name = "cave spider", description = "A small grey spider that lives in the cracks of the walls.",
				race = Race.Quadruped, xSize = 0.4f, ySize = 0.2f, zSize = 0.4f, difficulty = 1, frequency = 0, level = 0, statBasis = StatBasis.Animal,
				stats = Stats("1d3", "1d6+6", "1d6", "1d2", "1d3", "1d3"),
				hitPointsBase = 1,
				attacks = new Attack[] {new Attack {name = "bite", animationName = "bite", type = AttackType.Bodily, damageDice = "1d2", range = 0.4f}},
				equipmentSlots = new EquipmentSlot[0], meatSize = 0.1f, ai = new AIHints {startSleepingRate = 0}},
			// Come out of the capped cells of a bee hive
			new MonsterType {
				name = "killer bee", description = "A bee as big as a fist, with a sting to match.",
				race = Race.Insect, xSize = 0.3f, ySize = 0.3f, zSize = 0.3f, difficulty = 1, frequency = 0, level = 1, statBasis = StatBasis.Animal,
				stats = Stats("1d3", "1d6+10", "1d4", "1d2", "1d3", "1d3"),
				hitPointsBase = 1,
				attacks = new Attack[] {new Attack {name = "sting", animationName = "bite", type = AttackType.Bodily, damageDice = "1d3", range = 0.4f}},
				equipmentSlots = new EquipmentSlot[0], meatSize = 0.1f, ai = new AIHints {startSleepingRate = 0}},
			new MonsterType {
				name = "queen bee", description = "The mother of the hive, bigger and angrier than her brood.",
				race = Race.Insect, xSize = 0.4f, ySize = 0.4f, zSize = 0.4f, difficulty = 3, frequency = 0, level = 3, statBasis = StatBasis.Animal,
				stats = Stats("1d4+2", "1d6+10", "1d6+2", "1d2", "1d3", "1d3"),
				hitPointsBase = 3,
				attacks = new Attack[] {new Attack {name = "sting", animationName = "bite", type = AttackType.Bodily, damageDice = "1d6", range = 0.4f}},
				equipmentSlots = new EquipmentSlot[0], meatSize = 0.2f, ai = new AIHints {startSleepingRate = 0}},
		});
	}

	static partial void PlacesItems(List<ItemType> items) {
		// ZawRoom places the amulet by this identifiedName, so the two strings must match.
		items.Add(new ItemType {identifiedName = "Amulet of Zaw", category = ItemCategory.Amulet, appearance = Look("Amulet of Zaw", ZawPrefab),
			mainMaterial = ItemMaterialType.Gold, preIdentified = true, identified = true, unique = true, frequency = 0, cost = 30000, weight = 20,
			description = "The Amulet of Zaw, the prize of the deep. Bring it back to the light."});
		// What the minable walls are dug with (MinableDecorations asks for it by this name)
		items.Add(new ItemType {identifiedName = "pickaxe", category = ItemCategory.Weapon, appearance = Look("pickaxe", SwordPrefab),
			mainMaterial = ItemMaterialType.Iron, preIdentified = true, identified = true, frequency = 0, cost = 50, weight = 100,
			enchantStyle = EnchantStyle.Bonus, skillRequired = Skill.Axes, skillLevelRequired = SkillLevel.Unskilled, aiUse = ItemUse.HarmOther,
			weaponAttack = new Attack {name = "hit", animationName = "swing", type = AttackType.Weapon, damageDice = "1d6", damageDiceVsLarge = "1d3", range = 1},
			description = "A miner's pick on a stout handle, for digging through rock."});
	}

	static partial void PlacesSetUp(Dungeon d) {
		// The win: what rises from the amulet, and what the camera shows at the end
		d.winAmuletParticles = WinAmuletParticles;
		d.winObject = WinObject;
		// What a teleport leaves and where it lands (the wizard's teleport takes the player deep)
		d.teleportOutVisual = Blank("TeleportOut", ref teleportOut);
		d.teleportInVisual = Blank("TeleportIn", ref teleportIn);
		// Rumours, true (t), false (f) and unhelpful (u), for the writing on the walls
		d.rumours = new TextAsset("t They say that the deeper you go, the deadlier it gets.\nf They say that the fountains are safe to drink from.\n" +
			"u They say that this dungeon was dug by a gnome with a teaspoon.\n");
		// The special walls of the main branch
		AddSpecialWalls(d, Branch.Main, FountainInfo, ThroneInfo, GraffitiInfo, PrisonCellInfo, SpawningWallInfo, MinableWallInfo, TrapWallInfo);
		d.branchSpecialWalls[(int)Branch.Main].targetCount = 40; // enough for each kind to be met in the branch's 30 depths
		// The Amulet of Zaw lies in a room of its own at the bottom of the main branch; near the top, a room with writing
		// carved into its wall
		d.specialRooms = Add(d.specialRooms, new Dungeon.SpecialRoomPlacement {room = ZawRoom, branch = Branch.Main, depth = d.mapHeight - 1},
			new Dungeon.SpecialRoomPlacement {room = WritingRoom, branch = Branch.Main, depth = 1});
		// Now and then a bee hive grows on the back wall of a room
		d.beeHives = new BeeHiveSettings {hex = Hive("HiveCell", ref hiveCell), cap = Hive("HiveCap", ref hiveCap), mess = Blank("HiveMess", ref hiveMess)};
	}

	/// <summary>
	/// A null array counts as empty. The result is a new array with the extra items after the old
	/// ones, so 2 old and 2 new give 4.
	/// </summary>
	static T[] Add<T>(T[] array, params T[] more) {
		var list = new List<T>(array ?? new T[0]);
		list.AddRange(more);
		return list.ToArray();
	}

	// Prefabs (made once)

	static GameObject zaw;
	/// <summary>
	/// The amulet room connects only on its right, so SpecialRoom closes its left side with a
	/// full-height wall.
	/// </summary>
	static Room zawRoom;

	static GameObject winAmuletParticles, winObject;

	// The amulet holds the "Point light" its particles are put on when the player wins
	static GameObject ZawPrefab { get {
		if (zaw) return zaw;
		zaw = ItemPrefab<Amulet>("Amulet", new Vector3(0.2f, 0.05f, 0.2f));
		new GameObject("Point light").transform.parent = zaw.transform;
		return zaw;
	} }

	static GameObject WinAmuletParticles { get {
		if (winAmuletParticles) return winAmuletParticles;
		winAmuletParticles = Host.NewAsset("WinAmuletParticles");
		winAmuletParticles.AddComponent<ParticleEmitter>();
		winAmuletParticles.AddComponent<Light>().intensity = 0;
		return winAmuletParticles;
	} }

	static GameObject WinObject { get { return Blank("WinObject", ref winObject); } }

	static GameObject teleportOut, teleportIn;

	// A blank visual, made once
	static GameObject Blank(string name, ref GameObject made) {
		// A destroyed asset tests false under Unity's null check, so it is made anew. The value of
		// the assignment is what gets returned.
		return made ? made : made = Host.NewAsset(name);
	}

	// The amulet's room: 16 wide, entered only from its right (a passage), with its own floor, ceiling and walls
	static Room ZawRoom { get { return zawRoom ? zawRoom : zawRoom = SpecialRoom("AmuletRoom", 16, RoomConnectionConstraint.RightOnly, r => r.AddItemsExtra(new string[] {"Amulet of Zaw"})); } }

	// A room whose back wall bears a fixed message, read with F where it stands
	static Room WritingRoom { get {
		if (writingRoom) return writingRoom;
		writingRoom = SpecialRoom("WritingRoom", 12, RoomConnectionConstraint.LeftRightOnly, r => {});
		GameObject writing = new GameObject("Writing");
		writing.transform.parent = writingRoom.transform;
		// x 6 is the middle of the 12-unit room.
		writing.transform.localPosition = new Vector3(6, 0, 0);
		BoxCollider near = writing.AddComponent<BoxCollider>();
		near.isTrigger = true;
		near.center = new Vector3(0, 1.5f, 1);
		// With the box centred 1.5 up and 1 forward, the trigger spans x 4.5 to 7.5 of the room, y
		// 0 to 3 and z 0 to 2.
		near.size = new Vector3(3, 3, 2);
		GraffitiFixed g = writing.AddComponent<GraffitiFixed>();
		g.message = "the deeper you go, the less the way back up is worth";
		g.subText = "- carved into the stone";
		Scenes.Fill(writingRoom.gameObject);
		return writingRoom;
	} }

	static Room writingRoom;

	// A hand-built special room on its floor at y = 0, from x = 0 to its width: walls where it has no path, the wall above
	// the opening onto a passage where it has
	static Room SpecialRoom(string name, float width, RoomConnectionConstraint connectivity, System.Action<Room> extras) {
		GameObject go = Host.NewAsset(name);
		Room r = go.AddComponent<Room>();
		r.width = width;
		r.connectivity = connectivity;
		// extras and lights are set before the callback runs, so it starts from empty arrays
		// rather than null.
		r.extras = new SpecialRoomExtras[0];
		r.lights = new Light[0];
		extras(r);
		// Centred 1 below the floor and 2 high, the floor's top lies at y 0. Its depth of 6 spans
		// z -3 to 3.
		Wall("Floor", new Vector3(width / 2, -1, 0), new Vector3(width, 2, 6)).transform.parent = go.transform;
		// The ceiling's underside sits at Room.ceilingHeightNormal, with its centre 1 above that.
		Back(Wall("Ceiling", new Vector3(width / 2, Room.ceilingHeightNormal + 1, 0), new Vector3(width, 2, 6))).transform.parent = go.transform;
		// LeftRightOnly opens both sides, RightOnly closes only the left side, and LeftOnly closes
		// only the right.
		bool left = connectivity != RoomConnectionConstraint.RightOnly, right = connectivity != RoomConnectionConstraint.LeftOnly;
		// With an opening the wall spans y 2 to 8, leaving 0 to 2 open. Without one it spans y -2
		// to 8 and closes the side.
		Wall("WallLeft", left ? new Vector3(0, 5, 0) : new Vector3(0, 3, 0), left ? new Vector3(1, 6, 6) : new Vector3(1, 10, 6)).transform.parent = go.transform;
		Wall("WallRight", right ? new Vector3(width, 5, 0) : new Vector3(width, 3, 0), right ? new Vector3(1, 6, 6) : new Vector3(1, 10, 6)).transform.parent = go.transform;
		Scenes.Fill(go);
		return r;
	}

	// Special walls (made once)

	static SpecialWallsInfo fountain, throne, graffiti, prisonCell, spawningWall, minableWall, trapWall;

	// A special wall: its component on a prefab with a blank wall, its icons and its settings
	static SpecialWallsInfo SpecialWall<T>(string name, int widthInWalls, int frequency, System.Action<T, GameObject> build) where T : SpecialWalls {
		GameObject go = Host.NewAsset(name);
		T sw = go.AddComponent<T>();
		// The blank wall is named "Wall" plus the special wall's name. FountainInfo and
		// GraffitiInfo find it as "WallFountain" and "WallGraffiti", so renaming either breaks
		// their Find.
		GameObject wall = new GameObject("Wall" + name);
		wall.transform.parent = go.transform;
		wall.AddComponent<MeshRenderer>().sharedMaterial = Blank();
		build(sw, go);
		Scenes.Fill(go);
		return new SpecialWallsInfo {prefab = go, widthInWalls = widthInWalls, frequency = frequency, interactIcon = Blank(name), mapIcon = Blank(name), mapLabel = name};
	}

	// A place in the special wall, at x from its left, on the floor, facing the camera
	static Transform Point(GameObject parent, string name, float x) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		// A wall segment is 4 units wide, so x runs 0 to 4 per segment. x 4 is the middle of a
		// 2-segment wall and x 2 the middle of a 1-segment one.
		go.transform.localPosition = new Vector3(x, 0, 1);
		go.transform.localRotation = Quaternion.Euler(0, 180, 0);
		return go.transform;
	}

	// A fountain: its spray, a fixed effect (sweet water that heals) and the random ones (a water nymph, nothing)
	static SpecialWallsInfo FountainInfo { get {
		// SpecialWallsInfo is a class, so ?? builds it on the first call only.
		return fountain ?? (fountain = SpecialWall<FountainWall>("Fountain", 1, 3, (f, go) => {
			GameObject spray = new GameObject("Spray");
			spray.transform.parent = go.transform;
			ParticleEmitter emitter = spray.AddComponent<ParticleEmitter>();
			emitter.maxEnergy = 1;
			emitter.localVelocity = new Vector3(0, 2, 0);
			// The legacy ParticleAnimator animates through five colours, so the array holds five.
			spray.AddComponent<ParticleAnimator>().colorAnimation = new Color[] {Color.white, Color.white, Color.white, Color.white, Color.white};
			spray.AddComponent<ParticleRenderer>().sharedMaterial = Blank();
			go.transform.Find("WallFountain").gameObject.AddComponent<MeshFilter>();
			f.fixedEffects = new FountainFixedEffect[] {new FountainFixedEffect {effect = EffectObject<Healing>("FountainHealing"),
				waterTint = new Color(1, 0.6f, 0.8f), message = "The water tastes sweet.", label = "sweet", makePotionType = "water"}};
			GameObject nymph = EffectObject<CreateMonster>("FountainNymph");
			CreateMonster cm = nymph.GetComponent<CreateMonster>();
			cm.choice1 = "water nymph";
			cm.countDice = "1";
			f.randomEffects = new GameObject[] {nymph, EffectObject<NothingHappens>("FountainNothing")};
			// 0 is the nymph's index in randomEffects just above. Reordering that array must move
			// this in step.
			f.nymphEffect = 0;
			f.knownParticle = Blank();
		}));
	} }

	// The main branch's throne, with the goblin king asleep on it; claiming it rules the branch
	static SpecialWallsInfo ThroneInfo { get {
		if (throne != null) return throne;
		throne = SpecialWall<Throne>("Throne", 2, 1, (t, go) => {
			t.monsterType = "goblin king";
			t.monsterName = "Grok";
			// The seat at x 4 is the middle of this 2-segment, 8-unit wall.
			t.spawnPoint = Point(go, "Seat", 4);
			t.claimBranch = Branch.Main;
			t.claimedMessage = "The upper dungeon is under your rule.";
			t.mapLabel = "Throne";
		});
		// This is set on the returned info because SpecialWall takes no such setting.
		throne.maxCount = 1;
		return throne;
	} }

	// Writing on the wall: a rumour, now and then a truth written in blood
	static SpecialWallsInfo GraffitiInfo { get {
		return graffiti ?? (graffiti = SpecialWall<Graffiti>("Graffiti", 1, 3, (g, go) => {
			g.unknownTruthChild = go.transform.Find("WallGraffiti").gameObject;
			g.knownTruthChild = new GameObject("Blood");
			g.knownTruthChild.transform.parent = go.transform;
		}));
	} }

	// A prison cell holding one of the classes, behind a locked door
	static SpecialWallsInfo PrisonCellInfo { get {
		if (prisonCell != null) return prisonCell;
		prisonCell = SpecialWall<PrisonCell>("PrisonCell", 2, 2, (p, go) => {
			// The cell at x 4 is the middle of the 8-unit wall, with the door 2 to its left and 1
			// further out on z.
			p.spawnPoint = Point(go, "Cell", 4);
			p.door = new GameObject("Door").transform;
			p.door.parent = go.transform;
			p.door.localPosition = new Vector3(2, 0, 2);
			p.doorOpenRotation = new Vector3(0, 90, 0);
			p.interactAnswer = "Unlock";
		});
		prisonCell.wantCreatures = false;
		return prisonCell;
	} }

	// Cracks in the wall that cave spiders come out of
	static SpecialWallsInfo SpawningWallInfo { get {
		return spawningWall ?? (spawningWall = SpecialWall<SpawningWall>("SpawningWall", 1, 2, (w, go) => {
			w.label = "Cracked wall";
			w.interactQuestion = "There are cracks all over this wall. Investigate?";
			w.spawns = new CreatureSpawn[] {new CreatureSpawn {creature = "cave spider", depth = 0, count = 3, max = 6}};
			// The cracks at x 2 are the middle of this 4-unit wall.
			w.spawnPoint = Point(go, "Cracks", 2);
			w.firstSpawnMessage = "%c (crawls|crawl) out of the cracks!";
			w.interactMessage = "There is nothing in the cracks.";
		}));
	} }

	// Rocks in the wall, knocked loose with a pickaxe
	static SpecialWallsInfo MinableWallInfo { get {
		return minableWall ?? (minableWall = SpecialWall<MinableDecorations>("MinableWall", 1, 2, (m, go) => {
			m.minables = new Decoration[3];
			// There are three rocks at x 1, 2 and 3, each 0.8 wide, leaving 0.2 gaps between
			// neighbours. Each rock's Decoration fills its own slot in minables.
			for (int i = 0; i < 3; i++) {
				GameObject rock = new GameObject("rock");
				rock.transform.parent = go.transform;
				rock.transform.localPosition = new Vector3(1 + i, 1, 2);
				rock.layer = Layers.PhysicalDecoration;
				rock.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 0.6f);
				rock.AddComponent<MeshRenderer>().sharedMaterial = Blank();
				m.minables[i] = rock.AddComponent<Decoration>();
			}
		}));
	} }

	// A floor trap hidden under one of three covers: a dart flies up at whoever steps on it
	static SpecialWallsInfo TrapWallInfo { get {
		return trapWall ?? (trapWall = SpecialWall<TrapWall>("TrapWall", 1, 3, (t, go) => {
			t.traps = new TrapSpec[] {new TrapSpec {trap = DartTrap}};
		}));
	} }

	static Trap dartTrap;

	// The trap: a trigger over the hole (moved with it to the cover it lies under), the revealed hole with its three
	// covers, the hidden floor, and its effect
	static Trap DartTrap { get {
		if (dartTrap) return dartTrap;
		GameObject go = Host.NewAsset("DartTrap");
		BoxCollider trigger = go.AddComponent<BoxCollider>();
		trigger.isTrigger = true;
		// The trigger is centred 1.18 right of the hole's x of 0.25, so it spans x 1.18 to 1.68.
		trigger.center = new Vector3(0.25f + 1.18f, 0.5f, 1);
		trigger.size = new Vector3(0.5f, 1, 2);
		GameObject revealed = new GameObject("Revealed");
		revealed.transform.parent = go.transform;
		GameObject hole = new GameObject("Hole");
		hole.transform.parent = revealed.transform;
		hole.transform.localPosition = new Vector3(0.25f, 0, 1);
		for (int i = 1; i <= 3; i++) {
			GameObject cover = new GameObject("Cover" + i);
			cover.transform.parent = revealed.transform;
			// Cover1 sits over the hole's own place at 0.25, Cover2 one Trap.holeSpacing further
			// on and Cover3 two.
			cover.transform.localPosition = new Vector3(0.25f + (i - 1) * Trap.holeSpacing, 0, 1);
		}
		new GameObject("Hidden").transform.parent = go.transform;
		dartTrap = go.AddComponent<Trap>();
		dartTrap.label = "dart trap";
		GameObject dart = EffectObject<Damage>("TrapDart");
		Damage damage = dart.GetComponent<Damage>();
		// Only the name and the dice are changed; the rest of the attack stays as the Damage
		// component holds it.
		damage.attack.name = "dart";
		damage.attack.damageDice = "1d3";
		dartTrap.effect = dart;
		Scenes.Fill(go);
		return dartTrap;
	} }

	static GameObject hiveMess;
	static Decoration hiveCell, hiveCap;

	// A cell of a bee hive, or the cap that seals it: a decoration that falls off when hit (made once)
	static Decoration Hive(string name, ref Decoration made) {
		// Cell and cap each keep their own field through ref, so each is built once. Both share
		// the 0.7 × 0.6 × 0.3 collider size.
		if (made) return made;
		GameObject go = Host.NewAsset(name);
		go.layer = Layers.PhysicalDecoration;
		go.AddComponent<BoxCollider>().size = new Vector3(0.7f, 0.6f, 0.3f);
		go.AddComponent<MeshRenderer>().sharedMaterial = Blank();
		made = go.AddComponent<Decoration>();
		Scenes.Fill(go);
		return made;
	}
}

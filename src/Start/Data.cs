// The data set: what the scene's Dungeon held (the monster and item type tables, the classes, the main branch's part set)
// and the prefabs they name, in the plainest form that lets a new game run; the art is blank placeholders.
// The order of the monster and item type tables is part of the save format: add at the end only. The parts that later
// jobs need stand in files of their own (Data.Play.cs, Data.Items.cs, Data.Tools.cs, Data.People.cs, Data.Places.cs,
// Data.Mines.cs),
// each adding its types at the end of the tables in that order, and setting the Dungeon's other fields it needs.
using System.Collections.Generic;
using UnityEngine;

public static partial class Data {

	static partial void PlayMonsters(List<MonsterType> monsters);
	static partial void PlayItems(List<ItemType> items);
	static partial void PlaySetUp(Dungeon d);
	static partial void ItemsMonsters(List<MonsterType> monsters);
	static partial void ItemsItems(List<ItemType> items);
	static partial void ItemsSetUp(Dungeon d);
	static partial void ToolsMonsters(List<MonsterType> monsters);
	static partial void ToolsItems(List<ItemType> items);
	static partial void ToolsSetUp(Dungeon d);
	static partial void PeopleMonsters(List<MonsterType> monsters);
	static partial void PeopleItems(List<ItemType> items);
	static partial void PeopleSetUp(Dungeon d);
	static partial void PlacesMonsters(List<MonsterType> monsters);
	static partial void PlacesItems(List<ItemType> items);
	static partial void PlacesSetUp(Dungeon d);
	static partial void MinesMonsters(List<MonsterType> monsters);
	static partial void MinesItems(List<ItemType> items);
	static partial void MinesSetUp(Dungeon d);

	// Sets the Dungeon's data fields, as the scene did.
	public static void SetUp(Dungeon d) {
		d.monsterTypes = MonsterTypes();
		d.itemTypes = ItemTypes();
		d.classes = new ClassInfo[] {
			Class("knight", Talent.ShieldParry, Talent.WeaponPrecision, Talent.FirstAid, Talent.Courage),
			Class("valkyrie", Talent.DualWielding, Talent.WeaponPrecision, Talent.Fury, Talent.FirstAid)};
		d.branchParts = new DungeonParts[(int)Branch.Ufo + 1];
		d.branchParts[(int)Branch.Main] = MainParts(d.classes.Length);
		d.mainBranch = new BranchInfo { theName = "the Dungeons", top = 0, height = d.mapHeight };
		d.rumours = new TextAsset("They say that the deeper you go, the deadlier it gets.\n");
		PlaySetUp(d);
		ItemsSetUp(d);
		ToolsSetUp(d);
		PeopleSetUp(d);
		PlacesSetUp(d);
		MinesSetUp(d);
	}

	// Adds special walls to a branch's settings, made on first use.
	static void AddSpecialWalls(Dungeon d, Branch branch, params SpecialWallsInfo[] specials) {
		if (d.branchSpecialWalls == null) d.branchSpecialWalls = new SpecialWallsSettings[(int)Branch.Ufo + 1];
		SpecialWallsSettings s = d.branchSpecialWalls[(int)branch] ?? (d.branchSpecialWalls[(int)branch] = new SpecialWallsSettings {specials = new SpecialWallsInfo[0]});
		var all = new List<SpecialWallsInfo>(s.specials);
		all.AddRange(specials);
		s.specials = all.ToArray();
	}

	// Monster types

	static MonsterType[] MonsterTypes() {
		var list = new List<MonsterType>(FirstMonsterTypes());
		PlayMonsters(list);
		ItemsMonsters(list);
		ToolsMonsters(list);
		PeopleMonsters(list);
		PlacesMonsters(list);
		MinesMonsters(list);
		return list.ToArray();
	}

	static MonsterType[] FirstMonsterTypes() {
		return new MonsterType[] {
			new MonsterType {
				name = "knight", description = "A knight is a sworn warrior in heavy armour, strong and steady with the sword. The easiest class to begin with.",
				race = Race.Human, ySize = 1.8f, frequency = 0, level = 1, statBasis = StatBasis.Human,
				stats = Stats("2d4+10", "2d4+6", "2d4+8", "2d4+4", "2d4+6", "2d4+8"),
				skills = new SkillDefinition[] {new SkillDefinition {skill = Skill.Swords, value = SkillLevel.Basic, max = SkillLevel.Expert}},
				hitPointsBase = 14, manaBase = 1,
				alignments = new Alignment[] {Alignment.LawfulGood, Alignment.LawfulEvil},
				alignmentNameSuffixes = new string[] {"gallant", "cruel"},
				attacks = new Attack[] {WeaponAttack(), WeaponAttack()}, equipmentSlots = HumanSlots(), doorBypassType = DoorBypass.Open,
				initialInventory = Kit("longsword", "ring mail", "2 food rations"), meatSize = 1, ai = new AIHints()},
			new MonsterType {
				name = "valkyrie", description = "A valkyrie is a hardy warrior from the cold north, quick and tough.",
				race = Race.Human, sex = Sex.Female, ySize = 1.8f, frequency = 0, level = 1, statBasis = StatBasis.Human,
				stats = Stats("2d4+10", "2d4+8", "2d4+10", "2d4+3", "2d4+5", "2d4+5"),
				skills = new SkillDefinition[] {new SkillDefinition {skill = Skill.Swords, value = SkillLevel.Basic, max = SkillLevel.Expert}},
				hitPointsBase = 14, manaBase = 1,
				alignments = new Alignment[] {Alignment.Neutral, Alignment.ChaoticGood},
				alignmentNameSuffixes = new string[] {"stalwart", "wild"},
				attacks = new Attack[] {WeaponAttack(), WeaponAttack()}, equipmentSlots = HumanSlots(), doorBypassType = DoorBypass.Open,
				initialInventory = Kit("shortsword", "ring mail", "food ration"), meatSize = 1, ai = new AIHints()},
			new MonsterType {
				name = "little dog", description = "A little dog, loyal and quick to bite.",
				race = Race.Canine, xSize = 0.8f, ySize = 0.6f, zSize = 0.4f, difficulty = 2, frequency = 0, level = 2, statBasis = StatBasis.Animal,
				stats = Stats("2d4+4", "2d4+10", "2d4+6", "1d3", "2d4+6", "2d4+6"),
				hitPointsBase = 4,
				attacks = new Attack[] {new Attack {name = "bite", animationName = "bite", type = AttackType.Bodily, damageDice = "1d6", range = 0.8f}},
				meatSize = 0.5f, voreType = Vore.Carni, equipmentSlots = new EquipmentSlot[0], ai = new AIHints()},
			new MonsterType {
				name = "newt", description = "A small yellow amphibian, more of a nuisance than a danger.",
				race = Race.Quadruped, xSize = 0.6f, ySize = 0.3f, zSize = 0.3f, difficulty = 1, frequency = 5, level = 0, statBasis = StatBasis.Animal,
				stats = Stats("1d3", "1d6", "1d6", "1d2", "1d3", "1d3"),
				hitPointsBase = 1,
				attacks = new Attack[] {new Attack {name = "bite", animationName = "bite", type = AttackType.Bodily, damageDice = "1d3", range = 0.5f}},
				meatSize = 0.3f, equipmentSlots = new EquipmentSlot[0], ai = new AIHints()},
		};
	}

	static StatDefinition[] Stats(params string[] dice) { // STR, DEX, CON, INT, WIS, CHA
		var stats = new StatDefinition[dice.Length];
		for (int i = 0; i < dice.Length; i++) stats[i] = new StatDefinition {stat = (StatType)i, dice = dice[i]};
		return stats;
	}

	static InventorySpec[] Kit(params string[] items) {
		var kit = new InventorySpec[items.Length];
		for (int i = 0; i < items.Length; i++) kit[i] = new InventorySpec(items[i]);
		return kit;
	}

	static Attack WeaponAttack() {
		return new Attack {animationName = "swing", type = AttackType.Weapon, damageDice = "1d2", range = 0.6f}; // bare hands; a weapon adds its own range
	}

	// The places where a human wears and holds things; each is shown on the prefab's child named as its body part. The
	// weapon slots come first, each with its attack of the same index (Creature.NextAttack); a launcher goes in the
	// second, left, hand with the right one free (Creature.TryEquip), where a shield can't be held too.
	static EquipmentSlot[] HumanSlots() {
		return new EquipmentSlot[] {
			new EquipmentSlot {category = ItemCategory.Weapon, bodyPart = "right hand", noneName = "bare hands", preposition = "in"},
			new EquipmentSlot {category = ItemCategory.Weapon, bodyPart = "left hand", preposition = "in", incompatibilities = new int[] {2}},
			new EquipmentSlot {category = ItemCategory.Shield, bodyPart = "left hand", preposition = "on", incompatibilities = new int[] {1}},
			new EquipmentSlot {category = ItemCategory.Suit, bodyPart = "body", preposition = "on"}};
	}

	static ClassInfo Class(string monsterType, params Talent[] talents) {
		return new ClassInfo {monsterType = monsterType, icon = Blank(monsterType), talentAvailable = talents};
	}

	// Item types

	static ItemType[] ItemTypes() {
		var list = new List<ItemType>(FirstItemTypes());
		PlayItems(list);
		ItemsItems(list);
		ToolsItems(list);
		PeopleItems(list);
		PlacesItems(list);
		MinesItems(list);
		return list.ToArray();
	}

	static ItemType[] FirstItemTypes() {
		return new ItemType[] {
			WeaponType("longsword", 15, 40, "1d8", "1d12"),
			WeaponType("shortsword", 10, 30, "1d6", "1d8"),
			new ItemType {identifiedName = "ring mail", category = ItemCategory.Suit, appearance = Look("ring mail", SuitPrefab),
				mainMaterial = ItemMaterialType.Iron, preIdentified = true, identified = true, frequency = 5, cost = 100, weight = 250,
				enchantStyle = EnchantStyle.Bonus, enchantmentExpect = 3, description = "A shirt of iron rings sewn onto leather."},
			new ItemType {identifiedName = "food ration", category = ItemCategory.Food, appearance = Look("food ration", FoodPrefab),
				mainMaterial = ItemMaterialType.FoodProcessed, preIdentified = true, identified = true, frequency = 5, multiple = 1, cost = 45,
				weight = 20, nutrition = 800, enchantStyle = EnchantStyle.Freshness, enchantmentExpect = 5000, description = "Dried and salted travel food."},
			new ItemType {identifiedName = "meat", category = ItemCategory.Food, appearance = Look("%c meat", FoodPrefab),
				mainMaterial = ItemMaterialType.FoodMeat, preIdentified = true, identified = true, multiple = 1, cost = 5,
				weight = 20, nutrition = 200, enchantStyle = EnchantStyle.Freshness, enchantmentExpect = 300, description = "Meat from a corpse."},
		};
	}

	static ItemType WeaponType(string name, int cost, float weight, string dice, string diceVsLarge) {
		return new ItemType {identifiedName = name, category = ItemCategory.Weapon, appearance = Look(name, SwordPrefab),
			mainMaterial = ItemMaterialType.Iron, preIdentified = true, identified = true, frequency = 5, cost = cost, weight = weight,
			enchantStyle = EnchantStyle.Bonus, skillRequired = Skill.Swords, skillLevelRequired = SkillLevel.Unskilled, aiUse = ItemUse.HarmOther,
			weaponAttack = new Attack {name = "hit", animationName = "swing", type = AttackType.Weapon, damageDice = dice, damageDiceVsLarge = diceVsLarge, range = 1},
			description = "A sword with a straight double-edged blade."};
	}

	static Appearance Look(string name, GameObject prefab) {
		return new Appearance {name = name, prefab = prefab};
	}

	// Prefabs (made once: assets outlive the levels)

	static GameObject sword, suit, food;
	static DungeonParts parts;

	static GameObject SwordPrefab { get { return sword ? sword : sword = ItemPrefab<Weapon>("Sword", new Vector3(0.1f, 1f, 0.1f)); } }
	static GameObject SuitPrefab { get { return suit ? suit : suit = ItemPrefab<Armour>("Armour", new Vector3(0.6f, 0.8f, 0.3f)); } }
	static GameObject FoodPrefab { get { return food ? food : food = ItemPrefab<Food>("Food", new Vector3(0.3f, 0.1f, 0.2f)); } }

	// An item: the Item subclass of its category, a body that falls and lies where dropped, and a blank look.
	static GameObject ItemPrefab<T>(string name, Vector3 size) where T : Item {
		GameObject go = Host.NewAsset(name);
		go.layer = Layers.Item;
		go.AddComponent<BoxCollider>().size = size;
		go.AddComponent<Rigidbody>();
		go.AddComponent<MeshRenderer>().sharedMaterial = Blank();
		go.AddComponent<T>();
		Scenes.Fill(go);
		return go;
	}

	// The creature prefabs, named as MonsterType.GetPrefab loads them: Creature, a CharacterController standing on the
	// pivot, MonsterAI, the body's hit collider, a model with the animations the code plays and the equipment's places.
	public static void AddPrefabs() {
		foreach (MonsterType mt in MonsterTypes()) {
			GameObject go = Host.NewAsset(mt.Label1());
			go.layer = Layers.Creature;
			CharacterController cc = go.AddComponent<CharacterController>();
			cc.radius = Mathf.Min(0.3f, mt.xSize / 2);
			cc.height = mt.ySize;
			cc.center = new Vector3(0, mt.ySize / 2, 0);
			go.AddComponent<Creature>();
			go.AddComponent<MonsterAI>();
			GameObject body = Child(go, "HitBox", new Vector3(0, mt.ySize / 2, 0), Layers.CreatureVisualColliders);
			BoxCollider hit = body.AddComponent<BoxCollider>();
			hit.size = new Vector3(mt.xSize, mt.ySize, mt.zSize);
			hit.isTrigger = true;
			GameObject model = Child(go, "Model", Vector3.zero, Layers.Creature);
			model.AddComponent<SkinnedMeshRenderer>().sharedMaterial = Blank();
			Animation anim = model.AddComponent<Animation>();
			foreach (string clip in animations) {
				bool loop = clip.StartsWith("idle") || clip.StartsWith("walk") || clip.StartsWith("climb") || clip == "sleep" || clip == "falling";
				anim.AddClip(new AnimationClip {name = clip, length = 1f, wrapMode = loop ? WrapMode.Loop : WrapMode.Once}, clip);
			}
			Child(go, "Head", new Vector3(0, mt.ySize * 0.9f, 0), Layers.Creature);
			Child(go, "Neck", new Vector3(0, mt.ySize * 0.8f, 0), Layers.Creature); // where throws and shots start
			foreach (EquipmentSlot slot in mt.equipmentSlots)
				Child(model, slot.bodyPart, new Vector3(0, mt.ySize * 0.5f, 0), Layers.Creature);
			Scenes.Fill(go);
			Host.prefabs[mt.Label1()] = go;
		}
	}

	static readonly string[] animations = {
		"idle", "walk", "jump", "falling", "land", "climb", "sleep", "die", "swing1H1", "bite", "zapself", "zapcircle", "swing"};

	static GameObject Child(GameObject parent, string name, Vector3 localPosition, int layer) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = localPosition;
		go.layer = layer;
		return go;
	}

	// The main branch's part set. Rooms stand on their floor at y = 0 of the part (depth * spacing.y in the world), are
	// Room.roomHeight high, and span the x of their parts; the walls are boxes on the Walls layer deep enough for any z.
	static DungeonParts MainParts(int classes) {
		if (parts != null) return parts;
		parts = new DungeonParts {
			ceiling = Part("Ceiling"), floor = Part("Floor"), floorHigh = Part("FloorHigh"), floorFlat = Part("FloorFlat"),
			holeAbove = Part("HoleAbove"), holeBelow = Part("HoleBelow"), holeBelowSigned = Part("HoleBelowSigned"),
			holeLeft = Part("HoleLeft"), holeRight = Part("HoleRight"),
			ladderTop = Part("LadderTop"), ladderBottom = Part("LadderBottom"), ladderBottomAndTop = Part("Ladder"),
			passage = Part("Passage"), stairLeft = Part("StairLeft"), stairRight = Part("StairRight"),
			wall = Part("Wall"), wallLeft = Part("WallLeft"), wallRight = Part("WallRight"), lightBlocker = Part("LightBlocker"),
			colliderFloor = Wall("ColliderFloor", new Vector3(0.5f, -1, 0), new Vector3(1, 2, 6)),
			colliderCeiling = Back(Wall("ColliderCeiling", new Vector3(0.5f, Room.ceilingHeightNormal + 1, 0), new Vector3(1, 2, 6))),
			colliderPassageCeiling = Back(Wall("ColliderPassageCeiling", new Vector3(0.5f, Room.ceilingHeightPassage + 1, 0), new Vector3(1, 2, 6))),
			colliderWall = Wall("ColliderWall", new Vector3(0, 3, 0), new Vector3(1, 10, 6)),
			colliderPassageWall = Wall("ColliderPassageWall", new Vector3(0, 1.5f, 0), new Vector3(1, 7, 6)),
			colliderWallBottom = Part("ColliderWallBottom"),
			doorUnbuilt = Part("DoorUnbuilt"), door = Part("Door"), other = new GameObject[0],
			startRoom = StartRoomPrefab(classes), roomContainer = Part("Room"),
			light = Torch("Torch"), lightPassage = Torch("TorchPassage")};
		// The wall above a room's opening onto a lower passage
		Wall("Collider", new Vector3(0, 5, 0), new Vector3(1, 6, 6)).transform.parent = parts.colliderWallBottom.transform;
		parts.roomContainer.AddComponent<Room>();
		parts.doorUnbuilt.AddComponent<Door>();
		Door door = parts.door.AddComponent<Door>();
		door.built = true;
		door.door = Wall("Door", new Vector3(0, 1.5f, 0.75f), new Vector3(0.2f, 3, 4.5f)); // the room's depth and behind (its isTrigger opens it)
		door.door.tag = "Door";
		door.door.transform.parent = parts.door.transform;
		// The doorway: a creature within it has the door near (Creature.OnTriggerEnter)
		BoxCollider doorway = parts.door.AddComponent<BoxCollider>();
		doorway.isTrigger = true;
		doorway.center = new Vector3(0, 1.5f, 0);
		doorway.size = new Vector3(3, 3, 6);
		GameObject doorLock = new GameObject("Lock");
		doorLock.transform.parent = parts.door.transform;
		door.lockRenderer = doorLock.AddComponent<MeshRenderer>();
		door.lockRenderer.sharedMaterial = Blank();
		door.lockRenderer.enabled = false;
		GameObject debris = new GameObject("Debris");
		debris.transform.parent = parts.door.transform;
		door.destroyParticleEmitter = debris.AddComponent<ParticleEmitter>();
		door.destroyParticleEmitter.emit = false;
		Scenes.Fill(parts.roomContainer);
		Scenes.Fill(parts.doorUnbuilt);
		Scenes.Fill(parts.door);
		return parts;
	}

	static GameObject Part(string name) {
		return Host.NewAsset(name);
	}

	// A box on the Walls layer. Its part in front of the room's space (z below -1.5, Room.SpaceBounds) is a child "Front"
	// on the FrontCollider layer, which stops things as a wall does but is left out of the cursor's casts (UI's mask).
	static GameObject Wall(string name, Vector3 center, Vector3 size) {
		GameObject go = Host.NewAsset(name);
		go.layer = Layers.Walls;
		float front = center.z - size.z / 2, back = center.z + size.z / 2, room = -1.5f;
		if (front < room) {
			BoxCollider fc = Child(go, "Front", Vector3.zero, Layers.FrontCollider).AddComponent<BoxCollider>();
			fc.center = new Vector3(center.x, center.y, (front + room) / 2);
			fc.size = new Vector3(size.x, size.y, room - front);
			center.z = (room + back) / 2;
			size.z = back - room;
		}
		BoxCollider bc = go.AddComponent<BoxCollider>();
		bc.center = center;
		bc.size = size;
		return go;
	}

	// The back wall behind the room's space, under a ceiling's box and as wide (stretched with it): where a tap on the
	// room's open space lands
	static GameObject Back(GameObject ceiling) {
		BoxCollider bc = ceiling.GetComponent<BoxCollider>(), back = Child(ceiling, "Back", Vector3.zero, Layers.Walls).AddComponent<BoxCollider>();
		float height = bc.center.y - bc.size.y / 2;
		back.center = new Vector3(bc.center.x, height / 2, 3.05f);
		back.size = new Vector3(bc.size.x, height, 0.1f);
		return ceiling;
	}

	// A wall torch: its light flickers and takes the room's "Dim"
	static GameObject Torch(string name) {
		GameObject go = Host.NewAsset(name);
		GameObject flame = new GameObject("Light");
		flame.transform.parent = go.transform;
		flame.transform.localPosition = new Vector3(0, 4, 1.5f);
		Light light = flame.AddComponent<Light>();
		light.range = 8;
		flame.AddComponent<FlickerLight>();
		Scenes.Fill(go);
		return go;
	}

	// The start room (20 wide, from 8 left of its origin): places "Classes/1".."Classes/N" where the classes stand in
	// pairs with their pet between them, a floor with the hole of the ladder down at x 1.5..2.5, walls and ceiling.
	static GameObject StartRoomPrefab(int classes) {
		GameObject go = Host.NewAsset("StartRoom");
		go.AddComponent<Room>();
		StartRoom sr = go.AddComponent<StartRoom>();
		sr.petclasses = new string[] {"little dog"};
		sr.labelStyle = new GUIStyle {name = "StartRoomLabel"};
		sr.startButtonStyle = new GUIStyle {name = "StartRoomButton"};
		sr.statsRectMobile = new Rect(-7, 5, 6, 3);
		sr.advancedRect = sr.advancedRectMobile = new Rect(-300, 20, 280, -40);
		sr.progressOrStartRect = new Rect(-160, -60, 140, 40);
		GameObject places = new GameObject("Classes");
		places.transform.parent = go.transform;
		for (int i = 0; i < classes; i++) {
			GameObject place = new GameObject("" + (i + 1));
			place.transform.parent = places.transform;
			place.transform.localPosition = new Vector3(-6 + 4 * i, 0, 1);
			place.transform.localRotation = Quaternion.Euler(0, 180, 0); // facing the camera
		}
		Wall("Floor", new Vector3(-3.25f, -1, 0), new Vector3(9.5f, 2, 6)).transform.parent = go.transform;
		Wall("Floor", new Vector3(7.25f, -1, 0), new Vector3(9.5f, 2, 6)).transform.parent = go.transform;
		Back(Wall("Ceiling", new Vector3(2, Room.ceilingHeightNormal + 1, 0), new Vector3(20, 2, 6))).transform.parent = go.transform;
		Wall("WallLeft", new Vector3(-8.5f, 3, 0), new Vector3(1, 10, 6)).transform.parent = go.transform;
		Wall("WallRight", new Vector3(12.5f, 3, 0), new Vector3(1, 10, 6)).transform.parent = go.transform;
		Scenes.Fill(go);
		return go;
	}

	// Blank art

	static Material blank;

	static Material Blank() {
		return blank ? blank : blank = new Material(Shader.Find("Diffuse"));
	}

	static Texture2D Blank(string name) {
		return new Texture2D(64, 64) {name = name};
	}
}

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The game scene's owner (on the GameObject named "Dungeon"): the data tables, the map of rooms, the creatures' places
/// on it, generation (Dungeon.Generate.cs) and saving (Dungeon.Save.cs).
/// </summary>
[System.Serializable]
public partial class Dungeon : MonoBehaviour {

	[NonSerialized] public static Dungeon instance;
	[NonSerialized] public static GameMode gameMode = GameMode.Single;
	[NonSerialized] public static bool loadingGame; // true while a saved game is being restored
	[NonSerialized] public static bool reloadingGame; // the next level load starts the same dungeon afresh (RestartGame)
	[NonSerialized] public static bool testNoLoader; // the main menu is shown inside the game level, without the Loader
	[NonSerialized] public static bool forceLoadPlayerAlive;
	[NonSerialized] public static int loadGameSeed; // seed of the next new game, if not 0 (a shared game)
	[NonSerialized] public static bool cheat;
	[NonSerialized] public static bool applicationIsQuitting;
	[NonSerialized] public static string lastLoadedUserID = string.Empty;
	[NonSerialized] public static GeneratedIcons generatedIcons;

	// Settings
	[NonSerialized] public int seed;
	public Vector2 spacing = new Vector2(2, -10); // x: width of a wall segment; y: height from one floor to the floor below
	public float creatureZ = 1; // the plane creatures walk on
	public int mapHeight = 30; // map layers (depths) of the main branch
	public bool debugCreatureTargeting;
	public bool debugEffects;
	public int debugTrapIndex = -1;

	// Tables (their order is part of the save format)
	public MonsterType[] monsterTypes;
	public ItemType[] itemTypes;
	public ClassInfo[] classes;
	public ItemType keyItemType;
	public int[] statBasisTotal = {75, 75, 30, 36, 54, 66, 72, 70, 0}; // by StatBasis: the total of the six stats

	// Branches: the part sets and special walls are indexed by Branch
	public DungeonParts[] branchParts;
	public SpecialWallsSettings[] branchSpecialWalls;
	public SpecialRoomPlacement[] specialRooms;
	public BranchInfo mainBranch;
	public BranchInfoGnomishMines gnomishMines;
	public BranchInfo crystalCaves;
	public BranchInfo fortLudios;
	public BranchInfo ufo;
	public BeeHiveSettings beeHives;
	public MushroomInfo mushrooms;
	public TextAsset rumours;

	// Prefabs and effects
	public GameObject magicLightPrefab;
	public GameObject shatteredPotionPrefab;
	public GameObject genericFrozenDeathPrefab;
	public GameObject hallucinatedFormPrefab; // a HallucinatedForm: what the player sees the others as while hallucinating
	public GameObject teleportInVisual;
	public GameObject teleportOutVisual;
	public GameObject winObject;
	public GameObject winAmuletParticles;
	public ESP espPrefab;
	public GameObject genericThrowEffect;
	public float fallbackThrowPower = 1;
	public Attack spreadingFire;
	public PhysicMaterial creaturePieceMaterial;

	// Game state
	[NonSerialized] public Room startRoom;
	[NonSerialized] public Room startRoomBelow;
	[NonSerialized] public int lastPickupCounter;
	[NonSerialized] public PortalStone[] allPortalStones = new PortalStone[0];

	[System.Serializable]
	public class SpecialRoomPlacement {
		public Room room; // prefab
		public Branch branch = Branch.Main;
		public int depth;
		public bool last; // laid after the rest, past a passage at the right end of its depth
	}

	// The game's own tables

	[NonSerialized] public static int nItemCategory = Enum.GetValues(typeof(ItemCategory)).Length;
	[NonSerialized] public static string[] meatTypes = {"meat", "corpse"};

	// By ItemCategory: Coin, Gem, Potion, Scroll, Spellbook, Wand, Ring, Amulet, Helm, Cloak, Boots, Gauntlets, Suit,
	// Shield, Weapon, Robe, Container, Tool, Food, Clothes, EyeWear
	[NonSerialized] public static string[] categoryName = {
		"coin", "gem", "potion", "scroll", "spellbook", "wand", "ring", "amulet", "helm", "cloak", "boots", "gauntlets", "suit",
		"shield", "weapon", "robe", "container", "tool", "food", "clothes", "eyewear"};
	[NonSerialized] public static string[] categoryEquipName = {
		"", "", "", "", "", "", "worn", "worn", "worn", "worn", "worn", "worn", "worn",
		"held", "wielded", "worn", "", "held", "", "worn", "worn"};
	[NonSerialized] public static string[] categoryArchtype = {
		"coin", "worthless glass", "water", "blank paper", "blank paper", "wand of striking", "ring of protection", "amulet of life saving", "helmet", "cloak", "boots", "gloves", "ring mail",
		"small shield", "longsword", "robe", "chest", "skeleton key", "food ration", "shirt", "lenses"};
	[NonSerialized] public static string[] categoryKnowledge = {
		"coins buy things in shops",
		"gems are worth a lot to the right shopkeeper, if they are real",
		"potions can be quaffed, or thrown at a foe",
		"scrolls are read once, and then they are gone",
		"spellbooks teach spells to those who can understand them",
		"wands are zapped, until their charges run out",
		"rings are worn on the fingers, for better or worse",
		"amulets are worn around the neck",
		"helms protect the head",
		"cloaks are worn over the armour",
		"boots protect the feet",
		"gauntlets protect the hands",
		"suits of armour protect the body",
		"shields are held to block blows",
		"weapons are wielded to fight with",
		"robes are worn over the body",
		"containers hold other things",
		"tools are applied for all sorts of things",
		"food keeps hunger at bay",
		"clothes are worn under the armour",
		"eyewear is worn over the eyes"};
	[NonSerialized] public static bool[] categoryAlwaysPair = {
		false, false, false, false, false, false, false, false, false, false, true, true, false,
		false, false, false, false, false, false, false, false};
	[NonSerialized] public static bool[] categoryScaleWhenEquipped = {
		false, false, false, false, false, false, false, false, false, false, false, false, false,
		true, true, false, false, true, false, false, false};
	[NonSerialized] public static bool[] categoryUnequipOnDeath = {
		false, false, false, false, false, false, false, false, false, false, false, false, false,
		true, true, false, false, true, false, false, false};
	[NonSerialized] public static bool[] categoryShopFormKinematic = {
		false, false, false, false, false, false, false, false, true, true, false, false, true,
		true, true, true, false, false, false, true, false};
	[NonSerialized] public static Vector3[] categoryShopFormRotation = {
		Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero,
		Vector3.zero, new Vector3(0, 0, 90), Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero};
	[NonSerialized] public static float[] categoryIconMagnification = {
		1.6f, 1.8f, 1.2f, 1.2f, 1f, 1f, 2f, 1.5f, 1f, 0.8f, 1f, 1f, 0.8f,
		0.9f, 0.8f, 0.8f, 0.8f, 1f, 1.2f, 0.9f, 1.4f};
	[NonSerialized] public static string[] inventoryCategoryHeading = { // sort key of the inventory
		"Coins", "Gems", "Potions", "Scrolls", "Spellbooks", "Wands", "Rings", "Amulets", "Armour", "Armour", "Armour", "Armour", "Armour",
		"Armour", "Weapons", "Armour", "Containers", "Tools", "Food", "Armour", "Armour"};

	// By EnchantStyle: None, EquipTime, Charge, Bonus, Freshness
	[NonSerialized] public static string[] enchantStyleDescription = {"nature", "remaining time", "charge", "enchantment", "freshness"};
	// By DoorBypass: None, Open, PassThrough, OozeThrough
	[NonSerialized] public static string[] doorBypassVerb = {"", "open", "pass through", "ooze under"};

	// By Skill: None, LifeSpells, DeathSpells, LightSpells, DarkSpells, Knives, Swords, Greatswords, Backswords, Axes,
	// Clubs, Polearms, Bows, and three unused
	[NonSerialized] public static string[] skillLabel = {
		"", "life", "death", "light", "dark", "knives", "swords", "greatswords", "backswords", "axes", "clubs", "polearms", "bows", "", "", ""};
	[NonSerialized] public static string[] skillDescription = {
		"", "life spells", "death spells", "light spells", "dark spells", "knives", "swords", "greatswords", "backswords", "axes", "clubs", "polearms", "bows", "", "", ""};
	[NonSerialized] public static string[] skillItemName = {
		"", "life magic", "death magic", "light magic", "dark magic", "knives", "swords", "greatswords", "backswords", "axes", "clubs", "polearms", "bows", "", "", ""};

	// By Talent, then talent level - 1
	[NonSerialized] public static string[][] talentDescription = TalentDescriptions();

	static string[][] TalentDescriptions() {
		var d = new string[Enum.GetValues(typeof(Talent)).Length][];
		for (int i = 0; i < d.Length; i++) d[i] = new string[] {"", "", ""};
		d[(int)Talent.Gastronomy] = new string[] {"Corpses yield a little more meat.", "Corpses yield more meat.", "Corpses yield much more meat."};
		d[(int)Talent.BattleMagery] = new string[] {"Metal armour hinders your spells less.", "Metal armour hinders your spells little.", "Metal armour does not hinder your spells."};
		d[(int)Talent.DualWielding] = new string[] {"Fight with two weapons at full speed.", "Fight with two weapons faster.", "Fight with two weapons much faster."};
		d[(int)Talent.FirstAid] = new string[] {"Heal a little faster.", "Heal faster.", "Heal much faster."};
		d[(int)Talent.MagicPrecision] = new string[] {"Your spells hit more often.", "Your spells rarely miss.", "Your spells hardly ever miss."};
		d[(int)Talent.ShieldParry] = new string[] {"Parry some blows with your shield.", "Parry more blows with your shield.", "Parry many blows with your shield."};
		d[(int)Talent.WeaponKnowledge] = new string[] {"Learn the enchantment of weapons you wield.", "Learn the enchantment of armour you wear.", "Learn the curses of what you pick up."};
		d[(int)Talent.WeaponPrecision] = new string[] {"Hit more often with weapons.", "Hit yet more often with weapons.", "Hardly ever miss with weapons."};
		d[(int)Talent.Commerce] = new string[] {"Shopkeepers give you better prices.", "Shopkeepers give you much better prices.", "Shopkeepers buy anything from you."};
		d[(int)Talent.BeastMastery] = new string[] {"Creatures you summon may be tame.", "Creatures you summon are often tame.", "Creatures you summon are usually tame."};
		d[(int)Talent.Dweomery] = new string[] {"Now and then sense the nature of an unknown item.", "Often sense the nature of unknown items.", "Soon sense the nature of unknown items."};
		d[(int)Talent.Wizardry] = new string[] {"Mana returns a little faster.", "Mana returns faster.", "Mana returns much faster."};
		d[(int)Talent.Courage] = new string[] {"When badly hurt, mana takes some of the damage.", "When hurt, mana takes more of the damage.", "Mana takes much of the damage."};
		d[(int)Talent.Fury] = new string[] {"Strike harder when hurt.", "Strike much harder when hurt.", "Strike hardest when nearly dead."};
		d[(int)Talent.Mycology] = new string[] {"Brew healing potions from mushrooms.", "Brew more potions from mushrooms.", "Brew the rarest potions from mushrooms."};
		d[(int)Talent.Literacy] = new string[] {"Read scrolls with a little more effect.", "Read scrolls with more effect.", "Read scrolls with much more effect."};
		d[(int)Talent.NightmareMode] = new string[] {"Gain more experience.", "Gain much more experience.", "Gain the most experience."};
		return d;
	}

	// By talent level (0..3)
	[NonSerialized] public static float[] gastronomyMeatMultiplier = {1f, 1.5f, 2f, 2.5f};
	[NonSerialized] public static float[] battleMagePenaltyMultiplier = {1f, 0.6f, 0.3f, 0f};
	[NonSerialized] public static float[] dualWieldSpeed = {0.75f, 1f, 1.25f, 1.5f};
	[NonSerialized] public static float[] firstAidMultiplier = {1f, 1.5f, 2f, 3f};
	[NonSerialized] public static float[] wizardryManaRateMultiplier = {1f, 1.5f, 2f, 3f};
	[NonSerialized] public static float[] dweomeryRate = {0f, 0.002f, 0.005f, 0.01f};
	[NonSerialized] public static float[] beastMasteryRate = {0f, 0.2f, 0.4f, 0.6f};
	[NonSerialized] public static float[] commerceMarginMultiplier = {1f, 0.8f, 0.6f, 0.4f};
	[NonSerialized] public static float[] commerceServicePriceMultiplier = {1f, 0.9f, 0.8f, 0.7f};
	[NonSerialized] public static float[] courageHitPointProportion = {0f, 0.25f, 0.4f, 0.5f};
	[NonSerialized] public static float[] courageDamageProportion = {0f, 0.25f, 0.4f, 0.5f};
	[NonSerialized] public static float[] courageManaValue = {1f, 1f, 1.5f, 2f};
	[NonSerialized] public static float[] nightmareModeXP = {1f, 1.5f, 2f, 3f};
	[NonSerialized] public static PotionRecipe[][] mycologyPotionRecipes = { // by Mycology level; the data set fills them
		new PotionRecipe[0], new PotionRecipe[0], new PotionRecipe[0], new PotionRecipe[0]};

	// Start up

	public virtual void Awake() {
		instance = this;
		applicationIsQuitting = false;
		serializedComponents.Clear();
		prewarmProgress = 1;
		Creature.ResetGlobals();
		if (!generatedIcons) {
			GameObject gi = GameObject.Find("/GeneratedIcons");
			if (gi) generatedIcons = gi.GetComponent<GeneratedIcons>();
		}
		for (int i = 0; i < monsterTypes.Length; i++) {
			MonsterType mt = monsterTypes[i];
			mt.index = i;
			mt.kills = 0;
			mt.countGenerated = 0;
		}
		foreach (MonsterType mt in monsterTypes) {
			if (!string.IsNullOrEmpty(mt.growsUpTo)) mt.growUpTo = MonsterTypeNamed(mt.growsUpTo);
			if (!string.IsNullOrEmpty(mt.equipmentSlotsSameAsMonsterNamed))
				mt.equipmentSlots = MonsterTypeNamed(mt.equipmentSlotsSameAsMonsterNamed).equipmentSlots;
		}
		for (int i = 0; i < itemTypes.Length; i++) {
			ItemType it = itemTypes[i];
			it.index = i;
			it.identified = it.preIdentified;
			it.knowledge = "";
			it.numberMade = 0;
		}
		DungeonParts main = branchParts[(int)Branch.Main];
		for (int b = 0; b < branchParts.Length; b++) {
			DungeonParts parts = branchParts[b];
			if (parts == null) continue;
			parts.branch = (Branch)b;
			parts.spacingY = spacing.y;
			if (parts != main) parts.Fallback(main);
		}
		if (branchSpecialWalls != null)
			foreach (SpecialWallsSettings sws in branchSpecialWalls) {
				if (sws == null) continue;
				sws.count = 0;
				foreach (SpecialWallsInfo swi in sws.specials) {
					swi.count = 0;
					swi.lastDepth = -1000;
				}
			}
		foreach (BranchInfo bi in new BranchInfo[] {mainBranch, gnomishMines, crystalCaves, fortLudios, ufo})
			if (bi != null) bi.ruledByPlayer = false;
	}

	public virtual void OnApplicationQuit() {
		applicationIsQuitting = true;
	}

	public virtual IEnumerator Start() {
		if (UI.mode == UIMode.Menus && UI.menu == Menu.Main && !loadingGame) {
			// The game level was started on its own: offer the menus, which load it again properly
			testNoLoader = true;
			UI.DoMainMenu();
			yield break;
		}
		UI.menu = Menu.Main; // in play the menus go back to the game's main menu (Resume Game), not to the title's Starting or Loading
		if (loadingGame)
			yield return StartCoroutine(LoadGame());
		else
			yield return StartCoroutine(NewGame());
	}

	// Lookups

	public static MonsterType MonsterTypeNamed(string name) {
		foreach (MonsterType mt in instance.monsterTypes)
			if (mt.name == name || mt.Label1() == name) return mt;
		return null;
	}

	public static ItemType ItemTypeOnlyNamed(string name) {
		foreach (ItemType it in instance.itemTypes)
			if (it.identifiedName == name) return it;
		return null;
	}

	// All types called name (as identified, in either number, with or without the category as Label writes it, or by
	// their look), or null if there are none
	public static ItemType[] ItemTypesNamed(string name) {
		var found = new List<ItemType>();
		foreach (ItemType it in instance.itemTypes)
			if (!it.Dummy() && (it.identifiedName == name || Util.Plural(it.identifiedName, false) == name
				|| Util.Plural(it.identifiedName, true) == name || it.appearance.name == name
				|| it.Label(true, false, true) == name || it.Label(true, true, true) == name))
				found.Add(it);
		if (found.Count == 0) return null;
		return found.ToArray();
	}

	public static ItemType ItemTypeNamed(string name, ItemCategory cat) {
		ItemType[] all = ItemTypesNamed(name);
		if (all == null) return null;
		foreach (ItemType it in all)
			if (it.category == cat) return it;
		return null;
	}

	public static ItemType ItemTypeNamed(string name, RandomStream rnd) {
		ItemType[] all = ItemTypesNamed(name);
		return all == null ? null : rnd.Next(all);
	}

	public static BranchInfo BranchInfoFor(Branch b) {
		switch (b) {
		case Branch.Main: return instance.mainBranch;
		case Branch.GnomishMines: return instance.gnomishMines;
		case Branch.CrystalCaves: return instance.crystalCaves;
		case Branch.FortLudios: return instance.fortLudios;
		case Branch.Ufo: return instance.ufo;
		}
		return null;
	}

	public static BranchInfo BranchInfoFor(Room r) {
		return BranchInfoFor(r.branch);
	}

	// Placeholder entries (names starting with "_") only keep the table's order
	public static bool AllowSpecial(MonsterType mt) {
		return !mt.name.StartsWith("_");
	}

	// Ordinary monsters only: not the unique or hand-placed ones (never generated at random)
	public static bool NotAllowSpecial(MonsterType mt) {
		return AllowSpecial(mt) && mt.frequency > 0 && mt.maxGenerated > 1 && mt.branch != Branch.None;
	}

	public virtual int ByMonsterTypeTempFrequency(int a, int b) {
		return monsterTypes[b].tempFrequency.CompareTo(monsterTypes[a].tempFrequency);
	}

	static bool MayGenerate(MonsterType mt, Func<MonsterType, bool> filter) {
		return mt.countGenerated < mt.maxGenerated && filter(mt);
	}

	// A monster type by its frequency for the branch at the depth maxLevel, or null
	public static MonsterType RandomMonsterType(Branch branch, int maxLevel, RandomStream rnd, Func<MonsterType, bool> filter) {
		int section = Mathf.Max(maxLevel, 0) / MapLayer.sectionLayers + 1;
		float total = 0;
		foreach (MonsterType mt in instance.monsterTypes)
			if (MayGenerate(mt, filter)) total += MapLayer.MonsterFrequency(mt, branch, section);
		if (total <= 0) return null;
		float pick = (float)rnd.NextDouble() * total;
		foreach (MonsterType mt in instance.monsterTypes)
			if (MayGenerate(mt, filter)) {
				pick -= MapLayer.MonsterFrequency(mt, branch, section);
				if (pick < 0) return mt;
			}
		return null;
	}

	// A monster type from the selection of the room's section
	public static MonsterType RandomMonsterType(Room room, Func<MonsterType, bool> filter) {
		MapLayer layer = GetMapLayer(MapLayer.TopOfSection(Mathf.Max(room.depth, 0)));
		if (layer != null && layer.monsterFrequencySelection != null) {
			MonFreq mf = layer.monsterFrequencySelection[(int)room.branch];
			if (mf.freq != null && mf.freq.Length > 0) {
				for (int i = 0; i < 10; i++) {
					MonsterType mt = instance.monsterTypes[mf.freq[room.crnd.Next(mf.freq.Length)]];
					if (MayGenerate(mt, filter)) return mt;
				}
				foreach (int i in mf.likely)
					if (MayGenerate(instance.monsterTypes[i], filter)) return instance.monsterTypes[i];
			}
		}
		return RandomMonsterType(room.branch, room.depth, room.crnd, filter);
	}

	public static string[] MonsterKills() {
		var kills = new List<string>();
		foreach (MonsterType mt in instance.monsterTypes)
			if (mt.kills > 0) kills.Add(Util.PluralNumber(mt.kills, mt.name));
		string[] result = kills.ToArray();
		Array.Sort(result, Util.ByNumberPrefixDescreasing);
		return result;
	}

	public static int RaceKills(Race race) {
		int n = 0;
		foreach (MonsterType mt in instance.monsterTypes)
			if (mt.race == race) n += mt.kills;
		return n;
	}

	// Stats

	// The ranges of the six main stats for creatures of the basis
	public virtual void SetStatRanges(Stat[] stats, StatBasis basis) {
		bool humanoid = basis == StatBasis.Human || basis == StatBasis.Wizard || basis == StatBasis.Nimble;
		for (int a = 0; a < 6; a++) {
			stats[a].valueMin = humanoid ? 3 : 1;
			stats[a].valueMax = humanoid ? 18 : 25;
		}
	}

	// Rolls the stats from their dice, then evens them out to the basis' total within the dice's limits
	public virtual void SetStats(Creature cr, StatBasis basis, StatDefinition[] defs, RandomStream rnd) {
		Stat[] stats = cr.stats;
		SetStatRanges(stats, basis);
		var lo = new float[6];
		var hi = new float[6];
		for (int a = 0; a < 6; a++) {
			lo[a] = stats[a].valueMin;
			hi[a] = stats[a].valueMax;
			stats[a].SetInitial(lo[a]);
		}
		foreach (StatDefinition def in defs) {
			int a = (int)def.stat;
			if (a >= 6) continue;
			lo[a] = Mathf.Max(lo[a], DiceMinimum(def.dice));
			hi[a] = Mathf.Min(hi[a], RandomStream.DiceMax(def.dice));
			stats[a].SetInitial(Mathf.Clamp(rnd.Dice(def.dice), lo[a], hi[a]));
		}
		int total = statBasisTotal[(int)basis];
		if (total <= 0) return;
		float sum = 0;
		for (int a = 0; a < 6; a++) sum += stats[a].valueBase;
		for (int tries = 0; sum != total && tries < 1000; tries++) {
			Stat s = stats[rnd.Next(6)];
			int a = (int)s.type;
			float step = sum < total ? 1 : -1;
			if (s.valueBase + step < lo[a] || s.valueBase + step > hi[a]) continue;
			s.SetInitial(s.valueBase + step);
			sum += step;
		}
	}

	static float DiceMinimum(string dice) {
		return Mathf.Round(2 * RandomStream.DiceAverage(dice) - RandomStream.DiceMax(dice));
	}

	// The stat limits of a class: what its dice can roll
	public virtual void SetStatMinMaxToClassLimits(MonsterType mt, Stat[] stats) {
		foreach (StatDefinition def in mt.stats) {
			if ((int)def.stat >= 6) continue;
			stats[(int)def.stat].valueMin = DiceMinimum(def.dice);
			stats[(int)def.stat].valueMax = RandomStream.DiceMax(def.dice);
		}
	}

	// Creatures on the map

	public virtual void SetCreatureAt(Vector3 pos, Creature c) {
		Room room = RoomAt(pos);
		if (room) room.AddCreature(c, pos);
	}

	public virtual void RemoveCreatureAt(Vector3 pos, Creature c) {
		Room room = RoomAt(pos);
		if (room) room.RemoveCreature(c, pos);
	}

	// Moves c on the map from one place to the other, unless something is in the way there
	public virtual ObstacleInfo TryMoveCreatureAt(Vector3 from, Vector3 to, Creature c) {
		Room room = RoomAt(to);
		if (!room) return new ObstacleInfo(true);
		ObstacleInfo o = room.CreatureFits(c, to);
		if (!o.hit) {
			RemoveCreatureAt(from, c);
			room.AddCreature(c, to);
			c.transform.position = to;
		}
		return o;
	}

	// Puts c in the nearest free place to p (the player is not kept on the map)
	public virtual bool MoveCreatureToNear(Creature c, Vector3 p) {
		Vector3 q;
		if (!FreePlaceNear(c.monsterType, c, p, out q)) return false;
		if (!c.IsPlayer()) RemoveCreatureAt(c.transform.position, c);
		c.transform.position = q;
		c.currentRoom = RoomAt(q);
		if (!c.IsPlayer()) SetCreatureAt(q, c);
		return true;
	}

	// Searches along the floor on both sides of p
	bool FreePlaceNear(MonsterType mt, Creature c, Vector3 p, out Vector3 q) {
		for (int i = 0; i < 40; i++) {
			q = p + new Vector3((i % 2 == 0 ? 0.5f : -0.5f) * ((i + 1) / 2), 0, 0);
			Room room = RoomAt(q);
			if (room && !(c ? room.CreatureFits(c, q) : room.CreatureFits(mt, q)).hit) return true;
		}
		q = p;
		return false;
	}

	public virtual Creature CreatureNearest(Vector3 pos, Creature exclude, Func<Creature, bool> filter) {
		Room room = RoomAt(pos);
		return room ? room.CreatureNearest(pos, exclude, filter) : null;
	}

	// A creature of the type at pos (or, if near, the nearest free place); the player is not put on the map
	public virtual Creature GenerateCreature(Vector3 pos, MonsterType mt, RandomStream rnd, bool isPlayer, bool near, bool withInventory) {
		if (!RoomAt(pos)) return null;
		if (!isPlayer && RoomAt(pos).CreatureFits(mt, pos).hit) {
			if (!near || !FreePlaceNear(mt, null, pos, out pos)) return null;
		}
		Creature c = mt.Generate(pos, new RandomStream(rnd.Next()), withInventory);
		if (mt.name == "Waz") Player.waz = c; // the Guild's gatekeeper, whom the player meets (Player.DoWaz)
		if (isPlayer) TurnCreatureIntoPlayer(c);
		else {
			SetCreatureAt(pos, c);
			MonsterAI ai = c.GetComponent<MonsterAI>();
			if (ai) ai.InitNewCreature();
		}
		return c;
	}

	// A random monster of the room's kind somewhere in it; with its group if wanted
	public virtual Creature GenerateCreature(Room room, bool withGroup) {
		MonsterType mt = RandomMonsterType(room, NotAllowSpecial);
		if (mt == null) return null;
		Creature c = GenerateMonster(room, mt);
		if (!c || !withGroup) return c;
		for (int i = 1; i < mt.groupSize && mt.countGenerated < mt.maxGenerated; i++)
			GenerateMonster(c.transform.position, mt);
		foreach (string name in mt.groupWith) {
			MonsterType gt = MonsterTypeNamed(name);
			if (gt != null && gt.countGenerated < gt.maxGenerated) GenerateMonster(c.transform.position, gt);
		}
		return c;
	}

	// A monster somewhere on the floor of the room
	public virtual Creature GenerateMonster(Room room, MonsterType mt) {
		float w = Mathf.Max(room.width - 2 - mt.xSize, 0);
		Vector3 pos = new Vector3(room.x + 1 + mt.xSize / 2 + (float)room.crnd.NextDouble() * w, FloorY(room) + (mt.ai.fly ? 1 : 0), creatureZ);
		return GenerateCreature(pos, mt, room.crnd, false, true, true);
	}

	public virtual Creature GenerateMonster(Vector3 pos, MonsterType mt) {
		return GenerateMonster(pos, mt, true);
	}

	public virtual Creature GenerateMonster(Vector3 pos, MonsterType mt, bool withInventory) {
		Room room = RoomAt(pos);
		if (!room) return null;
		return GenerateCreature(pos, mt, room.crnd, false, true, withInventory);
	}

	// Player control: the player's layer, and no monster AI
	public static void TurnCreatureIntoPlayer(Creature c) {
		MonsterAI ai = c.GetComponent<MonsterAI>();
		if (ai) Destroy(ai);
		foreach (Transform t in c.GetComponentsInChildren<Transform>(true))
			if (t.gameObject.layer == Layers.Creature) t.gameObject.layer = Layers.Player;
	}

	// Effects and icons

	public static GameObject InstantiateEffect(GameObject prefab) {
		GameObject go = (GameObject)Instantiate(prefab);
		if (instance) go.transform.parent = instance.transform;
		return go;
	}

	const int iconSize = 128;
	[NonSerialized] static Dictionary<string, Texture> iconCache = new Dictionary<string, Texture>();

	// An icon of the prefab seen from distance: from the pregenerated icons if there, else rendered (and kept)
	public static Texture RenderPrefabIcon(string cacheName, GameObject prefab, float distance, Vector3 offset, Quaternion rot) {
		Texture tex;
		if (cacheName != null && iconCache.TryGetValue(cacheName, out tex)) return tex;
		if (generatedIcons)
			foreach (Texture2D t in generatedIcons.icons)
				if (t && t.name == cacheName) return iconCache[cacheName] = t;
		Vector3 at = new Vector3(0, 1000, 0);
		GameObject go = (GameObject)Instantiate(prefab, at, rot);
		tex = Render(at + offset, Quaternion.identity, distance, null);
		Destroy(go);
		if (cacheName != null) iconCache[cacheName] = tex;
		return tex;
	}

	// The creature's portrait, rendered in place (the camera turned by rot) and masked
	public static Texture RenderCreatureIcon(Material mask, Creature c, float distance, Vector3 offset, Quaternion rot) {
		return Render(c.transform.position + offset, rot, distance, mask);
	}

	public static Texture AppearanceIcon(Appearance a, ItemCategory cat, int variant, GameObject model) {
		if (a.prerenderedIcons != null && variant < a.prerenderedIcons.Length && a.prerenderedIcons[variant])
			return a.prerenderedIcons[variant];
		if (a.icons == null || a.icons.Length <= variant) Array.Resize(ref a.icons, variant + 1);
		if (!a.icons[variant])
			a.icons[variant] = RenderPrefabIcon(null, model, 1.2f / categoryIconMagnification[(int)cat], Vector3.zero, Quaternion.identity);
		return a.icons[variant];
	}

	// What a camera looking along rot sees of the point from distance, as a texture
	static Texture2D Render(Vector3 target, Quaternion rot, float distance, Material mask) {
		var rt = new RenderTexture(iconSize, iconSize, 24);
		var camObject = new GameObject("IconCamera");
		Camera cam = camObject.AddComponent<Camera>();
		cam.transform.rotation = rot;
		cam.transform.position = target - cam.transform.forward * distance;
		cam.targetTexture = rt;
		cam.Render();
		RenderTexture prev = RenderTexture.active;
		RenderTexture.active = rt;
		if (mask) {
			var masked = new RenderTexture(iconSize, iconSize, 0);
			Graphics.Blit(rt, masked, mask);
			RenderTexture.active = masked;
			Destroy(rt);
			rt = masked;
		}
		var tex = new Texture2D(iconSize, iconSize, TextureFormat.ARGB32, false);
		tex.ReadPixels(new Rect(0, 0, iconSize, iconSize), 0, 0);
		tex.Apply();
		RenderTexture.active = prev;
		cam.targetTexture = null;
		Destroy(camObject);
		Destroy(rt);
		return tex;
	}
}

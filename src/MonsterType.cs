/*
 * Defines a creature species and builds live creatures from it; the file ends with small
 * serializable data holders. Generate instantiates the species prefab and removes cloth
 * components. It then sets sex, stats, armour, HP and mana derived from the species level, spells,
 * inventory and intrinsics, and can recursively generate and mount a rider. Only kills and
 * countGenerated are saved, and they later feed XPValue and meat counts. MapLayer derives a
 * dungeon level from depth and, on the top layer of each section, builds weighted per-branch
 * monster pick lists from MonsterFrequency, using each MonsterType's tempFrequency as shared
 * scratch.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang;

/// <summary>
/// This class defines a general monster/creature statistics/information not specific to a single instance
/// </summary>
[System.Serializable]
public class MonsterType {

	/// <summary>
	/// Loads by sharedPrefab when it is set, otherwise by the singular label, so several species
	/// can use one Resources prefab.
	/// </summary>
	public virtual GameObject GetPrefab() {
		return Resources.Load(string.IsNullOrEmpty(sharedPrefab) ? Label1() : sharedPrefab, typeof(GameObject)) as GameObject;
	}

	/// <summary>
	/// The scan result is cached per species: -1 means not yet checked, 0 means no SkinnedCloth was
	/// found, and 1 means cloth must be destroyed on every instance. Once the value is 0, later
	/// instances skip the child search entirely.
	/// </summary>
	public virtual void WorkaroundDeleteSkinnedCloth(GameObject go) {
		if (workaroundDeleteSkinnedCloth == -1) {
			SkinnedCloth[] all = go.GetComponentsInChildren<SkinnedCloth>(true);
			if (all.Length == 0) {
				workaroundDeleteSkinnedCloth = 0;
				return;
			} else workaroundDeleteSkinnedCloth = 1;
		}
		if (workaroundDeleteSkinnedCloth == 1) {
			foreach (SkinnedCloth cloth in go.GetComponentsInChildren<SkinnedCloth>(true)) {
				UnityEngine.Object.Destroy(cloth);
			}
		}
	}

	public virtual float CarryingAbility() {
		// A 1×1×1 box gives sqrt(1/0.45) ≈ 1.49; doubling every side multiplies the volume by 8
		// and the result by about 2.83.
		return Mathf.Sqrt((float) (xSize * ySize * zSize / 0.45f));
	}

	public virtual bool RuledByPlayer() {
		// Even in another branch, only an exclusivity of exactly 1 combined with the branch info's
		// ruledByPlayer flag counts.
		if (branch == Branch.None || branch == Branch.All) return false;
		if (branchExclusivity == 1
			&& branch != Branch.Main
			&& Dungeon.BranchInfoFor(branch).ruledByPlayer) return true;
		else return false;
	}

	/// <summary>
	/// Only these two counters are written; Deserialize must read back the same keys.
	/// </summary>
	public virtual void SerializeTo(TextTree t) {
		t.Add("kills", kills);
		t.Add("countGenerated", countGenerated);
	}

	public virtual void Deserialize(TextTree t) {
		kills = t.GetInt("kills");
		countGenerated = t.GetInt("countGenerated");
	}

	public string name;
	public string description;
	public Race race;
	public bool isUndead;
	public string sharedPrefab;
	private int workaroundDeleteSkinnedCloth = -1;
	[System.NonSerialized]
	public int index; // Index within master array in Dungeon
	public float xSize = 1; // bounding box size
	public float ySize = 1;
	public float zSize = 1;
	public float zSpeed = 2.5f;
	// XP if difficulty=1, native level=1, group size=1, ...
	/// <summary>
	/// How powerful this species is, also affects how much XP is gained for killing one of them.
	/// </summary>
	public int difficulty;
	/// <summary>
	/// How often this monster occurs on its native level.
	/// </summary>
	public int frequency = 5;
	public int frequencyRange = 4;
	[System.NonSerialized]
	public int tempFrequency;
	public Branch branch = Branch.Main;
	/// <summary>
	/// The fraction of frequency lost outside the species' own branch: 0.25 keeps 75% elsewhere,
	/// and 1 removes it from other branches.
	/// </summary>
	public float branchExclusivity = 0.25F;
	public int maxGenerated = 200;
	[System.NonSerialized]
	public int countGenerated;
	[System.NonSerialized]
	public int kills;
	public int groupSize = 1;
	public string[] groupWith;
	public int level;
	[System.NonSerialized]
	public MonsterType growUpTo;
	public string growsUpTo;
	public string[] riderCreated; // this mount can generate a rider
	/// <summary>
	/// Lazily filled cache parallel to riderCreated, holding looked-up rider species by the same
	/// index.
	/// </summary>
	private MonsterType[] riderType;
	public RiderScale riderScale = RiderScale.Never;
	public RiderRequirement riderRequirement = RiderRequirement.NotNeeded;
	public StatBasis statBasis;
	public StatDefinition[] stats; // Array index is StatNumber
	public SkillDefinition[] skills;
	public int ac;
	public int mr;
	public Sex sex = Sex.Either;
	public Alignment[] alignments;
	public string[] alignmentNameSuffixes;
	public TextAsset[] alignmentIntoductions;
	public bool emitsInfrared = true;
	public int hitPointsBase;
	public int manaBase;
	public Attack[] attacks;
	public Attack[] passiveAttacks;
	public string equipmentSlotsSameAsMonsterNamed;
	public EquipmentSlot[] equipmentSlots;
	[System.NonSerialized]
	public bool transformPathsCalculated;
	public InventorySpec[] initialSpells;
	public InventorySpec[] initialInventory;
	public InventorySpec[] initialMountedInventory;
	public InventorySpec[] deathDrops;
	public RatedEffect[] eatEffects;
	public string meatItemType = "meat";
	public float meatSize;
	public int meatCount = 1;
	public Vore voreType = Vore.Omni;
	public Vore foodType = Vore.Carni;
	public DoorBypass doorBypassType = DoorBypass.None;
	public AttackForm[] weaknesses;
	public Intrinsic[] initialIntrinsics;
	public AIHints ai;
	[System.NonSerialized]
	public System.Collections.Hashtable sweepPrefabs;

	private string pluralName;
	private string singleName;

	/// <summary>
	/// Integer division throughout: level 8 gives 8 + 64/8 - 512/580 = 16, and level 10 gives 10 +
	/// 12 - 1 = 21.
	/// </summary>
	public static int HitDiceForLevel(int level) {
		return level + level*level/8 - level*level*level/580;
	}

	/// <summary>
	/// Level 0 yields 2 or 3. Level 1 has one hit die and yields 3 to 6. Level 2 has two hit dice
	/// and yields 1 + 0..7 + 4.5 = 5.5 to 12.5.
	/// </summary>
	public static float LevelHP(int level, RandomStream rnd) {
		float extraHP = 0;
		if (level == 0) {
			extraHP += rnd.Next(2) + 2;
		} else {
			int hitDice = HitDiceForLevel(level);
			if (hitDice > 1) {
				extraHP += 1 + rnd.Next (8) + 4.5f * (hitDice-1);
			} else {
				extraHP += 3 + rnd.Next (4);
			}
		}
		return extraHP;
	}

	public static float ManaBasedOnHP(float hp, float int_or_wis, RandomStream rnd) {
		// Scales HP by a random factor near 1 and by the stat over 18, then rounds up. For
		// example, hp 20 with stat 18 gives about 19 to 21.
		return Mathf.Ceil ((float)(hp * (rnd.NextDouble()*0.10f+0.95f) * int_or_wis / 18.0f));
	}

	public virtual Creature Generate(Vector3 pos, RandomStream newrnd, bool withInventory)
	{
		GameObject go = UnityEngine.Object.Instantiate(GetPrefab(), pos, Quaternion.identity) as GameObject;
		WorkaroundDeleteSkinnedCloth(go);
		go.SetActive(true);
		Creature cr = go.GetComponent(typeof(Creature)) as Creature;
		cr.monsterType = this;
		if (sex == Sex.Either) cr.sex = newrnd.Next(2) == 0 ? Sex.Female : Sex.Male; else cr.sex = sex;
		cr.InitEarly();  // creatures need random numbers even before generated on grid
		cr.SetRandom(newrnd);
		// Stats must be set before the mana line, which reads INT and WIS, and HP must be set
		// before mana, which scales from cr.hp.
		Dungeon.instance.SetStats(cr, statBasis, stats, newrnd);
		cr.armour.valueBase = ac;
		cr.magicRes.valueBase = mr;
        cr.SetXPLevel(level);
		cr.hp = hitPointsBase + LevelHP(level, newrnd);
		// hpMax drops the fraction while hp keeps it, so a fresh creature can sit slightly above
		// its maximum.
		cr.hpMax = (int)cr.hp;
		cr.mana = manaBase + ManaBasedOnHP(cr.hp, Mathf.Max(cr.INT.valueBase, cr.WIS.valueBase), newrnd);
		cr.manaMax = (int)cr.mana;
		cr.meatCount = meatCount;
		if (ai.fly) cr.gravity = 0;  // because they are always hovring!
		cr.currentRoom = Dungeon.instance.RoomAt(pos);
		if (initialSpells.Length > 0) cr.LearnSpells(initialSpells);
		if (cr.equipmentSlots == null) cr.GenerateEquipmentSlots();
		if (withInventory) cr.CreateInitialInventory();
		foreach (Intrinsic i in initialIntrinsics) {
			cr.intrinsic[(int)i].SetSilently(true);
		}
		// Once maxGenerated creatures exist, the counter stops and newly generated ones leave no
		// meat.
		if (countGenerated < maxGenerated) countGenerated++; else cr.meatCount = 0;
		if (Player.creature) cr.time = Player.creature.time;
		// One entry is picked uniformly, and an empty entry means no rider. The rider gets its own
		// RandomStream seeded from newrnd and is generated without inventory. It then receives
		// mounted inventory when the rider species defines any, otherwise its normal inventory.
		// The rider's own maxGenerated can prevent it.
		if (riderCreated.Length > 0) {
			if (riderType == null) riderType = new MonsterType[riderCreated.Length];
			int choice = newrnd.Next(riderCreated.Length);
			if (!string.IsNullOrEmpty(riderCreated[choice])) {
				var rider = riderType[choice];
				if (rider == null) rider = riderType[choice] = Dungeon.MonsterTypeNamed(riderCreated[choice]);
				if (rider.countGenerated < rider.maxGenerated) {
					Creature r = rider.Generate(pos, new RandomStream(newrnd.Next()), false);
					if (rider.initialMountedInventory.Length > 0) r.CreateInitialMountedInventory(); else r.CreateInitialInventory();
					r.Mount(cr);
				}
			}
		}
		cr.FirstCreated();
		cr.SetActive(true);
		return cr;
	}

	public virtual int XPValue(int xpLevel) {
		// With maxGenerated 200, more than 105 kills give no XP and more than 27 kills scale XP by
		// 27/kills. Level 3, difficulty 2, group 1 gives floor(2 + 6·1·3.5) = 23, while group 4
		// gives floor(2 + 6·0.4375·3.5) = 11.
		if (kills > (maxGenerated / 2 + 5)) return 0;
		return Mathf.FloorToInt(2 + xpLevel * difficulty * (0.25f + 0.75f / groupSize) * ((kills > (maxGenerated / 8 + 2)) ? ((maxGenerated / 8 + 2)/ (float)kills) : 1) * 3.5F);
	}

	/// <summary>
	/// Determines whether this instance is a mount other can ride.
	/// </summary>
	public virtual bool CanRide(MonsterType other) {
		// The mount itself must create no riders, and the other species must create riders at the
		// same non-Never scale.
		return riderScale != RiderScale.Never && riderCreated.Length == 0 && other.riderScale == riderScale && other.riderCreated.Length > 0;
	}

	public virtual bool DoesEat() {
		return voreType != Vore.None;
	}
	
	public virtual bool NeedsFood() {
		return DoesEat() && !isUndead;
	}
	
	public virtual bool Initially(Intrinsic i) {
		return System.Array.IndexOf(initialIntrinsics, i) >= 0;
	}

	public virtual string Label1() {
		// The label is computed once and cached in singleName; LabelPlural caches pluralName the
		// same way.
		if (string.IsNullOrEmpty(singleName)) singleName = Util.Plural(name,false);
		return singleName;
	}
	
	public virtual string LabelPlural() {
		if (string.IsNullOrEmpty(pluralName)) pluralName = Util.Plural(name,true);
		return pluralName;
	}
	
	public virtual string LabelPlural(bool yes) {
		return yes ? LabelPlural() : Label1();
	}
	
	public virtual string LabelA() {
		// Only the first character of name is tested, against lowercase vowels.
		return "aeiou".IndexOf(name[0]) < 0 ? "a " + Label1() : "an " + Label1();
	}

	public virtual bool IsPassive() {
		// A species counts as passive when it has passive attacks and no active ones.
		return passiveAttacks.Length > 0 && attacks.Length == 0;
	}

	public virtual bool IsVegetable() {
		return IsPassive() && foodType == Vore.Herbi;
	}

	public virtual int MaxEquip(ItemCategory cat) {
		int max = 0;
		// Counts this species' slots of the given category, so duplicate slots raise the limit.
		foreach (EquipmentSlot es in equipmentSlots) if (es.category == cat) max++;
		return max;
	}

	/// <summary>
	/// Generates just the game object, not the creature inside, nor the position
	/// This is used when we just need stuff out of the prefab.
	/// </summary>
	/// <returns>The creature unloaded.</returns>
	public virtual Creature GenerateUnloaded() {
		// Unlike Generate, this sets no sex, RNG, HP, mana, inventory or position, and it calls
		// SetStatRanges instead of rolling stats.
		GameObject go = UnityEngine.Object.Instantiate(GetPrefab(), Vector3.zero, Quaternion.identity) as GameObject;
		WorkaroundDeleteSkinnedCloth(go);
		go.SetActive(true);
		Creature cr = go.GetComponent(typeof(Creature)) as Creature;
		cr.monsterType = this;
		cr.InitEarly();
		Dungeon.instance.SetStatRanges(cr.stats, statBasis);
		if (ai.fly) cr.gravity = 0;
		return cr;
	}

}

/// <summary>
/// Monstertype specific difficulty score per level
/// </summary>
[System.Serializable]
public struct MonFreq {
	/// <summary>
	/// Monster indices, each repeated as often as its frequency, so a uniform pick from this array
	/// is frequency weighted.
	/// </summary>
	public int[] freq;
	/// <summary>
	/// Each index with positive frequency appears once, sorted by the Dungeon comparer over
	/// tempFrequency.
	/// </summary>
	public int[] likely;
}

// A full instance of a map level
[System.Serializable]
public class MapLayer {

	public int dlvl; // Dungeon level (not absolute depth)
	public Room[] rooms;
	public Room[] passages;
	public Trap[] traps;
	public MonFreq[] monsterFrequencySelection; // a selection of frequencies of monsters that are not too easy or too hard on this level
	public bool isTopOfSection;
	public bool isBottomOfSection;

	/// <summary>
	/// Depths 0 to 2 form dlvl 1 with the top at 0 and the bottom at 2; depth 4 gives dlvl 2 and is
	/// neither top nor bottom.
	/// </summary>
	public const int sectionLayers = 3;
	[System.NonSerialized]
	public static float easyFactor = 1.8f; // How much cooler must be the monstertype than the level for it not to be rare
	[System.NonSerialized]
	public static float tooEasyFactor = 3.2f; // cooler means this much easier than the level to make it super common
	
	public MapLayer(int depth, RandomStream rnd)
	{
		dlvl = depth / sectionLayers + 1;
		isTopOfSection = depth % sectionLayers == 0;
		isBottomOfSection = depth % sectionLayers == sectionLayers-1;
		passages = new Room[0];
		traps = new Trap[0];
		if (isTopOfSection) {
			MonsterType[] mtypes = Dungeon.instance.monsterTypes;
			// Only branch indices 2 through 6 are filled; entries 0 and 1 keep default null
			// arrays.
			monsterFrequencySelection = new MonFreq[7];
			for (int br = 2; br < 7; br++) {
				// Each branch draws exactly one seed from rnd, so the number of monster types does
				// not change how far rnd advances.
				var tempseed = rnd.Next();
				RandomStream temprnd = new RandomStream(tempseed);
				int pickable = 0, likelys = 0;
				for (int i = 0; i < mtypes.Length; i++) {
					// Adding a random draw before flooring turns fractional weights into random
					// rounding, so 3.75 may become 3 or 4.
					int freq = Mathf.FloorToInt(MonsterFrequency(mtypes[i], (Branch)br, dlvl) + temprnd.NextSingle());
					mtypes[i].tempFrequency = freq;
					if (freq > 0) likelys++;
					pickable += freq;
				}
				// The first pass only counted sizes; the second pass fills the arrays from the
				// stored tempFrequency.
				monsterFrequencySelection[br].freq = new int[pickable];
				monsterFrequencySelection[br].likely = new int[likelys];
				int pi = 0;
				likelys = 0;
				for (int i = 0; i < mtypes.Length; i++) {
					int freq = Mathf.FloorToInt(mtypes[i].tempFrequency);
					if (freq > 0) {
						monsterFrequencySelection[br].likely[likelys++] = i;
						for (int j = freq; j > 0; j--) monsterFrequencySelection[br].freq[pi++] = i;
					}
				}
				// This sort must run before the next branch overwrites tempFrequency, because the
				// comparer reads that field.
				System.Array.Sort(monsterFrequencySelection[br].likely, Dungeon.instance.ByMonsterTypeTempFrequency);
			}
		}
	}
	
	public static bool SameSectionDepth(int d1, int d2) {
		// Depths 3 and 5 share section 1, while depths 2 and 3 do not.
		return d1 / sectionLayers == d2 / sectionLayers;
	}

	public static bool SameSection(Room r1, Room r2) {
		return r1.branch == r2.branch && r1.depth / sectionLayers == r2.depth / sectionLayers;
	}
	
	public static int TopOfSection(int depth) {
		// Depth 5 maps to 3, and depth 3 maps to itself.
		return depth - depth % sectionLayers;
	}
	
	public virtual void DestroyRooms() {
		// Unity's null check skips rooms that are already destroyed.
		foreach (var r in rooms) if (r) UnityEngine.Object.Destroy(r.gameObject);
		foreach (var r in passages) if (r) UnityEngine.Object.Destroy(r.gameObject);
	}

	/// <summary>
	/// MonsterFrequency returns 0 for sections below this value.
	/// </summary>
	public static int MonsterFrequencyFrom(MonsterType mt) {
		return mt.difficulty;
	}

	public static int MonsterFrequencyTo(MonsterType mt) {
		// Truncated form of the upper bound past which MonsterFrequency returns 0.
		return (int)(mt.difficulty*tooEasyFactor+mt.frequencyRange);
	}

	/// <summary>
	/// Gets the monster type frequency adjusted by the branch and section info.
	/// </summary>
	/// <returns>The frequency.</returns>
	/// <param name="mt">Mt.</param>
	/// <param name="branch">Branch.</param>
	/// <param name="section">Section.</param>
	public static float MonsterFrequency(MonsterType mt, Branch branch, int section) {
		// Take difficulty 2, frequency 5, range 4 in its own branch. The first bound is 2·1.8 + 4
		// = 7.6 and the second is 2·3.2 + 4 = 10.4. Sections 2 to 7 give 10, sections 8 to 10 give
		// 5, and other sections give 0. In a foreign branch with exclusivity 0.25, those values
		// become 7.5 and 3.75.
		int difficulty = mt.difficulty;
		if (difficulty > section) return 0;
		if (mt.branch == Branch.None) return 0;
		float b =  branch == mt.branch || mt.branch == Branch.All ? 1 : 1 - mt.branchExclusivity; // adjusted frequency based on branch
		return difficulty * easyFactor + mt.frequencyRange > section ? b*mt.frequency*2 : difficulty * tooEasyFactor + mt.frequencyRange > section ? b*mt.frequency : 0;
	}
	
}

[System.Serializable]
public class Appearance { public string name; public GameObject prefab; public ItemMaterialType mainMaterial; public Texture[] prerenderedIcons;
	[System.NonSerialized] public Texture[] icons; public Material equippedMaterial;
}

[System.Serializable]
public class ExtraGeneratedTextures {
	public GameObject model;
	/// <summary>
	/// Defaults to 32 by 32 when no size is set.
	/// </summary>
	public int width = 32, height = 32;
	public bool orthographic;
	public Material[] materials;
}

[System.Serializable]
public class Debuggery { public Vector3 p1, p2; public float r; public Color color;
    public Debuggery(Vector3 pt1, Vector3 pt2, float ra, Color c) { p1 = pt1; p2 = pt2; r = ra; color = c; }
}

[System.Serializable]
public class PotionRecipe {
    /// <summary>
    /// Arguments are stored in order as item, red and blue.
    /// </summary>
    public PotionRecipe(string i, int r, int b) { item = i; red = r; blue = b; }
    public string item;
    public int red;
    public int blue;
}
[System.Serializable]
public class BucAndEnchantment { public BUC buc; public float enchantment; }

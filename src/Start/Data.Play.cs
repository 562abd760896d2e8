// The data set's part for playing by keys and taps: a chest with a lock, the skeleton key that locks and
// unlocks chests and doors, a bow with its arrows (their effect object a RangedAttack, as is the throw effect's), and a
// jackal that fights back. They are reached by wizard mode's wish and create monster (frequency 0, so the generated
// levels stay as they were). The gold coins are the people's part's (Data.People.cs).
using System.Collections.Generic;
using UnityEngine;

public static partial class Data {

	/// <summary>
	/// Each prefab is built on first use and kept here, so every later item type and level reuses
	/// the same object.
	/// </summary>
	static GameObject chestModel, keyModel, bowModel, arrowModel, rangedEffect;

	/// <summary>
	/// Unity's bool test on a GameObject is false once it is destroyed, so a destroyed prefab is
	/// rebuilt rather than returned. The lock child is added before the chest is cached.
	/// </summary>
	static GameObject ChestPrefab { get { return chestModel ? chestModel : chestModel = LockedBox(ItemPrefab<Container>("Chest", new Vector3(0.9f, 0.6f, 0.5f))); } }
	static GameObject KeyPrefab { get { return keyModel ? keyModel : keyModel = ItemPrefab<Item>("Key", new Vector3(0.15f, 0.05f, 0.05f)); } }
	static GameObject BowPrefab { get { return bowModel ? bowModel : bowModel = ItemPrefab<Weapon>("Bow", new Vector3(0.1f, 1.2f, 0.1f)); } }
	/// <summary>
	/// The heap children are added once, when the arrow prefab is first built.
	/// </summary>
	static GameObject ArrowPrefab { get { return arrowModel ? arrowModel : arrowModel = Heap(ItemPrefab<Projectile>("Arrows", new Vector3(0.6f, 0.05f, 0.05f))); } }

	// What flies: fired arrows, and thrown weapons and potions (Dungeon.genericThrowEffect)
	static GameObject RangedEffect { get { return rangedEffect ? rangedEffect : rangedEffect = Effect<RangedAttack>("RangedAttack", r => r.rangeByWeight = 60); } }

	static partial void PlayMonsters(List<MonsterType> monsters) {
		monsters.Add(new MonsterType {
			name = "jackal", description = "A small wild dog that hunts in packs and bites.",
			race = Race.Canine, xSize = 0.8f, ySize = 0.6f, zSize = 0.4f, difficulty = 1, frequency = 0, level = 1, statBasis = StatBasis.Animal,
			stats = Stats("1d6+4", "2d4+6", "1d6+4", "1d3", "1d6", "1d6"),
			hitPointsBase = 3,
			attacks = new Attack[] {new Attack {name = "bite", animationName = "bite", type = AttackType.Bodily, damageDice = "1d2", range = 0.8f}},
			meatSize = 0.4f, voreType = Vore.Carni, equipmentSlots = new EquipmentSlot[0], ai = new AIHints()});
	}

	static partial void PlayItems(List<ItemType> items) {
		items.AddRange(new ItemType[] {
			new ItemType {identifiedName = "chest", category = ItemCategory.Container, appearance = Look("chest", ChestPrefab),
				mainMaterial = ItemMaterialType.Wood, preIdentified = true, identified = true, cost = 16, weight = 350,
				description = "A wooden chest with a lock."},
			new ItemType {identifiedName = "skeleton key", category = ItemCategory.Tool, appearance = Look("key", KeyPrefab),
				mainMaterial = ItemMaterialType.Iron, preIdentified = true, identified = true, cost = 10, weight = 3,
				description = "A key that opens most simple locks."},
			new ItemType {identifiedName = "bow", category = ItemCategory.Weapon, appearance = Look("bow", BowPrefab),
				mainMaterial = ItemMaterialType.Wood, preIdentified = true, identified = true, cost = 60, weight = 30,
				enchantStyle = EnchantStyle.Bonus, weaponClass = WeaponClass.Bow, skillRequired = Skill.Bows, skillLevelRequired = SkillLevel.Unskilled,
				aiUse = ItemUse.HarmOther,
				weaponAttack = new Attack {name = "hit", animationName = "swing", type = AttackType.Weapon, damageDice = "1d2", damageDiceVsLarge = "1d2", range = 2},
				description = "A bow of yew, for shooting arrows."},
			new ItemType {identifiedName = "arrow", category = ItemCategory.Weapon, appearance = Look("arrow", ArrowPrefab),
				mainMaterial = ItemMaterialType.Wood, preIdentified = true, identified = true, multiple = 1, cost = 2, weight = 1,
				enchantStyle = EnchantStyle.Bonus, weaponClass = WeaponClass.ForBow, skillRequired = Skill.Bows, skillLevelRequired = SkillLevel.Unskilled,
				aiUse = ItemUse.HarmOther, effects = RangedEffect,
				weaponAttack = new Attack {name = "shot", animationName = "swing", type = AttackType.Weapon, damageDice = "1d6", damageDiceVsLarge = "1d6", range = 3},
				description = "An arrow, shot from a bow."},
		});
	}

	/// <summary>
	/// This runs after the item list is in d.itemTypes. If no type is named "skeleton key", Find
	/// returns null and keyItemType stays null, so renaming the key breaks this lookup.
	/// </summary>
	static partial void PlaySetUp(Dungeon d) {
		d.keyItemType = System.Array.Find(d.itemTypes, t => t.identifiedName == "skeleton key");
		// The throw effect is set only when none is set yet, so one set earlier is kept.
		if (!d.genericThrowEffect) d.genericThrowEffect = RangedEffect;
	}

	// Arrows show a heap by their count (children named by the count they stand for)
	static GameObject Heap(GameObject go) {
		// Each child's name is the count it stands for: 1, 3, 5, 10 or 30 arrows.
		foreach (string n in new string[] {"1", "3", "5", "10", "30"}) {
			GameObject heap = new GameObject(n);
			heap.transform.parent = go.transform;
			heap.AddComponent<MeshRenderer>().sharedMaterial = Blank();
		}
		return go;
	}

	// The lock shown on a chest while it is locked
	static GameObject LockedBox(GameObject go) {
		GameObject l = new GameObject("Lock");
		l.transform.parent = go.transform;
		MeshRenderer r = l.AddComponent<MeshRenderer>();
		r.sharedMaterial = Blank();
		// If the prefab holds no Container, GetComponent returns null and setting lockRenderer
		// throws.
		go.GetComponent<Container>().lockRenderer = r;
		return go;
	}
}

// The data set's part for tools and crafts: musical instruments, the potions poured, written with and filled
// into lamps, blank paper and a scroll to copy, a marker, a can of grease, a lamp, mushrooms and the recipes brewed from
// them, the magic stones (an attack stone and two colours of portal stone) and a staff; each with its effect object
// (a GameObject holding the effect component the code has) and the prefab holding its Item subclass.
using System.Collections.Generic;
using UnityEngine;

public static partial class Data {

	/// <summary>
	/// These are built on first use and then shared. The four tool potions all use one toolPotion
	/// prefab, and both mushrooms use one mushroom prefab.
	/// </summary>
	static GameObject whistle, harp, toolPotion, blankScroll, lightScroll, marker, greaseCan, lamp, mushroom, attackStone, staff;
	/// <summary>
	/// There is one prefab per colour. Index 0 is blue and 1 is orange, as ToolsItems passes them.
	/// </summary>
	static GameObject[] portalStone = new GameObject[2];

	// The djinni a magic lamp holds (Lamp.DoRub generates it by name)
	static partial void ToolsMonsters(List<MonsterType> monsters) {
		monsters.Add(new MonsterType {
			name = "djinni", description = "A spirit of air and fire, bound to a lamp.",
			race = Race.Elemental, ySize = 1.8f, difficulty = 8, frequency = 0, level = 7, statBasis = StatBasis.Human,
			stats = Stats("2d4+12", "2d4+10", "2d4+10", "2d4+8", "2d4+8", "2d4+8"),
			hitPointsBase = 16,
			attacks = new Attack[] {new Attack {name = "hit", animationName = "swing", type = AttackType.Bodily, damageDice = "2d8", range = 1f}},
			equipmentSlots = new EquipmentSlot[0], ai = new AIHints()});
	}

	static partial void ToolsItems(List<ItemType> items) {
		// These names must match the ones ToolType tests for, or the type's identification
		// changes.
		items.AddRange(new ItemType[] {
			ToolType("tin whistle", "whistle", ItemCategory.Tool, Instrument(ref whistle, "Whistle"), 10, 3,
				Effect<AttractTame>("AttractTame", null)),
			ToolType("magic harp", "harp", ItemCategory.Tool, Instrument(ref harp, "Harp"), 50, 30,
				Effect<TeleportTame>("TeleportTame", null)),
			ToolType("water", "clear", ItemCategory.Potion, ToolPotionPrefab, 100, 20, null),
			ToolType("oil", "black", ItemCategory.Potion, ToolPotionPrefab, 250, 20, null),
			ToolType("ink", "inky", ItemCategory.Potion, ToolPotionPrefab, 50, 20, null),
			ToolType("sleeping", "pink", ItemCategory.Potion, ToolPotionPrefab, 100, 20,
				Effect<AddIntrinsicTime>("Sleeping", a => { a.sickness = ""; a.sleep = "10+1d10"; })),
			ToolType("blank paper", "unlabeled", ItemCategory.Scroll, BlankScrollPrefab, 60, 5, null),
			ToolType("light", "VERR YED HORRE", ItemCategory.Scroll, LightScrollPrefab, 50, 5, Effect<LightRoom>("LightRoom", null)),
			ToolType("magic marker", "marker", ItemCategory.Tool, MarkerPrefab, 50, 2, null),
			Charged(ToolType("can of grease", "can", ItemCategory.Tool, GreaseCanPrefab, 20, 15,
				Effect<ApplyGrease>("ApplyGrease", null)), 8),
			Charged(ToolType("lamp", "lamp", ItemCategory.Tool, LampPrefab, 10, 20, null), 500),
			Mushroom("red mushroom", "red"),
			Mushroom("blue mushroom", "blue"),
			Charged(ToolType("attack stone", "red", ItemCategory.Gem, AttackStonePrefab, 300, 10, null), 3),
			Charged(ToolType("blue portal stone", "blue", ItemCategory.Gem, PortalStonePrefab(0, "Blue"), 300, 10, null), 3),
			Charged(ToolType("orange portal stone", "orange", ItemCategory.Gem, PortalStonePrefab(1, "Orange"), 300, 10, null), 3),
			StaffType("quarterstaff"),
		});
	}

	static partial void ToolsSetUp(Dungeon d) {
		// This runs after every item type is in d.itemTypes. The prefab test skips a gem with no
		// prefab before GetComponent is called. Only attack stones match, so portal stones keep
		// their own maxRecharges.
		foreach (ItemType t in d.itemTypes)
			if (t.category == ItemCategory.Gem && t.appearance.prefab && t.appearance.prefab.GetComponent<Item>() is AttackStone)
				t.maxRecharges = 2; // a stone a staff may hold
		// A knight may learn Mycology
		foreach (ClassInfo c in d.classes)
			if (c.monsterType == "knight")
				c.talentAvailable = new List<Talent>(c.talentAvailable) {Talent.Mycology}.ToArray();
		// What mushrooms brew into, by the level of the Mycology talent
		Dungeon.mycologyPotionRecipes = new PotionRecipe[][] {
			new PotionRecipe[0],
			new PotionRecipe[] {new PotionRecipe("healing", 2, 0), new PotionRecipe("sleeping", 0, 2)},
			new PotionRecipe[0],
			new PotionRecipe[0]};
	}

	static ItemType ToolType(string name, string look, ItemCategory category, GameObject prefab, int cost, float weight, GameObject effects) {
		// Every Tool starts identified, and so do water, ink, blank paper and light. Oil, sleeping
		// and the gems start unidentified.
		bool plain = category == ItemCategory.Tool || name == "water" || name == "ink" || name == "blank paper" || name == "light";
		return new ItemType {identifiedName = name, category = category, appearance = Look(look, prefab),
			mainMaterial = category == ItemCategory.Gem ? ItemMaterialType.Stone : category == ItemCategory.Scroll ? ItemMaterialType.Paper : ItemMaterialType.Glass,
			preIdentified = plain, identified = plain, frequency = 0, cost = cost, weight = weight,
			effects = effects, confusedEffects = new GameObject[0]};
	}

	// charges (or a lamp's oil) that a new one holds about
	static ItemType Charged(ItemType t, int charges) {
		t.enchantStyle = EnchantStyle.Charge;
		t.enchantmentExpect = charges;
		return t;
	}

	// A mushroom: food that grows in patches; its enchantment makes it tasty (heals, gives mana) or toxic (hurts)
	static ItemType Mushroom(string name, string look) {
		// Inside Data the name Mushroom means this method, so global:: is needed to name the
		// Mushroom type. The prefab is built once and shared by both mushrooms.
		if (!mushroom) mushroom = ItemPrefab<global::Mushroom>("Mushroom", new Vector3(0.1f, 0.1f, 0.1f));
		return new ItemType {identifiedName = name, category = ItemCategory.Food, appearance = Look(look + " mushroom", mushroom),
			mainMaterial = ItemMaterialType.FoodPlant, preIdentified = true, identified = true, multiple = 1, cost = 5, weight = 1,
			nutrition = 30, enchantStyle = EnchantStyle.Bonus, enchantmentExpect = 0, confusedEffects = new GameObject[0],
			effects = Effect<MushroomEffect>(look + "Mushroom", m => m.negativeAttack = new Attack {name = "poison", type = AttackType.Magic, damageDice = "1d4"}),
			description = "A " + look + " mushroom. Some are tasty, some are toxic."};
	}

	static ItemType StaffType(string name) {
		return new ItemType {identifiedName = name, category = ItemCategory.Weapon, appearance = Look("staff", StaffPrefab),
			mainMaterial = ItemMaterialType.Wood, preIdentified = true, identified = true, frequency = 0, cost = 50, weight = 40,
			enchantStyle = EnchantStyle.Bonus, skillRequired = Skill.Clubs, skillLevelRequired = SkillLevel.Unskilled, aiUse = ItemUse.HarmOther,
			weaponAttack = new Attack {name = "hit", animationName = "swing", type = AttackType.Weapon, damageDice = "1d6", damageDiceVsLarge = "1d6", range = 1.2f},
			confusedEffects = new GameObject[0], description = "A long wooden staff, with a setting for a gem at its head."};
	}

	// Prefabs

	static GameObject Instrument(ref GameObject prefab, string name) {
		// The ref lets each instrument keep its prefab in its own field, whistle or harp.
		if (prefab) return prefab;
		prefab = ItemPrefab<MusicalInstrument>(name, new Vector3(0.3f, 0.05f, 0.05f));
		prefab.GetComponent<MusicalInstrument>().toolSlot = ToolSlotType.MusicalInstrument;
		return prefab;
	}

	static GameObject ToolPotionPrefab { get { return toolPotion ? toolPotion : toolPotion = ItemPrefab<Potion>("ToolPotion", new Vector3(0.15f, 0.3f, 0.15f)); } }
	static GameObject LightScrollPrefab { get { return lightScroll ? lightScroll : lightScroll = ItemPrefab<Scroll>("LightScroll", new Vector3(0.3f, 0.05f, 0.2f)); } }
	static GameObject MarkerPrefab { get { return marker ? marker : marker = ItemPrefab<WritingImplement>("Marker", new Vector3(0.02f, 0.15f, 0.02f)); } }
	static GameObject GreaseCanPrefab { get { return greaseCan ? greaseCan : greaseCan = ItemPrefab<ItemModificationTool>("GreaseCan", new Vector3(0.1f, 0.15f, 0.1f)); } }

	static GameObject BlankScrollPrefab { get {
		if (blankScroll) return blankScroll;
		blankScroll = ItemPrefab<Scroll>("BlankScroll", new Vector3(0.3f, 0.05f, 0.2f));
		// The flag is set before the prefab is cached. The light scroll is built from a separate
		// prefab that does not have it.
		blankScroll.GetComponent<Scroll>().isBlank = true;
		return blankScroll;
	} }

	// A lamp: lit (the verb) it burns its oil where the room has no light of its own
	static GameObject LampPrefab { get {
		if (lamp) return lamp;
		lamp = ItemPrefab<Lamp>("Lamp", new Vector3(0.15f, 0.2f, 0.15f));
		Lamp l = lamp.GetComponent<Lamp>();
		// verb and unverb name the lamp's two actions.
		l.verb = "Light";
		l.unverb = "Snuff";
		l.toolSlot = ToolSlotType.Lamp;
		return lamp;
	} }

	// A staff: the place its gem is bound and the glow it shows when charged
	static GameObject StaffPrefab { get {
		if (staff) return staff;
		staff = ItemPrefab<Staff>("Staff", new Vector3(0.08f, 1.6f, 0.08f));
		Staff s = staff.GetComponent<Staff>();
		s.magicSchool = Skill.LightSpells;
		// The gem and the charge glow both sit 0.8 above the origin, half the staff's 1.6 height.
		s.gemPosition = Child(staff, "Gem", new Vector3(0, 0.8f, 0), Layers.Item).transform;
		s.chargeParticles = Child(staff, "Charge", new Vector3(0, 0.8f, 0), Layers.Item).AddComponent<ParticleSystem>();
		return staff;
	} }

	// An attack stone: dropped, it makes a field that strikes what comes into it
	static GameObject AttackStonePrefab { get {
		if (attackStone) return attackStone;
		attackStone = ItemPrefab<AttackStone>("AttackStone", new Vector3(0.1f, 0.1f, 0.1f));
		AttackStone a = attackStone.GetComponent<AttackStone>();
		a.fieldPrefab = Host.NewAsset("AttackField");
		a.fieldPrefab.AddComponent<MeshRenderer>().sharedMaterial = Blank();
		// The damage is a fixed 20, with no dice to roll.
		a.attack = new Attack {name = "blast", type = AttackType.Magic, damageDice = "20", effect = Effect<EffectFunctions>("AttackStoneBlast", null)};
		return attackStone;
	} }

	// A portal stone: dropped, it opens a portal to the dropped stones of the other colour
	static GameObject PortalStonePrefab(int i, string colour) {
		// Prefabs are cached per index. The colour names only the first build, so a later call
		// with the same index and another colour returns the first prefab.
		if (portalStone[i]) return portalStone[i];
		GameObject go = portalStone[i] = ItemPrefab<PortalStone>(colour + "PortalStone", new Vector3(0.1f, 0.1f, 0.1f));
		GameObject portal = Host.NewAsset(colour + "Portal");
		portal.AddComponent<MeshRenderer>().sharedMaterial = Blank();
		// DestroyAfterDelayAuto goes on the portal prefab, so every portal made from it carries
		// one.
		portal.AddComponent<DestroyAfterDelayAuto>();
		go.GetComponent<PortalStone>().portalPrefab = portal;
		return go;
	}
}

// The data set's part for using items: potions, scrolls, spellbooks, wands, a dagger, a ring and an amulet,
// each with its effect object (a GameObject holding the effect components the code has) and, where unidentified, the
// look it has until known; the places for wands, rings and amulets on the classes; the effects of eating a newt.
using System.Collections.Generic;
using UnityEngine;

public static partial class Data {

	static GameObject potion, scroll, spellbook, wand, dagger, ring, amulet, beam;

	/// <summary>
	/// Made on first use and kept. Unity's truth test on an object is false once it is destroyed,
	/// so a destroyed prefab is made again. The six getters below work the same way.
	/// </summary>
	static GameObject PotionPrefab { get { return potion ? potion : potion = ItemPrefab<Potion>("Potion", new Vector3(0.15f, 0.3f, 0.15f)); } }
	static GameObject ScrollPrefab { get { return scroll ? scroll : scroll = ItemPrefab<Scroll>("Scroll", new Vector3(0.3f, 0.05f, 0.2f)); } }
	static GameObject SpellbookPrefab { get { return spellbook ? spellbook : spellbook = ItemPrefab<Spellbook>("Spellbook", new Vector3(0.3f, 0.1f, 0.25f)); } }
	static GameObject WandPrefab { get { return wand ? wand : wand = ItemPrefab<Wand>("Wand", new Vector3(0.05f, 0.4f, 0.05f)); } }
	static GameObject DaggerPrefab { get { return dagger ? dagger : dagger = ItemPrefab<Weapon>("Dagger", new Vector3(0.05f, 0.4f, 0.05f)); } }
	static GameObject RingPrefab { get { return ring ? ring : ring = ItemPrefab<Ring>("Ring", new Vector3(0.1f, 0.1f, 0.05f)); } }
	static GameObject AmuletPrefab { get { return amulet ? amulet : amulet = ItemPrefab<Amulet>("Amulet", new Vector3(0.15f, 0.15f, 0.05f)); } }

	// The line a beam is drawn with
	static LineRenderer Beam { get {
		// The beam object and its material are made once. Every call hands back the same
		// LineRenderer, so all the beam effects share it.
		if (!beam) { beam = Host.NewAsset("Beam"); beam.AddComponent<LineRenderer>().sharedMaterial = Blank(); }
		return beam.GetComponent<LineRenderer>();
	} }

	static partial void ItemsItems(List<ItemType> items) {
		items.AddRange(new ItemType[] {
			Magic("healing", ItemCategory.Potion, "ruby", PotionPrefab, 100, 20,
				Effect<Healing>("Healing", h => { h.amountDice = "6d4"; h.overhealMaxHP = 1; h.messageYou = "You feel better."; })),
			Magic("confusion", ItemCategory.Potion, "murky", PotionPrefab, 100, 20,
				Effect<AddIntrinsicTime>("Confusion", a => { a.sickness = ""; a.confusion = "4+1d2"; })),
			Magic("identify", ItemCategory.Scroll, "FOOBIE BLETCH", ScrollPrefab, 20, 5, PlayerFunction(SelectedPlayerFunctions.Identify)),
			Magic("enchant armour", ItemCategory.Scroll, "ZELGO MER", ScrollPrefab, 80, 5,
				Effect<Enchant>("EnchantArmour", e => { e.slots = new ItemCategory[] {ItemCategory.Suit, ItemCategory.Shield}; })),
			Magic("remove curse", ItemCategory.Scroll, "ELBIB YLOH", ScrollPrefab, 80, 5, Effect<RemoveCurse>("RemoveCurse", null)),
			Magic("wishing", ItemCategory.Scroll, "THARR", ScrollPrefab, 5000, 5, PlayerFunction(SelectedPlayerFunctions.Wish)),
			Magic("magic mapping", ItemCategory.Scroll, "KERNOD WEL", ScrollPrefab, 100, 5, PlayerFunction(SelectedPlayerFunctions.RevealMap)),
			Magic("amnesia", ItemCategory.Scroll, "DUAM XNAHT", ScrollPrefab, 200, 5, PlayerFunction(SelectedPlayerFunctions.ForgetMap)),
			Magic("teleportation", ItemCategory.Scroll, "VENZAR BORGAVVE", ScrollPrefab, 100, 5, PlayerFunction(SelectedPlayerFunctions.ControlledTeleport)),
			Magic("charging", ItemCategory.Scroll, "HACKEM MUCHE", ScrollPrefab, 300, 5, PlayerFunction(SelectedPlayerFunctions.Charge)),
			Wand("striking", "oak", 150, "2d12", Effect<LightningAttack>("Striking", l => l.visualEffectPrefab = Beam)),
			Wand("create monster", "balsa", 200, "", Effect<CreateMonster>("CreateMonster", c => { c.choice1 = "newt"; c.countDice = "1"; })),
			new ItemType {identifiedName = "dagger", category = ItemCategory.Weapon, appearance = Look("dagger", DaggerPrefab),
				mainMaterial = ItemMaterialType.Iron, preIdentified = true, identified = true, frequency = 5, cost = 4, weight = 10,
				enchantStyle = EnchantStyle.Bonus, skillRequired = Skill.Knives, skillLevelRequired = SkillLevel.Unskilled, aiUse = ItemUse.HarmOther,
				weaponAttack = new Attack {name = "hit", animationName = "swing", type = AttackType.Weapon, damageDice = "1d4", damageDiceVsLarge = "1d3", range = 0.6f},
				description = "A short double-edged knife, good for throwing."},
			Magic("gain strength", ItemCategory.Ring, "granite", RingPrefab, 150, 3,
				Effect<EquipIncreaseStat>("GainStrength", e => { e.stat = StatType.STR; e.amountExtra = 1; })),
			Magic("versus poison", ItemCategory.Amulet, "oval", AmuletPrefab, 150, 20,
				Effect<AddIntrinsicCause>("VersusPoison", a => a.intrinsic = Intrinsic.PoisonResistance)),
			Spell("force bolt", "red", Skill.LightSpells, SkillLevel.Basic, "2d6",
				Effect<LightningAttack>("ForceBolt", l => l.visualEffectPrefab = Beam)),
			Spell("healing", "white", Skill.LifeSpells, SkillLevel.Basic, "",
				Effect<Healing>("HealingSpell", h => { h.amountDice = "4d4"; h.messageYou = "You feel better."; })),
			Rare(Spell("magic missile", "yellow", Skill.LightSpells, SkillLevel.Basic, "2d4", Effect<LightningAttack>("MagicMissile", l => l.visualEffectPrefab = Beam))),
			Rare(Spell("clairvoyance", "grey", Skill.LightSpells, SkillLevel.Basic, "", PlayerFunction(SelectedPlayerFunctions.RevealMap))),
			Rare(Spell("extra healing", "green", Skill.LifeSpells, SkillLevel.Skilled, "",
				Effect<Healing>("ExtraHealingSpell", h => { h.amountDice = "6d4"; h.messageYou = "You feel much better."; }))),
			Rare(Magic("blindness", ItemCategory.Potion, "milky", PotionPrefab, 150, 20,
				Effect<AddIntrinsicTime>("Blindness", a => { a.sickness = ""; a.blindness = "100+1d50"; }))),
		});
	}

	// The slots of the wand, the ring and the amulet, with the monster types so that the creature prefabs hold their body
	// parts (where a worn item is shown)
	static partial void ItemsMonsters(List<MonsterType> monsters) {
		// Only the knight and the valkyrie get these slots, and each call adds the three again.
		// Any other monster keeps its own.
		foreach (MonsterType mt in monsters)
			if (mt.name == "knight" || mt.name == "valkyrie") {
				// An array cannot grow, so the slots are copied to a list, added to and written
				// back as a new array.
				var slots = new List<EquipmentSlot>(mt.equipmentSlots);
				slots.Add(new EquipmentSlot {category = ItemCategory.Wand, bodyPart = "left hand", preposition = "in"});
				slots.Add(new EquipmentSlot {category = ItemCategory.Ring, bodyPart = "left hand", preposition = "on"});
				slots.Add(new EquipmentSlot {category = ItemCategory.Amulet, bodyPart = "neck", preposition = "around"});
				mt.equipmentSlots = slots.ToArray();
			}
	}

	static partial void ItemsSetUp(Dungeon d) {
		// Made only when the dungeon has none, so running the set-up again keeps the first one.
		if (!d.shatteredPotionPrefab) { // what is left of a broken potion: a splash of its colour
			d.shatteredPotionPrefab = Host.NewAsset("ShatteredPotion");
			Child(d.shatteredPotionPrefab, "Splash", Vector3.zero, 0).AddComponent<ParticleSystem>();
		}
		// This runs after the items are in the dungeon, so a potion added by any part of the data
		// gets the splash attack too.
		foreach (ItemType t in d.itemTypes) // every potion of the data set can be thrown and break
			if (t.category == ItemCategory.Potion) Potion(t);
		foreach (MonsterType mt in d.monsterTypes) {
			// The skills are copied and replaced as the slots are. Each call adds both schools
			// again.
			if (mt.name == "knight") { // a knight has a little of the magic of life and light, the schools of the data's spells
				var skills = new List<SkillDefinition>(mt.skills);
				skills.Add(new SkillDefinition {skill = Skill.LifeSpells, value = SkillLevel.Basic, max = SkillLevel.Expert});
				skills.Add(new SkillDefinition {skill = Skill.LightSpells, value = SkillLevel.Basic, max = SkillLevel.Expert});
				mt.skills = skills.ToArray();
			}
			// This replaces any eating effects the newt had before. With rate 1 the mana effect
			// comes with every meal.
			if (mt.name == "newt") // a newt's meat gives a little mana
				mt.eatEffects = new RatedEffect[] {new RatedEffect {rate = 1, effect = Effect<Mana>("NewtMana", m => { m.amountDice = "1d3"; m.messageYou = "You feel a mild buzz."; })}};
		}
	}

	// An unidentified magic item type: its look until known, its use's effect object
	static ItemType Magic(string name, ItemCategory category, string look, GameObject prefab, int cost, float weight, GameObject effects) {
		// Every magic type starts as paper with frequency 2, and only a ring takes a bonus
		// enchantment. Wand and Spell override these afterwards. The confused effects are an empty
		// array, not null.
		return new ItemType {identifiedName = name, category = category, appearance = Look(look, prefab), mainMaterial = ItemMaterialType.Paper,
			frequency = 2, cost = cost, weight = weight, enchantStyle = category == ItemCategory.Ring ? EnchantStyle.Bonus : EnchantStyle.None,
			effects = effects, confusedEffects = new GameObject[0]};
	}

	// Not placed by the generation (the tests wish for it)
	static ItemType Rare(ItemType t) {
		// The type stays in the list, so a wish still finds it, but with frequency 0 the
		// generation never places it.
		t.frequency = 0;
		return t;
	}

	// A potion thrown splashes what it meets with its effect, and breaks where it falls over whoever is near (AreaOfEffect);
	// its liquid (Contents0) gives the splash its colour
	static void Potion(ItemType t) {
		// An attack already set is kept. The splash carries the potion's own effect object, so
		// drinking it and being splashed by it do the same thing.
		if (t.weaponAttack == null)
			t.weaponAttack = new Attack {name = "splash", animationName = "swing", type = AttackType.Magic, damageDice = "", range = 1, effect = t.effects};
		GameObject go = t.appearance.prefab;
		// A prefab shared by several potion types gets only one Contents0, because the check runs
		// before every addition.
		if (go && !go.transform.Find("Contents0"))
			Child(go, "Contents0", Vector3.zero, go.layer).AddComponent<MeshRenderer>().sharedMaterial = Blank();
	}

	static ItemType Wand(string name, string look, int cost, string dice, GameObject effects) {
		// Magic's paper and no-enchantment defaults are overwritten here. An empty dice string, as
		// create monster uses, gives the zap no damage.
		ItemType t = Magic(name, ItemCategory.Wand, look, WandPrefab, cost, 7, effects);
		t.mainMaterial = ItemMaterialType.Wood;
		t.enchantStyle = EnchantStyle.Charge;
		t.enchantmentExpect = 5;
		t.maxRecharges = 1;
		t.weaponAttack = new Attack {name = "zap", animationName = "zapself", type = AttackType.Magic, damageDice = dice, range = 8};
		return t;
	}

	// A spellbook; the spell it teaches is cast with the book's type: its effects, its weapon attack and the skill
	static ItemType Spell(string name, string look, Skill school, SkillLevel level, string dice, GameObject effects) {
		// The cost follows the level's integer value. A level numbered 2 costs 100 * 2 = 200.
		ItemType t = Magic(name, ItemCategory.Spellbook, look, SpellbookPrefab, 100 * (int)level, 50, effects);
		t.enchantStyle = EnchantStyle.Charge;
		t.enchantmentExpect = 3;
		t.skillRequired = school;
		t.skillLevelRequired = level;
		// A spell with no damage dice is one the AI uses to help; any other spell it uses to harm.
		t.aiUse = string.IsNullOrEmpty(dice) ? ItemUse.HelpOther : ItemUse.HarmOther;
		t.weaponAttack = new Attack {name = "bolt", animationName = "zapself", type = AttackType.Magic, damageDice = dice, range = 8};
		return t;
	}

	static GameObject PlayerFunction(SelectedPlayerFunctions f) {
		// The effect object is named after the enum value, so each player function gets its own
		// object.
		return Effect<DoPlayerFunction>(f.ToString(), p => p.playerFunction = f);
	}

	// An effect object: a GameObject holding one effect component, set as given. It is an active object of the level
	// (the scene held them), as EffectInput.Activate wants, and effects that run over time (coroutines) need.
	static GameObject Effect<T>(string name, System.Action<T> set) where T : Component {
		// The component is set before Scenes.Fill places the object in the level. A null setter,
		// as remove curse passes, leaves the component as added.
		GameObject go = new GameObject(name);
		T c = go.AddComponent<T>();
		if (set != null) set(c);
		Scenes.Fill(go);
		return go;
	}
}

// The dungeon's people: the shop with its keeper and goods, the leprechaun that begs for its life, Waz the
// Guild's gatekeeper, and the monsters whose AI calls on the player by name (AIHints.peacefulPlayerFunction and
// playerInteractFunction).
using System.Collections.Generic;
using UnityEngine;

public static partial class Data {

	static partial void PeopleMonsters(List<MonsterType> monsters) {
		monsters.AddRange(new MonsterType[] {
			// Hides as a web, peaceful until touched (TouchSpiderWeb)
			new MonsterType {
				// Each Stats string gives one stat's dice: "2d4+8" rolls 10 to 16, and "1d3" rolls
				// 1 to 3.
				name = "giant spider", description = "A spider the size of a dog, that waits in its web for something to blunder in.",
				race = Race.Arachnid, xSize = 0.8f, ySize = 0.5f, zSize = 0.8f, difficulty = 4, frequency = 2, level = 5, statBasis = StatBasis.Animal,
				stats = Stats("2d4+8", "2d4+10", "2d4+6", "1d3", "2d4+4", "1d4"),
				hitPointsBase = 8,
				attacks = new Attack[] {new Attack {name = "bite", animationName = "bite", type = AttackType.Bodily, damageDice = "2d4", range = 0.8f}},
				meatSize = 0.4f, equipmentSlots = new EquipmentSlot[0],
				ai = new AIHints {startPeacefulRate = 1, startSleepingRate = 0, hideAs = "spider web", peacefulPlayerFunction = "TouchSpiderWeb"}},
			// Peaceful, wanders about (WanderAroundPeacefully)
			new MonsterType {
				name = "gnome", description = "A small bearded miner, who goes about his business.",
				race = Race.Gnome, xSize = 0.6f, ySize = 1f, zSize = 0.5f, difficulty = 2, frequency = 3, level = 2, statBasis = StatBasis.Human,
				stats = Stats("2d4+4", "2d4+6", "2d4+6", "2d4+6", "2d4+6", "2d4+4"),
				hitPointsBase = 4,
				attacks = new Attack[] {WeaponAttack()}, equipmentSlots = HumanSlots(), doorBypassType = DoorBypass.Open, meatSize = 0.5f,
				ai = new AIHints {startPeacefulRate = 1, startSleepingRate = 0, peacefulPlayerFunction = "WanderAroundPeacefully"}},
			// Keeps the player away from Fort Ludios (DemandRetreat)
			new MonsterType {
				name = "soldier", description = "A soldier of Fort Ludios on guard, who does not like visitors.",
				race = Race.Human, ySize = 1.8f, difficulty = 6, frequency = 1, level = 6, statBasis = StatBasis.Human,
				stats = Stats("2d4+10", "2d4+8", "2d4+10", "2d4+4", "2d4+6", "2d4+4"),
				hitPointsBase = 12, branch = Branch.FortLudios,
				attacks = new Attack[] {WeaponAttack()}, equipmentSlots = HumanSlots(), doorBypassType = DoorBypass.Open,
				initialInventory = Kit("longsword"), meatSize = 1,
				ai = new AIHints {startPeacefulRate = 1, startSleepingRate = 0, peacefulPlayerFunction = "DemandRetreat"}},
			// The king of the mines' gnomes, who talks to the player (DoGnomeKing)
			new MonsterType {
				name = "gnome king", description = "The king of the gnomes of the mines, old and shrewd.",
				race = Race.Gnome, xSize = 0.7f, ySize = 1.1f, zSize = 0.6f, difficulty = 5, frequency = 0, maxGenerated = 1, level = 5,
				statBasis = StatBasis.Human, stats = Stats("2d4+6", "2d4+6", "2d4+8", "2d4+8", "2d4+8", "2d4+8"),
				hitPointsBase = 10, branch = Branch.GnomishMines,
				attacks = new Attack[] {WeaponAttack()}, equipmentSlots = HumanSlots(), doorBypassType = DoorBypass.Open, meatSize = 0.5f,
				initialInventory = Kit("wine cellar key"),
				ai = new AIHints {startPeacefulRate = 1, startSleepingRate = 0, playerInteractFunction = "DoGnomeKing"}},
			// The leprechauns' king, who remembers who spared his people (DoLeprechaunKing, HelpLostLeprechaun)
			new MonsterType {
				name = "leprechaun king", description = "The king of the leprechauns, in a green hat with a golden buckle.",
				race = Race.Leprechaun, xSize = 0.6f, ySize = 0.9f, zSize = 0.5f, difficulty = 5, frequency = 0, maxGenerated = 1, level = 5,
				statBasis = StatBasis.Human, stats = Stats("2d4+4", "2d4+10", "2d4+6", "2d4+8", "2d4+6", "2d4+10"),
				hitPointsBase = 8,
				attacks = new Attack[] {WeaponAttack()}, equipmentSlots = HumanSlots(), meatSize = 0.4f,
				ai = new AIHints {startPeacefulRate = 1, startSleepingRate = 0, peacefulPlayerFunction = "DoLeprechaunKing"}},
			// Begs for its life when beaten (its attack carries BegForLife)
			new MonsterType {
				name = "leprechaun", description = "A little man in green, quick, greedy and a coward.",
				race = Race.Leprechaun, xSize = 0.5f, ySize = 0.8f, zSize = 0.4f, difficulty = 3, frequency = 2, level = 3, statBasis = StatBasis.Human,
				stats = Stats("2d4+2", "2d4+10", "2d4+8", "2d4+6", "2d4+6", "2d4+8"),
				hitPointsBase = 10,
				attacks = new Attack[] {new Attack {name = "hit", animationName = "swing", type = AttackType.Bodily, damageDice = "1d2", range = 0.8f,
					effect = HonestBeggar()}},
				equipmentSlots = new EquipmentSlot[0], meatSize = 0.4f, ai = new AIHints {startSleepingRate = 0}},
			// Keeps a shop (Shop.shopKeeperCreature), and defends it
			new MonsterType {
				name = "shopkeeper", description = "A shopkeeper, shrewd in trade and deadly to thieves.",
				race = Race.Human, ySize = 1.8f, difficulty = 12, frequency = 0, level = 12, statBasis = StatBasis.Human,
				stats = Stats("2d4+12", "2d4+10", "2d4+12", "2d4+10", "2d4+10", "2d4+10"),
				hitPointsBase = 40, branch = Branch.None,
				attacks = new Attack[] {WeaponAttack()}, equipmentSlots = HumanSlots(), doorBypassType = DoorBypass.Open,
				initialInventory = Kit("longsword"), meatSize = 1,
				ai = new AIHints {startSleepingRate = 0, stayInRoom = true}},
			// The Hackers Guild's gatekeeper (Player.waz)
			new MonsterType {
				name = "Waz", description = "Waz, gatekeeper of the Hackers Guild, who lets only members pass.",
				race = Race.Human, ySize = 1.8f, difficulty = 10, frequency = 0, maxGenerated = 1, level = 10, statBasis = StatBasis.Human,
				stats = Stats("2d4+12", "2d4+12", "2d4+12", "2d4+12", "2d4+12", "2d4+12"),
				hitPointsBase = 40, branch = Branch.None,
				attacks = new Attack[] {WeaponAttack()}, equipmentSlots = HumanSlots(), doorBypassType = DoorBypass.Open,
				initialInventory = Kit("longsword"), meatSize = 1,
				ai = new AIHints {startPeacefulRate = 1, startSleepingRate = 0}},
		});
	}

	static partial void PeopleItems(List<ItemType> items) {
		// Each coin is worth 1 and weighs 0.01, so 1000 coins come to a weight of 10.
		items.AddRange(new ItemType[] {
			new ItemType {identifiedName = "coin", category = ItemCategory.Coin, appearance = Look("gold coin", CoinsPrefab),
				mainMaterial = ItemMaterialType.Gold, preIdentified = true, identified = true, multiple = 1, cost = 1, weight = 0.01f,
				description = "Gold coins, the money of the dungeon."},
			new ItemType {identifiedName = "large chest", category = ItemCategory.Container, appearance = Look("large chest", ChestPrefab),
				mainMaterial = ItemMaterialType.Wood, preIdentified = true, identified = true, cost = 16, weight = 350,
				description = "A big wooden box with a lid."},
		});
	}

	static GameObject coins, shop;

	// The shop's walls (Shop, placed as special walls by the generation): 3 wall segments (12 units) wide, with the shelves' places
	// at the back (ShopItemPlace), the keeper's place near the door on the right and the chest beside it.
	static GameObject ShopPrefab { get {
		// This is built on first use and then returned as is. Unity's null check is false for a
		// destroyed asset, so in that case it is built again.
		if (shop) return shop;
		shop = Host.NewAsset("GeneralStore");
		Shop s = shop.AddComponent<Shop>();
		s.sell = new ItemCategory[] {ItemCategory.Weapon, ItemCategory.Suit, ItemCategory.Food};
		// The stock count is rolled from 1d2+3, so a shop has 4 or 5 items.
		s.sellCountDice = "1d2+3";
		s.services = new Shop.ShopService[] {Shop.ShopService.Identify, Shop.ShopService.Blessing, Shop.ShopService.WeaponAppraisal};
		// The keeper at x 9.5 and the chest at 10.5 lie past the last shelf at 7.5 and inside the
		// shop's 12-unit width.
		s.shopKeeperStartPosition = new Vector3(9.5f, 0, 1);
		s.chestLocation = new Vector3(10.5f, 0, 2.6f);
		// There is one keeper name per line, and the final newline ends the last name.
		s.shopKeeperNames = new TextAsset("Asidonhopo\nManlobbi\nIzchak\nNjezjin\n");
		// Shelf1 to Shelf4 stand 2 units apart along the back at z 2.6, at x 1.5, 3.5, 5.5 and
		// 7.5.
		for (int i = 0; i < 4; i++)
			Child(shop, "Shelf" + (i + 1), new Vector3(1.5f + 2 * i, 0.2f, 2.6f), 0).AddComponent<ShopItemPlace>();
		Scenes.Fill(shop);
		return shop;
	} }

	// Coins: a heap shown by the child named for its size (Coins.UpdateVisual), and the particles of falling coins
	static GameObject CoinsPrefab { get {
		// Same made-once rule as ShopPrefab.
		if (coins) return coins;
		coins = Host.NewAsset("Coins");
		coins.layer = Layers.Item;
		coins.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.05f, 0.2f);
		coins.AddComponent<Rigidbody>();
		// Each child's name is a heap size, rising from 1 to 3000 coins. The heap is shown by
		// these names, so they must stay the sizes.
		foreach (string heap in new string[] {"1", "3", "5", "10", "30", "100", "300", "1000", "3000"})
			Child(coins, heap, Vector3.zero, Layers.Item).AddComponent<MeshRenderer>().sharedMaterial = Blank();
		Child(coins, "Falling", Vector3.zero, Layers.Item).AddComponent<ParticleEmitter>();
		coins.AddComponent<Coins>();
		Scenes.Fill(coins);
		return coins;
	} }

	static partial void PeopleSetUp(Dungeon d) {
		// widthInWalls of 3 must stay in step with ShopPrefab, whose places are laid out over 3
		// segments of 4 units.
		AddSpecialWalls(d, Branch.Main, new SpecialWallsInfo {prefab = ShopPrefab, widthInWalls = 3, frequency = 12, wantCreatures = false, wantItems = false,
			mapLabel = "Shop", music = "shop"});
	}

	// The leprechaun's BegForLife: it keeps its word (honesty 1), so mercy brings its pot of gold
	static GameObject HonestBeggar() {
		GameObject go = EffectObject<BegForLife>("BegForLife");
		// The honesty is set on the one effect asset this type's attack holds, so every
		// leprechaun's hit carries the same value.
		go.GetComponent<BegForLife>().honesty = 1;
		return go;
	}

	// An effect object: a GameObject holding the effect's component
	static GameObject EffectObject<T>(string name) where T : Component {
		// Each call makes a new asset and nothing here caches it, so a caller that wants one copy
		// keeps the result itself.
		GameObject go = Host.NewAsset(name);
		go.AddComponent<T>();
		Scenes.Fill(go);
		return go;
	}

}

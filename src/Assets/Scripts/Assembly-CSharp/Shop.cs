/*
 * Runs a shop room. It stocks display spots and a chest with generated goods, spawns a shopkeeper,
 * prices items in both directions, sells services, and settles accounts when the player leaves.
 * Init resolves type names and shuffles the display spots, then FirstEnabled builds the chest, the
 * keeper and the stock, marking each generated item's shopOwner as this shop when a keeper
 * creature is named. Buying and selling go through Price, SellFlagged, BuyFlagged and
 * ChargePlayer, which move coins and keep a running balance in storeCredit: positive values are
 * credit and negative values are debt. PlayerExit checks what the player carries on leaving and
 * either takes payment, accepts a return or hands the goods to Steal. Service pricing and filters
 * read the static ShopServiceInfo.currentShop, which DoServices and ProvideService set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class Shop : SpecialWalls
{
	/// <summary>
	/// Each value is cast to int to index allServices, so the order of this enum must match the
	/// order of entries built in the static constructor.
	/// </summary>
	[Serializable]
	public enum ShopService
	{
		Blessing,
		Protection,
		WeaponAppraisal,
		BakePie,
		Identify,
		ReforgeWeapon,
		ReforgeArmour,
		TailorMagical,
		ArmourAppraisal,
		ItemAppraisal,
		Rustproofing,
		Fireproofing
	}

	/// <summary>
	/// Tells ProvideService how to ask for items: None opens no picker, Single picks one filtered
	/// item, and MultipleWithCounts flags several items in the player's inventory.
	/// </summary>
	[Serializable]
	public enum ShopServiceSelectionType
	{
		None,
		Single,
		MultipleWithCounts
	}

	/// <summary>
	/// Predicate that decides which inventory items a service offers for selection.
	/// </summary>
	public delegate bool Filter(Item it);

	/// <summary>
	/// One service's menu label, the prompt shown while selecting, its base cost, its selection
	/// style and its item filter.
	/// </summary>
	[Serializable]
	public class ShopServiceInfo
	{
		public string label;

		public Texture icon;

		public string action;

		public ShopServiceSelectionType selection;

		public Filter filter;

		/// <summary>
		/// Base price before charisma and commerce scaling; it is only read through Cost.
		/// </summary>
		private int cost;

		/// <summary>
		/// Shop whose prices and identify rules apply. Cost and IsIdentifableByShop dereference it,
		/// so it must be set before either of them runs.
		/// </summary>
		[NonSerialized]
		public static Shop currentShop;

		public ShopServiceInfo(string l, string a, int c, Filter f, ShopServiceSelectionType s)
		{
			label = l;
			action = a;
			selection = s;
			cost = c;
			filter = f;
		}

		/// <summary>
		/// A filter without an explicit selection style means a single item is picked.
		/// </summary>
		public ShopServiceInfo(string l, string a, int c, Filter f)
		{
			label = l;
			action = a;
			selection = ShopServiceSelectionType.Single;
			cost = c;
			filter = f;
		}

		/// <summary>
		/// No filter is given, so the selection is None and ProvideService goes straight to the
		/// service.
		/// </summary>
		public ShopServiceInfo(string l, string a, int c)
		{
			label = l;
			action = a;
			selection = ShopServiceSelectionType.None;
			cost = c;
		}

		/// <summary>
		/// Scales the base cost by customer favour plus 0.6 and by the commerce multiplier, then
		/// snaps the result to a step that grows with the price: 100 above 500, 25 above 100, 10
		/// above 50, otherwise rounding up to a multiple of 5. With charisma 10 (favour 0.5) and a
		/// multiplier of 1, a 100-coin blessing gives 110, and round(4.4) × 25 = 100.
		/// </summary>
		public virtual int Cost()
		{
			float num = (currentShop.CustomerFavourAdjustment() + 0.6f) * (float)cost * Dungeon.commerceServicePriceMultiplier[(int)Player.commerce.Value()];
			if (num > 500f)
			{
				return Mathf.RoundToInt(num / 100f) * 100;
			}
			if (num > 100f)
			{
				return Mathf.RoundToInt(num / 25f) * 25;
			}
			if (num > 50f)
			{
				return Mathf.RoundToInt(num / 10f) * 10;
			}
			return Mathf.CeilToInt(num / 5f) * 5;
		}
	}

	/// <summary>
	/// Created in FirstEnabled or restored in Deserialize. When it is missing or dead, OwnsItem is
	/// false and ChargePlayer turns charges into debt instead of taking coins.
	/// </summary>
	[NonSerialized]
	public Creature shopKeeper;

	/// <summary>
	/// Holds the keeper's cash or bought goods. It is set to null when stolen, after which WillBuy
	/// refuses anything the shop doesn't already own.
	/// </summary>
	private Container chest;

	[NonSerialized]
	public int storeCredit;

	[NonSerialized]
	public CustomerStatus customerStatus;

	/// <summary>
	/// Given in this object's local space and converted with TransformPoint when the keeper is
	/// placed and when gizmos are drawn.
	/// </summary>
	public Vector3 shopKeeperStartPosition;

	public Vector3 shopKeeperFaceDirection;

	public string shopKeeperPeacefulAnimation;

	public TextAsset shopKeeperFirstNames;

	public TextAsset shopKeeperNames;

	public bool shopKeeperNameRandomized;

	public bool shopKeeperUnwield;

	/// <summary>
	/// When false, Update teleports a hostile keeper back into the room, and the starting cash goes
	/// into the chest if there is one.
	/// </summary>
	public bool shopKeeperInHall;

	public int shopKeeperCash;

	public string messageHappy;

	public string messageNormal;

	public string description;

	public ItemCategory[] sell;

	public string[] sellItemTypes;

	/// <summary>
	/// Dice expression rolled in FirstEnabled for how many items to try to generate; the default
	/// 2d4+6 gives 8 to 14.
	/// </summary>
	public string sellCountDice;

	public bool identifyUniqueItemEnchantment;

	/// <summary>
	/// Per-item probability, from 0 to 1, that a generated item's enchantment starts known.
	/// </summary>
	public float identifyEnchantmentRate;

	public int extraEnchantment;

	public bool forceNonCursed;

	/// <summary>
	/// Type names resolved in Init. These types are refused by WillBuy and CanIdentify and are
	/// never generated as stock.
	/// </summary>
	public string[] forbiddenToBuyOrSell;

	public string[] alsoNotGenerated;

	public ShopBuyType buy;

	/// <summary>
	/// Multiplier on the shop's price for items outside its trade; sellUnsoldRate plays the same
	/// role when the shop sells such goods that it owns.
	/// </summary>
	public float buyUnsoldRate;

	public float sellUnsoldRate;

	public bool isSecure;

	public string chestType;

	public Vector3 chestLocation;

	public string shopKeeperCreature;

	private ItemType[] forbiddenToBuyOrSellItemTypes;

	/// <summary>
	/// Filled in Init from alsoNotGenerated plus every forbidden type, and checked when stock is
	/// rolled.
	/// </summary>
	private ItemType[] notGeneratedItemTypes;

	/// <summary>
	/// Resolved from shopKeeperCreature in Init and used in FirstEnabled to spawn the keeper.
	/// </summary>
	private MonsterType mt;

	/// <summary>
	/// Display spots found among the children. A spot's lastItemPlaced counts as occupied only
	/// while that item is still owned by this shop.
	/// </summary>
	private ShopItemPlace[] places;

	public ShopService[] services;

	/// <summary>
	/// True only while PlayerExit waits for open UI to close; if the shop is disabled during that
	/// wait, OnDisable settles any carried goods as theft.
	/// </summary>
	private bool sneakyTheft;

	[NonSerialized]
	public static ShopServiceInfo[] allServices;

	/// <summary>
	/// Defaults describe a general store whose keeper starts unarmed in the hall with 500 coins and
	/// sells 8 to 14 non-cursed items.
	/// </summary>
	public Shop()
	{
		customerStatus = CustomerStatus.Unmet;
		shopKeeperFaceDirection = new Vector3(0f, 0f, -1f);
		shopKeeperPeacefulAnimation = "idlepeaceful";
		shopKeeperUnwield = true;
		shopKeeperInHall = true;
		shopKeeperCash = 500;
		messageHappy = "Thank you, please come again.";
		messageNormal = "Farewell, please come again.";
		description = "General Store";
		sellCountDice = "2d4+6";
		identifyEnchantmentRate = 0.05f;
		forceNonCursed = true;
		buy = ShopBuyType.Anything;
		buyUnsoldRate = 0.5f;
		sellUnsoldRate = 0.9f;
		chestType = "large chest";
		shopKeeperCreature = "shopkeeper";
	}

	/// <summary>
	/// Each entry's position is the ShopService value that selects it, since lookups cast the enum
	/// to int.
	/// </summary>
	static Shop()
	{
		allServices = new ShopServiceInfo[12]
		{
			new ShopServiceInfo("Blessing", "Bless", 100, Blessable, ShopServiceSelectionType.MultipleWithCounts),
			new ShopServiceInfo("Prayer of Protection", "Pray", 500),
			new ShopServiceInfo("Weapon appraisal", "Appraise Weapon", 50, IsWeapon),
			new ShopServiceInfo("Bake me a pie", "Pie Ingredient", 100, IsPieIngredient),
			new ShopServiceInfo("Identify an item", "Item to Identify", 200, IsIdentifableByShop),
			new ShopServiceInfo("Forge a mighty weapon", "Weapon to reforge", 4000, IsWeaponButNotStaffOrArrow),
			new ShopServiceInfo("Forge a powerful suit of armour", "Armour to reforge", 5000, IsSuit),
			new ShopServiceInfo("Tailor a powerful robe", "Robe to reforge", 3000, IsRobe),
			new ShopServiceInfo("Armour appraisal", "Appraise Armour", 100, IsIdentifableArmour),
			new ShopServiceInfo("Identify an item", "Item to Identify", 250, IsIdentifableByShop),
			new ShopServiceInfo("Rustproof an item", "Rustproof Weapon or Armour", 500, IsRustproofableAW),
			new ShopServiceInfo("Fireproof cloth", "Fireproof", 500, IsFireproofableC)
		};
	}

	/// <summary>
	/// The boolean test on shopKeeper fails for a missing keeper before IsAlive is called.
	/// </summary>
	public virtual bool ShopKeeperAlive()
	{
		return (bool)shopKeeper && shopKeeper.IsAlive();
	}

	// Alive and in the shop's room, minding the shop
	public virtual bool ShopKeeperPresent()
	{
		return ShopKeeperAlive() && shopKeeper.CurrentRoom() == room;
	}

	/// <summary>
	/// Light green with no keeper, reddish when the keeper is hostile, bright green when a peaceful
	/// keeper holds credit for the player, else the base colour.
	/// </summary>
	public override Color MapColor()
	{
		if ((bool)shopKeeper)
		{
			if (!shopKeeper.peace.Off())
			{
				if (storeCredit <= 0)
				{
					return base.MapColor();
				}
				return new Color(0f, 1f, 0f);
			}
			return new Color(1f, 0.3f, 0.3f);
		}
		return new Color(0.5f, 1f, 0.5f);
	}

	public override string Label()
	{
		return description;
	}

	/// <summary>
	/// Each display spot's last item is saved under its index, so loading relies on places being in
	/// the same order.
	/// </summary>
	public override void SerializeTo(TextTree t)
	{
		t.Add("shopKeeper", shopKeeper);
		t.Add("chest", chest);
		t.Add("storeCredit", storeCredit);
		t.Add("customerStatus", (int)customerStatus, 0);
		TextTree textTree = t.Add("places");
		for (int i = 0; i < places.Length; i++)
		{
			textTree.Add(i.ToString(), places[i].lastItemPlaced);
		}
	}

	/// <summary>
	/// Needs places already filled, because the loop reads its length and writes lastItemPlaced by
	/// index. A restored keeper is linked back to this shop.
	/// </summary>
	public override void Deserialize(TextTree t)
	{
		shopKeeper = t.GetCreature("shopKeeper");
		if ((bool)shopKeeper)
		{
			shopKeeper.specialWalls = this;
		}
		chest = t.GetItem("chest") as Container;
		storeCredit = t.GetInt("storeCredit");
		customerStatus = (CustomerStatus)t.GetInt("customerStatus", 0);
		TextTree textTree = t.Subtree("places");
		for (int i = 0; i < places.Length; i++)
		{
			places[i].lastItemPlaced = textTree.GetItem(i.ToString());
		}
	}

	/// <summary>
	/// Accepts cursed items, uncursed items and items whose blessed or cursed state is unknown, so
	/// only items known to be blessed are refused.
	/// </summary>
	public static bool Blessable(Item it)
	{
		bool flag = it.buc == BUC.Cursed;
		if (!flag)
		{
			flag = it.buc == BUC.Uncursed;
		}
		if (!flag)
		{
			flag = !it.bucKnown;
		}
		return flag;
	}

	public static bool IsWeapon(Item it)
	{
		return it.type.category == ItemCategory.Weapon;
	}

	/// <summary>
	/// A weapon that is neither a projectile nor a Staff; reforging and CompoundBonusValue both use
	/// it.
	/// </summary>
	public static bool IsWeaponButNotStaffOrArrow(Item it)
	{
		bool flag = it.type.category == ItemCategory.Weapon;
		if (flag)
		{
			flag = !it.IsProjectile();
		}
		if (flag)
		{
			flag = !(it as Staff);
		}
		return flag;
	}

	/// <summary>
	/// Armour or a weapon that can also rust.
	/// </summary>
	public static bool IsRustproofableAW(Item it)
	{
		bool flag = it.type.IsArmour();
		if (!flag)
		{
			flag = it.type.category == ItemCategory.Weapon;
		}
		if (flag)
		{
			flag = it.CanRust();
		}
		return flag;
	}

	public static bool IsFireproofableA(Item it)
	{
		bool flag = it.type.IsArmour();
		if (flag)
		{
			flag = it.CanBurn();
		}
		return flag;
	}

	/// <summary>
	/// Any burnable item whose main material is cloth.
	/// </summary>
	public static bool IsFireproofableC(Item it)
	{
		bool flag = it.CanBurn();
		if (flag)
		{
			flag = it.type.mainMaterial == ItemMaterialType.Cloth;
		}
		return flag;
	}

	/// <summary>
	/// Armour that also passes the shop's identify test.
	/// </summary>
	public static bool IsIdentifableArmour(Item it)
	{
		bool flag = it.type.IsArmour();
		if (flag)
		{
			flag = IsIdentifableByShop(it);
		}
		return flag;
	}

	public static bool IsRing(Item it)
	{
		return it.type.category == ItemCategory.Ring;
	}

	/// <summary>
	/// Unique amulets are refused, so they can't be bound to armour or robes.
	/// </summary>
	public static bool IsAmulet(Item it)
	{
		bool flag = it.type.category == ItemCategory.Amulet;
		if (flag)
		{
			flag = !it.type.unique;
		}
		return flag;
	}

	public static bool IsSuit(Item it)
	{
		return it.type.category == ItemCategory.Suit;
	}

	public static bool IsRobe(Item it)
	{
		return it.type.category == ItemCategory.Robe;
	}

	/// <summary>
	/// Food that isn't already a pie and whose appearance name doesn't end in bread or cheese.
	/// </summary>
	public static bool IsPieIngredient(Item it)
	{
		bool flag = it.type.category == ItemCategory.Food;
		if (flag)
		{
			flag = it.type.identifiedName != "pie";
		}
		if (flag)
		{
			flag = !it.type.appearance.name.EndsWith("bread");
		}
		if (flag)
		{
			flag = !it.type.appearance.name.EndsWith("cheese");
		}
		return flag;
	}

	/// <summary>
	/// Passes when the type is unidentified or, for an identified type, when the enchantment is
	/// unknown; in either case the current shop must be able to identify the item.
	/// </summary>
	public static bool IsIdentifableByShop(Item it)
	{
		bool flag = !it.type.identified;
		if (!flag)
		{
			flag = !it.enchantmentKnown;
		}
		if (flag)
		{
			flag = ShopServiceInfo.currentShop.CanIdentify(it);
		}
		return flag;
	}

	/// <summary>
	/// Extra value by category for an item that already has a compounded item: 3000 for suits, 2000
	/// for weapons other than projectiles and staves, 1500 for robes, and 0 otherwise.
	/// </summary>
	public static float CompoundBonusValue(Item item)
	{
		if ((bool)item.compoundedItem)
		{
			if (IsSuit(item))
			{
				return 3000f;
			}
			if (IsWeaponButNotStaffOrArrow(item))
			{
				return 2000f;
			}
			if (IsRobe(item))
			{
				return 1500f;
			}
		}
		return 0f;
	}

	public override bool IsSecure()
	{
		return isSecure;
	}

	/// <summary>
	/// Collects display spots, including inactive ones, and shuffles them with the room's random
	/// source, so which spots receive goods first varies by room.
	/// </summary>
	public override void Init()
	{
		places = GetComponentsInChildren<ShopItemPlace>(true);
		UtilCS.Shuffle(places, room.rnd);
		for (int i = 0; i < places.Length; i++)
		{
			places[i].itemTypes = new ItemType[0];
			int j = 0;
			string[] typeNames = places[i].itemTypeNames;
			for (int typeNameCount = typeNames.Length; j < typeNameCount; j++)
			{
				// Names that resolve to null are skipped, so a spot keeps its categories even when
				// none of its type names resolve.
				ItemType[] namedTypes = Dungeon.ItemTypesNamed(typeNames[j]);
				if (namedTypes != null)
				{
					places[i].itemTypes = (ItemType[])RuntimeServices.AddArrays(typeof(ItemType), (Array)places[i].itemTypes, (Array)namedTypes);
				}
			}
		}
		forbiddenToBuyOrSellItemTypes = new ItemType[0];
		int k = 0;
		string[] forbiddenNames = forbiddenToBuyOrSell;
		for (int forbiddenCount = forbiddenNames.Length; k < forbiddenCount; k++)
		{
			forbiddenToBuyOrSellItemTypes = (ItemType[])RuntimeServices.AddArrays(typeof(ItemType), (Array)forbiddenToBuyOrSellItemTypes, (Array)Dungeon.ItemTypesNamed(forbiddenNames[k]));
		}
		notGeneratedItemTypes = new ItemType[0];
		int l = 0;
		string[] notGeneratedNames = alsoNotGenerated;
		for (int notGeneratedCount = notGeneratedNames.Length; l < notGeneratedCount; l++)
		{
			notGeneratedItemTypes = (ItemType[])RuntimeServices.AddArrays(typeof(ItemType), (Array)notGeneratedItemTypes, (Array)Dungeon.ItemTypesNamed(notGeneratedNames[l]));
		}
		// Forbidden types join the not-generated list, so stocking never rolls a type the shop
		// won't trade.
		notGeneratedItemTypes = (ItemType[])RuntimeServices.AddArrays(typeof(ItemType), (Array)notGeneratedItemTypes, (Array)forbiddenToBuyOrSellItemTypes);
		if (mt == null && !string.IsNullOrEmpty(shopKeeperCreature))
		{
			mt = Dungeon.MonsterTypeNamed(shopKeeperCreature);
		}
	}

	/// <summary>
	/// Coroutine that charges for and performs one service. The price is computed once on entry and
	/// charged only after the work succeeds; early exits cost nothing.
	/// </summary>
	public virtual IEnumerator ProvideService(ShopService ss)
	{
		ShopServiceInfo.currentShop = this;
		ShopServiceInfo service = allServices[(int)ss];
		int cost = service.Cost();
		// Store credit counts toward affordability, so debt lowers what the player can spend.
		if (cost > Player.creature.inventory.TotalCoins() + storeCredit)
		{
			UI.DoQuickMessage("\"You cannot afford that, sorry.\"");
			yield break;
		}
		YieldInstruction wait;
		// If the picker returns no wait, selection is skipped; each branch below then finds
		// UI.inventorySelectedItem empty and reports that nothing fits.
		if (service.selection == ShopServiceSelectionType.Single)
		{
			wait = UI.DoInventorySelectOneFiltered(Player.creature.inventory, service.action, new CompilerGenerated.ItemFilterCallback(service.filter));
			if (wait != null)
			{
				yield return wait;
				if (!UI.inventorySelectedItem)
				{
					yield break;
				}
			}
		}
		else if (service.selection == ShopServiceSelectionType.MultipleWithCounts)
		{
			// messageAnswer is 0 before the picker and 1 only after a picker ran, and the Blessing
			// branch reads 0 as having nothing to bless.
			UI.messageAnswer = 0;
			wait = UI.DoInventorySelectMultipleFiltered(Player.creature.inventory, service.action, "Bless", (it, args) => service.filter(it));
			if (wait != null)
			{
				yield return wait;
				UI.messageAnswer = 1;
			}
		}
		if (ss == ShopService.Blessing)
		{
			if (UI.messageAnswer == 0)
			{
				UI.DoMessage(shopKeeper.characterName, "\"Sorry, you have nothing I can bless.\"");
				yield break;
			}
			// Each flagged item costs the full service price. The loop stops as soon as coins plus
			// credit fall below that price, leaving the remaining items unblessed.
			Item[] tobless = Player.creature.inventory.FlaggedItems();
			foreach (Item thisItem in tobless)
			{
				if (cost > Player.creature.inventory.TotalCoins() + storeCredit)
				{
					break;
				}
				if (!thisItem.Bless())
				{
					thisItem.bucKnown = true;
					UI.DoQuickMessage(thisItem.LabelThe() + " glows golden.");
				}
				ChargePlayer(cost);
			}
		}
		else if (ss == ShopService.Protection)
		{
			if (Player.creature.protection.On())
			{
				UI.DoQuickMessage("You feel your protection will endure longer.");
			}
			// Adds 3600 to the protection's time, whether or not protection was already on.
			Player.creature.protection.AddTime(3600f);
			ChargePlayer(cost);
		}
		else if (ss == ShopService.WeaponAppraisal)
		{
			if (!UI.inventorySelectedItem)
			{
				UI.DoMessage(shopKeeper.characterName, "\"You have no weapons!\"");
				yield break;
			}
			string app = UI.inventorySelectedItem.AppraisalOfWeapon();
			UI.DoMessage(shopKeeper.characterName, UI.Quote(app));
			ChargePlayer(cost);
		}
		else if (ss == ShopService.ArmourAppraisal)
		{
			if (!UI.inventorySelectedItem)
			{
				UI.DoMessage(shopKeeper.characterName, "\"You have no armour!\"");
				yield break;
			}
			// The label is compared before and after identifying, so a change of name is announced
			// ahead of the appraisal text.
			string bef = UI.inventorySelectedItem.LabelX();
			UI.inventorySelectedItem.IdentifySilently();
			UI.inventorySelectedItem.enchantmentKnown = true;
			string app = UI.inventorySelectedItem.Appraisal();
			if (bef != UI.inventorySelectedItem.LabelX())
			{
				app = "That is " + UI.inventorySelectedItem.LabelA() + ".\n" + UI.Capitalize(app);
			}
			UI.DoMessage(shopKeeper.characterName, UI.Quote(app));
			ChargePlayer(cost);
		}
		else if (ss == ShopService.ItemAppraisal)
		{
			if (!UI.inventorySelectedItem)
			{
				UI.DoMessage(shopKeeper.characterName, "\"You have nothing!\"");
				yield break;
			}
			string bef = UI.inventorySelectedItem.LabelX();
			UI.inventorySelectedItem.IdentifySilently();
			UI.inventorySelectedItem.enchantmentKnown = true;
			string app = UI.inventorySelectedItem.Appraisal();
			if (bef != UI.inventorySelectedItem.LabelX())
			{
				app = "That is " + UI.inventorySelectedItem.LabelA() + ".\n" + UI.Capitalize(app);
			}
			UI.DoMessage(shopKeeper.characterName, UI.Quote(app));
			ChargePlayer(cost);
		}
		else if (ss == ShopService.BakePie)
		{
			if (!UI.inventorySelectedItem)
			{
				UI.DoMessage(shopKeeper.characterName, "\"You have no ingredients. Sorry, I only have the pastry.\"");
				yield break;
			}
			// The pie is generated inactive, takes its properties from the ingredient, and only
			// then is the ingredient used up.
			Food fakePie = Dungeon.ItemTypeNamed("pie", room.rnd).GenerateInactive(room) as Food;
			Food ingredient = UI.inventorySelectedItem as Food;
			fakePie.SetFromIngredient(ingredient);
			ingredient.UseUp();
			Player.creature.AddToInventory(fakePie);
			ChargePlayer(cost);
		}
		else if (ss == ShopService.Identify)
		{
			if (!UI.inventorySelectedItem)
			{
				UI.DoMessage(shopKeeper.characterName, "\"You have nothing I can help you with, sorry.\"");
				yield break;
			}
			UI.inventorySelectedItem.IdentifyTypeAndEnchantment();
			ChargePlayer(cost);
		}
		else if (ss == ShopService.Rustproofing)
		{
			if (!UI.inventorySelectedItem)
			{
				UI.DoMessage(shopKeeper.characterName, "\"You have nothing that can rust.\"");
				yield break;
			}
			UI.inventorySelectedItem.MakeRustproof();
			ChargePlayer(cost);
		}
		else if (ss == ShopService.Fireproofing)
		{
			if (!UI.inventorySelectedItem)
			{
				UI.DoMessage(shopKeeper.characterName, "\"You have nothing that can burn.\"");
				yield break;
			}
			UI.inventorySelectedItem.MakeFireproof();
			ChargePlayer(cost);
		}
		else if (ss == ShopService.ReforgeWeapon || ss == ShopService.ReforgeArmour || ss == ShopService.TailorMagical)
		{
			// One branch covers weapon reforging, armour reforging and robe tailoring; only the
			// wording and the bound item differ.
			string action = ((ss != ShopService.TailorMagical) ? "reforge" : "tailor");
			Item reforge = UI.inventorySelectedItem;
			if (!reforge)
			{
				UI.DoMessage(shopKeeper.characterName, "\"You have nothing I can " + action + ", sorry.\"");
				yield break;
			}
			// Unique items are refused, but their type is identified as part of the refusal.
			if (reforge.type.unique)
			{
				reforge.IdentifyType();
				UI.DoMessage(shopKeeper.characterName, "\"" + reforge.LabelThe() + " is beyond my ability to " + action + "!\"");
				yield break;
			}
			if ((bool)reforge.compoundedItem)
			{
				UI.DoMessage(shopKeeper.characterName, "\"" + reforge.LabelYour() + " is already powerful, I can do no more!\"");
				yield break;
			}
			// Weapons bind a ring; armour and robes bind a non-unique amulet.
			if (ss == ShopService.ReforgeWeapon)
			{
				wait = UI.DoInventorySelectOneFiltered(Player.creature.inventory, "Bind...", IsRing);
			}
			else
			{
				wait = UI.DoInventorySelectOneFiltered(Player.creature.inventory, "Bind...", IsAmulet);
			}
			if (wait != null)
			{
				UI.SetCurrentMessageText("\"Choose " + ((ss != ShopService.ReforgeWeapon) ? "an amulet" : "a ring") + " to bind to " + reforge.LabelThe() + ".\"");
				yield return wait;
				if (!UI.inventorySelectedItem)
				{
					yield break;
				}
			}
			else
			{
				UI.DoMessage(shopKeeper.characterName, "\"Sorry, you don't have " + ((ss != ShopService.ReforgeWeapon) ? "an amulet" : "a ring") + " to bind to " + reforge.LabelThe() + ".\"");
				yield break;
			}
			// The chosen ring or amulet is compounded into the item, which is then made erosion
			// and decay proof before the price taken on entry is charged.
			reforge.CompoundWith(UI.inventorySelectedItem, 1);
			UI.DoMessage("A new item!", shopKeeper.characterName + " " + Util.Plural(action, true) + " them into " + reforge.LabelA());
			reforge.MakeErosionProof();
			reforge.MakeDecayProof();
			ChargePlayer(cost);
		}
	}

	/// <summary>
	/// Coroutine that lists this shop's services with their current prices and starts
	/// ProvideService for the one chosen.
	/// </summary>
	public virtual IEnumerator DoServices()
	{
		ShopServiceInfo.currentShop = this;
		string[] ans = new string[0];
		Texture[] icons = new Texture[0];
		ShopService[] array = services;
		for (int i = 0; i < array.Length; i++)
		{
			ShopServiceInfo sv = allServices[(int)array[i]];
			ans = (string[])RuntimeServices.AddArrays(typeof(string), (Array)ans, (Array)new string[1] { sv.label + "\n" + sv.Cost() + " coins" });
			// Services without an icon show the icon of the first item type.
			icons = (Texture[])RuntimeServices.AddArrays(typeof(Texture), (Array)icons, (Array)new Texture[1] { (!sv.icon) ? Dungeon.instance.itemTypes[0].Icon() : sv.icon });
		}
		YieldInstruction wait = UI.DoList(ans, icons, shopKeeper.characterName, "\"How can I be of service?\"");
		// The shop and mode are set after DoList returns its wait but before yielding, so the open
		// list can see them.
		UI.inventoryShop = this;
		UI.inventoryShopMode = ShopMode.Services;
		yield return wait;
		// A negative answer means the list was dismissed; any other answer indexes services in the
		// same order as the labels.
		if (UI.messageAnswer < 0)
		{
			yield break;
		}
		Player.didInteract = true;
		StartCoroutine_Auto(ProvideService(services[UI.messageAnswer]));
	}

	/// <summary>
	/// A hostile keeper outside the hall whose world z position goes above 2 is teleported back
	/// into the room.
	/// </summary>
	public virtual void Update()
	{
		if ((bool)shopKeeper && shopKeeper.IsAlive() && shopKeeper.peace.Off() && !shopKeeperInHall && shopKeeper.transform.position.z > 2f)
		{
			shopKeeper.TeleportTo(room);
		}
	}

	/// <summary>
	/// Runs once to create the chest, the keeper and the stock; Init must already have resolved
	/// places and the excluded types.
	/// </summary>
	public override void FirstEnabled()
	{
		if (!string.IsNullOrEmpty(chestType))
		{
			chest = Dungeon.ItemTypeNamed(chestType, room.rnd).Generate(base.transform.TransformPoint(chestLocation), ItemType.InitialRotation(ItemCategory.Container, 0.5f), room) as Container;
			// Whatever the chest is generated with is discarded, so it holds only shop cash and
			// bought goods.
			chest.DestroyContents();
			PositionChest();
			chest.shopOwner = this;
		}
		if (mt != null)
		{
			shopKeeper = Dungeon.instance.GenerateMonster(room, mt);
		}
		if ((bool)shopKeeper)
		{
			shopKeeper.specialWalls = this;
			shopKeeper.sleep.Set(false);
			shopKeeper.alert.Set(true);
			shopKeeper.peace.Set(true);
			// Unequips weapons one at a time until none is left equipped.
			while (shopKeeperUnwield)
			{
				Item item = shopKeeper.FirstEquipped(ItemCategory.Weapon);
				if ((bool)item)
				{
					shopKeeper.Unequip(item);
					continue;
				}
				break;
			}
			shopKeeper.FaceDirection(shopKeeperFaceDirection);
			if (!string.IsNullOrEmpty(shopKeeperPeacefulAnimation))
			{
				shopKeeper.idlePeacefulAnim = shopKeeperPeacefulAnimation;
			}
			Vector3 vector = base.transform.TransformPoint(shopKeeperStartPosition);
			// A blocked move only logs an error; targetLocation is still set to the start
			// position.
			if (Dungeon.instance.TryMoveCreatureAt(shopKeeper.transform.position, vector, shopKeeper).hit)
			{
				Debug.LogError("Shopkeeper cannot be positioned.");
			}
			shopKeeper.targetLocation = vector;
			// Names are read one per line with blank lines dropped. Randomized names pass 20 to
			// RandomName when first names will also be added, else 40.
			if ((bool)shopKeeperNames)
			{
				string[] names = shopKeeperNames.text.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				if (shopKeeperNameRandomized)
				{
					shopKeeper.characterName = StartRoom.RandomName(names, (!shopKeeperFirstNames) ? 40 : 20, room.rnd);
				}
				else
				{
					shopKeeper.characterName = names[room.rnd.Next(names.Length)];
				}
			}
			// First names, when present, are put in front of whatever name was chosen above.
			if ((bool)shopKeeperFirstNames)
			{
				string[] firstNames = shopKeeperFirstNames.text.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				shopKeeper.characterName = StartRoom.RandomName(firstNames, 19, room.rnd) + " " + shopKeeper.characterName;
			}
			if (string.IsNullOrEmpty(shopKeeper.characterName))
			{
				shopKeeper.GenerateCharacterName();
			}
			// Cash goes to a keeper in the hall, or to any keeper when there is no chest;
			// otherwise it goes into the chest, which BuyFlagged also draws on.
			if (shopKeeperCash > 0)
			{
				if (shopKeeperInHall || !chest)
				{
					shopKeeper.inventory.AddCoins(shopKeeperCash);
				}
				else
				{
					chest.inventory.AddCoins(shopKeeperCash);
				}
			}
		}
		// Each roll makes one attempt to generate an item; attempts that find no free spot produce
		// nothing.
		int stockCount = room.rnd.Dice(sellCountDice);
		int firstFreePlace = 0;
		for (int i = 0; i < stockCount; i++)
		{
			// One roll chooses between categories and named types. With 3 categories and 2 names,
			// Next(5) gives 0 to 2 for a category and 3 to 4 for sellItemTypes[choice - 3].
			int choice = room.rnd.Next(sell.Length + sellItemTypes.Length);
			ItemCategory itemCategory;
			ItemType itemType;
			if (choice < sell.Length)
			{
				itemCategory = sell[choice];
				itemType = ItemType.ChooseRandom(itemCategory, room.rnd);
				// Rerolls within the category until the type is not excluded.
				while (Array.IndexOf(notGeneratedItemTypes, itemType) >= 0)
				{
					itemType = ItemType.ChooseRandom(itemCategory, room.rnd);
				}
			}
			else
			{
				itemType = Dungeon.ItemTypeNamed(sellItemTypes[choice - sell.Length], room.rnd);
				itemCategory = itemType.category;
			}
			bool flag = false;
			// The search starts at firstFreePlace. A spot qualifies if its last item is gone or no
			// longer owned by this shop, and it accepts the category or the exact type.
			for (int j = firstFreePlace; !flag && j < places.Length; j++)
			{
				if ((!places[j].lastItemPlaced || places[j].lastItemPlaced.shopOwner != this) && (Array.IndexOf(places[j].categories, itemCategory) >= 0 || Array.IndexOf(places[j].itemTypes, itemType) >= 0))
				{
					Vector3 position = places[j].transform.position;
					Quaternion rotation = places[j].transform.rotation * Quaternion.Euler(Dungeon.categoryShopFormRotation[(int)itemCategory]);
					Item newItem = itemType.Generate(position, rotation, room);
					places[j].lastItemPlaced = newItem;
					// The enchantment becomes known with probability identifyEnchantmentRate, and
					// for unique types only if identifyUniqueItemEnchantment is set.
					if (identifyEnchantmentRate > room.rnd.NextSingle() && (!newItem.type.unique || identifyUniqueItemEnchantment))
					{
						newItem.enchantmentKnown = true;
					}
					// Next(extraEnchantment + 1) adds from 0 to extraEnchantment inclusive.
					newItem.enchantment += room.rnd.Next(extraEnchantment + 1);
					if (forceNonCursed && newItem.buc == BUC.Cursed)
					{
						newItem.buc = BUC.Uncursed;
					}
					newItem.SetShopForm(true);
					if (!string.IsNullOrEmpty(shopKeeperCreature))
					{
						newItem.shopOwner = this;
					}
					// firstFreePlace advances only when the spot filled is that first one; filling
					// a later spot leaves it unchanged for the next item.
					if (j == firstFreePlace)
					{
						firstFreePlace++;
					}
					flag = true;
				}
			}
		}
	}

	/// <summary>
	/// Puts the chest back at its local spot with the container's initial rotation and reactivates
	/// it.
	/// </summary>
	private void PositionChest()
	{
		chest.transform.position = base.transform.TransformPoint(chestLocation);
		chest.transform.rotation = ItemType.InitialRotation(ItemCategory.Container, 0.5f);
		chest.SetActive(true);
	}

	/// <summary>
	/// Takes an item into stock. A free display spot that accepts it is used first, but only when a
	/// keeper creature is named; otherwise the item goes into the chest. Either way the shop owns
	/// it.
	/// </summary>
	public virtual void AddToStock(Item it)
	{
		ItemType type = it.type;
		ItemCategory category = type.category;
		if (!string.IsNullOrEmpty(shopKeeperCreature))
		{
			for (int i = 0; i < places.Length; i++)
			{
				if ((bool)places[i] && (!places[i].lastItemPlaced || places[i].lastItemPlaced.shopOwner != this) && (Array.IndexOf(places[i].categories, category) >= 0 || Array.IndexOf(places[i].itemTypes, type) >= 0))
				{
					places[i].lastItemPlaced = it;
					it.SetActive(false);
					it.transform.position = places[i].transform.position;
					it.transform.rotation = places[i].transform.rotation * Quaternion.Euler(Dungeon.categoryShopFormRotation[(int)category]);
					it.SetShopForm(true);
					it.SetActive(true);
					it.shopOwner = this;
					return;
				}
			}
		}
		// A chest that comes back is put back in place rather than added to itself.
		if (it == chest)
		{
			PositionChest();
		}
		else
		{
			chest.Add(it);
			it.shopOwner = this;
		}
	}

	/// <summary>
	/// Greets the player only if a peaceful keeper is in the room; a first visit moves the status
	/// from Unmet to Neutral.
	/// </summary>
	public override void PlayerEnter()
	{
		if (ShopKeeperPresent() && shopKeeper.peace.On())
		{
			switch (customerStatus)
			{
			case CustomerStatus.Unmet:
				UI.DoQuickMessage("\"Welcome to " + shopKeeper.characterName + "'s " + description + "\"");
				customerStatus = CustomerStatus.Neutral;
				break;
			case CustomerStatus.Bad:
				UI.DoQuickMessage("\"Welcome back. Don't touch anything!\"");
				break;
			case CustomerStatus.Neutral:
			case CustomerStatus.Good:
				UI.DoQuickMessage("\"Welcome back to " + shopKeeper.characterName + "'s " + description + "\"");
				break;
			}
		}
	}

	/// <summary>
	/// Runs the theft check if the shop is disabled while PlayerExit is still waiting for UI to
	/// close.
	/// </summary>
	public virtual void OnDisable()
	{
		if (sneakyTheft)
		{
			Item[] array = GetOwned(Player.creature.inventory);
			if (array.Length > 0 || storeCredit < 0)
			{
				UI.DoQuickMessage("You feel very guilty.");
				if (array.Length > 0)
				{
					Steal(array);
				}
			}
		}
	}

	/// <summary>
	/// Coroutine that settles what the player owes on leaving. It loops until the player is out of
	/// connected rooms, owns nothing and has no debt, or until the player runs.
	/// </summary>
	public override IEnumerator PlayerExit()
	{
		if (ShopKeeperPresent())
		{
			sneakyTheft = true;
			// The settlement waits for open UI to close, plus one more frame, before counting
			// goods.
			if (UI.mode != UIMode.None)
			{
				while (UI.mode != UIMode.None)
				{
					yield return null;
				}
				yield return null;
			}
			sneakyTheft = false;
			bool soldAny = false;
			// Records whether the keeper was peaceful on entry, so peace is restored only if it
			// was there to begin with.
			bool mollify = shopKeeper.peace.On();
			while (true)
			{
				Item[] items = GetOwned(Player.creature.inventory);
				if (items.Length > 0)
				{
					// Carrying shop goods makes the keeper hostile until the goods are paid for.
					shopKeeper.peace.Set(false);
				}
				// Once the player is beyond directly connected rooms, anything still carried is
				// stolen and the coroutine ends.
				if (!Player.creature.CurrentRoom().IsDirectlyXConnectedTo(room))
				{
					if (items.Length > 0 || storeCredit < 0)
					{
						UI.DoQuickMessage("You feel guilty.");
						if (items.Length > 0)
						{
							Steal(items);
						}
					}
					yield break;
				}
				int total = Price(items);
				// Nothing is carried and there is no debt, so the player leaves on good terms;
				// having sold anything picks the happier farewell.
				if (items.Length == 0 && storeCredit >= 0)
				{
					if (mollify)
					{
						shopKeeper.peace.Set(true);
					}
					string msg = ((!soldAny) ? messageNormal : messageHappy);
					// %t in the farewell is replaced with the player's monster type label.
					msg = msg.Replace("%t", Player.creature.monsterType.Label1());
					UI.DoQuickMessage("\"" + msg + "\"");
					yield break;
				}
				// Credit covers the goods, so they are sold against it with no dialog.
				if (total <= storeCredit)
				{
					UI.DoQuickMessage("\"I'll just subtract those items from your credit.\"");
					soldAny = true;
					if (mollify)
					{
						shopKeeper.peace.Set(true);
					}
					SellTaken(items);
					continue;
				}
				string demandMessage = "\"You " + ((!soldAny) ? string.Empty : "still ") + "owe me " + (total - storeCredit) + ".\"";
				// Answers index these options: 0 returns or sells items, 1 runs, 2 pays. Carrying
				// the chest leaves only return and run, so paying is impossible.
				string[] options = new string[3] { (items.Length <= 0) ? "Sell Items" : "Return Items", "Run!", "Pay" };
				if (Array.IndexOf(items, chest) >= 0)
				{
					demandMessage = "\"Where are you going with my chest?\"";
					options = new string[2] { "Return Items", "Run!" };
				}
				yield return UI.DoModalDialog(shopKeeper.characterName, demandMessage, options);
				if (UI.messageAnswer == 2)
				{
					soldAny = true;
					SellTaken(items);
					continue;
				}
				// Any answer other than pay or return takes the goods as theft.
				if (UI.messageAnswer != 0)
				{
					Steal(items);
					yield break;
				}
				// After the return screen, the loop re-reads the inventory and checks again.
				yield return Player.SellToShop(this);
			}
		}
	}

	/// <summary>
	/// Charges the stolen value as debt: items at price, plus the chest's contents and a flat 100
	/// if the chest itself is taken. Each taken item loses its shop ownership.
	/// </summary>
	public virtual void Steal(Item[] items)
	{
		int stolenValue = Price(items);
		foreach (Item item in items)
		{
			item.shopOwner = null;
			if (item == chest)
			{
				stolenValue += Price(chest.inventory.items);
				int contentIndex = 0;
				Item[] chestItems = chest.inventory.items;
				for (int chestItemCount = chestItems.Length; contentIndex < chestItemCount; contentIndex++)
				{
					chestItems[contentIndex].shopOwner = null;
				}
				chest = null;
				stolenValue += 100;
			}
		}
		storeCredit -= stolenValue;
		if (ShopKeeperPresent())
		{
			shopKeeper.peace.Set(false);
			shopKeeper.AlertFriends(10f);
		}
	}

	public override IEnumerator Interact()
	{
		return Player.DoShop(this);
	}

	/// <summary>
	/// Margin factor from charisma: (20 − CHA) × 0.05 below 18, else 0.1. CHA 10 gives 0.5 and CHA
	/// 17 gives 0.15; a Bad customer counts as CHA 1, giving 0.95.
	/// </summary>
	public virtual float CustomerFavourAdjustment()
	{
		float value = Player.creature.CHA.Value();
		if (customerStatus == CustomerStatus.Bad)
		{
			value = 1f;
		}
		float num;
		if (value < 18f)
		{
			num = (20f - value) * 0.05f;
		}
		else
		{
			num = 0.1f;
		}
		return num;
	}

	/// <summary>
	/// Coins are worth their base cost. Other items are marked up when the shop sells them and down
	/// when it buys them.
	/// </summary>
	public virtual int Price(Item it)
	{
		int baseCost = it.ShopCost();
		int result;
		if (it.type.category == ItemCategory.Coin)
		{
			result = baseCost;
		}
		else
		{
			float margin = CustomerFavourAdjustment() * Dungeon.commerceMarginMultiplier[(int)Player.commerce.Value()];
			// Gems always count as in trade, and so does everything at commerce level 3; otherwise
			// only the sold categories do.
			bool flag = Array.IndexOf(sell, it.type.category) >= 0;
			if (it.type.category == ItemCategory.Gem)
			{
				flag = true;
			}
			if (Player.commerce.Value() == 3f)
			{
				flag = true;
			}
			int roundTo = 1;
			// Goods not owned by this shop are priced at base × (1 − margin), and owned goods at
			// base × (1 + margin). With base 100 and margin 0.5, the shop sells at 150 and buys at
			// 50, or 25 at the default buyUnsoldRate. A zero margin takes this first branch, so
			// owned out-of-trade goods then use buyUnsoldRate.
			if (it.shopOwner != this || margin == 0f)
			{
				result = (int)(Mathf.CeilToInt((float)baseCost * (1f - margin) / (float)roundTo) * roundTo * ((!flag) ? buyUnsoldRate : 1f));
			}
			else
			{
				result = (int)(Mathf.CeilToInt((float)baseCost * (1f + margin) / (float)roundTo) * roundTo * ((!flag) ? sellUnsoldRate : 1f));
			}
		}
		return result;
	}

	/// <summary>
	/// Sums price times stack count and skips null entries, such as those SellFlagged clears.
	/// </summary>
	public virtual int Price(Item[] items)
	{
		int num = 0;
		foreach (Item item in items)
		{
			if ((bool)item)
			{
				num += Price(item) * item.count;
			}
		}
		return num;
	}

	/// <summary>
	/// Flags act as the chosen count for each slot; zero-flagged slots are skipped.
	/// </summary>
	public virtual int Price(Inventory inv)
	{
		int num = 0;
		for (int i = 0; i < inv.items.Length; i++)
		{
			if (inv.flags[i] == 0)
			{
				continue;
			}
			Item item = inv.items[i];
			if ((bool)item)
			{
				num += Price(item) * inv.flags[i];
			}
		}
		return num;
	}

	/// <summary>
	/// The shop's own chest is never priced. A container with contents is labelled as including
	/// them, and stacks or multiple picks show a price each.
	/// </summary>
	public virtual string PriceLabel(Item it, int n)
	{
		if (it == chest)
		{
			return "not for sale";
		}
		Container container = it as Container;
		if ((bool)container && container.inventory.items.Length > 0)
		{
			return "" + Price(it) + " coins (including contents)";
		}
		return "" + Price(it) + ((n <= 1 && it.count <= 1) ? " coins" : " coins each");
	}

	/// <summary>
	/// A shop with a dead or missing keeper owns nothing, even if items still point to it.
	/// </summary>
	public virtual bool OwnsItem(Item it)
	{
		return ShopKeeperAlive() && it.shopOwner == this;
	}

	public virtual bool OwnsItemNotChest(Item it)
	{
		return it != chest && ShopKeeperAlive() && it.shopOwner == this;
	}

	public virtual bool NotOwnsItem(Item it)
	{
		if (!ShopKeeperAlive() || it.shopOwner != this)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Walks the inventory and recurses into every container, so goods hidden inside a bag are
	/// found, as well as an owned bag itself.
	/// </summary>
	public virtual Item[] GetOwned(Inventory inv)
	{
		Item[] array = new Item[0];
		Item[] items = inv.items;
		int i = 0;
		int itemCount = items.Length;
		while (i < itemCount)
		{
			if (items[i].shopOwner == this)
			{
				array = (Item[])RuntimeServices.AddArrays(typeof(Item), (Array)array, new Item[1] { items[i] });
			}
			Container container = items[i] as Container;
			if ((bool)container)
			{
				array = (Item[])RuntimeServices.AddArrays(typeof(Item), (Array)array, (Array)GetOwned(container.inventory));
			}
			i++;
		}
		return array;
	}

	/// <summary>
	/// The shop identifies only items in the categories it sells, and never forbidden types.
	/// </summary>
	public virtual bool CanIdentify(Item it)
	{
		if (Array.IndexOf(sell, it.type.category) < 0)
		{
			return false;
		}
		if (Array.IndexOf(forbiddenToBuyOrSellItemTypes, it.type) >= 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Items it owns are always taken back, even without a chest. Otherwise the item must be
	/// unequipped, the shop must buy, a chest must exist, the category must match when only the
	/// same types are bought, and the item must not be coins, forbidden or worthless.
	/// </summary>
	public virtual bool WillBuy(Item it)
	{
		if (it.shopOwner == this)
		{
			return true;
		}
		if (it.equipped)
		{
			return false;
		}
		if (buy == ShopBuyType.Nothing)
		{
			return false;
		}
		if (!chest)
		{
			return false;
		}
		bool flag = Array.IndexOf(sell, it.type.category) >= 0;
		if (buy == ShopBuyType.SameTypes && !flag)
		{
			return false;
		}
		if (it.type.category == ItemCategory.Coin)
		{
			return false;
		}
		if (Array.IndexOf(forbiddenToBuyOrSellItemTypes, it.type) >= 0)
		{
			return false;
		}
		if (it.ShopCost() == 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Owned items within Width() + 5 of the centre, excluding the chest, plus the chest's non-coin
	/// contents.
	/// </summary>
	public virtual Inventory GetInventory()
	{
		Inventory inventory = Inventory.FilteredInRange(Center(), Width() + 5, OwnsItemNotChest);
		if ((bool)chest)
		{
			Item[] items = chest.inventory.items;
			foreach (Item item in items)
			{
				if (item.type.category != ItemCategory.Coin)
				{
					inventory.AppendToTemporary(item);
				}
			}
		}
		return inventory;
	}

	/// <summary>
	/// Drops ownership and frees any display spot that still points at the item.
	/// </summary>
	private void Unown(Item item)
	{
		item.shopOwner = null;
		for (int i = 0; i < places.Length; i++)
		{
			if ((UnityEngine.Object)places[i].lastItemPlaced == (UnityEngine.Object)item)
			{
				places[i].lastItemPlaced = null;
			}
		}
	}

	/// <summary>
	/// Items the player can't afford are nulled by SellFlagged and keep their shop ownership, so
	/// PlayerExit finds them again on its next pass.
	/// </summary>
	public virtual void SellTaken(Item[] items)
	{
		int total = SellFlagged(items, null);
		foreach (Item item in items)
		{
			if ((bool)item)
			{
				Unown(item);
			}
		}
		ChargePlayer(total);
	}

	/// <summary>
	/// Sold items move to the player, and each one is released through Unown as it moves.
	/// </summary>
	public virtual void SellFlagged(Inventory inv)
	{
		int total = SellFlagged(inv.items, inv.flags);
		inv.MoveFlaggedTo(Player.creature, Unown);
		ChargePlayer(total);
	}

	/// <summary>
	/// Spends credit first, then coins, and any remainder becomes debt. With 30 credit, a 100 bill
	/// and 50 coins: credit goes to 0, 70 is left, 50 coins go to the keeper and credit ends at
	/// −20. Existing debt is added to the bill, and with no keeper present the whole bill becomes
	/// debt.
	/// </summary>
	public virtual void ChargePlayer(int total)
	{
		if (total != 0)
		{
			if (ShopKeeperPresent())
			{
				if (storeCredit > total)
				{
					storeCredit -= total;
					total = 0;
					UI.DoQuickMessage("\"Your store credit is now " + storeCredit + " coins.\"");
				}
				else
				{
					if (storeCredit > 0)
					{
						UI.DoQuickMessage("\"Your store credit is now used.\"");
					}
					total -= storeCredit;
					storeCredit = 0;
					int num = Player.creature.inventory.TotalCoins();
					if (total > num)
					{
						storeCredit -= total - num;
						total = num;
					}
					if (total != 0)
					{
						Sound.coins.Play(shopKeeper.HotSpot());
						Player.creature.inventory.RemoveCoins(total);
						shopKeeper.inventory.AddCoins(total);
						UI.DoQuickMessage("That cost you " + total + " coins.");
					}
				}
			}
			else
			{
				storeCredit -= total;
				UI.DoQuickMessage("That will cost you " + total + " coins... someday.");
			}
		}
	}

	/// <summary>
	/// Totals the price of items the shop sells to the player. With a keeper present, the chest is
	/// refused and any item that would push the total past coins plus credit is dropped by clearing
	/// its flag or nulling its entry.
	/// </summary>
	private int SellFlagged(Item[] items, int[] flags)
	{
		bool flag = ShopKeeperPresent();
		int totalPrice = 0;
		int credit = Player.creature.inventory.TotalCoins() + storeCredit;
		for (int i = 0; i < items.Length; i++)
		{
			Item item = items[i];
			if (item == chest && flag)
			{
				UI.DoQuickMessage("\"That chest is not for sale.\"");
				if (flags != null)
				{
					flags[i] = 0;
				}
				continue;
			}
			if (flags != null && flags[i] == 0)
			{
				continue;
			}
			int price = Price(item);
			if (flags != null)
			{
				price *= flags[i];
			}
			// Without a keeper present, everything is added whatever the player can afford.
			if (!(totalPrice + price > credit) || !flag)
			{
				totalPrice += price;
				continue;
			}
			UI.DoQuickMessage("You cannot afford " + item.LabelThe());
			if (flags != null)
			{
				flags[i] = 0;
			}
			else
			{
				items[i] = null;
			}
		}
		return totalPrice;
	}

	public virtual void Buy(Item[] items)
	{
		BuyFlagged(items, null);
	}

	public virtual void BuyFlagged()
	{
		Inventory inventory = Player.creature.inventory;
		BuyFlagged(inventory.items, inventory.flags);
	}

	/// <summary>
	/// The shop buys from the player: either the flagged counts in an inventory, or whole
	/// unequipped items when flags are null.
	/// </summary>
	public virtual void BuyFlagged(Item[] items, int[] flags)
	{
		int payment = 0;
		Item[] bought = new Item[0];
		for (int i = 0; i < items.Length; i++)
		{
			Item item = items[i];
			if (flags != null && flags[i] == 0)
			{
				continue;
			}
			// An equipped item that can't be unequipped is unflagged and skipped.
			if (item.equipped && !item.DoAction("Unequip") && flags != null)
			{
				flags[i] = 0;
			}
			if (!((flags == null && !item.equipped) || (flags != null && flags[i] != 0)))
			{
				continue;
			}
			// Items the shop already owns are taken back without payment.
			if (item.shopOwner != this)
			{
				payment += Price(item) * ((flags == null) ? item.count : flags[i]);
			}
			// A partial stack is split off, so only the flagged count is bought.
			if (item.type.multiple != 0 && flags != null && flags[i] < item.count)
			{
				item = item.Unmerge(flags[i]);
			}
			bought = (Item[])RuntimeServices.AddArrays(typeof(Item), (Array)bought, new Item[1] { item });
			if (flags != null)
			{
				flags[i] = 0;
			}
			else
			{
				items[i] = null;
			}
		}
		// Bought items are removed from inventories and restocked only after the scan finishes.
		foreach (Item boughtItem in bought)
		{
			boughtItem.RemoveFromInventories();
			AddToStock(boughtItem);
		}
		// Payment pays off debt first. Debt −30 against 100 leaves 70 to pay out; debt −150
		// against 100 leaves debt −50 and nothing paid.
		if (storeCredit < 0 && payment > 0)
		{
			if (-storeCredit < payment)
			{
				payment += storeCredit;
				storeCredit = 0;
				UI.DoQuickMessage("\"You have cleared your debt.\"");
			}
			else
			{
				storeCredit += payment;
				payment = 0;
				UI.DoQuickMessage("\"You still owe me " + -storeCredit + " coins.\"");
			}
		}
		if (payment <= 0)
		{
			return;
		}
		int availableCoins = shopKeeper.inventory.TotalCoins();
		if ((bool)chest)
		{
			availableCoins += chest.inventory.TotalCoins();
		}
		// Whatever the keeper and chest can't cover becomes store credit, and the customer becomes
		// Good.
		if (payment > availableCoins)
		{
			storeCredit += payment - availableCoins;
			UI.DoQuickMessage("\"You now have store credit of " + storeCredit + " coins.\"");
			customerStatus = CustomerStatus.Good;
			payment = availableCoins;
		}
		// The keeper pays first, and whatever RemoveCoins reports as unpaid is taken from the
		// chest.
		if (availableCoins > 0)
		{
			int shortfall = shopKeeper.inventory.RemoveCoins(payment);
			if (shortfall != 0)
			{
				chest.inventory.RemoveCoins(shortfall);
			}
		}
		if (payment > 0)
		{
			Sound.coins.Play(Player.creature.HotSpot());
			Player.creature.inventory.AddCoins(payment);
			UI.DoQuickMessage("\"Thank-you. " + ((payment != 1) ? ("Here are " + payment + " coins.\"") : "Have a coin.\""));
		}
	}

	/// <summary>
	/// Marks the keeper's start spot and the chest spot in the editor when those features are
	/// configured.
	/// </summary>
	public virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.green;
		if (!string.IsNullOrEmpty(shopKeeperCreature))
		{
			Gizmos.DrawCube(base.transform.TransformPoint(shopKeeperStartPosition) + new Vector3(0f, 1f, 0f), new Vector3(0.5f, 2f, 0.5f));
		}
		if (!string.IsNullOrEmpty(chestType))
		{
			Gizmos.DrawCube(base.transform.TransformPoint(chestLocation) + new Vector3(0f, 0f, 0f), new Vector3(1f, 0.5f, 0.5f));
		}
	}

	/// <summary>
	/// Destroys the non-coin items in the chest, collecting them into a list first; the coins stay.
	/// </summary>
	public override void Unbuild()
	{
		if (!chest)
		{
			return;
		}
		List<Item> list = new List<Item>(chest.inventory.items.Length);
		Item[] items = chest.inventory.items;
		foreach (Item item in items)
		{
			if (item.type.category != ItemCategory.Coin)
			{
				list.Add(item);
			}
		}
		foreach (Item chestItem in list)
		{
			UnityEngine.Object.Destroy(chestItem);
		}
	}
}

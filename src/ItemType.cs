using System;
using UnityEngine;

/// <summary>
/// This class defines one kind of item (Item.type): the data shared by all its instances, its labels, and the generation of its instances.
/// </summary>
[System.Serializable]
public class ItemType {

	public string identifiedName; // e.g. "water", "wishing", "longsword", "loa(f|ves) of bread"; (...) marks the plural
	public string description;
	public ItemCategory category;
	public Appearance appearance; // name is the unidentified label, e.g. "black" for a potion; prefab carries the Item component
	public ItemMaterialType mainMaterial;
	public bool identified; // set true in the data together with preIdentified
	public bool preIdentified;
	public bool othersLookIdentical;
	public bool unique;
	public GameObject uniqueParticlesPrefab;
	public bool neverUnbuild;
	/// <summary>
	/// How often this item is chosen at random; 0 means never.
	/// </summary>
	public int frequency;
	public int multiple; // not 0: instances stack
	public int cost;
	public int costUnknown;
	public float weight;
	public float nutrition;
	public EnchantStyle enchantStyle;
	public int enchantmentExpect; // expected bonus, charges or equip time; the shelf life for Freshness
	public int maxRecharges;
	public Skill skillRequired;
	public SkillLevel skillLevelRequired;
	public ItemUse aiUse;
	public Attack weaponAttack;
	public WeaponClass weaponClass;
	public Texture weaponSweepTexture;
	public GameObject effects;
	public GameObject blessedEffects;
	public GameObject cursedEffects;
	public GameObject[] confusedEffects;
	[System.NonSerialized]
	public int index; // Index within master array in Dungeon
	[System.NonSerialized]
	public string knowledge = ""; // the player's note on an unidentified type
	[System.NonSerialized]
	public int numberMade;
	[System.NonSerialized]
	private bool boundsKnown;
	[System.NonSerialized]
	private Bounds localBounds;

	// UnityScript tests any object for null with if (x)
	public static implicit operator bool(ItemType t) { return t != null; }

	public virtual void SerializeTo(TextTree t) {
		t.Add("identified", identified);
		t.Add("numberMade", numberMade);
		if (!string.IsNullOrEmpty(knowledge)) t.Add("knowledge", TextTree.EscapeString(knowledge));
	}

	public virtual void Deserialize(TextTree t) {
		identified = t.GetBoolean("identified");
		numberMade = t.GetInt("numberMade");
		knowledge = t.GetBoolean("knowledge") ? t.GetText("knowledge") : "";
	}

	// Labels

	public virtual string Label() {
		return Label(identified, false, true);
	}

	/// <summary>
	/// The name of the type as identified or as it looks, with the category word where the name needs it:
	/// "potion of water" / "black potion", "wand of wishing" / "jewelled wand", "ruby" / "red gem", "longsword".
	/// </summary>
	public virtual string Label(bool asIdentified, bool plural, bool withCategory) {
		string name = asIdentified ? identifiedName : appearance.name;
		if (withCategory && NamedWithCategory(asIdentified)) {
			string cat = Dungeon.categoryName[(int)category];
			if (name.IndexOf(Util.Plural(cat, false), StringComparison.OrdinalIgnoreCase) < 0)
				return asIdentified ? Util.Plural(cat, plural) + " of " + Util.Plural(name, false) : Util.Plural(name, false) + " " + Util.Plural(cat, plural);
		}
		return Util.Plural(name, plural);
	}

	private bool NamedWithCategory(bool asIdentified) {
		switch (category) {
		case ItemCategory.Potion:
		case ItemCategory.Scroll:
		case ItemCategory.Spellbook:
		case ItemCategory.Wand:
		case ItemCategory.Ring:
		case ItemCategory.Amulet:
			return true;
		case ItemCategory.Gem:
			return !asIdentified;
		}
		return false;
	}

	public virtual string LabelA() {
		string label = Label();
		if (Dungeon.categoryAlwaysPair[(int)category]) return "a pair of " + label;
		return "aeiou".IndexOf(char.ToLower(label[0])) < 0 ? "a " + label : "an " + label;
	}

	public virtual string CategoryName() {
		return UI.Capitalize(Dungeon.categoryName[(int)category]);
	}

	public virtual Texture Icon() {
		return Dungeon.AppearanceIcon(appearance, category, 0, appearance.prefab);
	}

	// Tests

	public virtual bool IsArmour() {
		return (category >= ItemCategory.Helm && category <= ItemCategory.Shield) || category == ItemCategory.Robe || category == ItemCategory.Clothes;
	}

	public virtual bool IsMetal() {
		return mainMaterial >= ItemMaterialType.Iron && mainMaterial <= ItemMaterialType.___Metal8;
	}

	public virtual bool IsMineral() {
		return mainMaterial >= ItemMaterialType.Glass && mainMaterial <= ItemMaterialType.___Mineral8;
	}

	public virtual bool IsOrganic() {
		return mainMaterial >= ItemMaterialType.Wood;
	}

	public virtual bool IsCorrodible() {
		return mainMaterial == ItemMaterialType.Iron || mainMaterial == ItemMaterialType.Bronze;
	}

	/// <summary>
	/// A unique item that exists already.
	/// </summary>
	public virtual bool TooMany() {
		return unique && numberMade > 0;
	}

	/// <summary>
	/// A placeholder entry that keeps the indexes of the table (and so the saves) stable; it has nothing to generate.
	/// </summary>
	public virtual bool Dummy() {
		return !appearance.prefab;
	}

	/// <summary>
	/// Mana to cast this spell: 5 per level of the skill it requires.
	/// </summary>
	public virtual float ManaRequired() {
		return 5 * (int)skillLevelRequired;
	}

	// Generation

	public static ItemType ChooseRandom(ItemCategory cat, RandomStream rnd) {
		return ChooseRandom(rnd, true, cat);
	}

	public static ItemType ChooseRandom(RandomStream rnd) {
		return ChooseRandom(rnd, false, ItemCategory.Coin);
	}

	// Picks by frequency among the types (of the category, if byCategory) that may be generated at random.
	private static ItemType ChooseRandom(RandomStream rnd, bool byCategory, ItemCategory cat) {
		ItemType[] types = Dungeon.instance.itemTypes;
		int total = 0;
		foreach (ItemType t in types)
			if (t.frequency > 0 && !t.TooMany() && (!byCategory || t.category == cat)) total += t.frequency;
		if (total == 0) return null;
		int n = rnd.Next(total);
		foreach (ItemType t in types)
			if (t.frequency > 0 && !t.TooMany() && (!byCategory || t.category == cat)) {
				n -= t.frequency;
				if (n < 0) return t;
			}
		return null;
	}

	public static Item GenerateCoins(int n) {
		Item coins = Dungeon.ItemTypeNamed("coin", ItemCategory.Coin).CreateInstance(Vector3.zero, Quaternion.identity, true);
		coins.count = n;
		coins.SetActive(false);
		return coins;
	}

	// The instance of the prefab with its type set, registered for saving if stored.
	private Item CreateInstance(Vector3 pos, Quaternion rot, bool stored) {
		GameObject go = UnityEngine.Object.Instantiate(appearance.prefab, pos, rot) as GameObject;
		Item it = go.GetComponent(typeof(Item)) as Item;
		it.type = this;
		if (stored) it.AddToIndex();
		return it;
	}

	/// <summary>
	/// A new item in place in the room, active and set up.
	/// </summary>
	public virtual Item Generate(Vector3 pos, Quaternion rot, Room room) {
		Item it = CreateInstance(pos, rot, true);
		numberMade++;
		RerollBucAndEnchantment(it, room.rnd);
		it.FirstCreated(room);
		it.SetActive(true);
		return it;
	}

	public virtual Item GenerateInactive(Room room) {
		return GenerateInactive(room, null);
	}

	/// <summary>
	/// A new inactive item for an inventory or to be dropped; the caller calls FirstCreated where it wants it.
	/// </summary>
	public virtual Item GenerateInactive(Room room, string[] tags) {
		Item it = CreateInstance(Vector3.zero, Quaternion.identity, true);
		numberMade++;
		it.tags = tags;
		RerollBucAndEnchantment(it, room.rnd);
		it.SetActive(false);
		return it;
	}

	/// <summary>
	/// An inactive item, registered in order, for Item.Deserialize to fill in.
	/// </summary>
	public virtual Item GenerateForDeserialization() {
		Item it = CreateInstance(Vector3.zero, Quaternion.identity, true);
		it.SetActive(false);
		return it;
	}

	public virtual Item GenerateForCloning(BUC buc, float enchantment) {
		Item it = CreateInstance(Vector3.zero, Quaternion.identity, true);
		it.buc = buc;
		it.enchantment = enchantment;
		it.SetActive(false);
		return it;
	}

	/// <summary>
	/// An inactive item that is not registered, so never saved (e.g. to show items offered in a trade).
	/// </summary>
	public virtual Item CreateUnstoredInstance() {
		Item it = CreateInstance(Vector3.zero, Quaternion.identity, false);
		it.SetActive(false);
		return it;
	}

	public virtual void RerollBucAndEnchantment(Item it, RandomStream rnd) {
		if (category == ItemCategory.Coin) it.buc = BUC.Uncursed;
		else {
			int b = rnd.Next(10);
			it.buc = b == 0 ? BUC.Cursed : b == 1 ? BUC.Blessed : BUC.Uncursed;
		}
		switch (enchantStyle) {
		case EnchantStyle.Bonus:
			int bonus = rnd.Exp(0, 5, -3, 3);
			if (it.buc == BUC.Cursed) bonus = -Mathf.Abs(bonus);
			else if (it.buc == BUC.Blessed) bonus = Mathf.Abs(bonus);
			it.enchantment = enchantmentExpect + bonus;
			break;
		case EnchantStyle.Charge:
			it.enchantment = rnd.Exp(enchantmentExpect, 3, 0, enchantmentExpect * 2);
			break;
		case EnchantStyle.EquipTime:
			it.enchantment = enchantmentExpect / 2 + rnd.Next(enchantmentExpect + 1);
			break;
		case EnchantStyle.Freshness: // the time it was made; see Item.Freshness
			it.enchantment = Player.creature ? (float)Player.creature.time : 0;
			break;
		default:
			it.enchantment = 0;
			break;
		}
	}

	public static Quaternion InitialRotation(ItemCategory cat, float r) {
		if (cat == ItemCategory.Container) return Quaternion.Euler(0, (r - 0.5f) * 40, 0); // chests face the front
		return Quaternion.Euler(0, r * 360, 0);
	}

	public virtual Quaternion InitialRotation(float r) {
		return InitialRotation(category, r);
	}

	/// <summary>
	/// Whether an instance placed at pos, turned by rot about its origin, would be clear of the colliders in mask.
	/// </summary>
	public virtual bool FitsAtLocation(Vector3 pos, Quaternion rot, int mask) {
		if (!boundsKnown) {
			Vector3 origin = appearance.prefab.transform.position;
			localBounds = new Bounds(Vector3.zero, Vector3.zero);
			foreach (Collider c in appearance.prefab.GetComponentsInChildren<Collider>(true))
				if (!c.isTrigger) localBounds.Encapsulate(new Bounds(c.bounds.center - origin, c.bounds.size));
			boundsKnown = true;
		}
		Vector3 e = localBounds.extents;
		return Physics.OverlapSphere(pos + rot * localBounds.center, Mathf.Min(e.x, Mathf.Min(e.y, e.z)), mask).Length == 0;
	}

}

using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityScript.Lang;
using System.Collections.Generic;
using Boo.Lang.Runtime;

[Serializable]
public partial class Item : MonoBehaviour, SimpleIndexable
{
    /// <summary>
    /// BUC.None acts as "unspecified": Label prints no blessing word for it, and GenerateNamedItems
    /// uses it to mean that no BUC word was parsed.
    /// </summary>
    [NonSerialized]public BUC buc = BUC.Uncursed;
    [NonSerialized]public bool bucKnown = false;
    /// <summary>
    /// Stack size. Weight, Goodness and ScoreValue multiply by it, Label prints it and pluralises
    /// when it is above 1, and TryMerge and Unmerge move units between stacks.
    /// </summary>
    [NonSerialized]public int count = 1;
    /// <summary>
    /// Its meaning depends on type.enchantStyle: a signed bonus for Bonus, remaining charges for
    /// Charge (ChangeEnchantments keeps these at 0 or more), a time reference for Freshness, and
    /// remaining time for EquipTime. It is a float, so NetEnchantment and the weapon DPS calls
    /// truncate it.
    /// </summary>
    [NonSerialized]public float enchantment = 0;
    [NonSerialized]public bool enchantmentKnown = false;
    [NonSerialized]public int recharges = 0;
    /// <summary>
    /// Rust for iron and rot for organic items; each level lowers NetEnchantment by one, and Label
    /// takes its adjective from erosionAdjective.
    /// </summary>
    [NonSerialized]public int decay = 0; // 0..3
    /// <summary>
    /// Burning for organic items and corrosion otherwise; like decay it lowers NetEnchantment, and
    /// it must match for TryMerge to stack two items.
    /// </summary>
    [NonSerialized]public int erosion = 0; // 0..3
    [NonSerialized]public bool decayProof = false;
    [NonSerialized]public bool erosionProof = false;
    /// <summary>
    /// Rot, Rust and Corrode each spend one use instead of damaging the item, and Burn uses a
    /// nonzero value to raise the chance of flames reaching the owner.
    /// </summary>
    [NonSerialized]public int greased = 0; // number of uses of grease remaining
    [NonSerialized]public ItemType type;
    /// <summary>
    /// Set by CompoundWith and paired with the inner item's compoundedWith pointing back here. The
    /// inner item is deactivated and out of every inventory, and UseUp, HaveEquipEffect and
    /// ShopCost all pass through to it.
    /// </summary>
    [NonSerialized]public Item compoundedItem=null; // just one deep at the moment
    [NonSerialized]public Item compoundedWith = null;
    [NonSerialized]public string[] tags = null;

	/// <summary>
	/// Registry of every live item. AddToIndex inserts, OnDestroy removes, SetIndex receives the
	/// slot, and the save, debug and query methods walk it by position 0..Count()-1.
	/// </summary>
	[NonSerialized] private static SimpleIndex<Item> itemIndex = new SimpleIndex<Item>();
    /// <summary>
    /// -1 means not registered. AddToIndex only inserts and OnDestroy only removes according to
    /// this value, so repeated calls do not add or remove the item twice.
    /// </summary>
    [NonSerialized] private int index = -1;

    [NonSerialized] public Creature owner=null;
    [NonSerialized] public Shop shopOwner=null;
    [NonSerialized] public Container container=null;
    /// <summary>
    /// Clone gives copies a fresh value from Dungeon.instance.lastPickupCounter when this one is
    /// nonzero, and Compare uses it to break ties between containers, charged wands and items with
    /// differing icons.
    /// </summary>
    [NonSerialized] public int lastPickupCounter=0; // for ordering items on the ground
    /// <summary>
    /// Indexed by decay or erosion level 0..3. Label reads it only for levels above 0, and
    /// GenerateNamedItems matches entries from index 2 on, so a parsed "very " gives level 2,
    /// "thoroughly " level 3, and no adverb level 1.
    /// </summary>
    [NonSerialized] public static string[] erosionAdjective = new string[] { "un","","very ","thoroughly " };
    // Silly piece of optimization to get Input.GetButton() away from Item.LateUpdate();
    [NonSerialized] public static float sharedTimeDelta;
    /// <summary>
    /// Per-renderer colour choices. FirstCreated rolls them once from the room's random stream,
    /// SerializeTo stores each result under its array position, and Deserialize reads them back and
    /// reapplies them instead of rolling again.
    /// </summary>
    public RandomColorSpec[] randomizedColors;
    /// <summary>
    /// Chosen in OnEnable. It may stay null for items without any rigidbody, in which case
    /// VisualPosition and HotSpot fall back to the item's own transform.
    /// </summary>
    private Rigidbody rb=null;
    /// <summary>
    /// Last room visibility applied by LateUpdate; starting as Unset makes the first LateUpdate in
    /// a room apply the renderer and light state.
    /// </summary>
    private Visibility visibility = Visibility.Unset;
    /// <summary>
    /// Built in Awake; UnmanageRenderer removes entries so LateUpdate stops toggling them.
    /// </summary>
    private Renderer[] allRenderers=null;
    /// <summary>
    /// dynamicRenderers and the two material arrays below are parallel arrays of equal length built
    /// in Awake; entry i of each belongs to the same renderer, and all three stay null when no
    /// renderer qualifies.
    /// </summary>
    private Renderer[] dynamicRenderers=null;
    private Light[] lights=null;
    private Material[] dynamicDarkCubemapMaterials=null;
    private Material[] dynamicLightCubemapMaterials=null;
    // Runtime-instantiated
    private GameObject uniqueParticles=null;
    /// <summary>
    /// Destroyed and cleared by ClearSpecificIcon; Compare treats differing values as a reason to
    /// keep two otherwise equal items apart.
    /// </summary>
    private Texture specificIcon=null;
    /// <summary>
    /// Creature credited with effects when owner is null, as in ThrowAt and Break.
    /// </summary>
    [NonSerialized] public Creature blameOwner=null;
    [NonSerialized] public bool equipped=false; // Maintained by owner, not here
    /// <summary>
    /// While true, OnCollisionEnter may set breakInThrow; MonitorThrow sets it for the duration of
    /// a throw.
    /// </summary>
    private bool monitoringThrow = false;
    /// <summary>
    /// Set by a hard collision during a monitored throw; MonitorThrow checks it once per frame and
    /// breaks the item.
    /// </summary>
    private bool breakInThrow = false;
    [NonSerialized] public int equippedToSlotWhileLoading; // Not valid during play!
    /// <summary>
    /// Child objects that SetActive switches on in array order and off in reverse order, with the
    /// root activated before them and deactivated after them.
    /// </summary>
    public GameObject[] activationOrder;
    /// <summary>
    /// When set, SetActive restores each activationOrder child's local position and rotation to the
    /// values captured on the first activation.
    /// </summary>
    public bool activationResetLocalTransform;
    /// <summary>
    /// initialPosition and initialRotation are filled once, lazily, by SetActive; a null array is
    /// the signal that they have not been captured yet.
    /// </summary>
    private Vector3[] initialPosition;
    private Quaternion[] initialRotation;
    /// <summary>
    /// When true, the shopForm child is the only active child; the flag is saved and restored
    /// through SetShopForm.
    /// </summary>
    private bool shopFormOn;
    public Transform shopForm;
    /// <summary>
    /// GenerateNamedItems searches each name for the a phrase, ignoring case, and when b is not
    /// already present rewrites the first match to b and parses again. Entries are tried in order,
    /// so the longer and the unholy phrases come before "holy water", which would otherwise also
    /// match inside "unholy water". For example "2 holy waters" reaches "holy waters" and becomes
    /// "2 blessed potions of water". A chance below 1 is rolled only when a random stream is
    /// supplied, so the first "green bottles" entry applies half the time, and when it does not,
    /// the next one, with chance 1, does.
    /// </summary>
    [NonSerialized] public static EquivalentItemNamePair[] equivalentItemNamePair = new EquivalentItemNamePair[] {
        new EquivalentItemNamePair("bottle of holy water", "blessed potion of water"),
        new EquivalentItemNamePair("bottle of unholy water", "cursed potion of water"),
        // Plurals
        new EquivalentItemNamePair("bottles of holy water", "blessed potions of water"),
        new EquivalentItemNamePair("bottles of unholy water", "cursed potions of water"),
        new EquivalentItemNamePair("potion of holy water", "blessed potion of water"),
        new EquivalentItemNamePair("potion of unholy water", "cursed potion of water"),
        new EquivalentItemNamePair("potions of holy water", "blessed potions of water"),
        new EquivalentItemNamePair("potions of unholy water", "cursed potions of water"),
        // Catch more alternatives
        new EquivalentItemNamePair("unholy waters", "cursed potions of water"),
        new EquivalentItemNamePair("unholy water", "cursed potion of water"),
        new EquivalentItemNamePair("holy waters", "blessed potions of water"),
        new EquivalentItemNamePair("holy water", "blessed potion of water"),
        // US/UK spelling differences
        new EquivalentItemNamePair("scrolls of destroy armor", "scroll of destroy armour"),
        new EquivalentItemNamePair("scroll of destroy armor", "scroll of destroy armour"),
        new EquivalentItemNamePair("scrolls of repair armor", "scroll of repair armour"),
        new EquivalentItemNamePair("scroll of repair armor", "scroll of repair armour"),
        new EquivalentItemNamePair("scrolls of enchant armor", "scroll of enchant armour"),
        new EquivalentItemNamePair("scroll of enchant armor", "scroll of enchant armour"),
        new EquivalentItemNamePair("scrolls of teleport", "scroll of teleportation"),
        new EquivalentItemNamePair("scroll of teleport", "scroll of teleportation"),
        new EquivalentItemNamePair("scroll of dark", "cursed scroll of light"),
        new EquivalentItemNamePair("destroy armor", "scroll of destroy armour"),
        new EquivalentItemNamePair("jeweled wand", "jewelled wand"),
        // These are alternative names used in the html boilerplate
        new EquivalentItemNamePair("green bottles", "blessed potion of booze", 1.0f/2),
        new EquivalentItemNamePair("green bottles", "dark green potion", 100.0f/100),
        new EquivalentItemNamePair("cheese", "wedge of cheese"),
        new EquivalentItemNamePair("cheeses", "wedges of cheese"),
        new EquivalentItemNamePair("bread", "loaf of bread"),
        new EquivalentItemNamePair("sword", "shortsword", 50.0f/100),
        new EquivalentItemNamePair("sword", "longsword"),
        new EquivalentItemNamePair("money", "gold"),
        new EquivalentItemNamePair("armour", "suit"),
        new EquivalentItemNamePair("armor", "suit"),
        new EquivalentItemNamePair("breads", "loaves of bread"),
        new EquivalentItemNamePair("mjollnir", "Mjölnir"),
        new EquivalentItemNamePair("mjolnir", "Mjölnir"),
        new EquivalentItemNamePair("mjoelnir", "Mjölnir"),
    };
    /// <summary>
    /// bucNames and bucChoices are parallel: the name at index i maps to the choice set at index i,
    /// and a set of two makes GenerateNamedItems pick one at random, so "b/c" yields blessed or
    /// cursed. "cursed" is tested before "uncursed" but cannot match the start of "uncursed", so
    /// both parse as written.
    /// </summary>
    [NonSerialized] public static string[] bucNames = new string[] { "cursed", "uncursed", "blessed","b/c","b/u","c/u" };
    [NonSerialized] public static BUC[][] bucChoices = new BUC[][] { new BUC[] { BUC.Cursed }, new BUC[] { BUC.Uncursed }, new BUC[] { BUC.Blessed },
                                                                     new BUC[] { BUC.Blessed, BUC.Cursed }, new BUC[] { BUC.Blessed, BUC.Uncursed }, new BUC[] { BUC.Cursed, BUC.Uncursed}};

	/// <summary>
	/// Truncates toward zero after subtracting damage: enchantment 2.5 with decay 1 gives 1, and
	/// -1.5 with no damage gives -1.
	/// </summary>
	public virtual int NetEnchantment() { return (int)(enchantment - decay - erosion);}
	/// <summary>
	/// Non-weapons report 0; weapons ask their attack for DPS at the net enchantment, so rust and
	/// corrosion lower it.
	/// </summary>
	public virtual float DPS()
	{
		if (type.category != ItemCategory.Weapon)
			return 0;
		else
			return type.weaponAttack.DPS(NetEnchantment());
	}
	/// <summary>
	/// Matches whole entries only, so a "key=value" tag does not count as the flag "key".
	/// </summary>
	public virtual bool TagBoolean(string t)
	{
		return tags != null && System.Array.IndexOf(tags, t) >= 0;
	}
	/// <summary>
	/// A missing tag, or one with an empty value, yields def; a non-numeric value makes int.Parse
	/// throw.
	/// </summary>
	public virtual int TagInt(string t, int def)
	{
		string x = Tag(t);
		return x != string.Empty ? int.Parse(x) : def;
	}
	/// <summary>
	/// Returns the value of the first entry that begins with the name plus '='. Appending '=' stops
	/// "hp" from matching "hpmax=3"; with tags {"hp=5"}, Tag("hp") gives "5".
	/// </summary>
	public virtual string Tag(string t)
	{
		if (tags != null)
		{
			t = t + '=';
			foreach (string s in tags)
				if (s.StartsWith(t))
					return s.Substring(t.Length);
		}
		return string.Empty;
	}
	public virtual Vector3 IconCenter() { return Vector3.zero;}
	
	#region Serialization

	/// <summary>
	/// Saves the whole stack in its current equip state; trading uses the three-argument form to
	/// write a partial count.
	/// </summary>
	public void SerializeTo (TextTree r) { SerializeTo(r, count, equipped);	}
	// Writes what Deserialize reads, as n of this item (equipped or not); the subclasses add their own state.
	public virtual void SerializeTo (TextTree t, int n, bool equip)
	{
		t.Add("type", type);
		t.Add("transform", transform);
		t.Add("buc", (int)buc);
		t.Add("bucKnown", bucKnown);
		// Deserialize reads "count" with a fallback of 1.
		t.Add("count", n, 1);
		t.Add("enchantment", enchantment);
		t.Add("enchantmentKnown", enchantmentKnown);
		t.Add("recharges", recharges);
		t.Add("decay", decay);
		t.Add("erosion", erosion);
		t.Add("decayProof", decayProof);
		t.Add("erosionProof", erosionProof);
		t.Add("greased", greased);
		t.Add("compoundedItem", compoundedItem);
		t.Add("compoundedWith", compoundedWith);
		t.AddCommaList("tags", tags);
		// Owner and container are saved only as flags; Deserialize uses them to decide whether the
		// item joins its room's suspended objects, and the owner and container fields themselves
		// are not restored from them.
		t.Add("owned", (bool)owner);
		t.Add("contained", (bool)container);
		t.Add("shopFormOn", shopFormOn);
		t.Add("shopOwner", shopOwner);
		t.Add("lastPickupCounter", lastPickupCounter);
		// The saved slot separates three cases: -1000 for not equipped or no owner, -1 for an
		// equipped item whose owner reports no slot, and a real slot index of 0 or more.
		// Deserialize reads it, with -1000 as fallback, into equippedToSlotWhileLoading.
		int slot = -1000;
		if (equip && owner)
		{
			slot = owner.FindEquipmentIndex(this);
			if (slot == -1000) // the equipped projectiles
				slot = -1;
		}
		t.Add("equippedToSlot", slot, -1000);
		// Colour results are keyed by their array index as text, "0", "1" and so on, which
		// Deserialize reads back in the same order.
		if (randomizedColors.Length > 0)
		{
			TextTree treeColor = t.Add("randomizedColors");
			for (int i = 0; i < randomizedColors.Length; i++)
				treeColor.Add(i.ToString(), randomizedColors[i].result);
		}
	}
	public virtual void SerializeTradeableTo (TextTree r, int n)
	{
		Item def = compoundedItem;
		compoundedItem = null;
		if (compoundedWith)
			Debug.LogError("Cannot SerializeTradeable compound");
		else
		{
			SerializeTo(r, n, false);
			if (def)
			{
				compoundedItem = def;
				TextTree c = r.Add("compoundItemInPlace");
				def.compoundedWith = null;
				def.SerializeTo(c, def.count, false);
				def.compoundedWith = this;
			}
		}
	}
	public virtual void DeserializeTradeable (TextTree r)
	{
		Deserialize(r);
		if (r.GetBoolean("compoundItemInPlace"))
		{
			TextTree c = r.Subtree("compoundItemInPlace");
			compoundedItem = c.GetItemType("type").GenerateForDeserialization();
			compoundedItem.DeserializeTradeable(c);
			compoundedItem.compoundedWith = this;
		}
	}
	public virtual void Deserialize (TextTree t)
	{
		var self_ = this;
		// this.g_o is set automatically after create or deserialization, by SimpleIndex
		t.GetTo("transform", transform);

		// The BUC is stored as its integer value.
		buc = (BUC)t.GetInt("buc");
		bucKnown = t.GetBoolean("bucKnown");
		count = t.GetInt("count", 1);
		enchantment = t.GetFloat("enchantment");
		enchantmentKnown = t.GetBoolean("enchantmentKnown");
		recharges = t.GetInt("recharges");
		decay = t.GetInt("decay");
		erosion = t.GetInt("erosion");
		decayProof = t.GetBoolean("decayProof");
		erosionProof = t.GetBoolean("erosionProof");
		greased = t.GetInt("greased");
        compoundedItem = t.GetItem("compoundedItem");
        compoundedWith = t.GetItem("compoundedWith");

		tags = t.GetCommaList("tags");

		bool isOwned = t.GetBoolean("owned");
		bool isContained = t.GetBoolean("contained");
		// Loose items register with the room at their restored position. The transform was read
		// first for this reason: with no owner set, CurrentRoom looks the room up from
		// VisualPosition.
		if (!isOwned && !isContained && !compoundedWith) // The other situations load their own loose containers
		{
			Room room = CurrentRoom();
			if (room)
				room.AddSuspendedObject(this);
		}

		// Applies the saved form; SetShopForm toggles children only when it differs from the
		// current state.
		SetShopForm(t.GetBoolean("shopFormOn"));
		shopOwner = t.GetSpecialWalls("shopOwner") as Shop;
		lastPickupCounter = t.GetInt("lastPickupCounter");
		var ets = t.GetInt("equippedToSlot", -1000);
		equippedToSlotWhileLoading = ets; // Noone much cares about this for non-creature items - I or a parent object places and if necessary reequips all items
		equipped = false; // For now; if it should be equipped, Creatures will equip it later


		// Restored colours are pushed onto the materials at once rather than rolled again.
		if (randomizedColors.Length > 0) {
			var treeColor = t.Subtree("randomizedColors");
			for (var i = 0; i < randomizedColors.Length; i++)
				randomizedColors[i].result = treeColor.GetColor(i.ToString());
			self_.SetRandomizedColors();
		}
	}
	
	/// <summary>
	/// Writes "count" and then one subtree per index, named by the index as text; DeserializeAll
	/// expects exactly this layout.
	/// </summary>
	public static void SerializeAllTo (TextTree t)
	{
		t.Add("count", itemIndex.Count());
		for (int i=0; i < itemIndex.Count(); i++)
		{
			TextTree r = t.Add(i.ToString());
			Item item = itemIndex.Find(i);
			item.SerializeTo(r);
		}
	}

	public static void DeserializeAll (TextTree t)
	{
		if (itemIndex.Count() != 0)
			Debug.LogError("Items exist already.");

		int n = t.GetInt("count");
		for (int i = 0; i < n; i++)
		{
			TextTree r = t.Subtree(i.ToString());
			Item self_ = r.GetItemType("type").GenerateForDeserialization();
		}
		for (int i = 0; i < n; i++)
		{
			TextTree r = t.Subtree(i.ToString());
			Item item = itemIndex.Find(i);
			item.Deserialize(r);
		}
	}
	#endregion
	
	#region SimpleIndexable functions and extras

	public virtual void SetIndex (int i) {	index = i;}
	public virtual int GetIndex () {	return index;}
	public static string DebugText () { return "I: "+itemIndex.Count();}
	public static int TotalItems () { return itemIndex.Count();}
	/// <summary>
	/// An item with a shop owner counts as in a shop even while a creature holds it; only shop-free
	/// items are split between inventories and everything else.
	/// </summary>
	public static string DebugInfo ()
	{
		int nInShop = 0, nOwned=0, nOther=0;
		for (int i=0; i < itemIndex.Count(); i++)
		{
			Item item = itemIndex.Find(i);
			if (item.shopOwner)
				nInShop++;
			else if (item.owner)
				nOwned++;
			else
				nOther++;
		}
		return nInShop+" items in shops\n"+nOwned+" items in inventories\n"+nOther+" other items\n";
	}
	/// <summary>
	/// Negative indices, such as the -1 of an unregistered item, give null without touching the
	/// index.
	/// </summary>
	public static Item FindIndex (int i)
	{
		if (i < 0)
			return null;
		else
			return itemIndex.Find(i);
	}

	/// <summary>
	/// Linear scan of the whole registry in index order; the result keeps that order and is empty
	/// when nothing matches.
	/// </summary>
	public static Item[] All(System.Func<Item, bool> f)
	{
		var a = new UnityScript.Lang.Array();
		for (var i=0; i < itemIndex.Count(); i++) {
			var x = itemIndex.Find(i);
			if (f(x))
				a.Add(x as Item);
		}
		return a.ToBuiltin(typeof(Item)) as Item[];
	}
	#endregion
	
	/// <summary>
	/// Runs when an item is first made rather than loaded; the only work here is rolling the
	/// randomised colours from the room's stream and applying them.
	/// </summary>
	public virtual void FirstCreated (Room room)
	{
		var self_ = this;

		// Handle colors here
		if (randomizedColors.Length > 0) {
			if (!room)
				Debug.LogError("Creation requires room", this);
			foreach(var rc in randomizedColors)
				rc.Randomize(room.rnd);
			self_.SetRandomizedColors();
		}
	}
	
	/// <summary>
	/// Writes each spec's chosen colour into its renderer's material property.
	/// </summary>
	private void SetRandomizedColors() {
		foreach (var rc in randomizedColors)
			rc.renderer.material.SetColor(rc.color, rc.result);
	}
	
	/// <summary>
	/// Weapon classes of 100 and above mark projectiles; Launcher maps such a class 100+k back to
	/// launcher class k, and IsLauncherFor compares that k with this item's own class.
	/// </summary>
	public virtual bool IsProjectile () { return (int)type.weaponClass >= 100;}
	public virtual bool IsThis (Item it) { return it == this;}
	public virtual ToolSlotType ToolSlot () { return ToolSlotType.None; }
	public virtual WeaponClass Launcher ()
	{
		if ((int)type.weaponClass >= 100)
			return (WeaponClass)((int)type.weaponClass - 100);
		else
			return WeaponClass.None;
	}
	public virtual bool IsLauncher () { return type.weaponClass == WeaponClass.Bow || type.weaponClass == WeaponClass.Crossbow || type.weaponClass == WeaponClass.Pistol;}
	public virtual bool IsLauncherFor (Item projectile) { return type.weaponClass != WeaponClass.None && projectile.Launcher() == type.weaponClass; }
	/// <summary>
	/// Setting the state it already has is logged as an error. Equip effects are skipped for
	/// projectiles and while a game loads, and the owner's carried weight is recomputed each time.
	/// </summary>
	public virtual void SetEquipped (bool on)
	{
		if (equipped == on)
			Debug.LogError("Already "+(!on ? "un" : "")+"equipped "+LabelThe(), gameObject);
		equipped = on;
		if (!IsProjectile() && !Dungeon.loadingGame)
			HaveEquipEffect(on);
		if (owner)
			owner.inventory.RecalculateWeight();
	}
    public virtual void AddToIndex()
    {
        if (index < 0)
            itemIndex.Add(this);
    }
    /// <summary>
    /// On destruction the item leaves its owner's or container's inventory, except while the
    /// application quits, and then leaves the registry.
    /// </summary>
    public virtual void OnDestroy()
    {
        if (owner || container)
        {
            // The Items Trash Room is also loosely handled - it's never dismantled, just the contents don't exist anymore
            // And all the inventories are destroyed as well, all the creatures too.
            if (!Dungeon.applicationIsQuitting)
                RemoveFromInventories();
        }
        if (index >= 0)
            itemIndex.Remove(this);
    }
	/// <summary>
	/// rb becomes the rigidbody named by a PrimaryRigidbody child if there is one, else this
	/// object's own rigidbody, else the first rigidbody found among the children.
	/// </summary>
	public virtual void OnEnable()
	{
		// Reset any snagged data regarding the physics on this item when it is reactivated
        // There _are_ however some items that don't have rigid bodies, e.g Ghost ring
        var primary = GetComponentInChildren(typeof(PrimaryRigidbody)) as PrimaryRigidbody;
        rb = primary ? primary.primaryRigidbody : rigidbody;
		Component[] rb_array = GetComponentsInChildren(typeof(Rigidbody));
		foreach (Rigidbody r in rb_array)
		{
			if (!rb)
				rb = r;
			// Every rigidbody in the hierarchy is visited, not just rb, and only the non-kinematic
			// ones have their motion cleared.
			if (!r.isKinematic)
			{
				r.velocity = Vector3.zero;
				r.angularVelocity = Vector3.zero;
			}
		}
	}
	/// <summary>
	/// Drops r from allRenderers so LateUpdate's visibility pass no longer switches it; a renderer
	/// not in the array leaves it unchanged.
	/// </summary>
	public virtual void UnmanageRenderer (Renderer r)
	{
		var i = System.Array.IndexOf(allRenderers, r);
		if (i >= 0)
		{
			var newAll = new Renderer[allRenderers.Length-1];
			var k = 0;
			foreach (var z in allRenderers)
				if (z != r)
					newAll[k++] = z;
			allRenderers = newAll;
		}
	}

	public virtual void Start()
	{
	}

    /// <summary>
    /// Caches lights and renderers once, and for renderers that use a cubemap pairs the original
    /// material with a darker variant that LateUpdate swaps in when the room is not fully lit.
    /// </summary>
    public virtual void Awake()
    {
        var self_ = this;

        // The shopForms child of the skull for some reason does not enable itself
        if (shopForm)
            self_.SetShopFormChildrenActive();
        
        lights = GetComponentsInChildren<Light>();
        allRenderers = GetComponentsInChildren<Renderer>();

        UnityScript.Lang.Array a = new UnityScript.Lang.Array();
        foreach (Renderer r in allRenderers)
        {
            // Renderers qualify if their shared material has a "_Cube" property or they carry
            // AlternateMaterialsJustForItems.
            if (r.sharedMaterial.HasProperty("_Cube") || r.GetComponent<AlternateMaterialsJustForItems>())
                a.Add(r);
        }
        if (a.length > 0)
        {
            dynamicRenderers = a.ToBuiltin(typeof(Renderer)) as Renderer[];
            dynamicDarkCubemapMaterials = new Material[dynamicRenderers.Length];
            dynamicLightCubemapMaterials = new Material[dynamicRenderers.Length];

            // If we don't make a copy, when the bright cubemap is loaded we're altering the prefabs!
            for (int i = 0; i < dynamicRenderers.Length; i++)
            {
                // The unchanged shared material serves as the lit variant.
                Material mat = dynamicRenderers[i].sharedMaterial;
                dynamicLightCubemapMaterials[i] = mat;

                // Only the ItemSample skulls have this script so far
                var alt = dynamicRenderers[i].gameObject.GetComponent<AlternateMaterialsJustForItems>();
                Material nocmat = null;
                if (alt)
                    nocmat = alt.noCubemaps;

                // Without an explicit alternative, the dark variant is a copy of the material
                // using the "Specular" shader, cached under a key built from the source material's
                // instance id, so every renderer sharing that material reuses one copy.
                if (!nocmat)
                {
                    string s = "darkmat-" + mat.GetInstanceID();
                    nocmat = Util.GetSharedMaterial(s);
                    if (!nocmat)
                    {
                        nocmat = UnityEngine.Object.Instantiate(mat) as Material;
                        nocmat.shader = Shader.Find("Specular");
                        Util.SetSharedMaterial(s, nocmat);
                    }
                }
                dynamicDarkCubemapMaterials[i] = nocmat;
            }
        }
    }

    public virtual Vector3 VisualPosition ()
	{
		return rb ? rb.transform.position : transform.position;
	}
	/// <summary>
	/// Owned items report their owner's room; others use the room at their visual position, which
	/// may be null.
	/// </summary>
	public virtual Room CurrentRoom () { return owner ? owner.CurrentRoom() : Dungeon.instance.RoomAt(VisualPosition());}
	/// <summary>
	/// Rots the item away once time has moved on and freshness has fallen below -0.5; with this
	/// class's Freshness, items without a freshness style report 0 and never qualify.
	/// </summary>
	public virtual void TimePasses (float t)
	{
		if (t > 0 && Freshness() < -0.5f)
			RotAway();
	}
	/// <summary>
	/// Runs every frame for each item: spawn particles for identified uniques, destroy roomless
	/// items, pass time, re-register in suspended rooms, and refresh visibility when the room's
	/// level has changed.
	/// </summary>
	public virtual void LateUpdate ()
	{
		var self_ = this;

		if (!Dungeon.instance)
			return;

		// A late check once variables have been set; the creating code might set the flag anyway, but what about subsequent reinits when it 
		if (type.unique && type.identified && !uniqueParticles && type.uniqueParticlesPrefab)
		{
			// Spawned once and parented to the item so it follows it; the uniqueParticles check
			// prevents a second copy.
			uniqueParticles = Instantiate(type.uniqueParticlesPrefab, transform.position, transform.rotation) as GameObject;
			uniqueParticles.transform.parent = transform;
		}

		Room room = CurrentRoom();
		// An unowned item outside every room, or an owned one whose owner has no room, is
		// destroyed outright.
		if (!room) {
			Debug.LogError("Item has no room!", this);
			Destroy(gameObject);
			return;
		}

		// Every item advances by the same shared delta.
		TimePasses(sharedTimeDelta);

		// Unowned items in a suspended room other than the start room add themselves every frame;
		// the start room is exempt from this and from the visibility changes below.
		if (room.suspended && room != Dungeon.instance.startRoom && !owner)
			room.AddSuspendedObject(self_);

		if (room.visibility != visibility && room != Dungeon.instance.startRoom) {
			visibility = room.visibility; // Done here, because stuff put into the cargo area disables itself

			// Renderers may have been destroyed, hence the null check. Renderers and lights are on
			// only for visibility values of 3 or more, while the cubemap swap uses the lit
			// material only at exactly Visibility.Light.
			for (var i=0; i < allRenderers.Length; i++)
				if (allRenderers[i])
					allRenderers[i].enabled = (int)visibility >= 3;
			if (dynamicRenderers != null)
				for (var i=0; i < dynamicRenderers.Length; i++)
					dynamicRenderers[i].sharedMaterial = visibility != Visibility.Light ? dynamicDarkCubemapMaterials[i] : dynamicLightCubemapMaterials[i];
			if (lights != null)
				foreach(var l in lights)
					l.enabled = (int)visibility >= 3;
		}
	}

	/// <summary>
	/// Orders by visible damage: total of erosion and decay first, then decay, then erosion, then
	/// greased before ungreased. For example, decay 1 erosion 0 and decay 0 erosion 1 tie on total
	/// 1, and the second sorts first for its lower decay.
	/// </summary>
	public static int VisibleStuffSort (Item a, Item b)
	{
		int cmp = (a.erosion + a.decay).CompareTo(b.erosion+b.decay);
		if (cmp != 0) return cmp;
		cmp = a.decay.CompareTo(b.decay);
		if (cmp != 0) return cmp;
		cmp = a.erosion.CompareTo(b.erosion);
		if (cmp != 0) return cmp;
		cmp = (a.greased==0).CompareTo(b.greased==0);
		return cmp;
	}
	
	/// <summary>
	/// Inventory order: category heading text, then category, then equipped items first in slot
	/// order. Equal types compare food labels, unknown BUC before known and known ones by BUC
	/// value, unknown enchantment before known and higher known enchantment first, then visible
	/// damage and the knowledge note. Different types compare spellbook skill, then unidentified
	/// before identified, by identified name or appearance. Remaining ties split by shop and price,
	/// and containers or differing icons by pickup order.
	/// </summary>
	public static int Compare (Item a, Item b)
	{
		// Currently comparing type.category, then type.identifiedName if both are identified
		// Actually seems pretty logical.
		int cmp = Dungeon.inventoryCategoryHeading[(int)a.type.category].CompareTo(Dungeon.inventoryCategoryHeading[(int)b.type.category]);
		if (cmp != 0) return cmp;
		cmp = a.type.category.CompareTo(b.type.category);
		if (cmp == 0)
		{
			if (a.equipped && !b.equipped)
				return -1;
			else if (!a.equipped && b.equipped)
				return 1;
			else if (a.equipped && b.equipped)
				return a.owner.FindEquipmentIndex(a).CompareTo(b.owner.FindEquipmentIndex(b));
            else if (a.type == b.type)
            {
                Food fa = a as Food;
                if (fa)
				{
					cmp = fa.CompareLabel().CompareTo((b as Food).CompareLabel());
					if (cmp != 0)
						return cmp;
				}
				if (a.bucKnown)
				{
					if (b.bucKnown)
						cmp = a.buc.CompareTo(b.buc);
					else
						cmp = 1;
				}
				else if (b.bucKnown)
					cmp = -1;
				else
					cmp = 0;
                if (cmp == 0)
                {
                    if (a.enchantmentKnown)
                    {
                        if (b.enchantmentKnown)
                            cmp = b.enchantment.CompareTo(a.enchantment);
                        else
                            cmp = 1;
                    }
                    else if (b.enchantmentKnown)
                        cmp = -1;
                    if (cmp == 0)
                    {
                        cmp = VisibleStuffSort(a, b);
						if (cmp != 0)
							return cmp;
						// Charge-style wands with charges left, or with unknown charges, are
						// ordered by pickup order and then instance id, so two distinct such wands
						// never compare as equal.
						if (cmp == 0 && a.type.category == ItemCategory.Wand && a.type.enchantStyle == EnchantStyle.Charge)
						if (a.enchantment != 0 || !a.enchantmentKnown) {
							cmp = a.lastPickupCounter.CompareTo(b.lastPickupCounter);
							if (cmp == 0)
								cmp = a.GetInstanceID().CompareTo(b.GetInstanceID());
						}
                    }
                }
                // The knowledge note is the last tie-breaker between items of the same type.
                if (cmp == 0)
                    cmp = (a.type.knowledge).CompareTo(b.type.knowledge);
            }
            else
            {
                // Here we compare (different) item types
                if (a.type.category == ItemCategory.Spellbook)
                {
                    // Spellbooks of different types group by required skill before any name
                    // comparison.
                    cmp = a.type.skillRequired.CompareTo(b.type.skillRequired);
					if (cmp != 0)
						return cmp;
                }
                // Unidentified types sort before identified ones; identified ones go by identified
                // name.
                if (a.type.identified)
                {
                    if (b.type.identified)
                        cmp = a.type.identifiedName.CompareTo(b.type.identifiedName);
                    else
                        cmp = 1;
                }
                else if (b.type.identified)
                    cmp = -1;
                else
                {
                    // Two unidentified types are ordered by appearance name, then by visible
                    // damage.
                    cmp = a.type.appearance.name.CompareTo(b.type.appearance.name);
                    if (cmp == 0)
                        cmp = VisibleStuffSort(a, b);
                }
            }
        }

        // If this is not commented out, there's a bunch of duplicates of everything that's been unstacked in the Your Possessions screen
        if (cmp == 0)
        {
            // Shop takes precedence over specificIcon - otherwise the player might swipe items for a different shop (which leads to deadlock)
            // specificIcon here means either the icon was taken off because of compounding, or exclusive to a container (not strictly true now, because unholy krunks)
            if (a.shopOwner != b.shopOwner)
                cmp = (a.shopOwner ? a.shopOwner.GetInstanceID() : 0).CompareTo(b.shopOwner ? b.shopOwner.GetInstanceID() : 0);
            else if (a.shopOwner)
                cmp = a.shopOwner.Price(a).CompareTo(a.shopOwner.Price(b));
        }

		// Containers, and items whose specific icons differ, are kept apart by pickup order and
		// instance id even when everything else matched.
		if (cmp == 0)
			if (a.type.category == ItemCategory.Container || a.specificIcon != b.specificIcon) {
				cmp = a.lastPickupCounter.CompareTo(b.lastPickupCounter);
				if (cmp == 0)
					cmp = a.GetInstanceID().CompareTo(b.GetInstanceID());
			}

		return cmp;
	}
    /// <summary>
    /// True only for a loose item lying in the world, outside shops and containers, that is not
    /// itself a container, whose type does not forbid unbuilding and has a positive frequency.
    /// </summary>
    public virtual bool IsUnbuildable ()
    {
        return !owner && !container && !shopOwner && type.category != ItemCategory.Container && !type.neverUnbuild && type.frequency > 0;
    }
    /// <summary>
    /// Walks the registry and frees every item's specific icon texture.
    /// </summary>
    public static void ClearAllSpecificIcons()
    {
        int n = itemIndex.Count();
        for (int i = 0; i < n; i++)
            itemIndex.Find(i).ClearSpecificIcon();
    }
    public virtual void ClearSpecificIcon ()
    {
        Destroy(specificIcon);
        specificIcon = null;
    }
    public virtual Texture SpecificIcon ()
    {
        return type.Icon();
    }
    /// <summary>
    /// Items with randomised colours go through the virtual SpecificIcon, which in this class also
    /// returns the type icon.
    /// </summary>
    public virtual Texture Icon ()
    {
        if (randomizedColors.Length > 0)
            return SpecificIcon();
        else
            return type.Icon();
    }
	/// <summary>
	/// Categories listed in Dungeon.categoryAlwaysPair count as plural even for a single item, and
	/// ItIs uses the same table.
	/// </summary>
	public virtual bool IsPlural ()
	{
		return count > 1 || Dungeon.categoryAlwaysPair[(int)type.category];
	}
	public virtual string ItIs ()
	{
		return Dungeon.categoryAlwaysPair[(int)type.category] ? "they're" : "it's";
	}
	public virtual float Weight ()
	{
		return type.weight * count;
	}

	public virtual string TypeLabel (bool plural)
	{
		return type.Label(type.identified, plural, true);
	}
	/// <summary>
	/// Picks the comparison baseline: arrow for projectiles, else longsword if that type is
	/// identified, else shortsword if identified, else dagger. It then identifies the type and
	/// enchantment for good, and prefixes the full name only when doing so changed the label.
	/// </summary>
	public virtual string AppraisalOfWeapon ()
	{
		string versus = "dagger";
		if (IsProjectile())
			versus = "arrow";
		else if (Dungeon.ItemTypeNamed("longsword", ItemCategory.Weapon).identified)
			versus = "longsword";
		else if (Dungeon.ItemTypeNamed("shortsword", ItemCategory.Weapon).identified)
			versus = "shortsword";

		string old_label=LabelX();
		IdentifySilently();
		enchantmentKnown = true;

		// Always show the enchantment, even if appraising a dull sword
		string app = Appraisal(versus);

		if (old_label != LabelX()) // Feels more natural to me to be unnamed after appraisal
			app = "That is "+LabelA()+".\n"+UI.Capitalize(app);

		return app;
	}
	public virtual string Appraisal () { return Appraisal(string.Empty);}
	/// <summary>
	/// Builds a prose description from the identified type name with an article: "The mighty" for
	/// uniques, "A pair of" for paired categories, "An" before a vowel, else "A". Weapons get
	/// damage, weight, enchantment, larger-foe, skill and effect sentences against the baseline
	/// type, which defaults to the category's archetype; armour lists stat effects and weight;
	/// other categories are described by use or weight.
	/// </summary>
	public virtual string Appraisal (string versus)
	{
		string answer = type.Label(true, false, true);
		if (type.unique)
			answer = "The mighty "+answer;
		else if (Dungeon.categoryAlwaysPair[(int)type.category])
			answer = "A pair of "+answer;
		else if ("aeiou".IndexOf(answer[0]) >= 0)
			answer = "An "+answer;
		else
			answer = "A "+answer;

		if (string.IsNullOrEmpty(versus))
			versus = Dungeon.categoryArchtype[(int)type.category];
		ItemType vs = Dungeon.ItemTypeNamed(versus, type.category);

		if (type.category == ItemCategory.Weapon)
		{
			if (string.IsNullOrEmpty(versus))
			{
				versus = "dagger";
				vs = Dungeon.ItemTypeNamed(versus, type.category);
			}
			// The baseline and this type are compared unenchanted; DPSL is this type's figure
			// against larger foes.
			float basedpsor0 = vs.weaponAttack.DPS(0);
			float dpsor0 = type.weaponAttack.DPS(0);
			float dpsl0 = type.weaponAttack.DPSL(0);
			int percentageLess = 0;
			
			answer += " is ";
			
			// "normally" signals that this comparison ignores the item's own enchantment, which a
			// later sentence covers.
			if (enchantment != 0)
				answer += "normally ";
			
			if (type.identifiedName == versus)
				answer += "a trusty weapon";
			else
			{
				// Ratios are rounded to the nearest 5 percent as round(ratio*20)*5. A ratio of 1.2
				// gives 120 and "20% better than"; 1.02 rounds to 100 and, being above the
				// baseline, reads "slightly better than"; 0.5 gives "half as good as".
				percentageLess = Mathf.RoundToInt(dpsor0 / basedpsor0 * 20)*5;
				if (dpsor0 == basedpsor0)
					answer += "as good as";
				else if (percentageLess == 100)
				if (dpsor0 < basedpsor0)
					answer += "almost as good as";
				else 
					answer += "slightly better than";
				else if (percentageLess == 200)
					answer += "twice as good as";
				else if (percentageLess == 50)
					answer += "half as good as";
				else if (dpsor0 < basedpsor0)
					answer += (100-percentageLess)+"% less damaging than";
				else 
					answer += (percentageLess-100)+"% better than";
				
				answer += " a typical "+versus;
				
				// A shorter attack duration means a faster weapon, so the clause explains or
				// qualifies the comparison depending on which side of the baseline the damage
				// fell.
				if (type.weaponAttack.duration < vs.weaponAttack.duration)
					answer += dpsor0 >= basedpsor0 ? ", partly because of its faster speed" : ", despite its faster speed";
				else if (type.weaponAttack.duration > vs.weaponAttack.duration)
					answer += dpsor0 <= basedpsor0 ? ", partly because of its slower speed" : ", despite its slower speed";
			}
			
			answer += ".";
			
			if (!Equals(type, vs))
			{
				// Weight thresholds: more than 1.7 times the baseline is "much heavier", less than
				// 1/1.7 of it "much lighter".
				if (type.weight > 1.7f*vs.weight)
					answer += " It is much heavier than "+vs.LabelA();
				else if (type.weight > vs.weight)
					answer += " It is heavier than "+vs.LabelA();
				else if (type.weight*1.7f < vs.weight)
					answer += " It is much lighter than "+vs.LabelA();
				else if (type.weight < vs.weight)
					answer += " It is lighter than "+vs.LabelA();
				else
					answer += " It is as heavy as "+vs.LabelA();
				
				answer += ".";
			}

			// Enchantment
			float dpsse = type.weaponAttack.DPS((int)enchantment);
			int percentageLessE = Mathf.RoundToInt(dpsse / basedpsor0 * 20)*5;
			if (enchantment > 0) {
				answer += " With its enchantment, yours is ";
				bool ret = false;
				if (percentageLessE == 100) //~0
				{
					answer += "about the same";
					ret = true;
				}
				else if (percentageLessE == percentageLess)
					answer += "not much better";
				else if (percentageLessE < 100) //~0
					answer += "only "+(100-percentageLessE)+"% less damaging";
				else if (percentageLessE == 200) //~0
				{
					answer += "twice as good";
					ret = true;
				}
				else
					answer += (percentageLessE-100)+"% better";
				if (type.identifiedName != versus)
					answer += (percentageLessE != 100 ? " than" : " as")+" one";
				answer += ".";
			} else if (enchantment < 0) {
				answer += " In its poor state, yours is ";
				bool ret = false;
				if (percentageLessE == 100) //~0
				{
					answer += "about the same";
					ret = true;
				}
				else if (percentageLessE == percentageLess)
					answer += "not much worse";
				else if (percentageLessE == 50)
				{
					answer += "half as good";
					ret = true;
				}
				else if (percentageLessE == 0)
					answer += "almost useless";
				else if (percentageLessE < 100) //~0
					answer += (100-percentageLessE)+"% worse";
				else
					answer += "only "+(percentageLessE-100)+"% better";
				if (percentageLessE != 0 && type.identifiedName != versus)
					answer += (!ret ? " than" : " as")+" one";
				answer += ".";
			}

			// Longrun comparison
			int percentageLessL = Mathf.RoundToInt(dpsl0 / dpsor0 * 20)*5;
			// Compares this type's larger-foe DPS with its normal DPS: 1.5 times as much rounds to
			// 150 and reads "50% better against larger foes than against others". The "However"
			// opening depends on whether the enchanted percentage was above 100.
			if (dpsl0 > dpsor0) {
				answer += (percentageLessE > 100 ? " It is " : " However, it is ");
				if (percentageLessL == 100)
					answer += "a little better";
				else if (percentageLessL == 200)
					answer += "twice as good";
				else
					answer += (percentageLessL-100)+"% better";
				answer += " against larger foes "+(percentageLessL != 200 ? "than" : "as")+" against others.";
			} else if (dpsl0 < dpsor0) {
				answer += (percentageLessE <= 100 ? " It is " : " However, it is ");
				if (percentageLessL == 100)
					answer += "a little less";
				else if (percentageLessL == 50)
					answer += "half as";
				else
					answer += (100-percentageLessL)+"% less";
				answer += " effective against larger foes "+(percentageLessL != 50 ? "than" : "as")+" against others.";
			}
            float hitbonus = RandomStream.DiceAverage(type.weaponAttack.toHitBonus);
            
			// A negative value selects "You will" and leaves out the reassurance, while zero or
			// more adds "but you look perfectly capable"; it also gates the unwieldy remark.
			int skillDamageWith = Player.SkillDamageWith(type);

			// Now a skill has been chosen, be more detailed
			if ((int)type.skillLevelRequired > 1) {
				// If the skill wasn't too high, the expected toHit gotten upto now will be about right.
				answer += (skillDamageWith < 0 ? " You will " : " Some ");
				if (type.skillLevelRequired == SkillLevel.Basic)
					answer += "need a little practice";
				else if (type.skillLevelRequired == SkillLevel.Skilled)
					answer += "require practice with "+Dungeon.skillItemName[(int)type.skillRequired];
				else
					answer += "take quite some skill with "+Dungeon.skillItemName[(int)type.skillRequired];
				answer += " to use it well";
				
				if (skillDamageWith >= 0)
					answer += ", but you look perfectly capable";
				answer += ".";
			}
            else if (hitbonus > 0)
                answer += " You will find it pretty simple to use.";
            else if (hitbonus < 0 && skillDamageWith <= 0)
                answer += " It can be a bit unwieldy.";

			// Effects
			if (type.weaponAttack.effect) {
				// The effect prefab may carry Damage, SkillBasedDamage or both; an effect with
				// neither is only mentioned generically, and an effectRate below 1 is spoken as a
				// fraction of hits.
				Damage d = type.weaponAttack.effect.GetComponent<Damage>();
				SkillBasedDamage sk = type.weaponAttack.effect.GetComponent<SkillBasedDamage>();
				if (d && !string.IsNullOrEmpty(d.attack.name)) {
					answer += " It will "+d.attack.name+" foes ";
					if (type.weaponAttack.effectRate < 1)
						answer += Util.FractionAsWords(type.weaponAttack.effectRate)+" of the time";
					else
						answer += "whenever";
					answer += " you hit them.";
				}
				if (sk)
					answer += " It gains extra effectiveness with your "+Dungeon.skillDescription[(int)sk.skill]+".";
				if (!d && !sk)
					answer += " It has some other effects too.";
			}
		} else if (type.IsArmour()) {
			// Only stats with a non-empty name on the player are mentioned; the first starts the
			// sentence and later ones add "It will also".
			EquipIncreaseStat[] ei = null;
			if (type.effects)
				ei = type.effects.GetComponentsInChildren<EquipIncreaseStat>(true);
			if (ei != null && ei.Length > 0) {
				bool first = true;
				for (int i=0; i < ei.Length; i++) {
					Stat rs = Player.creature.stats[(int)ei[i].stat];
					if (!string.IsNullOrEmpty(rs.name)) {
						if (first) {
							answer += " can be worn to ";
							first = false;
						} else
							answer += " It will also ";
						
						if (ei[i].amountExtra < 0)
							answer += "reduce";
						else
							answer += "improve";
						answer += " your "+rs.name;
						// amountMultiple above 1 reads "significantly", exactly 0 "by a fixed
						// amount", between 0 and 1 "a bit", and exactly 1 adds nothing;
						// amountExtra of 0 means the effect comes only from enchantment.
						if (ei[i].amountMultiple > 1)
							answer += " significantly";
						else if (ei[i].amountMultiple == 0)
							answer += " by a fixed amount";
						else if (ei[i].amountMultiple < 1)
							answer += " a bit";
						
						if (ei[i].amountExtra == 0)
						{
							answer += ", but only when enchanted";
							if (enchantment > 0)
								answer += ", which it is";
							if (enchantment < 0)
								answer += ", negatively in this case";
						}
						
						answer += ".";
					}
				}
			}
			
			if (!Equals(type, vs))
			{
				if (type.weight > 1.7f*vs.weight)
					answer += " It is much heavier than "+vs.LabelA();
				else if (type.weight > vs.weight)
					answer += " It is heavier than "+vs.LabelA();
				else if (type.weight*1.7f < vs.weight)
					answer += " It is much lighter than "+vs.LabelA();
				else if (type.weight < vs.weight)
					answer += " It is lighter than "+vs.LabelA();
				else
					answer += " It is about the same weight as "+vs.LabelA();
				
				answer += ".";
			}

		} else {
			ItemType coin = Dungeon.ItemTypeNamed("coin", ItemCategory.Coin);
			ItemType water = Dungeon.ItemTypeNamed("water", ItemCategory.Potion);
			if (type.category == ItemCategory.Coin)
				answer += " is exchangeable for goods and services";
			else if (type.category == ItemCategory.Potion)
				answer += " can be quaffed. Enjoy potions in moderation.";
			else {
				// Weight is expressed in potions of water when it rounds to more than one, else in
				// coins: 12.4 potions rounds to 12 and reads "weighs the same as 12 potions". Coin
				// counts are truncated and divided as integers before rounding, so 250 coins gives
				// 250/100 = 2 and prints as 200.
				int potionsPer = Mathf.RoundToInt(type.weight / water.weight);
				if (potionsPer <= 1) {
					int coinsPer = (int)(type.weight / coin.weight);
					if (coinsPer <= 20)
						answer += " weighs the same as "+coinsPer+" coins";
					else if (coinsPer >= 200)
						answer += " weighs about the same as "+(Mathf.RoundToInt(coinsPer/100)*100)+" coins";
					else
						answer += " weighs about the same as "+(Mathf.RoundToInt(coinsPer/10)*10)+" coins";
					answer += ", which is suprisingly light";
				} else if (potionsPer < 5)
					answer += " weighs about the same as "+potionsPer+" potions";
				else if (potionsPer <= 30)
					answer += " weighs the same as "+potionsPer+" potions";
				else
					answer += " weighs about the same as "+(Mathf.RoundToInt(potionsPer/10)*10)+" potions";
				answer += ".";
			}
		}
		if (type.unique)
			answer += " Take care, it is a one-of-a-kind.";

		return answer;
	}
	public virtual float Freshness () {
		// f = (enchantment - player time + enchantmentExpect) / enchantmentExpect, scaled by
		// 3/(3+decay). With enchantment 500, time 1200 and expect 1000, f is 0.3, and with decay 1
		// it becomes 0.225, which EnchantmentLabel calls "old". Falling below -0.2 reveals the
		// enchantment as a side effect; other styles, or no player, give 0.
		if (type.enchantStyle == EnchantStyle.Freshness && Player.creature) {
			double f = (enchantment - Player.creature.time + type.enchantmentExpect) / type.enchantmentExpect;
			if (decay > 0)
				f = f * 3 / (3 + decay);
			if (f < -0.2f)
				enchantmentKnown = true;
			return (float)f;
		} else
			return 0;
	}
	public virtual string EquipAdjective () {
		return Dungeon.categoryEquipName[(int)type.category];
	}
	public virtual string EquipTimeDescription ()
	{
		// Zero remaining time reads "used up"; any other value is formatted by Util.TimeString.
		return enchantment != 0 ? (Util.TimeString(enchantment)+" remaining") : "used up";
	}
	
	/// <summary>
	/// Temporarily marks BUC, enchantment and the type as known to build the full name, then
	/// restores all three flags; type.identified is shared by every item of the type, and it is
	/// back to its old value before return.
	/// </summary>
	public virtual string LabelAFullyIdentified ()
	{
		bool buc = bucKnown;
		bool enc = enchantmentKnown;
		bool id = type.identified;
		bucKnown = true;
		enchantmentKnown = true;
		type.identified = true;
		string lab = LabelA();
		bucKnown = buc;
		enchantmentKnown = enc;
		type.identified = id;
		return lab;
	}
	public virtual string LabelAFullyIdentifiedNoBuc ()
	{
		bool enc = enchantmentKnown;
		bool id = type.identified;
		enchantmentKnown = true;
		type.identified = true;
		string lab = Label1NoBuc();
		enchantmentKnown = enc;
		type.identified = id;
		return lab;
	}
	public virtual string CompoundLabel (string lab) { return lab+" of "+compoundedItem.type.identifiedName; }
	public virtual string SecondLineDetails () { return string.Empty; }
	
	/// <summary>
	/// Three phrasings: an "inside" slot gives "inside" plus the owner's possessive and body part;
	/// a category the owner can equip more than once names the slot's preposition and body part,
	/// leaving out the possessive for the player unless withYour; otherwise just the equip word,
	/// plus "by" and the owner's name for non-players. Requires an owner.
	/// </summary>
	public virtual string HowEquipped (bool withYour)
	{
		var sb = new StringBuilder();

		int i = owner.FindEquipmentIndex(this);
		if (i >= 0 && owner.monsterType.equipmentSlots[i].preposition == "inside") {
			sb.Append(owner.monsterType.equipmentSlots[i].preposition);
			sb.Append(" ");
			sb.Append(owner.My());
			sb.Append(" ");
			sb.Append(owner.monsterType.equipmentSlots[i].bodyPart);
		} else if (i >= 0 && owner.monsterType.MaxEquip(type.category) > 1) {
			sb.Append(EquipAdjective());
			if (!string.IsNullOrEmpty(Dungeon.categoryEquipName[(int)type.category])) sb.Append(" ");
			sb.Append(owner.monsterType.equipmentSlots[i].preposition);
			sb.Append(" ");
			if (owner != Player.creature || withYour) {
				sb.Append(owner.My());
				sb.Append(" ");
			}
			sb.Append(owner.monsterType.equipmentSlots[i].bodyPart);
		} else {
			sb.Append(EquipAdjective());
			if (owner != Player.creature) {
				sb.Append(" by ");
				sb.Append(owner.I());
			}
		}
		return sb.ToString();
	}
	public virtual string EnchantmentLabel ()
	{
		string label = string.Empty;
		// Known Bonus enchantments print with a sign, zero included: 2 gives "+2 ", 0 gives "+0 ",
		// -1 gives "-1 ".
		if (enchantmentKnown && type.enchantStyle == EnchantStyle.Bonus) {
			if (enchantment >= 0)
				label += "+";
			label += enchantment.ToString()+" ";
		}
		// Freshness words need the enchantment known: above 0.95 "fresh", from 0.25 nothing, from
		// 0 "old", from -0.35 "smelly", below that "rotten". Freshness is computed even while
		// unknown, which can itself reveal it.
		if (type.enchantStyle == EnchantStyle.Freshness && Player.creature) {
			float f = Freshness();
			if (enchantmentKnown)
				if (f > 0.95f)
					label += "fresh ";
				else if (f >= 0.25f)
					label += "";
				else if (f >= 0)
					label += "old ";
				else if (f >= -0.35f)
					label += "smelly ";
				else
					label += "rotten ";
		}
		return label;
	}

	/// <summary>
	/// Shorthands for the full Label, whose arguments are count, definite article, second-line
	/// details, ignore BUC, no article and possessive. A count of 0, as Label1 passes, prints no
	/// number and keeps the name singular.
	/// </summary>
	public virtual string LabelYourP () { return Label(count, true, false, false, false, Possessive.Pronoun); }
	public virtual string LabelYour () { return Label(count, true, false, false, false, Possessive.Full);	}
	public virtual string LabelYourNoBuc () { return Label(count, true, false, true, false, Possessive.Full); }
	public virtual string LabelX () { return Label(count, false, false, false, true, Possessive.None); }
	public virtual string LabelXNoBuc () { return Label(count, false, false, true, true, Possessive.None); }
	public virtual string LabelA () { return Label(count, false, false); }
	public virtual string Label1 () { return Label(0, false, false); }
	public virtual string Label1NoBuc () { return Label(0, false, false, true, false, Possessive.None); }
	public virtual string LabelThe () { return Label(count, true, false); }
	public virtual string LabelThe (int n) { return Label(n, true, false); }
	public virtual string LabelTheNoBuc () { return Label(count, true, false, true, false, Possessive.None); }
	public virtual string Label (int n) { return Label(n, false, true); }
	public virtual string Label (int n, bool definiteArticle, bool secondLineDetails) { return Label(n, definiteArticle, secondLineDetails, false, false, Possessive.None); }
	/// <summary>
	/// Builds count, article or possessive, BUC word, "pair(s) of", enchantment and type name in
	/// that order, then the optional parenthesised details. For a stack of 3 known blessed +1 items
	/// it gives "3 blessed +1 " followed by the plural type label; a plural never gets an article.
	/// </summary>
	public virtual string Label (int n, bool definiteArticle, bool secondLineDetails, bool ignoreBuc, bool noArticle, Possessive possession)
	{
		var sb = new StringBuilder();
		bool plural = false;
		if (n > 1) {
			sb.Append(n);
			sb.Append(" ");
			plural = true;
		}
		string lab = string.Empty;
		if (!ignoreBuc && bucKnown && buc != BUC.None)
			lab += buc.ToString().ToLower()+" ";
		if (Dungeon.categoryAlwaysPair[(int)type.category])
			lab += (!plural ? "pair" : "pairs")+" of ";
		lab += EnchantmentLabel();
		lab += TypeLabel(plural);
		if (type.identified) {
			switch(type.identifiedName) {
			// Identified water, wine and booze replace everything built so far, dropping BUC and
			// enchantment words: a known blessed one reads "bottle of holy water", a known
			// uncursed one "bottle of plain water".
			case "water":
			case "wine":
			case "booze":
				lab = !plural ? "bottle of " : "bottles of ";
				if (bucKnown) {
					if (buc == BUC.Cursed)
						lab += "unholy ";
					else if (buc == BUC.Blessed)
						lab += "holy ";
					else
						lab += "plain ";
				}
				lab += type.identifiedName;
				break;
			}
		}

		if (!plural) {
			if (!noArticle) {
			// Identified unique items take "The" only when BUC is known or the name contains a
			// space; otherwise no article at all.
			if (type.unique && type.identified) {
				if (bucKnown || type.identifiedName.IndexOf(" ") >= 0) // Not the emerald idol etc.
					sb.Append("The ");
			} else if (possession == Possessive.Pronoun && owner)
				sb.Append(owner.MyP()+" ");
			else if (possession == Possessive.Full && owner)
				sb.Append(owner.My()+" ");
			else if (definiteArticle)
					sb.Append("the ");
			else if ("aeiuo".IndexOf(lab[0]) >= 0)
				sb.Append("an ");
			else
				sb.Append("a ");
			}
		}
		
		// A compounded item appends " of " and the inner item's identified name.
		if (compoundedItem)
			sb.Append(CompoundLabel(lab));
		else
			sb.Append(lab);

		if (secondLineDetails) {
			// first starts false and becomes true once any detail has been written: the first
			// detail opens a new line and "(", later ones are joined by ", ", and ")" is added
			// only if something was written. A greased, rustproof item gives a second line
			// "(greased, rustproof)".
			bool first = false;
			// An item held by someone other than its shop's living shopkeeper is marked stolen.
			if (shopOwner && owner && owner != shopOwner.shopKeeper && shopOwner.shopKeeper) {
				sb.Append(!first ? "\n(" : ", ");
				sb.Append("stolen");
				first = true;
			}
			string s = SecondLineDetails();
			if (!string.IsNullOrEmpty(s)) {
				sb.Append(!first ? "\n(" : ", ");
				sb.Append(s);
				first = true;
			}
			if (enchantmentKnown) {
				// Charged spellbooks show only at 1 or less ("faintly readable" at exactly 1,
				// "worn out" otherwise); tools show their uses or "empty"; other charged items
				// show their charge count or "no charges".
				if (type.enchantStyle == EnchantStyle.Charge) {
					if (type.category == ItemCategory.Spellbook) {
						if (enchantment <= 1) {
							sb.Append(!first ? "\n(" : ", ");
							if (enchantment == 1)
								sb.Append("faintly readable");
							else
								sb.Append("worn out");
							first = true;
						}
					} else if (type.category == ItemCategory.Tool) {
						sb.Append(!first ? "\n(" : ", ");
						first = true;
						if (enchantment == 0)
							sb.Append("empty");
						else {
							sb.Append(enchantment);
							sb.Append(" uses");
						}
					} else {
						sb.Append(!first ? "\n(" : ", ");
						first = true;
						sb.Append((enchantment <= 0 ? "no" : enchantment.ToString()));
						sb.Append(" charges");
					}
				} else if (type.enchantStyle == EnchantStyle.EquipTime) {
					sb.Append(!first ? "\n(" : ", ");
					first = true;
					sb.Append(EquipTimeDescription());
				}
			}
			string other;
			// Full proofing replaces the grease and proofing words with "immutable". Otherwise one
			// proof word is shown, chosen by material: organic items are fireproof or preserved,
			// others acidproof or rustproof.
			if (decayProof && erosionProof)
				other = "immutable";
			else {
				if (greased != 0) {
					other = "greased";
					if (decayProof || erosionProof)
						other += ", ";
				} else
					other = "";
				if (erosionProof)
					other += type.IsOrganic() ? "fireproof" : "acidproof";
				else if (decayProof)
					other += type.IsOrganic() ? "preserved" : "rustproof";
			}
			// Damage words use erosionAdjective: decay 2 on an inorganic item gives "very rusted",
			// erosion 3 on an organic item "thoroughly burnt".
			if (decay > 0) {
				if (!string.IsNullOrEmpty(other)) other += ", ";
				other += erosionAdjective[decay]+(type.IsOrganic() ? "rotted" : "rusted");
			}
			if (erosion > 0) {
				if (!string.IsNullOrEmpty(other)) other += ", ";
				other += erosionAdjective[erosion]+(type.IsOrganic() ? "burnt" : "corroded");
			}
			if (!string.IsNullOrEmpty(other)) {
				sb.Append(!first ? "\n(" : ", ");
				sb.Append(other);
				first = true;
			}
			if (equipped) {
				sb.Append(!first ? "\n(" : ", ");
				first = true;
				// Equipped projectiles read "in quiver", with the owner's possessive for anyone
				// but the player.
				if (IsProjectile()) {
					sb.Append("in ");
					if (owner != Player.creature) {
						sb.Append(owner.My());
						sb.Append(" ");
					}
					sb.Append("quiver");
				} else
					sb.Append(HowEquipped(false));
			}
			if (type.category == ItemCategory.Container) {
				Container c = this as Container;
				if (c.locked) {
					sb.Append(!first ? "\n(locked" : ", locked");
					first = true;
				}
			}
			// The type's knowledge note appears only while the type is unidentified.
			if (!type.identified && !string.IsNullOrEmpty(type.knowledge)) {
				sb.Append(!first ? "\n(" : ", ");
				sb.Append(type.knowledge);
				first = true;
			}
			if (first)
				sb.Append(")");
		}
		return sb.ToString();
	}
	/// <summary>
	/// Equipped items are unequipped first, and the throw is cancelled if that fails. Weapons and
	/// potions are handed to the generic throw effect; anything else is dropped half a unit ahead
	/// of the thrower's weapon hot spot, or at the target when unowned, and pushed toward the
	/// target at range times the fallback power, capped at 15.
	/// </summary>
	public virtual bool ThrowAt (Vector3 targetLocation)
	{
		Item self_ = this;
		
		if (equipped) // Otherwise no NPC could put anything in their quiver - unlike the player, they never actually invoke ThrowItem()
			if (!self_.DoAction("Unequip"))
				return false;

		// BreakPotion for Item targets the gameobject transform
		if (type.category == ItemCategory.Weapon || type.category == ItemCategory.Potion)
			Dungeon.instance.genericThrowEffect.SendMessage("ActivateEffect", new EffectInput(owner ? owner : blameOwner, EquippedHotSpot(), this, targetLocation));
		else {
			float range = Dungeon.instance.genericThrowEffect.GetComponent<RangedAttack>().Range(self_);
			Vector3 initialHotSpot = owner ? owner.HotSpot("Weapon")+new Vector3(!owner.IsFacingLeft() ? 0.5f : -0.5f, 0, 0) : targetLocation;
			DropNear(initialHotSpot, owner ? owner.rnd : RandomStream.TimeDependent());
			// The precise position really doesn't matter for the Thrown effect; barricades need close to spot on, but they never use a fallback AddForce thing
			float v = range * Dungeon.instance.fallbackThrowPower;
			if (v > 15) v = 15;
			rb.AddForce((targetLocation-initialHotSpot).normalized * v, ForceMode.VelocityChange);
		}
		return true;
	}
	public virtual Vector3 DropPos (Creature creature)
	{
		// A quarter unit ahead in the facing direction, at half the creature's height.
		return creature.transform.position+new Vector3(creature.IsFacingLeft() ? -0.25f : 0.25f,0.5f*creature.monsterType.ySize,0);
	}
	public virtual bool DropNear (Creature creature)
	{
		return DropNear(DropPos(creature), creature.rnd, false, creature.IsFacingLeft());
	}
	public virtual bool DropNear (Vector3 pos, RandomStream rnd) { return DropNear(pos, rnd, false, (rnd.NextDouble() < 0.5f)); }
	/// <summary>
	/// Large stacks scatter into several piles before the remainder drops. Coins over 100 split off
	/// a random number of random-sized piles while more than 45 remain; other stackable items over
	/// 50 peel off piles of 30 while more than 30 remain, so 130 of them become four piles of 30
	/// and a final pile of 10.
	/// </summary>
	public virtual bool DropNear (Vector3 pos, RandomStream rnd, bool preferCurrentPosition, bool leftwards)
	{
		if (type.category == ItemCategory.Coin) {
			if (count > 100) {
				for (int j = rnd.Next(1, count / 5 + 2); count > 45 && j > 1; j--) {
					int unmergeMax = rnd.Next(15, (count*2/3));
					// Items will be created separately, so no need to load against later maxValue restrictions
					Unmerge(unmergeMax).DropSingleNear(pos, rnd, preferCurrentPosition, leftwards);
				}
			}
		} else if (type.multiple != 0 && count > 50) {
			while (count > 30)
				Unmerge(30).DropSingleNear(pos, rnd, preferCurrentPosition, leftwards);
		}
		
		return DropSingleNear(pos, rnd, preferCurrentPosition, leftwards);
	}
	/// <summary>
	/// Searches for a free spot around pos. With preferCurrentPosition, a current position within
	/// sqrt(2) of pos replaces it and a first pass keeps the current rotation; the last pass uses a
	/// fresh random rotation. Each pass tries 10 random offsets at each of 100 growing radii, up to
	/// 30 units sideways and 10 vertically at full radius, and drops at the first spot inside a
	/// room where the type fits, logging and returning false if none is found.
	/// </summary>
	public virtual bool DropSingleNear (Vector3 pos, RandomStream rnd, bool preferCurrentPosition, bool leftwards)
	{
		if (preferCurrentPosition)
			if ((pos-transform.position).sqrMagnitude < 2)
				pos = transform.position;
		
		// Depth is kept between 0.1 and 1.7 before any offsets are added.
		if (pos.z > 1.7f) pos.z = 1.7f; else if (pos.z < 0.1f) pos.z = 0.1f;
		int mask = Layers.AllWalls + Layers.AllItems; //, layerSettingPitfall no-no because we're handling ice specifically here
		
		for (int j=preferCurrentPosition ? 1 : 0; j >= 0; j--)
		for (var range = 0f; range < 1; range += 0.01f)
		for (int i = 0; i < 10; i++) {
			Vector3 v = range*new Vector3((float)(rnd.NextDouble()*60-30),(float)(rnd.NextDouble()*20-10),0)
				+new Vector3(0 ,0,(float)(rnd.NextDouble()*1.25f-0.25f)); // Open Doors casts weirdly otherwise
			if (Dungeon.instance.RoomAt(pos+v))
				if (type.category == ItemCategory.Container && type.weight > 50) {
				// Keep chests at the back of the wall to save my fingers and eyes; cargo boxes can be pushed.
				float u = Dungeon.instance.RoomAt(pos + v).depth * Dungeon.instance.spacing.y;
				float w = 0.2f;
				u += 0.36f;
				w++;
				
				v.y = u - pos.y;
				v.z = w - pos.z;
			}
			
			Quaternion rot = j == 0 ? type.InitialRotation((float)rnd.NextDouble()) : transform.rotation;
			
			// Not OverlapBox, because that assumes Quaternion rotation at the center while this one assumes it at the origin
			if (Dungeon.instance.RoomAt(pos+v))
				if (type.FitsAtLocation(pos+v, rot, mask)
				    || ((type.category == ItemCategory.Robe || type.category == ItemCategory.Suit) && (preferCurrentPosition && owner && owner.IsDead())))
			{
				// Robes and suits dropped in place from a dead owner skip the fit test. The launch
				// velocity is a random direction of length 1.5 with x forced toward the chosen
				// side by at least 0.4 and y and z halved; in-place drops get only a small random
				// nudge (helms an upward push of 3), and items of weight 400 or more get no
				// velocity.
				Vector3 vel = rnd.Direction() * 1.5f;
				if (leftwards)
					vel.x = -Mathf.Abs(vel.x) - 0.4f;
				else
					vel.x = Mathf.Abs(vel.x) + 0.4f;
				
				vel.y *= 0.5f; 
				vel.z *= 0.5f;
				if (preferCurrentPosition) {
					if (type.category == ItemCategory.Helm)
						vel = new Vector3(0,3,0);
					else
						vel = Vector3.zero;
					vel += UnityEngine.Random.onUnitSphere*0.1f;
				}
				if (type.weight >= 400)
					vel = Vector3.zero;
				// Trust .NewPosition to check for floor and items?
				
				DropInPosition(pos+v, rot, vel);
				
				return true;
			}
		}
		Debug.Log("No space to drop "+LabelX());
		return false;
	}
	/// <summary>
	/// Places the item, detaches it from any inventory, activates it, then adds the velocity to
	/// every rigidbody.
	/// </summary>
	public virtual void DropInPosition (Vector3 pos, Quaternion rot, Vector3 velocity)
	{
		transform.position = pos;
		transform.rotation = rot;
		RemoveFromInventories();
		SetActive(true);
		SetVelocity(velocity);
	}
	private Item Clone () { Item self_ = this; return self_.Clone(type); }
	/// <summary>
	/// New item of type t with this BUC and enchantment, copying count, knowledge flags, owner,
	/// container, shop and the same tags array; a nonzero pickup counter is replaced with the next
	/// value from the dungeon, so the copy gets its own place in pickup order.
	/// </summary>
	private Item Clone (ItemType t) {
		var copy = t.GenerateForCloning(buc, enchantment);
		copy.count = count;
		copy.bucKnown = bucKnown;
		copy.enchantmentKnown = enchantmentKnown;
		copy.owner = owner;
		copy.container = container;
		copy.shopOwner = shopOwner;
		copy.tags = tags;
		if (lastPickupCounter > 0)
			copy.lastPickupCounter = Dungeon.instance.lastPickupCounter++;
		return copy;
	}
	public virtual bool TeleportTo (Room r) { return DropNear(r.Center(), r.rnd); }
	
	/// <summary>
	/// Scrolls and spellbooks turn into their blank-paper types and potions other than oil into
	/// water, announced only if the player sees it; returns the replacement, or null if the
	/// category has no blank form or the item already is one.
	/// </summary>
	public virtual Item Blankify () {
        ItemType pt = null;
        string do_message = string.Empty;
		if (type.category == ItemCategory.Scroll) {
			pt = Dungeon.ItemTypeNamed("blank paper", ItemCategory.Scroll);
			do_message = "turns blank";
		} else if (type.category == ItemCategory.Spellbook) {
			pt = Dungeon.ItemTypeNamed("blank paper", ItemCategory.Spellbook);
			do_message = "turns into a useless book of blank paper!";
		} else if (type.category == ItemCategory.Potion && type.identifiedName != "oil") {
			pt = Dungeon.ItemTypeNamed("water", ItemCategory.Potion);
			do_message = "turns clear";
		}
		if (pt != null && !Equals(pt, type)) {
			if (Player.CanSee(this))
				UI.DoQuickMessage(LabelYour()+" "+do_message);
			return Polymorph(pt);
		} else
			return null;
	}
	
	/// <summary>
	/// Generates the replacement, puts it in the owner's inventory and moves the equipment over
	/// when the old item was equipped, copies the shop link, and uses up the original, which runs
	/// UseUp's shop billing as for any consumed item.
	/// </summary>
	public virtual Item Polymorph (ItemType to) {
		Item update = MakeSimilar(to);
		if (!update)
			return null;
		if (owner) {
			owner.AddToInventory(update);
			if (equipped) { // Otherwise .Equip does an error When it's not in the inventory!
				owner.Unequip(this);
				owner.TryEquip(update);
			}
		}
		update.shopOwner = shopOwner;
		UseUp();
		return update;
	}
	
	/// <summary>
	/// Makes an item of another type at this position, in this item's room or else the player's,
	/// copying count and knowledge flags; enchantment carries over only when both types share an
	/// enchant style.
	/// </summary>
	public virtual Item MakeSimilar (ItemType to)	{
		Item update = null;
		
		Room r = CurrentRoom();
		if (!r)
			r = Player.creature.CurrentRoom();
		
		update = to.Generate(transform.position, transform.rotation, r);
		
		if (!update)
			return null;
		
		update.count = count;
		update.bucKnown = bucKnown;
		update.enchantmentKnown = enchantmentKnown;
		if (update.type.enchantStyle == type.enchantStyle) // i.e. not something silly like a wand of turning your boots of speed into a krunk
			update.enchantment = enchantment;
		
		return update;
	}

	/// <summary>
	/// Absorbs other as the inner item. Equip effects are switched off and on around the change
	/// without messages, so effects computed from the old state are removed before the new
	/// enchantment applies, and the change is then shown once.
	/// </summary>
	public virtual void CompoundWith (Item other, int extraEnchantment)
	{
		if (equipped) {
			UI.PushSilence();
			HaveEquipEffect(false);
			UI.PopSilence();
		}

		other.RemoveFromInventories();
		other.SetActive(false);
		compoundedItem = other;
		other.compoundedWith = this;
		enchantment += extraEnchantment;

		if (equipped) {
			UI.PushSilence();
			HaveEquipEffect(true);
			UI.PopSilence();
			ShowEquipEffectChange(extraEnchantment, 0, 0);
		}
	}

    // We convert ?x blessed +1 flail ;5x cursed +1 axe ?xx blessed mace; into a random set of prefabs of the correct size and enchantment.
    // The items are still at the original location. Leaves this.count zero.
    // When generating from a container the ItemTypes are from the container
    private Item[] SplitByCount (ItemType[] itemTypes, RandomStream rnd)
    {
        Item self_ = this;

        // A single coin is returned as it is and a zero count gives an empty array. Otherwise this
        // item becomes the first element with count 1, set before cloning so every clone also
        // starts at 1, and the rest are clones, each of a random type from itemTypes when more
        // than one is given.
        if (count == 1 && type.category == ItemCategory.Coin)
            return new Item[] {	this };

        if (count == 0)
            return new Item[0];

        Item[] a = new Item[count];
        count = 1;
        a[0] = this;
        for (int i = 1; i < a.Length; i++)
        {
            if (itemTypes != null && itemTypes.Length > 1)
                a[i] = self_.Clone(itemTypes[rnd.Next(itemTypes.Length)]);
            else
                a[i] = self_.Clone();
        }
        return a;
    }

    /// <summary>
    /// Worth is cost times count, minus a tenth if cursed or plus a tenth if blessed, then scaled
    /// by (2·enchantment - decay - erosion)/20. A blessed +2 item of cost 100 with decay 1 gives
    /// 110, then 110 + 3·110/20 = 126.5, truncated to 126.
    /// </summary>
    public virtual int Goodness ()
	{
		int worth = type.cost*count;
		if (buc == BUC.Cursed)
			worth -= worth/10;
		else if (buc == BUC.Blessed)
			worth += worth/10;
		worth = (int)(worth + (enchantment*2-decay-erosion)*worth/20);
		return worth;
	}
	/// <summary>
	/// Shop value as if fully identified: the type and BUC flags are set, ShopCost is multiplied by
	/// count, and both flags are restored.
	/// </summary>
	public virtual int ScoreValue ()
	{
		bool id = type.identified, b = bucKnown;
		type.identified = true;
		bucKnown = true;
		int worth = ShopCost()*count;
		type.identified = id;
		bucKnown = b;
		return worth;
	}
	/// <summary>
	/// Unit price, with shopOwner deciding which side of each unknown the guess falls on. For
	/// unidentified types a shop uses the higher of the known and unknown costs and anyone else the
	/// lower, with a zero non-food cost becoming 20. A known curse takes off a tenth while an
	/// unknown one in a shop adds a tenth, a blessing adds a tenth, and each kind of proofing adds
	/// a twentieth.
	/// </summary>
	public virtual int ShopCost ()
	{
		int worth = type.cost;
		
		if (!type.identified)
			if (shopOwner) {
				if (type.costUnknown > worth)
					worth = type.costUnknown;
			} else {
				if (type.costUnknown < worth)
					worth = type.costUnknown;
				if (worth == 0 && type.category != ItemCategory.Food)
					worth = 20;
			}
		
		if (bucKnown || shopOwner) { // For the case where we're calculation the shop's resellback price - it won't have any buc information, but will buy back at the price it assumes is right
			if (buc == BUC.Cursed) {
				if (!bucKnown) // For unknown inventory items the value of a potential cursed buc would see a 10% grift; for known worth the difference in an independent haggling process so don't charge it then
					worth += worth/10;
				else
					worth -= worth/10;
			}
			if (buc == BUC.Blessed) {
				worth += worth/10;
			}
		}
		if (decayProof)
			worth += worth / 20;
		if (erosionProof)
			worth += worth / 20;
		
		// Why do we artificially restrict this to 0? Because you could cursed -5 ship's helm for an apparently profit :)
		float enchant = enchantment;
		// Unknown charges are capped at 5 outside a shop and raised to 5 inside one. Spellbooks:
		// worth/4 + worth/4·(2e - decay - erosion)/2; other charged items: worth/3 + (2e - decay -
		// erosion)·worth/30. A worth-300 wand with 4 charges gives 100 + 8·300/30 = 180.
		if (type.enchantStyle == EnchantStyle.Charge) {
			if (!enchantmentKnown)
				if (!shopOwner && enchant > 5)
					enchant = 5;
				else if (shopOwner && enchant < 5)
					enchant = 5;
			if (type.category == ItemCategory.Spellbook)
				worth = (int)(worth/4 + worth/4 * (enchant*2-decay-erosion)/2);
			else
				worth = (int)(worth/3 + (enchant*2-decay-erosion)*worth/30);
		} else if (type.enchantStyle == EnchantStyle.Bonus) {
			// Unknown bonuses are capped at 0 outside a shop and raised to 0 inside. Each point of
			// 2e - decay - erosion adds 75 for single items or 2 for stackable ones when positive,
			// and 5 or 1 when not, while the Max keeps the result at least worth/4 + 1. A
			// worth-100 sword at +2 gains 4·75 = 300 for 400; at -3 it loses 6·5 = 30 for 70.
			if (!enchantmentKnown)
				if (!shopOwner && enchant > 0)
					enchant = 0;
				else if (shopOwner && enchant < 0)
					enchant = 0;
			worth = (int)(worth + Mathf.Max(worth/4+1-worth, (enchant*2-decay-erosion) * (enchant*2-decay-erosion <= 0 ? (type.multiple == 0 ? 5 : 1) : (type.multiple == 0 ? 75 : 2))));
		}
		// A compound adds the shop's compound bonus and the inner item's own price.
		if (compoundedItem) {
			worth = (int)(worth + Shop.CompoundBonusValue(this));
			worth += compoundedItem.ShopCost();
		}
		return worth;
	}
	
	// The main logic for taking monster/item names and activating a parser to convert it into actual items.
	public static Item[] GenerateNamedItems (string[] names, RandomStream rnd, Room room)
	{
		// One name is parsed directly; several are parsed one by one and their results
		// concatenated.
		if (names.Length == 1)
			return GenerateNamedItems(names[0], rnd, room);
		else {
			Item[] items = new Item[0];
			foreach (string n in names) {
				items = Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Item), items, GenerateNamedItems(n, rnd, room)) as Item[];
			}
			return items;
		}
	}
	
	// This function has become messy.
	public static Item[] GenerateNamedItems (string name, RandomStream rnd, Room room) { return GenerateNamedItems(name, rnd, room, 2000000000, 1000); }
	/// <summary>
	/// Parses one free-text description in order: leading separators, a quantity or "a..b" range,
	/// articles or "some"/"many", a BUC word, up to two condition adjectives, an enchantment or
	/// enchantment range, and "(...)" tags; the rest names a type, a monster's meat or a pie, or a
	/// category. maxCount 1000, as in the short overload, turns off the separator and article
	/// parsing, some condition words, and the name-equivalence rewrite.
	/// </summary>
	public static Item[] GenerateNamedItems (string name, RandomStream rnd, Room room, int maxValue, int maxCount)
	{
		bool excessOK = maxCount == 1000;
		int count = 0;
		
		// Quantity control
		if (!excessOK) {
		while (count < name.Length)
			if (char.IsWhiteSpace(name[count]))
				count++;
			else if (String.Compare(name, count, "and ", 0, 4, true) == 0)
				count += 4;
			else if (String.Compare(name, count, ";", 0, 1, true) == 0)
				count++;
			else if (String.Compare(name, count, ",", 0, 1, true) == 0)
				count++;
			else
				break;
		}
		// For "2..4 blessed very rusty +1..+3 x" with a stream, the quantity is drawn between 2
		// and 4, the BUC is blessed, "very " then "rusty" gives decay 2, and the enchantment is
		// drawn from 1 to 3.
		int leastqty = 0;
		for (; count < name.Length && char.IsDigit(name[count]); count++)
			leastqty = (int)(leastqty*10 + char.GetNumericValue(name[count]));

		// A name made only of separators and digits yields no items.
		if (count == name.Length)
			return new Item[0];
		
		// "~..~n" picks a random quantity between the two. Is popular for dungeon and nest contents.
		if (name[count] == '.' && name[count+1] == '.') {
			int greatestqty = 0;
			count += 2;
			for (; count < name.Length && char.IsDigit(name[count]); count++)
				greatestqty = (int)(greatestqty*10 + char.GetNumericValue(name[count]));
			// Without a stream a range takes its integer midpoint; a reversed range is drawn with
			// its bounds swapped.
			if (rnd != null)
				if (greatestqty >= leastqty)
					leastqty = rnd.Next(leastqty, greatestqty+1);
				else
					leastqty = rnd.Next(greatestqty, leastqty+1);
			else
				leastqty = (leastqty+greatestqty)/2;
		}
		
		for (; count < name.Length && char.IsWhiteSpace(name[count]); count++) {}
		
		if (!excessOK) {
			if (String.Compare(name, count, "a ", 0, 2, true) == 0)
				count += 2;
			if (String.Compare(name, count, "an ", 0, 3, true) == 0)
				count += 3;
			if (String.Compare(name, count, "the ", 0, 4, true) == 0)
				count += 4;
			// "some" and "many" apply only when no number was given: 3 or 10 without a stream,
			// otherwise a random count from the stream.
			if (leastqty == 0 && String.Compare(name, count, "some ", 0, 5, true) == 0) {
				leastqty = rnd == null ? 3 : rnd.Next(4)+2;
				count += 5;
			}
			if (leastqty == 0 && String.Compare(name, count, "many ", 0, 5, true) == 0) {
				leastqty = rnd == null ? 10 : rnd.Next(10)+10;
				count += 5;
			}
		}
		
		for (; count < name.Length && char.IsWhiteSpace(name[count]); count++) {}
		
		// >=two BUCs picks one at random
		BUC buc = BUC.None;
		// The first BUC word that matches wins, and it must be followed by more text; a two-way
		// choice without a stream takes the first choice.
		for (int i = 0; i < bucNames.Length; i++) // i is set and not set again as a signal
			if (count+bucNames[i].Length < name.Length && String.Compare(name, count, bucNames[i], 0, bucNames[i].Length, true) == 0) {
				count += bucNames[i].Length;
				BUC[] choices = bucChoices[i];
				if (choices.Length == 1)
					buc = choices[0];
				else if (rnd != null)
					buc = rnd.Next(choices);
				else
					buc = choices[0];
				break;
			}
		
		int erosion = 0, decay = 0;
		bool erosionProof = false, decayProof = false;
		// Two passes allow two condition words, each optionally preceded by "very " or "thoroughly
		// " to set level 2 or 3, with level 1 when there is no adverb. Proofing words set flags
		// only.
		for (int nPass = 0; nPass < 2; nPass++) {
			int label = 1;
			
			for (; count < name.Length && char.IsWhiteSpace(name[count]); count++) {}
			
			for (int i = 2; i < erosionAdjective.Length; i++)
				if (count+erosionAdjective[i].Length < name.Length && String.Compare(name, count, erosionAdjective[i], 0, erosionAdjective[i].Length, true) == 0) {
					count += erosionAdjective[i].Length;
					label = i;
					break;
				}

			if (String.Compare(name, count, "rustproof", 0, 9, true) == 0) {
				decayProof = true;
				count += 9;
			} else if (String.Compare(name, count, "impregnable", 0, 11, true) == 0) {
				decayProof = true;
				erosionProof = true;
				count += 11;
			} else if (!excessOK && String.Compare(name, count, "immutable", 0, 9, true) == 0) {
				decayProof = true;
				erosionProof = true;
				count += 9;
			} else if (String.Compare(name, count, "fireproof", 0, 9, true) == 0) {
				erosionProof = true;
				count += 9;
			} else if (String.Compare(name, count, "rusty", 0, 5, true) == 0) {
				decay = label;
				count += 5;
			} else if (!excessOK && String.Compare(name, count, "decayed", 0, 7, true) == 0) {
				decay = label;
				count += 7;
			} else if (!excessOK && (String.Compare(name, count, "rusted", 0, 6, true) == 0 || String.Compare(name, count, "rotted", 0, 6, true) == 0)) {
				decay = label;
				count += 6;
			} else if (String.Compare(name, count, "eroded", 0, 6, true) == 0 || String.Compare(name, count, "burned", 0, 6, true) == 0 || String.Compare(name, count, "corroded", 0, 8, true) == 0) {
				erosion = label;
				count += String.Compare(name, count, "corroded", 0, 8, true) == 0 ? 8 : 6;
			}
		}
		// In case they put stuff after the label instead of before, you toolish cheater
		for (; count < name.Length && char.IsWhiteSpace(name[count]); count++) {}
		
		// Get a maximum enchantment if possible.
		int enchant = 999;
		// A signed number sets an exact enchantment, and a following ".." with a second number
		// draws from that range when a stream exists. Under a value budget below 10000 the result
		// is capped at 3; 999 marks "none given".
		if (count < name.Length && "+-".IndexOf(name[count]) >= 0) {
			int startpos = count; count++;
			for (; count < name.Length && char.IsDigit(name[count]); count++) {}
			string txt = name.Substring(startpos, count-startpos);
			if (int.TryParse(txt, out enchant)) {}
			if (name[count] == '.' && name[count+1] == '.') {
				startpos = count;
				count += 2;
				for (; count < name.Length && ("+-".IndexOf(name[count]) >= 0 || char.IsDigit(name[count])); count++) {}
				txt = name.Substring(startpos, count-startpos);
				int greatestenchant;
				if (rnd != null && int.TryParse(txt, out greatestenchant)) {
					enchant = rnd.Next(enchant, greatestenchant+1);
				}
			}
			if (enchant > 3 && maxValue < 10000)
				enchant = 3;
			for (; count < name.Length && char.IsWhiteSpace(name[count]); count++) {}
		}
		
		if (leastqty == 0)
			leastqty = 1; // Well, for clarity

		// Now the center. Note there's variations when parsing the monster name/meat conversion versus the item/estimated name tests
		string[] tags = new string[] {};
		// Text between the first "(" and ")" becomes the comma-separated tags and is cut out of
		// the name along with any spaces before it.
		int start = name.IndexOf("(");
		if (start >= 0) {
			int end = name.IndexOf(")");
			tags = name.Substring(start+1, end-start-1).Split(new char[]{','});
			while (start > 0 && name[start-1] == ' ')
				start--;
			name = name.Remove(start, end-start+1); // Variables not declared above to avoid confusion with name.substring(start/length)
		}
		
		// Map a "meaningful" index onto a random number of items.
		Item item = null;
		// The remaining text is looked up as a type name; if that fails, a name ending in a meat
		// word is read as the monster name before it, and one ending in "pie" as a pie of a
		// monster or a food ingredient.
		ItemType[] typeChoices = Dungeon.ItemTypesNamed(name.Substring(count));
		MonsterType mt = null;
		ItemType it = null;
		ItemType t = null;
		if (typeChoices == null) {
			foreach (string meat in Dungeon.meatTypes)
				if (!string.IsNullOrEmpty(meat) && name.EndsWith(meat)) {
					string m = name.Substring(count, name.Length-meat.Length-count-1);
					mt = Dungeon.MonsterTypeNamed(m);
					if (mt != null) {
						typeChoices = Dungeon.ItemTypesNamed(mt.meatItemType);
						count = name.Length;
					}
					break;
				}
			if (mt == null && name.EndsWith("pie")) {
				string ms = name.Substring(count, name.Length-("pie").Length-count-1);
				mt = Dungeon.MonsterTypeNamed(ms);
				if (mt == null)
					it = Dungeon.ItemTypeNamed(name.Substring(count, name.Length-4-count), ItemCategory.Food);
				if (mt != null || it != null) {
					typeChoices = Dungeon.ItemTypesNamed("pie");
					count = name.Length;
				}
			}
		}
		if (typeChoices != null) {
			// Among several matching types one is chosen at random when a stream exists, else the
			// first.
			t = typeChoices[typeChoices.Length > 1 && rnd != null ? rnd.Next(typeChoices.Length) : 0];
			count = name.Length;
			if (t.identifiedName == "Amulet of Zaw" && maxValue < 10000)
				return null;
			// Unique types generate only while none has been made. With no stream this returns a
			// one-element array holding null and creates nothing.
			if (!t.unique || t.numberMade == 0) {
				if (rnd == null)
					return new Item[1];
				item = t.GenerateInactive(room, tags);
			}
			if (t.unique) // When the real code is called though it is for one actual (multiple instanced) item and not the unique monster, meaning generated containers
				leastqty = 1;
		}
		
		// Fallback for a category word such as "wand" or "wands": the category name must be
		// followed only by letters to the end. Each requested item gets a random type from the
		// category and the parsed attributes, a parsed enchantment only when one item is wanted or
		// the budget is at least 10000; generation stops before the item whose cost would push the
		// running total past maxValue, and the array is shortened. Without a stream the array
		// holds only nulls.
		if (!item) {
			if (leastqty > maxCount)
				leastqty = maxCount;
			
			for (int cat = 0; cat < Dungeon.nItemCategory; cat++) {
				ItemCategory ic = (ItemCategory)cat;
				string label = ic.ToString().ToLower();
				if (count+label.Length <= name.Length && String.Compare(name, count, label, 0, label.Length, true) == 0) {
					count += label.Length;
					for (; count < name.Length && char.IsLetter(name[count]); count++) {}
					if (count != name.Length)
						break; // Otherwise we think we've matched a category ("sword") when it was the end of an item name ("rune sword") - excludes assuming when the user intended an item after the category identified name ("rune sword of sharpness")
					
					Item[] items = new Item[leastqty];
					if (rnd != null) {
						int totalValue=0;
						int i = 0;
						for (; i < leastqty; i++) {
							t = ItemType.ChooseRandom(ic, rnd);
							if (t == null)
								return new Item[0];
							item = t.GenerateInactive(room, tags);
							
							if (enchant != 999)
								if (leastqty == 1 || maxValue >= 10000)
									item.enchantment = enchant;
							
							// Assign known/preselected BUC, erosion and decay values
							if (buc != BUC.None)
								item.buc = buc;
							if (erosionProof)
								item.erosionProof = true;
							else
								item.erosion = erosion;
							if (decayProof)
								item.decayProof = true;
							else
								item.decay = decay;
							
							totalValue += item.ShopCost();
							if (totalValue <= maxValue)
								items[i] = item;
							else
								break;
							
							item.FirstCreated(room);
						}
						if (i < leastqty) {
							Item[] smaller = new Item[i];
							i = 0;
							for (; i < smaller.Length; i++)
								smaller[i] = items[i];
							items = smaller;
						}
					}
					return items;
				}
			}
		}
		// With parsing extras on, a failed lookup retries with the first matching equivalent
		// phrase substituted into the name.
		if (!item && !excessOK) {
			foreach (Item.EquivalentItemNamePair pair in equivalentItemNamePair) {
				int cindx = name.IndexOf(pair.a, StringComparison.OrdinalIgnoreCase);
				if (cindx >= 0 && name.IndexOf(pair.b) < 0)
					if (pair.chance == 1 || (rnd != null && rnd.NextSingle() < pair.chance))
						return GenerateNamedItems(name.Substring(0, cindx)+pair.b+name.Substring(cindx+pair.a.Length), rnd, room, maxValue, maxCount);
			}
		}
		
		// Parsed attributes overwrite what generation rolled, and a proofing flag takes the place
		// of the parsed damage level for its kind.
		if (item) {
			if (buc != BUC.None)
				item.buc = buc;
			if (enchant != 999)
				item.enchantment = enchant;
			if (erosionProof)
				item.erosionProof = true;
			else
				item.erosion = erosion;
			if (decayProof)
				item.decayProof = true;
			else
				item.decay = decay;
			// Under a small value budget, a type identified as "wishing" is forced to one item
			// with enchantment 0 and its type's maximum recharges.
			if (maxValue < 10000 && item.type.identifiedName == "wishing") {
				item.enchantment = 0;
				item.recharges = item.type.maxRecharges;
				leastqty = 1;
			}
			if (leastqty > maxCount && item.type.category != ItemCategory.Coin) // Handle arranging 30,000 gold elsewhere; more convenient for me
				leastqty = maxCount;
			item.count = leastqty;
			// Over budget, the count is cut in proportion: maxValue 500 with 10 items worth 1200
			// gives floor(500·10/1200) = 4. If that reaches 0, the item is destroyed, a unique
			// type's made-count is reset, and null is returned.
			int value = item.ScoreValue();
			if (value > maxValue) {
				item.count = leastqty = Mathf.FloorToInt(1f*maxValue*item.count/value);
				value = item.ScoreValue();
				if (item.count == 0) {
					if (item.type.unique) // A unique item can actually appear a bunch of times near the beginning without this
						item.type.numberMade = 0;
					UnityEngine.Object.Destroy(item.gameObject);
					return null;
				}
			}
			
			Item[] items = null;
			// Stackable types, or a run without a stream, stay one stack. Other types split into
			// separate items; when there is more than one, no parsed BUC and the item is not a
			// tool, each rerolls BUC and enchantment, keeping a parsed enchantment.
			if (item.type.multiple != 0 || rnd == null) {
				if (room)
					item.FirstCreated(room);
				items = new Item[]{ item };
			} else {
				items = item.SplitByCount(typeChoices, rnd);
				if (buc == BUC.None && items.Length > 1 && item.type.category != ItemCategory.Tool) {
					foreach (var it2 in items) {
						it2.type.RerollBucAndEnchantment(it2, rnd);
						if (enchant != 999)
							it2.enchantment = enchant;
						it2.FirstCreated(room);
					}
				} else if (room)
					foreach (var it2 in items)
						it2.FirstCreated(room);
			}
			
			Food f = item as Food;
			if (f) {
				// Corpses are foods whose appearance name contains "%i" or whose identified name
				// is a meat type. Each gets its monster: the parsed one; otherwise, unless an
				// ingredient was parsed, up to 50 random monster types from the player's room are
				// drawn looking for one whose meat matches, keeping the last draw if none does and
				// using a named fallback type only when that draw is null. Ingredient pies use
				// SetFromIngredient.
				bool isCorpse = f.type.appearance.name.IndexOf("%i") >= 0 || System.Array.IndexOf(Dungeon.meatTypes, item.type.identifiedName) >= 0;
				if (isCorpse) {
					if (rnd != null) {
						foreach (var itf in items) {
							item = itf;
							MonsterType monster = null;
							if (mt != null)
								monster = mt;
							else if (it == null && Player.creature) {
								for (int retries=0; retries < 50; retries++) {
									monster = Dungeon.RandomMonsterType(Player.creature.CurrentRoom(), Dungeon.AllowSpecial);
									if (monster != null && monster.meatItemType == item.type.identifiedName)
										break; // Whether or not retries==50
								}
								if (monster == null)
									monster = Dungeon.MonsterTypeNamed("rothe");
							}
							if (monster != null)
								(item as Food).SetFromMonster(monster);
							else if (it != null)
								(item as Food).SetFromIngredient(it);
						}
					} // First-created randomness was already tested
				}
			}
			return items;
		}
		return new Item[]{};
	}
	
	/// <summary>
	/// Default charge response: report that nothing happens.
	/// </summary>
	public virtual void ChargeBy (Item cause)	{ Player.NothingHappens(cause); }
	public virtual void Explode (Item cause, bool identify)
	{
		// The message title is the cause's name, or "Explosion" when there is none;
		// identification, if asked for, happens before the item is used up.
		UI.DoMessage(!cause ? "Explosion" : cause.LabelX(), LabelThe()+" shakes violently then explodes!");
		Player.DoExplosion();
		if (identify)
			IdentifyAfterUse();
		UseUp();
	}
	
	/// <summary>
	/// Stacks other into this item when both share a stackable type, decay, erosion, BUC and
	/// enchantment and are distinct objects; the other game object is destroyed, and a false result
	/// leaves both untouched.
	/// </summary>
	public virtual bool TryMerge (Item other) {
		if (Equals(other.type, type) && type.multiple != 0 && other != this
		    && decay == other.decay && erosion == other.erosion && buc == other.buc && enchantment == other.enchantment)
		{
			count += other.count;
			Destroy(other.gameObject);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Changes enchantment, decay and erosion by the given amounts. For an equipped non-projectile
	/// the equip effects are removed silently before and re-applied after, so effects built from
	/// the old values are not left behind, and the change is then shown. Charges never go below 0,
	/// an inner Bonus item gets the same enchantment change, and decay and erosion are not clamped
	/// here.
	/// </summary>
	public virtual void ChangeEnchantments (int enchant, int decaying, int erode) {
		if (equipped && !IsProjectile()) {
			UI.PushSilence(); // Silences a lot of annoying PUT/TAKE OFF messages
			HaveEquipEffect(false); // UpdateArmourProperties, or don't have the effect of wielding type.modifyWhenWornProperty / unqiueProperty / removeEffect
		}
		
		enchantment += enchant;
		if (type.enchantStyle == EnchantStyle.Charge && enchantment < 0)
			enchantment = 0;
		if (compoundedItem && compoundedItem.type.enchantStyle == EnchantStyle.Bonus)
			compoundedItem.enchantment += enchant;

		decay += decaying;
		erosion += erode;

		if (equipped && !IsProjectile()) {
			HaveEquipEffect(true);
			UI.PopSilence();
			ShowEquipEffectChange(enchant, decaying, erode);
		}
	}
	/// <summary>
	/// Unenchantable stackable items change count instead: a positive change multiplies, -1
	/// subtracts one, other negatives divide, with a floor of 1; 6 with -2 gives 3, 6 with 3 gives
	/// 18. Unenchantable single items return false.
	/// </summary>
	public virtual bool Enchant (int change) {
		if (type.enchantStyle == EnchantStyle.None) {
			if (type.multiple != 0) {
				if (change > 0)
					count *= change;
				else if (change == -1)
					count--;
				else
					count = count/-change;
                if (count < 1) 
					count = 1;
			} else 
				return false;
		} else
			ChangeEnchantments(change, 0, 0);
		
		return true;
	}
	/// <summary>
	/// Splits n off into a clone that carries this item's owner, container and shop links; taking
	/// the whole stack or more logs an error.
	/// </summary>
	public virtual Item Unmerge(int n)
	{
		count -= n;

		if (count <= 0)
			Debug.LogError("Unmerging too many");

		var copy = Clone();
		copy.count = n;
		return copy;
	}
	public virtual bool IsValidInventoryAction(string action)
	{
		string[] actions = GetValidInventoryActions(false);
		foreach (string s in actions)
			if (s == action)
				return true;
		return false;
	}
	public virtual string[] GetValidInventoryActions (bool userActionsOnly)
	{
		return new string[] {"Knowledge","Drop","Throw"};
	}
    public bool DoAction(string action)
    {
        return DoAction(action, true);
    }
	/// <summary>
	/// Drop releases an equipped item in place, at its current position when active or else at the
	/// owner's hot spot for the category, unequipping first and failing if it stays equipped. Throw
	/// defers to the player's throw routine, Knowledge opens the item info, and anything else
	/// returns false.
	/// </summary>
	public virtual bool DoAction (string action, bool giveNegativeFeedback)
	{
		if (action == "Drop") {
			Vector3 drop = DropPos(owner);
			bool onThisSpot = equipped;
			if (equipped) {
				if (gameObject.activeSelf)
					drop = transform.position;
				else
					drop = owner.HotSpot(type.CategoryName()); // Equipping is done with a smoke-poof after deletion of the original
				DoAction("Unequip", giveNegativeFeedback);
				if (equipped)
					return false;
				// Previously RemoveFromInventory was called twice!
			}
			return DropNear(drop, owner.rnd, onThisSpot, owner.IsFacingLeft());
		} else if (action == "Throw") {
			Player.DoThrowItem(this);
			return true;
		} else {
			if (action == "Knowledge")
				UI.DoItemKnowledge(this);
			else if (action == "Charge")
				Debug.LogError("Must do charge by ChargeBy()!");
			else
				Debug.LogError("Unhandled action: "+action, this);
			return false;
		}
	}
	
	public virtual bool Breakable ()
	{
		return type.category == ItemCategory.Potion;
	}
	
	/// <summary>
	/// Reports the shatter, then for potions makes sure the bottle is in the world, spawns shards
	/// tinted with the "Contents0" child's colour and moving with the item, and optionally applies
	/// its attack to nearby creatures before the item is used up.
	/// </summary>
	public virtual void Break (bool visible, string suffix, bool haveEffect)
	{
		if (visible)
			UI.DoQuickMessage(LabelThe()+" shatters"+suffix+".");
		else
			UI.DoQuickMessage("Something shatters"+suffix+".");
		// What if it embeds itself into a wall or a floor etc.? The smaller splinters can, but not the bottle itself
		if (type.category == ItemCategory.Potion) {
			if (!gameObject.activeSelf && owner)
				DropNear(owner);
			GameObject shatteredTemplate = UnityEngine.Object.Instantiate(Dungeon.instance.shatteredPotionPrefab, transform.position, transform.rotation) as GameObject;
			var ps = shatteredTemplate.GetComponentInChildren<ParticleSystem>();
			var matColor = transform.Find("Contents0").renderer.sharedMaterial.color;
			ps.startColor = matColor;
			foreach (Rigidbody r in shatteredTemplate.GetComponentsInChildren<Rigidbody>())
				r.velocity = rb.velocity;
			if (haveEffect)
				AreaOfEffect.AttackCreatures(type.weaponAttack, new EffectInput(owner ? owner : blameOwner, this, transform.position), false);
		}
		UseUp();
	}
	
	/// <summary>
	/// Only collisions during a monitored throw count, and only with relative speed squared above
	/// 1, so resting contacts do not break the item.
	/// </summary>
	public virtual void OnCollisionEnter (Collision collisionInfo)
	{
		if (monitoringThrow)
			if (collisionInfo.relativeVelocity.sqrMagnitude > 1) // Collisions when standing still should not break it.
				breakInThrow = true;
	}
	
	/// <summary>
	/// Coroutine: waits one frame, then keeps checking each frame while the body's squared speed
	/// stays above 0.02, breaking the item on the first hard collision and then stopping.
	/// </summary>
	public virtual IEnumerator MonitorThrow (bool haveEffect)
	{
		monitoringThrow = true;
		yield return null; // Wait a frame so that its position updates
		while (rb && rb.velocity.sqrMagnitude > 0.02f)
		{
			yield return null; // Or same value next frame
			if (breakInThrow)
			{
				Break(Player.CanSee(this), string.Empty, haveEffect);
				break;
			}
		}
		monitoringThrow = false;
	}
	
	/// <summary>
	/// Unequips through the owner, removes the whole count from the owner's and the container's
	/// inventories, and clears owner.
	/// </summary>
	public virtual void RemoveFromInventories() {
		if (owner) {
			if (equipped)
				owner.Unequip(this);
			owner.inventory.Remove(this, count);
			owner = null;
		}
		if (container)
			container.inventory.Remove(this, count);
	}
    /// <summary>
    /// Consumes the item. A shop item used by the player, or unowned, is billed to the shop's store
    /// credit at its price, with a thanks or a growl when the shopkeeper is alive and seen; then it
    /// leaves inventories, takes any compounded inner item with it, and destroys its game object.
    /// </summary>
    public virtual void UseUp()
    {
        var self_ = this;
        
        if (shopOwner)
        if (!owner || owner.IsPlayer()) { // "This means the ring of self importance won't net you massively extra value in trades!" :)
            int t=shopOwner.Price(self_);
            if (shopOwner.ShopKeeperAlive() && Player.CanSee(shopOwner.shopKeeper))
                if (owner && shopOwner.shopKeeper.peace.On())
                    UI.DoQuickMessage("\"That will be "+t+" coins, thanks.\"");
                else
                    UI.DoQuickMessage("\"Grrr! Someone will pay for that!\"");
            shopOwner.storeCredit -= t;
        }
        
        RemoveFromInventories();
        if (compoundedItem) {
            Item other = compoundedItem;
            // The link is cut in both directions before the inner item is used up.
            other.compoundedWith = null;
            compoundedItem = null;
            other.UseUp();
        }
        if (compoundedWith) {
            compoundedItem = null;
        }
        UnityEngine.Object.Destroy(gameObject);
    }
	public virtual void RotAway ()	{
		if (equipped) {
			if (owner == Player.creature)
				UI.DoQuickMessage("Your "+LabelX()+" rots away.");
		} else if (Player.CanSee(this))
			UI.DoQuickMessage(LabelThe()+" rots away.");
		UseUp();
	}
	/// <summary>
	/// After the effect, a player-owned item of an unidentified non-food type with no knowledge
	/// note marks its type "unclear effect".
	/// </summary>
	public virtual void UseUpForEffect () {
		Creature c = owner;
		var p = c ? (object)owner.IsPlayer() : c;
		HaveEffect();
		if (RuntimeServices.ToBool(p) && !type.identified && string.IsNullOrEmpty(type.knowledge) && type.category != ItemCategory.Food)
			type.knowledge = "unclear effect";
		UseUp();
	}
	public virtual string EquippedHotSpot() {
		return equipped ? owner.FindEquipmentHotSpot(this) : string.Empty;
	}
	/// <summary>
	/// The inner compounded item takes this owner before its equip effects run.
	/// </summary>
	public virtual void HaveEquipEffect (bool use_not_unuse) {
		HaveEffect(use_not_unuse ? "ActivateEquipEffect" : "DeactivateEquipEffect", SendMessageOptions.DontRequireReceiver);
		if (compoundedItem) {
			compoundedItem.owner = owner;
			compoundedItem.HaveEquipEffect(use_not_unuse);
		}
	}
	public virtual void ShowEquipEffectChange (int change, int decay, int erosion) {
		HaveEffect("ShowEquipChange", new EffectInput(owner, this, new int[]{change,decay,erosion}), SendMessageOptions.DontRequireReceiver);
	}
	public virtual void HaveEffect ()
	{
		HaveEffect("ActivateEffect", SendMessageOptions.RequireReceiver);
	}
	public virtual void HaveEffect (Vector3 location)
	{
		HaveEffect("ActivateEffect", new EffectInput(owner, EquippedHotSpot(), this, location), SendMessageOptions.RequireReceiver);
	}
	public virtual void HaveEffect (Item target)
	{
		HaveEffect("ActivateEffect", new EffectInput(owner, this, target), SendMessageOptions.RequireReceiver);
	}
	// HaveEquipEffect uses this function to target unuprotected Items
	public virtual void HaveEffect (string op, SendMessageOptions opt) { HaveEffect(op, new EffectInput(owner, this), opt); }
	/// <summary>
	/// Chooses the effect set: a random confused effect if the owner is confused; blessed effects
	/// only for undamaged blessed items; cursed effects for cursed ones; otherwise the normal
	/// effects. A damaged blessed item therefore uses the normal set.
	/// </summary>
	public virtual void HaveEffect (string op, EffectInput effect, SendMessageOptions opt) {
		if (owner && owner.confusion.On() && type.confusedEffects.Length > 0)
			effect.Do(op, owner.rnd.Next(type.confusedEffects), opt);
		else if (buc == BUC.Blessed && type.blessedEffects && decay == 0 && erosion == 0)
			effect.Do(op, type.blessedEffects, opt);
		else if (buc == BUC.Cursed && type.cursedEffects)
			effect.Do(op, type.cursedEffects, opt);
		else if (type.effects)
			effect.Do(op, type.effects, opt);
	}
	
	/// <summary>
	/// Raises one step, cursed to uncursed to blessed; a blessed or unset BUC is left alone and
	/// returns false.
	/// </summary>
	public virtual bool Bless ()
	{
		if (buc == BUC.Cursed)
			buc = BUC.Uncursed;
		else if (buc == BUC.Uncursed)
			buc = BUC.Blessed;
		else
			return false;
		
		if (Player.CanSee(this)) {
			bucKnown = true;
			UI.DoQuickMessage(LabelThe()+" is surrounded by a golden glow.");
		}
		return true;
	}
	
	/// <summary>
	/// Lowers one step; BUC becomes known when seen, even if the curse is refused.
	/// </summary>
	public virtual bool Curse ()
	{
		bool seen = Player.CanSee(this);
		if (seen)
			bucKnown = true; // So refuse-to-curse message is instant.
		
		if (buc == BUC.Blessed)
			buc = BUC.Uncursed;
		else if (buc == BUC.Uncursed)
			buc = BUC.Cursed;
		else
			return false;
		
		if (seen)
			UI.DoQuickMessage(LabelThe()+" is surrounded by a dark cloud.");
		return true;
	}
	
	public virtual void IdentifyType () {
		if (!type.identified) {
			type.identified = true;
			PlayerInfo.HonourPact(type);
			UI.DoMessage(type.CategoryName()+" Identified", (count <= 1 ? "That is " : "Those are ")+LabelA()+"!");
		}
	}
	
	/// <summary>
	/// The old label is captured before identifying, so the message reads old name then new.
	/// </summary>
	public virtual void IdentifyTypeQuickVerbose ()
	{
		if (!type.identified) {
			string your = LabelYour();
			type.identified = true;
			PlayerInfo.HonourPact(type);
			UI.DoQuickMessage(your+" is "+LabelA());
		}
	}
	public virtual bool IdentifyBUC ()
	{
		if (!bucKnown) {
			UI.DoQuickMessage("You sense that "+LabelYour()+" is "+(buc == BUC.Blessed ? "blessed!" : (buc == BUC.Cursed ? "cursed!" : "not cursed.")));
			bucKnown = true;
			return true;
		}
		return false;
	}
	public virtual bool IdentifyEnchantment ()
	{
		if (!enchantmentKnown) {
			enchantmentKnown = true;
			UI.DoQuickMessage("You sense the "+Dungeon.enchantStyleDescription[(int)type.enchantStyle]+" of "+LabelYour());
			return true;
		}
		return false;
	}
	public virtual void IdentifyTypeAndEnchantment ()
	{
		if (!enchantmentKnown || !type.identified) {
			IdentifySilently();
			enchantmentKnown = true;
			UI.DoMessage(type.CategoryName()+" Identified", (count <= 1 ? "That is " : "Those are ")+LabelA()+"!");
		}
	}
	public virtual void IdentifySilently ()
	{
		if (!type.identified) {
			type.identified = true;
			PlayerInfo.HonourPact(type);
		}
	}
	public virtual void IdentifyFullySilently ()
	{
		IdentifySilently();
		enchantmentKnown = true;
		bucKnown = true;
	}
	/// <summary>
	/// Used potions and scrolls with an owner get a "That was" message when something new is
	/// learned, revealing BUC too if the type was already known and the item is not uncursed.
	/// Everything else goes through IdentifyType.
	/// </summary>
	public virtual void IdentifyAfterUse () {
		if (type.category == ItemCategory.Potion || type.category == ItemCategory.Scroll) {
			if (owner) {
				if (!type.identified || (!bucKnown && buc != BUC.Uncursed)) {
					if (type.identified && buc != BUC.Uncursed)
						bucKnown = true;
					IdentifySilently();
					UI.DoMessage(type.CategoryName()+" Identified", "That was "+LabelA()+"!");
				}
				return;
			}
		}
		IdentifyType();
	}
	/// <summary>
	/// Builds "&lt;old name&gt; is/are &lt;new name&gt;" with an optional charge note; the new name
	/// includes BUC only when this call revealed it.
	/// </summary>
	private string IdentifyText (bool idBuc, bool idEnch)
	{
		string lab = LabelTheNoBuc();
		IdentifySilently();
		string extra = string.Empty;
		bool newknowl = idBuc && !bucKnown;
		if (idBuc)
			bucKnown = true;
		if (idEnch && !enchantmentKnown) {
			enchantmentKnown = true;
			if (type.enchantStyle == EnchantStyle.Charge) {
				if (type.category == ItemCategory.Spellbook) {
					if (enchantment == 0)
						extra = ", but worn out";
					else if (enchantment == 1)
						extra = ", faintly readable";
				} else
					extra = " with "+(enchantment > 0 ? enchantment.ToString() : "no")+" charges";
			}
		}
		return lab+(count <= 1 ? " is " : " are ")+(!newknowl ? Label1NoBuc() : Label1())+extra;
	}
	public virtual void IdentifyQuick (bool idBuc, bool idEnch)
	{
		Item self_ = this;
		if (!type.identified || (idBuc && !bucKnown) || (idEnch && !enchantmentKnown))
			UI.DoQuickMessage(self_.IdentifyText(idBuc, idEnch));
	}
	/// <summary>
	/// Returns null when nothing would be learned; otherwise the modal message's yield instruction.
	/// </summary>
	public virtual YieldInstruction ModalIdentify (bool idBuc, bool idEnch)
	{
		Item a = this;

		if (type.identified && (!idBuc || bucKnown) && (!idEnch || enchantmentKnown))
			return null;
		return UI.DoModalMessage("Identified", a.IdentifyText(idBuc, idEnch));
	}

	public virtual bool FixRust (bool proofing) { return CanRust() ? FixDecay(proofing) : false; }
	/// <summary>
	/// Removes all decay. The messages name the damage that remains, so erosion left on an organic
	/// item reads "still burnt"; when proofing an item that is already erosion-proof, grease is
	/// dropped and the item announced impregnable.
	/// </summary>
	public virtual bool FixDecay (bool proofing) {
		string arg = type.IsOrganic() ? "burnt" : "corroded";
		
		if (decay != 0) {
			if (erosion != 0)
				UI.DoQuickMessage(LabelThe()+" looks better, but is still "+arg);
			else
				UI.DoQuickMessage(LabelThe()+" looks as good as new!");
		} else if (proofing)
			if (erosionProof) {
				greased = 0;
				UI.DoQuickMessage(LabelThe()+" now looks impregnable!");
			} else if (erosion != 0)
				UI.DoQuickMessage(LabelThe()+" is still "+arg);
		
		if (decay != 0) {
			ChangeEnchantments(0, -decay, 0);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Mirror of FixDecay for erosion, naming remaining decay as "rotted" or "rusty".
	/// </summary>
	public virtual bool FixErosion (bool proofing) {
		string arg = type.IsOrganic() ? "rotted" : "rusty";
		
		if (erosion != 0) {
			if (decay != 0)
				UI.DoQuickMessage(LabelThe()+" looks better, but is still "+arg);
			else
				UI.DoQuickMessage(LabelThe()+" looks as good as new!");
		} else if (proofing)
			if (decayProof) {
				greased = 0;
				UI.DoQuickMessage(LabelThe()+" now looks impregnable!");
			} else if (decay != 0)
				UI.DoQuickMessage(LabelThe()+" is still "+arg);
		
		if (erosion != 0) {
			ChangeEnchantments(0, 0, -erosion);
			return true;
		}
		return false;
	}
	public virtual bool IsImpregnable ()	{
		return decayProof && erosionProof;
	}
	public virtual bool MakeRustproof () { return CanRust() ? MakeDecayProof() : false; }
	/// <summary>
	/// Already proofed items return false. The message comes first; FixDecay then clears decay and,
	/// if the item was already erosion-proof, announces it impregnable, before the flag is set.
	/// </summary>
	public virtual bool MakeDecayProof () {
		if (decayProof)
			return false;
		UI.DoQuickMessage(LabelThe()+(type.IsOrganic() ? " smells like ozone!" : " takes on an oily sheen!")); // Don't quickly identify the default add_grease
		FixDecay(true);
		decayProof = true;
		return true;
	}
	
	public virtual bool MakeFireproof () { return CanBurn() ? MakeErosionProof() : false; }
	public virtual bool MakeErosionProof () {
		if (erosionProof)
			return false;
		UI.DoQuickMessage(LabelThe()+(type.IsOrganic() ? " feels moist!" : " takes on an bluish tinge!"));
		FixErosion(true);
		erosionProof = true;
		return true;
	}
	
	public virtual bool IsBurnt ()	{ return erosion > 0 && type.IsOrganic(); }
	/// <summary>
	/// Organic, non-proofed items only: grease absorbs the hit first, otherwise decay rises by one
	/// unless a leather or bone item is already at 3. Soft items going past 3 are used up, as decay
	/// 3 becomes 4 and the item rots away; a hard item at 3 stays unchanged and returns false, as
	/// do non-organic items.
	/// </summary>
	public virtual bool Rot () {
		bool seen = Player.CanSee(this);
		if (!decayProof) {
			if (type.IsOrganic()) {
				if (greased > 0) {
					greased--;
					if (greased > 0)
						UI.DoQuickMessage("Some grease comes off "+LabelYourNoBuc());
					else
						UI.DoQuickMessage("The grease comes off "+LabelYourNoBuc());
					return true;
				}
				bool okay = false;
				bool hard = type.mainMaterial == ItemMaterialType.Leather || type.mainMaterial == ItemMaterialType.Bone;
				if (decay < 3 || !hard) {
					ChangeEnchantments(0, 1, 0);
					okay = true;
				}
				if (decay >= 3 && !hard) {
					if (seen)
						UI.DoQuickMessage(LabelYour()+" rots away.");
					UseUp();
					return true;
				} else if (okay) {
					if (seen)
						UI.DoQuickMessage(LabelYour()+" rots!");
					return true;
				}
			}
		} else if (seen)
			UI.DoQuickMessage(LabelYour()+" is unaffected.");
		return false;
	}
	public virtual bool CanBurn ()
	{
		return !erosionProof && (type.IsOrganic() || type.category == ItemCategory.Potion);
	}
	/// <summary>
	/// Potions: erosion-proof ones are unaffected, owned ones boil with a one-in-three chance and
	/// apply their effect around the owner, and unowned ones are destroyed. Organic items burn like
	/// rotting, and the flames reach the owner with a 15 percent chance, or 80 percent when
	/// greased.
	/// </summary>
	public virtual void Burn (Creature attacker) {
		bool seen = Player.CanSee(this);
		if (type.category == ItemCategory.Potion) {
			if (erosionProof)
				UI.DoQuickMessage(LabelYour()+" is unaffected.");
			else if (owner) {
					if (owner.rnd.NextDouble() < 0.3333f) {
					if (seen)
						UI.DoQuickMessage(LabelYour()+" boils and explodes around "+owner.Me()+"!");
					UseUpForEffect();
				}
			} else {
				if (seen)
					UI.DoQuickMessage(LabelYour()+" boils and explodes.");
				UseUp();
			}
		} else if (type.IsOrganic())
			if (!erosionProof) {
			bool okay = false;
			bool hard = type.mainMaterial == ItemMaterialType.Leather || type.mainMaterial == ItemMaterialType.Bone;
			if (erosion < 3 || !hard) {
				ChangeEnchantments(0, 0, 1);
				okay = true;
			}
			if (erosion >= 3 && !hard) {
				if (seen)
					UI.DoQuickMessage(LabelYourNoBuc()+" burns up!"); // Won't state buc if known uncursed
				UseUp();
			} else if (okay) {
				if (seen)
					UI.DoQuickMessage(LabelYourNoBuc()+(greased == 0 ? " burns." : " burns with flaming grease!"));
				if (owner)
					if (owner.rnd.NextDouble() > (greased == 0 ? 0.85f : 0.2f)) {
						if (seen)
							UI.DoQuickMessage("The flames hit "+owner.Me());
						owner.BeAttacked(Dungeon.instance.spreadingFire, attacker, this, null);
					}
			}
		} else if (seen)
			UI.DoQuickMessage(LabelYour()+" is unaffected.");
	}
	public virtual bool CanRust ()
	{
		return !decayProof && type.mainMaterial == ItemMaterialType.Iron;
	}
	/// <summary>
	/// Iron only: grease absorbs the hit; otherwise decay rises by one while below 3, and at 3
	/// nothing happens and false is returned.
	/// </summary>
	public virtual bool Rust ()	{
		if (decayProof)
			return false;
		
		if (type.mainMaterial == ItemMaterialType.Iron) {
			if (greased > 0) {
				greased--;
				if (greased > 0)
					UI.DoQuickMessage("Some grease comes off "+LabelYourNoBuc());
				else
					UI.DoQuickMessage("The grease comes off "+LabelYourNoBuc());
				return true;
			}
			bool seen = Player.CanSee(this);
			if (decay < 3) {
				if (seen) {
					if (decay == 3)
						UI.DoQuickMessage(LabelYourNoBuc()+" rusts completely!");
					else
						UI.DoQuickMessage(LabelYourNoBuc()+" rusts!");
				}
				ChangeEnchantments(0, 1, 0);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Corrodible, non-proofed items below erosion 3: grease absorbs the hit first, otherwise
	/// erosion rises by one.
	/// </summary>
	public virtual bool Corrode ()
	{
		if (!type.IsCorrodible() || erosionProof)
			return false;
		
		if (erosion < 3) {
			if (greased > 0) {
				greased--;
				if (greased > 0)
					UI.DoQuickMessage("Some grease comes off "+LabelYourNoBuc());
				else
					UI.DoQuickMessage("The grease comes off "+LabelYourNoBuc());
				return true;
			}
			
			if (Player.CanSee(this)) {
				if (erosion == 3)
					UI.DoQuickMessage(LabelYourNoBuc()+" is thoroughly corroded");
				else
					UI.DoQuickMessage(LabelYourNoBuc()+" corrodes!");
			}
			ChangeEnchantments(0, 0, 1);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Corrodible items corrode; everything else goes to Rot.
	/// </summary>
	public virtual bool CorrodeOrRot ()	{ return !type.IsCorrodible() ? Rot() : Corrode(); }
	/// <summary>
	/// Maps material to the diet that can eat it: food materials first, then metals and minerals,
	/// with a generic fallback.
	/// </summary>
	public virtual Vore VoreType()
	{
		return type.mainMaterial == ItemMaterialType.FoodProcessed ? Vore.Processed :
			type.mainMaterial == ItemMaterialType.FoodPlant ? Vore.Herbi :
			type.mainMaterial == ItemMaterialType.FoodMeat ? Vore.Carni :
			type.IsMetal() ? Vore.Metali :
			type.IsMineral() ? Vore.Litho :
			Vore.Item;
	}
	/// <summary>
	/// A strangled eater cannot eat. Otherwise, when nutrition is gained the item moves into the
	/// eater's inventory so UseUpForEffect treats the eater as owner, else it is simply used up;
	/// eating costs half a time unit either way.
	/// </summary>
	public virtual void EatBy (Creature by)
	{
        if (by.strangulation.On())
        {
            if (Player.CanSee(by))
                UI.DoQuickMessage(by.My() + " throat is too constricted to eat!");
        }
        else
        {
            if (Player.CanSee(by))
                UI.DoQuickMessage(by.I() + by.PluralVerb(" eat ", " eats ") + LabelA());
            if (by.GainNutrition(type.nutrition))
            {
                if (owner != by)
                    by.AddToInventory(this);
                UseUpForEffect();
            }
            else
                UseUp();
            by.UseTime(0.5f);
        }
	}
	/// <summary>
	/// Reacts by attack form. Physical blows break unowned potions, while owned ones break with
	/// two-in-three odds when there is an attacker and otherwise shatter over the owner with their
	/// effect. Fire burns when there is an attacker; cold shatters ungreased potions; magic
	/// carrying an effect, sleep and irresistible attacks do nothing here; other magic or shock
	/// recharges wands nine times in ten and otherwise explodes them; acid corrodes or rots;
	/// drowning rusts. Any attack effect then gets "ActivateEffectOnItem" unless the item is gone,
	/// and the result is false.
	/// </summary>
	public virtual bool BeAttacked (Attack attack, Creature attacker, Item weapon)
	{
        bool seen = Player.CanSee(this);
        AttackForm form = attack.form;
        if (form == AttackForm.Physical)
        {
			if (type.category == ItemCategory.Potion) {
                if (!owner || (attacker && attacker.rnd.NextDouble() > 0.3333f))
                    Break(seen, string.Empty, false);
                else {
                    if (seen)
                        UI.DoQuickMessage(LabelYour() + " shatters on " + owner.Me());
                    UseUpForEffect();
                }
			}

		} else if (form == AttackForm.Fire) {
			if (attacker)
				Burn(attacker);
		} else if (form == AttackForm.Cold) {
			if (type.category == ItemCategory.Potion) {
				if (greased > 0)
					UI.DoQuickMessage("The grease protects "+LabelYourNoBuc());
				else {
					if (seen)
						UI.DoQuickMessage(LabelYour()+" freezes and shatters.");
					UseUp();
				}
			}
		} else if (form == AttackForm.Irresistable || form == AttackForm.Sleep || ((form == AttackForm.Magic) && attack.effect)) {
		} else if (form == AttackForm.Magic || form == AttackForm.Shock) {
			if (type.category == ItemCategory.Wand) {
				if (attacker && attacker.rnd.NextDouble() > 0.1f)
					ChargeBy(weapon);
				else {
					if (seen)
						UI.DoQuickMessage(LabelYour()+" explodes.");
					UseUp();
				}
			}
		} else if (form == AttackForm.Poison) {
		} else if (form == AttackForm.Acid) {
			CorrodeOrRot();
		} else if (form == AttackForm.Drown) {
			Rust();
		} else if (form == AttackForm.Suffocate) {
		}
		
		if (!this) // After turning to water, Splash turns into a crumpled potion and Burn destroys it.
			return false;
		else if (attack.effect) {
			attack.effect.SendMessage("ActivateEffectOnItem", new EffectInput(attacker, weapon, this), SendMessageOptions.DontRequireReceiver);
		}
		return false;
	} 
	
	public virtual bool OnScreen ()
	{
		return UI.OnScreen(transform.position, 0.5f, 0.5f);
	}
	/// <summary>
	/// Toggles the shop form and keeps the rigidbody kinematic while equipped or while a shop form
	/// of a category listed as kinematic is shown; children are switched only on an active object.
	/// </summary>
	public virtual void SetShopForm (bool on)
	{
        var self_ = this;

		if (shopFormOn == on)
			return;
		shopFormOn = on;
		if (gameObject.activeSelf)
			self_.SetShopFormChildrenActive();
		rigidbody.isKinematic = equipped || (shopFormOn && Dungeon.categoryShopFormKinematic[(int)type.category]);
	}
	/// <summary>
	/// Activating an active object with no shop form, transform reset or activation order does
	/// nothing. Deactivation switches activationOrder children off in reverse, then the root.
	/// Activation captures local transforms the first time, turns the root on before the children
	/// in order, resetting their transforms when asked, and then applies the shop-form child state.
	/// </summary>
	public virtual void SetActive (bool on)
    {
        var self_ = this;
        if (on)
        {
            if (gameObject.activeSelf && !shopForm && !activationResetLocalTransform && activationOrder.Length == 0)
                return;
        }
        else
        {
            // Mostly pass on calls that can cause problems to objects
            if (activationOrder.Length > 0)
            {
                for (int i = activationOrder.Length - 1; i >= 0; i--)
                    activationOrder[i].SetActive(false);
            }
            gameObject.SetActive(false);
            return;
        }

        if (activationResetLocalTransform && initialPosition == null)
        {
            initialPosition = new Vector3[activationOrder.Length];
            initialRotation = new Quaternion[activationOrder.Length];
            for (int i = 0; i < activationOrder.Length; i++)
            {
                initialPosition[i] = activationOrder[i].transform.localPosition;
                initialRotation[i] = activationOrder[i].transform.localRotation;
            }
        }

        if (activationOrder.Length > 0)
        {
            gameObject.SetActive(true);
            for (int i = 0; i < activationOrder.Length; i++)
            {
                if (activationResetLocalTransform)
                {
                    activationOrder[i].transform.localPosition = initialPosition[i];
                    activationOrder[i].transform.localRotation = initialRotation[i];
                }
                activationOrder[i].SetActive(true);
            }
        }
        self_.SetShopFormChildrenActive();
    }
	/// <summary>
	/// Only direct children are switched: the shopForm child follows shopFormOn and all others the
	/// opposite. Without a shop form this just activates the object.
	/// </summary>
	private void SetShopFormChildrenActive ()
	{
		if (shopForm)
		{
			foreach (Transform t in transform)
				if (t == shopForm)
					t.gameObject.SetActive(shopFormOn);
				else
					t.gameObject.SetActive(!shopFormOn);
		} else
			gameObject.SetActive(true);
	}
	/// <summary>
	/// Applies v as an instant velocity change to every rigidbody in the hierarchy.
	/// </summary>
	public virtual void SetVelocity (Vector3 v)
	{
		var a = GetComponentsInChildren(typeof(Rigidbody));
		foreach (Rigidbody r in a)
			r.AddForce(v, ForceMode.VelocityChange);
	}
	public virtual bool NotThis (Item it) { return it != this;	}
	/// <summary>
	/// Heavier stacks, by weight times count, come first; equal weights fall back to Compare.
	/// </summary>
	public static int ByWeight (Item a, Item b)
	{
		int n = (b.type.weight*b.count).CompareTo(a.type.weight*a.count);
		if (n == 0)
			n = Compare(a, b);
		return n;
	}
	
	// Used for adding things to containers for now
	public virtual void Killed (Creature c, Attack attack) {}
	/// <summary>
	/// World position of rb's centre of mass, or the transform position without a rigidbody.
	/// </summary>
	public virtual Vector3 HotSpot () { return rb ? rb.transform.TransformPoint(rb.centerOfMass) : transform.position; }
	
	// There's the problem now that this always applies - there's no way of restricting it to unattributed coin drops
    // We use Find() to search for text within item names, so the shorter names should be kept to the end so more specific labels are preferred.
    [Serializable]
    public class EquivalentItemNamePair {
        /// <summary>
        /// a is the phrase searched for, b its replacement, and chance the probability of using the
        /// pair, 1 meaning always.
        /// </summary>
        public string a, b;
	    public float chance;
        public EquivalentItemNamePair (string n1, string n2) { a = n1; b = n2; chance = 1;}
		public EquivalentItemNamePair (string n1, string n2, float ch) { a = n1; b = n2; chance = ch; }
    }

    /// <summary>
    /// Selects the prefix Label puts before a singular item: None uses an article, Pronoun
    /// owner.MyP(), Full owner.My(); the last two need an owner and otherwise fall back to the
    /// article rules.
    /// </summary>
    [Serializable]
    public enum Possessive
    {
        None = 0,
        Pronoun = 1,
        Full = 2,
    }
}

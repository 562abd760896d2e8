/*
 * Keeps the item list of a creature or a container and keeps weight, owner and container links up
 * to date as items are added, removed, merged, split or loaded from a text tree. A parallel flags
 * array holds per-item counts for batch work such as dropping, listing or moving. Sorting, flagged
 * removal and the temporary-building methods set flags to null, so SetFlags must run before the
 * flag-based methods. A counter can suspend weight recalculation while many items change; callers
 * then recalculate once, and a container's weight change is passed up to its owner's inventory.
 * Static helpers use a physics sphere query to gather nearby items into an ownerless temporary
 * inventory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Inventory {
	public Item[] items;
	/// <summary>
	/// When not null, holds one count per entry of items at the same index; a value above zero
	/// selects that many of the stack at that index.
	/// </summary>
	public int[] flags;
	public float weight;
	
	Creature owner;
	Container container;
	
	/// <summary>
	/// Nesting counter; while it is non-zero RecalculateWeight returns at once, so bulk operations
	/// raise it, lower it afterwards and then recalculate once.
	/// </summary>
	int freezeWeightRecalculation;
	[NonSerialized]
	public static bool inventoryBugDetected;
	public Inventory(Creature own) {
		owner = own;
		Clear();
	}
	public Inventory(Container own) {
		container = own;
		Clear();
	}
	public Inventory() {
		Clear();
	}
	/// <summary>
	/// Writes "count" and then each item under its index as a string, which is the layout both
	/// Deserialize overloads read back.
	/// </summary>
	public virtual void SerializeTo(TextTree t) {
		t.Add("count", items.Length);
		for (var i = 0; i < items.Length; i++)
			t.Add((i.ToString()), items[i]);
	}
	/// <summary>
	/// A missing entry shrinks the array by one, and off shifts later keys so the same slot is
	/// retried. For example, with count 3 and key "1" missing, slot 1 is read from key "2" and the
	/// array ends with 2 items.
	/// </summary>
	public virtual void Deserialize(TextTree t, Container container) {
		items = new Item[t.GetInt("count")];
		var off = 0;
		for (var i = 0; i < items.Length; i++) {
			items[i] = t.GetItem((i + off).ToString());
			if (items[i])
				items[i].container = container;
			else {
				Debug.LogError("Missing item " + i + " in container " + ((Item)container).GetIndex());
				var newItems = new Item[items.Length - 1];
				for (var j = 0; j < i; j++)
					newItems[j] = items[j];
				items = newItems;
				off++;
				i--;
			}
		}
	}
	/// <summary>
	/// Works like the container overload but also sets each item's owner and re-equips any item
	/// whose equippedToSlotWhileLoading is above -1000. Weight stays frozen during the equips and
	/// is computed once at the end.
	/// </summary>
	public virtual void Deserialize(TextTree t, Creature owner) {
		items = new Item[t.GetInt("count")];
		freezeWeightRecalculation++;
		var off = 0;
		for (var i = 0; i < items.Length; i++) {
			var item = t.GetItem((i + off).ToString());
			items[i] = item;
			if (!item) {
				Debug.LogError("NO ITEM " + i + " for " + owner.LabelThe());
				var newItems = new Item[items.Length - 1];
				for (var j = 0; j < i; j++)
					newItems[j] = (items[j]);
				items = newItems;
				off++;
				i--;
			}
			else {
				item.owner = owner;
				if (item.equippedToSlotWhileLoading > -1000)
					owner.EquipToSlot(item, item.equippedToSlotWhileLoading);
			}
		}
		freezeWeightRecalculation--;
		RecalculateWeight();
	}
	/// <summary>
	/// The old owner's inventory is replaced before owner is reassigned, so the old creature gets
	/// an empty inventory and this object moves whole to newowner.
	/// </summary>
	public virtual void TransferTo(Creature newowner) {
		newowner.inventory = this;
		owner.inventory = new Inventory(owner);
		owner = newowner;
		container = null;
		foreach (var item in items) {
			item.owner = newowner;
			item.container = null;
		}
	}
	/// <summary>
	/// Equipped items count at full weight. Unequipped items are scaled when a bag of holding
	/// applies: 0.4 if blessed, 0.5 if uncursed, and unscaled otherwise. A bag applies when an
	/// equipped one is found in items or when this inventory belongs to such a container. For
	/// example, 20 units of unequipped items under a blessed bag weigh 8.
	/// </summary>
	public virtual void RecalculateWeight() {
		if (freezeWeightRecalculation != 0)
			return;
		float total = 0;
		float equippedWeight = 0;
		Item bag = null;
		for (var i = 0; i < items.Length; i++) {
			var item = items[i];
			var type = item.type;
			if (type.category == ItemCategory.Container
				&& item.equipped
				&& type.identifiedName == "bag(s) of holding")
				bag = item;
			if (item.equipped)
				equippedWeight += item.Weight();
			else
				total += item.Weight();
		}
		
		// For a container inventory only the container itself decides, so any equipped bag found
		// among the items above is discarded.
		if (container)
			if (container.type.identifiedName == "bag(s) of holding")
				bag = container;
			else
				bag = null;
		if (bag) {
			if ((bag.buc == BUC.Blessed))
				total *= 0.4f;
			else if (bag.buc == BUC.Uncursed)
				total *= 0.5f;
		}
		
		float newWeight = equippedWeight + total;
		// Listeners run only when the total changes. For a carried container, the owner's
		// inventory is recomputed so that it picks up this container's new weight, and this
		// inventory stays frozen during that call.
		if (newWeight != weight) {
			weight = newWeight;
			if (owner)
				owner.CheckCarryingCapacity();
			else if ((container) && (container.owner)) {
				freezeWeightRecalculation++;
				container.owner.inventory.RecalculateWeight();
				container.owner.CheckCarryingCapacity();
				freezeWeightRecalculation--;
			}
		}
	}
	void Clear() {
		items = new Item[0];
		flags = null;
		weight = 0f;
	}
	
	/// <summary>
	/// Reordering invalidates the index-matched flags, so they are dropped.
	/// </summary>
	public virtual void Sort() {
		Array.Sort(items, Item.Compare);
		flags = null;
	}
	
	public virtual void Sort(Comparison<Item> by) {
		Array.Sort(items, by);
		flags = null;
	}
	
	/// <summary>
	/// The result has no owner or container, and items are assigned directly, so each item keeps
	/// its real owner and container fields.
	/// </summary>
	public static Inventory AllInRange(Creature c, float range, bool steal, Shop currentShop) {
		var inv = new Inventory();
		InRangeHelper(c, range, steal, currentShop, inv);
		return inv;
	}
	
	public static bool AnyInRange(Creature c, float range, bool steal, Shop currentShop) {
		return InRangeHelper(c, range, steal, currentShop, null);
	}
	
	/// <summary>
	/// With inv null, the method returns true at the first qualifying item or creature; otherwise
	/// it collects into inv and returns false. The sphere is four times range, and exact distance
	/// is then checked against range.
	/// </summary>
	static bool InRangeHelper(Creature c, float range, bool steal, Shop currentShop, Inventory inv) {
		ArrayList invItems = null;
		var hitColliders = Physics.OverlapSphere(c.transform.position, range * 4f, Layers.AllItems | (1<<Layers.Corpse));
		if (inv != null)
			invItems = new ArrayList();
		foreach (var hitCollider in hitColliders) {
			var item = Util.GetComponentInParent(hitCollider.gameObject, typeof(Item)) as Item;
			if (item) {
				// Skips items out of range, items already collected and items c already carries.
				if (c.DistanceTo(item) > range || inv != null && invItems.Contains((item)) || (item.owner == (c)))
					continue;
				if ((item).type.weaponClass == WeaponClass.PartOfOwner)
					continue;
				// Shop goods are skipped while their shopkeeper is present and alive, unless c's
				// current shop is that shop and the shop is not secure.
				if (item.shopOwner && 
					item.shopOwner.ShopKeeperPresent() && 
					item.shopOwner.ShopKeeperAlive() && 
					(currentShop != (item.shopOwner) || (item.shopOwner.isSecure)))
					continue;

				// An item held by a living creature qualifies only when steal is set.
				if (!(item.owner) || (item.owner.IsDead()) || (steal))
					if (inv != null)
						invItems.Add((item));
					else
						return true;
			}
			else {
				var creature = Util.GetComponentInParent(hitCollider.gameObject, typeof(Creature)) as Creature;
				// In collect mode every carried item of a creature in range is added except parts
				// of the owner, and steal is not checked here.
				if ((creature) && !(c.DistanceTo(creature) > range))
					if (inv != null) {
						for (var j = 0; j < creature.inventory.items.Length; j++) {
							item = creature.inventory.items[j];
							if (item.type.weaponClass == WeaponClass.PartOfOwner)
								continue;
							if (!invItems.Contains((item)))
								invItems.Add((item));
						}
					}
					else
						return true;
			}
		}
		if (inv != null) {
			inv.items = invItems.ToArray(typeof(Item)) as Item[];
			inv.flags = null;
		}
		return false;
	}

	public static Inventory FilteredInRange(UnityEngine.Vector3 pos, float range, Util.ItemFilter filter) {
		var inv = new Inventory();
		FilteredInRangeHelper(pos, range, filter, Layers.AllItems | (1<<Layers.Corpse), inv);
		return inv;
	}
	/// <summary>
	/// The extra creature layers let items carried by living creatures be tested against the
	/// filter.
	/// </summary>
	public static Inventory FilteredInRangeIncludingLiving(UnityEngine.Vector3 pos, float range, Util.ItemFilter filter) {
		var inv = new Inventory();
		FilteredInRangeHelper(pos, range, filter, Layers.AllItems | Layers.AllCreatures, inv);
		return inv;
	}

	public static bool AnyInRange(Vector3 pos, float range, Util.ItemFilter filter) {
		return FilteredInRangeHelper(pos, range, filter, Layers.AllItems | (1<<Layers.Corpse), null);
	}

	/// <summary>
	/// Follows the same collect-or-test pattern as InRangeHelper. Loose items are measured from
	/// their transform position, while carried items use their creature's distance to pos.
	/// </summary>
	static bool FilteredInRangeHelper(Vector3 pos, float range, Util.ItemFilter filter, int layerMask, Inventory inv) {
		ArrayList invItems = null;
		var hitColliders = Physics.OverlapSphere(pos, range * 4f, layerMask);
		if (inv != null) invItems = new ArrayList();
		foreach (var hitCollider in hitColliders) {
			var item = Util.GetComponentInParent(hitCollider.gameObject, typeof(Item)) as Item;
			if (item) {
				if ((item.type.weaponClass == WeaponClass.PartOfOwner)) {
					continue;
				}
				if (inv == null || !invItems.Contains((item)))
					if (filter(item))
						if ((((item.transform.position) - pos).magnitude <= range))
							if (inv != null)
								(invItems).Add((item));
							else
								return true;
			}
			else {
				var creature = Util.GetComponentInParent(hitCollider.gameObject, typeof(Creature)) as Creature;
				if ((creature) && !(creature.DistanceTo(pos) > range))
					for (var j = 0; j < creature.inventory.items.Length; j++) {
						item = creature.inventory.items[j];
						if (filter(item)) {
							if ((item.type.weaponClass == WeaponClass.PartOfOwner)) {
								continue;
							}
							if (inv != null) {
								if (!invItems.Contains((item)))
									(invItems).Add((item));
							} else
								return true;
						}
					}
			}
		}
		if (inv != null) {
			inv.items = invItems.ToArray(typeof(Item)) as Item[];
			inv.flags = null;
		}
		return false;
	}

	/// <summary>
	/// Concatenates without changing owner, container or weight, so it suits temporary collections
	/// only.
	/// </summary>
	public virtual void AppendToTemporary(Inventory other) {
		items = (Item[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Item), items, other.items);
		flags = null;
	}

	public virtual void AppendToTemporary(Item i) {
		items = (Item[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Item), items, new Item[] { i });
		flags = null;
	}

	public virtual bool Contains(Item item) {
		for (int i = 0; i < items.Length; i++) {
			if (items[i] == (item)) {
				return true;
			}
		}
		return false;
	}

	public virtual Item FindFirst(ItemType type) {
		for (var i = 0; i < items.Length; i++) {
			if (items[i].type == (type))
				return items[i];
		}
		return null;
	}

	public virtual Item FindFirst(ItemCategory category) {
		for (var i = 0; i < items.Length; i++) {
			if (items[i].type.category == category)
				return items[i];
		}
		return null;
	}
	
	/// <summary>
	/// Sizes flags to the current item count, so it must be called again after items changes.
	/// </summary>
	public virtual void SetFlags(int f) {
		flags = new int[items.Length];
		for (var i = 0; i < flags.Length; i++)
			flags[i] = f;
	}

	public virtual void ClearFlags() {
		flags = null;
	}

	/// <summary>
	/// Requires flags to be set. A stack with more than its flagged count is split first, so only
	/// the flagged number is dropped. Drop actions run only after the index loop has gathered every
	/// item.
	/// </summary>
	public virtual void DropFlagged() {
		var newitems = new UnityScript.Lang.Array();
		for (var i = 0; i < items.Length; i++)
			if (flags[i] > 0) {
				var item = items[i];
				if ((item.type.multiple != 0) && (item.count > flags[i]))
					item = item.Unmerge(flags[i]);
				newitems.Add(item);
			}

		foreach (var o in newitems) {
			(o as Item).DoAction("Drop");
		}
	}

	/// <summary>
	/// Returns an empty array when flags is null and splits stacks in the same way as DropFlagged.
	/// </summary>
	public virtual Item[] FlaggedItems() {
		var result = new UnityScript.Lang.Array();
		if (flags != null)
			for (var i = 0; i < items.Length; i++)
				if (flags[i] > 0) {
					var item = items[i];
					if ((item.type.multiple != 0) && (item.count > flags[i]))
						item = item.Unmerge(flags[i]);
					result.Add(item);
				}
		return result.ToBuiltin(typeof(Item)) as Item[];
	}

	public virtual void MoveFlaggedTo(Creature owner) {
		MoveFlaggedTo(owner.inventory, owner, null);
	}

	public virtual void MoveFlaggedTo(Creature owner, Util.pickupPostProcess pickupPostProcess) {
		MoveFlaggedTo(owner.inventory, owner, pickupPostProcess);
	}

	public virtual void MoveFlaggedTo(Container container) {
		MoveFlaggedTo(container.inventory, container.owner, null);
	}

	/// <summary>
	/// Both inventories are frozen while items move, then both are recalculated once. A split stack
	/// has its flag zeroed so that RemoveFlagged keeps the remainder here, while whole items stay
	/// flagged and are removed.
	/// </summary>
	public virtual void MoveFlaggedTo(Inventory newinv, Creature newowner, Util.pickupPostProcess pickupPostProcess) {
		var inv = this;
		if (newinv == (this))
			Debug.LogError("Trying to move to self");
		else {
			freezeWeightRecalculation++;
			newinv.freezeWeightRecalculation = newinv.freezeWeightRecalculation + 1;
			List<Item> a = new List<Item>();
			for (var i = 0; i < items.Length; i++) {
				if (flags[i] != 0) {
					var item = items[i];
					if (newowner && (newowner.IsPlayer())) {
						// Each item moved to the player gets the current counter value, and the
						// shared counter then advances.
						int tmp_lastPickCnt = Dungeon.instance.lastPickupCounter;
						Dungeon.instance.lastPickupCounter = tmp_lastPickCnt + 1;
						item.lastPickupCounter = tmp_lastPickCnt;
					}
					if (items[i].type.multiple != 0 && (item.count > flags[i])) {
						item = items[i].Unmerge(flags[i]);
						flags[i] = 0;
					}
					a.Insert(0, item);
				}
			}
			inv.RemoveFlagged();
			foreach (var upper in a) {
				// Items from range queries may sit in other inventories, so they are detached
				// there before being added.
				if (upper.container && (!(upper.container.inventory == (this)))) {
					upper.container.inventory.Remove(upper);
				}
				if (upper.owner && (upper.owner != (newowner))) {
					if (upper.equipped) {
						upper.owner.Unequip(upper);
					}
					if (!(upper.owner.inventory == (this))) {
						upper.owner.inventory.Remove(upper);
					}
				}
				if (pickupPostProcess != null) {
					pickupPostProcess(upper);
				}
				// Add returns false when the item merged into an existing stack or was already
				// present; owner and shop form are then left alone.
				if (newinv.Add((upper))) {
					upper.owner = (newowner);
					upper.SetShopForm(false);
				}
			}
			newinv.freezeWeightRecalculation = newinv.freezeWeightRecalculation - 1;
			freezeWeightRecalculation--;
			newinv.RecalculateWeight();
			RecalculateWeight();
		}
	}

	// Coins
	public virtual void AddCoins(int n) {
		if (n == 0)
			return;
		Add(ItemType.GenerateCoins(n));
	}
	/// <summary>
	/// Only the first coin stack is used, and the amount still unpaid is returned. For example,
	/// with a stack of 30 and n of 50, the stack is removed and used up and 20 is returned; with n
	/// of 30, the result is 0.
	/// </summary>
	public virtual int RemoveCoins(int n) {
		if (n == 0) 
			return 0;
		
		for (var i = 0; i < items.Length; i++) {
			var item = items[i];
			if (item.type.category == (ItemCategory.Coin)) {
				if (item.count > (n)) {
					item.count = item.count - n;
					return 0;
				}
				else {
					n -= item.count;
					Remove(item);
					item.UseUp();
					return n;
				}
			}
		}
		return n;
	}

	/// <summary>
	/// Counts only the first coin stack, matching RemoveCoins.
	/// </summary>
	public virtual int TotalCoins() {
		for (var i = 0; i < items.Length; i++) {
			var item = items[i];
			if (item.type.category == (ItemCategory.Coin)) 
				return item.count;
		}
		return 0;
	}

	public virtual int Count(ItemType type) {
		var n = 0;
		for (var i = 0; i < items.Length; i++) {
			var item = items[i];
			if (item.type == (type))
				n += item.count;
		}
		return n;
	}

	/// <summary>
	/// A stackable item that merges into an existing stack of its type returns false and is not
	/// stored itself. The duplicate check runs only when the item's owner matches this inventory's
	/// owner.
	/// </summary>
	public virtual bool Add(Item item) {
		if (item.type.multiple != 0) {
			for (var i = 0; i < items.Length; i++) 
				if ((items[i].type == (item.type)) && items[i].TryMerge(item)) {
					RecalculateWeight();
					return false;
				}
		}
		if (item.owner == (owner))
			for (var i = 0; i < items.Length; i++) 
				if (items[i] == (item)) {
					Debug.LogError("Inventory already added " + item.LabelA());
					return false;
				}
		var newItems = new Item[items.Length + 1];
		items.CopyTo(newItems, 0);
		newItems[items.Length] = item;
		items = newItems;
		// Stored items are deactivated and take this inventory's owner and container.
		item.SetActive(false);
		item.owner = owner;
		item.container = container;
		RecalculateWeight();
		return true;
	}

	public virtual void Remove(Item item) {
		Remove(item, item.count);
	}

	/// <summary>
	/// A count smaller than the stack splits off and returns that many, leaving the original entry
	/// in place. Otherwise the whole entry is removed. The method returns null when the item is
	/// absent.
	/// </summary>
	public virtual Item Remove(Item item, int count) {
		for (var i = 0; i < items.Length; i++) {
			if (items[i] == (item)) {
				Item rv = null;
				if (item.count > count)
					rv = item.Unmerge(count);
				if (!(rv)) {
					var newItems = new Item[items.Length - 1];
					Array.Copy(items, newItems, i);
					Array.Copy(items, i + 1, newItems, i, items.Length - i - 1);
					items = newItems;
					rv = item;
				}
				
				RecalculateWeight();
				rv.owner = null;
				rv.container = null;
				return rv;
			}
		}
		return null;
	}

	/// <summary>
	/// Consumes count across matching stacks in order. For example, stacks of 3 and 5 with a count
	/// of 4 remove the first stack and split 1 from the second. Unequipping needs a non-null owner.
	/// </summary>
	public virtual Item[] Remove(ItemType type, int count) {
		Item[] result = new Item[0];
		for (int i = 0; ((i < items.Length) && (count > 0)); i++) {
			var item = items[i];
			if (item.type == (type)) {
				Item rv = null;
				if (item.equipped)
					owner.Unequip(item);
				if (item.count > count) {
					rv = item.Unmerge(count);
					count = 0;
				} else {
					var newItems = new Item[items.Length - 1];
					Array.Copy(items, newItems, i);
					Array.Copy(items, i + 1, newItems, i, items.Length - i - 1);
					items = newItems;
					rv = item;
					// The array shifted left, so the same index is examined again.
					i--;
					count -= item.count;
				}
				rv.owner = null;
				rv.container = null;
				result = (Item[])(Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Item), result, new Item[] { rv }));
			}
		}
		if (result.Length > 0)
			RecalculateWeight();
		return result;
	}

	/// <summary>
	/// Requires flags to be set, keeps only unflagged entries and then clears flags.
	/// </summary>
	void RemoveFlagged() {
		var n = 0;
		for (var i = 0; i < items.Length; i++) 
			if (flags[i] != 0)
				n++;
		if (n != 0) {
			var newItems = new Item[items.Length - n];
			var idx = 0;
			for (var i = 0; i < items.Length; i++) {
				if (flags[i] == 0)
					newItems[idx++] = items[i];
			}
			items = newItems;
		}
		flags = null;
	}
}

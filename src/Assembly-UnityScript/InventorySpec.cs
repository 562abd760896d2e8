/*
 * Describes one generation entry as a name string, a probability and an orNext flag, and turns
 * arrays of entries into item types or items. Entries chained by orNext form alternatives: once an
 * entry is chosen and has orNext set, the entries after it are skipped up to and including the
 * next one without orNext.
 */
using System;
					
[Serializable]
public class InventorySpec {
	public string items;
	public float chance;
	public bool orNext;
	
	/// <summary>
	/// New specs default to chance 1 and no orNext.
	/// </summary>
	public InventorySpec(string s) {
	    items = s;
	    chance = 1;
	    orNext = false;
	}
	
	public InventorySpec() {
	    items = string.Empty;
	    chance = 1;
	    orNext = false;
	}
	
	public static ItemType[] GenerateTypes(InventorySpec[] newItemSpecs, ItemCategory cat, RandomStream rnd) {
	    var itemTypes = new ItemType[]{};
	    var skipping = false;
	    // Example: A(0.5, orNext), B(1, orNext), C(1). If A is chosen, B is skipped while still
	    // skipping, and C ends the skip but is itself skipped. If A fails, B is rolled and chosen,
	    // and C is skipped.
	    for (int i = 0; i < newItemSpecs.Length; i++) {
	        var spec = newItemSpecs[i];
	        if (skipping)
	        {
	            if (!spec.orNext)
	            {
	                skipping = false;
	            }
	        }
	        else
	        {
	            // A zero chance is only logged; the entry is still rolled.
	            if (spec.chance == 0) UnityEngine.Debug.LogError(spec.items+": 0 chance");
	            if (rnd.NextDouble() <= spec.chance)
	            {
	                var itemType = Dungeon.ItemTypeNamed(spec.items, cat);
	                // An unknown name is logged and clears skipping, so the next entry is rolled
	                // as if this one had failed.
	                if (itemType == null)
	                {
	                    UnityEngine.Debug.LogError(spec.items+": invalid");
	                    skipping = false;
	                }
	                else
	                {
	                    itemTypes = (ItemType[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(ItemType), itemTypes, new ItemType[]{itemType});
	                    skipping = spec.orNext;
	                }
	            }
	            else skipping = false;
	        }
	    }
	    return itemTypes;
	}
	
	/// <summary>
	/// Uses the same grouping as GenerateTypes, but a chosen entry may add several items through
	/// Item.GenerateNamedItems, and an empty result counts as invalid.
	/// </summary>
	public static Item[] Generate(InventorySpec[] newItemSpecs, RandomStream rnd, Room room) {
	    var items = new Item[]{};
	    var skipping = false;
	    for (int i = 0; i < newItemSpecs.Length; i++) {
	        var spec = newItemSpecs[i];
	        if (skipping)
	        {
	            if (!spec.orNext)
	            {
	                skipping = false;
	            }
	        }
	        else
	        {
	            if (spec.chance == 0) UnityEngine.Debug.LogError(spec.items+": 0 chance");
	            if (rnd.NextDouble() <= spec.chance)
	            {
	                var newItems = Item.GenerateNamedItems(spec.items, rnd, room);
	                if (((System.Array)newItems).Length == 0)
	                {
	                    UnityEngine.Debug.LogError(spec.items+": invalid");
	                    skipping = false;
	                }
	                else
	                {
	                    items = (Item[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Item), items, newItems);
	                    skipping = spec.orNext;
	                }
	            }
	            else skipping = false;
	        }
	    }
	    return items;
	}
}

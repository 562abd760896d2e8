/*
 * Moves an item, or part of a stack, from the target's inventory to the activator's. The item is
 * chosen in stages, and each stage runs only if the previous ones found nothing: first the
 * activator's own target item if the target owns it, then an equipped item by category preference,
 * then a carried item by material and category, then, if orAnythingElse is set, a random carried
 * item. The count taken is then clamped, and the activator may be set to flee, with separate flee
 * times for success and failure.
 */
using System;
using UnityEngine;

[Serializable]
public class Steal : MonoBehaviour
{
    public bool preferEquipped = true;

    public ItemCategory[] preferences;

    public ItemMaterialType[] materialPreferences = new ItemMaterialType[]
    {
        ItemMaterialType.Unknown
    };

    public bool orAnythingElse = true;

    public string noneMessage = "find(s) nothing on";

    public float fleeTime;

    public float fleeTimeIfFailed;

    public float proportion = 1f;

    /// <summary>
    /// With both counts left at 999999, the clamps below lift the amount to at least the stack
    /// size, so the whole stack is taken.
    /// </summary>
    public int minimumCount = 999999;

    public int maximumCount = 999999;

    public virtual void ActivateEffect(EffectInput input)
    {
        Item item = null;
        if ((bool)input.activator && (bool)input.activator.targetItem && input.activator.targetItem.owner == input.target)
        {
            item = input.activator.targetItem;
        }
        if (!item && this.preferEquipped)
        {
            int i = 0;
            ItemCategory[] preferredCategories = this.preferences;
            for (int categoryCount = preferredCategories.Length; i < categoryCount; i++)
            {
                Item equippedItem = input.target.FirstEquipped(preferredCategories[i]);
                // When materialPreferences contains Unknown, the condition holds whatever
                // FirstEquipped returned, so the first category with any equipped item wins;
                // otherwise the item's main material must be listed.
                if ((bool)equippedItem && System.Array.IndexOf(this.materialPreferences, equippedItem.type.mainMaterial) >= 0 || System.Array.IndexOf(this.materialPreferences, ItemMaterialType.Unknown) >= 0)
                {
                    item = equippedItem;
                }
                if ((bool)item)
                {
                    break;
                }
            }
        }
        if (!item)
        {
            int j = 0;
            ItemMaterialType[] preferredMaterials = this.materialPreferences;
            // Materials are tried in their listed order, so a match on an earlier material wins
            // even when a later one would also match. Unknown matches any material, but the
            // category must still appear in preferences.
            for (int materialCount = preferredMaterials.Length; j < materialCount; j++)
            {
                foreach (Item carriedItem in input.target.inventory.items)
                {
                    if (preferredMaterials[j] == ItemMaterialType.Unknown || carriedItem.type.mainMaterial == preferredMaterials[j])
                    {
                        if (System.Array.IndexOf(this.preferences, carriedItem.type.category) >= 0)
                        {
                            item = carriedItem;
                            break;
                        }
                    }
                }
                if ((bool)item)
                {
                    break;
                }
            }
        }
        if (!item && this.orAnythingElse && input.target.inventory.items.Length > 0)
        {
            item = input.target.inventory.items[input.target.rnd.Next(input.target.inventory.items.Length)];
        }
        if ((bool)item)
        {
            // Example: a stack of 10 with proportion 0.5, minimumCount 2 and maximumCount 3 gives
            // 5, stays 5 after the minimum check, and is capped to 3. The maximum is applied last,
            // so it wins over the minimum.
            float num = (float)item.count * this.proportion;
            if (!(num >= 1f))
            {
                num = 1f;
            }
            if (!((float)this.minimumCount <= num))
            {
                num = (float)this.minimumCount;
            }
            if (!(num <= (float)this.maximumCount))
            {
                num = (float)this.maximumCount;
            }
            // Only a stack larger than the amount is split; Unmerge returns the split-off part,
            // and that part is what gets moved.
            if (!((float)item.count <= num))
            {
                item = item.Unmerge((int)num);
            }
            if (Player.CanSee(input.target))
            {
                UI.DoQuickMessage(input.activator.I("steal") + " " + item.LabelYour());
            }
            item.RemoveFromInventories();
            input.activator.AddToInventory(item);
            if (this.fleeTime > 0f)
            {
                input.activator.flee.AddTime(this.fleeTime);
            }
        }
        else
        {
            if (Player.CanSee(input.target))
            {
                // noneMessage is passed through PluralVerb for the activator, so it is written as
                // a verb phrase.
                UI.DoQuickMessage(input.activator.I() + " " + input.activator.PluralVerb(this.noneMessage) + " " + input.target.I());
            }
            if (this.fleeTimeIfFailed > 0f)
            {
                input.activator.flee.AddTime(this.fleeTimeIfFailed);
            }
        }
    }
}

/*
 * Destroys one equipped armour piece and picks it by blessing state. When tryNearbyFirst is set,
 * it first tries armour worn by other creatures within 2 units of the target, treated as uncursed,
 * and stops if that works. Otherwise the target may resist before its own inventory is searched.
 */
using UnityEngine;

[System.Serializable]
public class DestroyArmour : MonoBehaviour {
	public BUC bucDefault;
	public GameObject visual;
	public bool tryNearbyFirst;
	
	public virtual void ActivateEffect (EffectInput input) {
		BUC buc = !input.item ? bucDefault : input.item.buc;
		if (tryNearbyFirst) {
			Inventory items = Inventory.FilteredInRangeIncludingLiving(
				input.target.transform.position, 2, input.activator.IsOtherCreatureArmour);
			if (items.items.Length > 0) {
				if (DestroyAnItem(input, BUC.Uncursed, items.items, true)) {
					return;
				}
			}
		}
		if (input.target.TryResistMagic(input.item, input.activator)) {
			return;
		}
		DestroyAnItem(input, !input.item ? bucDefault : input.item.buc, input.target.inventory.items, false);
	}
	
	/// <summary>
	/// Returns true only when an item was destroyed. Blessed prefers an equipped cursed piece and
	/// falls back to the outermost layer, as uncursed does. Cursed instead lowers the first
	/// equipped cursed piece by 4 and returns false without destroying anything.
	/// </summary>
	bool DestroyAnItem (EffectInput input, BUC buc, Item[] items, bool silentIfNothing) {
		Item victim = null;
		if (buc == BUC.Blessed) {
			foreach (Item it in items) {
				if (it.type.IsArmour() && it.equipped && it.buc == BUC.Cursed) {
					victim = it;
					break;
				}
			}
		}
		if (buc == BUC.Uncursed || (buc == BUC.Blessed && !victim)) {
			foreach (Item it in items) {
				// With several uncovered pieces, the last one in the list wins.
				if (it.type.IsArmour() && it.equipped && 
					!it.owner.EquipmentCovering(it)) { // choose the outermost layer
					victim = it;
				}
			}
		} else if (buc == BUC.Cursed) {
			foreach (Item it in items) {
				if (it.type.IsArmour() && it.equipped && it.buc == BUC.Cursed) {
					if (input.item) {
						input.item.bucKnown = true;
						input.item.IdentifyAfterUse();
					}
					it.Enchant(-4);
					UI.DoQuickMessage(it.owner.My() + " " + it.LabelX() + " glows a deep black.");
					return false;
				}
			}
		}
		if (!victim) {
			if (input.target == Player.creature && !silentIfNothing) {
				Player.NothingHappens(input.item);
			}
			return false;
		}
		if (input.item) {
			input.item.IdentifyAfterUse();
		}
		Bounds bounds = victim.owner.EquippedBounds(victim);
		GameObject dissapate = (GameObject) Instantiate(visual, bounds.center, Quaternion.identity);
		if (dissapate.particleEmitter) {
			dissapate.particleEmitter.minSize *= bounds.size.magnitude;
			dissapate.particleEmitter.maxSize *= bounds.size.magnitude;
		}
		// An item with no owner is checked for visibility itself, otherwise its owner is checked.
		if (!victim.owner ? Player.CanSee(victim) : Player.CanSee(victim.owner)) {
			UI.DoQuickMessage(victim.owner.My() + " " + victim.LabelX() + " disintegrates.");
		}
		victim.UseUp();
		return true;
	}
}

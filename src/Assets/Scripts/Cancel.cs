/*
 * Cancels a creature and strips the enchantment from one of its equipped items. ActivateEffect
 * sets the cancellation state, then checks the slots in order for the first equipped item that is
 * blessed, cursed or enchanted, and hands it to AffectItem. ActivateEffectOnItem calls AffectItem
 * directly for a targeted item.
 */
using UnityEngine;

[System.Serializable]
public class Cancel : MonoBehaviour {
	public ItemCategory[] slots;
	public EnchantAffectWhat affect = EnchantAffectWhat.CreaturesAndItems;

	public virtual void ActivateEffect (EffectInput input) {
		if (affect == EnchantAffectWhat.ItemsOnly) {
			return;
		}
		// The player gets cancellation time of 5, while other creatures have it set on with the
		// causing item.
		if (input.target.IsPlayer()) {
			input.target.cancellation.AddTime(5);
		} else {
			input.target.cancellation.Set(true, input.item);
		}

		Item[] items = input.target.inventory.items;
		Item affected = null;
		foreach (ItemCategory category in slots) {
			affected = input.target.FirstEquipped(category);
			// An uncursed item with zero enchantment has nothing to cancel, so the search moves on
			// to the next slot.
			if (affected && affected.buc != BUC.Blessed && affected.buc != BUC.Cursed && affected.enchantment == 0) {
				affected = null;
			}
			if (affected) {
				break;
			}
		}

		if (!affected) {
			if (input.target.IsPlayer()) {
				Player.NothingHappens(input.item);
			}
		}   else {
			AffectItem(affected, input.item);
		}
	}

	public virtual void AffectItem (Item it, Item cause) {
		// The label is taken before the item changes, so the message still names the item as it
		// was.
		string itLabelDefinite = it.LabelX();
		bool printMessage = false;

		if (it.buc == BUC.Blessed || it.buc == BUC.Cursed) {
			it.buc = BUC.Uncursed;
			// A message is only worth showing if the player already knew the item's state.
			printMessage = printMessage || it.bucKnown;
		}
		EnchantStyle style = it.type.enchantStyle;
		if (style == EnchantStyle.Bonus) {
			if (it.enchantment != 0) {
				it.ChangeEnchantments((int)-it.enchantment, 0, 0);
				printMessage = printMessage || it.enchantmentKnown;
			}
		} else if (style == EnchantStyle.Charge || style == EnchantStyle.EquipTime) {
			if (it.enchantment != 0) {
				it.enchantment = 0;
				printMessage = printMessage || it.enchantmentKnown;
			}
			// Charge and equip-time items have recharges set to 10 even when their enchantment was
			// already 0.
			it.recharges = 10;
		}

		Item blanked = it.Blankify();
		if (blanked) {
			if (cause && Player.CanSee(blanked)) {
				cause.IdentifyAfterUse();
			} else if (!cause) {
				Debug.Log("NO CAUSE");
			} else {
				Debug.Log("CANNOT SEE " + blanked.LabelThe());
			}
		} else if (printMessage) {
			if (Player.CanSee(it)) {
				if (cause) {
					cause.IdentifyAfterUse();
				}
				UI.DoQuickMessage( (!it.owner ? string.Empty : it.owner.My() + " ") + itLabelDefinite +
					" is surrounded by a very dark cloud.");
			}
		} else if (it.owner == Player.creature){
			Player.NothingHappens(cause);
		}

	}

	public virtual void ActivateEffectOnItem (EffectInput input) {
		AffectItem(input.targetItem, input.item);
	}

}

/*
 * Blesses, curses, uncurses and changes the enchantment of an item. On a creature it picks the
 * first equipped item from the listed slot categories, and on an item it acts directly. The change
 * is rolled from a dice string chosen by the item's current enchantment.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class Enchant : MonoBehaviour
{
	public string amountDiceWhenNegative;
	
	public string amountDiceWhenBelow3;
	
	public string amountDiceWhenBelow6;
	
	public string amountDiceOtherwise;
	
	public int amountExtraCharges;
	
	public ItemCategory[] slots;
	
	public bool uncurse;
	
	public bool bless;
	
	public bool curse;
	
	public EnchantAffectWhat affect;

	public Enchant()
	{
		amountDiceWhenNegative = "1d4";
		amountDiceWhenBelow3 = "1d4";
		amountDiceWhenBelow6 = "1d2";
		amountDiceOtherwise = "1";
		affect = EnchantAffectWhat.CreaturesAndItems;
	}

	public virtual void ActivateEffect(EffectInput input)
	{
		// With ItemsOnly this path does nothing, and only ActivateEffectOnItem acts.
		if (affect != EnchantAffectWhat.ItemsOnly)
		{
			Item item = null;
			ItemCategory[] slotCategories = slots;
			for (int i = 0; i < slotCategories.Length; i++)
			{
				item = input.target.FirstEquipped(slotCategories[i]);
				if ((bool)item)
				{
					break;
				}
			}
			if (!item)
			{
				if (input.target.IsPlayer())
				{
					Player.NothingHappens(input.item);
				}
			}
			else
			{
				AffectItem(item, input.item);
			}
		}
	}

	public virtual void AffectItem(Item it, Item cause)
	{
		string text = it.LabelX();
		// These steps run in order: uncurse, bless, curse. So curse on a blessed item leaves it
		// uncursed, even if bless made it blessed in this same call.
		if (it.buc == BUC.Cursed && uncurse)
		{
			it.buc = BUC.Uncursed;
		}
		if (bless)
		{
			it.buc = BUC.Blessed;
			it.ChangeEnchantments(0, -it.decay, -it.erosion);
		}
		if (curse)
		{
			if (it.buc == BUC.Blessed)
			{
				it.buc = BUC.Uncursed;
			}
			else
			{
				it.buc = BUC.Cursed;
			}
		}
		int num = 0;
		// The tiers are below 0, 0 to 2, 3 to 5, and 6 or more. For example, enchantment 4 rolls
		// amountDiceWhenBelow6.
		if (it.enchantment < 0)
		{
			num = it.owner.rnd.Dice(amountDiceWhenNegative);
		}
		else if (it.enchantment < 3)
		{
			num = it.owner.rnd.Dice(amountDiceWhenBelow3);
		}
		else if (it.enchantment < 6)
		{
			num = it.owner.rnd.Dice(amountDiceWhenBelow6);
		}
		else
		{
			num = it.owner.rnd.Dice(amountDiceOtherwise);
		}
		if (it.type.enchantStyle == EnchantStyle.Charge)
		{
			num += amountExtraCharges;
		}
		// An impregnable item ignores a negative change.
		if (num < 0 && it.IsImpregnable())
		{
			num = 0;
		}
		bool flag = num != 0;
		if (flag)
		{
			flag = it.Enchant(num);
		}
		if (flag)
		{
			if (it.owner.IsAlive() && Player.CanSee(it.owner))
			{
				if ((bool)cause)
				{
					cause.IdentifyAfterUse();
				}
				string message = it.owner.My() + " " + text + " is surrounded by a " + ((num >= 0) ? ((it.enchantment != 7) ? "golden glow." : "pulsating red glow.") : "dark cloud.");
				if (it.enchantment == 7)
				{
					UI.DoMessage("Enchant", message);
				}
				else
				{
					UI.DoQuickMessage(message);
				}
			}
			// Rising past 7 explodes the player's own item, while anyone else's item is held at 7.
			if (it.enchantment > 7 && num > 0)
			{
				if (it.owner == Player.creature)
				{
					it.Explode(cause, false);
				}
				else
				{
					it.enchantment = 7;
				}
			}
		}
		else if (it.owner == Player.creature)
		{
			Player.NothingHappens(cause);
		}
	}

	public virtual void ActivateEffectOnItem(EffectInput input)
	{
		AffectItem(input.targetItem, input.item);
	}

	public virtual void Main()
	{
	}
}

/*
 * A potion can be quaffed, which consumes it through UseUpForEffect, or poured, which goes through
 * Player.DoPourPotion. PourOn applies an effect to the target item based on the potion's
 * identified name. Each branch returns as soon as something changes, and otherwise falls through
 * to "Nothing happens."
 */
using System.Linq;
using UnityEngine;

public class Potion : Item
{
	public override string[] GetValidInventoryActions(bool userActionsOnly)
	{
		return base.GetValidInventoryActions(userActionsOnly).Concat(new[] { "Quaff", "Pour" }).ToArray();
	}

	public virtual void PourOn(Item it)
	{
		if (type.identifiedName == "water") {
			// Water's BUC becomes known if it is not uncursed, or if the target's BUC is already
			// known. When blessing or cursing fails, a known potion instead reveals the target's
			// BUC.
			if (buc != BUC.Uncursed || it.bucKnown)
				bucKnown = true;
			if (buc == BUC.Blessed) {
				if (it.Bless())
					return;
				if (bucKnown && !it.bucKnown) {
					it.bucKnown = true;
					return;
				}
			}
			else if (buc == BUC.Cursed) {
				if (it.Curse())
					return;
				if (bucKnown && !it.bucKnown) {
					it.bucKnown = true;
					return;
				}
			}
		}
		else if (type.identifiedName == "acid") {
			if (it.CorrodeOrRot())
				return;
		}
		else if (type.identifiedName == "fireproofing") {
			if (buc != BUC.Cursed && it.MakeFireproof())
				return;
		}
		else if (type.identifiedName == "oil") {
			var re = false;
			// Oil counts as working if it removes rust, raises grease to 2, or both.
			if (it.FixRust(false))
				re = true;
			if (it.greased < 2) {
				it.greased = 2;
				re = true;
			}
			if (re)
				return;
		}
		else if (type.identifiedName == "restore ability" ||
				 type.identifiedName == "healing" ||
				 type.identifiedName == "full healing" ||
				 type.identifiedName == "extra healing") {
		 	if (buc != BUC.Cursed) {
			 	// A non-cursed healing or restore potion repairs erosion. Decay is only tried if
			 	// erosion repair does nothing.
			 	if (it.FixErosion(false) || it.FixDecay(false))
			 		return;
			}
		}

		UI.DoQuickMessage("Nothing happens.");
	}

	public override bool DoAction(string action, bool giveNegativeFeedback)
	{
		if (action == "Quaff") {
			// The drink message appears only for a visible monster that is still alive. The sound
			// plays whenever the owner is visible.
			if (owner != null && Player.CanSee(owner)) {
				if (!owner.IsPlayer() && !owner.IsDead())
					UI.DoQuickMessage(owner.I() + " drinks " + this.LabelA());
					
				Sound.potionDrink.Play(owner.HotSpot("Head"));
			}

			UseUpForEffect();

			return true;
		}
		else if (action == "Pour") {
			Player.DoPourPotion(this);

			return true;
		}
		else
			return base.DoAction(action, giveNegativeFeedback);
	}
}

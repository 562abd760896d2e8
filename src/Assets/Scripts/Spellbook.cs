/*
 * A spellbook offers Read. A book at zero or lower enchantment is too worn to read, and a blind
 * owner fails with false. Otherwise the player starts reading through Player, and a monster calls
 * LearnSpell.
 */
using System.Linq;
using UnityEngine;

public class Spellbook : Item
{
	public override string[] GetValidInventoryActions(bool userActionsOnly)
	{
		return base.GetValidInventoryActions(userActionsOnly).Concat(new[] { "Read" }).ToArray();
	}

	public override Vector3 IconCenter()
	{
		return new Vector3(0.4f, 0, 0);
	}

	public override bool DoAction(string action, bool giveNegativeFeedback)
	{
		if (action == "Read") {
			if (enchantment <= 0) {
				if (owner.IsPlayer())
					UI.DoQuickMessage(LabelThe() + " is too worn for you to read.");
			}
			else {
				if (owner.blindness.On()) {
					if (owner.IsPlayer())
						UI.DoQuickMessage("Your vision is too poor to read the book...");
					return false;
				}
				if (owner.IsPlayer())
					Player.StartReadingSpellbook(this);
				else {
					if (owner.LearnSpell(this)) {
					}					
				}
			}
			// Any attempt that gets past blindness, including on a worn book, reveals the
			// enchantment and counts as done.
			enchantmentKnown = true;
			return true;
		}
		else
			return base.DoAction(action, giveNegativeFeedback);
	}
}

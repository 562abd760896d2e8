/*
 * A scroll offers Read, or Write if it is blank and the owner carries a writing implement. Reading
 * checks blindness and confusion and then consumes the scroll through UseUpForEffect. Writing
 * passes the implement, the scroll and ink from Player.FindInk to Player.DoWrite.
 */
using System.Linq;
using UnityEngine;

public class Scroll : Item
{
	public bool isBlank;

	public override string[] GetValidInventoryActions(bool userActionsOnly)
	{
		var a = base.GetValidInventoryActions(userActionsOnly);
		if (isBlank) {
			if (owner != null && owner.FirstInventoryItem(typeof(WritingImplement)) != null)
				a = a.Concat(new[] { "Write" }).ToArray();
		}
		else
			a = a.Concat(new[] { "Read" }).ToArray();
		return a;
	}

	public override bool DoAction(string action, bool giveNegativeFeedback)
	{
		if (action == "Read") {
			if (owner != null) {
				// A blind player can read only an identified scroll with INT above 16. A blind
				// monster always fails.
				if (owner.blindness.On()) {
					if (owner.IsPlayer()) {
						if (type.identified && owner.INT.Value() > 16)
							UI.DoQuickMessage("You recite the scroll from memory...");
						else {
							UI.DoQuickMessage("Your vision is too poor to read the scroll...");
							return false;
						}
					}
					else
						return false;
				}
				// Confusion only adds a message here, and the read still goes ahead.
				if (owner.confusion.On() && Player.CanSee(owner))
					UI.DoQuickMessage("Being confused, " + owner.I("mispronounce") +" the magic words...");
			}
			UseUpForEffect();
			return true;
		}
		else if (action == "Write") {
			var potion = Player.FindInk();
			Player.DoWrite(owner.FirstInventoryItem(typeof(WritingImplement)).GetComponent<WritingImplement>(), this, potion);
			return true;
		}
		else
			return base.DoAction(action, giveNegativeFeedback);
	}
}

/*
 * Equipment that adds wield, unwield, dual wield and throw actions. It maps them onto the base
 * Equip and Unequip actions with an extra time cost, and gives the player tutorials when a weapon
 * is equipped.
 */
using UnityEngine;

[System.Serializable]
public class Weapon : Equipment
{
	public override void Awake ()
	{
        base.Awake();
        anim = GetComponentInChildren(typeof(Animation)) as Animation;
        equipVerb = "wield";
		unequipVerb = "unwield";
	}
	
	public Animation anim;
	
	public override string[] GetValidInventoryActions (bool userActionsOnly)
	{
        // Wield or Unwield is always offered; Dual Wield appears only for user actions, when this
        // weapon is unequipped and the owner already holds a weapon.
        string[] actions = (string[])(Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), base.GetValidInventoryActions(userActionsOnly), new string[] { !equipped ? "Wield" : "Unwield" }));
		if (userActionsOnly && !equipped && owner) {
			var other = owner.FirstEquipped(ItemCategory.Weapon);
			if (other) actions = (string[])(Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), actions, new string[] { "Dual Wield" }));
		}
		if (!userActionsOnly) actions = (string[])(Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), actions, new string[] { !equipped ? "Equip" : "Unequip" }));
		return actions;
	}
	
	public override bool DoAction (string action, bool giveNegativeFeedback)
	{
        curseEquipMessage = "welds itself to " + owner.My() + " hand!";
        float extraSeconds = 0;
		if (action == "Wield") {
			// Wield first frees the slot by unequipping the first equipped item of the same
			// category, and fails if that item refuses; Dual Wield skips this step.
			var old = owner.FirstEquipped(type.category);
			if (old && !old.DoAction("Unequip", giveNegativeFeedback)) return false;
			action = "Equip";
			extraSeconds = 0.5f;
		} else if (action == "Dual Wield") {
			action = "Equip";
			extraSeconds = 0.5f;
		} else if (action == "Unwield") {
			action = "Unequip";
			extraSeconds = 0.5f;
		} else if (action == "Throw") {
			if (!equipped) {
				Item oldWeapon = null;
				// If this weapon cannot be equipped directly, the code tries each equipped weapon
				// in turn, unequipping it and equipping this one; the first weapon that works is
				// passed along as oldWeapon.
				if (!DoAction("Equip", false)) {
					var weapons = owner.AllEquipped(ItemCategory.Weapon);
					foreach (var weapon in weapons) {
						if (weapon.DoAction("Unequip", false) && DoAction("Equip", false)) {
							oldWeapon = weapon;
							break;
						}
					}
					if (!oldWeapon) {
						if (giveNegativeFeedback) UI.DoQuickMessage("You have no free hand to throw "+LabelThe());
						return false;
					}
				}
				Player.DoThrowWeapon(this, oldWeapon);
			} else Player.DoThrowWeapon(this, null);
			// Throw returns here, so it never reaches base.DoAction or the time cost below.
			return true;
		}
		var success = base.DoAction(action, giveNegativeFeedback);
		// consume time for weapon equipping!
		if (success && extraSeconds>0 && type.category!=ItemCategory.Wand) owner.UseTime(extraSeconds);
		if (success && owner && owner.IsPlayer() && type.category==ItemCategory.Weapon && action=="Equip") {
			if (type.weaponClass==WeaponClass.Bow) {
				var ammoEnd = !UI.mobile ? " with the Attack button, or the V key." : " with the sword icon.";
				if (owner.equippedProjectiles && IsLauncherFor(owner.equippedProjectiles)) UI.GiveTutorial("bow2", "You can fire "+owner.equippedProjectiles.Label1()+ammoEnd);
				else UI.GiveTutorial("bow", "If you Equip some arrows, you can fire them"+ammoEnd);
			}
			UI.GiveTutorial("wield", "Your ability with a weapon will depend on your skill in the class of the weapon. Use a weapon to practice that skill.");
		}
		return success;
	}
}

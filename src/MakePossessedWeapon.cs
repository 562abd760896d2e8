/*
 * Turns the target's first equipped weapon into a creature of the configured monster type, spawned
 * beside the weapon's owner. The creature takes the weapon as cursed and equips it. If no weapon
 * is equipped or no creature is generated, a player target is told nothing happens.
 */
using UnityEngine;

[System.Serializable]
public class MakePossessedWeapon : MonoBehaviour {
  public string monsterType;
  public bool alwaysAlert;
  public MakePossessedWeapon() {
    monsterType = "possessed weapon";
    alwaysAlert = true;
  }

  public virtual void Main() {}    
  public virtual void ActivateEffect(EffectInput input) {
    var inv = input.target.inventory.items;
    var weapon = input.target.FirstEquipped(ItemCategory.Weapon);
    if (weapon) {
      var mt = Dungeon.MonsterTypeNamed(monsterType);
      // The spawn point is two units from the owner's hot spot on the side the owner faces: -2
      // when facing left, +2 otherwise.
      var pw = Dungeon.instance.GenerateCreature(weapon.owner.HotSpot() +
						 new Vector3(weapon.owner.IsFacingLeft() ? -2 : 2, 0, 0),
						 mt,
						 weapon.owner.rnd, false, true, false);
      if (pw) {
	input.item.IdentifyType();
	UI.DoQuickMessage(weapon.owner.My() + " " +  weapon.LabelXNoBuc() + " becomes enchanted!");
	weapon.RemoveFromInventories();
	weapon.buc = BUC.Cursed;
	pw.AddToInventory(weapon);

	// Equipping and alerting run between PushSilence and PopSilence, so the two calls must stay
	// paired.
	UI.PushSilence();
	pw.TryEquip(weapon);

	if (alwaysAlert) {
	  pw.sleep.Set(false);
	  pw.alert.Set(true);
	}
	UI.PopSilence();

	// A blessed activating item makes the new creature tame.
	if (input.item.buc == BUC.Blessed)
	  pw.tame.Set(true);
	return;
      }
    }

    if (input.target.IsPlayer())
      Player.NothingHappens(input.item);
  }
}  

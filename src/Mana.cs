/*
 * Rolls a mana change from amountDice and applies it to the target. The roll either raises the
 * maximum by the same amount or is clamped to the existing maximum. Both values are floored at
 * zero, and a player target gets feedback only when mana actually changed.
 */
using UnityEngine;

[System.Serializable]
public class Mana : MonoBehaviour {
  public string amountDice;
  public bool alsoIncreaseMax;
  public string messageYou;
  public Mana() {
    amountDice = "2d6";
    alsoIncreaseMax = true;
    messageYou = string.Empty;
  }

  public virtual void Main() {}    
  public virtual void ActivateEffect(EffectInput input) {
    var a = input.target.rnd.Dice(amountDice);
    var ppm = input.target.mana;
    input.target.mana += a;
    // With mana 3/10 and a roll of 5, alsoIncreaseMax gives 8/15, while without it the result is
    // 8/10. Without it, a roll of 9 caps at 10.
    if (alsoIncreaseMax) {
      input.target.manaMax += a;
    } else if (input.target.mana > input.target.manaMax) {
      input.target.mana = input.target.manaMax;
    }
    if (input.target.mana < 0)
      input.target.mana = 0;
    if (input.target.manaMax < 0)
      input.target.manaMax = 0;

    if (input.target.IsPlayer()) {
      // Comparing with the saved value catches a clamp that left mana unchanged, such as already
      // being at maximum.
      if (ppm == input.target.mana) {
	Player.NothingHappens(input.item);
      } else {
	if (input.item)
	  input.item.IdentifyAfterUse();
	if (a < 0) {
	  UI.DoQuickMessage("You feel lackluster.");
	} else {
	  if (!string.IsNullOrEmpty(messageYou))
	    UI.DoQuickMessage(messageYou);
	}
      }
    }
  }
}

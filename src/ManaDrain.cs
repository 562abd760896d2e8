/*
 * Removes a rolled amount of mana from the target and gives the activator exactly what the target
 * lost, capped at the activator's maximum.
 */
using UnityEngine;

[System.Serializable]
public class ManaDrain : EffectFunctions {
  public string amountDice;
  public string verb;
  public ManaDrain() {
    amountDice = "2d6";
    verb = "drain(s) mana";
  }

  public override bool ShouldCast(EffectInput input) {
    // The decision to cast compares the activator's mana-to-maximum ratio with 0.75.
    return input.activator.mana / input.activator.manaMax < 0.75f;
  }

  public override void ActivateEffect(EffectInput input) {
    if (!input.target)
      return;
    var m = input.target.mana;
    input.target.mana -= input.target.rnd.Dice(amountDice);
    if (input.target.mana < 0)
      input.target.mana = 0;
    // m2 is the loss after the zero floor, so a roll of 7 against 4 mana transfers 4. A target
    // with no mana ends the effect here.
    var m2 = m - input.target.mana;
    if (m2 <= 0)
      return;
    if (Player.CanSee(input.target))
      UI.DoQuickMessage(input.activator.I() + " " + input.activator.PluralVerb(verb) + " from " + input.target.Me());
    input.activator.mana += m2;
    if (input.activator.mana > input.activator.manaMax)
      input.activator.mana = input.activator.manaMax;
  }
}

/*
 * Adds a roll of amountDice to the target's nutrition, first identifying the item type if the
 * target is alive.
 */
using UnityEngine;

[System.Serializable]
public class Nutrition : MonoBehaviour {
  public string amountDice;
  public Nutrition() {
    amountDice = "2d6";
  }
  public virtual void Main() {}    
  public virtual void ActivateEffect(EffectInput input) {
    if (input.target.IsAlive())
      input.item.IdentifyType();
    input.target.nutrition += input.target.rnd.Dice(amountDice);
  }
}

/*
 * Hurts or helps the target in proportion to the activating item's enchantment. A negative
 * enchantment scales negativeAttack's damage. A positive one adds health and mana, with mana
 * clamped to its maximum, and zero enchantment does nothing.
 */
using UnityEngine;

[System.Serializable]
public class MushroomEffect : MonoBehaviour {
  public Attack negativeAttack;
  public float positiveHealth;
  public float positiveMana;
  float baseDamage;

  public MushroomEffect() {
    positiveHealth = 10;
    positiveMana = 10;
  }

  public virtual void Awake() {
    if (negativeAttack.effect) {    
      // The attack's effect object is replaced by an instance parented to this object.
      negativeAttack.effect = (GameObject)MonoBehaviour.Instantiate(negativeAttack.effect);	
      negativeAttack.effect.transform.parent = transform;
    }
    // baseDamage keeps the original dice average, because ActivateEffect overwrites damageDice.
    baseDamage = RandomStream.DiceAverage(negativeAttack.damageDice);
  }

  public virtual void Main() {}    
  public virtual void ActivateEffect(EffectInput input) {
    if (input.item.enchantment < 0) {
      // With baseDamage 3.5 and enchantment -2, damageDice becomes the fixed string "7".
      negativeAttack.damageDice = Mathf.FloorToInt(-input.item.enchantment * baseDamage).ToString();
      input.target.BeAttacked(negativeAttack, input.activator, input.item, null);
    } else if (input.item.enchantment > 0) {
      if (positiveHealth > 0)
	input.target.AddHP(positiveHealth * input.item.enchantment);
      if (positiveMana > 0) {
	input.target.mana += positiveMana * input.item.enchantment;
	if (input.target.mana > input.target.manaMax)
	  input.target.mana = input.target.manaMax;
      }
    }
  }
}

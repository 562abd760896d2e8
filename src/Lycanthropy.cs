/*
 * Gives the target lycanthropy of the activator's monster type, or of the monster a food item came
 * from when there is one.
 */
using UnityEngine;

[System.Serializable]
public class Lycanthropy : MonoBehaviour {
  public Lycanthropy() {}
  public virtual void Main() {}    
  public virtual void ActivateEffect(EffectInput input) {
    var monsterType = input.activator.monsterType;
    var food = input.item as Food;
    if (food && food.FromMonster() != null)
      monsterType = food.FromMonster();
    input.target.SetLycanthropy(monsterType);
  }
}

/*
 * Reports that nothing happens, but only when the player is the activator.
 */
using UnityEngine;

[System.Serializable]
public class NothingHappens : MonoBehaviour {
  public NothingHappens() {}

  public virtual void Main() {}    
  public virtual void ActivateEffect(EffectInput input) {
    if (input.activator == Player.creature) {
      Player.NothingHappens(input.item);
    }
  }
}

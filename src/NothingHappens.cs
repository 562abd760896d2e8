using UnityEngine;

[System.Serializable]
public class NothingHappens : MonoBehaviour {
  public NothingHappens() {}

  public override void Main() {}    
  public override void ActivateEffect(EffectInput input) {
    if (input.activator == Player.creature) {
      Player.NothingHappens(input.item);
    }
  }
}

/*
 * Identifies the used item when there is one and polymorphs the target when present.
 */
using UnityEngine;

[System.Serializable]
public class PolymorphTarget : MonoBehaviour {
  public PolymorphTarget() {}

  public virtual void Main() {}    
  public virtual void ActivateEffect(EffectInput input) {
    if (input.item)
      input.item.IdentifyAfterUse();
    if (input.target)
      input.target.Polymorph();
  }
}

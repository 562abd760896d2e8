/*
 * Checks a poisoned target against resistance and then a constitution roll. Only when both fail
 * does it exercise constitution and add a rolled amount of sickness time.
 */
using UnityEngine;

[System.Serializable]
public class Poison : MonoBehaviour {
  public string damageTime;
  public Poison() {
    damageTime = "1d4";
  }
  public virtual void Main() {}    
  public virtual void ActivateEffect(EffectInput input) {
    // Player targets with gastronomy above 2 skip the effect entirely, with no message.
    if (input.target.IsPlayer() && Player.gastronomy.Value() > 2)
      return;
    
    if (input.target.poisonResistance.On()) {
      if (Player.CanSee(input.target))
	UI.DoQuickMessage(input.target.IFeel("unaffected by the poison"));
    } else if (input.target.CON.Value() >= input.target.rnd.Next(35)) {
      if (Player.CanSee(input.target))
	UI.DoQuickMessage(input.target.IFeel("a bit sick"));
    } else {
      input.target.CON.exercise++;      
      input.target.sickness.AddTime(input.target.rnd.Dice(damageTime));
    }
  }
}

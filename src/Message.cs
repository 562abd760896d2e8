/*
 * Shows messageYou to a living player target or messageMonster for another living target, and
 * nothing for dead targets. A player target gets a titled message when a title is set; otherwise a
 * quick message is used.
 */
using UnityEngine;

[System.Serializable]
public class Message : MonoBehaviour {
  public string messageYou;
  public string messageMonster;
  public string title;
  public Message() {
    messageYou = string.Empty;
    messageMonster = string.Empty;
    title = string.Empty;
  }

  public virtual void Main() {}    
  public virtual void ActivateEffect(EffectInput input) {
    var msg = string.Empty;
    if (input.target.IsAlive()) {
      if (input.target.IsPlayer()) {
	msg = messageYou;
      } else {
	msg = messageMonster;
      }
    }
    if (!string.IsNullOrEmpty(msg)) {
      // %your is replaced before %you, and %you before %y, because each shorter token is a prefix
      // of the longer one.
      msg = msg.Replace("%your", input.target.My());
      msg = msg.Replace("%you", input.target.I());
      msg = msg.Replace("%y", input.target.I());
      if (!string.IsNullOrEmpty(title) &&
	  input.target.IsPlayer()) {
	UI.DoMessage(title, msg);
      } else {
	UI.DoQuickMessage(msg);
      }
    }
  }
}

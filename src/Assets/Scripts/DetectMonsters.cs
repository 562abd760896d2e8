/*
 * For the player, runs monster detection and identifies the item when DoDetectMonsters returns
 * true and the player isn't confused; any other target is woken and alerted.
 */
using UnityEngine;

[System.Serializable]
public class DetectMonsters : MonoBehaviour {
	public float range = 70;

	public virtual void ActivateEffect (EffectInput input) {
		if (input.target.IsPlayer()) {
			if (Player.DoDetectMonsters(range, false) && !input.target.confusion.On()) {
				input.item.IdentifyType();
			} else {
				Player.NothingHappens(input.item);
			}
		} else {
			input.target.sleep.Set(false);
			input.target.alert.Set(true);
		}
	}
}

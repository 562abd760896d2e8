/*
 * Runs the selected player action when the player activates the effect. For any other activator
 * only ControlledTeleport does anything, falling back to the creature's plain Teleport, while
 * every other choice logs an error.
 */
using UnityEngine;

[System.Serializable]
public class DoPlayerFunction : MonoBehaviour {
	public SelectedPlayerFunctions playerFunction;

	public virtual void ActivateEffect (EffectInput input) {
		if (input.activator == Player.creature) {
			switch (playerFunction) {
			case SelectedPlayerFunctions.Identify:
				Player.DoIdentify(input.item);
				break;
			case SelectedPlayerFunctions.Wish:
				Player.DoWish();
				break;
			case SelectedPlayerFunctions.RevealMap:
				Player.DoRevealMap(input.item);
				break;
			case SelectedPlayerFunctions.ForgetMap:
				Player.DoForgetMap();
				break;
			case SelectedPlayerFunctions.ControlledTeleport:
				Player.DoControlledTeleport();
				break;
			case SelectedPlayerFunctions.Charge:
				// The item is identified only when DoChargeSomething returns true; otherwise
				// nothing happening is reported.
				if (Player.DoChargeSomething(input.item)) {
					input.item.IdentifyQuick(false, false);
				} else {
					Player.NothingHappens(input.item);
				}
				break;
			}
		} else {
			switch (playerFunction) {
			case SelectedPlayerFunctions.ControlledTeleport:
				input.activator.Teleport();
				return;
			case SelectedPlayerFunctions.Identify:
			case SelectedPlayerFunctions.Wish:
			case SelectedPlayerFunctions.RevealMap:
			case SelectedPlayerFunctions.ForgetMap:
			case SelectedPlayerFunctions.Charge:
			default:
				// The error text reads labels from both item and target, so both must be set here.
				Debug.LogError(input.item.LabelA() + " doesn't work on " + input.target.LabelA() + ", only players");
				return;
			}
		}
	}
}

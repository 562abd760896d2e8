/*
 * Passes the from part's voltage to the to part every 0.05 seconds from the time this component is
 * enabled.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class PowerCables : MonoBehaviour {
	public CircuitComponent from;
	public CircuitComponent to;

	public PowerCables() {
	}
	public virtual void OnEnable() {
		StartCoroutine_Auto(TransferPower());
	}
	public virtual IEnumerator TransferPower() {
		// The first transfer waits one frame, so every Awake, such as LightController's, has run.
		yield return null;
		while (true) {
			to.SetVoltage(from.Voltage());
			yield return new WaitForSeconds(.05f);
		}
	}
}

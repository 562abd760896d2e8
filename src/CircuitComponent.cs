/*
 * Base class for circuit parts; by default it ignores a set voltage and reports zero volts.
 */
using UnityEngine;

[System.Serializable]
public class CircuitComponent : MonoBehaviour {
	public CircuitComponent() {
	}
	public virtual void SetVoltage(float v) {
	}
	public virtual float Voltage() {
		return 0;
	}
}

/*
 * Circuit part that dims lights by voltage. Awake records each light's starting intensity as its
 * full brightness. SetVoltage then maps the voltage onto each record's range.
 */
using UnityEngine;
using System;

[System.Serializable]
public class LightController : CircuitComponent {
	public LightPowerRecord[] lights;

	public LightController() {
	}
	public virtual void Awake() {
		foreach(LightPowerRecord up in lights) up.initIntensity = up.light.intensity;
	}
	public override void SetVoltage(float v) {
		foreach(LightPowerRecord up in lights) up.SetVoltage(v);
	}
	[Serializable]
	public class LightPowerRecord{
		public Light light;
		public float minVolts;
		public float maxVolts;
		[NonSerialized] public float initIntensity;

		public LightPowerRecord() {
			minVolts = 1f;
			maxVolts = 1f;
		}
		public virtual void SetVoltage(float v) {
			// Lerp clamps, so at or below minVolts the light is off, and at or above maxVolts it
			// is at its initial intensity. With a range of 1 to 3, 2 volts gives half.
			light.intensity = Mathf.Lerp(0, initIntensity, (v - minVolts) / (maxVolts - minVolts));
		}
	}
}

/*
 * Each frame, sets the particle emitter's maximum emission to emissionPerVolt times the source's
 * voltage, or to zero below minimumVoltage.
 */
using UnityEngine;

[System.Serializable]
public class ParticleByVoltage : MonoBehaviour {
	public CircuitComponent voltageSource;
	public float emissionPerVolt;
	public float minimumVoltage;

	public ParticleByVoltage() {
		emissionPerVolt = 50f;
	}
	public virtual void Update () {
		float v = voltageSource.Voltage();
		particleEmitter.maxEmission = v >= minimumVoltage ? emissionPerVolt * v : 0;
	}
}

/*
 * Voltage is the rotor's angular speed times voltsPerAngularVelocity, whatever the spin axis.
 */
using UnityEngine;

[System.Serializable]
public class VoltageGenerator : CircuitComponent {
	
	public Rigidbody rotor;
	public float voltsPerAngularVelocity = 1;
	
	public override float Voltage () {
		return rotor.angularVelocity.magnitude * voltsPerAngularVelocity;
	}
}

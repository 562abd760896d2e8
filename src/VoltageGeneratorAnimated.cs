/*
 * Voltage follows the playback speed of driveFrom's default clip times voltsPerSpeed.
 */
using UnityEngine;

[System.Serializable]
public class VoltageGeneratorAnimated : CircuitComponent {
	
	public Animation driveFrom;
	public float voltsPerSpeed = 1;
	
	public override float Voltage () {
		return driveFrom[driveFrom.clip.name].speed * voltsPerSpeed;
	}
}

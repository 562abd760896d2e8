/*
 * Runs a fixed player command with its argument one frame after the player's creature enters this
 * trigger; other creatures are ignored.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class TriggerPlayerCommand : MonoBehaviour {
	public string command;
	public string arg;
	
	public virtual IEnumerator OnTriggerEnter(Collider other) {
		Creature p = other.GetComponent<Creature>();
		if (p && p.IsPlayer()) {
			yield return null; // Tick delay
			Player.DoCommand(command, arg);
		}
	}
	
	public void Main() {
		
	}
}

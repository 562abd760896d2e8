/*
 * Lever only the player can use. It runs playerCommand with playerCommandArg, plays playAnimation
 * unless that is empty, and reports the use as handled.
 */
using UnityEngine;

[System.Serializable]
public class Lever : Interactive {
	public string playerCommand;
	public string playerCommandArg;
	public string playAnimation;

	public Lever() {
		playerCommand = "CallLift";
		playerCommandArg = string.Empty;
		playAnimation = "LeverPull";
	}
	public override bool Interact(Creature c) {
		if (!c.IsPlayer()) return(false);
		Player.DoCommand(playerCommand, playerCommandArg);
		if (!string.IsNullOrEmpty(playAnimation)) GetComponent<Animation>().Play(playAnimation);
		return(true);
	}
}

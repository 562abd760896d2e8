using System;

// How a kind of monster stands toward the player (AIHints.peace).
[Serializable]
public enum AIPeace {
	/// <summary>
	/// Unity stores enum fields as their integer position, so add new members after Hates to keep
	/// saved values meaning the same.
	/// </summary>
	Peaceful,
	Neutral,
	Hates,
}

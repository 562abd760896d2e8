/*
 * Serializable placement modes for a visual effect relative to the attacker and the target.
 */
using System;

[System.Serializable]
public enum VisualEffectLocation {
	AtTargetUnrotated,
	AtAttackerTowardsTarget,
	FromAttackerToTarget,
}

/*
 * Visibility states with explicit values; Unset is zero, so a field never assigned reads as Unset.
 */
using System;

[System.Serializable]
public enum Visibility {
	Unset = 0,
	Unknown = 1,
	Disabled = 2,
	Dark = 3,
	Light = 4,
}

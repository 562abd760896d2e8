/*
 * Serializable list of upgrade panel choices; None is first, so it is the zero default.
 */
using System;

[System.Serializable]
public enum UpgradePanel {
	None,
	Skills,
	Talents,
}

/*
 * Per-platform joystick axis names with icons for the axis's positive and negative directions.
 */
using System;
using UnityEngine;

[System.Serializable]
public class JoyAxisIcon
{
	public string axisName = "JA1";
	public string axisNameOSX = "JA1";
	public string axisNameAndroid = "JA1";

	public Texture2D iconPositive;
	public Texture2D iconNegative;
}

/*
 * Icon for a joystick button, with the button chosen separately for the default, Android and OSX
 * builds, limited to JoystickButton0 through 19.
 */
using System;
using UnityEngine;

[System.Serializable]
public class KeyCodeIcon
{
	[KeyCodeRange(KeyCode.JoystickButton0, KeyCode.JoystickButton19)]
	public KeyCode keyCode;
	[KeyCodeRange(KeyCode.JoystickButton0, KeyCode.JoystickButton19)]
	public KeyCode keyCodeAndroid;
	[KeyCodeRange(KeyCode.JoystickButton0, KeyCode.JoystickButton19)]
	public KeyCode keyCodeOSX;
	public Texture2D icon;
}

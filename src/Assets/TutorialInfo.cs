/*
 * Pairs a tutorial text with an icon texture.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TutorialInfo
{
	public string text;
	public Texture icon;
}

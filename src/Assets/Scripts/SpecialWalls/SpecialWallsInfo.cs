using System;
using UnityEngine;

// One kind of special walls room, as the dungeon's settings list it (SpecialWallsSettings.specials).
[Serializable]
public class SpecialWallsInfo
{
	public enum Position { Anywhere, LeftOnly, RightOnly }

	public GameObject prefab;
	public Position position;
	public int frequency = 1;
	public int maxCount = 1000;
	public int spacing;
	public int widthInWalls = 1;
	public bool addLights = true;
	public bool wantItems = true;
	public bool wantCreatures = true;
	public float cameraZoom = 1;
	public Texture interactIcon;
	public Texture mapIcon;
	public string mapLabel;
	public string music;
	[NonSerialized] public int count;
	[NonSerialized] public int lastDepth = -1000;
}

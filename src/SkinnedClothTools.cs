/*
 * Asset holding a source and a target prefab, each paired with a SkinnedCloth, plus a
 * closest-match flag.
 */
using System;
using UnityEngine;

[Serializable]
public class SkinnedClothTools : ScriptableObject {
	[Serializable]
	public class SkinnedClothInPrefab {
		public  GameObject  prefab;
		public  SkinnedCloth skinnedCloth;
	}

	public  SkinnedClothInPrefab from;
	public  SkinnedClothInPrefab to;
	public  bool closestMatch;
}

/*
 * Serializable pairing of an animation name with a prefab.
 */
using UnityEngine;
using System;
					
[Serializable]
public class PregeneratedSweep {
	public string anim;
	public GameObject prefab;
}

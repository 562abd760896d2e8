/*
 * An empty SpecialWalls subclass that adds no behaviour of its own.
 */
using UnityEngine;

[System.Serializable]
public class TrainExit : SpecialWalls {
	
}

/*
 * Effect base whose only change is asking for a direction when cast.
 */
using UnityEngine;

[System.Serializable]
public class DirectionalAttack : EffectFunctions {
	public override CastSty CastStyle () {
		return CastSty.Direction;
	}
}

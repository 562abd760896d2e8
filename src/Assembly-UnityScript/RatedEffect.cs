/*
 * Pairs an effect object with a rate that defaults to 1.
 */
using System;
					
[Serializable]
public class RatedEffect {
	public UnityEngine.GameObject effect;
	public float rate;
	
	public RatedEffect() {
	    rate = (float)(1);
	}
}

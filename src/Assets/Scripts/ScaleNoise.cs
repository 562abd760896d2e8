/*
 * Wobbles the local scale around its starting value using simplex noise over time, scaled on each
 * axis by range.
 */
using System;
using UnityEngine;

[Serializable]
public class ScaleNoise : MonoBehaviour
{
	public Vector3 range;
	public float speed;
	private Vector3 initScale;
	private float r1;
	
	public ScaleNoise (){
		range = new Vector3(0.1f, 0.1f, 0.1f);
		speed = 1f;
	}

	    public  virtual void  Start (){
	    	initScale = transform.localScale;
	    	// A random per-instance offset keeps copies from pulsing in step; the +100 and +207
	    	// shifts give each axis its own noise sample.
	    	r1 = UnityEngine.Random.value;
	    }
	    
	    public  virtual void  Update (){
	    	var s = Time.time*speed;
	    	transform.localScale = initScale + Vector3.Scale(range, new Vector3(
	    		SimplexNoise.Noise(r1,s),
	    		SimplexNoise.Noise(r1+100,s),
	    		SimplexNoise.Noise(r1+207,s)));
	    }
	    	    public  virtual void  Main (){}
}

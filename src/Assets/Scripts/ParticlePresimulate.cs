/*
 * On Start, fast-forwards the legacy particle emitter by `simulate` seconds in fixed 0.03-second
 * steps.
 */
using System;
using UnityEngine;

[Serializable]
public class ParticlePresimulate : MonoBehaviour
{
		public float simulate;

		public ParticlePresimulate (){
			simulate = 1;
		}

		     public  virtual void  Start (){
		      	float deltaTime = 0.03f;
		      	// With the default of 1 this runs about 34 steps; zero or negative runs none.
		      	for (float t = 0; t < simulate; t+=deltaTime) particleEmitter.Simulate(deltaTime);
		     }
		     	    public  virtual void  Main (){}
}

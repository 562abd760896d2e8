/*
 * Holds settings only: a layer mask and a flag for sending hovers.
 */
using System;
using UnityEngine;

[Serializable]
public class MobileMouseEvents : MonoBehaviour
{
		public LayerMask layers;
		public bool sendHovers;

		public MobileMouseEvents (){
			// -1 sets every bit, so every layer is included.
			layers = -1;
		}

		    public  virtual void  Main (){}
}

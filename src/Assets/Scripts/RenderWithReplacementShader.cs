/*
 * On Awake, makes this camera draw everything with the given shader; the empty tag applies it to
 * all objects.
 */
using System;
using UnityEngine;

[Serializable]
public class RenderWithReplacementShader : MonoBehaviour
{
		public Shader shader;

		    public  virtual void  Awake (){
		      	camera.SetReplacementShader(shader, "");
		     }
		     	    public  virtual void  Main (){}
}

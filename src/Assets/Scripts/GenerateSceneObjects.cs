/*
 * Declares a serializable Unity component with two empty, overridable methods.
 */
using System;
using UnityEngine;

[Serializable]
public class GenerateSceneObjects : MonoBehaviour
{

		    public  virtual void  Foo (){
		    }
		    public  virtual void  Main (){}
}

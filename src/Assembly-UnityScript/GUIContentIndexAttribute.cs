/*
 * Property attribute holding a function name and a base index, which defaults to 0 when only the
 * name is given.
 */
using UnityEngine;
using System;
					
[Serializable]
public class GUIContentIndexAttribute  : PropertyAttribute {
	public string listFuncName;
	public int @base;
	
	public GUIContentIndexAttribute(string f) {
	    listFuncName = f;
	    @base = 0;
	}
	public GUIContentIndexAttribute(string f, int zero) {
	    listFuncName = f;
	    @base = zero;
	}
}

/*
 * Inspector attribute naming a resource type and the folder under Assets it comes from; with no
 * folder given, all of Assets is used.
 */
using UnityEngine;
using System;

[Serializable]
public class ResourceNameAttribute : PropertyAttribute {
	public string dir;
	public Type type;

	public ResourceNameAttribute(Type t, string d) {
		dir = "Assets/" + d;
		type = t;
	}
	public ResourceNameAttribute(Type t) {
		dir = "Assets";
		type = t;
	}
}

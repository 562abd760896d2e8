/*
 * A branch's span of depths: Generate lays depths top through top + height - 1.
 */
using UnityEngine;
using System;
					
[Serializable]
public class BranchInfo {
	public string theName;
	public int top;
	public int height;
	/// <summary>
	/// Left out of serialization, unlike the other fields.
	/// </summary>
	[NonSerialized]
	public bool ruledByPlayer;
}

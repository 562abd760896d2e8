/*
 * Lays out controls two per row; call Next after each control inside an open horizontal group.
 */
using System;
using UnityEngine;

[System.Serializable]
public class DualButtonFolder
{
	public int n;
	
	public DualButtonFolder()
	{
	}
	
	public virtual void Next()
	{
		n++;
		if (n == 2)
		{
			GUILayout.EndHorizontal ();
			GUILayout.BeginHorizontal ();
			n = 0;
		}
		else
			GUILayout.FlexibleSpace ();
	}
}

/*
 * Server-side user info; Deserialize reads gift and downloadable from a TextTree, using empty
 * strings when they are absent.
 */
using System;
using UnityEngine;

[System.Serializable]
public class UserServerInfo
{
	public bool busy;
	public string error;
	public string gift;
	public string downloadable;
	
	public virtual void Deserialize(TextTree t)
	{
		gift = t.GetString ("gift", string.Empty);
		downloadable = t.GetString ("downloadable", string.Empty);
	}
}

/*
 * Extends BranchInfo with one serialized rate and several runtime-only fields, and answers whether
 * a chain of rooms has all been enabled with no tagged creatures left.
 */
using UnityEngine;
using System;
					
[Serializable]
public class BranchInfoGnomishMines : BranchInfo {
	public float trainRate = (float)(0.05);
	[NonSerialized]
	public int mineShaftX;
	[NonSerialized]
	public int townDepth;
	[NonSerialized]
	public Room nextTrainExit;
	[NonSerialized]
	public Material mineShaftBeltMaterial;
	[NonSerialized]
	public bool mineShaftOperational;
	[NonSerialized]
	public Room wineCellar;
	[NonSerialized]
	public Transform lift;
	
	/// <summary>
	/// Walks left from wineCellar through PathLeft until a null room; any room never enabled gives
	/// false, otherwise the result is true only when no creature carries the tag.
	/// </summary>
	public virtual bool AllBeastsKilled() {
	    for (Room room = wineCellar; (bool)room; room = room.PathLeft()) {
	        if (!room.EverEnabled())
	        {
	            return false;
	        }
	    }
	    return ((System.Array)Creature.AllWithTag("winecellarbeast")).Length == 0;
	}
}

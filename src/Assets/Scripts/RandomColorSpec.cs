/*
 * Picks a random colour into result, either fully random or taken from the given colour ranges.
 */
using Boo.Lang;
using System;
using UnityEngine;

[System.Serializable]
public class RandomColorSpec {
	
	public Renderer renderer;
	
	public string color;
	
	[System.Serializable]
	public enum RandomColorType {
		Full,
		Range
	}
	
	public Color[] colorRanges;
	
	/// <summary>
	/// Not serialized, so it is rebuilt on each Randomize.
	/// </summary>
	[System.NonSerialized]
	public Color result;
	
	public RandomColorSpec() {
		color = "_Color";
		colorRanges = new Color[] {
		};
	}
	
	public virtual void Randomize(RandomStream rnd) {
		if (colorRanges.Length == 0) {
			result = new Color(((float)rnd.NextDouble()), ((float)rnd.NextDouble()), ((float)rnd.NextDouble()), ((float)1));
		} else if (colorRanges.Length == 1) {
			result = new Color(((float)rnd.NextDouble()), ((float)rnd.NextDouble()), ((float)rnd.NextDouble()), ((float)1)) * colorRanges[0];
		} else {
			// Several ranges form a gradient, and this needs NextSingle below 1 to keep
			// rangeIndex+1 in bounds. For example, with 3 colours and a draw of 0.75, the fraction
			// is 1.5, so the code lerps colours 1 to 2 at 0.5.
			float rangeFraction = ((float)rnd.NextSingle() * (colorRanges.Length - 1));
			int rangeIndex = Mathf.FloorToInt(rangeFraction);
			result = Color.Lerp(colorRanges[rangeIndex], colorRanges[rangeIndex + 1], ((float)(rangeFraction - rangeIndex)));
		}
	}
}

/*
 * Answers ShouldCast and CastStyle from two fields instead of logic; by default the effect is
 * cast, self-styled.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class EffectFunctionsStatic : EffectFunctions
{
	public bool shouldCast;
	
	public CastSty castStyle;

	public EffectFunctionsStatic()
	{
		shouldCast = true;
		castStyle = CastSty.Self;
	}

	public override bool ShouldCast(EffectInput input)
	{
		return shouldCast;
	}

	public override CastSty CastStyle()
	{
		return castStyle;
	}
}

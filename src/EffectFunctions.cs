using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class EffectFunctions : MonoBehaviour
{
	public EffectFunctions()
	{
	}

	public virtual bool ShouldCast(EffectInput input)
	{
		return true;
	}

	public virtual bool WorthRecasting(EffectInput input)
	{
		return false;
	}

	public virtual CastSty CastStyle()
	{
		return CastSty.Self;
	}

	public virtual void Main()
	{
	}
}

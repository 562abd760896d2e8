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

	// The hooks an item's effect object answers (by SendMessage): a kind of effect that does not answer one has no effect then.
	public virtual void ActivateEffect(EffectInput input)
	{
	}

	public virtual void ActivateEquipEffect(EffectInput input)
	{
	}

	public virtual void DeactivateEquipEffect(EffectInput input)
	{
	}
}

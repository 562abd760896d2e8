/*
 * Base for walls whose interaction runs through Player.DoInteractiveSpecialWalls; subclasses
 * supply the label, question and result, which default to empty and no action.
 */
using System;
using System.Collections;

[Serializable]
public class InteractiveSpecialWalls : SpecialWalls
{
	public string interactAnswer = "Yes";
	
	public virtual string InteractLabel()
	{
		return string.Empty;
	}
	public virtual string InteractQuestion()
	{
		return string.Empty;
	}
	public override IEnumerator Interact()
	{
		return Player.DoInteractiveSpecialWalls(this);
	}
	public virtual void DoInteractResult()
	{
	}
}

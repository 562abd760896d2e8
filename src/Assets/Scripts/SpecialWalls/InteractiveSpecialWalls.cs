using System;
using System.Collections;

[Serializable]
public class InteractiveSpecialWalls : SpecialWalls
{
	public string interactAnswer = "Yes";
	
	public override string InteractLabel()
	{
		return string.Empty;
	}
	public override string InteractQuestion()
	{
		return string.Empty;
	}
	public override IEnumerator Interact()
	{
		return Player.DoInteractiveSpecialWalls(this);
	}
	public override void DoInteractResult()
	{
	}
}

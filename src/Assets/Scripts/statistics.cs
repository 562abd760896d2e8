/*
 * Serializable entries pairing a stat with dice text, and a skill with value and max levels.
 */
using System;

[Serializable]
public class StatDefinition
{
	public StatType stat;
	public string dice = "2d4+2d5";
}

[Serializable]
public class SkillDefinition
{
	public Skill skill;
	public SkillLevel value = SkillLevel.Basic;
	public SkillLevel max = SkillLevel.GrandMaster;
}

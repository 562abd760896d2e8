/*
 * Deals damage whose dice depend on the player's level in one skill. Only a player activator deals
 * it, and only at Basic or above.
 */
using System;
using UnityEngine;

[Serializable]
public class SkillBasedDamage : MonoBehaviour
{
    public Skill skill;

    public string damageBasic = "1d4";

    public string damageSkilled = "1d6";

    public string damageExpert = "1d8";

    public string damageMaster = "1d10";

    public string damageGrandMaster = "1d12";

    public virtual void ActivateEffect(EffectInput input)
    {
        if (input.activator.IsPlayer())
        {
            SkillLevel skillLevel = Player.SkillLevelOf(this.skill);
            if (skillLevel >= SkillLevel.Basic)
            {
                // Starts from the Basic dice; any level not matched below keeps them. E.g. Expert
                // rolls 1d8 with the default strings.
                string text = this.damageBasic;
                if (skillLevel == SkillLevel.Skilled)
                {
                    text = this.damageSkilled;
                }
                else if (skillLevel == SkillLevel.Expert)
                {
                    text = this.damageExpert;
                }
                else if (skillLevel == SkillLevel.Master)
                {
                    text = this.damageMaster;
                }
                else if (skillLevel == SkillLevel.GrandMaster)
                {
                    text = this.damageGrandMaster;
                }
                int num = input.activator.rnd.Dice(text);
                // A zero roll causes no HP loss; Dungeon.skillLabel, indexed by the skill, names
                // the damage source.
                if (num != 0)
                {
                    input.target.LoseHP(num, Dungeon.skillLabel[(int)this.skill], input.activator);
                }
            }
        }
    }
}

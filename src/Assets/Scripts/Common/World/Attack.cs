/*
 * Serializable description of one attack: its animation, range, duration, mana cost, to-hit bonus,
 * damage dice strings and optional effect. PluralVerb builds a verb phrase from the name template.
 * DPS and DPSL turn a dice string plus a bonus into average damage per unit of duration.
 * EffectAttack builds an irresistible attack of unlimited range.
 */
using System;
using UnityEngine;

[Serializable]
public class Attack
{
    public string name;
    public string animationName;
    public float range;
    public float duration;
    public float manaCost;
    public AttackType type;
    public string toHitBonus;
    public AttackForm form;
    public string damageDice;
    public string damageDiceVsLarge;
    public GameObject effect;
    public float effectRate;
    public String visualHotSpot;

    public Attack()
    {
        range = 2;
        duration = 0.5f;
        toHitBonus = string.Empty;
        damageDice = "2d4";
        damageDiceVsLarge = string.Empty;
        effectRate = 1;
    }

    public virtual String PluralVerb(bool plural)
    {
        if (name == string.Empty)
        {
            return "hit";
        }

        // A name of "bites %you" becomes "bites something", and "claws" becomes "claws something";
        // any %nyou marker is then removed before pluralising.
        String n = name;
        if (n.IndexOf("%you") >= 0)
        {
            n = n.Replace("%you", "something");
        }
        else
        {
            n = n + " something";
        }
        
        n = n.Replace("%nyou", string.Empty);
            
        return Util.Plural(n, plural);
    }

    public virtual float DPS(int bonus)
    {
        return (RandomStream.DiceAverage(damageDice) + bonus) / duration;
    }

    public virtual float DPSL(int bonus)
    {
        return (RandomStream.DiceAverage(damageDiceVsLarge) + bonus) / duration;
    }

    public static Attack EffectAttack(string n, AttackForm f)
    {
        Attack a;
        a = new Attack();
        a.name = n;
        a.range = float.PositiveInfinity;
        a.duration = 0;
        a.type = AttackType.Irresistable;
        a.form = f;
        return a;
    }
}

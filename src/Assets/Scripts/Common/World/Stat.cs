/*
 * Holds one numeric stat: a base value, the best base value reached, an exercise count and an
 * equipment bonus, plus limits and increase/decrease adjectives. The constructors set the limits,
 * and SetInitial sets base and best together. Only the four changing fields are written to and
 * read back from a TextTree. Value adds the equipment bonus and applies the limits, and Restore
 * raises the base back to the best.
 */
using System;

[Serializable]
public class Stat
{
    public StatType type;
    public string name;
    public string adjectiveInc;
    public string adjectiveDec;
    public float valueBase;
    public float valueMax;
    public float valueMin;
    public float valueBest;
    public int exercise;
    public int equipmentBonus;

    public Stat(StatType s)
    {
        type = s;
        name = string.Empty;
        adjectiveInc = string.Empty;
        adjectiveDec = string.Empty;
        valueMax = 99999;
        valueMin = -99999;
    }

    public Stat(StatType s, float min, float max)
    {
        type = s;
        name = string.Empty;
        adjectiveInc = string.Empty;
        adjectiveDec = string.Empty;
        valueMax = max;
        valueMin = min;
        valueBase = min;
    }

    public Stat(StatType s, string n)
    {
        type = s;
        name = n;
        adjectiveInc = string.Empty;
        adjectiveDec = string.Empty;
        valueMax = 99999;
        valueMin = -99999;
    }

    public Stat(StatType s, string n, string ai, string ad, float min, float max)
    {
        type = s;
        name = n;
        adjectiveInc = ai;
        adjectiveDec = ad;
        valueMax = max;
        valueMin = min;
        valueBase = min;
        valueBest = min;
    }

    public Stat(StatType s, string n, string ai, string ad, int max)
    {
        type = s;
        name = n;
        adjectiveInc = ai;
        adjectiveDec = ad;
        valueMax = max;
        valueMin = 1;
        valueBase = 1;
        valueBest = 1;
    }

    public virtual void SerializeTo(TextTree t)
    {
        t.Add("valueBase", valueBase);
        t.Add("valueBest", valueBest);
        t.Add("exercise", exercise);
        t.Add("equipmentBonus", equipmentBonus);
    }

    public virtual void Deserialize(TextTree t)
    {
        valueBase = t.GetFloat("valueBase");
        valueBest = t.GetFloat("valueBest");
        exercise = t.GetInt("exercise");
        equipmentBonus = t.GetInt("equipmentBonus");
    }

    public virtual void SetInitial(float v)
    {
        valueBase = v;
        valueBest = v;
    }

    public virtual float Value()
    {
        // The lower limit is valueMin: base 3 with bonus -5 gives -2, which returns 1 for a stat
        // built with the five-argument constructor.
        float value = valueBase + equipmentBonus;
        if (value < valueMin)
        {
            return valueMin;
        }

        // Stat types ordered before None are capped at 25, so base 24 with bonus 3 yields 25;
        // other types have no upper cap here.
        if (type < StatType.None)
        {
            if (value > 25)
            {
                return 25;
            }
        }

        return value;
    }

    public virtual SkillLevel SkillValue()
    {
        // Floors before casting, so a value of 2.9 maps to the SkillLevel whose numeric value is
        // 2.
        return (SkillLevel)UnityEngine.Mathf.FloorToInt(Value());
    }

    public virtual bool Restore()
    {
        if (valueBase < valueBest)
        {
            valueBase = valueBest;
            return true;
        }

        return false;
    }
}

/*
 * Item-triggered effect components. Each overrides ActivateEffect or ActivateEquipEffect to act on
 * input.target. Most then identify input.item through IdentifyAfterUse when the player could
 * notice a result, or call Player.NothingHappens when nothing visibly changed. Random rolls come
 * from the target's rnd stream. Healing also tells casters when to cast and recast.
 */
using UnityEngine;

public class Freeze : EffectFunctions 
{
    public override void ActivateEffect(EffectInput input)
    {
        // I figured this is a safe default. Most freeze wands have no other effect anyway so the player doesn't gain any info.
        if (input.item) input.item.IdentifyAfterUse();
    }
}

public class GainExperience : EffectFunctions 
{
    public int xp;
    public bool wholeLevel;
    public float wholeIntoNextLevel = 0.5f;
    
    public override void ActivateEffect(EffectInput input)
    {
        if (input.target.IsDead()) return;
        if (Player.CanSee(input.target) && input.item) input.item.IdentifyAfterUse();
        int newXP = xp;
        if (wholeLevel)
        {
            input.target.GainLevel();
            // xpLevel is read after GainLevel, so the bonus is a fraction of the span between the
            // two nextLevelXP entries it indexes. With entries 20 and 40 and a fraction of 0.5,
            // that is 20 - 10 = 10 extra XP.
            if(wholeIntoNextLevel > 0)
                newXP += (int)(Creature.nextLevelXP[input.target.xpLevel] * wholeIntoNextLevel - Creature.nextLevelXP[input.target.xpLevel - 1] * wholeIntoNextLevel);
        }
        input.target.GainXP(newXP);
    }
}

public class GainIntrinsic : EffectFunctions
{
    public Intrinsic intrinsic;
    public float rate = 1f;
    public string extraMessageYou = string.Empty;

    public override void ActivateEffect(EffectInput input)
    {
        // rate is the trigger chance; NextDouble is below 1, so a rate of 1 always passes and 0
        // never does.
        if (input.target.rnd.NextDouble() >= rate) return;
        // hadIt is read before Set, so the extra message only appears when the intrinsic is newly
        // gained.
        bool hadIt = input.target.intrinsic[(int) intrinsic].On();
        input.target.intrinsic[(int) intrinsic].Set(true, input.item);
        if (!hadIt && input.target.IsPlayer() && !string.IsNullOrEmpty(extraMessageYou))
            UI.DoQuickMessage(extraMessageYou);
    }
}

public class Healing : EffectFunctions
{
    public string amountDice = "4d8";
    public int overhealMaxHP;
    public string messageYou = string.Empty;

    public override void ActivateEffect(EffectInput input)
    {
        float hpWas = input.target.hp;
        int hpMaxWas = input.target.hpMax;
        int amount = input.target.rnd.Dice(amountDice);
        // This is true only for a dead target that the roll lifts above zero HP: hp -3 and amount
        // 5 gives 5 > 3.
        bool yourMessageOk = input.target.IsDead() && amount > -input.target.hp && amount > 1;
        input.target.AddHP(amount, overhealMaxHP);

        if (input.activator == Player.creature || input.target == Player.creature ||
            (input.target.tame.On() && Player.CanSee(input.target)))
        {
            // The item is identified when HP or max HP changed, or when a dead target was revived;
            // otherwise a living target gets the nothing-happens response.
            if (!input.target || yourMessageOk || hpWas != input.target.hp || hpMaxWas != input.target.hpMax)
            {
                if (input.item) input.item.IdentifyAfterUse();
                if (!string.IsNullOrEmpty(messageYou)) UI.DoQuickMessage(messageYou);
            }
            else if (!input.target || !input.target.IsDead())
                Player.NothingHappens(input.item);
        }
    }

    /// <summary>
    /// Casting waits until missing HP reaches the average roll. Recasting needs missing HP of at
    /// least the maximum roll, which is 32 for 4d8.
    /// </summary>
    public override bool ShouldCast(EffectInput input) { return input.activator.IsMyFriend(input.target) && input.target.hpMax - input.target.hp >= RandomStream.DiceAverage(amountDice); }
    public override bool WorthRecasting(EffectInput input) { return input.target && input.activator.IsMyFriend(input.target) && input.target.hpMax - input.target.hp >= RandomStream.DiceMax(amountDice); }

    public override CastSty CastStyle() { return CastSty.Target; }
}

public class HitCeiling : EffectFunctions 
{
    public override void ActivateEffect(EffectInput input)
    {
    }
}

public class IdentifyEffectCause : EffectFunctions
{
    public string extraYouMessage = string.Empty;
    public string extraMonsterMessage = string.Empty;
    public bool onlyPlayer;
    public bool onEquip = true;
    public bool onUse = true;
    public bool ignoreIfDead = true;

    public override void ActivateEquipEffect(EffectInput input)
    {
        if (onEquip) DoIt(input);
    }

    public override void ActivateEffect(EffectInput input)
    {
        if (onUse) DoIt(input);
    }

    public virtual void DoIt(EffectInput input)
    {
        // Visibility is judged on the target, or on the activator when there is no target.
        if (input.target && Player.CanSee(input.target) || (!input.target && Player.CanSee(input.activator)))
        {
            if (ignoreIfDead && input.target && input.target.IsDead()) return;
            if (input.target == Player.creature)
            {
                if (!string.IsNullOrEmpty(extraYouMessage)) UI.DoQuickMessage(extraYouMessage);
            }
            else if (!string.IsNullOrEmpty(extraMonsterMessage) && input.target)
                UI.DoQuickMessage(input.target.I() + " " + extraMonsterMessage);
            // With onlyPlayer set, effects landing on anyone but the player leave the item
            // unidentified.
            if (input.item)
                if (!onlyPlayer || input.target == Player.creature)
                    input.item.IdentifyAfterUse();
        }
    }
}

public class Impregnability : EffectFunctions 
{
    public ItemCategory[] slots;
    public bool decayProof;
    public bool erosionProof;
    public bool fixDecay;
    public bool fixErosion;
    public string countDice = "1";

    public override void ActivateEffect(EffectInput input)
    {
        int countOfMakes = input.target.rnd.Dice(countDice);
        bool didGlow = false;
        // Each repetition repairs at most one item, so a count above one can treat the same or
        // another slot again.
        for (int j = 0; j < countOfMakes; j++)
        {
            bool didMake = false;
            Item item = null;
            // The first slot, in array order, whose equipped item still lacks a requested property
            // stops the search. If none does, item is left as the last slot's item and the Make
            // and Fix results decide.
            foreach (ItemCategory category in slots)
            {
                item = input.target.FirstEquipped(category);
                if (item &&
                    (decayProof && !item.decayProof ||
                    erosionProof && !item.erosionProof ||
                    fixDecay && item.decay != 0 ||
                    fixErosion && item.erosion != 0))
                        break;
            }
            if (item)
            {
                if (decayProof) didMake = item.MakeDecayProof();
                if (erosionProof) didMake = item.MakeErosionProof() || didMake;
                if (fixDecay) didMake = item.FixDecay(false) || didMake;
                if (fixErosion) didMake = item.FixErosion(false) || didMake;
            }
            if (didMake)
            {
                if (item.owner.IsAlive())
                {
                    if (input.item) input.item.IdentifyAfterUse();
                    // The glow is blue without decayProof, pink with decayProof but without
                    // erosionProof, and purple with both.
                    UI.DoQuickMessage(item.LabelYour() + " is surrounded by a " + (!decayProof ? "blue" : (!erosionProof ? "pink" : "purple")) + " glow!");
                }
                didGlow = true;
            }
        }
        if (!didGlow && input.target == Player.creature)
            Player.NothingHappens(input.item);
    }
}

public class IncreaseStats : EffectFunctions 
{
    public StatType stat = StatType.All;
    public int n = 1;
    public float rate = 1;

    public override void ActivateEffect(EffectInput input)
    {
        // A rate of exactly 1 skips the roll and keeps the random stream unadvanced.
        if (rate != 1 && input.target.rnd.NextSingle() >= rate) return;
        if (stat == StatType.Any || stat == StatType.All)
        {
            // Each of the n increases tries up to 8 random stat indices from 0 to 5, stopping at
            // the first one IncreaseStat accepts. The flag is true for every increase but the
            // last.
            for (int i = 0; i < n; i++)
                for (int j = 0; j < 8; j++)
                    if (input.target.IncreaseStat(input.target.rnd.Next(6), i < (n - 1))) break;
        }
        else
        {
            if (stat == StatType.None) return;
            input.target.IncreaseStat((int)stat, true);
        }
    }
}

public class KnockBack : EffectFunctions 
{
    public float power = 3;

    public override void ActivateEffect(EffectInput input)
    {
        if (!input.target) return;
        Vector3 direction;
        if (input.activator) direction = input.activator.transform.position;
        else if (input.item) direction = input.item.transform.position;
        else return;

        // The push points from the activator, or else the item, toward the target, with length
        // power.
        direction = (input.target.transform.position - direction).normalized * power;
        // A target whose monster type is named web is destroyed rather than propelled.
        if (input.target.monsterType.name == "web")
            StartCoroutine(input.target.Die("destroyed", input.activator, direction));
        else
            input.target.Propel(direction);
    }
}

public class LightRoom : EffectFunctions 
{
    public BUC forceBuc = BUC.None;

    public override void ActivateEffect(EffectInput input)
    {
        bool didntDoAnything = false;
        Room room = input.target.CurrentRoom();
        // forceBuc replaces the item's BUC. With no forced value the item's BUC is read directly.
        BUC buc = forceBuc == BUC.None ? input.item.buc : forceBuc;
        // Blessed and uncursed light the room, while cursed darkens it and reveals the curse.
        // Other BUC values change nothing and fall through to identification.
        switch (buc)
        {
            case BUC.Blessed:
            case BUC.Uncursed:
                if (room.visibility == Visibility.Light) didntDoAnything = true;
                else room.SetMagicLight(true);
                break;
            case BUC.Cursed:
                if (room.visibility == Visibility.Dark) didntDoAnything = true;
                else { if (input.item) input.item.bucKnown = true; room.SetMagicLight(false); }
                break;
        }
        if (didntDoAnything)
        {
            if (input.target == Player.creature)
                Player.NothingHappens(input.item);
            return;
        }
        // A confused activator does not learn what the item was.
        if (input.activator.confusion.Off() && input.item) input.item.IdentifyAfterUse();
    }
}

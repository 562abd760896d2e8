/*
 * Holds the player character's state in static fields: the controlled and original creatures, the
 * skill and talent Stat arrays, and the tables that turn a skill level into casting, to-hit,
 * damage and spell-power modifiers. A new game runs CreateCharacter, and a load runs
 * DeserializeEarlyFrom and then DeserializeLateFrom. Both paths call InitSkillsAndTalents, which
 * needs originalCreature to be set already, and both finish in InitLoadedPlayer. Using items feeds
 * ExerciseSkill into GainSkill, which stores progress as exercise points and announces each newly
 * earned level. CharacterMessage fills text templates from the creature's name, sex, alignment and
 * monster type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using Boo.Lang;
using Boo.Lang.Runtime;
using System.Linq;

using System.Diagnostics;



[Serializable]
public partial class Player : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. Static helpers such as Interrupt, DoCreateCharacter and GainSkill's upgrade
    /// prompt all reach the scene object through it.
    /// </summary>
    [NonSerialized]
    private static Player instance;
    /// <summary>
    /// The creature currently under control. Awake clears it, and CreateCharacter quits early if
    /// the role chooser leaves it unset.
    /// </summary>
    [NonSerialized]
    public static Creature creature;
    /// <summary>
    /// The creature picked at creation. Skill definitions and available talents come from its
    /// monster type. After a load it can differ from creature, and it is then taken off the map and
    /// deactivated.
    /// </summary>
    [NonSerialized]
    public static Creature originalCreature;

    public LineRenderer goingLine;
    public float goingLineLength = 1.5f;
    public float goingLineMinLengthSqr = 1.5f;
    /// <summary>
    /// Fully transparent white for off and opaque white for on, so only the alpha channel differs.
    /// </summary>
    public Color goingLineOff = new Color(1, 1, 1, 0);
    public Color goingLineOn = new Color(1, 1, 1, 1);

    private SmoothMover smoother;
    private Room previousRoom;
    public TextAsset introText;
    public TextAsset winText;

    /// <summary>
    /// Exercise points per skill level. exercise / 1200 is the number of whole levels earned but
    /// not yet taken; for example, 2500 exercise gives 2 pending levels.
    /// </summary>
    [NonSerialized]
    public const int skillExerciseQuantum = 1200;
    /// <summary>
    /// One Stat per Skill enum value, indexed by (int)Skill and rebuilt by InitSkillsAndTalents.
    /// </summary>
    [NonSerialized]
    public static Stat[] skills;
    /// <summary>
    /// One slot per Talent enum value, with the Talent.None slot left null. Every loop over it
    /// starts at index 1.
    /// </summary>
    [NonSerialized]
    public static Stat[] talents;

    [NonSerialized]
    public static float timeFakeScale = 1;

    /* skillLevel */
    [NonSerialized]
    static int[] skillRate = { 0, 50, 25, 11, 8, 5, 0 };
    /// <summary>
    /// Like the other per-level tables here, it has seven entries, indexed by skill level 0 through
    /// GrandMasterSkill (6).
    /// </summary>
    [NonSerialized]
    static float[] skillToCast = { 0.0f, 0.25f, 0.75f, 1.0f, 1.5f, 2.0f, 2.5f };
    /// <summary>
    /// To-hit bonus per skill level. It is 0 at level 2, negative below that and up to +6 at the
    /// top.
    /// </summary>
    [NonSerialized]
    static int[] skillToHit = { -6, -2, 0, 1, 3, 4, 6 };
    [NonSerialized]
    static int[] skillDamage = { -4, -2, 0, 0, 1, 3, 4 };
    /// <summary>
    /// Multiplier used by SkillSpellPower. The first two levels both give half power.
    /// </summary>
    [NonSerialized]
    static float[] skillSpellPower = { 0.5f, 0.5f, 1.0f, 1.25f, 1.5f, 2.0f, 2.5f };
    /// <summary>
    /// The highest skill level and the last valid index into the per-level tables. GainSkill never
    /// lets valueBase plus pending levels go past it.
    /// </summary>
    [NonSerialized]
    static int GrandMasterSkill = 6;

    /* talents */
    [NonSerialized]
    public static Stat gastronomy;
    /// <summary>
    /// Each talent field refers to the same Stat object stored in talents, so a change through
    /// either one is seen by both. battleMagery's value also indexes
    /// Dungeon.battleMagePenaltyMultiplier in SkillCastChance.
    /// </summary>
    [NonSerialized]
    public static Stat battleMagery;
    [NonSerialized]
    public static Stat dualWielding;
    [NonSerialized]
    public static Stat firstAid;
    [NonSerialized]
    public static Stat magicPrecision;
    [NonSerialized]
    public static Stat shieldParry;
    [NonSerialized]
    public static Stat weaponKnowledge;
    [NonSerialized]
    public static Stat weaponPrecision;

    [NonSerialized]
    public static Stat commerce;

    [NonSerialized]
    public static Stat beastMastery;
    [NonSerialized]
    public static Stat dweomery;
    [NonSerialized]
    public static Stat wizardry;

    [NonSerialized]
    public static Stat courage;
    [NonSerialized]
    public static Stat fury;

    [NonSerialized]
    public static Stat mycology;
    [NonSerialized]
    public static Stat literacy;

    [NonSerialized]
    public static Stat nightmareMode;

    /// <summary>
    /// When this is nonzero, GainSkill sends a new level to DoSkillUp instead of a quick message.
    /// Awake resets it, and it is saved and loaded.
    /// </summary>
    [NonSerialized]
    public static int skillUpgradesAvailable = 0; // numUIs available
    [NonSerialized]
    public static int talentUpgradesAvailable = 0; // numUIs available

    private float pickUpRange = 1.5f;

    /// <summary>
    /// Written to the save only when it exists, and set back to null on load when absent.
    /// </summary>
    [NonSerialized]
    public static Creature waz; // Creature for Waz

    /* debug */
    [NonSerialized]
    public static string[] debugModeFunction =
        new string[] {
        "DebugWish",
        "NormalWish",
        "DebugIdentify",
        "Unidentify",
        "ControlledPolymorph",
        "ControlledCreateMonster",
        "ControlledTeleport",
        "DebugModeOff",
        "ShowLogs"};
    /// <summary>
    /// Parallel to debugModeFunction: the entries at the same index belong together, nine in each
    /// array.
    /// </summary>
    [NonSerialized]
    public static string[] debugModeLabel =
        new string[] {
        "Debug Wish",
        "Normal Wish",
        "Identify",
        "Unidentify",
        "Polymorph",
        "Create Monster",
        "Teleport",
        "Debug Off",
        "ShowLogs"};
    /// <summary>
    /// Set for admins in InitLoadedPlayer, either when Dungeon.forceLoadPlayerAlive is set or when
    /// the name starts with "Waz the Cheater".
    /// </summary>
    [NonSerialized]
    public static bool wizardMode = false;
    /// <summary>
    /// Turns on InDebugMode without changing the static wizardMode.
    /// </summary>
    public bool forceWizardMode = false;

    private bool busy = false;
    private Vector2 focus = Vector2.zero;

    /// <summary>
    /// Cleared by StopResting, which DoInterrupt starts whenever this is true.
    /// </summary>
    private bool resting = false;
    private float time;
    private float restStart;

    /// <summary>
    /// OnChangeSection compares it in tiers of three depths: 9 / 3 = 3, so a player who is not
    /// logged in is stopped on reaching tier 3.
    /// </summary>
    [NonSerialized]
    public static int demoEndDepth = 9;
    /// <summary>
    /// DoInterrupt passes the cause to it and then calls StopOccupation.
    /// </summary>
    [NonSerialized]
    private static Occupation occupation = null; // what the player is busy doing
    public float focusSmoothX = 1.5f;
    public float focusSmoothY = 2.5f;
    public float focusAheadX = 5.0f;
    public float focusAheadXMobile = 4.0f;
    public float focusAheadUp = 1.5f;
    public float focusAheadDown = 3.0f;

    private bool going = false;
    private GameObject goingObject;
    private Vector3 goingPosition;
    private Vector3 goingFrom;
    private string goingCommand;
    private float goingHeld;
    private bool detecting;

    private SpecialWalls currentSpecialWalls;

    private bool quickMovementTute = false;
    private bool quickPickUpTute = false;
    private bool quickPassiveTute = false;
    private bool bareHandFirstWarning = true;
    private bool bareHandWarning = false;
    private bool glovedHandFirstWarning = true;
    private bool glovedHandWarning = false;
    private bool quickAttackTute = false;

    private bool gaveHSTute = false;

    [NonSerialized]
    public static bool didInteract = false;
    /// <summary>
    /// Reset to false in Awake.
    /// </summary>
    [NonSerialized]
    public static bool freezeCamera = false;

    public string[] musicIntensities;

    /// <summary>
    /// Removes carriage returns, so the later patterns only have to deal with bare \n line breaks.
    /// </summary>
    private static Regex re_CR = new Regex(@"\r", RegexOptions.CultureInvariant);
    /// <summary>
    /// Also consumes one newline right after the tag, so a tag on its own line leaves no blank line
    /// behind.
    /// </summary>
    private static Regex re_NAME = new Regex(@"{NAME}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    /// <summary>
    /// The lazy capture in Singleline mode takes the shortest text up to the first closing brace,
    /// even across line breaks. A tag that doesn't apply is left in place for re_Untaken to remove.
    /// </summary>
    private static Regex re_MALE = new Regex(@"{MALE (.*?)}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    private static Regex re_FEMALE = new Regex(@"{FEMALE (.*?)}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    private static Regex re_LG = new Regex(@"{LG (.*?)}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    private static Regex re_CG = new Regex(@"{CG (.*?)}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    private static Regex re_N = new Regex(@"{N (.*?)}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    private static Regex re_LE = new Regex(@"{LE (.*?)}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    private static Regex re_CE = new Regex(@"{CE (.*?)}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    /// <summary>
    /// Runs after the chosen tags have been replaced and removes every remaining MALE, FEMALE or
    /// alignment tag, plus any tag named only with lowercase letters and pipes. Uppercase QUEST
    /// tags and {BR} don't match, so they survive to the next steps.
    /// </summary>
    private static Regex re_Untaken = new Regex(@"{(?:MALE|FEMALE|LG|CG|N|LE|CE|[a-z|]+) (.*?)}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    /// <summary>
    /// Must run before re_QUESTX: it keeps the text of quest-1 tags, and re_QUESTX then removes all
    /// other quest tags.
    /// </summary>
    private static Regex re_QUEST1 = new Regex(@"{QUEST 1 (.*?)}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    private static Regex re_QUESTX = new Regex(@"{QUEST (.*?)}\n?", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    /// <summary>
    /// Turns a single line break with text on both sides into a space, so "Hail\nfriend" becomes
    /// "Hail friend". A blank line (two newlines in a row) doesn't match and stays as a break.
    /// </summary>
    private static Regex re_Whitespace = new Regex(@" *([^\n])\n *([^\n])", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    /// <summary>
    /// Applied last, after lines are joined, so the explicit breaks it inserts are not merged away.
    /// </summary>
    private static Regex re_BR = new Regex(@"{BR}", RegexOptions.CultureInvariant | RegexOptions.Singleline);

/// <summary>
/// Rebuilds both arrays from scratch, which drops any earlier progress. Skills listed in
/// originalCreature's monster type get that type's value and maximum. Every other skill gets an
/// Unskilled-to-GrandMaster stat. All talents start at None with Expert as the maximum.
/// originalCreature must be set before this runs.
/// </summary>
public static void InitSkillsAndTalents()
{
    skills = new Stat[Enum.GetValues(typeof(Skill)).Length];
    foreach (SkillDefinition sd in originalCreature.monsterType.skills)
    {
        Stat s = new Stat(StatType.Skill,
            Convert.ToInt32(sd.value),
            Convert.ToInt32(sd.max));
        // If a skill is defined twice, the later definition replaces the earlier one.
        skills[Convert.ToInt32(sd.skill)] = s;
    }
    for (int ii = 0; ii < skills.Length; ii++)
    {
        Skill si = (Skill)ii;
        Stat s = skills[ii];
        if (s == null)
        {
            s = new Stat(StatType.Skill,
                Convert.ToInt32(SkillLevel.Unskilled),
                Convert.ToInt32(SkillLevel.GrandMaster));
            skills[ii] = s;
        }
        // Skill names are stored lowercased. Talent names below keep the case that Util.Uncamel
        // returns.
        s.name = Util.Uncamel(si + "").ToLower();
    }

    // TALENTS

    talents = new Stat[Enum.GetValues(typeof(Talent)).Length];
    // Slot 0 stays null, which is why the naming loop and the save code start at 1.
    talents[(int)Talent.None] = null;
    talents[(int)Talent.Gastronomy] = gastronomy = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.BattleMagery] = battleMagery = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.DualWielding] = dualWielding = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.FirstAid] = firstAid = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.MagicPrecision] = magicPrecision = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.ShieldParry] = shieldParry = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.WeaponKnowledge] = weaponKnowledge = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.WeaponPrecision] = weaponPrecision = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.Commerce] = commerce = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.BeastMastery] = beastMastery = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.Dweomery] = dweomery = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.Wizardry] = wizardry = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.Courage] = courage = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.Fury] = fury = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.Mycology] = mycology = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.Literacy] = literacy = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    talents[(int)Talent.NightmareMode] = nightmareMode = new Stat(StatType.Talent,
            Convert.ToInt32(TalentLevel.None),
            Convert.ToInt32(TalentLevel.Expert));
    for (int ii = 1; ii < talents.Length; ii++)
    {
        Talent ti = (Talent)ii;
        if (talents[ii] != null)
            talents[ii].name = Util.Uncamel(ti + "");
    }
}

/// <summary>
/// Returns the talent list of the first class whose monsterType equals the original creature's
/// Label1, or an empty array when no class matches.
/// </summary>
public static Talent[] TalentsAvailable()
{
    foreach (ClassInfo classInfo in Dungeon.instance.classes)
        if (originalCreature.monsterType.Label1() == classInfo.monsterType)
            return classInfo.talentAvailable;
    return new Talent[0];
}

/// <summary>
/// Lists the skills from Skill.LifeSpells upward that hold at least one full level of exercise
/// (1200). The array grows by one element for each match.
/// </summary>
public static Skill[] SkillsUpgradeable()
{
    Skill[] upgradeable = new Skill[0];
    for (Skill ii = Skill.LifeSpells; (int)ii < skills.Length; ii++)
    {
        if (skills[(int)ii].exercise >= skillExerciseQuantum
            ) upgradeable = (Skill[])RuntimeServices.AddArrays(typeof(Skill),
                (System.Array)upgradeable,
                (System.Array)(new Skill[] { ii }));
    }
    return upgradeable;
}

/* increase exercise level from actions . . . use item */
public static void ExerciseSkill(ItemType it)
{
    // Skills with index 4 or lower earn 2 × required level − 1, with a minimum of 1; for example,
    // required level 3 gives 5, and level 0 gives −1, raised to 1. All other skills earn 1.
    int amount = 1;
    if ((int)it.skillRequired <= 4)
    {
        int i = (int)it.skillLevelRequired;
        amount = i * 2 - 1;
        if (amount < 1)
            amount = 1;
    }
    ExerciseSkill(it.skillRequired, amount);
}

/// <summary>
/// Scales the amount by skillRate at valueBase plus pending levels. For example, valueBase 2 with
/// 1300 exercise gives index 3 and rate 11, so an amount of 5 adds 55 points. Rate 0 at index 0 and
/// index 6 means no gain at either end.
/// </summary>
public static void ExerciseSkill(Skill s, int amount)
{
    Stat skill = skills[(int)s];
    int oldRate = skill.exercise / skillExerciseQuantum;
    GainSkill(s, amount * skillRate[(int)(skill.valueBase + oldRate)]);
}

/* increase skill level (because you read a spell skillbook) */
public static void GainRandomSkillLevel(float proportion)
{
    // Starts at a random index and wraps around, skipping skills with an empty Dungeon.skillLabel.
    // It gives proportion × 1200 points to the first skill below GrandMasterSkill; 0.5 gives 600.
    // Nothing happens if every labelled skill is capped.
    int i = creature.rnd.Next(skills.Length);
    for (int ii0 = 0; ii0 < skills.Length; ii0++)
    {
        int ii = (ii0 + i) % skills.Length;
        if (string.IsNullOrEmpty(Dungeon.skillLabel[ii]))
            continue;
        Stat s = skills[ii];
        if (s.valueBase < GrandMasterSkill)
        {
            GainSkill((Skill)ii, (int)(skillExerciseQuantum * proportion));
            break;
        }
    }
}

/// <summary>
/// Adds exercise, caps it so that valueBase plus pending levels doesn't exceed 6, then limits
/// paired skills. The check for a new level uses the counts taken before the caps.
/// </summary>
public static void GainSkill(Skill s, int amount)
{
    Stat skill = skills[(int)s];
    if (s == Skill.None || skill.valueBase >= GrandMasterSkill)
        return;
    int oldRate = skill.exercise / skillExerciseQuantum;
    skill.exercise = skill.exercise + amount;
    int newRate = skill.exercise / skillExerciseQuantum;
    // With valueBase 5 and exercise going to 2500, newRate is 2 and 5 + 2 > 6, so exercise is cut
    // to (6 − 5) × 1200 = 1200.
    if (skill.valueBase + newRate > GrandMasterSkill)
        skill.exercise = (int)((GrandMasterSkill - skill.valueBase) * skillExerciseQuantum);
    if ((int)s <= 4)
    {
        int i = (int)s;
        // For indexes 1 to 4, ((i − 1) ^ 1) + 1 pairs 1 with 2 and 3 with 4.
        int pairedSkillIndex = ((i - 1 ^ 1) + 1);
        Stat pairedSkill = skills[pairedSkillIndex];
        // The partner's base level limits this skill. With the partner at 4, the cap is 6 − 4 + 1
        // = 3, so valueBase 2 with 1500 exercise (2 + 1.25 = 3.25) is cut to 1200 exercise.
        float maxExpertiseForPairedSkill = GrandMasterSkill - pairedSkill.valueBase + 1;
        if (skill.valueBase + skill.exercise * 1.0f / skillExerciseQuantum > maxExpertiseForPairedSkill)
            skill.exercise = (int)((maxExpertiseForPairedSkill - skill.valueBase) * skillExerciseQuantum);
        // The partner is then held under 6.9 minus this skill's total level. With this skill at 2
        // + 1.0, the limit is 3.9, and a partner at 3 + 1.0 drops to 0.9 × 1200 = 1080 exercise,
        // never below 0.
        float maxExpertisePermitted = GrandMasterSkill - skill.valueBase + 0.9f - skill.exercise * 1.0f / skillExerciseQuantum;
        if (pairedSkill.valueBase + pairedSkill.exercise * 1.0f / skillExerciseQuantum > maxExpertisePermitted)
        {
            pairedSkill.exercise = (int)((maxExpertisePermitted - pairedSkill.valueBase) * skillExerciseQuantum);
            if (pairedSkill.exercise < 0)
                pairedSkill.exercise = 0;
        }
    }
    // Runs only when a whole new level has become pending, not on every gain.
    if (newRate > oldRate)
    {
        if (skillUpgradesAvailable != 0)
        {
            instance.DoSkillUp("You can upgrade your " + Dungeon.skillDescription[(int)s]);
        }
        else
            UI.DoQuickMessage("You feel more practiced with " + Dungeon.skillDescription[(int)s]);
    }

}

    /* figure out any bonuses from great/poor skills */

    public static float SkillCastChance(ItemType it) // skill.casting
    {
        // The chance starts at the skill value, is cut to ¾ while confused, then adjusted by INT:
        // 8 gives −5/6, 14 gives +0.1, and 16 gives +0.1 + 0.9 = +1.0.
        float chance = skills[(int)it.skillRequired].Value();
        // penalty for swirling head
        if (creature.confusion.On())
            chance *= 3.0f / 4.0f;
        // fallback position is WIS
        float WIS = creature.INT.Value();
        if (WIS < 10)
            chance -= (13 - WIS) / 6.0f;
        if (WIS > 13)
            chance += 0.1f;
        if (WIS > 14)
            chance += (WIS - 13) * 0.3f;
        /* and factors expected difficulty of the cast */
        int skillLevelRequired = (int)it.skillLevelRequired;
        float reduceCasting = skillLevelRequired;
        // Only metal equipment weight above 30 counts. It is scaled by the battle-magery
        // multiplier, and each 200 of it adds one to the required level.
        float heaviness = creature.WeightOfMetalEquipment() - 30;
        if (heaviness < 0)
            heaviness = 0;
        heaviness *= Dungeon.battleMagePenaltyMultiplier[(int)battleMagery.Value()];
        reduceCasting = skillLevelRequired + heaviness / 200;
        float ans = 1.0f;
        // At or above the required level the result is 1. Below it, the result is 0.5626 / (gap +
        // 0.75)²: a gap of 0.25 gives about 0.56, a gap of 1 about 0.18, and gaps above about 2.6
        // fall under 0.05 and are forced to 0.
        if (chance < reduceCasting)
        {
            ans = 0.5626f / (reduceCasting - chance + 0.75f) / (reduceCasting - chance + 0.75f);
        }
        if (ans < 0.05f)
            ans = 0;
        if (ans > 1)
            ans = 1;
        return ans;
    }

    /* what skill are you using? */
    public static string SkillLabel(ItemType it)
    {
        string label = skills[(int)it.skillRequired].name;
        return label;
    }

    /* calculate skill and dex modified to-hit bonus for THIS weapon */
    public static int SkillToHitWith(ItemType it)
    {
        // Items needing a level above 2 lose 3 more for each level short, after −4. Easier items
        // give a flat −4 when short, but Unskilled always uses the table. Confusion raises the
        // requirement by 2. For example, required 4 with level 5 while confused: 5 < 6, the level
        // drops to 4, the gap is 0, and the result is −4.
        Stat skill = skills[(int)it.skillRequired];
        int skillLevel = (int)skill.Value();
        int ans;
        if ((int)it.skillLevelRequired > 2)
        {
            if (skillLevel >= (int)it.skillLevelRequired + (creature.confusion.On() ? 2 : 0))
                ans = skillToHit[skillLevel];
            else
            {
                if (creature.confusion.On())
                    skillLevel--;
                int skillDifference = (int)it.skillLevelRequired - skillLevel;
                ans = -4 - skillDifference * 3;
            }
        }
        else if (skillLevel == (int)SkillLevel.Unskilled || skillLevel >= (int)it.skillLevelRequired + (creature.confusion.On() ? 2 : 0))
            ans = skillToHit[skillLevel];
        else
            ans = -4;
        return ans;
    }
    /// <summary>
    /// Confusion lowers the level by one, but not below 0. Level 0, or a level that meets the
    /// requirement, reads the table; any other level gets skillDamage[1], which is −2.
    /// </summary>
    public static int SkillDamageWith(ItemType it)
    {
        Stat skill = skills[(int)it.skillRequired];
        float skillLevel = skill.Value();
        if (creature.confusion.On() && skillLevel > 0)
            skillLevel -= 1;
        return (skillLevel == 0 || skillLevel >= (int)it.skillLevelRequired)
            ? skillDamage[(int)skillLevel] : skillDamage[1];
    }
    /// <summary>
    /// Returns 1 for anything that isn't a spellbook. Otherwise it follows the same rule as
    /// SkillDamageWith, falling back to skillSpellPower[1], which is 0.5.
    /// </summary>
    public static float SkillSpellPower(ItemType it)
    {
        if (it.category != ItemCategory.Spellbook)
            return 1;
        Stat skill = skills[(int)it.skillRequired];
        float skillLevel = skill.Value();
        if (creature.confusion.On() && skillLevel > 0)
            skillLevel -= 1;
        return (skillLevel == 0 || skillLevel >= (int)it.skillLevelRequired)
            ? skillSpellPower[(int)skillLevel] : skillSpellPower[1];
    }
    /// <summary>
    /// Gives the raw level with no confusion penalty, unlike the damage and spell-power methods.
    /// </summary>
    public static SkillLevel SkillWith(ItemType it)
    {
        Stat skill = skills[(int)it.skillRequired];
        int skillLevel = (int)skill.Value();
        return (SkillLevel)skillLevel;
    }

    public static SkillLevel SkillLevelOf(Skill s)
    {
        int skillLevel = (int)skills[(int)s].Value();
        return (SkillLevel)skillLevel;
    }

    /* timing of actions */

    /* how long things take */
    public static float quaffTime = 0.5f;
    public static float scrollReadTime = 0.5f;
    public static float eatTime = 1.0f;
    public static float dropTime = 0.5f;
    public static float maxFiringRange = 25.0f;
    public int greenBottlesDrunk;
    private bool occupied;

    /* save/load */
    public static void SerializeTo(TextTree t)
    {
        // Creatures and counters are written by key. Skills and talents are written into subtrees
        // keyed by their index as text, from 1 up, and null slots are skipped.
        t.Add("creature", creature);
        t.Add("originalCreature", originalCreature);

        t.Add("skillUpgradesAvailable", skillUpgradesAvailable);
        t.Add("talentUpgradesAvailable", talentUpgradesAvailable);

        t.Add("initScore", initScore);

        if (waz)
            t.Add("waz", waz);

        TextTree skls = t.Add("skills");
        for (int ii = 1; ii < skills.Length; ii++)
        {
            if (skills[ii] != null)
            {
                TextTree s = skls.Add(ii + "");
                skills[ii].SerializeTo(s);
            }
        }
        TextTree tals = t.Add("talents");
        for (int ii = 1; ii < Player.talents.Length; ii++)
        {
            if (Player.talents[ii] != null)
            {
                TextTree s = tals.Add(ii + "");
                if (Player.talents[ii] != null)
                    Player.talents[ii].SerializeTo(s);
            }
        }
    }

    /// <summary>
    /// Creatures are read back as integers and resolved through Dungeon.SavedCreature. The arrays
    /// are then rebuilt from originalCreature, so this must run before DeserializeLateFrom writes
    /// saved values into them.
    /// </summary>
    public static void DeserializeEarlyFrom(TextTree t)
    {
        creature = Dungeon.SavedCreature(t.GetInt("creature"));
        originalCreature = Dungeon.SavedCreature(t.GetInt("originalCreature"));

        initScore = t.GetInt("initScore");

        Player.InitSkillsAndTalents();
    }

    public static void DeserializeLateFrom(TextTree t)
    {
        skillUpgradesAvailable = t.GetInt("skillUpgradesAvailable");
        talentUpgradesAvailable = t.GetInt("talentUpgradesAvailable");

        if (t.Subtree("waz") != null)
            waz = t.GetCreature("waz");
        else
            waz = null;

        // A skill or talent with no saved subtree keeps the fresh default from
        // InitSkillsAndTalents.
        TextTree skls = t.Subtree("skills");
        for (int ii = 1; ii < skills.Length; ii++)
        {
            if (skills[ii] != null)
            {
                TextTree s = skls.Subtree(ii + "");
                if (s != null)
                    skills[ii].Deserialize(s);
            }
        }
        TextTree tals = t.Subtree("talents");
        for (int ii = 1; ii < talents.Length; ii++)
        {
            if (talents[ii] != null)
            {
                TextTree s = tals.Subtree(ii + "");
                if (s != null)
                    talents[ii].Deserialize(s);
            }
        }

        // The loaded creature is taken off its map cell, turned into the player, and has its room
        // looked up from its position.
        Dungeon.instance.RemoveCreatureAt(creature.transform.position, creature);
        Dungeon.TurnCreatureIntoPlayer(creature);
        creature.currentRoom = Dungeon.instance.RoomAt(creature.transform.position);
        //original may be dead so only turn it into player if different, but remove it from the map
        if (originalCreature != creature)
        {
            Dungeon.instance.RemoveCreatureAt(originalCreature.transform.position, originalCreature);
            Dungeon.TurnCreatureIntoPlayer(originalCreature);
            originalCreature.currentRoom = Dungeon.instance.RoomAt(originalCreature.transform.position);
            // The original body is registered like the player, but it stays hidden while another
            // creature is being controlled.
            originalCreature.gameObject.SetActive(false);
        }

        // Weight is recalculated after everything else has been restored.
        instance.InitLoadedPlayer();
        creature.inventory.RecalculateWeight();
    }

    /* record initial score (from creation process) */
    [NonSerialized]
    static int initScore = 0;
    /* when starting depending on how strong we are */
    public static int score = 0;
    public static string scoreText;
    /// <summary>
    /// Reset in Awake along with the other per-game statics.
    /// </summary>
    public static bool gameOver = false;

    /* choose a character when starting */
    private void StartCreateCharacter()
    {
        // The coroutine has to run on the scene instance, which is why the static
        // DoCreateCharacter goes through instance. Awake must have run first.
        StartCoroutine_Auto(CreateCharacter());
    }

    public static void DoCreateCharacter()
    {
        instance.StartCreateCharacter();
    }

    /// <summary>
    /// Static fields keep their values across scene loads, so Awake clears the per-game ones before
    /// a new run begins.
    /// </summary>
    public virtual void Awake()
    {
        Player.instance = this;
        // The main camera's SmoothMover, or null if the camera has none.
        smoother = (SmoothMover)Camera.main.GetComponent(typeof(SmoothMover)) as SmoothMover;

        Player.creature = null; // forget about any previous creature
        Player.gameOver = false;
        Player.freezeCamera = false;
        Player.skillUpgradesAvailable = 0;
        Player.talentUpgradesAvailable = 0;
        originalCreature = null;

        transform.position = Vector3.zero; // this appears to be the camera follow position, even though we're also smoothing the camera
    }

    /// <summary>
    /// Waits for the role chooser, then fully identifies the starting items. Only uncursed items
    /// have their BUC status hidden again, so blessed or cursed starting items still show it. It
    /// then levels up silently to StartRoom.playerLevel, records the baseline score, finishes setup
    /// and shows the intro.
    /// </summary>
    IEnumerator CreateCharacter()
    {
        yield return StartCoroutine_Auto(UI.ChooseCharacterRole());
        if (!creature)
            yield break;

        originalCreature = Player.creature;

        Player.InitSkillsAndTalents();

        /* identify and uncurse starting items */
        Inventory inv = Player.creature.inventory;
        foreach (Item it in inv.items)
        {
            it.IdentifyFullySilently();
            if(it.buc == BUC.Uncursed)
                it.bucKnown = false;
        }
        Player.creature.SetXPLevel(1);

        /* make the player have the start-level (stats bonus, etc.) */
        UI.PushSilence();
        // The PushSilence and PopSilence calls around this loop must stay paired, so the level-up
        // messages are hidden only here.
        while (Player.creature.xpLevel < StartRoom.playerLevel)
            Player.creature.GainLevel();
        UI.PopSilence();

        // initScore is set to 0 before CalculateScore and then to its result, so the starting
        // character's score becomes the stored baseline.
        Player.initScore = 0;
        CalculateScore();
        Player.initScore = Player.score;

        InitLoadedPlayer();

        yield return UI.DoModalMessage("Hail, " + Player.creature.characterName + "!", IntroMessage());

        if (!UI.mobile)
            UI.GiveTutorial("movement", "Click somewhere, or use W, A, S, and D to move around. Click me!");
    }

    /// <summary>
    /// Shared by new games and loads. It enters the current room, sets debug mode for admins,
    /// starts dungeon services, and syncs lastLateUpdateTime to the creature's clock. For
    /// non-admins, wizardMode is left as it was.
    /// </summary>
    public virtual void InitLoadedPlayer()
    {
        creature.CurrentRoom().PlayerEnter();
        UI.RedrawPlayerPortrait();
        /* wizard mode for admins */
        if (UI.IsAdmin())
        {
            if (Dungeon.forceLoadPlayerAlive)
                Player.wizardMode = true;
            else
                Player.wizardMode = creature.characterName.StartsWith("Waz the Cheater");
        }
        creature.PrewarmAnimations();
        UI.gameStarted = true;
        Dungeon.instance.StartInsurance();
        Dungeon.instance.InitAfterPlayerCreated();
        lastLateUpdateTime = (float)creature.time;
        StartCoroutine_Auto(UI.instance.CheckGameSharing());
    }

    /* change section */

    public static void OnChangeSection()
    {
        // check which depth section player just in
        int currentTier;
        // Integer division groups depths 0–2 as tier 0, 3–5 as tier 1, and so on. Tier 4 and tiers
        // above 5 give no tutorial.
        currentTier = creature.CurrentRoom().depth / 3;
        UI.ConfirmTutorial("deeper");
        if (currentTier < 2)
            UI.GiveTutorial("deeper", "Deeper down, the creatures are deadlier. Eventually you will be dead too.");
        else if (currentTier == 2)
            UI.GiveTutorial("map", "In the More section of your Character Sheet, there is a map.");
        else if (currentTier == 3)
            UI.GiveTutorial("holdshift", (UI.mobile ? "Hold down on a destination" : "Hold Shift") + " to speed up the action... but be careful, patience is a lifesaver.");
        else if (currentTier == 5)
            UI.GiveTutorial("lootprotect", "Wandering creatures will steal any loot you leave behind, so be sure to secure it in a chest.");
        // Content prewarming starts from tier 2.
        if (currentTier > 1)
            Dungeon.instance.StartPrewarmContent(creature.CurrentRoom());
        // A player who is not logged in and reaches tier 3 has the creature moved to a fixed
        // height, is interrupted, and gets the pay prompt. All other players get an insurance save
        // soon.
        if (!UI.LoggedIn() && currentTier >= demoEndDepth / 3)
        {
            float maxHeightWhenDemo = -80.076515f;
            Vector3 position = creature.transform.position;
            position.y = maxHeightWhenDemo; creature.transform.position = position;
            Player.Interrupt();
            UI.PayToProceed();
        }
        else
            Dungeon.instance.StartSaveSoonForInsurance();
    }

    /* what to do when some key is pressed */

    public static bool IsResting() { return instance.resting; }

    // Debug (wizard) mode: an admin's "Waz the Cheater" game, or switched on by the debug popup.
    public static bool InDebugMode() { return wizardMode || (instance && instance.forceWizardMode); }

    // A dungeon is being generated or loaded.
    public static bool dungeonChanging { get { return UI.mode == UIMode.Generating || UI.mode == UIMode.Loading; } }

    // The player escaped with the Amulet of Zaw (WinDialog).
    public static bool Won() { return instance && instance.escapedWithAmulet; }

    /// <summary>
    /// Same as Interrupt with an empty cause.
    /// </summary>
    public static void Interrupt() { Interrupt(""); }

    /// <summary>
    /// Does nothing when no Player object exists.
    /// </summary>
    public static void Interrupt(string cause)
    {
        if (instance)
            instance.DoInterrupt(cause);
    }

    /// <summary>
    /// Clears every kind of ongoing action: resting, the current occupation and the travel flag.
    /// </summary>
    public virtual void DoInterrupt(string cause)
    {
        if (resting)
            StartCoroutine_Auto(StopResting());
        if (occupation != null)
        {
            occupation.Interrupt(cause);
            StopOccupation();
        }
        going = false;
    }

    /// <summary>
    /// StopCoroutine with a string only stops coroutines that were started by that name. The UI
    /// mode stays unchanged until the rest input is no longer held.
    /// </summary>
    public virtual IEnumerator StopResting()
    {
        StopCoroutine("RestTime");
        resting = false;
        while (UI.input.rest.Pressed())
            yield return null;
        UI.mode = UIMode.None;
    }

    public virtual string IntroMessage()
    {
        return CharacterMessage(introText.text);
    }

    public virtual string WinMessage()
    {
        return CharacterMessage(winText.text);
    }

    /// <summary>
    /// Order matters. The class tag goes first, then the name, sex and alignment tags, then
    /// leftover tags are removed, quest tags are resolved, lines are joined and {BR} is expanded.
    /// For example, for a female, "{MALE he}{FEMALE she}" becomes "{MALE he}she", and re_Untaken
    /// then leaves "she".
    /// </summary>
    public static string CharacterMessage(string r)
    {
        r = re_CR.Replace(r, "");
        // Built on each call from the creature's Label1 with spaces removed. A matching tag
        // becomes its text plus a trailing space.
        Regex re_SpecificUntaken = new Regex(@"{[a-z|]*" + creature.monsterType.Label1().Replace(" ", "") + @"(?:|[^ ]*) (.*?)}\n?", RegexOptions.Singleline);
        r = re_SpecificUntaken.Replace(r, "$1 ");
        r = re_NAME.Replace(r, creature.characterName);
        // Any sex other than Male takes the FEMALE text.
        if (creature.sex == Sex.Male)
            r = re_MALE.Replace(r, "$1");
        else
            r = re_FEMALE.Replace(r, "$1");
        if (creature.alignment == Alignment.LawfulGood)
            r = re_LG.Replace(r, "$1");
        else if (creature.alignment == Alignment.ChaoticGood)
            r = re_CG.Replace(r, "$1");
        else if (creature.alignment == Alignment.Neutral)
            r = re_N.Replace(r, "$1");
        else if (creature.alignment == Alignment.LawfulEvil)
            r = re_LE.Replace(r, "$1");
        else if (creature.alignment == Alignment.ChaoticEvil)
            r = re_CE.Replace(r, "$1");
        r = re_Untaken.Replace(r, "");
        r = re_QUEST1.Replace(r, "$1");
        r = re_QUESTX.Replace(r, "");
        r = re_Whitespace.Replace(r, "$1 $2");
        r = re_BR.Replace(r, "\n");
        return r;
    }

    /* abilities */

    public static bool ItemIsUnidentified(Item it)
    {
        // True when any of type, BUC or enchantment is unknown.
        bool unid = !it.type.identified;
        if (!unid)
            unid = !it.bucKnown;
        if (!unid)
            unid = !it.enchantmentKnown;
        return unid;
    }

    public static bool ItemIsIdentified(Item it)
    {
        // True when any of the three is known, so an item with a known type but unknown BUC counts
        // as both identified and unidentified.
        bool idd = it.type.identified;
        if (!idd)
            idd = it.bucKnown;
        if (!idd)
            idd = it.enchantmentKnown;
        return idd;
    }

    /// <summary>
    /// Returns false for an empty action list.
    /// </summary>
    public static bool ItemHasAction(Item it, string[] actions)
    {
        foreach (string action in actions)
            if (it.IsValidInventoryAction(action))
                return true;
        return false;
    }

    /// <summary>
    /// Only non-projectile weapons qualify.
    /// </summary>
    public static bool ItemCanForce(Item it)
    {
        return it.type.category == ItemCategory.Weapon && !it.IsProjectile();
    }

    /// <summary>
    /// Weapons, coins, scrolls and potions qualify.
    /// </summary>
    public virtual bool ItemIsDippable(Item it)
    {
        bool d = it.type.category == ItemCategory.Weapon;
        if (!d)
            d = it.type.category == ItemCategory.Coin;
        if (!d)
            d = it.type.category == ItemCategory.Scroll;
        if (!d)
            d = it.type.category == ItemCategory.Potion;
        return d;
    }

    public static bool ItemIsNonBlankScroll(Item it)
    {
        bool s = it.type.category == ItemCategory.Scroll;
        // Tests the type's identified name, whether or not the player knows it.
        if (s)
            s = it.type.identifiedName != "blank paper";
        return s;
    }

    public static bool ItemIsBlank(Item it)
    {
        bool s = it.type.category == ItemCategory.Scroll;
        if (s)
            s = it.type.identifiedName == "blank paper";
        return s;
    }

    /// <summary>
    /// The bounds start as an empty range, so the first min or max comparison takes any real value.
    /// </summary>
    static float threatXmin = float.PositiveInfinity;
    static float threatXmax = float.NegativeInfinity;
    static float threatYmin = float.PositiveInfinity;
    static float threatYmax = float.NegativeInfinity;
    public static ItemType wineCellarKey;
    static float oldThreat = 0.0f;
    static float threat = 0.0f;
    static Rect threatRect;
    [NonSerialized]
    static Room lastAntiMagicFieldMessageRoom;
    public Vector3 mobileLookOffset;
    public Vector3 mobileLookOffsetPerZoom;
    public Vector2 extraZoomFactor = new Vector2(15, 9);
    bool attackCommanded;

    [NonSerialized]
    public static Vector3 lastPickUpPosition;
    /// <summary>
    /// Read by Won().
    /// </summary>
    [NonSerialized]
    public bool escapedWithAmulet;
    [NonSerialized]
    public bool gaveUp;

    /// <summary>
    /// Set to the creature's time in InitLoadedPlayer.
    /// </summary>
    private float lastLateUpdateTime;
}

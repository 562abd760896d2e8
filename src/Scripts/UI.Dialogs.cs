/*
 * Draws the game's modal panels and sets up its message, dialog and chooser prompts. The skill
 * upgrade panel lets pending upgrade points be assigned and then committed to the player's skills.
 * The stat table and character sheet show a creature's stats, and the remaining methods handle
 * messages, dialogs, location/target/direction choosers and inventory pickers. Messages and
 * dialogs are set up by writing shared static state (mode, messageTitle, messageText,
 * messageAnswers, chosenLocation, the inventory settings) rather than by drawing, and a message
 * that arrives while mode is not None is queued instead of shown. Each DoModal… method sets that
 * state first and then starts WaitForDialogReply, a coroutine that ends once mode is back to None,
 * so callers can yield on it until the player answers. Quick messages sit in a time-ordered array
 * trimmed of expired entries, and shown messages also go into a bounded history queue.
 */
using System;
using System.Collections;
using UnityEngine;
using CompilerGenerated;
using Boo.Lang.Runtime;

public partial class UI : MonoBehaviour
{
    /// <summary>
    /// Draws the skill upgrade frame and returns true only when its close cross is clicked. Pending
    /// choices live in skillUpgradePoints, one count per skill index, and Player.skills is
    /// untouched until Confirm. skillsUpgradable only changes the wording of the Confirm button and
    /// of the hint label.
    /// </summary>
    bool SkillUpgradePanel(bool skillsUpgradable)
    {
        // Index 0 is skipped here and in the drawing loop, so only skills from index 1 count
        // toward the pending total that is compared with Player.skillUpgradesAvailable.
        int skillUpgradePointsTotal = 0;
        for (int i = 1; i < Player.skills.Length; i++)
            skillUpgradePointsTotal += skillUpgradePoints[i];

        bool skillsBlocked = false;

        GUI.color = popupColor;
        float popupAlpha = 0.7f;
        // Keeps popupColor's RGB but forces 70% opacity for the frame background; GUI.color is
        // reset to white right after BeginVertical so the contents draw untinted.
        Color popupTint = GUI.color; popupTint.a = popupAlpha; GUI.color = popupTint;

        GUILayout.BeginVertical(statsFrameStyle);
        GUI.color = Color.white;

        // Each bar spans five skill levels: a skill value of 5 fills it, and the tick loop below
        // draws four dividers between the segments.
        float segmentCount = 5;
        GUILayout.Label("Spell Skills", labelCenterStyle);
        // Indices 1 to 4 are spell schools drawn as opposed pairs (1 with 2, 3 with 4) sharing one
        // bar. The body advances skillIndex a second time for each pair, so with no hidden spell
        // skill the loop visits 1, 3, 5, 6 and so on, and everything from 5 on gets its own weapon
        // bar.
        for (int skillIndex = 1; skillIndex < Player.skills.Length; skillIndex++)
        {
            Stat stat = Player.skills[skillIndex];

            if (stat.name [0] == '_')
                continue; //skip skills with a leading underscore in their names i.e. hidden skills

            Rect barRect = GUILayoutUtility.GetRect(1, skillStyle.fixedHeight, skillStyle);

            // The shown value is the level minus one plus progress toward the next level, at 1200
            // exercise per level; e.g. valueBase 3 with exercise 600 gives 2.5, which fills half
            // of the bar.
            float skillValue = stat.valueBase - 1 + stat.exercise * 1f / 1200;
            float oppoSkillValue = 0f;

            Rect rect1 = barRect;
            rect1.width = skillIndex > 4 ? skillWeaponLabelWidth : skillSpell1LabelWidth;
            
            // The left label's width and margin are cut from the bar, and for spell pairs the
            // right label's width is cut from its far end below, so barRect is left as the
            // drawable track only.
            barRect.xMin += rect1.width + skillLabel1Margin;

            String label1Text = Dungeon.skillLabel[skillIndex];
            //Label = skill is upgradable
            bool label2Upgradable = false;

            if (skillIndex <=4)
            {
                Stat oppoStat = Player.skills[skillIndex + 1];
                oppoSkillValue = oppoStat.valueBase - 1 + oppoStat.exercise * 1f / 1200;
                barRect.xMax -= skillSpell2LabelWidth + skillLabel2Margin;
                // A point is offered while the exercise left after already pending points (1200
                // each) still holds a full 1200; e.g. exercise 2500 with one point pending leaves
                // 1300, so one more point may be added.
                label2Upgradable = oppoStat.exercise - skillUpgradePoints[skillIndex + 1] * 1200 >= 1200;
            }

            Rect plusRect1 = new Rect();
            Rect plusRect2 = new Rect();
            bool plusNeeded1 = false;
            bool plusNeeded2 = false;
                
            bool label1Upgradable = stat.exercise - skillUpgradePoints[skillIndex] * 1200 >= 1200;
            // Once pending points reach the available count, neither skill of this row may take
            // more.
            if (skillUpgradePointsTotal >= Player.skillUpgradesAvailable)
                label1Upgradable = label2Upgradable = false;

            // skillsBlocked ends true if any visible skill could still take a point, which makes
            // the Confirm button show the "Confirm n of m" count.
            skillsBlocked |= label1Upgradable || label2Upgradable;

            // A valueBase of 0 means the skill can't be used. Weapon skills say so, and spell
            // skills get no label or bar, though the opposite school of the pair is still handled
            // below.
            if (stat.valueBase == 0)
            {
                if (skillIndex > 4)
                    GUI.Label(barRect, label1Text + " - forbidden", labelSmallStyle);
            }
            else
            {
                // Clicking the skill's name counts the same as clicking its bar.
                bool label1Clicked = input.Button(rect1, label1Text, labelSmallRightStyle);

                if (skillIndex < 4)
                {
                    Rect rect3 = barRect;
                    // The opposite school's click area starts between the two values' ends: with
                    // both values at 1 it begins at (1 + 5 - 1) / 2 / 5, half the track, and a
                    // click right of it adds a point to skill skillIndex + 1.
                    rect3.xMin += barRect.width * (skillValue + segmentCount - oppoSkillValue) / 2 / segmentCount;
                    // The click only counts, and the tutorial only appears, when the opposite
                    // school may take a point.
                    if (GUI.Button(rect3, String.Empty, skin.label) && label2Upgradable)
                    {
                        GiveTutorial("schoolchoice", "A spell school will negate its opposite at high skill. I suggest you go for Life. Death didn't work so well for me.");
                        skillUpgradePoints[skillIndex + 1] += 1;
                    }
                }

                // A press on the track or the left label adds a point to this skill when
                // label1Upgradable allows it.
                if (GUI.Button(barRect, String.Empty, skillStyle) || label1Clicked)
                    if (label1Upgradable)
                        skillUpgradePoints[skillIndex] += 1;

                // The bar is drawn in two layers. The exercise bar shows progress including
                // partial levels. The committed bar, sized from valueBase - 1 plus pending points,
                // goes over it only when that total is above 1, i.e. when it would have any width.
                if (skillValue > 0.01f)
                {
                    Rect opeRect = barRect;
                    opeRect.width = opeRect.width * (skillValue / segmentCount);
                  
                    GUI.color = skillBarExerciseColor;
                    GUI.Box(opeRect, String.Empty, skillBarStyle);
                    opeRect.width = barRect.width * (stat.valueBase - 1 + skillUpgradePoints[skillIndex]) / segmentCount;

                    if (stat.valueBase + skillUpgradePoints[skillIndex] > 1)
                    {
                        GUI.color = (skillIndex <= 4 ? skillBarSpell1Color : skillBarColor);  //spell1 constant or normal
                        GUI.Box(opeRect, String.Empty, skillBarStyle);
                    }
                    GUI.color = Color.white;
                    if (label1Upgradable)
                    {
                        // The plus marker is centred on the committed bar's right end, then moved
                        // a quarter segment right, into the next level's segment.
                        plusRect1 = opeRect;
                        plusRect1.xMin = plusRect1.xMax - skillPlusStyle.fixedWidth / 2;
                        plusRect1.width = skillPlusStyle.fixedWidth;
                        plusRect1.x += 0.25f * barRect.width / segmentCount;
                        plusNeeded1 = true;
                    }
                }
            }
            if (skillIndex <= 4)
            {
                // Switches to the opposite school of the pair; the for loop's own increment then
                // moves past it to the next row.
                skillIndex++;
                stat = Player.skills[skillIndex];
                skillValue = oppoSkillValue;
                rect1.x = barRect.xMax + skillLabel2Margin;
                rect1.width = skillSpell2LabelWidth;
                // The opposite school's label is shown only once its level plus pending points is
                // above zero.
                if (stat.valueBase + skillUpgradePoints[skillIndex] > 0)
                    if (input.Button(rect1, Dungeon.skillLabel[skillIndex], labelSmallStyle) && label2Upgradable)
                        skillUpgradePoints[skillIndex] += 1;


                if (skillValue > 0.01f)
                {
                    Rect opeRect = barRect;
                    // Opposite-school bars grow leftward from the track's right edge, so xMin is
                    // pulled in by the value's share of the track instead of setting a width.
                    opeRect.xMin = opeRect.xMax - barRect.width * skillValue / segmentCount;
                    GUI.color = skillBarExerciseColor;
                    GUI.Box(opeRect, String.Empty, skillBarStyle);
                    opeRect.xMin = barRect.xMax - barRect.width * (stat.valueBase + skillUpgradePoints[skillIndex] - 1) / segmentCount;
                    if (stat.valueBase + skillUpgradePoints[skillIndex] > 1)
                    {
                        GUI.color = skillBarSpell2Color;
                        GUI.Box(opeRect, String.Empty, skillBarStyle);
                    }
                    if (label2Upgradable)
                    {
                        // Its plus marker is centred on the committed bar's left end and moved a
                        // quarter segment further left.
                        plusRect2 = opeRect;
                        plusRect2.xMin = plusRect2.xMin - skillPlusStyle.fixedWidth / 2;
                        plusRect2.width = skillPlusStyle.fixedWidth;
                        plusRect2.x -= 0.25f * barRect.width / segmentCount;
                        plusNeeded2 = true;
                    }
                    GUI.color = Color.white;
                }

                // After the second pair the index is 4, so the weapon heading comes just before
                // the first weapon row.
                if (skillIndex == 4)
                    GUILayout.Label("Weapon Skills", labelCenterStyle);
            }
            
            // Four dividers at 1/5 to 4/5 of the track, each centred on its boundary.
            for (int penpoPoint = 1; penpoPoint < segmentCount; penpoPoint++)
                GUI.Box(new Rect(barRect.x + penpoPoint * barRect.width / segmentCount - skillTickStyle.fixedWidth / 2, barRect.y, skillTickStyle.fixedWidth, barRect.height), String.Empty, skillTickStyle);

            if (plusNeeded1 || plusNeeded2)
            {
                // Plus markers are drawn last, so they sit over the bars and ticks, in the pulsing
                // colour.
                GUI.color = PulseColor();
                if (plusNeeded1)
                    GUI.Box(plusRect1, String.Empty, skillPlusStyle);
                if (plusNeeded2)
                    GUI.Box(plusRect2, String.Empty, skillPlusStyle);
                GUI.color = Color.white;
            }
        }

        // Cancel and Confirm appear only while points are pending. With upgrades available but
        // none pending, the hint depends on skillsUpgradable. With neither, the next level is
        // named.
        if (Player.skillUpgradesAvailable != 0 || skillUpgradePointsTotal > 0)
            if (skillUpgradePointsTotal != 0)
            {
                GUILayout.BeginHorizontal();

                if (input.Button("Cancel"))
                {
                    showPlayerUpgrades = UpgradePanel.None;
                    Sound.UIcancel.PlayUI();
                    // Cancel clears every pending point, index 0 included, and closes the panel
                    // without changing any skill.
                    for (int i = 0; i < Player.skills.Length; i++)
                        skillUpgradePoints[i] = 0;
                }

                // With skillsUpgradable and a point still assignable, the label reads e.g.
                // "Confirm 2 of 3".
                if (input.Button((skillsUpgradable && skillsBlocked) ?
                            "Confirm " + skillUpgradePointsTotal + " of " + Player.skillUpgradesAvailable :
                            "Confirm"
                    ))
                {
                    showPlayerUpgrades = UpgradePanel.None;
                    SkipTutorial("skillsselect");
                    Sound.UIconfirm.PlayUI();
                    // Each pending point raises valueBase by one, uses one available upgrade and
                    // removes 1200 exercise; valueBest follows valueBase upward, so it keeps the
                    // highest level reached.
                    for (int i = 0; i < Player.skills.Length; i++)
                    {
                        if (skillUpgradePoints[i] != 0)
                        {
                            Player.skillUpgradesAvailable -= skillUpgradePoints[i];
                            Player.skills[i].valueBase += skillUpgradePoints[i];
                            Player.skills[i].exercise -= skillUpgradePoints[i] * 1200;
                            if (Player.skills[i].valueBase > Player.skills[i].valueBest)
                                Player.skills[i].valueBest = Player.skills[i].valueBase;
                        }
                    }
                    // All pending choices are dropped at once after being applied.
                    skillUpgradePoints = null;
                }
                GUILayout.EndHorizontal();
            }
            else if (skillsUpgradable)
                GUILayout.Label(Util.PluralNumber(Player.skillUpgradesAvailable, "upgrade") + " available", labelCenterStyle);
            else
                GUILayout.Label("use items to exercise your skills", labelCenterStyle);
        else
            GUILayout.Label("next upgrade at level " + (Player.creature.xpLevel + 1), labelCenterStyle);

        GUILayout.Space(2);
        GUILayout.EndVertical();

        // GetLastRect gives the frame just closed. A 30x30 square is taken from its top-right
        // corner and moved 12 right and 15 up, so the close cross straddles the frame's corner.
        Rect backRect = GUILayoutUtility.GetLastRect();
        backRect.xMin = backRect.xMax - 30;
        backRect.yMax = backRect.yMin + 30;
        backRect.x += 12;
        backRect.y -= 15;

        return GUI.Button(backRect, crossOutIcon, toolButtonStyle);
    }

    /// <summary>
    /// Lays out a stat table column by column, each column a vertical group walking the stats
    /// array. Rows across columns line up only because each cell of a row uses the same
    /// heightOptions. The array must be null-terminated: the row loop and the spacing test both
    /// stop at the first null entry.
    /// </summary>
    public static void DoStatsText (StatTextMode mode, Stat[] stats, GUIStyle leftStyle, GUIStyle centerStyle, GUIStyle rightStyle, int spacing)
    {
        int[] columns = null; //this array determines the layout of the columns
        GUILayoutOption[] heightOptions = new GUILayoutOption[0];
        GUIStyle minimalButton = GUIStyle.none;

        // Column codes: 0 short type name, 1 full name, 2 whole part of the value, 3 fractional
        // suffix, 4 minus and plus buttons. Only WithShortNames shows column 0; WithoutShortNames
        // shows neither 0 nor 4; any other mode is an edit mode with column 4.
        if (mode == StatTextMode.WithShortNames)
            columns = new int[] { 0, 1, 2, 3 };
        else if (mode == StatTextMode.WithoutShortNames)
            columns = new int[] { 1, 2, 3 };
        else
        {
            columns = new int[] { 1, 2, 3, 4 }; 
            minimalButton = new GUIStyle("StatButton"); //pre-measure the size of a plus/minus button
            // Edit rows are as tall as a stat button plus the focus frame's vertical padding and
            // top margin, so text cells match the button rows.
            heightOptions = new GUILayoutOption[] { GUILayout.Height(minimalButton.fixedHeight + new GUIStyle("FocusOff").padding.vertical + new GUIStyle("FocusOff").margin.top) };
        }

        // The whole-value column adds a fixed width of 30 to the row height option.
        GUILayoutOption[] extraWidthOptions = (GUILayoutOption[])RuntimeServices.AddArrays(typeof(GUILayoutOption), heightOptions, new GUILayoutOption[] { GUILayout.Width(30) });
        // The stepped horizontal axis is read only on Repaint events and is 0 for all others, so
        // one step acts in one event per frame instead of in every layout and input pass.
        int axisH = Event.current.type != EventType.Repaint ? 0 : input.GetAxisHStepped();

        for (int columnIndex = 0; columns.Length > columnIndex; columnIndex++)
        {
            GUILayout.BeginVertical();
            for (int statIndex = 0; stats[statIndex] != null; statIndex++)
            {
                StatType type = stats[statIndex].type;
                int column = columns[columnIndex];
                if (column == 0)
                    GUILayout.Label(type != StatType.None ? ((object)type).ToString() : string.Empty, centerStyle, heightOptions);
                else if (column == 1)
                    GUILayout.Label((mode == StatTextMode.WithShortNames && type != StatType.None ? " -  " : String.Empty) + Capitalize(stats[statIndex].name), leftStyle, heightOptions);
                else if (column == 2 || column == 3)
                {
                    float value = stats[statIndex].Value();
                    int whole = Mathf.FloorToInt(value);
                    // The fraction is the first two decimals, 0 to 99; e.g. 18.5 gives whole 18
                    // and fraction 50.
                    int fraction = Mathf.FloorToInt((value - whole) * 100);
                    if (columns[columnIndex] == 2)
                        GUILayout.Label("   " + whole, rightStyle, extraWidthOptions);
                    else if (whole == stats[statIndex].Value() || whole != 18)
                        GUILayout.Label("  ", leftStyle, heightOptions);
                    else if (fraction == 99)
                        GUILayout.Label("/**", leftStyle, heightOptions);
                    else if (fraction <= 8)
                        GUILayout.Label("/0" + (fraction + 1), leftStyle, heightOptions);
                    else
                        GUILayout.Label("/" + (fraction + 1), leftStyle, heightOptions);
                }
                else if (column == 4)
                {
                    // The focused row also follows the axis. Minus is enabled only above valueMin,
                    // plus only below valueMax and never in EditNoInc. The axis path checks
                    // GUI.enabled itself, so it obeys the same limits as the buttons.
                    bool isLogicalPoint = input.FocusLogicalPoint();
                    GUILayout.BeginHorizontal((GUIStyle)(isLogicalPoint ? "FocusOn" : "FocusOff"), heightOptions);
                    GUI.enabled = stats[statIndex].valueBase > stats[statIndex].valueMin;
                    if (GUILayout.Button(instance.minusIcon, minimalButton) || isLogicalPoint && GUI.enabled && axisH < 0)
                        stats[statIndex].valueBase = stats[statIndex].valueBase - 1;
                    GUI.enabled = true;
                    GUI.enabled = mode != StatTextMode.EditNoInc ? stats[statIndex].valueBase < stats[statIndex].valueMax : false;
                    if (GUILayout.Button(instance.plusIcon, minimalButton) || isLogicalPoint && GUI.enabled && axisH > 0)
                        stats[statIndex].valueBase = stats[statIndex].valueBase + 1;
                    GUI.enabled = true;
                    GUILayout.EndHorizontal();
                }

                // Spacing goes only between rows. This reads the next slot, so the terminating
                // null must be there.
                if (stats[statIndex + 1] != null)
                    GUILayout.Space(spacing);
            }
            GUILayout.EndVertical();
        }
    }

    /// <summary>
    /// Shows a creature's header, its stat table with short names and a line with armour and XP.
    /// The player gets the character name and level label on separate lines; any other creature
    /// gets one capitalised level label. On mobile, negative spaces pull the sections closer.
    /// </summary>
    public virtual void DoCharacterSheet(Creature creature)
    {
        Stat[] stats = creature.stats;

        if (mobile)
            GUILayout.Space(-4);

        if (creature == Player.creature)
        {
            GUILayout.Label(creature.characterName, labelBigCenterStyle);
            if (mobile)
                GUILayout.Space(-6);

            GUILayout.Label(creature.LabelWithLevel(), labelCenterStyle);
            if (mobile)
                GUILayout.Space(-6);
        }
        else
            GUILayout.Label(Capitalize(creature.LabelWithLevel()), labelBigCenterStyle);
        
        GUI.color = popupColor;
            
        float popupAlpha = 0.7f; Color popupTint = GUI.color; popupTint.a = popupAlpha; GUI.color = popupTint;

        GUILayout.BeginHorizontal(statsFrameStyle);
        GUI.color = Color.white;

        GUILayout.FlexibleSpace();

        DoStatsText(StatTextMode.WithShortNames, stats, skin.label, labelCenterStyle, labelRightStyle, !mobile ? 0 : -8);
        
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        if (mobile)
            GUILayout.Space(-9);

        GUILayout.BeginHorizontal();

        GUILayout.FlexibleSpace();
        GUILayout.Label("Armour :", labelRightStyle);
        // Armour shows three less than armour.Value(), then +protection when total protection is
        // positive; e.g. value 5 with protection 2 shows "2+2".
        string label = (creature.armour.Value() - 3).ToString();
        int protection = creature.protection.Total_Protection();
        if (protection > 0)
            label += "+" + creature.protection.Total_Protection();

        GUILayout.Label(label); //removing +3 as it can be calculated from skill, maybe include a new "light" category if needed.
        GUILayout.FlexibleSpace();
        GUILayout.Label("XP :", labelRightStyle);
        // XP is shown against the threshold in Creature.nextLevelXP at the current xpLevel index.
        GUILayout.Label(((object)creature.xp) + "/" + ((object)Creature.nextLevelXP[creature.xpLevel]));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        if (mobile)
            GUILayout.Space(-3);
    }

    /// <summary>
    /// Shows a message with no creature attached.
    /// </summary>
    public static void DoMessage (string title, string message)
    {
        DoMessage(title, message, (Creature)null);
    }

    /// <summary>
    /// Shows a message with a single OK answer.
    /// </summary>
    public static void DoMessage (string title, string message, Creature creature)
    {
        DoMessage(title, message, creature, new String[] { "OK" });
    }

    /// <summary>
    /// Returns a coroutine that ends when mode is None. If the message was queued, the wait ends
    /// when mode first returns to None, which is not tied to this message being shown.
    /// </summary>
    public static YieldInstruction DoModalMessage(string title, string message, Creature creature, string[] answers)
    {
        DoMessage(title, message, creature, answers);
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    /// <summary>
    /// Does nothing while silent is nonzero. Title and message are normalised first; with no UI
    /// mode active the dialog opens now, otherwise a QueuedMessage keeps the title, message and
    /// creature.
    /// </summary>
    public static void DoMessage (string title, string message, Creature creature, string[] answers)
    {
        if (instance.silent != 0)
            return;

        if (Application.isEditor && instance.logMessages)
            Debug.Log("    > " + message);

        title = Capitalize(title);
        message = Sentencify(message);

        if (mode == UIMode.None)
        {
            DoDialog(title, message, answers);
            // messageCreature is assigned after DoDialog because DoDialogNoInterrupt resets it to
            // null.
            messageCreature = creature;
            // Only messages shown at once go into the history here.
            instance.StoreOldMessage(message);
        }
        else
        {
            messageQueue.Add(new QueuedMessage(title, message, creature));
        }
    }

    /// <summary>
    /// A string already starting with a double quote comes back unchanged. Otherwise each line is
    /// quoted and the lines are joined with a blank line between, so lines a and b become "a", an
    /// empty line, then "b". s must be non-empty, since s[0] is read.
    /// </summary>
    public static string Quote(string s)
    {
        return s [0] == '"' ? s : "\"" + string.Join("\"\n\n\"", s.Split('\n')) + "\"";
    }

    /// <summary>
    /// Trims the string and upper-cases its first letter, or the first letter after a leading
    /// double quote; e.g. "  you see" becomes "You see". An empty string is returned as is.
    /// </summary>
    public static string Capitalize(string s)
    {
        if (s.Length >= 1)
        {
            s = s.Trim();
            if (Char.IsLower(s, 0))
                s = Char.ToUpper(s[0]) + s.Substring(1);
            else if (s[0] == '\"' && Char.IsLower(s, 1)) //capitalise the first word of a quote...also typographically wrong
                s = "\"" + Char.ToUpper(s[1]) + s.Substring(2);
        }
        return s;
    }

    /// <summary>
    /// Capitalises the string and ends it with a full stop unless its last character is a double
    /// quote, ?, ! or a full stop; e.g. "you hit" becomes "You hit.". An empty string is returned
    /// untouched.
    /// </summary>
    public static string Sentencify(string s)
    {
        if (s.Length == 0)
            return s;
        s = Capitalize(s);
        if ("\"?!.".IndexOf(s[s.Length - 1]) < 0)
            s += ".";
        return s;
    }

    /// <summary>
    /// In the editor, messages suppressed by silent are logged with $ instead of &gt;. They are
    /// still logged, but AddQuickMessage returns null without adding them.
    /// </summary>
    public static QuickMessage DoQuickMessage(string message)
    {
        if (Application.isEditor && instance.logMessages)
            Debug.Log((instance.silent == 0 ? "    > ": "    $ ") + message);
        return instance.AddQuickMessage(message);
    }

    /// <summary>
    /// New messages go at the end, and the expiry scan runs from index 0 and stops at the first
    /// live entry. So index 0 holds the oldest, and only a leading run of expired entries is
    /// removed.
    /// </summary>
    private QuickMessage AddQuickMessage(string message)
    {
        if (silent != 0)
            return null;
        
        message = Sentencify(message);
        
        //This is the somewhat over complicated quick message cleanup to remove old messages

        int sliceOffset = 0; //value is the amount to cut off removing the oldest messages, remember the oldest message is at end of array
        // An entry is expired when its time is earlier than the player creature's time minus
        // quickMessagePersistTime.
        if (Player.creature) //we only remove old messages whilst the game is running
            for (; sliceOffset < quickMessages.Length && quickMessages[sliceOffset].time < Player.creature.time - quickMessagePersistTime; sliceOffset++) { }
            
        QuickMessage newQuickMessage = null;
        if (sliceOffset > 0)
        {
            // Example: five messages with the first two expired give a new array of 5 - 2 + 1 = 4,
            // holding old entries 2 to 4 at indices 0 to 2 and the new message at 3.
            QuickMessage[] quickMessageReDim = new QuickMessage[instance.quickMessages.Length - sliceOffset + 1]; //We truncate and increase the size by 1, 
            //because messages are removed by time and not number it's possible to have more that quickMessagesMax messages
            //in which case they get removed next time this algorithm is run
            int counter = sliceOffset;
            int i = 0;
            for (; i < quickMessageReDim.Length - 1; i++) //copy over quickMessages, but miss out the oldest message(s)
            quickMessageReDim[i] = quickMessages[counter++]; //recall we are using a trick to increment in the loop

            newQuickMessage = new QuickMessage(message);
            quickMessageReDim[i] = newQuickMessage;
            quickMessages = quickMessageReDim;
        }
        else
        {
            newQuickMessage = new QuickMessage(message);
            // With nothing expired the array just grows by one.
            quickMessages = (QuickMessage[])RuntimeServices.AddArrays(typeof(QuickMessage), quickMessages, new QuickMessage[] { newQuickMessage });
        }
        StoreOldMessage(message);
        return newQuickMessage;
    }

    /// <summary>
    /// Keeps the latest messagesOldMax messages, dropping the oldest first. The tutorial hint fires
    /// when the history holds exactly 20 after adding.
    /// </summary>
    public virtual void StoreOldMessage (string message)
    {
        if (messagesOld.Count >= messagesOldMax)
            messagesOld.Dequeue();
        messagesOld.Enqueue(message);
        if (messagesOld.Count == 20)
            GiveTutorial("moremessages", "You can read past messages from the More button on your character sheet.");
    }

    /// <summary>
    /// Adds time to the new message's timestamp, so it counts as that much newer and lasts that
    /// much longer before expiring. Returns null, with nothing added, when silent.
    /// </summary>
    public static QuickMessage DoQuickMessage(string message, float time)
    {
        QuickMessage q = DoQuickMessage(message);
        if (q != null)
            q.time += time;
        return q;
    }

    //DIALOG:

    public static void DoDialog (string title, string message, string[] answers)
    {
        Player.Interrupt();
        DoDialogNoInterrupt(title, message, answers);
    }

    /// <summary>
    /// Resets all message state for a fresh dialog: messageAnswer -1 means no answer yet, extra
    /// content and creature are cleared, and mode Message makes later DoMessage calls queue.
    /// </summary>
    public static void DoDialogNoInterrupt (string title, string message, string[] answers)
    {
        messageExtra = null;
        messageTitle = Capitalize(title);
        messageText = Sentencify(message);
        messageAnswers = answers;
        messageAnswer = -1;
        messageCreature = null;
        mode = UIMode.Message;
        GC.Collect();
    }

    /// <summary>
    /// Interrupting dialog whose returned coroutine can be yielded on until mode is back to None.
    /// </summary>
    public static YieldInstruction DoModalDialog(string title, string message, string[] answers)
    {
        DoDialog(title, message, answers);
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    /// <summary>
    /// Unlike DoModalDialog, this goes through DoMessage, so silent and queuing apply; when silent,
    /// mode is left as it was and the wait may end at once.
    /// </summary>
    public static YieldInstruction DoModalMessage(string title, string message)
    {
        DoMessage(title, message);
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    public static YieldInstruction DoModalDialogNoInterrupt(string title, string message, string[] answers)
    {
        DoDialogNoInterrupt(title, message, answers);
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    public static YieldInstruction DoModalInputDialog(string title, string message, string cancel, string button)
    {
        DoInputDialog(title, message, cancel, button);
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    /// <summary>
    /// Both flags are set after DoInputDialog, so whatever that call set them to is overridden for
    /// this dialog.
    /// </summary>
    public static YieldInstruction DoModalMultilineInputDialog(string title, string message, string cancel, string button)
    {
        DoInputDialog(title, message, cancel, button);
        inputMultiline = true;
        guiIgnoreReturn = true;
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    public static YieldInstruction DoModalInputDialog(string title, string message, string initString, string cancel, string button)
    {
        DoInputDialog(title, message, cancel, button);
        // The initial text is assigned after DoInputDialog, so it replaces whatever that call left
        // in inputText.
        inputText = initString;
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    
    /// <summary>
    /// Comparison for sorting creatures by how close their HotSpot is to chosenLocation, nearest
    /// first. Squared distances keep the same order without a square root.
    /// </summary>
    public static int ByDistanceFromChosenLocation(Creature a, Creature b)
    {
        Vector3 vector = a.HotSpot() - chosenLocation;
        float sqrMagnitude = vector.sqrMagnitude;
        return sqrMagnitude.CompareTo((b.HotSpot() - chosenLocation).sqrMagnitude);
    }
        
    /// <summary>
    /// Starts choosing a map location with a cursor spawned at the player, moving at speed 10 and
    /// limited by the range vector. On mobile only messageText is set, using the title when the
    /// message is empty. Elsewhere a Cancel/confirm dialog opens, then mode is switched from
    /// Message to Location.
    /// </summary>
    public static YieldInstruction DoModalChooseLocation(string title, string message, string button, Vector3 range)
    {
        locationCursorSpeed = 10f;
        if (mobile)
            messageText = String.IsNullOrEmpty(message) ? title : message;
        else
            DoDialog(title, (message + "\n(click or use the direction keys)"), new string[] { "Cancel", button });
        instance.confirmCancelState = ConfirmCancelState.Waiting;
        mode = UIMode.Location;
        chooseTransformFrom = Player.creature.transform;
        // The starting point is 2 units in front of the player along x, left or right by facing.
        chosenLocation = chooseTransformFrom.position + new Vector3((float)(Player.creature.IsFacingLeft() ? -2 : 2), (float)0, (float)0);
        locationRangeLimit = range;
        locationCursor = (GameObject)Instantiate(instance.locationCursorPrefab, chooseTransformFrom.position, Quaternion.identity);
        GC.Collect();
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    /// <summary>
    /// Same setup as DoModalChooseLocation but in Target mode, with a scalar range limit and a
    /// cursor speed of half the range; e.g. range 8 gives speed 4.
    /// </summary>
    public static YieldInstruction DoModalChooseTarget(string title, string message, string button, float range)
    {
        locationCursorSpeed = range/2;
        if (mobile)
            messageText = String.IsNullOrEmpty(message) ? title : message;
        else
            DoDialog(title, (message + "\n(click or use the direction keys)"), new string[] { "Cancel", button });
        instance.confirmCancelState = ConfirmCancelState.Waiting;
        mode = UIMode.Target;
        chooseTransformFrom = Player.creature.transform;
        chosenLocation = chooseTransformFrom.position + new Vector3((float)(Player.creature.IsFacingLeft() ? -2 : 2), (float)0, (float)0);
        directionRangeLimit = range;
        locationCursor = (GameObject)Instantiate(instance.locationCursorPrefab, chooseTransformFrom.position, Quaternion.identity);
        GC.Collect();
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    /// <summary>
    /// Aims a weapon instead of a cursor: no cursor is spawned, the start point is 2 units in front
    /// of the weapon pivot, and the weapon transform, item category and equipment index are stored
    /// for Direction mode. The dialog offers only Cancel.
    /// </summary>
    public static YieldInstruction DoModalChooseFiringDirection(Transform weapon, ItemCategory category, Vector3 playerWeaponPivotPoint, float range, int equipmentIndex, string title, string message)
    {
        if (mobile)
            messageText = String.IsNullOrEmpty(message) ? title : message;
        else
            DoDialog(title, message, new string[] { "Cancel" });
        instance.confirmCancelState = ConfirmCancelState.Waiting;
        chooseTransformCategory = category;
        chooseTransformFrom = weapon;
        chooseTransformEquipmentIndex = equipmentIndex;
        chooseDirectionFrom = playerWeaponPivotPoint;
        chosenLocation = chooseDirectionFrom + new Vector3((float)(Player.creature.IsFacingLeft() ? -2 : 2), (float)0, (float)0);
        directionRangeLimit = range;
        mode = UIMode.Direction;
        GC.Collect();
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    public static YieldInstruction WaitForDialog()
    {
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }

    /// <summary>
    /// Checks mode once per frame and ends when it is None. The check comes before the first yield,
    /// so the coroutine ends at once if no UI mode is active.
    /// </summary>
    public virtual IEnumerator WaitForDialogReply()
    {
        while (true)
        {
            if (mode == UIMode.None)
                yield break;
            yield return null;
        }
    }

    /// <summary>
    /// Filter accepting every item; args are ignored.
    /// </summary>
    public static bool AnyItem(Item it, string[] args)
    {
        return true;
    }

    /// <summary>
    /// An item may be chosen unless it belongs to a shop whose keeper is both present and alive.
    /// </summary>
    public static bool AnyItemNonShop(Item it, string[] args)
    {
        return !it.shopOwner || !it.shopOwner.ShopKeeperPresent() || !it.shopOwner.ShopKeeperAlive();
    }

    public static YieldInstruction DoInventorySelectMultiple(Inventory inv, string title, string button) 
    {
        return DoInventorySelectMultipleFiltered(inv, title, button, new InventoryFilterCallback(AnyItem), new string[0]);
    }

    /// <summary>
    /// selectAll is set before the shared setup runs.
    /// </summary>
    public static YieldInstruction DoInventorySelectAll(Inventory inv, string title, string button)
    {
        instance.selectAll = true;
        return DoInventorySelectMultipleFiltered(inv, title, button, new InventoryFilterCallback(AnyItem), new string[0]);
    }

    /// <summary>
    /// SelectionType.Multiple is set after setup, overriding any selection type set during it.
    /// </summary>
    public static YieldInstruction DoInventoryNoCounts(Inventory inv, string title, string button) 
    {
        YieldInstruction result = DoInventorySelectMultipleFiltered(inv, title, button, new InventoryFilterCallback(AnyItem), new string[0]);
        inventorySelectionType = SelectionType.Multiple;
        return result;
    }

    public static YieldInstruction DoInventorySelectOne(Inventory inv, string title) 
    {
        return DoInventorySelectOneFiltered(inv, title, new InventoryFilterCallback(AnyItem), new string[0]);
    }

    /// <summary>
    /// The action callbacks are stored after setup; no extra button label is given.
    /// </summary>
    public static YieldInstruction DoInventoryWithActions(Inventory inv, string title, InventoryGetActionsCallback getActions, InventoryDoActionCallback doAction)
    {
        YieldInstruction result = DoInventoryFiltered(inv, title, String.Empty, new InventoryFilterCallback(AnyItem), new string[0]);
        inventoryCallBackGetActions = getActions;
        inventoryCallBackDoAction = doAction;
        return result;
    }

    public static YieldInstruction DoInventoryNoSelection(Inventory inv, string title) 
    {
        YieldInstruction result = DoInventoryFiltered(inv, title, String.Empty, new InventoryFilterCallback(AnyItem), new string[0]);
        inventorySelectionType = SelectionType.None;
        return result;
    }

    /// <summary>
    /// The single-item filter is wrapped to ignore args, and the cancel button label is cleared
    /// after setup.
    /// </summary>
    public static YieldInstruction DoInventorySelectAlwaysOneFiltered(Inventory inv, string title, ItemFilterCallback filter)
    {
        YieldInstruction result = DoInventoryFiltered(inv, title, String.Empty, new InventoryFilterCallback((item, args) => filter(item)), new string[0]);
        inventoryCancelButton = String.Empty;
        return result;
    }

    public static YieldInstruction DoInventorySelectOneFiltered(Inventory inv, string title, ItemFilterCallback filter) 
    {
        return DoInventoryFiltered(inv, title, string.Empty, new InventoryFilterCallback((item, args) => filter(item)), new string[0]);
    }

    /// <summary>
    /// The extra button label and inventoryAllowNotAny are set after setup.
    /// </summary>
    public static YieldInstruction DoInventorySelectOneFilteredExtraButton(Inventory inv, string title, ItemFilterCallback filter, string extraButton)
    {
        YieldInstruction result = DoInventoryFiltered(inv, title, String.Empty, new InventoryFilterCallback((item, args) => filter(item)), new string[0]);
        inventoryButton = extraButton;
        inventoryAllowNotAny = true;
        return result;
    }

    public static YieldInstruction DoInventorySelectOneFiltered(Inventory inv, string title, InventoryFilterCallback filter, string[] filterArgs)
    {
        return DoInventoryFiltered(inv, title, String.Empty, filter, filterArgs);
    }

    public static YieldInstruction DoInventorySelectMultipleFiltered(Inventory inv, string title, string button, InventoryFilterCallback filter) 
    { 
        return DoInventoryFiltered(inv, title, button, filter, new string[0]);
    }

    /// <summary>
    /// Preselects items. After setup returns a result, each flag becomes the item's full count when
    /// initialSelect accepts it and 0 otherwise, and inventoryAllowNotAny is set. Nothing is
    /// preselected when setup returned null or initialSelect is null.
    /// </summary>
    public static YieldInstruction DoInventorySelectMultipleFilteredInitialized(Inventory inv, string title, string button, InventoryFilterCallback filter, ItemFilterCallback initialSelect)
    {
        YieldInstruction result = DoInventoryFiltered(inv, title, button, filter, new string[0]);
        if (result != null && initialSelect != null)
        {
            for (int i = 0; i < inv.items.Length; i++)
                inv.flags[i] = !initialSelect(inv.items[i]) ? 0 : inv.items[i].count;
            inventoryAllowNotAny = true;
        }
        return result;
    }

    public static YieldInstruction DoInventorySelectMultipleFiltered(Inventory inv, string title, string button, InventoryFilterCallback filter, string[] filterArgs) 
    {
        return DoInventoryFiltered(inv, title, button, filter, filterArgs);
    }
}

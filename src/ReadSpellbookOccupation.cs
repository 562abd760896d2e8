/*
 * Studies a spellbook over time as an occupation. ContinueReading either resumes the current book
 * or sets a fresh reading time from the book's required skill level; Proceed counts that time down
 * through the base class and teaches the spell once it runs out. Interrupt pauses reading with a
 * message, and the pause lasts until ContinueReading is called again. DoGUI draws progress as two
 * page columns that fill one after the other.
 */
using System;
using System.Linq;

using UnityEngine;

using Object = UnityEngine.Object;

[Serializable]
public class ReadSpellbookOccupation : Occupation
{
    /// <summary>
    /// Set by Interrupt and cleared by ContinueReading; while true, Proceed returns false without
    /// spending time.
    /// </summary>
    public bool stopped = false;

    /// <summary>
    /// Cleared after the spell is learned, so a non-null item at completion marks a book not yet
    /// finished.
    /// </summary>
    public Spellbook item = null;
    public ReadSpellbookOccupation(Spellbook sb)
    {
        ContinueReading(sb);
    }

    public override string Label()
    {
        return "Reading";
    }

    public override string Description()
    {
        return "Reading " + item.LabelA();
    }

    public virtual void ContinueReading(Spellbook sb)
    {
        // The same book type keeps the remaining timeNeeded; any other book restarts the timer.
        if (item && item.type == sb.type)
            UI.DoQuickMessage("You resume your study of " + sb.LabelThe());
        else
        {
            int level = (int) sb.type.skillLevelRequired - 1;
            // A required level of 3 gives level 2 and 2^2.7 + 2, about 8.5; a required level of 1
            // gives 0 + 2 = 2.
            totalTime = Mathf.Pow(level, 2.7f) + 2;
            UI.DoQuickMessage("You begin reading " + sb.LabelThe());
            timeNeeded = totalTime;
        }

        stopped = false;
        item = sb;
    }

    public override void DoGUI()
    {
        // We can get stopped when the item is removed from our inventory
        if (!item)
            return;

        Texture2D readImage = UI.instance.spellbookReadImage;
        Rect r = GUILayoutUtility.GetRect(UI.instance.spellbookReadImageSize.x, UI.instance.spellbookReadImageSize.y);
        GUI.DrawTextureWithTexCoords(r, readImage, UI.instance.spellbookReadImageTexCoords);
        // Margins are fractions of the drawn image, and each page column is half its width minus
        // both side margins.
        float marginX = r.width * 0.06f;
        float marginY = r.height * 0.025f;
        r.width = r.width * 0.5f - marginX * 2;
        r.x = r.x + marginX;
        r.y = r.y + marginY;
        r.height = r.height - marginY * 2;
        float progress = Progress();
        GUI.color = new Color(1, 1, 0.5f, 0.5f);
        // The first half of progress fills the left page completely, then the rect moves to the
        // right page; at 0.75 the left is full and the right is filled to height 0.5.
        if (progress > 0.5f)
        {
            GUI.Label(r, "", "Solid");
            r.x = r.x + r.width + marginX * 2;
            progress -= 0.5f;
        }
        r.height = r.height * (progress * 2);
        GUI.Label(r, "", "Solid");
        GUI.color = Color.white;
    }

    public override void Interrupt(string cause)
    {
        // Already paused or finished reading ignores further interruptions.
        if (stopped || timeNeeded <= 0)
            return;

        if (!String.IsNullOrEmpty(cause))
            UI.DoQuickMessage(cause + " interrupts your study.");
        else
            UI.DoQuickMessage("You stop reading." + cause);

        stopped = true;
    }

    public override bool Proceed(Creature creature)
    {
        if (!item) // Item no longer available
            return false;

        // Even if paused, wait for the player to restart in case he wants to continue reading a different book
        if (stopped)
            return false;

        if (base.Proceed(creature))
            return true;
        else
        {
            if (item && timeNeeded <= 0) // If item is not null when the time need is met, then the book has never been read
            {
                // The book is identified only if the spell is actually learned, but item is
                // cleared either way so completion runs once.
                if (creature.LearnSpell(item))
                    item.IdentifySilently();
                item = null;
            }
            return false;
        }
    }
}

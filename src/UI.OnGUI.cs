/*
 * Draws the in-game immediate-mode GUI on every OnGUI event. It covers status icons for active
 * intrinsics and hunger, a fading quick-message log, the minimap with its markers, and the left
 * panel with health and mana bars and the character sheet toggle. It then dispatches on the
 * current UIMode to handle popups, targeting, direction aiming, inventory, lists and menus.
 * Play-related parts run only while a player creature exists, neither tombstone object is active
 * and the game is not won. Blocks in one call share state: drawn status icons push the message log
 * down, and mode/showLeftPopup decide whether a focus ring is opened first and closed last. Clicks
 * reach Player through the cursored fields, and modal answers come back through messageAnswer and
 * the EndMode coroutine.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Boo.Lang.Runtime;
using UnityScript.Lang;

public partial class UI : MonoBehaviour
{
    /// <summary>
    /// Unity calls this several times per frame, once per GUI event (Layout, Repaint, mouse and key
    /// events), so every branch below can run repeatedly in one frame; state changes such as
    /// dropping a message or toggling the map happen on whichever event first meets their
    /// condition.
    /// </summary>
    public virtual void OnGUI()
    {
        bool labelled = false;
        UI _ = this;
        // Nothing at all is drawn, including the tutor GUI, until quickMessageStyle has been
        // assigned, so this null check gates the whole GUI on styles being ready.
        if (null == quickMessageStyle)
        {
            return;
        }
        DoScreenGrabbedOnMobile();
        StartGUI();
        // TutorGUI is called with true here and with false near the end, bracketing everything
        // else drawn in this call.
        _.TutorGUI(true);
        // Status icons only appear while a live player is in play; the unguarded
        // tombstone.activeSelf reads require both tombstone objects to be assigned whenever a
        // creature exists.
        if (Player.creature && !(tombstone.activeSelf) && !(tombstoneMobile.activeSelf) && !(Player.Won()))
        {
            if (Player.InDebugMode())
            {
                DoWindows();
            }
            GUI.color = leftColor;
            // x is a running horizontal cursor: each icon drawn advances it by the icon width plus
            // spacing, e.g. width 32 and spacing 4 place the second icon 36 pixels right of the
            // first.
            float x = intrinsicIconRect.x;
            // labelled records whether any icon was drawn this event; the quick-message block
            // later reads it to move the log below the icon row.
            labelled = false;
            cursoredUI = false;
            for (int i = 0; i < (Player.creature ? Player.creature.intrinsic : null).Length; i += 1)
            {
                // The intrinsic array is indexed in step with the Intrinsic enum, because index i
                // is cast straight to Intrinsic below.
                IntrinsicState state = (Player.creature ? Player.creature.intrinsic[i] : null);
                // An intrinsic gets an icon only when it is on, known to the player and flagged to
                // use an icon; all three must hold.
                if (state.On() && state.known && state.useIcon)
                {
                    Intrinsic intrinsic = (Intrinsic) i;
                    string label = intrinsic.ToString();
                    string tooltip = label;
                    if (intrinsic == Intrinsic.Burden)
                    {
                        // Burden always shows its total in the label but adds it to the tooltip
                        // only when it is not 1: a total of 3 gives label "Burden-3" and tooltip
                        // "Burden 3", a total of 1 gives "Burden-1" and "Burden".
                        string total = state.Total().ToString();
                        label += "-" + total;
                        if (total != "1")
                        {
                            tooltip += " " + total;
                        }
                    }
                    else if (intrinsic == Intrinsic.Speed)
                    {
                        // Speed's displayed total is capped at 2, so a total of 5 shows as
                        // "Speed-2" with tooltip "Speed 2"; a total of 1 leaves the tooltip as
                        // plain "Speed".
                        string total = Mathf.Min(2, state.Total()).ToString();
                        label += "-" + total;
                        if (total != "1")
                        {
                            tooltip += " " + total;
                        }
                    }


                    _.DrawIntrinsicIcon(x, label, tooltip);
                    labelled = true;
                    x += intrinsicIconRect.width + intrinsicIconSpacing;
                }
            }
            // The hunger icon follows the intrinsic icons at the current x. Its tint comes from
            // indexing hungerStatusColor by the Hunger enum value, so that array needs an entry
            // for every status that can reach here.
            if (Player.creature.hungerStatus != Hunger.NotHungry)
            {
                GUI.color = hungerStatusColor[(int)Player.creature.hungerStatus];
                _.DrawIntrinsicIcon(x, "Hunger", Player.creature.hungerStatus.ToString());
                labelled = true;
                x += intrinsicIconRect.width + intrinsicIconSpacing;
            }
        }
        else if (IsAdmin())
        {
            // Without a live player (or once dead or won) the debug windows are still offered to
            // admins.
            DoWindows();
        }
        // The message log is drawn even without a player creature, as long as no tombstone is
        // showing and the game is not won; here the tombstone objects are null-checked before use.
        if (!(tombstone ? tombstone.activeSelf : false) && !(tombstoneMobile ? tombstoneMobile.activeSelf : false) && !(Player.Won()))
        {
            // Message ages are measured against the creature's game time when a creature exists,
            // otherwise against seconds since level load, so QuickMessage.time must be stamped in
            // the same clock.
            double time = Player.creature ? Player.creature.time : Time.timeSinceLevelLoad;
            // The whole log is cleared at once when its last entry is older than
            // quickMessagePersistTime, e.g. persist 5, last message at 10 and time 15.1 clears
            // everything.
            if (quickMessages.Length > 0 && !(quickMessages[quickMessages.Length - 1].time >= time - quickMessagePersistTime))
            {
                quickMessages = new QuickMessage[0];
            }
            if (quickMessages.Length > 0)
            {
                bool overflow = false;


                // The log is drawn five times, layers 4 down to 0, each shifted by
                // shadowOffset[layer]; layers 1 to 4 use shade 0 and so draw black shadows, and
                // layer 0 is drawn last in the message colour on top. shadowOffset needs at least
                // five entries.
                for (int layer = 4; layer >= 0; layer -= 1)
                {
                    int shade = (0 == layer ? 1 : 0);
                    Rect shadowedQuickMessageRect = quickMessageRect;
                    shadowedQuickMessageRect.x += shadowOffset[layer].x;
                    shadowedQuickMessageRect.y += shadowOffset[layer].y;
                    if (labelled)
                    {
                        // Below the icon row the log is pushed down by the icon height plus 14
                        // pixels on desktop or 2 on mobile.
                        shadowedQuickMessageRect.y += intrinsicIconRect.height + (!(mobile) ? 14 : 2);
                    }
                    else if ((tutor ? tutor.activeSelf : false) && !(mobile))
                    {
                        // With no icons but the tutor visible on desktop, the log still moves down
                        // by the icon height plus 8 pixels to clear it.
                        shadowedQuickMessageRect.y += intrinsicIconRect.height + 8;
                    }
                    // On mobile the log uses GUI.Label with explicit rects and no layout groups,
                    // so the Layout event is skipped for every layer.
                    if (mobile && Event.current.type == EventType.Layout)
                    {
                        continue;
                    }
                    if (!(mobile))
                    {
                        GUILayout.BeginArea(shadowedQuickMessageRect);
                    }
                    else
                    {
                        // On mobile each message line gets its own rect, starting
                        // quickMessageSpacingMobile tall, and the rect's y is advanced after each
                        // line.
                        shadowedQuickMessageRect.height = quickMessageSpacingMobile;
                    }
                    foreach (QuickMessage message in quickMessages)
                    {
                        float age = (float) (time - message.time);
                        // Alpha is min(1, 1.2 - age/persistTime), so messages stay solid for the
                        // first fifth of their life and then fade: with persist 5, age 1 gives 1,
                        // age 3 gives 0.6 and age 5 gives 0.2. RGB is scaled by shade to make the
                        // shadows black.
                        GUI.color = message.color * new Color(shade, shade, shade, Mathf.Min(1, 1.2f - age / quickMessagePersistTime));
                        if (mobile)
                        {
                            GUI.Label(shadowedQuickMessageRect, message.text, quickMessageStyle);
                            // Messages of 40 or more characters may wrap, so their height is
                            // measured with CalcHeight at the rect width; shorter ones advance by
                            // the fixed mobile spacing.
                            shadowedQuickMessageRect.y += message.text.Length >= 40 ? quickMessageStyle.CalcHeight(new GUIContent(message.text), shadowedQuickMessageRect.width) : quickMessageSpacingMobile;
                        }
                        else
                        {
                            GUILayout.Label(message.text, quickMessageStyle);
                        }
                    }
                    if (mobile)
                    {
                        // The log overflows when its bottom passes a limit: screenHeight - 60 on
                        // screens at least 1600 wide, otherwise 45% of the height, e.g. 324 pixels
                        // on a 1280x720 screen.
                        if (shadowedQuickMessageRect.yMax > (screenWidth >= 1600 ? screenHeight - 60 : screenHeight * 0.45f))
                        {
                            overflow = true;
                        }
                    }
                    else
                    {
                        // On desktop the bottom is the area's top plus the last layout rect's
                        // yMax, which is relative to the area begun above.
                        if (shadowedQuickMessageRect.y + GUILayoutUtility.GetLastRect().yMax > (screenWidth >= 1600 ? screenHeight - 60 : screenHeight * 0.45f))
                        {
                            overflow = true;
                        }
                    }
                    GUI.color = Color.white;
                    if (!(mobile))
                    {
                        GUILayout.EndArea();
                    }
                }
                // On overflow the oldest message (index 0) is dropped, but at most once per
                // quickMessageForceDropTime of real time, so a long log shrinks one entry at a
                // time instead of emptying in one frame.
                if (overflow && !(Time.realtimeSinceStartup - lastMessageDropTime <= quickMessageForceDropTime))
                {
                    lastMessageDropTime = Time.realtimeSinceStartup;
                    quickMessages = UtilCS.ArrayRemoveItemAt<QuickMessage>(quickMessages, 0);
                }


            }
        }
        // Floating texts, cursor info and player info are updated only on Repaint, so they run
        // once per frame and not once per input event.
        if (Event.current.type == EventType.Repaint && Player.creature && !(tombstone.activeSelf) && !(tombstoneMobile.activeSelf) && !(Player.Won()))
        {
            UpdateFloatingTexts();
            UpdateCursorInfo();
            PlayerInfo.AllGUI();
        }
        // A focus ring is opened whenever a mode or the left popup is active; the EndFocusRing
        // call at the end tests the same condition again.
        if (mode != UIMode.None || showLeftPopup)
        {
            input.BeginFocusRing();
        }
        // The map and left panel need a live player, must not be in Object, Generating or Loading
        // mode, and in Menus mode only show once a Dungeon instance exists.
        if ((Player.creature ? !(tombstone.activeSelf) : false) && (Player.creature ? !(tombstoneMobile.activeSelf) : false) && (Player.creature ? !(Player.Won()) : false) && UIMode.Object != mode && (UIMode.Menus != mode || (Dungeon.instance ? true : false)) && UIMode.Generating != mode && UIMode.Loading != mode)
        {
            GUI.color = Color.white;
            if ((Minimap.instance ? Minimap.instance.texture : null))
            {
                Vector2 scale = !(mobile) ? mapScale : mapScaleMobile;
                Vector2 used = Minimap.instance.TextureUsedSize();
                float usedWidth = used.x * scale.x;
                float usedHeight = used.y * scale.y;
                // The rect has negative height: y starts at the scaled texture height and height
                // is its negative, so the texture is drawn flipped vertically. x is chosen so the
                // used part of the texture, not its full width, ends at the right screen edge; the
                // unused remainder runs off screen.
                Rect area = new Rect(screenWidth - usedWidth, ((Minimap.instance ? Minimap.instance.texture : null)).height * scale.y, ((Minimap.instance ? Minimap.instance.texture : null)).width * scale.x, -((Minimap.instance ? Minimap.instance.texture : null)).height * scale.y);
                GUI.color = !(mobile) ? mapColor : mapColorMobile;
                GUI.DrawTexture(area, Minimap.instance.texture);
                foreach (SpecialWalls walls in Minimap.instance.specialWalls)
                {
                    // Since area.height is negative, area.y + area.height is the map's top edge,
                    // and map points are placed down from there. Each special wall's marker point
                    // is taken widthInWalls * 2 world units to the right of its transform.
                    Vector2 point = Minimap.instance.WorldToCurrentMapPoint(walls.transform.position + new Vector3(walls.type.widthInWalls * 2, 0, 0));
                    point = new Vector2(area.x + point.x * scale.x, area.y + area.height + point.y * scale.y);
                    if (walls.type.mapIcon)
                    {
                        GUI.color = walls.MapColor();
                        // Wall icons are 16x16, centred horizontally on the point with their
                        // bottom edge on it, and only walls whose type has a map icon get one.
                        GUI.DrawTexture(new Rect(point.x - 8, point.y - 16, 16, 16), walls.MapIcon());
                        GUI.color = Color.white;
                    }
                }
                foreach (PortalStone stone in Dungeon.instance.allPortalStones)
                {
                    // A portal stone is marked only if it has no owner, is active, and its room is
                    // in the same map section as the player's current room.
                    if (null == stone.owner && stone.IsActive() && MapLayer.SameSection(stone.CurrentRoom(), Player.creature.CurrentRoom()))
                    {
                        Vector2 point = Minimap.instance.WorldToCurrentMapPoint(stone.transform.position);
                        point = new Vector2(area.x + point.x * scale.x, area.y + area.height + point.y * scale.y);
                        GUI.DrawTexture(new Rect(point.x - 9, point.y - 14, 18, 18), stone.Icon());
                    }
                }
                GUI.color = Color.white;
                // The player marker is scaled from map space the same way as the other markers,
                // then drawn centred horizontally with its bottom one pixel below the point.
                Vector2 playerScaledPoint = Minimap.instance.WorldToCurrentMapPoint(Player.creature.transform.position);
                playerScaledPoint = new Vector2(playerScaledPoint.x * scale.x, playerScaledPoint.y * scale.y);
                GUI.DrawTexture(new Rect(area.x + playerScaledPoint.x - playerMapIcon.width / 2, area.y + area.height + playerScaledPoint.y - playerMapIcon.height + 1, playerMapIcon.width, playerMapIcon.height), playerMapIcon);
                // The map toggle button in the top-right corner is only clickable when no mode and
                // no left popup is active; the map key further down toggles it in any mode.
                if (UIMode.None == mode && !(showLeftPopup))
                {
                    Vector2 buttonSize = !(mobile) ? mapButtonSize : mapButtonSizeMobile;
                    if (GUI.Button(new Rect(screenWidth - buttonSize.x, 0, buttonSize.x, buttonSize.y), string.Empty, "MapButton"))
                    {
                        ToggleMap();
                    }
                }
            }
            GUI.color = leftColor;
            // open keeps the popup state from before this event's toggle so that opening and
            // closing transitions can be told apart below.
            bool open = showLeftPopup;
            showLeftPopup = GUI.Toggle(!(mobile) ? leftArea : leftAreaMobile, showLeftPopup, string.Empty, !(mobile) ? leftStyle : leftStyleMobile);
            // Back closes the left popup unless the tutor is taking the full screen.
            if (showLeftPopup && !(_.TutorFullScreen()) && input.back.DownEvent())
            {
                showLeftPopup = false;
            }
            if (UIMode.None == mode)
            {
                // The character key toggles the popup only when no mode is active.
                if (input.character.DownEvent())
                {
                    showLeftPopup = !(showLeftPopup);
                }
            }
            // When the popup opens, the "stats" tutorial step is confirmed; opening it while the
            // information panel is up closes both, returning to no mode.
            if (!(open) && showLeftPopup)
            {
                ConfirmTutorial("stats");
                if (UIMode.InformationPanel == mode)
                {
                    mode = UIMode.None;
                    showLeftPopup = false;
                }
            }
            // When the popup is closed while upgrade points remain unspent, summed over skills
            // starting at index 1 (index 0 is not counted), it is forced open again.
            if (open && !(showLeftPopup) && null != skillUpgradePoints)
            {
                int upgradeCount = 0;
                for (int i = 1; i < Player.skills.Length; i += 1)
                {
                    upgradeCount += skillUpgradePoints[i];
                }
                if (upgradeCount > 0)
                {
                    showLeftPopup = true;
                }
            }
            if (playerPortrait ? true : false)
            {
                GUI.color = Color.white;
                GUI.DrawTexture(!(mobile) ? portraitArea : portraitAreaMobile, playerPortrait);
                GUI.color = leftColor;
            }
            // Current hp is rounded up, so 0.2 hp still draws as 1 and only a true 0 hides the
            // bar.
            float hp = Mathf.Ceil(Player.creature.hp);
            float maxHP = Player.creature.hpMax;
            // Each bar rect is its base area offset by leftArea (the desktop position, also used
            // on mobile) plus healthAreaMobileOffset on mobile. The background widens with the
            // maximum: healthScale 2 and hpMax 50 add 100 pixels.
            Rect r = healthMaxArea;
            r.x += leftArea.x;
            r.y += leftArea.y;
            if (mobile)
            {
                r.x += healthAreaMobileOffset.x;
                r.y += healthAreaMobileOffset.y;
            }
            r.width += maxHP * healthScale;
            GUI.Label(r, string.Empty, healthStyle);
            float mana = Mathf.Ceil(Player.creature.mana);
            float maxMana = Player.creature.manaMax;
            r = manaMaxArea;
            r.x += leftArea.x;
            r.y += leftArea.y;
            if (mobile)
            {
                r.x += healthAreaMobileOffset.x;
                r.y += healthAreaMobileOffset.y;
            }
            r.width += maxMana * manaScale;
            GUI.Label(r, string.Empty, manaStyle);
            GUI.color = healthColor;
            r = healthArea;
            r.x += leftArea.x;
            r.y += leftArea.y;
            if (mobile)
            {
                r.x += healthAreaMobileOffset.x;
                r.y += healthAreaMobileOffset.y;
            }
            // Below healthMinWidth the bar keeps its minimum width and shrinks in height instead,
            // anchored to the bottom: with min 10, height 20 and hp 3 the height becomes (60 + 9)
            // / 10 = 6.9 and y moves down by 13.1.
            if (hp < healthMinWidth)
            {
                r.width += healthMinWidth * healthScale;
                r.height = (r.height * hp + healthMinWidth - 1) / healthMinWidth;
                r.y += healthArea.height - r.height;
            }
            else
            {
                r.width += hp * healthScale;
            }
            // At zero hp the filled bar is not drawn at all, leaving only the background.
            if (hp > 0)
            {
                GUI.Label(r, string.Empty, barStyle);
            }
            GUI.color = manaColor;
            r = manaArea;
            r.x += leftArea.x;
            r.y += leftArea.y;
            if (mobile)
            {
                r.x += healthAreaMobileOffset.x;
                r.y += healthAreaMobileOffset.y;
            }
            // The mana bar follows the same rules as health: minimum width with shrinking height
            // below manaMinWidth, bottom-anchored, and hidden at zero.
            if (mana < manaMinWidth)
            {
                r.width += manaMinWidth * manaScale;
                r.height = (r.height * mana + manaMinWidth - 1) / manaMinWidth;
                r.y += manaArea.height - r.height;
            }
            else
            {
                r.width += mana * manaScale;
            }
            if (mana > 0)
            {
                GUI.Label(r, string.Empty, barStyle);
            }
            bool upgradesAvailable = false;
            // A skill upgrade is shown as available only if the counter is nonzero and some skill
            // from index 1 on has exercise of at least 1200; the loop stops at the first such
            // skill.
            if (0 != Player.skillUpgradesAvailable)
            {
                for (int i = 1; !upgradesAvailable && i < Player.skills.Length; i += 1)
                {
                    upgradesAvailable = Player.skills[i].exercise >= 1200;
                }
            }
            bool talentUpgradeAvailable = false;
            if (0 != Player.talentUpgradesAvailable)
            {
                talentUpgradeAvailable = true;
            }
            if (upgradesAvailable || talentUpgradeAvailable)
            {
                // The pulse multiplier sin(6t) + 1 swings between 0 and 2 about once per 1.05
                // seconds of real time and scales upgradesAvailablePulse times the colour; alpha
                // is then forced to 1 so only brightness pulses.
                GUI.color = (Mathf.Sin(6 * Time.realtimeSinceStartup) + 1) * upgradesAvailablePulse * upgradesAvailableColor;
                Color pulseColor = GUI.color;
                pulseColor.a = 1;
                GUI.color = pulseColor;
            }
            else
            {
                GUI.color = upgradesNotAvailableColor;
            }
            GUI.Box(!(mobile) ? popupLeftButtonArea : popupLeftButtonAreaMobile, string.Empty, popupLeftButtonStyle);
            // The colour is reset to white for the character sheet only for skill upgrades; with
            // only a talent upgrade pending, the pulsing colour is still set when the sheet is
            // drawn.
            if (upgradesAvailable)
            {
                GUI.color = Color.white;
            }
            if (showLeftPopup)
            {
                DoPlayerCharacterSheet(upgradesAvailable, talentUpgradeAvailable);
            }
            else
            {
                // Closing the left popup always clears which upgrade panel was selected, so
                // reopening starts without one.
                showPlayerUpgrades = UpgradePanel.None;
            }
        }
        // The fade overlay covers the whole screen whenever fadeToColor has any alpha, on top of
        // everything drawn so far.
        if (fadeToColor.a > 0)
        {
            GUI.color = fadeToColor;
            GUI.Label(new Rect(0, 0, screenWidth, screenHeight), fadeToText, "SolidFadeOut");
        }
        // When registration handling takes over, or the server version is still unknown, the call
        // returns here and skips the mode dispatch, key shortcuts, map key, closing TutorGUI call
        // and EndFocusRing.
        if (CheckRegistration())
        {
            return;
        }
        if (serverVersion == ServerVersion.Unknown)
        {
            return;
        }
        // A full-screen tutor suppresses all mode handling and the message queue for this event.
        if (!(_.TutorFullScreen()))
        {
            switch (mode)
            {
                case UIMode.None:
                    {
                        bool buttonScreenOccupied = false;
                        // In normal mode the button bar is drawn unless the screen is busy, and on
                        // mobile only once icons have been generated. Its result says whether the
                        // pointer is over the bar, which decides below whether clicks go to the
                        // world.
                        if (!(ScreenBusy()) && (!(mobile) || (Dungeon.generatedIcons ? true : false)))
                        {
                            buttonScreenOccupied = DoButtonBar(ButtonBarType.Normal);
                        }
                        if (!(ScreenBusy()))
                        {
                            if ((Player.creature) && !(Player.gameOver))
                            {
                                // The menu key acts on its up event, and its events are cleared so
                                // nothing else this frame reacts to the same press.
                                if (input.menu.UpEvent())
                                {
                                    input.menu.ClearEvents();
                                    DoMainMenu();
                                }
                                if (buttonScreenOccupied)
                                {
                                    Player.CancelClick();
                                }
                                else
                                {
                                    // A mouse down refreshes what is under the cursor, records
                                    // when the press began and sends a click with hold value 0.
                                    if (EventType.MouseDown == Event.current.type)
                                    {
                                        _.UpdateCursorHits();
                                        cursoredLocationStartTime = Time.realtimeSinceStartup;
                                        Player.DoClick(cursoredObject, cursoredLocation, cursoredLocationCommand, 0);
                                    }
                                    else if (EventType.KeyDown == Event.current.type)
                                    {
                                        Player.CancelClick();
                                    }
                                    else if (0 != cursoredLocationStartTime)
                                    {
                                        // Hold handling between events: a release within 0.25 s
                                        // ends the hold quietly; still holding after that repeats
                                        // the click with 2 * held - 0.5, e.g. 0.5 at half a second
                                        // and 1.5 at one second; releasing after 0.25 s cancels
                                        // the click and ends the hold.
                                        float heldTime = Time.realtimeSinceStartup - cursoredLocationStartTime;
                                        if (heldTime <= 0.25f)
                                        {
                                            if (!(Input.GetMouseButton(0)))
                                            {
                                                cursoredLocationStartTime = 0;
                                            }
                                        }
                                        else if (Input.GetMouseButton(0))
                                        {
                                            _.UpdateCursorHits();
                                            Player.DoClick(cursoredObject, cursoredLocation, cursoredLocationCommand, 2 * heldTime - .5f);
                                        }
                                        else
                                        {
                                            Player.CancelClick();
                                            cursoredLocationStartTime = 0;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                case UIMode.ChooseButton:
                    {
                        // On mobile in compact mode the inventory variant of the bar is used while
                        // choosing a button.
                        bool buttonScreenOccupied = DoButtonBar(mobile && compactMode ? ButtonBarType.Inventory : ButtonBarType.Normal);
                        if (buttonScreenOccupied)
                        {
                            Player.CancelClick();
                        }
                        break;
                    }
                case UIMode.FadeTo:
                    {
                        // During a fade any mouse press sets fadeToClicked; nothing else reacts to
                        // input in this mode.
                        if (EventType.MouseDown == Event.current.type)
                        {
                            fadeToClicked = true;
                        }
                        break;
                    }
                case UIMode.Menus:
                    {
                        _.DoMenus();
                        break;
                    }
                case UIMode.InformationPanel:
                    {
                        input.AllowHFocus(true);
                        // The information panel closes, returning to no mode, when the left popup
                        // is showing or back is released, and is drawn otherwise.
                        if (showLeftPopup || input.back.UpEvent())
                        {
                            mode = UIMode.None;
                        }
                        else
                        {
                            DoInformationPanel();
                        }
                        break;
                    }
                case UIMode.Generating:
                    {
                        // On mobile the loading message stays until both the dungeon and its start
                        // room exist.
                        if (mobile && (!(Dungeon.instance) || !(Dungeon.instance.startRoom)))
                        {
                            _.FullscreenMessage("Loading...");
                        }
                        // During generation the button bar is drawn only when the loaded level
                        // index is 2 and the icons have been generated.
                        if (2 == Application.loadedLevel && (Dungeon.generatedIcons ? true : false))
                        {
                            DoButtonBar(ButtonBarType.Normal);
                        }
                        break;
                    }
                case UIMode.Loading:
                    {
                        _.FullscreenMessage("Loading...");
                        break;
                    }
                case UIMode.VisualEffect:
                    break;
                case UIMode.List:
                    {
                        // Here && binds tighter than ||: the list is cancelled with answer -1
                        // either by the double-down input when one is set, or by back. The list is
                        // still drawn on the same event.
                        if (doubleDownInput != null && doubleDownInput.Down() || input.back.Down())
                        {
                            Sound.UIcancel.PlayUI();
                            messageAnswer = -1;
                            StartCoroutine_Auto(EndMode());
                        }
                        _.PopupIconList(svFrom);
                        break;
                    }
                case UIMode.Inventory:
                    {
                        _.PopupInventory(svFrom);
                        if (mobile && compactMode)
                        {
                            DoButtonBar(ButtonBarType.Inventory);
                        }
                        break;
                    }
                default:
                    {


                        // The four prompt modes share the answer-button handling below; Function
                        // mode is handled in the else branch.
                        if (UIMode.Target == mode || UIMode.Location == mode || UIMode.Direction == mode || UIMode.Message == mode)
                        {
                            bool shouldClose = false;
                            bool buttonScreenOccupied = false;
                            // Desktop draws a popup for all four modes; mobile draws it only for
                            // Message, and mobile targeting uses the confirm/cancel button bar
                            // instead.
                            if (!(mobile) || UIMode.Message == mode)
                            {
                                input.AllowHFocus(true);
                                _.BeginPopup(messageTitle, popupArea);
                                if (messageCreature ? true : false)
                                {
                                    DoCharacterSheet(messageCreature);
                                }
                                if (!(string.IsNullOrEmpty(messageText)))
                                {
                                    GUILayout.Label(messageText, "Message");
                                }
                                if (null != messageExtra)
                                {
                                    GUILayout.BeginHorizontal();
                                    GUILayout.FlexibleSpace();
                                    messageExtra.DoGUI();
                                    GUILayout.FlexibleSpace();
                                    GUILayout.EndHorizontal();
                                }
                                GUILayout.BeginHorizontal();
                                // More than three answers switch to the "UnspacedButton" style so
                                // they fit on one row.
                                string buttonStyle = messageAnswers.Length > 3 ? "UnspacedButton" : "button";
                                // Buttons are laid out from the last answer to the first, and
                                // index 0 is always the cancel answer. An answer fires on its
                                // click; index 0 also on Cancel or back; the last also on Confirm
                                // or select, in Message mode only; and number key n picks index
                                // Length - n, e.g. with three answers key 1 picks index 2 and key
                                // 3 picks index 0.
                                for (int i = messageAnswers.Length - 1; i >= 0; i -= 1)
                                {
                                    if ((UIMode.Message != mode ? GUILayout.Button(messageAnswers[i], buttonStyle) : input.Button(messageAnswers[i], buttonStyle)) || (0 == i ? (Util.GetGUIButtonUp("Cancel") || input.back.UpEvent()) : false) || (messageAnswers.Length - 1 == i ? UIMode.Message == mode && (Util.GetGUIButtonUp("Confirm") || input.select.UpEvent()) : false) || messageAnswers.Length - i == Util.GetGUINumberButtonDown())
                                    {
                                        // Every answer other than index 0 counts as a
                                        // confirmation, for both the recorded state and the sound
                                        // played.
                                        confirmCancelState = i != 0 ? ConfirmCancelState.Confirm : ConfirmCancelState.Cancel;
                                        messageAnswer = i;
                                        (i != 0 ? Sound.UIconfirm : Sound.UIcancel).PlayUI();
                                        shouldClose = true;
                                    }
                                }
                                GUILayout.EndHorizontal();
                                GUILayout.Space(10);
                                _.EndPopup();
                            }
                            else
                            {
                                if (!(string.IsNullOrEmpty(messageText)))
                                {
                                    GUI.color = Color.white;
                                    GUI.Label(AdjustScreenNegatives(targetingMessageArea), messageText, "MessageMobileTargeting");
                                }
                                buttonScreenOccupied = DoButtonBar(ButtonBarType.ConfirmCancel);
                                // On mobile the confirm/cancel bar sets confirmCancelState, which
                                // maps to answer 1 or 0 and closes the prompt.
                                if (ConfirmCancelState.Cancel == confirmCancelState)
                                {
                                    messageAnswer = 0;
                                    shouldClose = true;
                                }
                                else if (ConfirmCancelState.Confirm == confirmCancelState)
                                {
                                    messageAnswer = 1;
                                    shouldClose = true;
                                }
                            }
                            if (shouldClose)
                            {
                                // Closing any prompt hides the aiming line; Direction mode also
                                // clears the pending aim for the item category being aimed.
                                lineRenderer.gameObject.SetActive(false);
                                if (UIMode.Direction == mode)
                                {
                                    if (ItemCategory.Wand == chooseTransformCategory)
                                    {
                                        Player.creature.ClearZapAngle(chooseTransformEquipmentIndex);
                                    }
                                    else if (ItemCategory.Weapon == chooseTransformCategory)
                                    {
                                        Player.creature.ClearBowAngle(chooseTransformEquipmentIndex);
                                    }
                                    else
                                    {
                                        Player.creature.ClearCastAngle();
                                    }
                                }
                                else if (UIMode.Target == mode || UIMode.Location == mode)
                                {
                                    // Target mode without a chosen target always counts as cancel.
                                    // The location cursor is destroyed; a cancel makes the room
                                    // the aim started from be re-entered, while a confirm freezes
                                    // the camera.
                                    if (UIMode.Target == mode && null == chosenTarget)
                                    {
                                        messageAnswer = 0;
                                    }
                                    UnityEngine.Object.Destroy(locationCursor);
                                    if (0 == messageAnswer)
                                    {
                                        Dungeon.instance.RoomAt(chooseTransformFrom.transform.position).FakePlayerReenter();
                                    }
                                    else
                                    {
                                        Player.freezeCamera = true;
                                    }
                                }
                                // EndMode runs as a coroutine; Player.MessageAnswered is told the
                                // answer only when there was more than one answer to choose from.
                                StartCoroutine_Auto(EndMode());
                                if (null != messageAnswers && messageAnswers.Length > 1)
                                {
                                    Player.MessageAnswered(messageAnswer);
                                }
                            }
                            // The cursor and aiming updates below run on every event while one of
                            // the three targeting modes is active.
                            if (UIMode.Location == mode || UIMode.Direction == mode || UIMode.Target == mode)
                            {
                                if (Application.isPlaying)
                                {
                                    if (UIMode.Location == mode || UIMode.Target == mode)
                                    {
                                        Vector3 from = chooseTransformFrom.transform.position;
                                        Room currentRoom = Dungeon.instance.RoomAt(locationCursor.transform.position);
                                        // The cursor moves by the axis input times
                                        // locationCursorSpeed times deltaTime; a held mouse on a
                                        // mouse event overrides this with the point under the
                                        // mouse on the cursor's z plane.
                                        Vector3 chosenLocation = locationCursor.transform.position + locationCursorSpeed * Time.deltaTime * new Vector3(input.GetAxisH(), input.GetAxisV(), 0);
                                        if (!(buttonScreenOccupied) && Input.GetMouseButton(0) && Event.current.isMouse)
                                        {
                                            Ray mouse = Camera.main.ScreenPointToRay(Input.mousePosition);
                                            float dist = 0;
                                            new Plane(Vector3.forward, locationCursor.transform.position).Raycast(mouse, out dist);
                                            chosenLocation = mouse.GetPoint(dist);
                                        }
                                        // distance is taken before any clamping, and all the limit
                                        // tests below use this unclamped value.
                                        Vector3 distance = chosenLocation - from;
                                        if (UIMode.Target == mode)
                                        {
                                            // Target mode clamps to a circle of radius
                                            // directionRangeLimit around the origin, keeping the
                                            // direction.
                                            if (!(distance.magnitude <= directionRangeLimit))
                                            {
                                                chosenLocation = from + distance.normalized * directionRangeLimit;
                                            }
                                        }
                                        else
                                        {
                                            // Location mode clamps each axis to a box of
                                            // locationRangeLimit. Beyond 90% of the squared
                                            // diagonal, each coordinate is also pulled toward the
                                            // origin by (|d| / (limit + 10) + 0.1) * deltaTime *
                                            // 0.4; with limit x 20, dx 18 and deltaTime 0.02 that
                                            // is 0.7 * 0.008 = 0.0056 of the gap per event. y is
                                            // clamped again afterwards.
                                            if (!(Mathf.Abs(distance.x) <= locationRangeLimit.x))
                                            {
                                                chosenLocation.x = from.x + Mathf.Sign(distance.x) * locationRangeLimit.x;
                                            }
                                            if (!(Mathf.Abs(distance.y) <= locationRangeLimit.y))
                                            {
                                                chosenLocation.y = from.y + Mathf.Sign(distance.y) * locationRangeLimit.y;
                                            }
                                            if (!(distance.sqrMagnitude / locationRangeLimit.sqrMagnitude <= 0.9f))
                                            {
                                                chosenLocation.x = Mathf.Lerp(chosenLocation.x, from.x, (Mathf.Abs(distance.x) / (locationRangeLimit.x + 10) + 0.1f) * Time.deltaTime * 0.4f);
                                                chosenLocation.y = Mathf.Lerp(chosenLocation.y, from.y, (Mathf.Abs(distance.y) / (locationRangeLimit.y + 10) + 0.1f) * Time.deltaTime * 0.4f);
                                            }
                                            if (!(Mathf.Abs(distance.y) <= locationRangeLimit.y))
                                            {
                                                chosenLocation.y = from.y + Mathf.Sign(distance.y) * locationRangeLimit.y;
                                            }
                                        }
                                        Room room = Dungeon.instance.RoomAt(chosenLocation);
                                        // The cursor moves only into an existing room that allows
                                        // teleporting and lies in the same branch as the cursor's
                                        // current room; otherwise it stays where it was. Entering
                                        // a different room triggers FakePlayerReenter on it.
                                        if ((room ? room.teleportAllowed : false) && currentRoom.branch == room.branch)
                                        {
                                            if (room != currentRoom)
                                            {
                                                room.FakePlayerReenter();
                                            }
                                            locationCursor.transform.position = chosenLocation;
                                            // The local chosenLocation here hides the static
                                            // field, so the result is stored explicitly in
                                            // UI.chosenLocation.
                                            UI.chosenLocation = chosenLocation;
                                            if (UIMode.Target == mode)
                                            {
                                                // Creatures within 2 units of the cursor are sorted
                                                // with ByDistanceFromChosenLocation and the first
                                                // becomes the target; with none in range the target
                                                // is cleared, which makes a confirm count as cancel.
                                                Creature[] targets = Creature.AllInRange(chosenLocation, 2);
                                                if (null != targets && targets.Length > 0)
                                                {
                                                    System.Array.Sort<Creature>(targets, new System.Comparison<Creature>(ByDistanceFromChosenLocation));
                                                    chosenTarget = targets[0];
                                                    _.DrawZapMarker(chosenTarget.HotSpot());
                                                }
                                                else
                                                {


                                                    chosenTarget = null;
                                                }
                                            }
                                        }
                                    }
                                    else if (UIMode.Direction == mode)
                                    {
                                        bool usedKeyboard = false;
                                        // && binds tighter than ||: the mouse aims on desktop
                                        // unless the focus mode is AlwaysOn, and also whenever the
                                        // mouse is held off the button bar; in every other case
                                        // aiming is treated as keyboard aiming.
                                        if (!(mobile) && input.focusMode != FocusMode.AlwaysOn || !(buttonScreenOccupied) && Input.GetMouseButton(0))
                                        {
                                            Ray mouse = Camera.main.ScreenPointToRay(Input.mousePosition);
                                            float dist = 0;
                                            new Plane(Vector3.forward, Player.creature.transform.position).Raycast(mouse, out dist);
                                            chosenLocation = mouse.GetPoint(dist);
                                        }
                                        else
                                        {
                                            usedKeyboard = true;
                                        }
                                        int axisH = input.GetAxisH();
                                        int axisV = input.GetAxisV();
                                        if (axisH != 0 || axisV != 0)
                                        {
                                            usedKeyboard = true;
                                            // Axis input switches focus modes below 2 to AlwaysOn
                                            // and nudges the point by 5 units per real second,
                                            // since deltaTime is divided by timeScale.
                                            if ((int) input.focusMode < 2)
                                            {
                                                input.focusMode = FocusMode.AlwaysOn;
                                            }
                                            chosenLocation += new Vector3(axisH, axisV, 0) * (Time.deltaTime / Time.timeScale * 5f);
                                        }
                                        Vector3 rayDir = (chosenLocation - chooseDirectionFrom).normalized;
                                        // Aiming within 1 unit of the player's hot spot (squared
                                        // distance under 1) counts as targeting self.
                                        bool selfTarget = (chosenLocation - Player.creature.HotSpot()).sqrMagnitude < 1f;
                                        // The angle is measured so that right gives 90, up gives
                                        // 180 and down gives 0 degrees, since 90 is added to the
                                        // atan2 angle.
                                        float angle = Mathf.Atan2(rayDir.y, rayDir.x) * Mathf.Rad2Deg + 90;
                                        if (ItemCategory.Weapon == chooseTransformCategory)
                                        {
                                            Player.creature.SetBowAngle(angle, chooseTransformEquipmentIndex);
                                        }
                                        else if (ItemCategory.Wand == chooseTransformCategory)
                                        {
                                            if (selfTarget)
                                            {
                                                Player.creature.SetZapSelf(chooseTransformEquipmentIndex);
                                            }
                                            else
                                            {
                                                Player.creature.SetZapAngle(angle, chooseTransformEquipmentIndex);
                                            }
                                        }
                                        else
                                        {
                                            if (selfTarget)
                                            {
                                                Player.creature.SetCastSelf();
                                            }
                                            else
                                            {
                                                Player.creature.SetCastAngle(angle);
                                            }
                                        }
                                        // The drawn line starts at chooseTransformFrom when it is
                                        // set, otherwise at chooseDirectionFrom, and the direction
                                        // is recomputed from that start.
                                        Vector3 start = !(chooseTransformFrom) ? chooseDirectionFrom : chooseTransformFrom.position;
                                        rayDir = (chosenLocation - start).normalized;
                                        if (selfTarget)
                                        {
                                            lineRenderer.gameObject.SetActive(false);
                                            _.DrawZapMarker(Player.creature.HotSpot());
                                            // Self-targeting snaps the point to the hot spot
                                            // unless axis input moved it this event, so keyboard
                                            // nudges can still move it off the player.
                                            if (axisH == 0 && axisV == 0)
                                            {
                                                chosenLocation = Player.creature.HotSpot();
                                            }
                                            chosenTarget = Player.creature;
                                        }
                                        else
                                        {
                                            chosenTarget = null;
                                            // The end point is limited by directionRangeLimit;
                                            // mouse aiming snaps chosenLocation to it, while
                                            // keyboard aiming keeps its free point and the line is
                                            // drawn to that.
                                            Vector3 endPoint = Equipment.GetEndPoint(start, rayDir, directionRangeLimit);
                                            lineRenderer.gameObject.SetActive(true);
                                            if (!(usedKeyboard))
                                            {
                                                chosenLocation = endPoint;
                                            }
                                            Vector3[] points = Equipment.GetHitMarkerPositions(start, rayDir, directionRangeLimit, Player.creature);
                                            foreach (Vector3 point in points)
                                            {
                                                _.DrawZapMarker(point);
                                            }
                                            lineRenderer.SetVertexCount(2);
                                            lineRenderer.SetPosition(0, start);
                                            lineRenderer.SetPosition(1, chosenLocation);
                                        }
                                        // On desktop, mouse up, Confirm or select confirms the aim
                                        // with answer 1 and clears the pending angle before ending
                                        // the mode; on mobile the confirm/cancel bar above does
                                        // this.
                                        if (!(mobile))
                                        {
                                            if (EventType.MouseUp == Event.current.type || Util.GetGUIButtonUp("Confirm") || input.select.UpEvent())
                                            {
                                                lineRenderer.gameObject.SetActive(false);
                                                messageAnswer = 1;
                                                if (ItemCategory.Wand == chooseTransformCategory)
                                                {
                                                    Player.creature.ClearZapAngle(chooseTransformEquipmentIndex);
                                                }
                                                else if (ItemCategory.Weapon == chooseTransformCategory)
                                                {
                                                    Player.creature.ClearBowAngle(chooseTransformEquipmentIndex);
                                                }
                                                else
                                                {
                                                    Player.creature.ClearCastAngle();
                                                }
                                                StartCoroutine_Auto(EndMode());
                                            }
                                        }
                                    }
                                }
                            }

                            break;
                        }
                        else
                        {
                            // Function mode draws a caller-supplied GUI delegate inside a popup,
                            // followed by answer buttons that report back through guiConfirm.
                            if (UIMode.Function == mode)
                            {
                                input.AllowHFocus(true);
                                _.BeginPopup(messageTitle, popupArea);
                                if (!(string.IsNullOrEmpty(messageText)))
                                {
                                    GUILayout.Label(messageText, "Message");
                                }
                                // Back and confirm are read before guiFunction draws its controls;
                                // guiIgnoreReturn turns off confirming with Return or select.
                                bool backPressed = input.back.DownEvent();
                                bool confirmPressed = !guiIgnoreReturn && (Util.GetGUIKeyUp(KeyCode.Return) || input.select.UpEvent());
                                guiFunction.Invoke();
                                GUILayout.Space(8);
                                // Focus is pushed to the controls named "Button" on every event
                                // until a Layout event clears firstInputCycle.
                                if (firstInputCycle)
                                {
                                    if (Event.current.type == EventType.Layout)
                                    {
                                        firstInputCycle = false;
                                    }
                                    GUI.FocusControl("Button");
                                }
                                GUILayout.BeginHorizontal();
                                string buttonStyle = messageAnswers.Length > 3 ? "UnspacedButton" : "button";
                                for (int i = messageAnswers.Length - 1; i >= 0; i -= 1)
                                {
                                    // An empty answer string leaves a 200-pixel gap in place of a
                                    // button.
                                    if (!(string.IsNullOrEmpty(messageAnswers[i])))
                                    {
                                        GUI.SetNextControlName("Button");
                                        if (null != guiFunctionAnswerValidator)
                                        {
                                            // The validator can disable individual answers through
                                            // GUI.enabled; it is set back to true after the row so
                                            // later GUI is not left disabled.
                                            GUI.enabled = guiFunctionAnswerValidator.Invoke(i);
                                        }
                                        // Index 0 also fires on back and the last index on
                                        // confirm. The chosen index is passed to guiConfirm before
                                        // the mode ends.
                                        if (input.Button(messageAnswers[i], buttonStyle) || 0 == i && backPressed || messageAnswers.Length - 1 == i && confirmPressed)
                                        {
                                            (i != 0 ? Sound.UIconfirm : Sound.UIcancel).PlayUI();
                                            guiConfirm.Invoke(i);
                                            StartCoroutine_Auto(EndMode());
                                        }
                                    }
                                    else
                                    {
                                        GUILayout.Space(200);
                                    }
                                }
                                GUILayout.EndHorizontal();
                                GUILayout.Space(10);
                                GUI.enabled = true;
                                _.EndPopup();
                            }
                            break;
                        }
                    }
            }
            // Queued messages are shown one at a time: the first is taken only once no mode is
            // active and the game is not over, and showing it sets a new mode.
            if (UIMode.None == mode && messageQueue.length > 0 && !(Player.gameOver))
            {
                QueuedMessage it = messageQueue.Shift() as QueuedMessage;
                DoMessage(it.title, it.text, it.creature);
            }
        }
        // F11 and F12 are handled on key down in any mode, whenever the call gets this far.
        if (EventType.KeyDown == Event.current.type)
        {
            if (Event.current.keyCode == KeyCode.F11)
            {
                ToggleFullScreen();
            }
            if (Event.current.keyCode == KeyCode.F12)
            {
                StartCoroutine_Auto(TakeScreenShot());
            }
        }
        // The map key toggles the map in any mode, unlike the map button, which only works with no
        // mode active.
        if (input.map.DownEvent())
        {
            ToggleMap();
        }
        _.TutorGUI(false);
        if (mode != UIMode.None || showLeftPopup)
        {
            input.EndFocusRing();
        }
        // Horizontal focus is switched off at the end of every call, so modes that need it turn it
        // on again each time they run.
        input.AllowHFocus(false);
    }


}

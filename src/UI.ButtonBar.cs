/*
 * Draws the bottom button bar, the tabbed information panel (message log, identified items,
 * dungeon map) and the left-hand character sheet with its talent panel, all as Unity
 * immediate-mode GUI that runs once per OnGUI event. State is shared through the static mode and
 * fields on instance. ShowCharacterSheet, ToggleMap and OpenInformationPanel only set flags and
 * mode, and the Do* methods read those flags on each event to decide what to draw. Stick stepping
 * is read only on Repaint events, so a single push moves the selection once rather than once per
 * Layout and once per Repaint.
 */
using UnityEngine;

public partial class UI : MonoBehaviour {
    
    /// <summary>
    /// Does nothing while any UI mode is active; otherwise it always shows the left popup.
    /// </summary>
    public static void ShowCharacterSheet(UpgradePanel show) {
        if (mode != UIMode.None) return;

        instance.showLeftPopup = true;
        // An upgrade panel that is already open is kept, so a later call asking for a different
        // panel only re-shows the popup.
        if (instance.showPlayerUpgrades != UpgradePanel.None) return;

        instance.showPlayerUpgrades = show;
        // The new array is all zeros, one slot per skill, and it replaces whatever values were
        // there before.
        if (show == UpgradePanel.Skills) instance.skillUpgradePoints = new int[Player.skills.Length];
        else if (show == UpgradePanel.Talents) instance.selectedTalent = Talent.None;
    }

    /// <summary>
    /// Closes the panel only when it is open on tab 2, the map, and opens it on the map only from
    /// no mode; in any other state nothing happens.
    /// </summary>
    public static void ToggleMap() {
        if (mode == UIMode.InformationPanel && instance.infoTab == 2) mode = UIMode.None;
        else if (mode == UIMode.None) {
            // DoInformationPanel consumes this flag on its next Repaint by scrolling so the player
            // icon is centred, then clears it.
            instance.centerMapOnPlayer = true;
            instance.infoTab = 2;
            instance.OpenInformationPanel();
        }            
    }
    
    public virtual void OpenInformationPanel() {
        showPlayerUpgrades = UpgradePanel.None;
        showLeftPopup = false;
        // An infinite y asks tab 0's scroll for its far bottom end; limiting that value is left to
        // the scroll view.
        infoScroll[0].position = new Vector2(0, Mathf.Infinity);
        mode = UIMode.InformationPanel;
    }

    public virtual void DoInformationPanel() {
        // Screens at least 1024 wide use infoRect; narrower ones pass an empty rect and rely on
        // BottomDoNotOverlap alignment to place the popup.
        BeginPopup("Information", screenWidth >= 1024? infoRect : new Rect(0, 0, 0, 0), screenWidth >= 1024? MenuAlign.InformationMode : MenuAlign.BottomDoNotOverlap);
        GUILayout.BeginHorizontal();
        if (Event.current.type == EventType.Repaint) {
            // h moves between tabs, clamped to 0..infoTabs.Length-1; v adds -30 per unit to the
            // current tab's scroll velocity.
            int h = input.GetAxisHStepped();
            if (h < 0 && infoTab > 0) infoTab--;
            if (h > 0 && infoTab < infoTabs.Length-1) infoTab++;
            int v = input.GetAxisV();
            infoScroll[infoTab].velocity += new Vector2(0, v * -30);
        }
        // Toggle returns true for the current tab on every event, so reassigning infoTab is
        // harmless, and while the map is shown SkipTutorial("map") is called repeatedly.
        for (int i = 0; i < infoTabs.Length; i++)
            if (GUILayout.Toggle(i == infoTab, infoTabs[i], "InfoTab")) {
                infoTab = i;
                if (infoTab == 2) SkipTutorial("map");
            }
        if (GUILayout.Button(crossOutIcon, "InfoCloseButton")) mode = UIMode.None;
        GUILayout.EndHorizontal();
        GUILayout.BeginVertical("InfoPage");
        // Each tab keeps its own scroll state in infoScroll; this Begin pairs with End after the
        // switch.
        infoScroll[infoTab].Begin(infoScrollViewStyle);
        // playerRect stays empty unless the map tab draws the player icon, and the centring step
        // below reads it.
        Rect playerRect = new Rect();
        switch(infoTab) {
        case 0:
            // Tab 0 keeps messages containing infoSearch as a case-sensitive substring; an empty
            // search shows all of them.
            foreach (string trigger in messagesOld) if (string.IsNullOrEmpty(infoSearch) || trigger.IndexOf(infoSearch) >= 0) GUILayout.Label(trigger);
            break;
        case 1:
            // Tab 1 lists non-dummy types that became identified during play, so identified but
            // not preIdentified.
            foreach (ItemType type in Dungeon.instance.itemTypes) if (!type.Dummy() && type.identified) if (!type.preIdentified) {
                    if (type.category == ItemCategory.Food && type.appearance.name.IndexOf(" ") >= 0) continue;
                    // The names are compared with spaces removed; when they match, as with "Long
                    // Sword" and "LongSword", nothing is revealed and the row is skipped.
                    string i = type.identifiedName.Replace(" ", string.Empty);
                    string a = type.appearance.name.Replace(" ", string.Empty);
                    if (a == i) continue;
                    // The compare strings are replaced by display labels, and the search keeps the
                    // row if either label contains the text.
                    i = type.Label(true, false, true);
                    a = type.Label(false, false, true);
                    if (!string.IsNullOrEmpty(infoSearch) && i.IndexOf(infoSearch) < 0 && a.IndexOf(infoSearch) < 0) continue;
                    GUILayout.BeginHorizontal();
                    
                    float size = infoIconSize;
                    Rect r = GUILayoutUtility.GetRect(size, size, GUILayout.ExpandWidth(false));
                    Texture icon = type.Icon();
                    float magnification = infoIconMagnification * Dungeon.categoryIconMagnification[(int)type.category];
                    // bump grows the icon around its cell. Size 32 with magnification 1.5 gives
                    // bump 8, so the icon is drawn 48 wide, starting 8 px left of the cell, with
                    // its height following the texture's aspect ratio.
                    float bump = size*(magnification-1)/2;
                    Rect r2 = new Rect(r.x-bump, r.y-bump*icon.height/icon.width, size+bump+bump, (size+bump+bump)*icon.height/icon.width);
                   GUI.DrawTexture(r2, icon);
                    
                    GUILayout.BeginVertical();
                    GUILayout.Label(i);
                    GUILayout.Label(a, labelSmallStyle);
                    GUILayout.EndVertical();
                    GUILayout.EndHorizontal();
                }
            break;
        case 2:
            // Tab 2 draws each map texture Minimap reports, placed by its offset inside the
            // overall bounds with separate horizontal and vertical scales.
            float scale = mapOverviewScale.x, verticalScale = mapOverviewScale.y;
            int[] mapKeys = Minimap.MapKeys();
            Rect mapBounds = Minimap.MapBounds();
            
            int left = mapOverviewMargins.left, right = mapOverviewMargins.right, top = mapOverviewMargins.top, bottom = mapOverviewMargins.bottom;
            // Reserves layout space for the whole scaled bounds plus margins, so the scroll view
            // can reach every part of the map.
            Rect rectB = GUILayoutUtility.GetRect(mapBounds.width*scale+left+right, mapBounds.height*verticalScale+top+bottom, GUILayout.ExpandWidth(false), GUILayout.ExpandHeight(false));
            Vector2 playerPosition = Vector2.zero;
            foreach (int key in mapKeys) {
                Vector2 offset = Minimap.MapOffset(key);
                int depth = Minimap.MapDepth(key);
                Texture2D texture = Minimap.MapTexture(key);
                // Subtracting the bounds origin puts the bounds' corner at the margin. With
                // bounds.x -100, offset.x -100 and scale 2, x becomes left + rectB.x.
                Rect rectC = new Rect (left + offset.x*scale + rectB.x - mapBounds.x*scale, top + offset.y*verticalScale + rectB.y - mapBounds.y*verticalScale, texture.width*scale, texture.height*verticalScale);
                // Moving y down by the height and negating the height makes DrawTexture draw the
                // map flipped vertically; afterwards rectC.y + rectC.height is the top edge on
                // screen.
                rectC.y += rectC.height;
                rectC.height = -rectC.height;
                infoMapXOffset = 0;
                rectC.x += infoMapXOffset;
                GUI.DrawTexture(rectC, texture);
                if (depth == 0) GUI.Label(new Rect(0, rectC.y + rectC.height - 20, 0, 20), "The Surface");
                // Integer division groups depths by three: depths 0-2 read "100 feet" and depths
                // 3-5 read "200 feet".
                GUI.Label(new Rect(0, rectC.y - 40, 0, 20), ((depth/3+1)*100) + " feet");
                // Only the map whose texture is the live minimap's gets the player marker; map
                // pixels are scaled to the drawn rect, and the negative height handles the flip.
                if (texture == Minimap.instance.texture) {
                    playerPosition = Minimap.instance.WorldToMapPoint(Player.creature.transform.position, key);
                    playerPosition = new Vector2(rectC.x + playerPosition.x*rectC.width/texture.width, rectC.y + rectC.height - playerPosition.y*rectC.height/texture.height);
                }
                // Each map key covers the layers depth, depth+1 and depth+2, matching the
                // three-depth grouping of the feet label; null layers are skipped.
                for (int layer = 0; layer < 3; layer++) {
                    MapLayer mapLayer = Dungeon.GetMapLayer(depth+layer);
                    if (mapLayer != null)
                        foreach (Room room in mapLayer.rooms) if (room.EverVisited() || room.magicMapped) {
                            // The loop ends only when SpecialWallsAtIndex yields a falsy wall; j
                            // is incremented inside the call, so continue still moves to the next
                            // index.
                            for (int j = 0; ;) {
                                SpecialWalls wall = room.SpecialWallsAtIndex(j++);
                                if (!wall) break;
                                if (!wall.ShowOnMap()) continue;
                                Vector2 v = Minimap.instance.WorldToMapPoint(wall.transform.position, key);
                                v = new Vector2(rectC.x + v.x*rectC.width/texture.width, rectC.y + rectC.height - v.y*rectC.height/texture.height);
                                Texture mapIcon = wall.MapIcon();
                                // An icon is drawn tinted, as a 16 px square just above the point,
                                // and GUI.color is reset so later widgets are not tinted; walls
                                // without an icon show their type's text label instead.
                                if (mapIcon) {
                                    GUI.color = wall.MapColor();
                                    GUI.Label(new Rect(v.x-8, v.y-14, 16, 16), mapIcon);
                                    GUI.color = Color.white;
                                }
                                else GUI.Label(new Rect(v.x-8, v.y-16, 1, 20), wall.type.mapLabel);
                            }
                            // Every visited room scans the full stone list, keeping only unowned,
                            // active stones that sit in that room.
                            foreach (PortalStone stone in Dungeon.instance.allPortalStones) if (stone.owner == null) if (stone.IsActive()) if (stone.CurrentRoom() == room) {
                                Vector2 v = Minimap.instance.WorldToMapPoint(stone.transform.position, key);
                                v = new Vector2(rectC.x + v.x*rectC.width/texture.width, rectC.y + rectC.height - v.y*rectC.height/texture.height);                        
                                GUI.Label(new Rect(v.x - 32, v.y - 20, 64, 32), stone.Icon());
                            }
                        }
                }
            }
            // The icon is centred on the point horizontally, with its bottom edge on the point. If
            // no key used the live minimap texture, playerPosition stays zero and the icon sits at
            // the origin.
            playerRect = new Rect(playerPosition.x - playerMapIconOverview.width/2, playerPosition.y - playerMapIconOverview.height, playerMapIconOverview.width, playerMapIconOverview.height);
            GUI.DrawTexture(playerRect, playerMapIconOverview);

            break;
        }
        
        GUILayout.FlexibleSpace();
        infoScroll[infoTab].End();
        // GetLastRect after End gives the scroll view's own rect, so the scroll position is set to
        // the player's point minus half the viewport; clearing the flag then leaves scrolling to
        // the user.
        if (centerMapOnPlayer && Event.current.type == EventType.Repaint) {
            Rect r = GUILayoutUtility.GetLastRect();
            infoScroll[infoTab].position = new Vector2(playerRect.x - r.width/2, playerRect.y - r.height/2);
            centerMapOnPlayer = false;
        }
        
        GUILayout.FlexibleSpace();
        GUILayout.Space(12);
        
        GUILayout.EndVertical();
        // The search row is hidden on the map tab.
        if (infoTab != 2) {
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label("Search:");
            // Focus is requested for the control named "Search" on every event, so typing goes to
            // the search field.
            GUI.FocusControl("Search");
            GUI.SetNextControlName("Search");
            // Input is limited to 20 characters and newlines are stripped; the cross button clears
            // the search.
            infoSearch = GUILayout.TextField(infoSearch, 20, GUILayout.MinWidth(300)).Replace("\n", string.Empty);
            if (GUILayout.Button(crossOutIcon, toolButtonStyle)) infoSearch = string.Empty;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();        
        }
        EndPopup();
    }
    
    public static Texture ButtonBarIcon(string button) {
        // Matches by prefab name and skips null slots; the first match wins. When nothing matches,
        // the method logs an error and returns null.
        foreach (BarButton b in instance.defaultButtonBar) if (b != null) if (b.prefab.name == button) return b.Icon();
        Debug.LogError("No icon for " + button);
        return null;
    }
    
    public static string ButtonBarLabel(string button) {
        foreach (BarButton b in instance.defaultButtonBar) if (b != null) if (b.prefab.name == button) return b.text;
        Debug.LogError("No button for " + button);
        return null;
    }
    
    public virtual bool DoButtonBar(ButtonBarType bbt) {
        // Returns whether a button was activated during this event. On Layout it draws nothing and
        // reports true only for ConfirmCancel bars.
        if (Event.current.type == EventType.Layout) return bbt == ButtonBarType.ConfirmCancel;     

        // A negative count means not computed yet; the count of buttons flagged
        // mobileSpecialPosition is computed once and then cached.
        if (nMobileSpecialPosition < 0) {
            nMobileSpecialPosition = 0;
            foreach (BarButton b in defaultButtonBar) if (b != null) if (b.mobileSpecialPosition) nMobileSpecialPosition++;
        }
        
        // On mobile without compactMode the screen is shared among the ordinary buttons: 1080 px
        // with 12 buttons, 3 of them special, gives 1080/9 = 120 px each.
        int desiredButtonWidth = mobile ? (compactMode ? barButtonWidthMobile : Mathf.FloorToInt(screenWidth / (defaultButtonBar.Length-nMobileSpecialPosition))) : barButtonWidth;
        // Mobile compact mode uses the whole default list. Otherwise the slot count is how many
        // buttons fit, and non-compact mobile adds back the special ones, which are placed apart:
        // 1080/120 = 9, plus 3 gives 12.
        int maxButtons = !mobile || !compactMode ? Mathf.FloorToInt(screenWidth/desiredButtonWidth) : defaultButtonBar.Length;
        if (mobile && !compactMode) maxButtons += nMobileSpecialPosition;

        // The layout is rebuilt only on the first call or when the slot count changes; otherwise
        // the rect cached on each BarButton is reused.
        if (buttonBar == null || maxButtons != buttonBar.Length) {
            int right = defaultButtonBar.Length-1;
            buttonBar = new BarButton[maxButtons];
            int left = maxButtons-1;
            int buttonBarCount = 0;
            // Walks defaultButtonBar from its end. Left-aligned buttons fill from the front in
            // reverse order, and the rest fill from the back, so the last defaults land at the
            // right; desktop drops ConfirmCancel-usage buttons, and when slots run out the
            // earliest remaining defaults get none.
            for (; right >= 0; right--) {
                BarButton barButton = defaultButtonBar[right];
                if (barButton != null) {
                    if (barButton.leftAlignOnDesktop)
                        if (!mobile || !compactMode && !barButton.mobileSpecialPosition) {
                            buttonBar[buttonBarCount++] = barButton;
                            continue;
                        }
                    if (!mobile && barButton.mobileUsage == BarButtonUsage.ConfirmCancel) continue;
                    if (left >= 0) buttonBar[left--] = barButton;
                }
            }

            int w = desiredButtonWidth - barButtonStyle.margin.horizontal;
            int h = mobile? barButtonHeightMobile : (buttonBarHeight - barButtonStyle.margin.vertical);
            // Centres the row of ordinary slots. On a 1000 px desktop screen, 9 slots of 100 give
            // (1000 - 900)/2 = 50, plus the left margin; mobile compact mode starts at 0.
            int x0 = mobile && compactMode ? 0 : (int)( (screenWidth - (mobile? maxButtons - nMobileSpecialPosition : maxButtons) * desiredButtonWidth)/2 + barButtonStyle.margin.left);
            int x = x0;
            // Empty slots still advance x, so gaps keep the spacing.
            for (int i = 0; i < maxButtons; i++) {
                BarButton b = buttonBar[i];
                if (b != null) {
                    if (mobile) {
                        // Special or compact buttons go on a posX/posY grid: non-negative posX
                        // counts from x0, negative posX from the right edge, and each posY step
                        // raises the button by one height.
                        if (!compactMode && !b.mobileSpecialPosition) {
                            b.rect = new Rect(x, screenHeight - buttonBarHeight, w, h);
                            x += desiredButtonWidth;
                        }
                        else b.rect = new Rect(b.posX >= 0? b.posX * w + x0 : screenWidth + b.posX * w - x0, screenHeight - h * (1+b.posY), w, h);
                    }
                    else {
                        b.rect = new Rect(x, screenHeight - buttonBarHeight, w, h);
                        x += desiredButtonWidth;
                    }
                }
                else x += desiredButtonWidth;
            }
        }
        
        // On desktop the bar reacts only while the mouse is over its strip; on mobile and in
        // ChooseButton mode it always reacts. A bar that does not react is drawn dimmed.
        bool barSensitive = mobile || new Rect(0, screenHeight - buttonBarHeight, screenWidth, buttonBarHeight).Contains(mousePosition);
        if (mode == UIMode.ChooseButton) barSensitive = true;
        GUI.color = !barSensitive? buttonBarDimColor : buttonBarHoverColor;
        
        bool pressedAButton = false;
        if (mode == UIMode.ChooseButton) if (Event.current.type == EventType.Repaint) {
            int h = input.GetAxisHStepped();
            // Compact mobile navigation uses two columns, posX 0 and -1. h switches column, v
            // moves the row by one, and the first shown button matching both is chosen; if none
            // matches, the choice stays the same.
            if (mobile && compactMode) {
                int v = input.GetAxisVStepped();
                if (v != 0 || h != 0) 
                    for (int i = 0; i < maxButtons; i++) {
                        BarButton b = buttonBar[i];
                        if (b != null) if (b.Shown(bbt)) if (b.posX == (buttonBar[chosenButton].posX != 0? (h < 0? 0 : -1) : (h > 0? -1 : 0))) if (b.posY == buttonBar[chosenButton].posY + v) {
                            chosenButton = i;
                            break;
                        }
                    }
            }
            else if (h != 0) {
                // Steps by h, skipping null or hidden slots. If the walk leaves the bar, the
                // previous choice is restored.
                int original = chosenButton;
                chosenButton += h;
                while (chosenButton < 0 || chosenButton >= maxButtons || buttonBar[chosenButton] == null || !buttonBar[chosenButton].Shown(bbt)) {
                    chosenButton += h;
                    if (chosenButton < 0 || chosenButton >= maxButtons) {
                        chosenButton = original;
                        break;
                    }                    
                }
            }
        }
        
        for (int i = 0; i < maxButtons; i++) {
            BarButton b = buttonBar[i];
            if (b != null) if (b.Shown(bbt)) {
                GUIStyle style = barButtonStyle;
                Rect rect = b.rect;
                bool mouseOver = rect.Contains(mousePosition);
                
                if (mode == UIMode.ChooseButton) {
                    // In ChooseButton mode, hover means being the chosen slot rather than being
                    // under the pointer.
                    mouseOver = i == chosenButton;
                    if (mouseOver) if (mobile) style = barButtonMobileFocusStyle;
                }
                
                if (mouseOver) {
                    // On mobile, a held touch over a button counts as a press; on desktop the
                    // focus sound plays once for each newly hovered slot, tracked by lastFocus.
                    if (mobile) {
                        if (Input.GetMouseButton(0)) pressedAButton = true;
                    }
                    else if (lastFocus != i) {
                            lastFocus = i;
                            Sound.UIfocus.PlayUI();
                        }
                }
                
                bool pushed = false;
                Texture icon = b.Icon();
                if (icon) {
                    pushed = GUI.Button(rect, string.Empty, style);
                    // Hovered desktop icons are enlarged by buttonBarFocusMagnification and keep
                    // their aspect ratio. The caption rect extends 200 px past each side, so long
                    // text can overhang the button.
                    float iw = !mouseOver || mobile? buttonBarIconWidth : buttonBarIconWidth*buttonBarFocusMagnification;
                    float ih = iw*icon.height/icon.width;
                    GUI.DrawTexture(new Rect(rect.x + (rect.width-iw)/2, barButtonIconY + rect.y + (rect.height-ih)/2, iw, ih), icon);
                    if (mouseOver && !mobile)
                        OutlineText(new Rect(rect.x - 200, rect.y, rect.width + 400, screenHeight - rect.y), b.text, barButtonCaptionStyle);
                }
                else pushed = GUI.Button(rect, b.text, style);
                
                if (mode == UIMode.ChooseButton) {
                    // In ChooseButton mode the GUI.Button result is replaced: only the chosen slot
                    // counts, and only on the inventory input's up event, which also ends the
                    // mode.
                    if (pushed = i == chosenButton && input.inventory.UpEvent()) mode = UIMode.None;
                }
                
                if (pushed) {
                    Sound.UIconfirm.PlayUI();
                    // ConfirmCancel bars only record a state: Confirm for the "Confirm" command,
                    // Cancel for anything else. Inventory bars reset messageAnswer, end the mode,
                    // and do not send "UseInventory" to the player.
                    if (bbt == ButtonBarType.ConfirmCancel)
                        confirmCancelState = b.playerCommand == "Confirm"? ConfirmCancelState.Confirm : ConfirmCancelState.Cancel;
                    else {
                        if (bbt == ButtonBarType.Inventory) {
                            messageAnswer = 0;
                            StartCoroutine(EndMode());
                        }
                        if (bbt != ButtonBarType.Inventory || b.playerCommand != "UseInventory") Player.DoCommand(b.playerCommand);
                    }
                    pressedAButton = true;
                }
                // The back input also ends inventory mode and counts as a press.
                if (bbt == ButtonBarType.Inventory && input.back.DownEvent()) {
                    StartCoroutine(EndMode());
                    pressedAButton = true;
                }
            }
        }
        
        rerenderIcons = false;
        return pressedAButton;
    }

    public static void ChooseInventoryAction() {
        // Without a built bar this does nothing. If no slot has "UseInventory", chosenButton keeps
        // its earlier value.
        if (instance.buttonBar == null) return;
        for (int i = 0; i < instance.buttonBar.Length; i++)
            if (instance.buttonBar[i] != null) if (instance.buttonBar[i].playerCommand == "UseInventory") {
                instance.chosenButton = i;
                break;
            }            
        mode = UIMode.ChooseButton;
    }
    
    /// <summary>
    /// The factor (sin + 2) * .5 swings between 0.5 and 1.5 with a period of about 1.57 s,
    /// multiplying every channel including alpha. Real time keeps it pulsing when game time is
    /// scaled.
    /// </summary>
    public static Color PulseColor() { return (Mathf.Sin(4*Time.realtimeSinceStartup)+2)*.5f*new Color(1,1,1,1); }
    
    public virtual void DoPlayerCharacterSheet(bool skillsUpgradable, bool talentsUpgradable) {
        // The title is indexed by the open panel, and any open panel gets the extended area.
        BeginPopup(upgradePanelTitle[(int)showPlayerUpgrades], showPlayerUpgrades == UpgradePanel.None? popupLeftArea : popupLeftAreaExtended, MenuAlign.Top);
        if (showPlayerUpgrades == UpgradePanel.None) {
            GUILayout.BeginVertical();
            DoCharacterSheet(Player.creature);
            skillUpgradePoints = null;
            GUILayout.Space(2);
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical();
            if (input.Button("More...", "UnspacedButton")) OpenInformationPanel();
            if (input.Button("OK", "UnspacedButton")) showLeftPopup = false;
            GUILayout.EndVertical();
            GUILayout.BeginVertical();
            // A button pulses only when upgrades are pending and the caller allows upgrading; the
            // colour is reset after each button.
            if (Player.talentUpgradesAvailable != 0) if (talentsUpgradable) GUI.color = PulseColor();
            if (input.Button("Talents...", "UnspacedButton")) ShowCharacterSheet(UpgradePanel.Talents);
            GUI.color = Color.white;
            if (Player.skillUpgradesAvailable != 0) if (skillsUpgradable) GUI.color = PulseColor();
            if (input.Button("Skills...", "UnspacedButton")) { SkipTutorial("skillup"); ShowCharacterSheet(UpgradePanel.Skills); }
            GUI.color = Color.white;
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
        }
        else if (showPlayerUpgrades == UpgradePanel.Skills) {
            // Each panel returns true when its close cross is pressed, which hides the popup.
            // showPlayerUpgrades is not reset, so ShowCharacterSheet later keeps that same panel.
            if (SkillUpgradePanel(skillsUpgradable)) showLeftPopup = false;
        }
        else if (showPlayerUpgrades == UpgradePanel.Talents) if (TalentUpgradePanel()) showLeftPopup = false;
        EndPopup();
    }

    /// <summary>
    /// Draws a 3×3 talent grid with the selected talent's details beside it, and returns true when
    /// the corner cross is clicked.
    /// </summary>
    bool TalentUpgradePanel() {
        GUI.color = popupColor;
        float a = .7f; Color color = GUI.color; color.a = a; GUI.color = color;

        GUILayout.BeginHorizontal();
        GUI.color = Color.white;
        GUILayout.BeginVertical();
        GUILayout.BeginHorizontal();

        Talent[] talentArray = Player.TalentsAvailable();
        int h = Event.current.type != EventType.Repaint? 0 : input.GetAxisHStepped();
        int v = Event.current.type != EventType.Repaint? 0 : input.GetAxisVStepped();
        if (h != 0 || v != 0) {
            int row = System.Array.IndexOf(talentArray, selectedTalent);
            // Moves through the list as a grid three wide, wrapping. With 9 talents, index 1 and v
            // = 1 gives (1 - 3 + 9) % 9 = 7; with nothing selected, IndexOf gives -1, so h = 1
            // selects index 0.
            row = (row+h-v*3+talentArray.Length) % talentArray.Length;
            selectedTalent = talentArray[row];
        }
        
        for (int i = 0; i < talentArray.Length; i++) {
            Talent talent = talentArray[i];
            Stat stat = Player.talents[(int)talent];
            // Clicking the selected talent deselects it; the overlay label marks the selection.
            if (talent == selectedTalent) {
                if (GUILayout.Button(new GUIContent(stat.name, TalentIcon(talent)), "TalentButton", GUILayout.Width(talentIconSize.x), GUILayout.Height(talentIconSize.y)))
                    selectedTalent = Talent.None;
                GUI.Label(GUILayoutUtility.GetLastRect(), talentButtonSelected, "TalentButton");
            }
            else if (GUILayout.Button(new GUIContent(stat.name, TalentIcon(talent)), "TalentButton", GUILayout.Width(talentIconSize.x), GUILayout.Height(talentIconSize.y)))
                selectedTalent = talent;
            if (stat.Value() > 0) {
                Rect r = GUILayoutUtility.GetLastRect();
                // The level icon index is the level minus one, so level 1 uses talentLevelIcon[0].
                GUI.Label(r, talentLevelIcon[(int)(stat.Value()-1)], "TalentLevel");
            }

            // Rows break after indices 2 and 5, giving three buttons per row, with spacing after
            // every button except index 8.
            if (i == 2 || i == 5) {
                GUILayout.EndHorizontal();
                GUILayout.Space(10);
                GUILayout.BeginHorizontal();
            }
            else if (i != 8) GUILayout.Space(10);
        }
        
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.Space(25);
        
        GUILayout.BeginVertical();
        if (selectedTalent == Talent.None) {
            GUILayout.Space(60);
            GUILayout.Label(Player.talentUpgradesAvailable == 0? "Select a Talent to view." : "Select a Talent to view or upgrade.", labelCenterWrapStyle);
            if (Player.talentUpgradesAvailable > 0) GUILayout.FlexibleSpace();
        }
        else {
            Stat stat = Player.talents[(int)selectedTalent];
            float level = stat.Value();
            GUILayout.Label(stat.name, labelBigCenterStyle);
            for (int i = 1; i <= 3; i++) {
                // A level is enabled when already owned, or when it is the next one and a point is
                // free. Owned levels use talentActiveColor: at level 1 with a point free, level 2
                // is enabled and white, and level 3 is greyed.
                GUI.enabled = Player.talentUpgradesAvailable > 0 && level == i - 1 || level > i - 1;
                GUI.color = level <= i - 1? Color.white : talentActiveColor;
                GUILayout.Label("Level " + i + ": " + Dungeon.talentDescription[(int)selectedTalent][i-1], labelSmallWrapStyle);
            }
            GUI.color = Color.white;
            GUI.enabled = true;
            if (Player.talentUpgradesAvailable > 0 && level < 3) { GUILayout.FlexibleSpace();
                // Either the button or the select input's up event spends one point, raises the
                // base value and applies the talent's knowledge.
                if (GUILayout.Button("Upgrade") || input.select.UpEvent()) {
                    Player.talents[(int)selectedTalent].valueBase++;
                    Player.talentUpgradesAvailable--;
                    Player.ApplySpecialKnowledge(selectedTalent);
                }
            }
        }
        if (Player.talentUpgradesAvailable == 0) { GUILayout.FlexibleSpace();
            GUILayout.Label("Next talent available at level " + (Player.creature.xpLevel + 1), labelCenterWrapStyle);
        }
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();
        // Takes a 30 px square from the panel's top-right corner and shifts it 15 right and 10 up,
        // so the close cross overhangs the edge.
        Rect rectB = GUILayoutUtility.GetLastRect();
        rectB.xMin = rectB.xMax - 30;
        rectB.yMax = rectB.yMin + 30;
        rectB.x += 15;
        rectB.y -= 10;
        return GUI.Button(rectB, crossOutIcon, toolButtonStyle);
    }
}

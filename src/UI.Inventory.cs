/*
 * Drives the game's modal popups drawn with Unity's immediate-mode GUI: item pickers over an
 * Inventory, plain icon lists and the per-item verb menu, plus menu navigation, error screens, a
 * web-player screenshot and login helpers. DoInventoryFiltered and DoList fill shared static state
 * (mode, selection type, title, buttons, callbacks), then return the WaitForDialogReply coroutine.
 * PopupInventory and PopupIconList read that state, build their rows and draw them through
 * DrawIconList inside a BeginPopup/EndPopup pair, which must be called in the same GUI pass
 * because each closes the layout groups the other opens. A pick sets messageAnswer (with
 * inventorySelectedItem or inventory.flags) and starts EndMode, while a MenuStackRecord stack lets
 * GoBackTo and GoBackInMenu restore an earlier menu and its focus.
 */
#pragma warning disable 114,219,414
public partial class UI : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Opens the inventory picker over inv and returns the coroutine to wait on. When a filter is
    /// given and no item passes it, it opens nothing and returns null.
    /// </summary>
    private static UnityEngine.YieldInstruction DoInventoryFiltered(Inventory inv, string title, string button, InventoryFilterCallback filter, string[] filterArgs)
    {
        // Clears the picked item, the verb callbacks and category folding, so a caller that wants
        // a verb menu must set the callbacks after this call returns.
        inventorySelectedItem = null;
        inventoryCallBackGetActions = null;
        inventoryCallBackDoAction = null;
        enableCategoryOpenClose = false;
        if (filter != null)
        {
            bool show = false;
            // The increment step of this loop tests item i and only then advances, so the loop
            // stops at the first passing item; with zero items show stays false.
            for (int i = 0; !show && i < (inv.items.Length); show = filter(inv.items[i], filterArgs), ++i)
                ;
            if (!show)
            {
                // The flags are reset even when the picker stays shut, so the caller finds nothing
                // ticked.
                inv.SetFlags(0);
                return null;
            }
        }
        mode = UIMode.Inventory;
        // A button text means the picker confirms ticked items with counts; with no button,
        // clicking a row picks it at once.
        inventorySelectionType = string.IsNullOrEmpty(button) ? SelectionType.Single : SelectionType.MultipleWithCounts;
        keyInventoryFocus = -1;
        // Item.Compare is also the order under which PopupInventory shows category headings.
        inventorySort = Item.Compare;
        inv.Sort();
        inv.SetFlags(0);
        // Cached labels are indexed by item position, so after the sort they are dropped and
        // rebuilt on demand by GetInventoryRowText.
        inventoryLabelCache = new string[inv.items.Length];
        inventory = inv;
        inventoryTitle = title;
        // On compact mobile single picks the cancel button is empty, and PopupInventory then also
        // ignores the Cancel and back inputs, because its cancel check needs a non-empty text.
        inventoryCancelButton = ((mobile && compactMode && string.IsNullOrEmpty(button)) ? string.Empty : "Cancel");
        inventoryButton = button;
        inventoryFilter = filter;
        inventoryFilterArgs = filterArgs;
        inventoryShop = null;
        messageText = string.Empty;
        // A zero width means no verb menu anchor, so DrawIconList opens no action window until a
        // row is chosen again.
        instance.actionItemRect.width = ((float)(0));
        // A fresh Flickable starts the list scrolled to the top.
        svFrom = new Flickable();
        menuActions = null;
        inventoryAllowNotAny = false;
        System.GC.Collect();
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }
    /// <summary>
    /// Orders heavier items first, because b is compared to a, and falls back to Item.Compare on
    /// equal weight. For weights 3 (a) and 5 (b), 5.CompareTo(3) is positive, so a sorts after b.
    /// </summary>
    public static int ByWeight(Item a, Item b)
    {
        int c = b.type.weight.CompareTo(a.type.weight);
        return c == 0 ? Item.Compare(a, b) : c;
    }
    /// <summary>
    /// Re-sorts the open inventory. The comparison is stored so PopupInventory can tell whether
    /// headings still apply; every tick is reset, and the label cache is renewed because item
    /// indices move.
    /// </summary>
    public static void SortInventory(System.Comparison<Item> f)
    {
        inventorySort = f;
        inventory.Sort(f);
        inventory.SetFlags(0);
        inventoryLabelCache = new string[inventory.items.Length];
    }
    /// <summary>
    /// The message is set after the base DoList call, because that call clears messageText.
    /// </summary>
    public static UnityEngine.YieldInstruction DoList(string[] texts, UnityEngine.Texture[] icons, string title, string message)
    {
        UnityEngine.YieldInstruction w = DoList(texts, icons, title);
        messageText = message;
        return w;
    }
    /// <summary>
    /// The buttons are drawn by PopupIconList from the last to the first, and each answers -1 -
    /// index.
    /// </summary>
    public static UnityEngine.YieldInstruction DoList(string[] texts, UnityEngine.Texture[] icons, string title, string message, string[] buttons)
    {
        UnityEngine.YieldInstruction w = DoList(texts, icons, title);
        messageText = message;
        messageAnswers = buttons;
        return w;
    }
    /// <summary>
    /// The selection type is set after the base call, which always sets Single. With None, rows are
    /// drawn as labels and Confirm closes the list.
    /// </summary>
    public static UnityEngine.YieldInstruction DoListNoSelect(string[] texts, UnityEngine.Texture[] icons, string title, string message)
    {
        UnityEngine.YieldInstruction w = DoList(texts, icons, title);
        inventorySelectionType = SelectionType.None;
        messageText = message;
        return w;
    }
    /// <summary>
    /// Opens a list of texts with optional icons. When icons is not null, it must have at least as
    /// many entries as texts, since both are read with the same row index.
    /// </summary>
    public static UnityEngine.YieldInstruction DoList(string[] texts, UnityEngine.Texture[] icons, string title)
    {
        mode = UIMode.List;
        inventorySelectionType = SelectionType.Single;
        keyInventoryFocus = -1;
        listText = texts;
        listIcon = icons;
        inventoryTitle = title;
        messageText = string.Empty;
        // Extras, buttons, the verb menu and the list callbacks from an earlier list are cleared,
        // so any of them must be set after this call returns.
        messageExtra = null;
        messageAnswers = null;
        menuActions = null;
        doubleDownInput = null;
        instance.actionItemRect.width = ((float)(0));
        iconListActionsCallback = null;
        iconListCallBackDoAction = null;
        svFrom = new Flickable();
        System.GC.Collect();
        return instance.StartCoroutine(instance.WaitForDialogReply());
    }
    /// <summary>
    /// Swaps the contents of the open list without resetting focus or scroll, so a focus index past
    /// the new end no longer matches a row.
    /// </summary>
    public static void UpdateList(string[] texts, UnityEngine.Texture[] icons)
    {
        listText = texts;
        listIcon = icons;
    }
    public static void SetCurrentMessageText(string t)
    {
        messageText = t;
    }
    /// <summary>
    /// Turns a layout rect into screen pixels. Values from -1 to 1, both ends included, are
    /// fractions of the screen, negative x or y count from the right or bottom edge, and a width or
    /// height of zero or less is added to the full size. For 800 wide, x -0.5 with width 0.25
    /// becomes x -400 and width 200, then x 400.
    /// </summary>
    public static UnityEngine.Rect AdjustScreenNegatives(UnityEngine.Rect area)
    {
        if ((!(area.x < -1)) && (!(area.x > 1)))
            area.x = area.x * screenWidth;
        if ((!(area.y < -1)) && (!(area.y > 1)))
            area.y = area.y * screenHeight;
        if ((!(area.width < -1)) && (!(area.width > 1)))
            area.width = area.width * screenWidth;
        if ((!(area.height < -1)) && (!(area.height > 1)))
            area.height = area.height * screenHeight;
        // The negated tests also send NaN into the offset branch.
        if (!(area.x >= 0))
            area.x = area.x + screenWidth;
        if (!(area.y >= 0))
            area.y = area.y + screenHeight;
        if (!(area.width > 0))
            area.width = area.width + screenWidth;
        if (!(area.height > 0))
            area.height = area.height + screenHeight;
        // A rect running past the right edge is moved left, keeping its width, so it ends at the
        // screen edge.
        if (!(area.xMax <= screenWidth))
        {
            area.x = area.x - (area.xMax - screenWidth);
            area.xMax = screenWidth;
        }
        if (!(area.yMax <= screenHeight))
        {
            area.y = area.y - (area.yMax - screenHeight);
            area.yMax = screenHeight;
        }
        // A rect still starting left of zero is cut there. Setting xMax keeps the right edge and
        // setting x keeps the width: on an 800-wide screen, x 0 with width 1000 is moved to x
        // -200, then cut to x 0 with width 800.
        if (!(area.x >= 0))
        {
            area.xMax = area.xMax + area.x;
            area.x = ((float)(0));
        }
        if (!(area.y >= 0))
        {
            area.yMax = area.yMax + area.y;
            area.y = ((float)(0));
        }
        return area;
    }
    /// <summary>
    /// Draws the content of f between BeginPopup and EndPopup, so f only adds layout inside the
    /// popup box.
    /// </summary>
    public static void DoPopup(System.Action f, string title, UnityEngine.Rect area, MenuAlign align)
    {
        instance.BeginPopup(title, area, align);
        f();
        instance.EndPopup();
    }
    /// <summary>
    /// Uses bottom alignment when none is given.
    /// </summary>
    private void BeginPopup(string title, UnityEngine.Rect area)
    {
        UI self = this;
        self.BeginPopup(title, area, MenuAlign.Bottom);
    }
    /// <summary>
    /// Opens the screen area and the nested layout groups of a popup box. menuAlign is stored so
    /// EndPopup closes the same groups, so it must not change before EndPopup runs.
    /// </summary>
    private void BeginPopup(string title, UnityEngine.Rect area, MenuAlign align)
    {
        menuAlign = align;
        area = AdjustScreenNegatives(area);
        currentPopupArea = area;
        UnityEngine.GUILayout.BeginArea(area);
        UnityEngine.GUI.color = popupColor;
        bool loaderMain = false;
        // The main menu of scene 0 uses its own content colour.
        if (((UnityEngine.Application.loadedLevel == 0) && (menu == Menu.Main)) && (mode == UIMode.Menus))
            loaderMain = true;
        // Centred layouts, and icon lists on mobile, are wrapped in a vertical and a horizontal
        // group so flexible spaces can centre the box; CenterVFull leaves out the top space so the
        // box starts at the top.
        if ((((menuAlign == MenuAlign.Center) || (menuAlign == MenuAlign.CenterVFull)) || ((menuAlign == MenuAlign.IconList) && mobile)))
        {
            UnityEngine.GUILayout.BeginVertical();
            if (menuAlign != MenuAlign.CenterVFull)
                UnityEngine.GUILayout.FlexibleSpace();
            UnityEngine.GUILayout.BeginHorizontal();
        }
        // This leading space pushes the box down, or to the middle inside the centring group; Top
        // and Full boxes start at the top-left.
        if ((menuAlign != MenuAlign.Top && menuAlign != MenuAlign.Full))
            UnityEngine.GUILayout.FlexibleSpace();
        if (menuAlign == MenuAlign.Full)
            UnityEngine.GUILayout.BeginVertical(string.IsNullOrEmpty(title) ? popupStyleFullUntitled : popupStyle);
        else
            UnityEngine.GUILayout.BeginVertical(popupStyle);
        UnityEngine.GUI.color = popupContentColor;
        if (loaderMain)
            UnityEngine.GUI.color = popupContentColorLoaderMain;
        // Full popups use the untitled content style when there is no title, icon lists use their
        // own style, and all others use popupContentStyle.
        UnityEngine.GUILayout.BeginVertical(menuAlign != MenuAlign.Full ? menuAlign != MenuAlign.IconList ? popupContentStyle : popupIconListContentStyle : (string.IsNullOrEmpty(title) ? popupContentStyleFullUntitled : popupContentStyle));
        if (!string.IsNullOrEmpty(title))
        {
            UnityEngine.GUILayout.BeginHorizontal();
            UnityEngine.GUI.color = popupColor;
            UnityEngine.GUILayout.FlexibleSpace();
            UnityEngine.GUILayout.BeginHorizontal(popupTitleStyle, UnityEngine.GUILayout.ExpandWidth(false));
            UnityEngine.GUI.color = uiColor;
            UnityEngine.GUILayout.Label(title, "PopupTitleText");
            UnityEngine.GUILayout.EndHorizontal();
            UnityEngine.GUILayout.FlexibleSpace();
            UnityEngine.GUILayout.EndHorizontal();
        }
        else if (menuAlign != MenuAlign.Full)
            UnityEngine.GUILayout.Space(((float)(28)));
        UnityEngine.GUI.color = uiColor;
    }
    /// <summary>
    /// Closes the content and box groups opened by BeginPopup, then the centring wrapper and the
    /// screen area, in reverse order of opening.
    /// </summary>
    private void EndPopup()
    {
        UnityEngine.GUILayout.EndVertical();
        UnityEngine.GUILayout.EndVertical();
        // A trailing flexible space balances the leading one, except for Bottom, Full and desktop
        // icon lists.
        if (menuAlign != MenuAlign.Bottom)
            if (menuAlign != MenuAlign.IconList || mobile)
                if (menuAlign != MenuAlign.Full)
                    UnityEngine.GUILayout.FlexibleSpace();
        if ((((menuAlign == MenuAlign.Center) || (menuAlign == MenuAlign.CenterVFull)) || ((menuAlign == MenuAlign.IconList) && mobile)))
        {
            UnityEngine.GUILayout.EndHorizontal();
            if (menuAlign != MenuAlign.CenterVFull)
                UnityEngine.GUILayout.FlexibleSpace();
            UnityEngine.GUILayout.EndVertical();
        }
        UnityEngine.GUILayout.EndArea();
    }
    /// <summary>
    /// Draws n rows into flick and returns the row that was clicked or confirmed, or -1. With an
    /// icon function, a row whose icon is null becomes a plain heading that takes no focus, number
    /// key or click. Keyboard focus is kept in keyInventoryFocus, and the verb menu window opens
    /// from here while menuActions is set.
    /// </summary>
    public virtual int DrawIconList(Flickable flick, SelectionType seltype, int n, System.Func<int, string> text, System.Func<int, UnityEngine.Texture> icon, UnityEngine.GUIStyle itemStyle)
    {
        // A mouse press reaching the list while a verb menu is open closes that menu.
        if (menuActions != null && UnityEngine.Event.current.type == UnityEngine.EventType.MouseDown)
        {
            menuActions = null;
            actionItemRect.width = ((float)(0));
        }
        // g is the result, v stops the focus moving down more than one row per pass, k carries the
        // verb menu anchor to the next pass, and prev is the last selectable row (-2 before any).
        int g = -1;
        bool v = false;
        bool m = false;
        UnityEngine.Rect k = actionItemRect;
        bool wantsActions = true;
        bool wantsActions2 = menuActions != null;
        int prev = -2;
        UnityEngine.Rect iconrect = default(UnityEngine.Rect);
        UnityEngine.Rect iconrectfocus = default(UnityEngine.Rect);
        UnityEngine.Texture icx = null;
        // ord numbers visible selectable rows from 1 for the number keys.
        int ord = 1;
        // The stepped vertical axis is read only on Repaint, so focus moves one row per frame; a
        // negative step moves down.
        int adjust = ((UnityEngine.Event.current.type != UnityEngine.EventType.Repaint) ? 0 : input.GetAxisVStepped());
        UnityEngine.Rect r = default(UnityEngine.Rect);
        for (int io = 0; io < n; ++io)
        {
            if ((icon == null || icon(io)))
            {
                // At the first selectable row, focus starts there when nothing is focused and
                // either a down step comes in or focus is always shown.
                if (wantsActions)
                {
                    if (adjust < 0 || input.focusMode == FocusMode.AlwaysOn)
                        if (keyInventoryFocus == -1)
                        {
                            keyInventoryFocus = io;
                            v = true;
                        }
                    wantsActions = false;
                }
                // Moving down, the row after the focused one takes focus, and v stops the focus
                // moving again in this pass.
                if (!v && (adjust < 0 && keyInventoryFocus == prev))
                {
                    keyInventoryFocus = io;
                    v = true;
                }
                // Moving up, focus goes to the previous selectable row; at the top row, where prev
                // is below zero, it stays.
                if ((adjust > 0 && io == keyInventoryFocus && prev >= 0))
                {
                    keyInventoryFocus = prev;
                    m = true;
                }
                string t = text(io);
                // Only the first line goes on the button; the rest is drawn as a second line over
                // the same rect further down.
                int idx = t.IndexOf("\n"[0]);
                string nextline = string.Empty;
                if (idx >= 0)
                {
                    nextline = t.Substring(idx + 1);
                    t = t.Substring(((int)(0)), ((int)(idx + 1)));
                }
                // Rows are 54 high with icons and 30 without.
                flick.BeginHorizontal(((float)(((icon == null) ? 30 : 54))));
                // Rows outside the visible area skip drawing and numbering, so keys 1 to 9 count
                // from the first visible selectable row.
                if (flick.CurrentAreaVisible())
                {
                    if (keyInventoryFocus == io)
                        flick.Label(new UnityEngine.GUIContent(keyFocusMarker), keyFocusStyle);
                    else
                        flick.Label(new UnityEngine.GUIContent(string.Empty), keyFocusStyle);
                    switch (seltype)
                    {
                    case SelectionType.None:
                        flick.Label(new UnityEngine.GUIContent(t), itemMenuNoSelectStyle);
                        r = flick.GetLastRect();
                        break;

                    case SelectionType.Single:
                        // A row fires on Confirm when it has focus and there is no confirm button,
                        // on a select release, or on its number key. For example, the third
                        // visible selectable row fires on key 3 (Alpha0 + 3).
                        bool key = keyInventoryFocus == io && (Util.GetGUIButtonDown("Confirm") && inventoryButton == string.Empty || input.select.UpEvent()) || ord < 10 && Util.GetGUIKeyDown(((UnityEngine.KeyCode)(((int)(UnityEngine.KeyCode.Alpha0)) + ord)));
                        // While a verb menu is open, its row uses the current style and the others
                        // a dimmed style; otherwise rows with an inventory verb menu use the menu
                        // button style.
                        UnityEngine.GUIStyle ist = !wantsActions2 ? (inventoryCallBackGetActions == null ? itemStyle : itemMenuButtonStyle) : menuActionIndex != io ? itemMenuButtonDuringActionPopupStyle : itemMenuButtonCurrentStyle;
                        bool isb;
                        // On mobile the text is a label with a 50-wide button over its left end,
                        // so only that part takes taps.
                        if (mobile)
                        {
                            flick.Label(new UnityEngine.GUIContent(t), itemMenuButtonTextOnlyStyle);
                            UnityEngine.Rect lrect = flick.GetLastRect();
                            lrect.width = ((float)(50));
                            isb = UnityEngine.GUI.Button(lrect, string.Empty, ist);
                        }
                        else
                            isb = flick.Button(new UnityEngine.GUIContent(t), ist);
                        r = flick.GetLastRect();
                        // Presses are ignored while a verb menu is open.
                        if (isb || key)
                            if (!wantsActions2)
                            {
                                Sound.UIconfirm.PlayUI();
                                // A list with a verb callback opens that row's verb menu instead
                                // of returning the row.
                                if (iconListActionsCallback != null)
                                {
                                    menuActionIndex = io;
                                    menuActions = iconListActionsCallback(io);
                                    input.SetInitialFocus(((int)(0)));
                                }
                                else
                                    g = io;
                            }
                        // On Repaint, the open row's rect is moved from scroll content to screen
                        // coordinates by adding the visible area offset minus the scroll position
                        // and the popup origin. It anchors the verb menu window on the next pass.
                        if (UnityEngine.Event.current.type == UnityEngine.EventType.Repaint)
                        {
                            if (wantsActions2 && menuActionIndex == io)
                            {
                                k = flick.GetLastRect();
                                k.x = k.x + (flick.area.x - flick.position.x + currentPopupArea.x);
                                k.y = k.y + (flick.area.y - flick.position.y + currentPopupArea.y);
                            }
                        }
                        break;
                    }
                    ++ord;
                    if (!string.IsNullOrEmpty(nextline) && UnityEngine.Event.current.type == UnityEngine.EventType.Repaint)
                        UnityEngine.GUI.Label(r, nextline, itemMenuButtonSecondLineStyle);
                }
                flick.EndHorizontal();
                // Icons are drawn after the row on Repaint only, scaled by
                // Dungeon.categoryIconMagnification[4].
                if (icon != null && UnityEngine.Event.current.type == UnityEngine.EventType.Repaint)
                {
                    UnityEngine.Texture ic = icon(io);
                    UnityEngine.Rect ir = flick.GetLastRect();
                    UnityEngine.GUI.color = UnityEngine.Color.white;
                    UnityEngine.Vector2 iadj = !mobile ? iconOffset : iconOffsetMobile;
                    float mag = Dungeon.categoryIconMagnification[4];
                    // The focused row, or the hovered row when no key focus is set, is enlarged by
                    // iconFocusMagnification on desktop.
                    if (keyInventoryFocus == io || keyInventoryFocus == -1 && ir.Contains(UnityEngine.Event.current.mousePosition))
                    {
                        if (!mobile)
                            mag = mag * iconFocusMagnification;
                        float d;
                        // d grows each side equally: with iconWidth 40 and mag 1.5, d is 10 and
                        // the icon is 60 wide starting 10 pixels further left. The height keeps
                        // the texture's aspect ratio.
                        d = iconWidth * (mag - 1) / 2;
                        iconrectfocus = new UnityEngine.Rect(ir.x + iadj.x - d, ir.y + iadj.y - d * ic.height / ic.width, (iconWidth + d + d), (iconWidth + d + d) * ic.height / ic.width);
                        icx = ic;
                        // Desktop draws the enlarged icon after the loop, so it lies over the
                        // neighbouring rows.
                        if (mobile)
                            UnityEngine.GUI.DrawTexture(iconrectfocus, ic);
                        // lastFocus makes the focus sound play once per change of row.
                        if (lastFocus != io)
                        {
                            lastFocus = io;
                            Sound.UIfocus.PlayUI();
                        }
                    }
                    else
                    {
                        float d1;
                        d1 = iconWidth * (mag - 1) / 2;
                        UnityEngine.Rect ir2 = new UnityEngine.Rect(ir.x + iadj.x - d1, ir.y + iadj.y - d1 * ic.height / ic.width, (iconWidth + d1 + d1), (iconWidth + d1 + d1) * ic.height / ic.width);
                        UnityEngine.GUI.DrawTexture(ir2, ic);
                    }
                    if (keyInventoryFocus == io)
                        iconrect = ir;
                }
                prev = io;
            }
            else
                flick.Label(new UnityEngine.GUIContent(text(io)), itemMenuHeadingStyle);
        }
        // The Texture's bool test skips the draw when no row had the enlarged icon.
        if (!mobile && (bool)icx)
            UnityEngine.GUI.DrawTexture(iconrectfocus, icx);
        // The verb menu window uses the anchor saved on the previous pass, so it shows one pass
        // after the row is chosen. It spans from the top of the screen down to the anchor plus
        // actionMenuOffset, and ActionPopup pushes its buttons to the bottom.
        if (wantsActions2 && actionItemRect.width != ((float)(0)))
        {
            UnityEngine.Rect ins = new UnityEngine.Rect(actionItemRect.x + actionMenuOffset.x, ((float)(0)), actionItemRect.width, actionItemRect.y + actionMenuOffset.y);
            UnityEngine.GUILayout.Window(0, ins, new UnityEngine.GUI.WindowFunction(this.ActionPopup), string.Empty, "Label");
            UnityEngine.GUI.FocusWindow(0);
        }
        // The new anchor is kept for the next pass; k still holds the old one when the open row
        // was not repainted.
        actionItemRect = k;
        return g;
    }
    private string GetListText(int index)
    {
        return listText[index];
    }
    private UnityEngine.Texture GetListIcon(int index)
    {
        return listIcon[index];
    }
    /// <summary>
    /// Draws the list of UIMode.List with the rows from DoList or UpdateList and ends the mode on a
    /// pick or a button.
    /// </summary>
    private void PopupIconList(Flickable flick)
    {
        UI self_ = this;
        UnityEngine.Rect popup = popupArea;
        self_.BeginPopup(inventoryTitle, popup, MenuAlign.Bottom);
        if (!string.IsNullOrEmpty(messageText))
            UnityEngine.GUILayout.Label(messageText, "Message");
        flick.Begin();
        System.Func<int, UnityEngine.Texture> iconf = null;
        if (listIcon != null)
            iconf = GetListIcon;
        UnityEngine.GUIStyle sty = itemMenuButtonSingleStyle;
        // A row pick answers with its index, from 0 upward.
        int g = DrawIconList(flick, inventorySelectionType, (listText).Length, GetListText, iconf, sty);
        if (g >= 0)
        {
            messageAnswer = g;
            StartCoroutine(EndMode());
        }
        flick.End();
        UnityEngine.GUILayout.BeginHorizontal();
        if (messageAnswers != null && (messageAnswers).Length > 0)
        {
            // The buttons are drawn from last to first, so messageAnswers[0] is the rightmost and
            // plays the cancel sound. Button idx answers -1 - idx, so idx 0 gives -1 and idx 2
            // gives -3; negative answers never clash with rows.
            for (int idx = (messageAnswers).Length - 1; idx >= 0; --idx)
            {
                if (idx > 0)
                    UnityEngine.GUILayout.Space(((float)(20)));
                if (UnityEngine.GUILayout.Button(messageAnswers[idx]))
                {
                    if (idx == 0)
                        Sound.UIcancel.PlayUI();
                    else
                        Sound.UIconfirm.PlayUI();
                    messageAnswer = (-1 - idx);
                    StartCoroutine(EndMode());
                }
            }
        }
        else if (UnityEngine.GUILayout.Button("Cancel") || Util.GetGUIButtonDown("Cancel") || inventorySelectionType == SelectionType.None && Util.GetGUIButtonDown("Confirm"))
        {
            Sound.UIcancel.PlayUI();
            messageAnswer = -1;
            StartCoroutine(EndMode());
        }
        // In a services shop the player's coins are shown with the store credit: 120 coins with
        // credit 30 show "120+30", and credit -30 shows "120-30", since a negative int already
        // prints its minus sign.
        if ((bool)inventoryShop && inventoryShopMode == ShopMode.Services)
        {
            int u = Player.creature.inventory.TotalCoins();
            string q = u.ToString();
            u = u + inventoryShop.storeCredit;
            if (inventoryShop.storeCredit > 0)
                q = q + ("+" + inventoryShop.storeCredit);
            else if (inventoryShop.storeCredit < 0)
                q = q + inventoryShop.storeCredit;
            UnityEngine.GUILayout.Label(q, labelCenterStyle);
        }
        // The 200-pixel space takes the place of the custom buttons.
        if (messageAnswers == null || (messageAnswers).Length == 0)
            UnityEngine.GUILayout.Space(((float)(200)));
        UnityEngine.GUILayout.EndHorizontal();
        self_.EndPopup();
    }
    // The rows of the inventory popup: an item's index, or -1 - c for the heading of category c.
    private System.Collections.Generic.List<int> inventoryRows = new System.Collections.Generic.List<int>();
    private bool InventoryMultiple()
    {
        return inventorySelectionType == SelectionType.Multiple || inventorySelectionType == SelectionType.MultipleWithCounts;
    }
    /// <summary>
    /// Returns a row's text. A heading row -1 - c gives heading c (row value -3 gives heading 2);
    /// an item row gives its cached label.
    /// </summary>
    private string GetInventoryRowText(int row)
    {
        int i = inventoryRows[row];
        if (i < 0)
            return Dungeon.inventoryCategoryHeading[-1 - i];
        Item it = inventory.items[i];
        // The cache is rebuilt when the item count has changed.
        if (inventoryLabelCache == null || inventoryLabelCache.Length != inventory.items.Length)
            inventoryLabelCache = new string[inventory.items.Length];
        if (inventoryLabelCache[i] == null)
        {
            string t = it.Label(it.count, false, true);
            // Shop prices are appended after a comma when the label already has a second line, or
            // else as a new second line, which DrawIconList draws below the name.
            if ((bool)inventoryShop && (inventoryShopMode == ShopMode.Sell || it.shopOwner == inventoryShop))
                t = t + (t.IndexOf("\n"[0]) >= 0 ? ", " : "\n") + inventoryShop.PriceLabel(it, it.count);
            inventoryLabelCache[i] = t;
        }
        // In multi modes a tick prefix is added and not cached, since ticks change: "[ ] " for
        // none, "[x] " for the full count, else the count, so 2 of 5 gives "[2] ".
        if (!InventoryMultiple() || inventory.flags == null)
            return inventoryLabelCache[i];
        int f = inventory.flags[i];
        return (f == 0 ? "[ ] " : f >= it.count ? "[x] " : "[" + f + "] ") + inventoryLabelCache[i];
    }
    /// <summary>
    /// Heading rows get an open or closed icon only when folding is on; otherwise their null icon
    /// makes DrawIconList draw them as plain headings.
    /// </summary>
    private UnityEngine.Texture GetInventoryRowIcon(int row)
    {
        int i = inventoryRows[row];
        if (i >= 0)
            return inventory.items[i].Icon();
        if (!enableCategoryOpenClose)
            return null;
        return inventoryCategoryClosed[-1 - i] ? categoryClosedIcon : categoryOpenIcon;
    }
    // The inventory popup of UIMode.Inventory, as set up by DoInventoryFiltered: a single choice (or a verb menu per item
    // when inventoryCallBackGetActions is set), ticked choices with counts in inventory.flags, or a plain list.
    private void PopupInventory(Flickable flick)
    {
        Inventory inv = inventory;
        bool multiple = InventoryMultiple();
        bool actionMenuOpen = menuActions != null;
        if (inventoryCategoryClosed == null)
            inventoryCategoryClosed = new bool[Dungeon.nItemCategory];
        // When flags are missing or their length no longer matches the items, all ticks are reset.
        if (inv.flags == null || inv.flags.Length != inv.items.Length)
            inv.SetFlags(0);
        // selectAll is handled once: each item passing the filter is ticked with its full count.
        if (selectAll)
        {
            selectAll = false;
            for (int i = 0; i < inv.items.Length; ++i)
                if (inventoryFilter == null || inventoryFilter(inv.items[i], inventoryFilterArgs))
                    inv.flags[i] = inv.items[i].count;
        }
        // Headings only show in Item.Compare order or when folding is on; the delegate test
        // compares the method, not the items.
        bool headings = enableCategoryOpenClose || inventorySort == (System.Comparison<Item>)Item.Compare;
        inventoryRows.Clear();
        string lastHeading = null;
        for (int i = 0; i < inv.items.Length; ++i)
        {
            Item it = inv.items[i];
            if (inventoryFilter != null && !inventoryFilter(it, inventoryFilterArgs))
                continue;
            // c is the first category with the same heading text, so categories sharing a heading
            // share one heading row and one folded state.
            int c = System.Array.IndexOf(Dungeon.inventoryCategoryHeading, Dungeon.inventoryCategoryHeading[(int)it.type.category]);
            // A heading row is added whenever the heading differs from the previous shown item's,
            // so a heading appears only if an item under it passes the filter.
            if (headings && Dungeon.inventoryCategoryHeading[c] != lastHeading)
            {
                lastHeading = Dungeon.inventoryCategoryHeading[c];
                inventoryRows.Add(-1 - c);
            }
            // A folded category keeps its heading row but hides its items.
            if (!enableCategoryOpenClose || !inventoryCategoryClosed[c])
                inventoryRows.Add(i);
        }
        UnityEngine.Rect popup = mobile ? popupAreaMobileInventory : popupArea;
        BeginPopup(inventoryTitle, popup, MenuAlign.Bottom);
        if (!string.IsNullOrEmpty(messageText))
            UnityEngine.GUILayout.Label(messageText, "Message");
        flick.Begin();
        // Multi modes are drawn as Single so a click returns its row; ticking is done below.
        int g = DrawIconList(flick, inventorySelectionType == SelectionType.None ? SelectionType.None : SelectionType.Single, inventoryRows.Count, GetInventoryRowText, GetInventoryRowIcon, multiple ? itemMenuToggleStyle : itemMenuButtonSingleStyle);
        flick.End();
        // Returning here skips the buttons, whose code reads inv.flags.
        if (inv.flags == null)
        {
            // an item's verb was chosen in ActionPopup, which closes the popup
            EndPopup();
            return;
        }
        bool done = false;
        // Clicking a heading folds or unfolds its category.
        if (g >= 0 && inventoryRows[g] < 0)
        {
            inventoryCategoryClosed[-1 - inventoryRows[g]] = !inventoryCategoryClosed[-1 - inventoryRows[g]];
        }
        else if (g >= 0)
        {
            int i = inventoryRows[g];
            Item it = inv.items[i];
            // In multi modes a click toggles between none and the full count.
            if (multiple)
                inv.flags[i] = inv.flags[i] == 0 ? it.count : 0;
            else if (inventoryCallBackGetActions != null)
            {
                string[] actions = inventoryCallBackGetActions(it);
                if (actions != null && actions.Length > 0)
                {
                    menuActionItem = it;
                    menuActionIndex = g;
                    menuActions = actions;
                    // When the list has key focus, the verb menu starts on its first verb; -1
                    // leaves it to the mouse.
                    menuActionKeyFocus = keyInventoryFocus >= 0 ? 0 : -1;
                }
            }
            else
            {
                // A plain pick returns the item with answer 1.
                inventorySelectedItem = it;
                messageAnswer = 1;
                done = true;
            }
        }
        // Counts: left and right on the focused item
        if (inventorySelectionType == SelectionType.MultipleWithCounts && !actionMenuOpen && keyInventoryFocus >= 0 && keyInventoryFocus < inventoryRows.Count && inventoryRows[keyInventoryFocus] >= 0 && UnityEngine.Event.current.type == UnityEngine.EventType.Repaint)
        {
            // Left and right change the focused item's count by one step per Repaint, clamped to
            // 0..count, so with count 5 and 5 ticked a right step keeps 5.
            int i = inventoryRows[keyInventoryFocus];
            int adjh = input.GetAxisHStepped();
            if (adjh != 0)
                inv.flags[i] = UnityEngine.Mathf.Clamp(inv.flags[i] + adjh, 0, inv.items[i].count);
        }
        // any tells whether anything is ticked, for the All toggle and the confirm button.
        bool any = false;
        for (int i = 0; i < inv.flags.Length; ++i)
            if (inv.flags[i] != 0)
                any = true;
        if ((bool)inventoryShop && multiple && (inventoryShopMode == ShopMode.Buy || inventoryShopMode == ShopMode.Sell))
            UnityEngine.GUILayout.Label("Total: " + inventoryShop.Price(inv) + " coins", labelCenterStyle);
        UnityEngine.GUILayout.BeginHorizontal();
        // Cancel answers 0 and clears every tick. The Cancel and back inputs are ignored while a
        // verb menu is open, so ActionPopup can close just that menu.
        if (!string.IsNullOrEmpty(inventoryCancelButton) && (UnityEngine.GUILayout.Button(inventoryCancelButton) || !actionMenuOpen && (Util.GetGUIButtonDown("Cancel") || input.back.DownEvent())))
        {
            Sound.UIcancel.PlayUI();
            inventorySelectedItem = null;
            messageAnswer = 0;
            inv.ClearFlags();
            done = true;
        }
        if (!done && multiple)
        {
            // All clears the shown rows when anything is ticked and otherwise ticks their full
            // counts; rows in folded categories are untouched.
            if (UnityEngine.GUILayout.Button("All") || input.selectAll.DownEvent())
            {
                for (int r = 0; r < inventoryRows.Count; ++r)
                    if (inventoryRows[r] >= 0)
                        inv.flags[inventoryRows[r]] = any ? 0 : inv.items[inventoryRows[r]].count;
                any = !any;
            }
            if (UnityEngine.GUILayout.Button("Weight") || input.sortWeight.DownEvent())
            {
                ConfirmTutorial("sortbyweight");
                // SortInventory resets every tick, so any becomes false.
                SortInventory(ByWeight);
                any = false;
            }
        }
        if (!done && !string.IsNullOrEmpty(inventoryButton))
        {
            // In multi modes the confirm button stays disabled until something is ticked, unless
            // inventoryAllowNotAny; Confirm only fires when it is enabled.
            UnityEngine.GUI.enabled = !multiple || any || inventoryAllowNotAny;
            if (UnityEngine.GUILayout.Button(inventoryButton) || UnityEngine.GUI.enabled && Util.GetGUIButtonDown("Confirm"))
            {
                Sound.UIconfirm.PlayUI();
                // A single pick confirmed by the button returns answer 1 with no item.
                if (!multiple)
                    inventorySelectedItem = null;
                messageAnswer = 1;
                done = true;
            }
            UnityEngine.GUI.enabled = true;
        }
        else if (!done && inventorySelectionType == SelectionType.None && Util.GetGUIButtonDown("Confirm"))
        {
            messageAnswer = 0;
            done = true;
        }
        UnityEngine.GUILayout.EndHorizontal();
        EndPopup();
        // Closing also drops any verb menu and its anchor before EndMode runs.
        if (done)
        {
            menuActions = null;
            actionItemRect.width = ((float)(0));
            StartCoroutine(EndMode());
        }
    }
    /// <summary>
    /// Window function for the verb menu of the chosen row. Picking a verb runs the list's
    /// callback, or ends the inventory mode and runs the inventory callback; up, down, left and
    /// back keys move through or close the menu.
    /// </summary>
    public virtual void ActionPopup(int windowID)
    {
        UnityEngine.GUI.enabled = true;
        UnityEngine.GUILayout.FlexibleSpace();
        UnityEngine.GUILayout.BeginVertical(UnityEngine.GUI.skin.GetStyle("PopupMenu"));
        for (int num = 0; num < (menuActions).Length; ++num)
        {
            // With key focus, the focused verb is forced to look hovered and the others not, so
            // the mouse hover look does not conflict; without key focus the usual hover style
            // applies. Release events of select, Confirm and Inventory Select fire the focused
            // verb.
            if (input.Button(menuActions[num], (menuActionKeyFocus >= 0 ? menuActionKeyFocus != num ? (UnityEngine.GUIStyle)("PopupMenuItemForceNoHover") : (UnityEngine.GUIStyle)("PopupMenuItemForceHover") : (UnityEngine.GUIStyle)("PopupMenuItem"))) || (num == menuActionKeyFocus && (input.select.UpEvent() || Util.GetGUIButtonUp("Confirm") || Util.GetGUIButtonUp("Inventory Select"))))
            {
                // The select events are cleared so the same release is not used again.
                input.select.ClearEvents();
                Sound.UIconfirm.PlayUI();
                // In list mode the verb goes to iconListCallBackDoAction with the row index, and
                // the list stays open.
                if (mode == UIMode.List)
                {
                    iconListCallBackDoAction(menuActionIndex, menuActions[num]);
                    menuActions = null;
                    actionItemRect.width = ((float)(0));
                }
                else
                {
                    // Clearing the flags makes PopupInventory stop at once on its next pass.
                    inventory.ClearFlags();
                    StartCoroutine(EndMode());
                    // The callback is saved and both callbacks are cleared before it runs, so it
                    // can open a new picker and set new callbacks without them being wiped
                    // afterwards.
                    InventoryDoActionCallback f = inventoryCallBackDoAction;
                    // An item with no owner, or a destroyed one, is moved into the player's
                    // inventory before its verb runs.
                    if (!(bool)menuActionItem.owner)
                    {
                        menuActionItem.RemoveFromInventories();
                        Player.creature.AddToInventory(menuActionItem);
                    }
                    inventoryCallBackGetActions = null;
                    inventoryCallBackDoAction = null;
                    f(menuActionItem, menuActions[num]);
                }
                // The loop stops here, since menuActions may now be null.
                break;
            }
            // When the mouse moves onto a verb, key focus follows it; a still mouse leaves
            // keyboard moves alone.
            if (UnityEngine.GUILayoutUtility.GetLastRect().Contains(UnityEngine.Event.current.mousePosition) && menuActionKeyFocus >= 0 && UnityEngine.Event.current.mousePosition != lastMenuKeyFocusMousePosition && UnityEngine.Event.current.type == UnityEngine.EventType.Repaint)
            {
                menuActionKeyFocus = num;
                lastMenuKeyFocusMousePosition = UnityEngine.Event.current.mousePosition;
            }
        }
        int adjh = ((UnityEngine.Event.current.type != UnityEngine.EventType.Repaint) ? 0 : input.GetAxisHStepped());
        if (menuActionKeyFocus >= 0)
        {
            int adjv = ((UnityEngine.Event.current.type != UnityEngine.EventType.Repaint) ? 0 : input.GetAxisVStepped());
            // Up moves focus up; down moves it down, and a down step past the last verb closes the
            // menu.
            if (adjv > 0 && menuActionKeyFocus > 0)
                --menuActionKeyFocus;
            else if (adjv < 0)
                if (menuActionKeyFocus + 1 < (menuActions).Length)
                    ++menuActionKeyFocus;
                else
                {
                    menuActions = null;
                    actionItemRect.width = ((float)(0));
                }
        }
        // Left or back closes the menu.
        if (adjh < 0 || input.back.DownEvent())
        {
            menuActions = null;
            actionItemRect.width = ((float)(0));
        }
        UnityEngine.GUILayout.EndVertical();
    }
    /// <summary>
    /// Resets the message state and returns the enumerator that waits for the start room, leaving
    /// it to the caller to run.
    /// </summary>
    public static System.Collections.IEnumerator ChooseCharacterRole()
    {
        messageCreature = null;
        messageAnswer = -1;
        System.GC.Collect();
        return instance.StartWaitForStartRoomFinished();
    }
    public virtual System.Collections.IEnumerator StartWaitForStartRoomFinished()
    {
        return WaitForStartRoomFinished();
    }
    public virtual System.Collections.IEnumerator WaitForStartRoomFinished()
    {
        // Yields once per frame until StartRoom.finished is set.
        while (!global::StartRoom.finished)
            yield return null;
    }
    /// <summary>
    /// Returns to the main menu unless the Error or CDKey menu is showing, and refreshes the high
    /// scores.
    /// </summary>
    public static void DoMainMenu()
    {
        if (menu != Menu.Error && menu != Menu.CDKey)
            GoBackTo(Menu.Main);
        instance.highScores = Player.HighScores();
        System.GC.Collect();
    }
    /// <summary>
    /// Entering from outside the menus starts a new stack. The current menu and its focus are
    /// pushed so GoBackInMenu can return to them.
    /// </summary>
    public static void GoInto(Menu m)
    {
        if (mode != UIMode.Menus)
            menuStack.Clear();
        menuStack.Push(new MenuStackRecord(menu, input.Focus()));
        input.SetInitialFocus(((int)(0)));
        menu = m;
        mode = UIMode.Menus;
    }
    /// <summary>
    /// Pops records until one for m is found and restores its focus, with a negative focus becoming
    /// 0. When m is not on the stack, the stack is left empty and m opens with focus 0.
    /// </summary>
    public static void GoBackTo(Menu m)
    {
        while (menuStack.Count > 0)
        {
            MenuStackRecord r = ((MenuStackRecord)(menuStack.Pop()));
            if (r.menu == m)
            {
                input.SetInitialFocus(r.focus >= 0 ? r.focus : 0);
                menu = (r.menu);
                mode = (UIMode.Menus);
                return ;
            }
        }
        menu = (m);
        mode = (UIMode.Menus);
        input.SetInitialFocus(((int)(0)));
    }
    public static void GoBackInMenu()
    {
        // Backing out of the first menu leaves menu mode.
        if (menuStack.Count == 0)
            mode = (UIMode.None);
        else
        {
            MenuStackRecord m = ((MenuStackRecord)(menuStack.Pop()));
            input.SetInitialFocus(m.focus);
            menu = (m.menu);
            mode = (UIMode.Menus);
        }
    }
    public static string ScriptUrl(string script)
    {
        return instance.welrevex.ScriptUrl(script);
    }
    public static UnityEngine.GUIContent AlignmentGUIContent(Alignment a)
    {
        // Both arrays are indexed by the Alignment value.
        return new UnityEngine.GUIContent(alignmentNameTwoLine[(int)a], instance.alignmentIcon[(int)a]);
    }
    /// <summary>
    /// A 450-wide area centred on the screen: on a 1000-wide screen x is 275. On desktop its height
    /// of 0 becomes the full screen height in AdjustScreenNegatives; on mobile it takes the lower
    /// two-thirds.
    /// </summary>
    private UnityEngine.Rect FullscreenMessageArea()
    {
        int w = ((int)(450));
        UnityEngine.Rect r = default(UnityEngine.Rect);
        r = new UnityEngine.Rect(screenWidth / 2 - w / 2, ((float)(0)), (w), ((float)(0)));
        if (mobile)
        {
            r.y = screenHeight / 3;
            r.height = screenHeight * 2 / 3;
        }
        return r;
    }
    private void FullscreenMessage(string s)
    {
        UI self_ = this;
        UnityEngine.Rect area = self_.FullscreenMessageArea();
        // The popup is titled with the current menu's title.
        self_.BeginPopup(menuTitle[(int)menu], area, MenuAlign.Center);
        UnityEngine.GUILayout.Space(((float)(20)));
        UnityEngine.GUILayout.BeginHorizontal();
        UnityEngine.GUILayout.FlexibleSpace();
        UnityEngine.GUILayout.Label(s);
        UnityEngine.GUILayout.FlexibleSpace();
        UnityEngine.GUILayout.EndHorizontal();
        UnityEngine.GUILayout.Space(((float)(20)));
        self_.EndPopup();
    }
    public static void SystemError(string err)
    {
        // Keeps the message for the Error menu, logs it and opens that menu.
        error = err;
        UnityEngine.Debug.Log(("System error: " + err));
        GoInto((Menu.Error));
    }
    public static void FatalError(string err)
    {
        error = err;
        UnityEngine.Debug.Log(("Load error: " + err));
        // Outside the editor, scene 0 is loaded before the Error menu opens.
        if (!UnityEngine.Application.isEditor)
            UnityEngine.Application.LoadLevel(((int)(0)));
        GoInto((Menu.Error));
    }
    /// <summary>
    /// In the web player only, captures a frame after a frame has passed and opens it as a PNG in a
    /// new browser window.
    /// </summary>
    public virtual System.Collections.IEnumerator TakeScreenShot()
    {
        yield return null;
        if (UnityEngine.Application.isWebPlayer)
        {
            VideoCapture.SetCaptureVideo(true);
            // The frame is taken only after the end of frame, once rendering is done.
            yield return new UnityEngine.WaitForEndOfFrame();
            UnityEngine.Texture2D tex = VideoCapture.TakeVideoFrame();
            VideoCapture.SetCaptureVideo(false);
            int wid = tex.width;
            int ht = tex.height;
            // Frames wider than 1280 are scaled to 1280 keeping the aspect ratio: 1920x1080
            // becomes 1280x720.
            if (wid > 1280)
            {
                UnityEngine.RenderTexture small = new UnityEngine.RenderTexture(1280, 1280 * ht / wid, ((int)(0)));
                // The active render texture is saved before the read and restored after it.
                UnityEngine.RenderTexture partex = UnityEngine.RenderTexture.active;
                UnityEngine.Graphics.Blit(tex, small);
                UnityEngine.Object.Destroy(tex);
                wid = small.width;
                ht = small.height;
                tex = new UnityEngine.Texture2D(wid, ht, UnityEngine.TextureFormat.RGB24, false);
                tex.ReadPixels(new UnityEngine.Rect(((float)(0)), ((float)(0)), (wid), (ht)), ((int)(0)), ((int)(0)));
                UnityEngine.RenderTexture.active = partex;
            }
            byte[] b = tex.EncodeToPNG();
            UnityEngine.Object.Destroy(tex);
            // The game leaves fullscreen and waits a frame before opening the window.
            UnityEngine.Screen.fullScreen = false;
            yield return null;
            // The PNG goes as a base64 data URL into a window sized to the image.
            string surl = ("data:image/png;base64," + System.Convert.ToBase64String(b));
            UnityEngine.Application.ExternalEval(("window.open('" + surl + "','_blank','height=" + ht + ",width=" + wid + ",left=0,top=0,resizable=yes,scrollbars=yes,toolbar=yes,menubar=no,location=no,directories=no,status=yes')"));
        }
    }
    public virtual bool RegistrationInProgress()
    {
        // A request is in progress while registrationRequest is set.
        return registrationRequest != null;
    }
    public static string TestServerUrl()
    {
        return "http://localhost:8080";
    }
    public virtual void StartRegistrationRequest()
    {
        // The path is relative to the page, except in the editor, where the test server address is
        // put in front of it.
        string u = "/register";
        if (UnityEngine.Application.isEditor)
            u = TestServerUrl() + u;
        UnityEngine.WWWForm f = new UnityEngine.WWWForm();
        f.AddField("character", defaultPlayerName);
        // The name hash is sent only when registerName is set.
        if (registerName)
            f.AddField("md5", registerNameMD5);
        registrationRequest = new UnityEngine.WWW(u, f);
    }
    public static bool AllowWebLogin()
    {
        return false;
    }
    public virtual void StartLogin()
    {
        // The passkey is always reloaded; web login is tried only when AllowWebLogin is true and
        // an email is known, with a stored password taking priority over the passkey.
        guildKey = UnityEngine.PlayerPrefs.GetString("guildKey");
        if (AllowWebLogin() && !string.IsNullOrEmpty(guildEmail))
        {
            string k = UnityEngine.PlayerPrefs.GetString("guildPassword");
            if (!string.IsNullOrEmpty(k))
                StartCoroutine(welrevex.Login(guildEmail, k));
            else if (!string.IsNullOrEmpty(guildKey))
                StartCoroutine(welrevex.LoginAnon(guildKey));
        }
        // A user who counts as logged in already gets OnLogin(true) at once.
        if (UI.LoggedIn())
            OnLogin(true);
        LoadFriends();
    }
    /// <summary>
    /// On success, reloads the key and nick from PlayerPrefs, copies the nick into guildNickTry,
    /// and in scene 2 starts the game sharing check.
    /// </summary>
    public virtual void OnLogin(bool yes)
    {
        if (yes)
        {
            guildKey = UnityEngine.PlayerPrefs.GetString("guildKey");
            guildNick = UnityEngine.PlayerPrefs.GetString("guildNick");
            guildNickTry = guildNick;
            if (UnityEngine.Application.loadedLevel == 2)
                StartCoroutine(CheckGameSharing());
        }
    }
    public static bool LoggedIn()
    {
        bool li = false;
        // On mobile, owning the full product or the class of the original creature's monster type
        // counts as logged in, as does web registration when AllowWebLogin is true; on desktop
        // only registration counts.
        if (mobile)
            li = InAppBilling.Owned(InAppBilling.fullProduct) || InAppBilling.OwnedClass(!(bool)Player.originalCreature ? null : Player.originalCreature.monsterType.Label1()) || (AllowWebLogin() && instance.welrevex.IsRegistered());
        else
            li = instance.welrevex.IsRegistered();
        return li;
    }
    public static string WazHackDatabaseKey()
    {
        // The key prefers "E-" with the MD5 object of guildEmail plus a fixed suffix when web
        // login is on and an email is known, then "K-" with guildKey, and otherwise "X-Unknown".
        return !(!string.IsNullOrEmpty(guildEmail) && AllowWebLogin()) ? string.IsNullOrEmpty(guildKey) ? "X-Unknown" : "K-" + guildKey : "E-" + (string)new MD5(guildEmail + "EMAIL_SALT_PLACEHOLDER");
    }
    public static string[] LoginParams()
    {
        string[] l;
        // With web login on and an email, the email's MD5 string is sent with the stored password,
        // or else the stored passkey, or nothing when both are empty.
        if (!string.IsNullOrEmpty(guildEmail) && AllowWebLogin())
        {
            MD5 u = (new MD5(guildEmail + "EMAIL_SALT_PLACEHOLDER"));
            string t = UnityEngine.PlayerPrefs.GetString("guildPassword");
            if (!string.IsNullOrEmpty(t))
                l = new string[]{"email=" + (string)u, "password=" + t};
            else
            {
                t = UnityEngine.PlayerPrefs.GetString("guildKey");
                if (!string.IsNullOrEmpty(t))
                    l = new string[]{"email=" + (string)u, "passkey=" + t};
                else
                    l = new string[0];
            }
        }
        else if (!string.IsNullOrEmpty(guildKey))
            l = new string[]{"passkey=" + guildKey};
        else
            l = new string[0];
        return l;
    }
}

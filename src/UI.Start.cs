/*
 * Waits until the screen reports landscape, then brings up the camera and, on mobile, swaps in a
 * customized skin. It builds every label and menu style from that skin, then starts resolution
 * monitoring, the server check and login. The later coroutines show a tombstone whose cause of
 * death names the depth and branch, and build and send a trade offer from an inventory selection.
 * They also call the "friends" server script to add a friend, send a game invite or accept one.
 * Each of those requests waits on a WWW download and logs its error text on failure.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;

using WWW = UnityEngine.WWW;

public partial class UI : MonoBehaviour
{
    System.Collections.IEnumerator Start() {
        while (DisplayMetricsAndroid.WidthPixels < DisplayMetricsAndroid.HeightPixels) yield return 0;

        InitDisplay();
        if (!mainCamera.enabled)
            yield return null;
        mainCamera.enabled = true;

        // The mobile skin must replace skin before any style below is derived, because those
        // styles copy from skin.
        if (mobile) {
            yield return null;
            Dungeon.generatedIcons = GameObject.Find("/GeneratedIcons").GetComponent<GeneratedIcons>();
            var ms = GameObject.Find("/ModifiedSkin").GetComponent<ModifiedSkin>();
            skin = ms.skin;
            ms.Customize(barButtonStyle);
        }

        DrawIntrinisicIcons();

        labelRightStyle = new GUIStyle(skin.label);
        // TextAnchor numbers columns within a row, so adding MiddleRight minus MiddleLeft moves
        // two columns right and keeps the row. For example, UpperLeft (0) becomes UpperRight (2)
        // and MiddleLeft (3) becomes MiddleRight (5).
        labelRightStyle.alignment += (int) TextAnchor.MiddleRight - (int) TextAnchor.MiddleLeft;

        labelWrapStyle = new GUIStyle(skin.label);
        labelWrapStyle.wordWrap = true;

        labelCenterStyle = new GUIStyle(skin.label);
        labelCenterStyle.alignment += (int) TextAnchor.MiddleCenter - (int) TextAnchor.MiddleLeft;

        labelCenterWrapStyle = new GUIStyle(labelCenterStyle);
        labelCenterWrapStyle.wordWrap = true;

        labelSmallStyle = skin.GetStyle("LabelSmall");

        labelSmallRightStyle = new GUIStyle(labelSmallStyle);
        // Copies the already shifted alignment instead of shifting again, which would leave the
        // valid range.
        labelSmallRightStyle.alignment = labelRightStyle.alignment;

        labelSmallWrapStyle = new GUIStyle(labelSmallStyle);
        labelSmallWrapStyle.wordWrap = true;
        // Falls back to the skin's font when the LabelSmall style has none.
        if (!labelSmallWrapStyle.font) labelSmallWrapStyle.font = skin.font;

        labelBigCenterStyle = new GUIStyle(skin.GetStyle("LabelBig"));
        labelBigCenterStyle.alignment = labelCenterStyle.alignment;

        itemMenuToggleStyle = skin.GetStyle("ItemMenuToggle");

        itemMenuButtonStyle = skin.GetStyle("ItemMenuButton");

        itemMenuHeadingStyle = skin.GetStyle("ItemMenuHeading");

        keyFocusStyle = mobile ? skin.GetStyle("KeyFocusMobile") : skin.GetStyle("KeyFocus");

        itemMenuButtonCurrentStyle = skin.GetStyle("ItemMenuButtonCurrent");

        itemMenuButtonDuringActionPopupStyle = skin.GetStyle("ItemMenuButtonDuringActionPopup");

        itemMenuButtonSingleStyle = skin.GetStyle("ItemMenuButtonSingle");

        itemMenuButtonTextOnlyStyle = skin.GetStyle("ItemMenuButtonTextOnly");

        itemMenuNoSelectStyle = skin.GetStyle("ItemMenuNoSelect");

        toolButtonStyle = skin.GetStyle("ToolButton");

        itemMenuButtonSecondLineStyle = skin.GetStyle("ItemMenuButtonSecondLine");


        infoScrollViewStyle = skin.GetStyle("InfoScrollView");

        quickMessageStyle = skin.GetStyle("QuickMessage");

        floatingTextStyle = skin.GetStyle("FloatingText");

        floatingTextShadowStyle = skin.GetStyle("FloatingTextShadow");

        menuDualButtonStyle = skin.GetStyle("MenuDualButton");

        // Started only after all styles exist.
        StartCoroutine(MonitorResolution());

        CheckServer();

        StartLogin();
    }

    public System.Collections.IEnumerator Died(string cause) {
        yield return FadeTo(Color.black, 0.25f);

        // A y of 10 is depth 0, and each unit lower adds 100/30. For example, y = -20 gives depth
        // 100, which rounds to "100 feet down", and depth 5 gives 5*12/10 = 6, which becomes "60
        // inches down".
        float depth =  (10f - Player.creature.transform.position.y)*100/30;
        string belowStr = null;
        // The mile band, 5000 to 5300, is tested before the fathoms branch. Otherwise depth 5100
        // would read as 850 fathoms.
        if (depth > 5000 && depth < 5000+270)
            belowStr = "almost a mile below";
        else if (depth >= 5000+270 && depth < 5000+270+30)
            belowStr = "a mile below";
        else if (depth >= 1000)
            belowStr = Mathf.RoundToInt(depth / 6 / 10) * 10 + " fathoms down";
        else if (depth > 9)
            belowStr = Mathf.RoundToInt(depth / 5) * 5 + " feet down";
        else
            belowStr = Mathf.RoundToInt(depth * 12 / 10) * 10 + " inches down";

        // Drops the last character of cause, so cause must not be empty, or Substring gets a
        // negative length.
        cause = cause.Substring(0, cause.Length - 1) + ", " + belowStr + " in " + Dungeon.BranchInfoFor(Player.creature.CurrentRoom()).theName;

        // The mobile tombstone is also used when the main camera renders in VertexLit.
        var tombstoneObject = mobile || Camera.main.actualRenderingPath == RenderingPath.VertexLit ? tombstoneMobile : tombstone;
        tombstoneObject.SetActive(true);
        GameObject.Find("Tombstone/Name").GetComponent<TextMeshFolder>().text = Player.creature.characterName;
        GameObject.Find("Tombstone/Description").GetComponent<TextMeshFolder>().text = cause;

        yield return new WaitForSeconds(.15f);

        yield return FadeTo(Color.clear, 3);
    }

    public IEnumerator DoOfferItemsAndWait() {
        var inv = Player.creature.inventory;

        // The current offer's counts are then written into the inventory flags, so the items
        // already offered appear preselected.
        var waitInventory = DoInventorySelectMultipleFiltered(inv, "Inventory", "Offer", CompilerGenerated.ItemFilterAdapter.Adapt(TradeAllowed));

        for (int i = 0; i < inv.items.Length; i++)
            for (int j = 0; j < tradeOfferItems.Length; j++) 
                if (inv.items[i] == tradeOfferItems[j].item)
                    inv.flags[i] = tradeOfferItems[j].count;
            
        // If there is no selection to wait on, the offer stays unchanged, but the menu below is
        // still restored.
        if (waitInventory != null) {
            yield return waitInventory;

            if (inv.flags != null) {
                // Rebuilds the offer from every nonzero flag. The friend's confirmation is cleared
                // because the offer changed, and this happens before it is sent.
                tradeOfferItems = new ItemToSend[0];
                for (int i = 0; i < inv.flags.Length; i++)
                    if (inv.flags[i] != 0)
                        tradeOfferItems = tradeOfferItems.Concat(new[] { new ItemToSend(inv.items[i], inv.flags[i]) }).ToArray();
                tradeFriendConfirmed = false;
                networkPlayerInfo.SendOfferItems(interactingWithFriend, tradeOfferItems);
            }
        }

        mode = UIMode.Menus;
        GoInto(Menu.FriendInteractLive);
    }

    public IEnumerator FriendCheckValidityWithServer(string n) {
        // The player's own nick is never added.
        if (n != guildNick) {
            var friend = guildFriends.Cast<GuildFriend>().FirstOrDefault(friend2 => friend2.nick == n);
            // An unknown nick is stored as a non-member and saved before the request, so it stays
            // listed even if the server call fails.
            if (friend == null) {
                friend = new GuildFriend();
                friend.nick = n;
                friend.member = false;
                guildFriends = guildFriends.Concat(new[] { friend }).ToArray();
                SaveFriends();
            }
            // Set for the length of the request and cleared afterwards whatever the outcome.
            // Membership is granted only on an exact "OK" reply.
            friend.memberPending = true;
            var w = new WWW(welrevex.ScriptUrl("friends", new[] { "op=add", "friendnick=" + n }.Concat(LoginParams()).ToArray()));
            yield return w;
            if (!string.IsNullOrEmpty(w.error))
                Debug.LogError(w.error);
            else if (w.text == "OK")
                friend.member = true; 
            friend.memberPending = false;
        }
    }

    public IEnumerator SendGameInvite(GameMode gameMode) {
        // Sends the game mode as an integer, the current dungeon seed and a fixed saveVersion of
        // 216.
        var w = new WWW(welrevex.ScriptUrl("friends", new[] { "op=invite", "type=" + Convert.ToInt32(gameMode), "seed=" + Dungeon.instance.seed, "saveVersion=" + 216 }.Concat(LoginParams()).ToArray()));
        yield return w;
        if (!string.IsNullOrEmpty(w.error))
            Debug.LogError(w.error);
        else
            StartCoroutine(CheckGameSharing());
    }

    public IEnumerator UseGameInvite(GuildFriend fr) {
        // The menu is cleared while the request is pending. Both an error and any reply other than
        // "OK" lead back to the main menu.
        UI.menu = Menu.None;

        var w = new WWW(welrevex.ScriptUrl("friends", new[] { "op=useinvite", "seed=" + fr.invitegameseed }.Concat(LoginParams()).ToArray()));
        yield return w;
        if (!string.IsNullOrEmpty(w.error)) {
            Debug.LogError(w.error);
            GoBackTo(Menu.Main);
        } else if (w.text == "OK") {
            // The seed and mode are stored before the Starting menu is entered.
            Dungeon.loadGameSeed = fr.invitegameseed;
            gameMode = (GameMode)fr.invitetype;
            GoInto(Menu.Starting);
        } else {
            Debug.LogError(w.text);
            GoBackTo(Menu.Main);
        }
    }
}

namespace Program.Tests;

// The online jobs on their stand-ins: the game's servers answer "no server" (the WWW stand-in prints each request to
// standard error), the billing stand-in lists the product, owns none and refuses every purchase, and the network finds
// no hosts. Each job runs from the start as far as that lets it and shows the game's own answer.
public class OnlineTests
{
    /// <summary>
    /// This uses the same key format as GameOverTests, so scripts built in both classes can be
    /// joined.
    /// </summary>
    static string Keys(params string[] keys) => GameOverTests.Keys(keys);

    // The main menu: the first arrow shows the focus on Play, the next reach Multiplayer, then Options (with the full
    // version bought, the Guild Hall and News come between them).
    static readonly string Multiplayer = "wait 5\n" + Keys("DownArrow", "DownArrow", "Return");
    static readonly string Options = "wait 5\n" + Keys("DownArrow", "DownArrow", "DownArrow", "Return");

    [Fact]
    public void J24_BuyingTheFullDungeonShowsTheBillingRefusalAndGoesBack()
    {
        // From Options, two downs reach Buy Full Dungeon. The purchase request shows in standard
        // error and the refusal on the last screen.
        GameRun run = GameRun.Run(Options + Keys("DownArrow", "DownArrow", "Return"));
        Assert.Contains(">[Buy Full Dungeon (no price)]<", run.Output);
        Assert.Contains("(PFE) the purchase was refused", run.LastScreen);
        Assert.Contains("GoogleIAB: purchaseProduct fulldungeon", run.Errors);
        // From Multiplayer, "Upgrade to full dungeon": the same refusal, then Back to the main menu.
        run = GameRun.Run(Multiplayer + Keys("UpArrow", "Return", "UpArrow", "Return"));
        Assert.Contains("You need the full version play multiplayer.", run.Output);
        Assert.Contains("Thanks!\n(PFE) the purchase was refused", run.Output);
        Assert.Contains(">[Play]<", run.LastScreen);
        // A refused purchase must leave nothing owned and nobody logged in.
        Assert.False((bool)run.Call("UI", "LoggedIn"));
        Assert.False((bool)run.Call("InAppBilling", "Owned", "fulldungeon"));
    }

    // The Guild Hall, which the mobile path offers once the full version is bought (by the test): it opens with the
    // focus on Guild Friends.
    static readonly string GuildHall = "wait 5\n" + Keys("DownArrow", "DownArrow", "DownArrow", "Return") + "wait 10\n";
    /// <summary>
    /// Passed as paidFor, this makes the billing report fulldungeon as bought.
    /// </summary>
    const string Paid = "fulldungeon";

    // A PlayerPrefs value the run left in its data folder.
    static string Pref(GameRun run, string key)
    {
        // Each line must split into exactly three tab-separated parts, the type, key and value. A
        // line of any other shape is skipped. A key that was never written gives null, which
        // differs from an empty value.
        foreach (string line in File.ReadAllLines(Path.Combine(run.DataDir, "PlayerPrefs.txt")))
            if (line.Split('\t') is [_, var k, var v] && k == key) return v;
        return null;
    }

    [Fact]
    public void J17_ATypedNicknameIsAskedForAndNotAvailableWhenTheServerFails()
    {
        // The typed text holds a space, yet the request and the field both show Bobby, so the
        // space never reaches the nickname.
        GameRun run = GameRun.Run(GuildHall + Keys("UpArrow", "UpArrow", "Return", "type Bob by", "Return") + "wait 40\n", paidFor: Paid);
        Assert.Contains("Nickname:  []  Pick a name!", run.Output);
        Assert.Contains("WWW GET https://game-server.example/account?simple=1&nick=Bobby\n", run.Errors);
        Assert.Contains("Nickname:  >[Bobby]<  Not Available", run.LastScreen);
        // The name that was tried is kept apart from the accepted name, and the accepted one stays
        // empty after the failed check.
        Assert.Equal("Bobby", (string)run.Static("UI", "guildNickTry"));
        Assert.Equal("", (string)run.Static("UI", "guildNick"));
    }

    [Fact]
    public void J18_TheAvatarUrlIsFetchedAndKeptWhenLeavingTheGuildHall()
    {
        // The 60-frame wait lets the image request go out before three downs and Return leave the
        // Guild Hall.
        GameRun run = GameRun.Run(GuildHall + Keys("UpArrow", "Return", "type http://img.example/me.png", "Return") + "wait 60\n" +
            Keys("DownArrow", "DownArrow", "DownArrow", "Return"), paidFor: Paid);
        Assert.Contains("Avatar URL:  >[http://img.example/me.png]<", run.Output);
        Assert.Contains("WWW GET http://img.example/me.png\n", run.Errors);
        Assert.Contains(">[Options]<", run.LastScreen);
        Assert.Equal("http://img.example/me.png", Pref(run, "playerImageUrl"));
        // The next start shows it again.
        Assert.Contains("Avatar URL:  [http://img.example/me.png]", GameRun.Run(GuildHall, run.DataDir).LastScreen);
    }

    // Guild Friends, then "Add Existing Member as a Friend...".
    static readonly string GuildFriends = GuildHall + Keys("DownArrow", "UpArrow", "Return") + "wait 5\n";

    [Fact]
    public void J19_AFriendIsAddedRecheckedKeptForTheNextStartAndDeleted()
    {
        GameRun run = GameRun.Run(GuildFriends + Keys("DownArrow", "DownArrow", "Return") + "wait 5\n" +
            Keys("DownArrow", "UpArrow", "Return", "type Alice", "Return", "DownArrow", "DownArrow", "Return") + "wait 5\n" +
            // Alice, not a member as far as the game knows: Recheck.
            Keys("UpArrow", "Return", "UpArrow", "Return") + "wait 5\n", paidFor: Paid);
        Assert.Contains("No friends added.", run.Output);
        Assert.Contains("Edit Friend\nAlice\nNot yet a Guild Member  >[Recheck]<", run.LastScreen);
        // The number of split pieces minus one is the number of occurrences. The add request goes
        // out once on Add and again on Recheck.
        Assert.Equal(2, run.Errors.Split("WWW GET https://game-server.example/friends?op=add&friendnick=Alice\n").Length - 1);
        Assert.Equal("Alice", Pref(run, "guildFriendNicks"));
        // The next start loads the list; the friend is deleted.
        run = GameRun.Run(GuildFriends + Keys("UpArrow", "Return") + "wait 5\n" + Keys("DownArrow", "DownArrow", "Return"), run.DataDir);
        Assert.Contains(">[Alice]<", run.Output);
        Assert.Contains("WWW GET https://game-server.example/friends?op=remove&friendnick=Alice\n", run.Errors);
        Assert.Contains("No friends added.", run.LastScreen);
        // Deleting the last friend leaves the key present but empty: Pref gives "" here, not null.
        Assert.Equal("", Pref(run, "guildFriendNicks"));
    }

    [Fact]
    public void J25_RestoreFindsNothingOwnedAndATestsPurchaseFailsItsValidation()
    {
        // Options, "Restore Purchase": the billing stand-in owns nothing, so the game goes back to Options.
        GameRun run = GameRun.Run(Options + Keys("DownArrow", "DownArrow", "DownArrow", "Return") + "wait 5\n");
        Assert.Contains(">[Restore Purchase]<", run.Output);
        // Exactly two inventory queries are expected on the Restore path.
        Assert.Equal(2, run.Errors.Split("GoogleIAB: queryInventory fulldungeon").Length - 1);
        Assert.Contains("Options\n", run.LastScreen);
        Assert.False((bool)run.Call("InAppBilling", "Owned", "fulldungeon"));
        // With a purchase the test records, Multiplayer's "Upgrade" restores it and validates it with the server.
        run = GameRun.Run(Multiplayer + "wait 10\n" + Keys("UpArrow", "Return") + "wait 15\n", paidFor: Paid);
        Assert.Contains("Your purchases need to be upgraded (for free) to work with multiplayer.\n>[Upgrade]<", run.Output);
        Assert.Contains("Thanks!\nWaiting...", run.Output);
        // The form prints one field per indented line. The signed data holds only the product id
        // and purchaseState 0, and the signature is the literal "unsigned".
        Assert.Contains("Thanks!\nError contacting game-server.example", run.LastScreen);
        Assert.Contains("WWW POST https://game-server.example/account-android\n  op=checkpaid\n" +
            "  signedData={\"productId\":\"fulldungeon\",\"purchaseState\":0}\n  signature=unsigned\n", run.Errors);
        // LoggedIn becomes true from the recorded purchase alone. After the failed validation,
        // guildKey is stored empty.
        Assert.True((bool)run.Call("UI", "LoggedIn"));
        Assert.Equal("", Pref(run, "guildKey"));
    }

    // A data folder holding PlayerPrefs a test gives (a line "key<TAB>value" each), as an earlier session left them.
    static string Stored(params string[] prefs)
    {
        string dir = GameRun.NewDataDir();
        // Each line gets the "s" type column that Pref skips, which gives "s<TAB>key<TAB>value".
        // So each argument is written as "key\tvalue".
        File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), string.Concat(prefs.Select(p => "s\t" + p + "\n")));
        return dir;
    }

    [Fact]
    public void J30_MultiplayerAsksForTheFullVersionThenANicknameThenFriends()
    {
        // With nothing bought, Multiplayer asks for the upgrade before anything else.
        Assert.Contains("You need the full version play multiplayer.\n[Upgrade to full dungeon (no price)]", GameRun.Run(Multiplayer).LastScreen);
        // Bought (by the test) and validated once (the guild key an earlier session kept): no nickname yet.
        string dir = Stored("guildKey\tK123");
        string screen = GameRun.Run(Multiplayer, dir, Paid).LastScreen;
        Assert.Contains("You need to set a Nickname  and add friends in the Guild Hall before you can play multiplayer.\n[Guild Hall]", screen);
        // When a friend is kept as well, no nickname is asked for: New Game appears with Alice
        // listed.
        Assert.Contains("Multiplayer\n[New Game]\nAlice\n", GameRun.Run(Multiplayer, Stored("guildKey\tK123", "guildFriendNicks\tAlice"), Paid).LastScreen);
        // With a nickname, the friends are missing.
        File.AppendAllText(Path.Combine(dir, "PlayerPrefs.txt"), "s\tguildNick\tBob\n");
        GameRun run = GameRun.Run(Multiplayer, dir);
        Assert.Contains("and add friends in the Guild Hall before you can play multiplayer.\n[Guild Friends]", run.LastScreen);
        // The friends list request carries the stored guild key as its passkey.
        Assert.Contains("WWW GET https://game-server.example/friends?op=list&passkey=K123\n", run.Errors);
    }

    [Fact]
    public void J20_FriendsHighScoresShowTheFailedRequestAndRefreshAfterTheWait()
    {
        // A friend kept from an earlier session opens "High Scores"; Refresh comes back after ten seconds.
        GameRun run = GameRun.Run(GuildFriends + Keys("UpArrow", "DownArrow", "Return") + "wait 210\n" + Keys("UpArrow", "UpArrow", "Return"),
            Stored("guildFriendNicks\tAlice"), Paid);
        Assert.Contains("Friends High Scores\n0  Error could not connect: the game's servers are not rebuilt here, level 0   30'\n[]\n[Wait]", run.Output);
        Assert.Contains(">[Refresh]<", run.Output);
        Assert.Equal(2, run.Errors.Split("WWW GET https://game-server.example/gamestats?guildfriends=on&fmt=simple\n").Length - 1);
        Assert.Contains("[Wait]", run.LastScreen);
    }

    // Options > Game > "Post high scores" (from its default, 10000 and above) pressed four times: Always.
    static readonly string PostAlways = Options + Keys("UpArrow", "UpArrow", "Return", "DownArrow", "UpArrow", "DownArrow", "DownArrow", "DownArrow",
        "Return", "Return", "Return", "Return", "Escape", "Escape");

    // A new knight's game given up at once: Esc, Give Up, Quit, no identification, then the main menu.
    static readonly string KnightGivesUp = NewGameTests.NewKnight + "Escape\nwait 10\n" + string.Concat(Enumerable.Repeat("DownArrow\nwait 3\n", 5)) +
        "Return\nwait 10\n" + Keys("type 1") + "wait 20\n" + Keys("Escape") + "wait 20\n" + Keys("type 2") + "wait 20\n";

    [Fact]
    public void J21_AnEndedGamePostsItsResultWhenPostingIsAlways()
    {
        GameRun options = GameRun.Run(PostAlways);
        Assert.Contains("Post high scores:  >[cycleIcon]<  Always", options.Output);
        // This run uses the same data folder, so the Always setting is in force.
        GameRun run = GameRun.Run(KnightGivesUp, options.DataDir);
        Assert.Contains("[Play]", run.LastScreen);
        int post = run.Errors.IndexOf("WWW POST https://scores.example/postresults\n");
        Assert.True(post >= 0, "the result is posted");
        // Only the text from this post onward is searched, so fields printed by other requests
        // cannot match.
        string form = run.Errors[post..];
        foreach (string field in new[] { "key=", "seed=", "type=0", "build=", "character=Berk the Cruel", "class=knight", "level=1", "score=0",
            "scoreDetail=+ ", "time=0", "end=gave up.", "depth=0" })
            Assert.Contains("\n  " + field, form);
        Assert.Contains(" for an uncursed +3 ring mail\n", form);
        // The failed post does not stop the local table from recording the game.
        Assert.Contains("Error: Error from scores.example: could not connect", form);
        dynamic scores = run.Call("Player", "HighScores");
        Assert.Equal("gave up.", (string)scores[0].end);
    }

    [Fact]
    public void ResultsBelowTheThresholdAreKeptHereAndNotPosted()
    {
        // The default threshold, 10000 and above: the knight's 0 points stay in the local table only.
        GameRun run = GameRun.Run(KnightGivesUp);
        // Zero points is below 10000, so nothing is sent to scores.example.
        Assert.Equal(10000, (int)run.Static("UI", "postScoreThreshold"));
        Assert.DoesNotContain("scores.example", run.Errors);
        Assert.Equal("Berk the Cruel", (string)run.Call("Player", "HighScores")[0].character);
    }

    // In a new knight's game, Esc and "I found a bug..." (the menu opens with the focus on Save & Quit).
    static readonly string FoundABug = NewGameTests.NewKnight + "Escape\nwait 10\n" + Keys("DownArrow", "DownArrow", "Return") + "wait 5\n";

    [Fact]
    public void J34_ABugReportPostsTheSaveWithWhatHappenedAndTheFloorCatchesTheFaller()
    {
        // "Send game file...": the email and what happened, Send, "Sending...", then back to the bug menu; there
        // "I fell into the floor!" puts the knight on the floor and closes the menu.
        GameRun run = GameRun.Run(FoundABug + Keys("UpArrow", "Return") + "wait 10\n" + Keys("Return", "type me@mail.example", "Return",
            "DownArrow", "Return", "type I fell through the floor", "Return", "DownArrow", "Return") + "wait 10\n" +
            Keys("UpArrow", "UpArrow", "Return") + "wait 5\n");
        Assert.Contains("Bug Report\nWhat happened?\nYour email:  >[]<", run.Output);
        Assert.Contains("Send Game File  Sending...  [Cancel]", run.Output);
        // The search covers only the text after the last "Sending...", so the bug menu must come
        // back once sending ends.
        Assert.Contains("Bug!  There is a weird bug", run.Output[run.Output.LastIndexOf("Sending...")..]);
        string post = run.Errors[run.Errors.IndexOf("WWW POST https://www.paste-relay.example/postcontent\n")..];
        Assert.Contains("\n  api_option=paste\n", post);
        Assert.Contains("\n  api_paste_name=me@mail.example\nI fell through the floor\n", post);
        // The device lines end in \r\n, unlike the form's own lines, which end in \n.
        Assert.Contains("\n serverbuild 2.02\r\n", post);
        Assert.Contains("\n devicemodel ", post);
        Assert.Equal("me@mail.example", Pref(run, "bugReportEmail"));
        // The menu is closed, so mode is back to None.
        Assert.Equal("None", run.Static("UI", "mode").ToString());
        dynamic player = run.Static("Player", "creature");
        // The knight stands 0.01 above the room's floor, checked to three decimals.
        Assert.Equal((float)player.CurrentRoom().FloorY() + 0.01f, (float)player.transform.position.y, 3);
    }

    // A co-op game: bought (by the test), with the guild key, nickname and a friend an earlier session kept; Multiplayer,
    // New Game, Start (co-op is ticked), then the knight as in a new game.
    static string CoOpKnight(out string dir)
    {
        // A guild key, a nickname and a friend meet every condition Multiplayer checks, so New
        // Game is offered.
        dir = Stored("guildKey\tK123", "guildNick\tBob", "guildFriendNicks\tAlice");
        // After the Multiplayer menus, these are the same knight keys as in NewKnight.
        return Multiplayer + Keys("UpArrow", "Return") + "wait 5\n" + Keys("DownArrow", "DownArrow", "Return") +
            "wait 120\nRightArrow\nwait 10\nReturn\nwait 30\nReturn\nwait 30\nReturn\nwait 10\n";
    }

    [Fact]
    public void J32_ACoOpGameLooksForItsServerAndAdvancedHostAndJoinShowTheNetworksAnswers()
    {
        // Esc, "Networking...", Connect; Advanced: Host, then Join 10.0.0.2.
        GameRun run = GameRun.Run(CoOpKnight(out string dir) + "Escape\nwait 10\n" + Keys("DownArrow", "Return") + "wait 5\n" +
            Keys("UpArrow", "UpArrow", "UpArrow", "Return") + "wait 10\n" + Keys("DownArrow", "Return") + "wait 5\n" +
            Keys("DownArrow", "UpArrow", "Return") + "wait 5\n" + Keys("DownArrow", "Return", "type 10.0.0.2", "Return", "DownArrow", "Return") + "wait 10\n",
            dir, Paid);
        Assert.Equal("CoOp", run.Static("Dungeon", "gameMode").ToString());
        Assert.Contains(">[Networking...]<", run.Output);
        Assert.Contains("Network  >[Connect]<  [Advanced]  [Resume Game]", run.Output);
        // The friends list is asked for by Multiplayer, twice as the character enters the game, and again on Connect; no
        // friend shares this game, so no server is looked for.
        Assert.Equal(4, run.Errors.Split("WWW GET https://game-server.example/friends?op=list&passkey=K123\n").Length - 1);
        Assert.Contains("Network: CreateSocketOrThreadFailure.\nNetwork: server connection error: ConnectionFailed.", run.LastScreen);
        Assert.Equal("ConnectionFailed", (string)run.Static("UI", "instance").networkError);
        // The typed address is saved even though joining it fails.
        Assert.Equal("10.0.0.2", Pref(run, "serverAddr"));
    }

    // On this path the Guild Hall and PayToProceed offer no login or join (AllowWebLogin is off); Waz, the Guild's
    // gatekeeper, does. A wizard-mode knight takes up the coins to his left (the tutorial that brings closed with Return),
    // makes Waz next to him (Create Monster), steps towards him, and his answer is typed (counted from the last:
    // 2 "I'm a member...", 1 "Join...").
    static string MeetWaz(string answer) => GameOverTests.WizardKnight + "LeftArrow\nLeftArrow\nLeftArrow\nwait 10\nReturn\nwait 5\n" +
        Keys("LeftArrow") + "wait 10\nReturn\nwait 5\n" + Keys("PageDown") + "wait 20\n" +
        Keys("Return", "type Waz", "Return", "LeftArrow", "LeftArrow", "Return") + "wait 20\n" + Keys("LeftArrow") + "wait 30\n" +
        Keys("type " + answer) + "wait 30\n";

    [Fact]
    public void J15_GuildLoginStoresTheSaltedPasswordResetAsksTheServerAndTheWebLoginStaysOff()
    {
        // The email (its field's keyboard), the password, Reset Password, then Login, then Back.
        GameRun run = GameRun.Run(MeetWaz("2") + Keys("DownArrow", "UpArrow", "Return", "type me@mail.example", "Return", "DownArrow", "type secret",
            "DownArrow", "DownArrow", "Return") + "wait 15\n" + Keys("DownArrow", "Return") + "wait 10\n" + Keys("UpArrow", "UpArrow", "Return") + "wait 10\n");
        Assert.Contains("Guild Email:  [me@mail.example]  Guild Password:  >{••••••}", run.Output);
        Assert.Contains("WWW GET https://game-server.example/account?username=me%40mail.example&resetpw=simple\nRESET ERROR: could not connect", run.Errors);
        Assert.Contains("Guild Password:  {}  Connecting...  [Back]  [Reset Password]  [Login]", run.Output);
        // Back returns to the game in play (its own menu, with Resume Game), not to a new game: one "Hail", Waz still there.
        Assert.Contains("You pick up 30 coins.", run.LastScreen);
        Assert.Contains("[Resume Game]", run.LastScreen);
        // Exactly one Hail line shows that Back did not start a new game.
        Assert.Equal(1, run.Output.Split("Hail, Waz the Cheater!").Length - 1);
        Assert.True((bool)run.Static("Player", "waz"));
        Assert.Equal("me@mail.example", Pref(run, "guildEmail"));
        // This is the lowercase hex MD5 of the email, the salt and the password joined as one
        // UTF-8 string. The pref holds this hash, not the typed password.
        string salted = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData("me@mail.examplePASSWORD_SALT_PLACEHOLDERsecret"u8.ToArray()));
        Assert.Equal(salted, Pref(run, "guildPassword"));
        // No web login is tried, nor are the stored email and password sent with the Guild's requests.
        Assert.False((bool)run.Call("UI", "AllowWebLogin"));
        Assert.DoesNotContain("validateLogin", run.Errors);
        Assert.Empty(run.Call("UI", "LoginParams"));
        Assert.False((bool)run.Call("UI", "LoggedIn"));
    }

    [Fact]
    public void J16_JoiningTheGuildAsksForAPurchaseKeyAndShowsTheServerProblem()
    {
        GameRun run = GameRun.Run(MeetWaz("1") + Keys("DownArrow", "UpArrow", "Return") + "wait 15\n");
        Assert.Contains("Membership is only $5  >[opens in popup to preserve your game", run.Output);
        Assert.Contains("Waiting for PayPal...  (in other window)  >[Cancel]<", run.Output);
        // The email parameter is empty because no guild email was entered on this path.
        Assert.Contains("WWW GET https://game-server.example/generatePurchaseKey?email=\n", run.Errors);
        Assert.Contains("Server Problem. Try again later.  >[Back]<", run.LastScreen);
        // After the server problem, the menu is still WaitingForPaypal.
        Assert.Equal("WaitingForPaypal", run.Static("UI", "menu").ToString());
        // The ?? "" lets either a missing key or an empty one pass.
        Assert.Equal("", Pref(run, "guildKey") ?? "");
        // Cancel while the key is asked for stops the waiting.
        run = GameRun.Run(MeetWaz("1") + Keys("DownArrow", "UpArrow", "Return", "DownArrow", "Return") + "wait 15\n");
        Assert.Contains("PayPal did not notify of a sale. If you did confirm the purchase, you may need to wait a while.", run.LastScreen);
        Assert.DoesNotContain("Server Problem", run.Output);
    }

    [Fact]
    public void TheOwnershipFlagIsKeptForTheNextStartAndAnAlteredOneOwnsNothing()
    {
        GameRun run = GameRun.Run(Multiplayer, paidFor: Paid);
        string prefs = Path.Combine(run.DataDir, "PlayerPrefs.txt");
        // The ownership flag is the only line whose key starts with WHO. Single fails if there is
        // none or more than one.
        string flag = File.ReadAllLines(prefs).Single(l => l.StartsWith("s\tWHO"));
        // Without the billing stand-in reporting it, the kept flag still owns the full version.
        run = GameRun.Run(Multiplayer, run.DataDir);
        Assert.True((bool)run.Call("UI", "LoggedIn"));
        Assert.Contains("Your purchases need to be upgraded", run.LastScreen);
        // This flips only the last character: '0' becomes '1', and anything else becomes '0'. The
        // altered flag must then own nothing.
        File.WriteAllText(prefs, File.ReadAllText(prefs).Replace(flag, flag[..^1] + (flag[^1] == '0' ? '1' : '0')));
        run = GameRun.Run(Multiplayer, run.DataDir);
        Assert.False((bool)run.Call("UI", "LoggedIn"));
        Assert.Contains("You need the full version play multiplayer.", run.LastScreen);
    }

    [Fact]
    public void AStoredGuildKeyIsNotValidatedAgainAndGoesWithTheGuildsRequests()
    {
        // Without a guild key the start validates the purchase (the inventory's report and InAppBilling.Start).
        Assert.Equal(2, GameRun.Run("wait 5\n", paidFor: Paid).Errors.Split("WWW POST https://game-server.example/account-android").Length - 1);
        GameRun run = GameRun.Run(GuildHall + Keys("UpArrow", "UpArrow", "Return", "type Bobby", "Return") + "wait 40\n", Stored("guildKey\tK123"), Paid);
        // With a kept guild key, neither validation post is sent.
        Assert.DoesNotContain("account-android", run.Errors);
        // The stored key goes along as the passkey on the nickname request.
        Assert.Contains("WWW GET https://game-server.example/account?simple=1&nick=Bobby&passkey=K123\n", run.Errors);
        // The database key is the stored guild key with the prefix "K-".
        Assert.Equal("K-K123", (string)run.Call("UI", "WazHackDatabaseKey"));
    }

    [Fact]
    public void AnInvalidNicknameIsNotSentAndTheLabelSaysWhy()
    {
        GameRun run = GameRun.Run(GuildHall + Keys("UpArrow", "UpArrow", "Return", "type ab", "Return") + "wait 30\n" +
            Keys("Return", "type x!y", "Return") + "wait 30\n", paidFor: Paid);
        // "ab" is rejected as too short and "x!y" for its characters. Neither reaches the server
        // as nick=.
        Assert.Contains("Nickname:  >[ab]<  Too short", run.Output);
        Assert.Contains("Nickname:  >[x!y]<  Bad Characters", run.LastScreen);
        Assert.DoesNotContain("nick=", run.Errors);
    }
}

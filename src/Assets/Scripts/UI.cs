public partial class UI : UnityEngine.MonoBehaviour
{
    internal sealed partial class CheckGameSharingGenerator : Boo.Lang.GenericGenerator<object>
    {
        internal sealed partial class Enumerator : Boo.Lang.GenericGeneratorEnumerator<object>, System.Collections.IEnumerator
        {
            /// <summary>
            /// Resumes the check at the step matching _state: 0 starts it, 2 follows the wait on an
            /// earlier friends request, 3 follows the wait on the fresh friends request, and 4
            /// follows each 0.2 s wait for a host. Any other value, including the 1 set by
            /// FinishCheck, ends the enumerator.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        return this.StartCheck();
                    case 2:
                        return this.RequestFriends();
                    case 3:
                        return this.FindSharedGame();
                    case 4:
                        // att counts completed 0.2 s waits. It must grow before PollForServer runs
                        // again so the attempt limit and the every-20th-attempt host request
                        // advance.
                        att++;
                        return this.PollForServer();
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Runs each guard in order and returns false to end the coroutine as soon as one
            /// fails. Only a shared dungeon, with a logged-in user, no live network session and no
            /// check already running, goes on to query friends.
            /// </summary>
            private bool StartCheck()
            {
                owner.debugNetwork = false;
                if (owner.debugNetwork) UnityEngine.Debug.Log("CheckGameSharing");
                // Single-player or no dungeon turns background running back off. Shared games turn
                // it on below, so networking keeps working while the window lacks focus.
                if (!Dungeon.instance || Dungeon.gameMode == GameMode.Single)
                {
                    UnityEngine.Application.runInBackground = false;
                    return false;
                }

                UnityEngine.Application.runInBackground = true;
                if (owner.debugNetwork) UnityEngine.Debug.Log("  yes, shared");
                if (!UI.LoggedIn()) return false;
                if (owner.debugNetwork) UnityEngine.Debug.Log("  yes, logged in");
                if (UnityEngine.Network.isClient || UnityEngine.Network.isServer)
                {
                    if (owner.debugNetwork) UnityEngine.Debug.Log("Already connected");
                    return false;
                }
                // checkingGameSharing keeps two checks from running at once. Once it is set below,
                // each path that ends the check clears it again: RequestFriends when no request
                // exists, and FinishCheck.
                if (owner.checkingGameSharing) return false;
                if (owner.debugNetwork) UnityEngine.Debug.Log("  yes, not checking already");
                owner.checkingGameSharing = true;
                // An earlier friends request may still be in flight. The check waits for it (state
                // 2) before starting its own, so two requests don't overlap.
                if (owner.wwwCheckFriendsWithServer != null)
                {
                    return Yield(2, owner.wwwCheckFriendsWithServer);
                }
                return this.RequestFriends();
            }

            /// <summary>
            /// Starts CheckFriendsWithServer through StartCoroutine, which runs it up to its first
            /// yield before returning. This step depends on that run having put a request in
            /// wwwCheckFriendsWithServer. If the field is still null, the check stops and clears
            /// its flag.
            /// </summary>
            private bool RequestFriends()
            {
                owner.StartCoroutine_Auto(owner.CheckFriendsWithServer(true));
                if (owner.wwwCheckFriendsWithServer == null)
                {
                    owner.checkingGameSharing = false;
                    return false;
                }
                if (owner.debugNetwork) UnityEngine.Debug.Log("  yes, checking");
                return Yield(3, owner.wwwCheckFriendsWithServer);
            }

            /// <summary>
            /// Looks for the first guild friend whose invite seed equals the current dungeon seed.
            /// If none matches, it goes straight to FinishCheck with serverid left empty. The
            /// serverid and masterServerError resets come first, so a stale id or error from an
            /// earlier check can't leak into this one.
            /// </summary>
            private bool FindSharedGame()
            {
                owner.serverid = string.Empty;
                owner.masterServerError = false;
                if (owner.debugNetwork) UnityEngine.Debug.Log(owner.guildFriends.Length + " friends");
                friendIndex = 0;
                friends = owner.guildFriends;
                friendCount = friends.Length;
                for (; friendIndex < friendCount; friendIndex++)
                {
                    if (friends[friendIndex].invitegameseed == Dungeon.instance.seed)
                    {
                        if (owner.debugNetwork) UnityEngine.Debug.Log("Seed " + friends[friendIndex].invitegameseed + " is shared");
                        // An invite status of "served" marks this player as the side expected to
                        // host.
                        iShared = friends[friendIndex].invitestatus == "served";
                        // The server name joins the fixed prefix, the hosting player's nick and
                        // the seed. The host uses its own guildNick, and the joiner uses the
                        // friend's nick. So for seed 42 both sides compute the same name, whether
                        // it's the host's nick followed by 42 or the friend's nick followed by 42.
                        owner.serverid = "WazHack-" + (!iShared ? friends[friendIndex].nick : UI.guildNick) + "-" + friends[friendIndex].invitegameseed;
                        // Clears any host list left from an earlier query, so PollHostList only
                        // reports hosts registered under this serverid.
                        UnityEngine.MasterServer.ClearHostList();
                        if (iShared) UI.DoQuickMessage("Network: Starting server..."); else UI.DoQuickMessage("Network: Waiting for server...");
                        // Returns at the first matching friend, so later friends with the same
                        // seed are never looked at.
                        att = 0;
                        return this.PollForServer();
                    }
                    if (owner.debugNetwork) UnityEngine.Debug.Log("NOT " + friends[friendIndex].nick + " seed=" + friends[friendIndex].invitegameseed);
                }
                return this.FinishCheck();
            }

            /// <summary>
            /// Waits in 0.2 s steps while the master server lists no host. The joiner allows 150
            /// attempts (about 30 s), and the host allows only 30 (about 6 s). When the wait ends,
            /// it connects to the first listed host, or else starts its own server, so a joiner
            /// that finds nothing in time also becomes the server.
            /// </summary>
            private bool PollForServer()
            {
                if (att < (!iShared ? 150 : 30) && UnityEngine.MasterServer.PollHostList().Length == 0)
                {
                    if (owner.debugNetwork) UnityEngine.Debug.Log("Looking for server " + owner.serverid);
                    // Re-requests the host list on attempts 0, 20, 40 and so on, which is every 4
                    // s at 0.2 s per attempt. The waits in between only re-read the cached list.
                    if (att % 20 == 0) UnityEngine.MasterServer.RequestHostList(owner.serverid);
                    return Yield(4, new UnityEngine.WaitForSeconds(0.2f));
                }

                // The connect-or-host step is skipped entirely when masterServerError is set. That
                // flag is reset at the start of FindSharedGame.
                if (!owner.masterServerError)
                {
                    // A session may have been opened elsewhere during the wait. In that case the
                    // player is told and no second connection is tried.
                    if (UnityEngine.Network.isServer || UnityEngine.Network.isClient)
                    {
                        UI.DoQuickMessage("Network: Advanced networking in use", 20f);
                    }
                    else
                    {
                        hostData = UnityEngine.MasterServer.PollHostList();
                        if (hostData.Length > 0)
                        {
                            host = hostData[0];
                            if (owner.debugNetwork) UnityEngine.Debug.Log("Connecting to server " + owner.serverid + " " + host.ip);
                            err = UnityEngine.Network.Connect(host);
                        }
                        else
                        {
                            // NAT punch-through is requested only when the machine has no public
                            // address.
                            useNat = !UnityEngine.Network.HavePublicAddress();
                            // Opens a server for up to 32 connections on owner.serverPort.
                            err = UnityEngine.Network.InitializeServer(32, owner.serverPort, useNat);
                        }
                        // networkError ends up empty on success or holds the error's name, which
                        // is also shown for 20 s.
                        if (err == UnityEngine.NetworkConnectionError.NoError)
                        {
                            owner.networkError = string.Empty;
                        }
                        else
                        {
                            owner.networkError = err.ToString();
                            UI.DoQuickMessage("Network: " + owner.networkError, 20f);
                        }
                    }
                }
                return this.FinishCheck();
            }

            /// <summary>
            /// Common exit for the check. Clears the in-progress flag and sets state 1, which the
            /// switch treats as finished, then returns false.
            /// </summary>
            private bool FinishCheck()
            {
                if (owner.debugNetwork) UnityEngine.Debug.Log("Sharing check complete");
                owner.checkingGameSharing = false;
                YieldDefault(1);
                return false;
            }
        }
    }

    /// <summary>
    /// Wraps a wishlist download in an enumerable so a fresh enumerator, bound to the same UI, can
    /// be made on each enumeration.
    /// </summary>
    [System.Serializable]
    internal sealed class LoadWishesGenerator : Boo.Lang.GenericGenerator<UnityEngine.WWW>
    {
        internal UI owner;

        public LoadWishesGenerator(UI self_)
        {
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<UnityEngine.WWW> GetEnumerator()
        {
            return new UI.LoadWishesGenerator.Enumerator(owner);
        }

        [System.Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.WWW>, System.Collections.IEnumerator
        {
            internal UnityEngine.WWW request;
            internal UI owner;

            public Enumerator(UI self_)
            {
                this.owner = self_;
            }

            /// <summary>
            /// State 0 clears owner.wishes before sending the request, so while the reply is
            /// pending the list reads as null. State 2 parses the reply or logs its error. Either
            /// way it ends by moving to state 1.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        owner.wishes = null;
                        // The query is the list operation and simple format, followed by the login
                        // parameters, all joined into one string array.
                        request = new UnityEngine.WWW(owner.welrevex.ScriptUrl("wishlist", (string[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), new string[] { "op=list", "fmt=simple" }, UI.LoginParams())));
                        return Yield(2, request);
                    case 2:
                        if (!string.IsNullOrEmpty(request.error)) UnityEngine.Debug.LogError(request.error); else this.ReadWishes();
                        YieldDefault(1);
                        return false;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Parses the reply's Wishes section into WishInfo records, then applies the Votes
            /// section to them, then sorts them with owner.ByRank. A dictionary keyed by wish key
            /// links votes to records.
            /// </summary>
            private void ReadWishes()
            {
                TextTree root = TextTree.Read(request.text).Subtree("WazHackWishes");
                TextTree section = root.Subtree("Wishes");
                // Starts from an empty array, not null, so a reply with no open wishes still
                // yields an empty list.
                owner.wishes = new WishInfo[0];
                System.Collections.Generic.Dictionary<string, WishInfo> wishesByKey = new System.Collections.Generic.Dictionary<string, WishInfo>();
                WishInfo wish;
                int index = 1;
                // Entries are numbered from 1 and read until the first missing number. A gap
                // therefore ends the list: with entries 1, 2 and 4, only 1 and 2 are read.
                while (section.GetBoolean(index.ToString()))
                {
                    TextTree entry = section.Subtree(index.ToString());
                    // Only wishes whose "got" value is 0 are kept. Votes for any other wish find
                    // no key later and are ignored.
                    if (entry.GetInt("got") == 0)
                    {
                        wish = new WishInfo();
                        wish.key = entry.Get("key");
                        wish.mine = entry.GetBoolean("mine");
                        // The user's own wish counts as upvoted by them from the start.
                        if (wish.mine) wish.myUp = true;
                        wish.character = entry.Get("character");
                        wish.type = entry.Get("type");
                        wish.date = entry.Get("date");
                        wish.wish = entry.Get("wish");
                        wish.registered = entry.GetInt("registered");
                        // Dictionary.Add throws if two kept wishes share a key.
                        wishesByKey.Add(wish.key, wish);
                        // Grows the array by one per kept wish, copying it each time.
                        owner.wishes = (WishInfo[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(WishInfo), owner.wishes, new WishInfo[] { wish });
                    }
                    index++;
                }

                section = root.Subtree("Votes");
                index = 1;
                while (section.GetBoolean(index.ToString()))
                {
                    TextTree entry = section.Subtree(index.ToString());
                    // A vote is read as "up/down", with comma-separated wish keys on each side.
                    // For example, "a,b/c" upvotes a and b and downvotes c. Indexing [1] needs a
                    // '/' in the string.
                    string[] voteParts = entry.Get("vote").Split(new char[] { '/' });
                    string[] upKeys = voteParts[0].Split(new char[] { ',' });
                    string[] downKeys = voteParts[1].Split(new char[] { ',' });
                    // Votes marked "mine" set the user's own flags and totals. All other votes
                    // raise the wish's public up or down counts.
                    bool mineVote = entry.GetBoolean("mine");
                    foreach (string key in upKeys)
                    {
                        if (wishesByKey.TryGetValue(key, out wish))
                        {
                            if (mineVote)
                            {
                                wish.myUp = true;
                                // Voting up one's own wish does not add to wishesUp, since that
                                // wish is already marked upvoted. Every own downvote does add to
                                // wishesDown.
                                if (!wish.mine) owner.wishesUp = owner.wishesUp + 1;
                            }
                            else wish.up = wish.up + 1;
                        }
                    }
                    foreach (string key in downKeys)
                    {
                        if (wishesByKey.TryGetValue(key, out wish))
                        {
                            if (mineVote)
                            {
                                wish.myDown = true;
                                owner.wishesDown = owner.wishesDown + 1;
                            }
                            else wish.down = wish.down + 1;
                        }
                    }
                    index++;
                }
                // Sorting happens after all votes are counted, because ByRank compares WishInfo
                // records whose counts the vote loop changes.
                System.Array.Sort(owner.wishes, new System.Comparison<WishInfo>(owner.ByRank));
            }
        }
    }

    /// <summary>
    /// Holds the saved-game text and message for one paste upload, and hands them to a new
    /// enumerator on each enumeration.
    /// </summary>
    [System.Serializable]
    internal sealed class PasteGameGenerator : Boo.Lang.GenericGenerator<UnityEngine.WWW>
    {
        internal string gamedata;
        internal string message;
        internal UI owner;

        public PasteGameGenerator(string gamedata, string message, UI self_)
        {
            this.gamedata = gamedata;
            this.message = message;
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<UnityEngine.WWW> GetEnumerator()
        {
            return new UI.PasteGameGenerator.Enumerator(gamedata, message, owner);
        }

        [System.Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.WWW>, System.Collections.IEnumerator
        {
            internal string gamedata;
            internal string message;
            internal UI owner;

            public Enumerator(string gamedata, string message, UI self_)
            {
                this.gamedata = gamedata;
                this.message = message;
                this.owner = self_;
            }

            /// <summary>
            /// State 0 adds the extra save data to the game text and sends the paste, then waits
            /// for the reply. State 2 just ends. The finished request stays in owner.pastebin for
            /// later readers, such as the screenshot upload.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        // pastebin is nulled before the new request is assigned, so code that
                        // checks it sees no stale finished reply while the request is being built.
                        owner.pastebin = null;
                        gamedata = gamedata + owner.ExtraSaveData();
                        // The paste is keyed by an MD5 of the guild email joined with a fixed
                        // string, so the key only changes when the email changes.
                        owner.pastebin = Pastebin.Paste((string)new MD5(UI.guildEmail + "SALT_PLACEHOLDER"), message, gamedata);
                        return Yield(2, owner.pastebin);
                    case 2:
                        YieldDefault(1);
                        return false;
                    default:
                        return false;
                }
            }
        }
    }

    /// <summary>
    /// Asks for the nick whose game this upload belongs to, then sends the game data as a bug
    /// report marked as an upload.
    /// </summary>
    [System.Serializable]
    internal sealed class UploadGameGenerator : Boo.Lang.GenericGenerator<UnityEngine.YieldInstruction>
    {
        internal string gamedata;
        internal UI owner;

        public UploadGameGenerator(string gamedata, UI self_)
        {
            this.gamedata = gamedata;
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<UnityEngine.YieldInstruction> GetEnumerator() { return new UI.UploadGameGenerator.Enumerator(gamedata, owner); }

        [System.Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.YieldInstruction>, System.Collections.IEnumerator
        {
            internal string gamedata;
            internal UI owner;

            public Enumerator(string gamedata, UI self_)
            {
                this.gamedata = gamedata;
                this.owner = self_;
            }

            /// <summary>
            /// State 0 opens the dialog, state 2 reads the answer, and state 3 ends after the
            /// report coroutine is done. Every path ends by moving to state 1.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        UnityEngine.YieldInstruction dialog = UI.DoModalInputDialog("Upload Game", "Nick of use game to download.", "Cancel", "Upload");
                        // inputText is set after the dialog is created, so the field opens filled
                        // with the user id of the last loaded game.
                        UI.inputText = Dungeon.lastLoadedUserID;
                        return Yield(2, dialog);
                    case 2:
                        // Only answer 1, the Upload button, sends. Any other answer ends the
                        // upload without sending.
                        if (UI.messageAnswer == 1)
                        {
                            // The message starts with "upload" and a newline, then the entered
                            // nick, so the receiving side can tell uploads from ordinary reports.
                            return Yield(3, owner.StartCoroutine_Auto(owner.SendBugReportDirect(gamedata, "upload\n" + UI.inputText)));
                        }
                        YieldDefault(1);
                        return false;
                    case 3:
                        YieldDefault(1);
                        return false;
                    default:
                        return false;
                }
            }
        }
    }

    /// <summary>
    /// Keeps the game data and the screenshot choice for one bug report until the enumerator takes
    /// them.
    /// </summary>
    [System.Serializable]
    internal sealed class BugReportGenerator : Boo.Lang.GenericGenerator<object>
    {
        internal string gamedata;
        internal bool screenshot;
        internal UI owner;

        public BugReportGenerator(string gamedata, bool screenshot, UI self_)
        {
            this.gamedata = gamedata;
            this.screenshot = screenshot;
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<object> GetEnumerator() { return new UI.BugReportGenerator.Enumerator(gamedata, screenshot, owner); }

        [System.Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<object>, System.Collections.IEnumerator
        {
            internal UIMode previousMode;
            internal UnityEngine.WWW upload;
            internal string gamedata;
            internal bool screenshot;
            internal UI owner;

            public Enumerator(string gamedata, bool screenshot, UI self_)
            {
                this.gamedata = gamedata;
                this.screenshot = screenshot;
                this.owner = self_;
            }

            /// <summary>
            /// Runs the report as a chain of states. 0 opens the dialog, 2 sends the text report, 3
            /// hides the menu if a screenshot is wanted, 4 captures and uploads it, and 5 checks
            /// the upload. Each ends through Finish, which restores the UI mode saved in state 0.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        previousMode = UI.mode;
                        UnityEngine.YieldInstruction dialog = UI.DoModalMultilineInputDialog("Bug Report", "What happened?", "Cancel", "Send");
                        // Replaces the dialog's GUI and answer check with the bug-report versions.
                        // The validator is cleared as soon as the dialog returns in state 2.
                        UI.guiFunction = ((UI)UI.instance).InputTextGUIBugReport;
                        UI.guiFunctionAnswerValidator = owner.InputTextGUIBugReportButtonCheck;
                        // The email field is prefilled with the last email used for a report, or
                        // with the guild email if none was saved.
                        UI.inputText = UnityEngine.PlayerPrefs.GetString("bugReportEmail", UI.guildEmail);
                        // Focus goes to input 1 when an email is already filled, otherwise to
                        // input 0, so the user starts in a field that still needs text.
                        UI.input.SetFocus(string.IsNullOrEmpty(UI.inputText) ? 0 : 1);
                        return Yield(2, dialog);
                    case 2:
                        UI.guiFunctionAnswerValidator = null;
                        // Cancel, or any answer of 0 or less, skips sending and only restores the
                        // UI.
                        if (UI.messageAnswer <= 0) return this.Finish();
                        UnityEngine.PlayerPrefs.SetString("bugReportEmail", UI.inputText);
                        UI.GoInto(Menu.SendGame);
                        // Sends the email and the description, one per line, as one report. Then
                        // it waits for that coroutine before any screenshot.
                        return Yield(3, owner.StartCoroutine_Auto(owner.SendBugReportDirect(gamedata, UI.inputText + "\n" + UI.inputText2)));
                    case 3:
                        if (!screenshot) return this.Finish();
                        // Hides the menu and yields a null value, which in a Unity coroutine waits
                        // one frame. The captured frame is then drawn without the menu.
                        UI.menu = Menu.None;
                        return YieldDefault(4);
                    case 4:
                        this.SendScreenshot();
                        return Yield(5, upload);
                    case 5:
                        if (!string.IsNullOrEmpty(upload.error)) UnityEngine.Debug.LogError(upload.error);
                        return this.Finish();
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Captures the screen at half size and posts it as a PNG. It goes next to the text
            /// from the last paste request, which must be in owner.pastebin by then.
            /// </summary>
            private void SendScreenshot()
            {
                int width = UnityEngine.Screen.width;
                int height = UnityEngine.Screen.height;
                // The texture has mipmaps, so Apply fills mip level 1 at half the width and
                // height. For 1280×720 that level is 640×360, which is exactly the size of the
                // second texture.
                UnityEngine.Texture2D texture = new UnityEngine.Texture2D(width, height, UnityEngine.TextureFormat.RGB24, true);
                texture.ReadPixels(new UnityEngine.Rect(0f, 0f, width, height), 0, 0);
                texture.Apply();
                UnityEngine.Color[] pixels = texture.GetPixels(1);
                // Each temporary texture is destroyed as soon as its pixels or PNG bytes are
                // taken, since Unity textures are not freed by garbage collection alone.
                UnityEngine.Object.Destroy(texture);
                texture = new UnityEngine.Texture2D(width >> 1, height >> 1, UnityEngine.TextureFormat.RGB24, false);
                texture.SetPixels(pixels);
                texture.Apply();
                byte[] png = texture.EncodeToPNG();
                UnityEngine.Object.Destroy(texture);
                // Shows the SendGame menu again while the screenshot uploads.
                UI.mode = UIMode.Menus;
                UI.menu = Menu.SendGame;
                UnityEngine.WWWForm form = new UnityEngine.WWWForm();
                form.AddField("bug", owner.pastebin.text);
                UnityEngine.Debug.Log("binarylength=" + png.Length);
                form.AddBinaryData("screenshot", png, "screenshot.png", "image/png");
                upload = new UnityEngine.WWW(owner.welrevex.ScriptUrl("screenshot"), form);
            }

            /// <summary>
            /// Restores the mode saved before the dialog. If that mode is Menus, it steps back out
            /// of the SendGame menu entered during sending.
            /// </summary>
            private bool Finish()
            {
                UI.mode = previousMode;
                if (UI.mode == UIMode.Menus) UI.GoBackInMenu();
                YieldDefault(1);
                return false;
            }
        }
    }

    /// <summary>
    /// Holds the UI owner for the guild-friends high-score fetch.
    /// </summary>
    [System.Serializable]
    internal sealed class GuildHighScoresGenerator : Boo.Lang.GenericGenerator<object>
    {
        internal UI owner;

        public GuildHighScoresGenerator(UI self_)
        {
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<object> GetEnumerator() { return new UI.GuildHighScoresGenerator.Enumerator(owner); }

        [System.Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<object>, System.Collections.IEnumerator
        {
            internal UI owner;

            public Enumerator(UI self_)
            {
                this.owner = self_;
            }

            /// <summary>
            /// Fetches guild friends' high scores into UI.guildFriendHighScores, then holds for 10
            /// s before Finish clears owner.wwwGuildHighScores. So the field stays non-null from
            /// the request until that pause ends. A logged-out user skips straight to Finish.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        if (!UI.LoggedIn()) return this.Finish();
                        owner.wwwGuildHighScores = new UnityEngine.WWW(owner.welrevex.ScriptUrl("gamestats", (string[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), new string[] { "guildfriends=on", "fmt=simple" }, UI.LoginParams())));
                        return Yield(2, owner.wwwGuildHighScores);
                    case 2:
                        if (!string.IsNullOrEmpty(owner.wwwGuildHighScores.error))
                        {
                            UnityEngine.Debug.LogError(owner.wwwGuildHighScores.error);
                            // On error, the list becomes a single entry whose character text
                            // carries the error, so the score view shows it instead of an empty
                            // list.
                            UI.guildFriendHighScores = new HighScore[1];
                            UI.guildFriendHighScores[0] = new HighScore();
                            UI.guildFriendHighScores[0].character = "Error " + owner.wwwGuildHighScores.error;
                        }
                        else UI.guildFriendHighScores = Player.ParseHighScores(owner.wwwGuildHighScores.text, true);
                        return Yield(3, new UnityEngine.WaitForSeconds(10f));
                    case 3:
                        return this.Finish();
                    default:
                        return false;
                }
            }

            private bool Finish()
            {
                owner.wwwGuildHighScores = null;
                YieldDefault(1);
                return false;
            }
        }
    }

    /// <summary>
    /// Holds the UI owner for fetching one user's high scores.
    /// </summary>
    [System.Serializable]
    internal sealed class UserHighScoresGenerator : Boo.Lang.GenericGenerator<object>
    {
        internal UI owner;

        public UserHighScoresGenerator(UI self_)
        {
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<object> GetEnumerator() { return new UI.UserHighScoresGenerator.Enumerator(owner); }

        [System.Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<object>, System.Collections.IEnumerator
        {
            internal UI owner;

            public Enumerator(UI self_)
            {
                this.owner = self_;
            }

            /// <summary>
            /// Works like the guild version, but asks for the scores of owner.hsUser, stores them
            /// in UI.userHighScores and holds for 5 s. It uses the same owner.wwwGuildHighScores
            /// field, so the two fetches set and clear one shared request.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        if (!UI.LoggedIn()) return this.Finish();
                        owner.wwwGuildHighScores = new UnityEngine.WWW(owner.welrevex.ScriptUrl("gamestats", (string[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), new string[] { "user=" + owner.hsUser, "fmt=simple" }, UI.LoginParams())));
                        return Yield(2, owner.wwwGuildHighScores);
                    case 2:
                        if (!string.IsNullOrEmpty(owner.wwwGuildHighScores.error))
                        {
                            UnityEngine.Debug.LogError(owner.wwwGuildHighScores.error);
                            UI.userHighScores = new HighScore[1];
                            UI.userHighScores[0] = new HighScore();
                            UI.userHighScores[0].character = "Error " + owner.wwwGuildHighScores.error;
                        }
                        else UI.userHighScores = Player.ParseHighScores(owner.wwwGuildHighScores.text, true);
                        return Yield(3, new UnityEngine.WaitForSeconds(5f));
                    case 3:
                        return this.Finish();
                    default:
                        return false;
                }
            }

            private bool Finish()
            {
                owner.wwwGuildHighScores = null;
                YieldDefault(1);
                return false;
            }
        }
    }

    /// <summary>
    /// Keeps the ballot and the chosen vote for a vote request.
    /// </summary>
    [System.Serializable]
    internal sealed class VoteGenerator : Boo.Lang.GenericGenerator<object>
    {
        internal string ballot;
        internal string vote;
        internal UI owner;

        public VoteGenerator(string ballot, string vote, UI self_)
        {
            this.ballot = ballot;
            this.vote = vote;
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<object> GetEnumerator()
        {
            return new UI.VoteGenerator.Enumerator(ballot, vote, owner);
        }

        [System.Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<object>, System.Collections.IEnumerator
        {
            internal string ballot;
            internal string vote;
            internal UI owner;

            public Enumerator(string ballot, string vote, UI self_)
            {
                this.ballot = ballot;
                this.vote = vote;
                this.owner = self_;
            }

            /// <summary>
            /// Sends the vote with the guild email hash, then stores the server's reply text in
            /// PlayerPrefs under "Vote". It holds for 3 s before Finish clears owner.wwwVote.
            /// Logged-out users go straight to Finish.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        if (!UI.LoggedIn()) return this.Finish();
                        owner.wwwVote = new UnityEngine.WWW(owner.welrevex.ScriptUrl("vote", new string[] { "emailhash=" + owner.GuildEmailHash(), "ballot=" + ballot, "vote=" + vote }));
                        return Yield(2, owner.wwwVote);
                    case 2:
                        if (!string.IsNullOrEmpty(owner.wwwVote.error)) UnityEngine.Debug.LogError(owner.wwwVote.error); else UnityEngine.PlayerPrefs.SetString("Vote", owner.wwwVote.text);
                        return Yield(3, new UnityEngine.WaitForSeconds(3f));
                    case 3:
                        return this.Finish();
                    default:
                        return false;
                }
            }

            private bool Finish()
            {
                owner.wwwVote = null;
                YieldDefault(1);
                return false;
            }
        }
    }

    /// <summary>
    /// Keeps the new-window choice for the purchase flow.
    /// </summary>
    [System.Serializable]
    internal sealed class PaypalPurchaseGenerator : Boo.Lang.GenericGenerator<object>
    {
        internal bool newWindow;
        internal UI owner;

        public PaypalPurchaseGenerator(bool newwindow, UI self_)
        {
            this.newWindow = newwindow;
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<object> GetEnumerator() { return new UI.PaypalPurchaseGenerator.Enumerator(newWindow, owner); }

        [System.Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<object>, System.Collections.IEnumerator
        {
            internal bool wasFullScreen;
            internal UnityEngine.WWW keyRequest;
            internal string key;
            internal int elapsed;
            internal bool newWindow;
            internal UI owner;

            public Enumerator(bool newwindow, UI self_)
            {
                this.newWindow = newwindow;
                this.owner = self_;
            }

            /// <summary>
            /// Leaves full screen so the browser is visible, gets a key from the server and opens
            /// the PayPal payment page with that key. Unless the purchase is for a friend, it then
            /// polls an anonymous login with the key until the account is registered.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        wasFullScreen = UnityEngine.Screen.fullScreen;
                        UnityEngine.Screen.fullScreen = false;
                        owner.paypalError = string.Empty;
                        // newFriend goes to the key request. When it is empty, the purchase is for
                        // this user, and state 3 starts the login poll.
                        keyRequest = new UnityEngine.WWW(owner.welrevex.KeyGenUrl(owner.newFriend));
                        return Yield(2, keyRequest);
                    case 2:
                        if (!string.IsNullOrEmpty(keyRequest.error))
                        {
                            UnityEngine.Debug.LogError(keyRequest.error);
                            owner.paypalError = "Server Problem. Try again later.";
                            // A failed key request ends with an error message only. No login poll
                            // runs and full screen stays off.
                            return false;
                        }
                        if (keyRequest.text == "RETRY")
                        {
                            owner.paypalError = "Server Busy. Try again later.";
                            return false;
                        }
                        key = keyRequest.text;
                        string url;
                        // The sandbox checkout page is used when serverVersion is Next, and the
                        // live one otherwise. The key goes in the custom field, which is the only
                        // link between the payment and this client.
                        if (UI.serverVersion == ServerVersion.Next) url = "https://www.sandbox.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=SANDBOX_BUTTON_ID_PLACEHOLDER&custom=" + key; else url = "https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=BUTTON_ID_PLACEHOLDER&custom=" + key;
                        UI.OpenURL(url, newWindow);
                        // Waits 8 s after opening the page before the first login attempt.
                        return Yield(3, new UnityEngine.WaitForSeconds(8f));
                    case 3:
                        // A purchase for a friend ends here, after newFriend is cleared. The
                        // friend's login is not polled.
                        if (!string.IsNullOrEmpty(owner.newFriend))
                        {
                            owner.newFriend = string.Empty;
                            return this.Finish();
                        }
                        elapsed = 0;
                        return this.WaitForLogin();
                    case 4:
                        // Registration means the payment has been processed. loginNames[1] is
                        // stored as the email and loginNames[0] as the nick.
                        if (owner.welrevex.IsRegistered())
                        {
                            UI.guildEmail = owner.welrevex.loginNames[1];
                            UI.guildNick = owner.welrevex.loginNames[0];
                            UI.guildNickTry = UI.guildNick;
                            UnityEngine.PlayerPrefs.SetString("guildEmail", UI.guildEmail);
                            // Saves the key in place of a password. The stored password is
                            // blanked, and PlayerPrefs.Save writes the change at once.
                            UnityEngine.PlayerPrefs.SetString("guildPassword", string.Empty);
                            UnityEngine.PlayerPrefs.SetString("guildKey", key);
                            UnityEngine.PlayerPrefs.Save();
                            Player.MakeWazHappy();
                            // Full screen is restored only if it was on before the purchase began.
                            if (UnityEngine.Screen.fullScreen != wasFullScreen) owner.ToggleFullScreen();
                            return false;
                        }
                        // Leaving the waiting screen stops the poll quietly.
                        if (UI.menu != Menu.WaitingForPaypal) return false;
                        return Yield(5, new UnityEngine.WaitForSeconds(3f));
                    case 5:
                        // elapsed counts only the 3 s pauses, not the time each login attempt
                        // takes.
                        elapsed += 3;
                        return this.WaitForLogin();
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Allows login attempts while elapsed is under 600. At 3 s per pause that is 200
            /// attempts after the first one at 0, and then the timeout message is set.
            /// </summary>
            private bool WaitForLogin()
            {
                if (elapsed < 600)
                {
                    return Yield(4, owner.StartCoroutine_Auto(owner.welrevex.LoginAnon(key)));
                }
                owner.paypalError = "Timed out. Try again later. If you purchased, you will receive an email with login details.";
                return this.Finish();
            }

            private bool Finish()
            {
                YieldDefault(1);
                return false;
            }
        }
    }

    /// <summary>
    /// Holds the UI owner for downloading a shared game.
    /// </summary>
    [System.Serializable]
    internal sealed class DownloadGameGenerator : Boo.Lang.GenericGenerator<object>
    {
        internal UI owner;

        public DownloadGameGenerator(UI self_)
        {
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<object> GetEnumerator() { return new UI.DownloadGameGenerator.Enumerator(owner); }

        [System.Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<object>, System.Collections.IEnumerator
        {
            internal UnityEngine.WWW download;
            internal UI owner;

            public Enumerator(UI self_)
            {
                this.owner = self_;
            }

            /// <summary>
            /// Asks for a game ID, fetches that paste with the guild email hash and stored
            /// password, and loads the text if it looks like a save. A cancelled dialog returns to
            /// the main menu.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        return Yield(2, UI.DoModalInputDialog("Download Game", "ID of game to download. Note: due to a bug, you need at least 1 saved game. It may be lost.", "Cancel", "Download"));
                    case 2:
                        if (UI.messageAnswer != 1)
                        {
                            UI.GoBackTo(Menu.Main);
                            return this.Finish();
                        }
                        download = Pastebin.Get(owner.GuildEmailHash(), UnityEngine.PlayerPrefs.GetString("guildPassword"), UI.inputText);
                        return Yield(3, download);
                    case 3:
                        string text = download.text;
                        // Only text that starts with the game's save prefix is loaded. Anything
                        // else, such as an error page, is shown through FatalError with the
                        // request URL.
                        if (text.StartsWith("WazHack"))
                        {
                            UnityEngine.Debug.Log("Loaded " + UI.inputText);
                            Dungeon.SetStringToLoad(text);
                            // Before the Loading menu opens, the loader is told to use this
                            // string, loader testing is disabled, and the player is forced to load
                            // alive.
                            Dungeon.testNoLoader = false;
                            Dungeon.forceLoadPlayerAlive = true;
                            UI.GoInto(Menu.Loading);
                        }
                        else UI.FatalError(download.url + ": " + text);
                        return this.Finish();
                    default:
                        return false;
                }
            }

            private bool Finish()
            {
                YieldDefault(1);
                return false;
            }
        }
    }

    [System.Serializable]
    internal sealed partial class MonitorResolutionGenerator : Boo.Lang.GenericGenerator<UnityEngine.WaitForSeconds>
    {
        /// <summary>
        /// Holds the UI owner for the resolution watch.
        /// </summary>
        internal UI owner;

        public MonitorResolutionGenerator(UI self_)
        {
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<UnityEngine.WaitForSeconds> GetEnumerator()
        {
            return new UI.MonitorResolutionGenerator.Enumerator(owner);
        }

        // MonitorResolution (src/UI.cs)
        [System.Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.WaitForSeconds>, System.Collections.IEnumerator
        {
            internal int w;
            internal int h;
            internal bool fs;
            internal UI owner;

            public Enumerator(UI self_)
            {
                this.owner = self_;
            }

            /// <summary>
            /// Records the screen size and full-screen state, then checks them every 0.1 s without
            /// end, since state 2 always yields back into state 2. Any change stores the new
            /// values, drops the cached buttonBar and recalculates the camera's normal FOV.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 0:
                        w = UnityEngine.Screen.width;
                        h = UnityEngine.Screen.height;
                        fs = UnityEngine.Screen.fullScreen;
                        return Yield(2, new UnityEngine.WaitForSeconds(0.1f));
                    case 2:
                        if (w != UnityEngine.Screen.width || h != UnityEngine.Screen.height || fs != UnityEngine.Screen.fullScreen)
                        {
                            w = UnityEngine.Screen.width;
                            h = UnityEngine.Screen.height;
                            fs = UnityEngine.Screen.fullScreen;
                            owner.buttonBar = null;
                            UI.cameraVisualControls.CalculateNormalFOV();
                        }
                        return Yield(2, new UnityEngine.WaitForSeconds(0.1f));
                    default:
                        return false;
                }
            }
        }
    }

    // CheckGameSharing (src/Scripts/UI.cs): the generator and the enumerator's hoisted locals
    internal sealed partial class CheckGameSharingGenerator
    {
        /// <summary>
        /// Holds the UI owner for the game-sharing check.
        /// </summary>
        internal UI owner;

        public CheckGameSharingGenerator(UI self_)
        {
            this.owner = self_;
        }

        public override System.Collections.Generic.IEnumerator<object> GetEnumerator()
        {
            return new UI.CheckGameSharingGenerator.Enumerator(owner);
        }

        internal sealed partial class Enumerator
        {
            /// <summary>
            /// These fields keep the check's working values across yields. iShared tells the host
            /// from the joiner, att counts host-list polls, err holds the last connect or server
            /// result, and friendIndex/friendCount walk the friends array copied from
            /// owner.guildFriends.
            /// </summary>
            internal bool iShared;
            internal int att;
            internal UnityEngine.HostData[] hostData;
            internal UnityEngine.HostData host;
            internal UnityEngine.NetworkConnectionError err;
            internal bool useNat;
            internal int friendIndex;
            internal GuildFriend[] friends;
            internal int friendCount;
            internal UI owner;

            public Enumerator(UI self_)
            {
                this.owner = self_;
            }
        }
    }
}

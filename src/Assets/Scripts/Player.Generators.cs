/*
 * Holds the Player's coroutine bodies as generator classes. Each outer class captures its
 * arguments and hands them to a fresh Enumerator on every GetEnumerator call. The Enumerator's
 * MoveNext is a state machine driven by _state. The default state does the opening work and yields
 * a dialog, a wait or a nested coroutine. The next Unity resume enters a numbered state that reads
 * UI.messageAnswer or other shared UI fields to act on the result, and state 1 is the finished
 * state, where MoveNext returns false. The flows chain: winning and quitting start the game-over
 * UI, winning and the game-over UI start the score post, and smashing a staff's gem starts gem
 * binding.
 */
using System;
using System.IO;
using UnityEngine;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;

using Random = UnityEngine.Random;

public partial class Player : MonoBehaviour
{
#pragma warning disable 1591

    // BegForLife(beggar, reward, prompt, yesMessage) (Player.EndGame.cs)
    internal sealed partial class BegForLifeGenerator : Boo.Lang.GenericGenerator<UnityEngine.YieldInstruction>
    {
        /// <summary>
        /// Captured arguments. The generator keeps them so that each GetEnumerator call can start
        /// an independent run with the same inputs.
        /// </summary>
        internal Creature beggar;
        internal Item reward;
        internal string prompt;
        internal string yesMessage;
        internal Player player;
        public BegForLifeGenerator(Creature beggar, Item reward, string prompt, string yesMessage, Player self_)
        {
            this.beggar = beggar;
            this.reward = reward;
            this.prompt = prompt;
            this.yesMessage = yesMessage;
            player = self_;
        }
        /// <summary>
        /// Returns a new Enumerator each time, so the progress of one started coroutine never
        /// carries into a later enumeration of the same generator.
        /// </summary>
        public override System.Collections.Generic.IEnumerator<UnityEngine.YieldInstruction> GetEnumerator()
        {
            return new BegForLifeGenerator.Enumerator(beggar, reward, prompt, yesMessage, player);
        }
        [Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.YieldInstruction>, System.Collections.IEnumerator
        {
            /// <summary>
            /// Loop cursor and cached inventory array used to consume the beggar's items. Like all
            /// of an Enumerator's working values, they are fields so that they survive between
            /// resumes.
            /// </summary>
            internal int itemIndex;
            internal Item[] beggarItems;
            internal int itemCount;
            internal Creature beggar;
            internal Item reward;
            internal string prompt;
            internal string yesMessage;
            internal Player player;
            public Enumerator(Creature beggar, Item reward, string prompt, string yesMessage, Player self_)
            {
                this.beggar = beggar;
                this.reward = reward;
                this.prompt = prompt;
                this.yesMessage = yesMessage;
                this.player = self_;
            }
            /// <summary>
            /// The default state shows the Kill/Have Mercy dialog unless the beggar is already
            /// dead. State 2 runs after the dialog closes: messageAnswer 1 is the second option,
            /// Have Mercy, and any other answer kills.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 1:
                        return false;
                    case 2:
                        // Checked again after the dialog because the beggar can die while it is
                        // open. In that case nothing happens, and the reward is neither dropped
                        // nor used up.
                        if (!beggar.IsDead())
                        {
                            if (UI.messageAnswer == 1)
                            {
                                // Increments a tag built from the beggar's race, so mercy is
                                // tracked per race; for example, race "gnome" gives the tag
                                // "mercy-gnome".
                                Player.creature.IncTag(RuntimeServices.op_Addition("mercy-", beggar.monsterType.race));
                                // The bool cast is Unity's object test, so a null or destroyed
                                // reward is skipped.
                                if ((bool) reward)
                                    reward.DropNear(Player.creature);
                                if (! string.IsNullOrEmpty(yesMessage))
                                    UI.DoQuickMessage(yesMessage);
                                UI.DoQuickMessage(beggar.I("disappear"));
                                // The beggar's own items are used up first, then its GameObject is
                                // destroyed, so it leaves the level without going through Die.
                                for (itemIndex = 0, beggarItems = beggar.inventory.items, itemCount = beggarItems.Length; itemIndex < itemCount; itemIndex++)
                                    beggarItems[itemIndex].UseUp();
                                UnityEngine.Object.Destroy(beggar.gameObject);
                            }
                            else
                            {
                                // On refusal the reward is consumed rather than dropped, and the
                                // beggar dies with the player as killer and "mercilessness" as the
                                // cause.
                                if ((bool) reward)
                                    reward.UseUp();
                                player.StartCoroutine_Auto(beggar.Die("mercilessness", Player.creature, Vector3.zero));
                            }
                            // This sits inside the branch. If the beggar died during the dialog,
                            // the state stays at 2, and a later MoveNext re-enters case 2 and
                            // returns false again.
                            YieldDefault(1);
                        }
                        return false;
                    default:
                        if (beggar.IsDead())
                            return false;
                        return Yield(2, UI.DoModalDialog(beggar.LabelA(), prompt, new string[] {
                            "Kill!",
                            "Have Mercy"
                        }));
                }
            }
        }
    }
    /// <summary>
    /// Ending for escaping with the amulet. It records the win and posts the score, fades the
    /// screen to white under the win message, then waits for a click before handing over to the
    /// game-over UI.
    /// </summary>
    [Serializable]
    internal sealed class WinGenerator : Boo.Lang.GenericGenerator<UnityEngine.WaitForSeconds>
    {
        internal Player player;
        public WinGenerator(Player self_)
        {
            player = self_;
        }
        public override System.Collections.Generic.IEnumerator<UnityEngine.WaitForSeconds> GetEnumerator()
        {
            return new WinGenerator.Enumerator(player);
        }
        [Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.WaitForSeconds>, System.Collections.IEnumerator
        {
            /// <summary>
            /// Item found by ZawInInventory at the start. It is used up at the end of the fade,
            /// just before the win object is spawned.
            /// </summary>
            internal Item zaw;
            /// <summary>
            /// fade grows by deltaTime times 0.15 each frame, so it reaches 1 after about 6.7
            /// seconds. The overlay alpha is fade squared, which makes the fade ease in.
            /// </summary>
            internal float fadeSpeed;
            internal float fade;
            internal float clickWaitStart;
            internal Player player;
            public Enumerator(Player self_)
            {
                player = self_;
            }
            /// <summary>
            /// States are: 0 for setup and a 2.5 s wait, 2 to start the fade, 3 for each fade
            /// frame, 4 for each frame spent waiting for the click, and 1 for finished. States 2
            /// and 3 fall through into the shared fade check, while state 4 skips straight to the
            /// click check.
            /// </summary>
            public override bool MoveNext()
            {
                int state = _state;
                if (state == 1)
                    return false;
                if (state != 2 && state != 3 && state != 4)
                {
                    // Set before scoring and posting. GameOverUI later reads it and skips its own
                    // CalculateScore and PostResult, so the result is posted once.
                    player.escapedWithAmulet = true;
                    CalculateScore();
                    player.StartCoroutine_Auto(player.PostResult("won!"));
                    zaw = ZawInInventory();
                    // Deleting the save makes the win final. timeScale is reset to 1 because both
                    // WaitForSeconds and the fade's deltaTime scale with it.
                    gameOver = true;
                    Dungeon.instance.DeleteSave();
                    Time.timeScale = 1.0f;
                    // The creature is returned to its own form and unblinded before its win
                    // behaviour starts.
                    creature.Unpolymorph();
                    creature.blindness.Set(false);
                    player.StartCoroutine_Auto(creature.DoWinBehaviour());
                    UI.mode = UIMode.FadeTo;
                    // Starts the overlay as fully transparent white; the fade frames raise its
                    // alpha.
                    UI.fadeToColor = new Color(1, 1, 1, 0);
                    return Yield(2, new WaitForSeconds(2.5f));
                }
                if (state == 2)
                {
                    // Runs once, after the 2.5 s wait. It sets the text shown over the fade and
                    // clears the click flag, so an earlier click cannot end the later click wait.
                    fadeSpeed = 0.15f;
                    UI.fadeToText = player.WinMessage();
                    UI.fadeToClicked = false;
                    fade = 0;
                }
                else if (state == 3)
                {
                    fade += Time.deltaTime * fadeSpeed;
                }
                if (state != 4)
                {
                    // Example: after 1 s at 60 fps, fade is about 0.15 and alpha about 0.0225. The
                    // branch below runs on the first frame where fade is at least 1.
                    if (fade < 1.0f)
                    {
                        UI.fadeToColor = new Color(1, 1, 1, fade * fade);
                        return YieldDefault(3);
                    }
                    // Once the fade is done, this stops the win behaviour by name, closes
                    // tutorials, sets the near clip plane to 1 and enables bloom. It then spawns
                    // the win object 8 units along world z from the camera.
                    creature.StopCoroutine("DoWinBehaviour");
                    UI.ConfirmCurrentTutorial();
                    UI.StopTutorials();
                    Camera.main.nearClipPlane = 1.0f;
                    Camera.main.GetComponent<BloomAndFlares>().enabled = true;
                    if ((bool) zaw)
                        zaw.UseUp();
                    GameObject.Instantiate(Dungeon.instance.winObject, Camera.main.transform.position + new Vector3(0, 0, 8), Quaternion.identity);
                    // Switches to a half-transparent white overlay that waits for a click.
                    UI.FadeToClick(new Color(1, 1, 1, 0.5f), 4);
                    clickWaitStart = Time.time;
                }
                // Polled once per frame in state 4 until the overlay is clicked.
                if (!UI.fadeToClicked)
                    return YieldDefault(4);
                // Clears the overlay to transparent and hands over to the game-over UI with "You
                // won!". Because escapedWithAmulet is set, that flow does not post the score a
                // second time.
                UI.FadeToClick(new Color(1, 1, 1, 0), 4);
                player.StartCoroutine_Auto(player.DoGameOverUI("You won!"));
                YieldDefault(1);
                return false;
            }
        }
    }
    /// <summary>
    /// Quit confirmation. Answer 0 (Resume) just ends the coroutine, 1 saves and quits, and 2 gives
    /// up and opens the game-over UI.
    /// </summary>
    [Serializable]
    internal sealed class QuitGenerator : Boo.Lang.GenericGenerator<UnityEngine.YieldInstruction>
    {
        internal Player player;
        public QuitGenerator(Player self_)
        {
            player = self_;
        }
        public override System.Collections.Generic.IEnumerator<UnityEngine.YieldInstruction> GetEnumerator()
        {
            return new QuitGenerator.Enumerator(player);
        }
        [Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.YieldInstruction>, System.Collections.IEnumerator
        {
            internal Player player;
            public Enumerator(Player self_)
            {
                player = self_;
            }
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 1:
                        return false;
                    case 2:
                        if (UI.messageAnswer == 1)
                            UI.SaveAndQuit();
                        else
                            if (UI.messageAnswer == 2)
                        {
                            // gaveUp makes the game-over flow skip both the tombstone fade and the
                            // click wait.
                            player.gaveUp = true;
                            player.StartCoroutine_Auto(player.DoGameOverUI("You gave up."));
                        }
                        YieldDefault(1);
                        return false;
                    default:
                        return Yield(2, UI.DoModalDialog("Quit", "Are you sure you want to quit? Your efforts will be lost!", new string[] {
                            "Resume",
                            "Save & Quit",
                            "Quit"
                        }));
                }
            }
        }
    }
#pragma warning restore 1591

    [Serializable]
    internal sealed class PostResultGenerator : Boo.Lang.GenericGenerator<UnityEngine.WWW>
    {
        internal string end;
        public PostResultGenerator(string end)
        {
            this.end = end;
        }
        public override System.Collections.Generic.IEnumerator<UnityEngine.WWW> GetEnumerator()
        {
            return new PostResultGenerator.Enumerator(end);
        }
        [Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.WWW>, System.Collections.IEnumerator
        {
            internal string[] kills;
            internal int depth;
            internal string highScoresText;
            internal TextTree highScores;
            internal StringReader reader;
            /// <summary>
            /// slot is the table key to overwrite. lowestScore tracks the smallest score seen, with
            /// -1 meaning none has been seen yet.
            /// </summary>
            internal int slot;
            internal int lowestScore;
            internal int index;
            internal TextTree entry;
            internal int entryScore;
            internal string salt;
            internal string url;
            internal WWWForm form;
            internal string email;
            internal WWW request;
            internal string end;
            public Enumerator(string end)
            {
                this.end = end;
            }
            /// <summary>
            /// State 0 does all the work in one call and yields the WWW request once, resuming in
            /// state 2, which only reports the server's reply. Nothing at all is done in cheat
            /// mode.
            /// </summary>
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 1:
                        return false;
                    case 2:
                        // A reply of exactly "dup" shows a tutorial message, and any other
                        // successful reply text is logged after a '#'.
                        if (!string.IsNullOrEmpty(request.error))
                            Debug.LogError(RuntimeServices.op_Addition("Error from scores.example: ", request.error));
                        else
                            if (request.text == "dup")
                            UI.GiveTutorial(string.Empty, "Hmmm...");
                        else
                            Debug.Log(RuntimeServices.op_Addition("Results posted to scores.example #", request.text));
                        YieldDefault(1);
                        return false;
                }
                if (Dungeon.cheat)
                    return false;
                // Score is recomputed here, so the saved and posted figure reflects the state at
                // the moment of posting.
                CalculateScore();
                kills = Dungeon.MonsterKills();
                // Depth is the player's y position negated and rounded; for example, a y of -12.4
                // gives depth 12.
                depth = Mathf.RoundToInt(- creature.transform.position.y);
                highScoresText = PlayerPrefs.GetString("HighScores");
                highScores = null;
                // An absent or empty stored string starts a new tree with the same root name that
                // is read back from stored text.
                if (! string.IsNullOrEmpty(highScoresText))
                {
                    reader = new StringReader(highScoresText);
                    highScores = TextTree.Read(reader).Subtree("WazHackHS");
                }
                else
                    highScores = new TextTree("WazHackHS");
                // Scans keys "1" to "49". The first missing key becomes the slot; if all exist,
                // the slot is the entry with the lowest score, and the strict comparison keeps the
                // earliest one on ties. Example: scores 500, 200, 200 with no key 4 give slot 4;
                // if all 49 are filled and 200 is lowest, key 2 is replaced.
                slot = -1;
                lowestScore = -1;
                index = 1;
                while (index < 50)
                {
                    entry = highScores.Subtree(index.ToString());
                    if (entry != null)
                    {
                        entryScore = entry.GetInt("score");
                        if (entryScore < lowestScore || lowestScore == -1)
                        {
                            slot = index;
                            lowestScore = entryScore;
                        }
                    }
                    else
                    {
                        slot = index;
                        break;
                    }
                    index++;
                }
                // Removing first means an occupied slot is replaced rather than given a second
                // entry under the same key.
                highScores.Remove(slot.ToString());
                entry = highScores.Add(slot.ToString());
                entry.Add("character", creature.characterName);
                entry.Add("class", creature.monsterType.Label1());
                entry.Add("level", creature.xpLevel);
                entry.Add("score", score);
                entry.Add("time", creature.time);
                entry.Add("end", end);
                entry.Add("depth", depth);
                // The whole table is written back as text under the same PlayerPrefs key it was
                // read from.
                PlayerPrefs.SetString("HighScores", highScores.ToString());
                // Stops after the local save when posting is off (negative threshold), when the
                // score is below the threshold, or when a debug build is running outside the
                // editor. A score equal to the threshold is posted.
                if (UI.postScoreThreshold < 0 || UI.postScoreThreshold > score || !Application.isEditor && InDebugMode())
                {
                    YieldDefault(1);
                    return false;
                }
                salt = "POST_RESULTS_SALT_PLACEHOLDER";
                url = "/postresults";
                url = RuntimeServices.op_Addition("https://scores.example", url);
                form = new WWWForm();
                // The key field is the MD5 of name, score and salt joined as text; for example,
                // name "Hero" with score 120 hashes "Hero120" followed by the salt. The name and
                // score are also sent unhashed in their own fields.
                form.AddField("key", (string) new MD5(RuntimeServices.op_Addition(RuntimeServices.op_Addition(creature.characterName, score), salt)));
                // Account fields are added only when logged in, and the email fields only when a
                // stored email exists. The email is sent as an MD5 hash with its own salt.
                if (UI.LoggedIn())
                {
                    form.AddField("passkey", PlayerPrefs.GetString("guildKey"));
                    email = PlayerPrefs.GetString("guildEmail");
                    if (! string.IsNullOrEmpty(email))
                    {
                        form.AddField("email", (string) new MD5(RuntimeServices.op_Addition(email, "EMAIL_SALT_PLACEHOLDER")));
                        form.AddField("password", PlayerPrefs.GetString("guildPassword"));
                    }
                }
                form.AddField("seed", Dungeon.instance.seed);
                form.AddField("type", Convert.ToInt32(Dungeon.gameMode));
                form.AddField("build", UI.instance.buildVersion.text);
                // Up to three kill lines are sent, one field each, taken from the start of the
                // MonsterKills list.
                if (kills.Length > 0)
                    form.AddField("kills1", kills[0]);
                if (kills.Length > 1)
                    form.AddField("kills2", kills[1]);
                if (kills.Length > 2)
                    form.AddField("kills3", kills[2]);
                form.AddField("character", creature.characterName);
                form.AddField("class", creature.monsterType.Label1());
                form.AddField("level", creature.xpLevel);
                form.AddField("score", score);
                form.AddField("scoreDetail", scoreText);
                // Time is cast to int here, while the local table stores creature.time without the
                // cast.
                form.AddField("time", (int)creature.time);
                form.AddField("end", end);
                form.AddField("depth", depth);
                // The request starts when constructed. Yielding it resumes this coroutine in state
                // 2 once the request finishes.
                request = new WWW(url, form);
                return Yield(2, request);
            }
        }
    }

    /// <summary>
    /// End-of-game screen shared by death, giving up and winning. It identifies the inventory and
    /// shows a menu that reopens after each report. It then shows the tombstone, waits for an
    /// optional click, and finally leaves by quitting, going to the menu or restarting.
    /// </summary>
    [Serializable]
    internal sealed class GameOverUIGenerator : Boo.Lang.GenericGenerator<UnityEngine.YieldInstruction>
    {
        internal string cause;
        internal Player player;
        public GameOverUIGenerator(string cause, Player self_)
        {
            this.cause = cause;
            player = self_;
        }
        public override System.Collections.Generic.IEnumerator<UnityEngine.YieldInstruction> GetEnumerator()
        {
            return new Enumerator(cause, player);
        }
        [Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.YieldInstruction>, System.Collections.IEnumerator
        {
            /// <summary>
            /// cause rewritten into the third person, used for the tombstone and the score post.
            /// </summary>
            internal string deathCause;
            internal string saveData;
            /// <summary>
            /// False until the first non-zero menu answer. The tutorial cleanup and tombstone run
            /// on state-3 resumes only while it is false.
            /// </summary>
            internal bool choiceMade;
            internal string attributes;
            internal string[] kills;
            internal string[] options;
            internal int killCount;
            internal string choice;
            internal int itemIndex;
            internal Item[] items;
            internal int itemCount;
            internal int killIndex;
            internal string[] killList;
            internal int killListLength;
            internal string cause;
            internal Player player;
            public Enumerator(string cause, Player self_)
            {
                this.cause = cause;
                player = self_;
            }
            /// <summary>
            /// Every return to the menu goes through here, so each one resumes in state 3 with the
            /// same options array.
            /// </summary>
            private bool ShowGameOverChoices()
            {
                return Yield(3, UI.DoModalDialog("Game Over", "Do you want your possessions identified?\n\nOr something else?", options));
            }
            /// <summary>
            /// States are: 0 to start, 2 after the death pause, 3 for a menu answer, 4 and 7 to 10
            /// for sub-dialogs that lead back to the menu, 5 for the bug-report confirmation, 6
            /// after sending, 11 for the click wait, 12 for the final choice, and 1 for finished.
            /// </summary>
            public override bool MoveNext()
            {
                int state = _state;
                if (state == 1)
                    return false;
                // resumed covers every in-progress state. State 0 runs the setup and then
                // continues into the menu building in the same call, unless it pauses for a death.
                bool resumed = state >= 2 && state <= 12;
                if (!resumed)
                {
                    // Example: "You were killed by a jackal" becomes "killed by a jackal", and
                    // "You hit yourself" becomes "hit himself" for a male creature or "hit
                    // herself" otherwise.
                    deathCause = cause.Replace("You were ", string.Empty);
                    deathCause = deathCause.Replace("You ", string.Empty);
                    deathCause = deathCause.Replace("yourself", Player.creature.sex != Sex.Male ? "herself" : "himself");
                    gameOver = true;
                    // Save data is captured before the save is deleted, so a bug report can still
                    // include this run.
                    saveData = Dungeon.instance.CurrentGameSaveData();
                    Dungeon.instance.DeleteSave();
                    // Skipped after a win, because WinGenerator has already scored and posted.
                    if (!player.escapedWithAmulet)
                    {
                        CalculateScore();
                        player.StartCoroutine_Auto(player.PostResult(deathCause));
                    }
                    // A dead player gets a 3 s pause before the menu. Otherwise (giving up or
                    // winning), the menu opens in this same call.
                    if (! (Player.creature.hp > 0))
                        return Yield(2, new WaitForSeconds(3));
                }
                if (!resumed || state == 2)
                {
                    // Every carried item gets its enchantmentKnown, type identified and bucKnown
                    // flags set before the menu, so the inventory listing shows them as known.
                    for (itemIndex = 0, items = Player.creature.inventory.items, itemCount = items.Length; itemIndex < itemCount; itemIndex++)
                    {
                        items[itemIndex].enchantmentKnown = true;
                        items[itemIndex].type.identified = true;
                        items[itemIndex].bucKnown = true;
                    }
                    choiceMade = false;
                    attributes = Player.creature.ProbeInfo();
                    kills = Dungeon.MonsterKills();
                    // The menu is the fixed entries plus optional ones, with "Yes" always last,
                    // and answers index into this array. For example, with attributes and kills
                    // present it reads No, Score, Bug!, Attributes, Kills, Yes, so answer 5 is
                    // Yes.
                    options = new string[] {
                        "No",
                        "Score",
                        "Bug!"
                    };
                    if (!string.IsNullOrEmpty(attributes))
                        options = (string[]) RuntimeServices.AddArrays(typeof(string), options, new string[] {
                            "Attributes"
                        });
                    if (kills.Length > 0)
                        options = (string[]) RuntimeServices.AddArrays(typeof(string), options, new string[] {
                            "Kills"
                        });
                    // killCount sums Util.NumberPrefix of each kill line and feeds the heading of
                    // the Kills list.
                    for (killCount = 0, killIndex = 0, killList = kills, killListLength = killList.Length; killIndex < killListLength; killIndex++)
                    {
                        killCount = (int) (killCount + Util.NumberPrefix(killList[killIndex]));
                    }
                    options = (string[]) RuntimeServices.AddArrays(typeof(string), options, new string[] {
                        "Yes"
                    });
                    return ShowGameOverChoices();
                }
                if (state == 3)
                {
                    // The tombstone fade starts only on the first menu resume, and never after a
                    // win or after giving up.
                    if (!choiceMade)
                    {
                        UI.ConfirmCurrentTutorial();
                        UI.StopTutorials();
                        if (!player.escapedWithAmulet && !player.gaveUp)
                            UI.FadeToTombstone(deathCause);
                    }
                    // Answer 0 ("No") skips this block and goes on to leave the game. A negative
                    // answer reopens the menu, and any other answer selects an option by index.
                    if (UI.messageAnswer != 0)
                    {
                        choiceMade = true;
                        if (UI.messageAnswer < 0)
                            return ShowGameOverChoices();
                        choice = options[UI.messageAnswer];
                        if (choice == "Score")
                            return Yield(4, UI.DoModalMessage("Score", RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("You scored ", score), " points in "), Util.TimeString((float) Player.creature.time)), " of game time.")));
                        if (choice == "Bug!")
                            return Yield(5, UI.DoModalDialog("Bug Report", "Send game file bug report?", new string[] {
                                "Cancel",
                                "Send"
                            }));
                        if (choice == "Attributes")
                            return Yield(7, UI.DoModalDialog("Your Attributes", Player.creature.ProbeInfo(), new string[] {
                                "OK"
                            }));
                        if (choice == "Kills")
                            return Yield(8, UI.DoListNoSelect(kills, null, "Kills", RuntimeServices.op_Addition(Util.PluralNumber(killCount, "creature"), " vanquished:")));
                        if (choice == "Yes")
                        {
                            // An empty inventory gets a plain message instead of an empty
                            // inventory view.
                            if (Player.creature.inventory.items.Length == 0)
                                return Yield(9, UI.DoModalMessage("Inventory", "You had nothing."));
                            return Yield(10, UI.DoInventoryNoSelection(Player.creature.inventory, "Inventory"));
                        }
                        return ShowGameOverChoices();
                    }
                }
                else if (state == 5 && UI.messageAnswer == 1)
                {
                    // On Send, the report coroutine is started with the captured save data. Its
                    // completion resumes in state 6, which reopens the menu.
                    return Yield(6, player.StartCoroutine_Auto(UI.instance.SendBugReport(saveData, false, true)));
                }
                else if (state != 11 && state != 12)
                {
                    return ShowGameOverChoices();
                }
                // The click wait starts from the No choice on mobile, web player or editor builds
                // after a death, and continues while polling in state 11. Elsewhere the flow
                // continues without a click.
                bool waitForClick = state == 11;
                if (state == 3 && (UI.mobile || Application.isWebPlayer || Application.isEditor) && !player.escapedWithAmulet && !player.gaveUp)
                {
                    UI.FadeToClick(new Color(0, 0, 0, 0), 2);
                    waitForClick = true;
                }
                if (waitForClick && !UI.fadeToClicked)
                    return YieldDefault(11);
                // Runs once. The UI is reset; web player builds then reload scene 0 and finish,
                // while other builds ask Quit, Menu or Again!.
                if (state != 12)
                {
                    UI.gameStarted = false;
                    UI.mode = UIMode.None;
                    if (Application.isWebPlayer)
                    {
                        Application.LoadLevel(0);
                        YieldDefault(1);
                        return false;
                    }
                    return Yield(12, UI.DoModalDialog("Game Over", "What now?", new string[] {
                        "Quit",
                        "Menu",
                        "Again!"
                    }));
                }
                // Answer 2 (Again!) loads scene 2, answer 1 (Menu) loads scene 0, and any other
                // answer quits.
                if (UI.messageAnswer == 2)
                    Application.LoadLevel(2);
                else if (UI.messageAnswer == 1)
                    Application.LoadLevel(0);
                else Application.Quit();
                YieldDefault(1);
                return false;
            }
        }
    }

    /// <summary>
    /// Lets the player pick a known spell and store it in a staff, paying the spell's mana at that
    /// moment.
    /// </summary>
    [Serializable]
    internal sealed class ImbueStaffGenerator : Boo.Lang.GenericGenerator<UnityEngine.Coroutine>
    {
        internal Staff staff;
        internal Player player;
        public ImbueStaffGenerator(Staff staff, Player self_)
        {
            this.staff = staff;
            player = self_;
        }
        public override System.Collections.Generic.IEnumerator<UnityEngine.Coroutine> GetEnumerator()
        {
            return new Player.ImbueStaffGenerator.Enumerator(staff, player);
        }
        [Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.Coroutine>, System.Collections.IEnumerator
        {
            internal LearnedSpell spell;
            internal Staff staff;
            internal Player player;
            public Enumerator(Staff staff, Player self_)
            {
                this.staff = staff;
                player = self_;
            }
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 1:
                        return false;
                    case 2:
                        // messageAnswer is used as an index into creature.spells, so the spell
                        // chooser must list spells in that order. A negative answer leaves the
                        // staff and mana unchanged.
                        if (UI.messageAnswer >= 0)
                        {
                            spell = Player.creature.spells[UI.messageAnswer];
                            staff.imbuedSpell = spell.type;
                            Player.ExerciseSkill(spell.type);
                            Player.creature.mana = Player.creature.mana - spell.type.ManaRequired();
                            UI.DoQuickMessage(RuntimeServices.op_Addition(RuntimeServices.op_Addition(staff.imbuedSpell.Label(), " can now be cast from "), staff.LabelYour()));
                            YieldDefault(1);
                        }
                        return false;
                    default:
                        // ChooseSpell runs as its own coroutine, and yielding its Coroutine
                        // resumes here only after it ends.
                        return Yield(2, player.StartCoroutine_Auto(player.ChooseSpell(RuntimeServices.op_Addition("Store spell in ", staff.LabelYour()), - 1, false, false)));
                }
            }
        }
    }
    /// <summary>
    /// Asks whether to smash the gem compounded into a staff. On Smash, the gem is used up, the
    /// charge particles are reset to the neutral colour, and gem binding starts.
    /// </summary>
    [Serializable]
    internal sealed class SmashGemGenerator : Boo.Lang.GenericGenerator<UnityEngine.YieldInstruction>
    {
        internal Staff staff;
        internal Player player;
        public SmashGemGenerator(Staff staff, Player self_)
        {
            this.staff = staff;
            player = self_;
        }
        public override System.Collections.Generic.IEnumerator<UnityEngine.YieldInstruction> GetEnumerator()
        {
            return new Player.SmashGemGenerator.Enumerator(staff, player);
        }
        [Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.YieldInstruction>, System.Collections.IEnumerator
        {
            internal Staff staff;
            internal Player player;
            public Enumerator(Staff staff, Player self_)
            {
                this.staff = staff;
                player = self_;
            }
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 1:
                        return false;
                    case 2:
                        if (UI.messageAnswer == 1)
                        {
                            staff.chargeParticles.startColor = Staff.neutralColor;
                            staff.compoundedItem.UseUp();
                            // BindGem runs as a separate coroutine, and this one finishes without
                            // waiting for it.
                            player.StartCoroutine_Auto(player.BindGem(staff));
                        }
                        YieldDefault(1);
                        return false;
                    default:
                        return Yield(2, UI.DoModalDialog("Smash", RuntimeServices.op_Addition(RuntimeServices.op_Addition("Do you want smash ", staff.compoundedItem.LabelThe()), "?"), new string[] {
                            "No",
                            "Smash"
                        }));
                }
            }
        }
    }
    /// <summary>
    /// Offers the inventory items that pass IsBindableGem and compounds the chosen one into the
    /// staff.
    /// </summary>
    [Serializable]
    internal sealed class BindGemGenerator : Boo.Lang.GenericGenerator<UnityEngine.YieldInstruction>
    {
        internal Staff staff;
        internal Player player;
        public BindGemGenerator(Staff staff, Player self_)
        {
            this.staff = staff;
            player = self_;
        }
        public override System.Collections.Generic.IEnumerator<UnityEngine.YieldInstruction> GetEnumerator()
        {
            return new BindGemGenerator.Enumerator(staff, player);
        }
        [Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.YieldInstruction>, System.Collections.IEnumerator
        {
            internal UnityEngine.YieldInstruction selection;
            internal Staff staff;
            internal Player player;
            public Enumerator(Staff staff, Player self_)
            {
                this.staff = staff;
                player = self_;
            }
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 1:
                        return false;
                    case 2:
                        // A null selection from the filtered dialog is reported as having no
                        // bindable gems. Otherwise a gem is bound only if one is actually
                        // selected, so cancelling changes nothing.
                        if (selection == null)
                            UI.DoMessage("Bind Gem", "You have no gems that can be bound.");
                        else
                            if (UI.inventorySelectedItem)
                        {
                            staff.CompoundWith(UI.inventorySelectedItem, 0);
                            staff.FixCompoundedGem();
                        }
                        YieldDefault(1);
                        return false;
                    default:
                        selection = UI.DoInventorySelectOneFiltered(Player.creature.inventory, RuntimeServices.op_Addition("Bind to ", staff.LabelYour()), new CompilerGenerated.ItemFilterCallback(player.IsBindableGem));
                        return Yield(2, selection);
                }
            }
        }
    }

    /// <summary>
    /// Level-up popup. It plays the sound and shows the new level with the message; "Level up..."
    /// opens the talents page, and OK gives a tutorial hint pointing at the portrait.
    /// </summary>
    [Serializable]
    internal sealed class LevelUpGenerator : Boo.Lang.GenericGenerator<UnityEngine.YieldInstruction>
    {
        internal string message;
        public LevelUpGenerator(string msg)
        {
            message = msg;
        }
        public override System.Collections.Generic.IEnumerator<UnityEngine.YieldInstruction> GetEnumerator()
        {
            return new LevelUpGenerator.Enumerator(message);
        }
        [Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.YieldInstruction>, System.Collections.IEnumerator
        {
            internal string message;
            public Enumerator(string msg)
            {
                message = msg;
            }
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 1:
                        return false;
                    case 2:
                        if (UI.messageAnswer == 1)
                            UI.ShowCharacterSheet(UpgradePanel.Talents);
                        else
                            UI.GiveTutorialInput("skilltalentup", "Upgrade skills and talents", UI.input.character, "your portrait");
                        YieldDefault(1);
                        return false;
                    default:
                        Sound.Find("LevelUp").PlayUI();
                        return Yield(2, UI.DoModalDialog(RuntimeServices.op_Addition("Level ", Player.creature.xpLevel), message, new string[] {
                            "OK",
                            "Level up..."
                        }));
                }
            }
        }
    }
    /// <summary>
    /// Skill-up popup. It gives the skill tutorial before showing the dialog, and "Skills..." opens
    /// the skills page.
    /// </summary>
    [Serializable]
    internal sealed class SkillUpGenerator : Boo.Lang.GenericGenerator<UnityEngine.YieldInstruction>
    {
        internal string message;
        public SkillUpGenerator(string msg)
        {
            message = msg;
        }
        public override System.Collections.Generic.IEnumerator<UnityEngine.YieldInstruction> GetEnumerator()
        {
            return new SkillUpGenerator.Enumerator(message);
        }
        [Serializable]
        internal sealed class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.YieldInstruction>, System.Collections.IEnumerator
        {
            internal string message;
            public Enumerator(string msg)
            {
                message = msg;
            }
            public override bool MoveNext()
            {
                switch (_state)
                {
                    case 1:
                        return false;
                    case 2:
                        if (UI.messageAnswer == 1)
                            UI.ShowCharacterSheet(UpgradePanel.Skills);
                        YieldDefault(1);
                        return false;
                    default:
                        Sound.Find("LevelUp").PlayUI(-0.249999994f);
                        UI.GiveTutorialInput("skillup", "Upgrade your skills", UI.input.character, "your portrait");
                        return Yield(2, UI.DoModalDialog("Skills", message, new string[] {
                            "OK",
                            "Skills..."
                        }));
                }
            }
        }
    }
    [Serializable]
    internal sealed partial class GnomeKingGenerator : Boo.Lang.GenericGenerator<UnityEngine.YieldInstruction>
    {
        internal Creature creature;
        public GnomeKingGenerator(Creature c)
        {
            creature = c;
        }
        public override System.Collections.Generic.IEnumerator<UnityEngine.YieldInstruction> GetEnumerator()
        {
            return new GnomeKingGenerator.Enumerator(creature);
        }
        [Serializable]
        internal sealed partial class Enumerator : Boo.Lang.GenericGeneratorEnumerator<UnityEngine.YieldInstruction>, System.Collections.IEnumerator
        {
            internal float bxn;
            internal string bxo;
            internal int bxp;
            internal bool bxq;
            internal Item bxr;
            internal string bxs;
            internal bool bxt;
            internal int bxu;
            internal Creature creature;
            private System.Collections.IEnumerator twin;
            public Enumerator(Creature c)
            {
                this.creature = c;
            }
            // runs the readable twin, Player.DoGnomeKing (Player.Specials.cs)
            public override bool MoveNext()
            {
                // The inner enumerator is created on the first MoveNext rather than in the
                // constructor, and is reused on every later call.
                if (twin == null)
                    twin = Player.instance.DoGnomeKing(creature);
                // Passes on each value the inner enumerator produces; any value that is not a
                // YieldInstruction becomes null through the as cast. When the inner enumerator
                // ends, this one finishes too.
                if (twin.MoveNext())
                    return Yield(2, twin.Current as UnityEngine.YieldInstruction);
                YieldDefault(1);
                return false;
            }
        }
    }
}

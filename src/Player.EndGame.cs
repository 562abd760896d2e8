/*
 * Player-side coroutines for throwing, wishing, sparing beggars, scoring and ending a game. Many
 * of them are reached through static Do* entry points that forward to the singleton instance,
 * which starts the coroutine on itself. Each coroutine yields on a modal UI call and then reads
 * the shared UI.messageAnswer, UI.chosenLocation or UI.inputText to decide what happens next. The
 * end path runs WinDialog or QuitDialog, which can lead into DoGameOverUI. CalculateScore fills
 * the static score and scoreText that PostResult writes to the PlayerPrefs high-score table and
 * may send to a remote score service. The escapedWithAmulet and gaveUp flags set along that path
 * decide whether the result is posted again and whether the tombstone fade is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Boo.Lang.Runtime;

public partial class Player : MonoBehaviour
{
    /// <summary>
    /// Throws a wielded weapon. It refuses items that report IsProjectile, then lets the player
    /// pick a direction from the neck position. rewieldAfter is wielded at the end whether or not
    /// the throw was confirmed.
    /// </summary>
    public virtual  IEnumerator ThrowWeapon( Weapon projectile,  Item rewieldAfter) {
        if (projectile.IsProjectile()) {
            UI.DoMessage("Throw", (("You cannot throw " + projectile.LabelA()) + " by hand."));
            yield break;
        }
        // The equipment index is passed to the direction chooser. A negative index only logs an
        // error; the throw still goes ahead.
        int equipmentIndex = creature.FindEquipmentIndex(projectile);
        if (equipmentIndex < 0) Debug.LogError("Weapon not wielded");
        Vector3 pivot = Util.FindRecursively(creature.transform, "Neck").position;
        // The range comes from the shared generic throw effect's RangedAttack, evaluated for this
        // weapon, so it is not the player's maxFiringRange.
        float range = Dungeon.instance.genericThrowEffect.GetComponent<RangedAttack>().Range(projectile);
        yield return UI.DoModalChooseFiringDirection(projectile.transform, projectile.type.category, pivot, range, equipmentIndex, ("Throw " + projectile.LabelA()), "Choose a direction.");
        // An answer of 1 means a direction was confirmed; any other answer skips the throw.
        if (UI.messageAnswer == 1) {
            // A shop item thrown before purchase is charged by lowering the shop's storeCredit by
            // its price. The notice appears only if the keeper is alive and visible. shopOwner is
            // cleared so the same item is not charged twice.
            if ((UnityEngine.Object) projectile.shopOwner) {
                int price = projectile.shopOwner.Price(projectile);
                if (projectile.shopOwner.ShopKeeperAlive() && CanSee((projectile.shopOwner.shopKeeper))) UI.DoQuickMessage((("Damaged goods! That will be " + price) + " coins."));
                projectile.shopOwner.storeCredit = projectile.shopOwner.storeCredit - price;
                projectile.shopOwner = null;
            }
            // MaybeConfusedTarget may replace the chosen location when the creature is confused;
            // the pivot is passed along with it.
            projectile.ThrowAt(creature.MaybeConfusedTarget(UI.chosenLocation, pivot));
        }
        if ((UnityEngine.Object) rewieldAfter) rewieldAfter.DoAction("Wield");
    }
    
    public static  void DoThrowItem( Item projectile) {
        instance.StartThrowItem(projectile);
    }
    
    public virtual  void StartThrowItem( Item projectile) {
        StartCoroutine_Auto(ThrowItem(projectile));
    }
    
    /// <summary>
    /// Throws any item, not only a wielded weapon. It passes no transform and an equipment index of
    /// -1 to the chooser and uses the player's maxFiringRange.
    /// </summary>
    public virtual  IEnumerator ThrowItem( Item projectile) {
        Vector3 pivot = Util.FindRecursively(creature.transform, "Neck").position;
        yield return UI.DoModalChooseFiringDirection(null, projectile.type.category, pivot, maxFiringRange, -1, ("Throw " + projectile.LabelA()), "Choose a direction.");
        // A confirmed throw whose chosen target is the player's own creature is refused with a
        // message. Otherwise the same shop charge and throw as ThrowWeapon follow.
        if (UI.messageAnswer == 1) if ((UnityEngine.Object) UI.chosenTarget == (UnityEngine.Object) creature) UI.DoQuickMessage("You can't throw things at yourself!"); else {
            if ((UnityEngine.Object) projectile.shopOwner) {
                int price = projectile.shopOwner.Price(projectile);
                if (projectile.shopOwner.ShopKeeperAlive() && CanSee((projectile.shopOwner.shopKeeper))) UI.DoQuickMessage((("Damaged goods! That will be " + price) + " coins."));
                projectile.shopOwner.storeCredit = projectile.shopOwner.storeCredit - price;
                projectile.shopOwner = null;
            }
            projectile.ThrowAt(creature.MaybeConfusedTarget(UI.chosenLocation, pivot));
        }
    }
    
    /// <summary>
    /// True only for a potion whose appearance name is "black". Non-potions return false without
    /// their appearance being read.
    /// </summary>
    public virtual  bool IsBlackPotion( Item it) {
        bool isBlack = it.type.category == ItemCategory.Potion;
        if (isBlack) {
            isBlack = it.type.appearance.name == "black";
        }
        return isBlack;
    }
    
    public static  void DoFillLamp( Lamp lamp) {
        instance.StartFillLamp(lamp);
    }
    
    public virtual  void StartFillLamp( Lamp lamp) {
        // The player itself is passed to DoFillLampChoice along with the lamp.
        StartCoroutine_Auto(DoFillLampChoice(lamp, this));
    }
    
    public static  bool DoDetectMonsters(float range, bool telepathic) {
        return instance.DetectMonsters(range, telepathic);
    }
    
    /// <summary>
    /// Returns true if at least one creature in range reported a successful Detect. Each such
    /// creature gets its own "You sense" message.
    /// </summary>
    public virtual  bool DetectMonsters(float range, bool telepathic) {
        bool result = false;
        Creature[] found = creature.OthersInRange(range);
        // Telepathic detection is requested only when telepathic is true; otherwise permanent
        // detection is used.
        foreach ( Creature monster in found) if (monster.Detect(((!telepathic) ? DetectionType.Permanent : DetectionType.Telepathic))) {
            UI.DoQuickMessage("You sense " + monster.LabelA());
            result = true;
        }
        return result;
    }
    
    public static  void DoForgetMap() {
        instance.ForgetMap();
    }
    
    public virtual  void ForgetMap() {
        Minimap.ForgetCurrentWalls();
        UI.DoQuickMessage("The map fades from your mind!");
    }
    
    public static  void DoRevealMap( Item cause) {
        instance.RevealMap(cause);
    }
    
    public virtual  void RevealMap( Item cause) {
        Minimap.RevealCurrentWalls();
        UI.DoQuickMessage("A map coalesces in your mind!");
        // The scroll or item that caused the reveal is type-identified only when the creature is
        // not confused and a cause was given.
        if (!creature.confusion.On() && (UnityEngine.Object) cause) cause.IdentifyType();
    }
    
    /// <summary>
    /// Each item gets its own message before it is added to the inventory.
    /// </summary>
    public static  void AppearInInventory( Item[] items) {
        foreach ( Item item in items) {
            UI.DoQuickMessage("You receive " + item.LabelA());
            creature.AddToInventory(item);
        }
    }
    
    /// <summary>
    /// Two or more items share one summary message, and a single item is named. Every item is then
    /// dropped near the player.
    /// </summary>
    public static  void AppearNearby( Item[] items) {
        if (items.Length > 1) UI.DoQuickMessage((items.Length + " items appear!")); else UI.DoQuickMessage((items[0].LabelA() + " appears!"));
        foreach ( Item item in items) item.DropNear(creature);
    }
    
    /// <summary>
    /// The default wish is worth 5000 and scatters the results near the player.
    /// </summary>
    public static  void DoWish() {
        instance.StartWish("Wish", "What do you wish for?", "That is too much to ask.", 5000, AppearNearby);
    }
    
    public static  void DoWish(string title, string prompt, string tooMuchMessage) {
        instance.StartWish(title, prompt, tooMuchMessage, 5000, AppearNearby);
    }
    
    public static  void DoWish(string title, string prompt, string tooMuchMessage, float value, Action<Item[]> withItems) {
        instance.StartWish(title, prompt, tooMuchMessage, value, withItems);
    }
    
    public virtual  void StartWish(string title, string prompt, string tooMuchMessage, float value, Action<Item[]> withItems) {
        StartCoroutine_Auto(Wish(title, prompt, tooMuchMessage, value, withItems));
    }
    
    /// <summary>
    /// Runs up to four input rounds, with attempts counting 3, 2, 1, 0. Each entry is normalized
    /// and tried first as an item name, then as a numbered boon such as hp or xp, then as a tame
    /// monster. A successful branch breaks out, and finalMessage, if not empty, is shown once the
    /// loop ends.
    /// </summary>
    public virtual  IEnumerator Wish(string title, string prompt, string tooMuchMessage, float value, Action<Item[]> withItems) {
        int n = default(int);
        int i = default(int);
        string finalMessage = string.Empty;
        // The input field starts empty, and each later round reopens the dialog with the player's
        // previous text.
        UI.inputText = string.Empty;
        for (int attempts = 3; attempts >= 0; --attempts) {
            yield return UI.DoModalInputDialog(title, prompt, UI.inputText, string.Empty, "Wish!");
            string wish = UI.inputText.Trim();
            wish = wish.Replace("I wish for ", string.Empty);
            wish = wish.Replace("i wish for ", string.Empty);
            wish = wish.Replace("I wish ", string.Empty);
            wish = wish.Replace("i wish ", string.Empty);
            wish = wish.Replace("i want ", string.Empty);
            wish = wish.Replace("I want ", string.Empty);
            wish = wish.Replace("i had ", string.Empty);
            wish = wish.Replace("I had ", string.Empty);
            wish = wish.Replace("you to ", string.Empty);
            wish = wish.Replace("give me ", string.Empty);
            wish = wish.Replace("Give me ", string.Empty);
            wish = wish.Replace("better ", string.Empty);
            wish = wish.Replace("new ", string.Empty);
            wish = wish.Replace("powerful ", "+3 ");
            if (!string.IsNullOrEmpty(wish)) {
                // "nothing", in any letter case, ends the wish without a reward.
                if (string.Compare(wish, "nothing", true) == 0) {
                    break;
                }
                Item[] items = null;
                // The wish value is passed as the item budget. The last argument is 3 for values
                // up to 100000 and 1000 above that. If nothing comes back, the lower-cased text is
                // tried again.
                items = Item.GenerateNamedItems(wish, creature.rnd, creature.CurrentRoom(), ((int) value), ((value <= 100000) ? 3 : 1000));
                if ((items == null) || (items.Length == 0)) items = Item.GenerateNamedItems(wish.ToLower(), creature.rnd, creature.CurrentRoom(), ((int) value), ((value <= 100000) ? 3 : 1000));
                // A null result, as opposed to an empty array, shows tooMuchMessage and uses up
                // the round.
                if (RuntimeServices.EqualityOperator(items, null)) {
                    UI.DoQuickMessage(tooMuchMessage);
                    continue;
                }
                // PostWish is told whether any items were generated before the items are handed to
                // withItems.
                PostWish(wish, title, ((items.Length > 0)));
                if ((items != null) && (items.Length > 0)) {
                    withItems(items);
                    break;
                }
                finalMessage = "There you have it.";
                n = 0;
                i = 0;
                // Reads a leading decimal count and skips the spaces after it. For example, "20
                // hp" gives n = 20 and leaves "hp" to be matched.
                while (i < wish.Length && System.Char.IsDigit(wish[i])) {
                    n = ((int) ((n * 10) + System.Char.GetNumericValue(wish[i++])));
                }
                while (i < wish.Length && System.Char.IsWhiteSpace(wish[i])) i++;
                wish = wish.Substring(i).ToLower();
                if ((wish == "hp") || (wish == "heal") || (wish == "heal me") || (wish == "max health") || (wish == "health") || (wish == "hitpoints") || (wish == "hit points")) {
                    // A missing count or one above value/100 is replaced by value/100, then capped
                    // at 35. With value 5000, "hp" heals 35, and "20 hp" heals 20 and also raises
                    // the maximum by 20.
                    if ((n < 1) || (!((n <= (value / 100))))) n = ((int) (value / 100));
                    if (n > 35) n = 35;
                    creature.AddHP(n + 0F, n);
                    finalMessage = string.Empty;
                    break;
                }
                if ((wish == "mana") || (wish == "magic") || (wish == "power")) {
                    // Same rule as healing, but capped at 25. With value 5000, "mana" adds 25 to
                    // both the maximum and current mana.
                    if ((n < 1) || (!((n <= (value / 100))))) n = ((int) (value / 100));
                    if (n > 25) n = 25;
                    creature.manaMax = creature.manaMax + n;
                    creature.mana = creature.mana + n;
                    finalMessage = "You gain some mana.";
                    break;
                }
                // The count is added to 1 for the fumble amount, so plain "butter-fingers" passes
                // 1. finalMessage keeps "There you have it."
                if (wish == "butter-fingers") {
                    creature.Fumble(1 + ((float) n));
                    break;
                }
                if ((wish == "level up") || (wish == "level me up")) {
                    finalMessage = "You feel more experienced.";
                    // Grants value/20 + 1 experience, which is 251 for value 5000.
                    creature.GainXP(((int) (((value / 20) + 1))));
                    break;
                }
                if ((wish == "xp") || (wish == "experience")) {
                    // Without a count, n defaults to value/22 + 1, which is 228 for 5000. It is
                    // then capped at value/20 + 1, which is 251.
                    if (n < 1) n = ((int) ((value / 22) + 1));
                    finalMessage = "You feel more experienced.";
                    creature.GainXP(((int) Mathf.Min(((float) n), ((value / 20) + 1))));
                    break;
                }
                if (wish == "skill") {
                    // The level passed is min(1, value/5000), so 1 for the default 5000 and less
                    // for cheaper wishes.
                    GainRandomSkillLevel(Mathf.Min(1, (value / 5000)));
                    break;
                }
                // The map, id and mushroom patch wishes are only matched when the value is exactly
                // 999999.
                if (value == 999999) {
                    if (wish == "map") {
                        Minimap.RevealAllWalls();
                        break;
                    }
                    if (wish == "id") {
                        foreach ( Item it in creature.inventory.items) it.IdentifyFullySilently();
                        break;
                    }
                    if (wish == "mushroom patch") {
                        Mushroom.MakePatch(creature.CurrentRoom());
                        break;
                    }
                }
                // Articles are removed before the monster lookup. A name ending in "s" is retried
                // without it, so "rats" can match "rat".
                wish = wish.Replace("a ", string.Empty);
                wish = wish.Replace("an ", string.Empty);
                MonsterType mt = Dungeon.MonsterTypeNamed(wish);
                if ((mt == null) && (wish.Length > 0) && (wish[(wish.Length - 1)] == 's')) mt = Dungeon.MonsterTypeNamed(wish.Substring(0, ((wish.Length - 1))));
                // A monster is granted only if its difficulty is at most value/50 (100 for 5000)
                // and NotAllowSpecial accepts it. It is spawned in the current room already awake,
                // alert and tame.
                if ((mt != null) && !((mt.difficulty > (value / 50))) && Dungeon.NotAllowSpecial(mt)) {
                    Creature m = Dungeon.instance.GenerateMonster(creature.CurrentRoom(), mt);
                    if ((UnityEngine.Object) m) {
                        m.alert.Set(true);
                        m.sleep.Set(false);
                        m.tame.Set(true);
                        break;
                    }
                }
                finalMessage = string.Empty;
                // Adds "an" before a leading vowel and "a" otherwise, unless the text already
                // starts with an article. The reply then reads like "Never heard of a wand...".
                if (!wish.StartsWith("the ") && !wish.StartsWith("a ") && !wish.StartsWith("an ")) wish = (((wish.Length == 0) || ("aeiouAEIOU".IndexOf(wish[0]) < 0)) ? "a " : "an ") + wish;
                UI.DoQuickMessage((("Never heard of " + wish) + "..."));
            }
            // The warning comes before the final round, when attempts is 1. An empty entry in an
            // earlier round gets "You want nothing?" instead.
            if (attempts == 1) UI.DoQuickMessage("One last chance, butter-fingers..."); else if ((attempts > 1) && string.IsNullOrEmpty(UI.inputText)) UI.DoQuickMessage("You want nothing?");
        }
        if (!string.IsNullOrEmpty(finalMessage)) UI.DoQuickMessage(finalMessage);
    }
    
    public static  string[] GetActions( Item item) {
        return item.GetValidInventoryActions(true);
    }
    
    public static  void DoAction( Item item,  string action) {
        float time = 0;
        // Only these actions use up game time here. Read costs time only for scrolls. The item
        // action runs after the time is spent.
        if (action == "Quaff") time = quaffTime; else if ((action == "Read") && (item.type.category == ItemCategory.Scroll)) time = scrollReadTime; else if (action == "Drop") time = dropTime; else if (action == "Eat") time = eatTime;
        if (time != 0) creature.UseTime(time);
        item.DoAction(action);
    }
    
    public static  void MessageAnswered(int answer) {
    }
    
    public static  void DoBegForLife( Creature beggar,  Item reward,  string prompt,  string yesMessage) {
        instance.StartBegForLife(beggar, reward, prompt, yesMessage);
    }
    
    public virtual  void StartBegForLife( Creature beggar,  Item reward,  string prompt,  string yesMessage) {
        StartCoroutine_Auto(BegForLife(beggar, reward, prompt, yesMessage));
    }
    
    /// <summary>
    /// The beggar is checked for death before and after the modal, since it can die while the
    /// dialog is open.
    /// </summary>
    public virtual  IEnumerator BegForLife( Creature beggar,  Item reward,  string prompt,  string yesMessage) {
        if (beggar.IsDead()) yield break;
        yield return UI.DoModalDialog(beggar.LabelA(), prompt, new string[] {"Kill!","Have Mercy"});
        if (beggar.IsDead()) yield break;
        // Answer 1 is "Have Mercy". It counts a mercy tag for the beggar's race, drops any reward
        // and removes the beggar and its inventory without a death.
        if (UI.messageAnswer == 1) {
            creature.IncTag(("mercy-" + beggar.monsterType.race));
            if ((UnityEngine.Object) reward) reward.DropNear(creature);
            if (!string.IsNullOrEmpty(yesMessage)) UI.DoQuickMessage(yesMessage);
            UI.DoQuickMessage((beggar.I("disappear")));
            foreach ( Item it in beggar.inventory.items) it.UseUp();
            Destroy(beggar.gameObject);
        }
        else {
            // Killing destroys the reward and starts the beggar's death with the player's creature
            // as the killer.
            if ((UnityEngine.Object) reward) reward.UseUp();
            StartCoroutine_Auto(beggar.Die("mercilessness", creature, Vector3.zero));
        }
    }
    
    /// <summary>
    /// Builds score and the line-by-line scoreText. The total starts at -initScore so that starting
    /// items cancel out. Items, newly learned item types (10 each), stat gains, levels, escaping
    /// and ruled branches are added, and the total is floored at 0.
    /// </summary>
    public static  void CalculateScore() {
        int result = -initScore;
        scoreText = string.Empty;
        foreach ( Item it in creature.inventory.items) {
            result += it.ScoreValue();
            scoreText = (scoreText + (("+ " + it.ScoreValue()) + " for " + it.LabelAFullyIdentified()) + "\n");
        }
        int si = 0;
        foreach ( ItemType itemType in Dungeon.instance.itemTypes) if (itemType.identified && !itemType.preIdentified) si += 10;
        result += si;
        scoreText = (scoreText + ("+ " + si) + " for item knowledge\n");
        si = 0;
        // Sums the six base stats times 100 and subtracts statBasisTotal[0] times 100, flooring at
        // 0. For example, base stats summing to 66 against a basis of 60 give 600.
        for (int stat = 0; stat < 6; ++stat) si = ((int) (si + (creature.stats[stat].valueBase * 100)));
        si -= (Dungeon.instance.statBasisTotal[0] * 100);
        if (si < 0) si = 0;
        result += si;
        scoreText = (scoreText + ("+ " + si) + " for stat advancement\n");
        // Each level after the first is worth 1000, so level 5 adds 4000.
        result += ((creature.xpLevel - 1) * 1000);
        scoreText = (scoreText + ("+ " + ((creature.xpLevel - 1) * 1000)) + " for levels\n");
        if (Player.instance.escapedWithAmulet) {
            result += 10000;
            scoreText = (scoreText + "+ 10000 for escaping\n");
        }
        // Branch values 0 to 6 are checked, and each branch whose BranchInfo says the player rules
        // it adds 3000.
        for (int b = 0; b < 7; ++b) {
            Branch branch = ((Branch) b);
            BranchInfo bi = Dungeon.BranchInfoFor(branch);
            if ((bi != null) && bi.ruledByPlayer) {
                result += 3000;
                scoreText = (scoreText + (("+ 3000 for throne of " + branch.ToString()) + "\n"));
            }
        }
        if (result < 0) result = 0;
        score = result;
        scoreText = (scoreText + ((-initScore) + " for initial items\n"));
        scoreText = (scoreText + (" = " + result));
    }
    
    public static  void GameOver( string cause) {
        // Resets the time scale before the game-over UI starts, so that its waits and fades run at
        // normal speed.
        Time.timeScale = 1F;
        instance.StartGameOverUI(cause);
    }
    
    public static  Item ZawInInventory() {
        return creature.FirstInventoryItem(Dungeon.ItemTypeNamed("Amulet of Zaw", ItemCategory.Amulet));
    }
    
    public static  void DoEndDialog() {
        // Debug mode counts as a win even without the amulet. Otherwise the player is offered the
        // quit dialog.
        if (Player.InDebugMode() || (UnityEngine.Object) Player.ZawInInventory()) DoWinDialog(); else DoQuitDialog();
    }
    
    public static  void DoWinDialog() {
        instance.StartWinDialog();
    }
    
    public virtual  void StartWinDialog() {
        StartCoroutine_Auto(WinDialog());
    }
    
    /// <summary>
    /// Marks the escape before scoring so that the 10000 bonus is included, and posts the result.
    /// It then deletes the save, fades to white and shows the win message. After a click it runs
    /// the shared game-over UI, which skips a second post because escapedWithAmulet is set.
    /// </summary>
    public virtual  IEnumerator WinDialog() {
        Item amulet = ZawInInventory();
        escapedWithAmulet = true;
        CalculateScore();
        StartCoroutine_Auto(PostResult("won!"));
        gameOver = true;
        Dungeon.instance.DeleteSave();
        Time.timeScale = 1F;
        creature.Unpolymorph();
        creature.blindness.Set(false);
        StartCoroutine_Auto(creature.DoWinBehaviour());
        UI.mode = UIMode.FadeTo;
        UI.fadeToColor = new Color(1, 1, 1, 0);
        // The fade alpha is i*i, with i rising by deltaTime*0.15 per frame, so it reaches full
        // white after about 6.7 seconds.
        yield return new WaitForSeconds(2.5F);
        float fadeSpeed = 0.15F;
        UI.fadeToText = WinMessage();
        UI.fadeToClicked = false;
        float i = 0;
        while (i < 1) {
            UI.fadeToColor = new Color(1, 1, 1, i * i);
            yield return null;
            i += Time.deltaTime * fadeSpeed;
        }
        creature.StopCoroutine("DoWinBehaviour");
        UI.ConfirmCurrentTutorial();
        UI.StopTutorials();
        Camera.main.nearClipPlane = 1;
        Camera.main.GetComponent<BloomAndFlares>().enabled = true;
        // The amulet is used up only after the fade, so ZawInInventory found it before this point.
        if ((UnityEngine.Object) amulet) amulet.UseUp();
        Instantiate(Dungeon.instance.winObject, (Camera.main.transform.position + new Vector3(0, 0, 8)), Quaternion.identity);
        UI.FadeToClick(new Color(1, 1, 1, 0.5F), 4);
        while (!UI.fadeToClicked) yield return null;
        UI.FadeToClick(new Color(1, 1, 1, 0), 4);
        StartCoroutine_Auto(DoGameOverUI("You won!"));
    }
    
    public static  void DoQuitDialog() {
        instance.StartQuitDialog();
    }
    
    public virtual  void StartQuitDialog() {
        StartCoroutine_Auto(QuitDialog());
    }
    
    public virtual  IEnumerator QuitDialog() {
        // Answer 0 (Resume) does nothing. Answer 1 saves and quits. Answer 2 sets gaveUp, which
        // suppresses the tombstone fade, and ends the game.
        yield return UI.DoModalDialog("Quit", "Are you sure you want to quit? Your efforts will be lost!", new string[] {"Resume","Save & Quit","Quit"});
        if (UI.messageAnswer == 1) UI.SaveAndQuit(); else if (UI.messageAnswer == 2) {
            gaveUp = true;
            StartCoroutine_Auto(DoGameOverUI("You gave up."));
        }
    }
    
    /// <summary>
    /// Sorts in descending score order: a positive result puts b before a.
    /// </summary>
    public static  int ByScore(HighScore a, HighScore b) {
        return b.score - a.score;
    }
    
    /// <summary>
    /// On any parse error, the stored high scores are logged, wiped and replaced by an empty array.
    /// </summary>
    public static  HighScore[] HighScores() {
        try {
            string standard = PlayerPrefs.GetString("HighScores");
            return ParseHighScores(standard, false);
        } catch (Exception x) {
            Debug.LogError(x);
            PlayerPrefs.SetString("HighScores", string.Empty);
            return new HighScore[0];
        }
    }
    
    /// <summary>
    /// Reads slots 1 to 49 under the table node, skipping missing ones. When skipNonUsers is set,
    /// entries whose "user" value is not true are skipped. The result is sorted highest score
    /// first.
    /// </summary>
    public static  HighScore[] ParseHighScores(string hs, bool skipNonUsers) {
        List<HighScore> found = new List<HighScore>();
        if (!string.IsNullOrEmpty(hs)) {
            TextTree table = TextTree.Read(new StringReader(hs)).Subtree("WazHackHS");
            if (table != null) {
                for (int slot = 1; slot < 50; ++slot) {
                    TextTree entry = table.Subtree(slot.ToString());
                    if (entry == null) continue;
                    if (skipNonUsers && !entry.GetBoolean("user")) continue;
                    HighScore highScore = new HighScore();
                    // user is filled only when the "user" value reads as true, and otherwise keeps
                    // its default.
                    if (entry.GetBoolean("user")) highScore.user = entry.Get("user");
                    highScore.character = entry.Get("character");
                    // The "class" key is read into the race field.
                    highScore.race = entry.Get("class");
                    highScore.level = entry.GetInt("level");
                    highScore.score = entry.GetInt("score");
                    highScore.time = entry.GetFloat("time");
                    highScore.end = entry.Get("end");
                    highScore.depth = entry.GetInt("depth");
                    found.Add(highScore);
                }
            }
        }
        HighScore[] result = found.ToArray();
        Array.Sort(result, new Comparison<HighScore>(ByScore));
        return result;
    }
    
    /// <summary>
    /// Records the result in the local high-score table and, when the threshold and mode checks
    /// pass, posts it remotely. Cheat games return before anything is stored.
    /// </summary>
    public virtual  IEnumerator PostResult( string end) {
        if (Dungeon.cheat) yield break;
        CalculateScore();
        string[] kills = Dungeon.MonsterKills();
        // Depth is the negated world y of the creature rounded to an integer, so y = -7.4 gives 7.
        int depth = Mathf.RoundToInt(-creature.transform.position.y);
        string stored = PlayerPrefs.GetString("HighScores");
        TextTree table;
        if (!string.IsNullOrEmpty(stored)) table = TextTree.Read(new StringReader(stored)).Subtree("WazHackHS");
        else table = new TextTree("WazHackHS");
        int replace = -1;
        int lowestScore = -1;
        // Uses the first empty slot from 1 to 49. If all are full, it replaces the lowest score,
        // with -1 as the "none yet" marker and the earliest slot winning ties.
        for (int slot = 1; slot < 50; ++slot) {
            TextTree existing = table.Subtree(slot.ToString());
            if (existing == null) {
                replace = slot;
                break;
            }
            int existingScore = existing.GetInt("score");
            if ((existingScore < lowestScore) || (lowestScore == -1)) {
                replace = slot;
                lowestScore = existingScore;
            }
        }
        // The old entry is removed before a fresh node with the same slot name is added.
        table.Remove(replace.ToString());
        TextTree entry = table.Add(replace.ToString());
        entry.Add("character", creature.characterName);
        entry.Add("class", creature.monsterType.Label1());
        entry.Add("level", creature.xpLevel);
        entry.Add("score", score);
        entry.Add("time", creature.time);
        entry.Add("end", end);
        entry.Add("depth", depth);
        PlayerPrefs.SetString("HighScores", table.ToString());
        
        // Posting needs a non-negative threshold that the score reaches, and it runs either in the
        // editor or outside debug mode.
        if (UI.postScoreThreshold >= 0 && (UI.postScoreThreshold <= score) && (UnityEngine.Application.isEditor || !Player.InDebugMode())) {
            string key = "YOUR_RESULTS_KEY";
            string apiurl = "https://scores.example/postresults";
            WWWForm form = new WWWForm();
            // The key field is an MD5 of the character name, the score and a fixed string, so the
            // pair can be checked by the receiving side.
            form.AddField("key", (string) new MD5(creature.characterName + score + key));
            if (UI.LoggedIn()) {
                form.AddField("passkey", PlayerPrefs.GetString("guildKey"));
                string guildEmail = PlayerPrefs.GetString("guildEmail");
                if (!string.IsNullOrEmpty(guildEmail)) {
                    // The e-mail is sent only as an MD5 with a fixed suffix, and only for
                    // logged-in users who have one stored.
                    form.AddField("email", (string) new MD5(guildEmail + "YOUR_EMAIL_SALT"));
                    form.AddField("password", PlayerPrefs.GetString("guildPassword"));
                }
            }
            form.AddField("seed", Dungeon.instance.seed);
            form.AddField("type", Convert.ToInt32(Dungeon.gameMode));
            form.AddField("build", UI.instance.buildVersion.text);
            // Up to three kill strings are sent, one field each.
            if (kills.Length > 0) form.AddField("kills1", kills[0]);
            if (kills.Length > 1) form.AddField("kills2", kills[1]);
            if (kills.Length > 2) form.AddField("kills3", kills[2]);
            form.AddField("character", creature.characterName);
            form.AddField("class", creature.monsterType.Label1());
            form.AddField("level", creature.xpLevel);
            form.AddField("score", score);
            form.AddField("scoreDetail", scoreText);
            form.AddField("time", (int) creature.time);
            form.AddField("end", end);
            form.AddField("depth", depth);
            WWW www = new WWW(apiurl, form);
            yield return www;
            // A "dup" reply shows a short tutorial notice. Any other reply is logged as the posted
            // result number.
            if (!string.IsNullOrEmpty(www.error)) Debug.LogError("Error from scores.example: " + www.error);
            else if (www.text == "dup") UI.GiveTutorial(string.Empty, "Hmmm...");
            else Debug.Log("Results posted to scores.example #" + www.text);
        }
    }
    
    /// <summary>
    /// Wish calls this with the normalized wish text, the dialog title and whether any items were
    /// generated.
    /// </summary>
    public virtual  void PostWish( string wish,  string type,  bool got) {
    }
    
    public virtual  void StartGameOverUI( string cause) {
        StartCoroutine_Auto(DoGameOverUI(cause));
    }
    
    /// <summary>
    /// Shared ending for death, quitting and winning. It reveals the inventory and offers a looping
    /// menu of score, bug report, attributes, kills and inventory until "No" is chosen. It then
    /// returns to the menu, restarts or quits.
    /// </summary>
    public virtual  IEnumerator DoGameOverUI( string cause) {
        // Turns the cause into third person for the tombstone and score entry. For example, "You
        // were killed by a rat" becomes "killed by a rat", and "yourself" becomes "himself" for
        // male creatures and "herself" for all others.
        string cause3p = cause.Replace("You were ", string.Empty);
        cause3p = cause3p.Replace("You ", string.Empty);
        cause3p = cause3p.Replace("yourself", ((creature.sex != Sex.Male) ? "herself" : "himself"));
        gameOver = true;
        // The save data is captured before the save is deleted, so a bug report can still send it.
        string lastbugdata = Dungeon.instance.CurrentGameSaveData();
        Dungeon.instance.DeleteSave();
        // A won game has already been scored and posted by WinDialog.
        if (!escapedWithAmulet) {
            CalculateScore();
            StartCoroutine_Auto(PostResult(cause3p));
        }
        if (!(creature.hp > 0)) yield return new WaitForSeconds(3);
       
        // Every carried item has its blessed/cursed status, enchantment and type marked known
        // before the player can view the inventory.
        foreach ( Item it in creature.inventory.items) {
            it.bucKnown = true;
            it.enchantmentKnown = true;
            it.type.identified = true;
        }
        bool faded = false;
        string attributes = creature.ProbeInfo();
        string[] kills = Dungeon.MonsterKills();
        string[] answers = new string[] {"No","Score","Bug!"};
        // Attributes and Kills are added only when there is something to show, and Yes always
        // comes last. Answers are therefore matched by text rather than by index.
        if (!string.IsNullOrEmpty(attributes)) answers = ((string[]) (RuntimeServices.AddArrays(typeof(string), answers, new string[] { "Attributes" })));
        if (kills.Length > 0) answers = ((string[]) (RuntimeServices.AddArrays(typeof(string), answers, new string[] { "Kills" })));
        int tkills = 0;
        // The total kill count sums the leading number of each kill line.
        foreach ( string kill in kills) tkills = ((int) (tkills + Util.NumberPrefix(kill)));
        answers = ((string[]) (RuntimeServices.AddArrays(typeof(string), answers, new string[] { "Yes" })));
        while (true) {
            yield return UI.DoModalDialog("Game Over", "Do you want your possessions identified?\n\nOr something else?", answers);
            // Tutorials are stopped on the first answer. The tombstone fades in only for a death,
            // not for a win or giving up.
            if (!faded) {
                UI.ConfirmCurrentTutorial();
                UI.StopTutorials();
                if (!escapedWithAmulet && !gaveUp) UI.FadeToTombstone(cause3p);
            }
            if (UI.messageAnswer == 0) {
                break;
            }
            faded = true;
            // A negative answer reopens the menu without acting on it.
            if (UI.messageAnswer < 0) {
                continue;
            }
            string ans = answers[UI.messageAnswer];
            if (ans == "Score") {
                yield return UI.DoModalMessage("Score", (("You scored " + score) + " points in " + Util.TimeString(((float) creature.time))) + " of game time.");
                continue;
            }
            if (ans == "Bug!") {
                yield return UI.DoModalDialog("Bug Report", "Send game file bug report?", new string[] {"Cancel", "Send"});
                if (UI.messageAnswer == 1) yield return StartCoroutine_Auto(UI.instance.SendBugReport(lastbugdata, false, true));
                continue;
            }
            if (ans == "Attributes") {
                yield return UI.DoModalDialog("Your Attributes", creature.ProbeInfo(), new string[] {"OK"});
                continue;
            }
            if (ans == "Kills") {
                yield return UI.DoListNoSelect(kills, null, "Kills", Util.PluralNumber(tkills, "creature") + " vanquished:");
                continue;
            }
            if (ans != "Yes") continue;
            if (creature.inventory.items.Length == 0) yield return UI.DoModalMessage("Inventory", "You had nothing."); else yield return UI.DoInventoryNoSelection(creature.inventory, "Inventory");
        }
        // On mobile, in the web player or in the editor, a death waits for a click on the faded
        // screen before leaving.
        if (UI.mobile || Application.isWebPlayer || Application.isEditor) if (!escapedWithAmulet && !gaveUp) {
            UI.FadeToClick(new Color(0, 0, 0, 0), 2);
            while (!UI.fadeToClicked) yield return null;
        }
        UI.gameStarted = false;
        UI.mode = UIMode.None;
        if (Application.isWebPlayer) Application.LoadLevel(0); else {
            yield return UI.DoModalDialog("Game Over", "What now?", new string[] {"Quit","Menu","Again!"});
            // Answer 2 loads scene 2 and answer 1 loads scene 0. Any other answer, including Quit,
            // exits the application.
            if (UI.messageAnswer == 2) Application.LoadLevel(2); else if (UI.messageAnswer == 1) Application.LoadLevel(0); else Application.Quit();
        }
    }
}

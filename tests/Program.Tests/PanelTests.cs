namespace Program.Tests;

// The panels and modes, each from the start.
public class PanelTests
{
	/// <summary>
	/// Each key goes through GameOverTests.Keys, so every input line is built the same way in both
	/// test classes.
	/// </summary>
	static string Keys(params string[] keys) => GameOverTests.Keys(keys);
	/// <summary>
	/// The keys are repeated as given, with no newline added, so each copy must end its own lines.
	/// For example, Repeat(3, "a\n") gives "a\na\na\n". PeopleTests' Repeat takes its arguments the
	/// other way round and adds the newline itself.
	/// </summary>
	static string Repeat(int n, string keys) => string.Concat(Enumerable.Repeat(keys, n));

	// Wizard mode (a knight named "Waz the Cheater")
	static readonly string Wizard = GameOverTests.WizardKnight + "wait 5\n";

	// Wizard mode, two little dogs created to the right (Page Down), fought (V, Return to the hints) until the knight
	// gains level 2: its dialog shows with "Level up..." in focus.
	static readonly string LevelTwo = Wizard + Keys("RightArrow", "RightArrow", "PageDown") + "wait 20\n" +
		Keys("Return", "type 2 little dog", "Return", "Return") + "wait 20\n" + Repeat(8, "RightArrow\nRightArrow\nRightArrow\n" + Keys("V", "V", "V", "Return")) + "wait 5\n";

	/// <summary>
	/// One run covers the whole level-up path: the talents panel, the information panel and the
	/// skills dialog, each opened from the one before.
	/// </summary>
	[Fact]
	public void J72_LevelUpOpensTheTalentsAndUpgradeSpendsTheTalentAndSkillPoints()
	{
		// "Level up...", Mycology picked (the fifth talent) and upgraded, which makes the potions it brews known: Y closes
		// the panel, the information panel's Identified tab lists them (M, the tab to the left; back to Map and M closes
		// it); the swords skill exercised (wizard mode's keypad 5) to its "Skills..." dialog, the swords picked and
		// confirmed, which shows the character sheet.
		GameRun run = GameRun.Run(LevelTwo + Keys("Return") + "wait 5\n" + Repeat(5, Keys("RightArrow")) + "wait 5\n" + Keys("Return") + "wait 10\n" +
			Keys("Y", "M") + "wait 5\n" + Keys("LeftArrow") + "wait 5\n" + Keys("RightArrow", "M") + "wait 5\n" +
			Repeat(24, "Keypad5\n") + "wait 10\n" + Repeat(3, Keys("Return") + "wait 10\n") +
			Keys("DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return") + Repeat(8, Keys("DownArrow")) + Keys("Return") + "wait 5\n");
		// The level-up dialog opens with its button in focus, which is why the single Return after
		// LevelTwo goes to it.
		Assert.Contains("You gained a level!\n>[Level up...]<", run.Output);
		// Before the upgrade the panel offers [Upgrade]. After it (next line) the same panel shows
		// TalentLevel1 and the next level that brings a talent.
		Assert.Contains("[Mycology]  talentButtonSelected  Mycology  Level 1: Brew healing potions from mushrooms.  Level 2: Brew more potions from mushrooms.  Level 3: Brew the rarest potions from mushrooms.  [Upgrade]", run.Output);
		Assert.Contains("[Mycology]  talentButtonSelected  TalentLevel1  Mycology  Level 1: Brew healing potions from mushrooms.  Level 2: Brew more potions from mushrooms.  Level 3: Brew the rarest potions from mushrooms.  Next talent available at level 3", run.Output);
		// Both potions are listed once Mycology is upgraded. Nothing else has identified them.
		Assert.Contains("[ ] Messages  [x] Identified  [ ] Map  [crossOutIcon]\npotion of healing  ruby potion\npotion of sleeping  pink potion\n", run.Output);
		Assert.Contains("You can upgrade your swords.\n>[Skills...]<", run.Output);
		Assert.Contains("[Cancel]  >[Confirm]<", run.Output);
		Assert.Contains("a level 2 knight", run.LastScreen);
		// Level 2 is reached at 20 experience, and the next threshold is 40.
		Assert.Contains("XP :  20/40", run.LastScreen);
		dynamic player = run.Static("Player", "creature");
		Assert.Equal(2, (int)player.xpLevel);
		Assert.Equal(1f, (float)run.Static("Player", "mycology").valueBase);
		// The one talent point was spent on Mycology, so none is left.
		Assert.Equal(0, (int)run.Static("Player", "talentUpgradesAvailable"));
		// Index 6 is the swords skill. Its valueBase rises to 3 once the upgrade is confirmed.
		Assert.Equal(3f, (float)run.Static("Player", "skills")[6].valueBase); // swords: basic to skilled
		Assert.Equal(0, (int)run.Static("Player", "skillUpgradesAvailable"));
	}

	// Y, "More..." (the focus moved off it and back, as the sheet takes Return only once the focus is on)
	static readonly string InformationPanel = NewGameTests.NewKnight + Keys("Y", "DownArrow", "UpArrow", "Return") + "wait 5\n";

	// Taps at screen points (from the bottom left): the portrait at the top left, the map button at the top right
	const string TapPortrait = "Mouse0 30 738\nwait 5\n", TapMapButton = "Mouse0 1000 744\nwait 10\n";

	/// <summary>
	/// Messages, Identified and Map are tabs of one panel, reached here from the sheet and from the
	/// map button.
	/// </summary>
	[Fact]
	public void J73_TheInformationPanelSearchesTheMessagesListsTheIdentifiedAndShowsTheMap()
	{
		// A tap on the portrait opens the sheet, whose "More..." opens Messages; a search; the tabs to Identified and Map;
		// M closes the map, the map button opens it
		GameRun run = GameRun.Run(NewGameTests.NewKnight + TapPortrait + Keys("DownArrow", "UpArrow", "Return") + "wait 5\n" +
			Keys("type Amulet") + "wait 5\n" + Keys("RightArrow") + "wait 5\n" + Keys("RightArrow") + "wait 5\n" + Keys("M") + "wait 5\n" + TapMapButton);
		// The Messages tab opens on the oldest messages, with the start room's hint among them.
		Assert.Contains("[x] Messages  [ ] Identified  [ ] Map  [crossOutIcon]\nSome classes are easier than others.", run.Output);
		// The search field keeps the typed text with the focus on it. Later assertions look for
		// the same field on other tabs.
		Assert.Contains("[x] Messages  [ ] Identified  [ ] Map  [crossOutIcon]\nYou are Berk the Cruel, a knight of the realm, sworn to protect the weak. You serve the law, and it serves you.\n" +
			"Deep below lies the Amulet of Zaw. Go down, find it, and bring it back to the light.\nMay she who dares win.\nSearch:  >{Amulet}", run.Output);
		Assert.Contains("[ ] Messages  [x] Identified  [ ] Map  [crossOutIcon]\nSearch:  >{Amulet}", run.Output);
		Assert.Contains("Character Sheet\nBerk the Cruel\na level 1 knight", run.Output);
		// Only the screens from the first Map tab on are searched. If the Map tab never showed,
		// IndexOf gives -1 and the range throws instead of failing the assertion.
		Assert.Contains("[Inventory]", run.Output[run.Output.IndexOf("[x] Map")..]); // M closed it: the bar again
		// The last screen must be the map again, reopened by the tap on the map button after M
		// closed it.
		Assert.Contains("[ ] Messages  [ ] Identified  [x] Map  [crossOutIcon]\nThe Surface\n100 feet", run.LastScreen);
		// the map of the first level, drawn from the rooms seen
		int[] keys = run.Call("Minimap", "MapKeys");
		// A single key means only the first level has a map so far.
		Assert.Single(keys);
		int drawn = 0;
		// Only pixels with some alpha count as drawn. More than 100 tells a map drawn from the
		// rooms seen from a blank texture.
		foreach (dynamic pixel in run.Call("Minimap", "MapTexture", keys[0]).GetPixels()) if ((float)pixel.a > 0) drawn++;
		Assert.True(drawn > 100, $"{drawn} pixels drawn");
	}

	[Fact]
	public void MessageSearchFindsPartsOfMessagesMatchingTheCase()
	{
		// The search is case sensitive: "Knight" matches "the Knight" in the start hint.
		GameRun run = GameRun.Run(InformationPanel + Keys("type Knight") + "wait 5\n");
		Assert.Contains("[x] Messages  [ ] Identified  [ ] Map  [crossOutIcon]\nSome classes are easier than others. Maybe start with the Knight if you have never played a game like this before.\nSearch:  >{Knight}", run.LastScreen);
	}

	/// <summary>
	/// PlayerPrefs.txt holds tab-separated lines of type, key and value. Single throws if the
	/// tutorialsDone line is missing or appears twice. The value is a comma-separated list of
	/// names.
	/// </summary>
	static string TutorialsDone(GameRun run) =>
		File.ReadAllLines(Path.Combine(run.DataDir, "PlayerPrefs.txt")).Single(l => l.StartsWith("s\ttutorialsDone\t")).Split('\t')[2];

	[Fact]
	public void J74_HintsShowUntilConfirmedAndResetTutorialBringsThemBack()
	{
		// The start room's hint, confirmed (Return) while choosing the knight; in the game, Esc, Options, Game, Reset
		// Tutorial: the tutor's two hints, each confirmed with Return
		GameRun run = GameRun.Run(NewGameTests.NewKnight + Keys("Escape") + "wait 10\n" + Keys("DownArrow", "DownArrow", "DownArrow", "Return") + "wait 5\n" +
			Keys("UpArrow", "UpArrow", "UpArrow", "Return") + "wait 5\n" + Repeat(5, Keys("DownArrow")) + Repeat(3, Keys("Return") + "wait 5\n"));
		Assert.Contains("Some classes are easier than others. Maybe start with the Knight if you have never played a game like this before.", run.Output);
		// Each hint stays on screen until Return confirms it; the frame marker after it shows
		// where that screen ended.
		Assert.Contains("[ ]\nI'm free! I am in your debt. I will grant one wish!\n--- frame", run.Output);
		Assert.Contains("[ ]\nOops, sorry, I lost my wishbone.\n--- frame", run.Output);
		Assert.Contains("Game Options", run.LastScreen);
		Assert.DoesNotContain("wishbone", run.LastScreen);
		// After Reset Tutorial, only the two hints confirmed since the reset are recorded. The
		// earlier "start" entries are gone.
		Assert.Equal("hello,hello2", TutorialsDone(run));
	}

	[Fact]
	public void ConfirmedHintsAreKeptAcrossStarts()
	{
		// A knight's game, then a new start and New Game (below Continue): the start room's hint does not come back
		GameRun first = GameRun.Run(NewGameTests.NewKnight);
		// The first game records the start room's hint and the two shown for choosing a knight.
		Assert.Equal("start,notknight,notknight2", TutorialsDone(first));
		// Passing the first run's data directory carries its PlayerPrefs.txt into this run. The
		// second DownArrow moves from Continue to New Game.
		GameRun run = GameRun.Run("wait 2\nDownArrow\nwait 3\nwait 5\nDownArrow\nwait 3\nReturn\nwait 120\nRightArrow\nwait 10\n", first.DataDir);
		Assert.Contains("Knight\n[Berk the Cruel]", run.Output);
		Assert.DoesNotContain("Some classes are easier", run.Output);
	}

	// The engine stand-in's Screen (in the UnityEngine assembly the run loaded)
	static bool FullScreen(GameRun run) =>
		(bool)((object)run.Static("UI", "instance")).GetType().BaseType.Assembly.GetType("UnityEngine.Screen").GetProperty("fullScreen").GetValue(null);

	[Fact]
	public void J35_F11FlipsFullScreenAndF12WritesNothingOffTheWebPlayer()
	{
		// The start puts the device's screen in full screen; F11 flips it; F12; then Esc, Options, Graphics
		GameRun run = GameRun.Run(NewGameTests.NewKnight + Keys("F11", "F12") + "wait 10\n" + Keys("Escape") + "wait 10\n" +
			Keys("DownArrow", "DownArrow", "DownArrow", "Return") + "wait 5\n" + Keys("UpArrow", "Return") + "wait 10\n");
		// The start set full screen, so false here means F11 flipped it once.
		Assert.False(FullScreen(run));
		Assert.Contains("Graphics Options", run.LastScreen);
		Assert.Contains("Resolution:  <2>  1024 x 768 60Hz (native)", run.LastScreen);
		// Only these two files may exist, so F12 wrote nothing. The ordinal order puts
		// "PlayerPrefs.txt" (capital P) before "keys.txt"; a culture order would put "keys.txt"
		// first.
		Assert.Equal(new[] { "PlayerPrefs.txt", "keys.txt" }, Directory.GetFiles(run.DataDir).Select(Path.GetFileName).Order(StringComparer.Ordinal));
	}

	// In wizard mode's input dialogs the first Return confirms what the field holds (and opens the touch keyboard), the
	// typed text goes to the keyboard, Return closes it and Return confirms.
	static string Answer(string text) => Keys("Return", "type " + text, "Return", "Return");

	/// <summary>
	/// Each wizard key's dialog is closed before the next key is pressed, so the keys are checked
	/// in a fixed order.
	/// </summary>
	[Fact]
	public void J75_WizardModeKeysWishIdentifyForgetPolymorphTeleportAndF5OpensTheDebugWindows()
	{
		// Insert: debug wish (a potion of healing); Delete: the wish again (as typed before); Home: identify the potion (the
		// third item), which the information panel's Identified tab then lists; End: forget the first item; J: teleport
		// 5 steps of the cursor left, confirmed by a tap on the bar's Confirm; Page Up: become a newt; F5: the debug
		// windows' chooser. Return closes the hints between.
		GameRun run = GameRun.Run(Wizard + Keys("Insert") + "wait 10\n" + Answer("healing") + "wait 20\n" +
			Keys("Return") + "wait 5\n" + Keys("Delete") + "wait 10\n" + Keys("Return", "Return") + "wait 20\n" + Keys("Return") + "wait 5\n" +
			Keys("Home") + "wait 20\n" + Keys("DownArrow", "DownArrow", "DownArrow") + "wait 5\n" + Repeat(3, Keys("Return") + "wait 20\n") +
			Keys("M") + "wait 5\n" + Keys("LeftArrow") + "wait 5\n" + Keys("RightArrow") + "wait 5\n" + Keys("M") + "wait 5\n" +
			Keys("End") + "wait 20\n" + Keys("DownArrow") + "wait 5\n" + Keys("Return") + "wait 20\n" +
			Keys("J") + "wait 20\n" + Repeat(5, Keys("LeftArrow")) + "wait 5\nMouse0 868 14\nwait 30\n" +
			Keys("PageUp") + "wait 10\n" + Answer("newt") + "wait 30\n" + Keys("Return") + "wait 5\n" + Keys("F5") + "wait 10\n");
		Assert.Contains("Wish\nWhat awesome things do you wish for?", run.Output);
		Assert.Contains("You receive a ruby potion.", run.Output);
		Assert.Contains("Wish\nWhat do you wish for?\n>[healing]<", run.Output);
		Assert.Contains("A white spellbook appears!", run.Output);
		Assert.Contains("Identify an item...", run.Output);
		Assert.Contains("Identified\nThe ruby potion is an uncursed potion of healing.", run.Output);
		Assert.Contains("[ ] Messages  [x] Identified  [ ] Map  [crossOutIcon]\npotion of healing  ruby potion\n", run.Output);
		Assert.Contains("Forget an item...\nArmour\na +3 ring mail", run.Output);
		Assert.Contains("Choose your destination.\n[Confirm]\n[Cancel]", run.Output);
		Assert.Contains("You feel a wrenching sensation.", run.Output);
		Assert.Contains("Polymorph Control\nWhat do you wish to become?\n>[newt]<", run.Output);
		Assert.Contains("[Logs]\n[Attack Log]", run.LastScreen);
		dynamic player = run.Static("Player", "creature");
		Assert.Equal("newt", (string)player.monsterType.name);
		// The five cursor steps left must carry the knight past x -5 from his start at x 1.9.
		Assert.True((float)player.transform.position.x < -5, $"teleported to {player.transform.position}"); // from x 1.9
		bool potion = false;
		// The |= keeps the flag set once any carried item is the identified potion of healing.
		foreach (dynamic item in player.inventory.items) potion |= (string)item.type.identifiedName == "healing" && (bool)item.type.identified;
		Assert.True(potion, "the identified potion of healing is carried");
		// The category enum lives in the game's assembly, so "Suit" is parsed against the runtime
		// type of the first item's category. The forgotten ring mail's type must be unidentified
		// again.
		Assert.False((bool)run.Call("Dungeon", "ItemTypeNamed", "ring mail", Enum.Parse(((object)player.inventory.items[0].type.category).GetType(), "Suit")).identified);
	}

	[Fact]
	public void WizardModesCreateMonsterHasNeverHeardOfANumberAlone()
	{
		// A name that is only a number is refused by Create Monster.
		GameRun run = GameRun.Run(Wizard + Keys("PageDown") + "wait 20\n" + Answer("2") + "wait 20\n");
		Assert.Contains("Never heard of a 2...", run.Output);
	}

	[Fact]
	public void J75_F5sLogsWindowListsWhatTheGameLogged()
	{
		// In wizard mode: Esc, Help (the tenth button; its address is logged), Esc; F5, a tap on "Logs" (the tap also
		// reaches the portrait below: the text screen's windows do not keep a tap to themselves)
		GameRun run = GameRun.Run(Wizard + Keys("Escape") + "wait 10\n" + Repeat(9, Keys("DownArrow")) + Keys("Return") + "wait 5\n" +
			Keys("Escape") + "wait 10\n" + Keys("F5") + "wait 10\nMouse0 7 731\nwait 10\n");
		// [^\n]* takes whatever comes before the logged call on its line without crossing into the
		// next line.
		Assert.Matches(@"Log  \[crossOutIcon\]\n[^\n]*: Application.OpenURL: http://www.game-site.example/games/WazHack/help/index.html\n", run.LastScreen);
		Assert.Contains("[Logs]\n[Attack Log]", run.LastScreen);
		// The tap on "Logs" must leave the log window open, even though it also reaches the
		// portrait below.
		Assert.True((bool)run.Static("UI", "logWindow").open);
	}

	[Fact]
	public void F5AndTheWizardKeysDoNothingForAPlayerOffTheAdminDevices()
	{
		// Without admin rights, debug mode stays off. F5, Insert and PageDown then open none of
		// their windows.
		GameRun run = GameRun.Run(NewGameTests.NewKnight + Keys("F5") + "wait 5\n" + Keys("Insert", "PageDown") + "wait 10\n");
		Assert.False((bool)run.Call("Player", "InDebugMode"));
		Assert.DoesNotContain("[Logs]", run.Output);
		Assert.DoesNotContain("wish", run.Output);
		Assert.DoesNotContain("Create Monster", run.Output);
	}

	[Fact]
	public void J09_HelpOpensTheHelpPagesAddress()
	{
		// The title's Help; then Multiplayer's Help (the focus moved off it and back)
		GameRun run = GameRun.Run("wait 5\n" + Keys("DownArrow", "DownArrow", "DownArrow", "DownArrow", "Return") + "wait 5\n" +
			Keys("DownArrow", "DownArrow", "Return") + "wait 5\n" + Keys("UpArrow", "DownArrow", "Return") + "wait 5\n");
		// Each OpenURL call is written to the errors stream. Both must appear, in the order the
		// buttons were pressed.
		Assert.Contains("Application.OpenURL: http://www.game-site.example/games/WazHack/help/index.html\n" +
			"Application.OpenURL: http://www.game-site.example/games/WazHack/help/multiplayer.html\n", run.Errors);
		Assert.Contains("Multiplayer\nYou need the full version play multiplayer.", run.LastScreen);
	}

	[Fact]
	public void J28_RateOpensTheStoreForAPlayerWhoOwnsTheFullDungeon()
	{
		// The title's Options (below Guild Hall and News, which a purchase shows), Rate, Review, Update.
		GameRun run = GameRun.Run("wait 5\n" + Repeat(5, Keys("DownArrow")) + Keys("Return") + "wait 5\n" + Keys("UpArrow", "DownArrow", "Return") + "wait 5\n",
			paidFor: "fulldungeon");
		Assert.Contains(">[Rate, Review, Update.]<", run.Output);
		Assert.Contains("Application.OpenURL: https://play.google.com/store/apps/details?id=YOUR_APP_ID\n", run.Errors);
		// unpaid, Options has no such button
		GameRun unpaid = GameRun.Run("wait 5\n" + Repeat(3, Keys("DownArrow")) + Keys("Return") + "wait 5\n");
		Assert.Contains("Options\n[Game]", unpaid.LastScreen);
		Assert.DoesNotContain("Rate, Review", unpaid.Output);
	}

	[Fact]
	public void ExperienceGivesLevelsAtItsThresholdsWithAPointOfEachUpgradeALevel()
	{
		// A kill's experience: 2, and more by the creature's level and difficulty (a little dog, level 2, difficulty 2: 16)
		GameRun run = GameRun.Run(NewGameTests.NewKnight);
		// The kill value depends on the creature's level and difficulty: a little dog at level 2
		// gives 16.
		Assert.Equal(16, (int)run.Call("Dungeon", "MonsterTypeNamed", "little dog").XPValue(2));
		// A newt at level 0 gives only the base of 2.
		Assert.Equal(2, (int)run.Call("Dungeon", "MonsterTypeNamed", "newt").XPValue(0));
		// levels at 20, 40, 80, 160 experience; several at once
		dynamic player = run.Static("Player", "creature");
		float hpMax = (float)player.hpMax;
		// With 19 experience the knight is one short of the 20 needed for level 2.
		player.GainXP(19);
		Assert.Equal(1, (int)player.xpLevel);
		player.GainXP(1);
		Assert.Equal(2, (int)player.xpLevel);
		Assert.True((float)player.hpMax > hpMax);
		Assert.Equal(1, (int)run.Static("Player", "skillUpgradesAvailable"));
		// 120 in total passes 40 and 80 but not 160. Two levels are gained in one call, giving
		// level 4.
		player.GainXP(100);
		Assert.Equal(4, (int)player.xpLevel);
		// One talent point and one skill point for each level gained from 2 to 4.
		Assert.Equal(3, (int)run.Static("Player", "talentUpgradesAvailable"));
		Assert.Equal(3, (int)run.Static("Player", "skillUpgradesAvailable"));
	}
}

/*
 * Runs the character-selection room. It spawns a preview creature for each class, with pets shared
 * by neighbouring classes, and lets the player pick one by mouse or stepped input. It then
 * generates a name, an alignment and stats for the pick, and finally builds the real player
 * creature and pet in the dungeon. Start either skips selection (when loading a game or when the
 * name contains a semicolon) or launches the setup coroutines. OnGUI draws the selection UI, and
 * Update holds the camera on the room until selection ends. The start button sets finishing, and
 * TakePlayerToGame transfers the choices, destroys the previews and sets the static finished flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

[System.Serializable]
public class StartRoom : MonoBehaviour
{
	/// <summary>
	/// Picks which GUI and setup path Start, OnGUI and Update follow; Start assigns Basic again
	/// before anything reads it.
	/// </summary>
	SelectorType selectorType = SelectorType.Basic;
	
	
	
	/// <summary>
	/// Pet monster type names, indexed by class index divided by two, so it needs at least half as
	/// many entries as Dungeon.instance.classes.
	/// </summary>
	public string[] petclasses;
	
	
	public string music = "Music-CharacterSelect";
	
	Creature selectedCreature;
	Creature selectedPet;
	/// <summary>
	/// Preview creatures in class order; slot i sits at the child transform "Classes/(i+1)", and an
	/// entry stays null when its monster type is not found.
	/// </summary>
	Creature[] creatures;
	MonsterType[] classMT;
	/// <summary>
	/// Half as long as creatures: pets[k] belongs to creatures 2k and 2k+1, which is why selection
	/// looks up the pet with the creature index divided by two.
	/// </summary>
	Creature[] pets;
	Room room;
	bool testNameLists;
	
	
	/// <summary>
	/// Source words for RandomName, which splices two entries from the same list, so female and
	/// male names never mix.
	/// </summary>
	static readonly string[] femaleNames = {
		"Agnes", "Alice", "Anne", "Audrey", "Barbara", "Beatrice", "Bridget",
		"Brooke", "Catherine", "Cecily", "Charity", "Christian", "Christina",
		"Clemence", "Constance", "Denise", "Dorothy", "Edith", "Edna", "Edwina",
		"Elinor", "Elizabeth", "Ellen", "Ellen", "Emma", "Florence", "Fortune",
		"Frances", "Frideswide", "Gillian", "Grace", "Gwendolin", "Helen",
		"Isabel", "Isabella", "Jane", "Janet", "Joan", "Josian", "Joyce",
		"Judith", "Julian", "Katherine", "Lettice", "Lucy", "Mabel", "Margaret",
		"Margery", "Maria", "Marion", "Martha", "Mary", "Maud", "Mildred",
		"Millicent", "Philippa", "Rachel", "Rebecca", "Rose", "Ruth", "Sarah",
		"Sharon", "Susanna", "Sybil", "Ursula", "Winifred"
	};

	static readonly string[] maleNames = {
		"Abraham", "Adam", "Adrian", "Alexander", "Allen", "Ambrose", "Andrew",
		"Anthony", "Arthur", "Avery", "Barnaby", "Bartholomew", "Benedict",
		"Bernard", "Charles", "Christopher", "Cuthbert", "Daniel", "David",
		"Edmund", "Edward", "Francis", "Fulke", "Geoffrey", "George", "Gerard",
		"Gilbert", "Giles", "Gregory", "Harry", "Henry", "Hugh", "Humphrey",
		"Isaac", "James", "Jerome", "John", "Joseph", "Julian", "Lancelot",
		"Lawrence", "Leonard", "Mark", "Martin", "Mathias", "Matthew", "Michael",
		"Miles", "Nathaniel", "Nicholas", "Oliver", "Peter", "Philip", "Piers",
		"Ralph", "Reynold", "Richard", "Robert", "Roger", "Rowland", "Samuel",
		"Simon", "Solomon", "Stephen", "Thomas", "Tobias", "Valentine", "Walter",
		"Warwick", "William"
	};

	/// <summary>
	/// Target passed to each preview's start-room behaviour; Start replaces its z with the
	/// dungeon's creature depth when a dungeon exists.
	/// </summary>
	Vector3 ladderPos = new Vector3(2, 0, 0);

	int selectedClass;
	int selectedPetClass;
	int selectedPetMaterial;
	SmoothMover smoother;
	public GUIStyle labelStyle;

	/// <summary>
	/// True once the player has clicked or stepped onto a creature; while true, hovering no longer
	/// changes selectedCreature, and the name field, stats and start button are shown.
	/// </summary>
	bool selected;
	/// <summary>
	/// Either a generated name with " the &lt;suffix&gt;" appended or text the player typed; the
	/// generators only overwrite it while it still starts with generatedName + " the ".
	/// </summary>
	string playerName = string.Empty;
	[System.NonSerialized]
	public static int playerLevel;

	/// <summary>
	/// Base name without the alignment suffix, kept so the code can tell whether playerName is
	/// still the generated one.
	/// </summary>
	string generatedName = string.Empty;

	/// <summary>
	/// Index into the selected class's alignments and alignmentNameSuffixes arrays, so it is only
	/// valid for the class it was chosen with.
	/// </summary>
	int playerAlignmentNumber;
	
	public int startButtonY = 100;
	public int startButtonWidth = 100;
	public GUIStyle startButtonStyle;

	/// <summary>
	/// Set the moment the start button fires; it stops further button presses and the camera
	/// following before the async hand-over completes.
	/// </summary>
	bool finishing;
	[System.NonSerialized]
	public static bool finished = false;
	/// <summary>
	/// Expressed in the room's local space: BasicGUI runs its corners through
	/// transform.TransformPoint and the camera to get a screen rectangle, which is why the y range
	/// can be negative.
	/// </summary>
	public Rect statsRect = new Rect(50, -100, 400, 200);
	public Rect statsRectMobile;
	public float statsRightRectOffset = 3;
	public float statsFontSize = 12;
	/// <summary>
	/// Below this screen width the desktop stats font shrinks proportionally, e.g. statsFontSize 12
	/// at width 600 with 900 needed gives round(12*600/900) = 8.
	/// </summary>
	public int statsNeedWidth = 900;
	GUIStyle statsLeftStyle;
	GUIStyle statsCenterStyle;
	GUIStyle statsRightStyle;

	public Rect advancedRect;
	public Rect advancedRectMobile;

	public Rect progressOrStartRect;

	/// <summary>
	/// Non-null means the stats editor is open for this creature; OK or back clears it.
	/// </summary>
	Creature editingStats;
	/// <summary>
	/// Unspent points from the 75-point budget, refreshed by DoStatsEdit and shown by OnGUI in
	/// place of the start button.
	/// </summary>
	int editingStatsFree;

	Flickable classFlick = new Flickable();

	public GUISkin oskin;

	#region IMOBILE PROPERTIES
	
	TouchScreenKeyboard mobileKeyboard = null;

	#endregion

	public Vector3 nameOffset = new Vector3(0, 2, 0);
	public float nameAreaWidth = 300;
	public float nameAreaHeight = 100;
	public Light[] dimLights;
	public float dimTime = 0.5f;
	public float quitPlayerY = 9;
	public Vector3 cameraPositionForBasic = new Vector3(2, -2, 8);
	public Vector3 cameraPositionForAdvanced = new Vector3(2, -2, 8);
	
	public virtual void SetUpAdvanced()
	{
		// Resolves each class's monster type once so CreateSelectedCreature and the description
		// label can index it by class.
		classMT = new MonsterType [Dungeon.instance.classes.Length];
		for (int a = 0; a < Dungeon.instance.classes.Length; a++)
			classMT[a] = Dungeon.MonsterTypeNamed(Dungeon.instance.classes[a].monsterType);
		// choose a random initial selection
		selectedClass = Random.Range(0, Dungeon.instance.classes.Length);
		// Pairs classes with pets the same way SetUpBasic does: classes 2k and 2k+1 share pet k,
		// and the first half of the classes use pet material 0, the second half material 1.
		selectedPetClass = selectedClass / 2;
		selectedPetMaterial = selectedClass < Dungeon.instance.classes.Length / 2 ? 0 : 1;
		CreateSelectedCreature();
		// Must run after CreateSelectedCreature, because the name, alignment and stats are read
		// from and written into selectedCreature.
		GenerateDetails(room.rnd);
	}
	
	public virtual void CreateSelectedCreature()
	{
		// restart is true when a preview already exists; it is passed to the start-room behaviour
		// and suppresses the initial selected call, since the replacement happens while a choice
		// is on screen.
		bool restart = false;
		if (selectedCreature)
			restart = true;
		Creature oldCreature = selectedCreature;
		Creature oldPet = selectedPet;
		MonsterType mt = classMT[selectedClass];
		Transform pos = transform.Find("Classes/1");
		// The fixed seed 1 gives every preview of a class the same randomized appearance each time
		// it is created.
		Creature c = mt.Generate(pos.position, new RandomStream(1), true);
		c.SetStatMinMaxToClassLimits();
		c.transform.rotation = pos.rotation;
		c.transform.parent = transform;
		selectedCreature = c;
		c.FaceDirection(pos.forward);
		Destroy(c.GetComponent(typeof(MonsterAI)) as MonsterAI);
		StartCoroutine(c.DoStartRoomBehaviour(ladderPos, restart));
		Transform petpos = transform.Find("Classes/2");
		MonsterType petmt = Dungeon.MonsterTypeNamed(petclasses[selectedPetClass]);
		// The pet stands halfway between slots 1 and 2, and its rotation and facing are averaged
		// the same way.
		Creature p = petmt.Generate((pos.position + petpos.position) * 0.5f, new RandomStream(1), true);
		p.SetStatMinMaxToClassLimits();
		p.transform.rotation = Quaternion.Lerp(pos.rotation, petpos.rotation, 0.5f);
		p.transform.parent = transform;
		// Tames the preview silently; the in-game pet is made tame separately in TakePlayerToGame.
		p.tame.SetSilently(true);
		p.SetSpecificRandomMaterial(selectedPetMaterial);
		selectedPet = p;
		p.FaceDirection((pos.forward + petpos.forward) * 0.5f);
		Destroy(p.GetComponent(typeof(MonsterAI)) as MonsterAI);
		StartCoroutine(p.DoStartRoomBehaviour(ladderPos, restart));
		if (!restart)
		{
			selectedCreature.SetStartRoomSelected(true);
			selectedPet.SetStartRoomSelected(true);
		}
		// The old previews are destroyed only after the new ones exist, so selectedCreature never
		// refers to a destroyed object in between.
		if (oldPet)
			Destroy(oldPet.gameObject);
		if (oldCreature)
			Destroy(oldCreature.gameObject);
	}
	
	public virtual IEnumerator SetUpBasic()
	{
		// Runs as a coroutine started from Start; BasicGUI draws nothing until this array is
		// assigned, and slots fill in over several frames.
		creatures = new Creature [Dungeon.instance.classes.Length];
		pets = new Creature [Dungeon.instance.classes.Length / 2];
		for (int a = 0; a < Dungeon.instance.classes.Length; a++)
		{
			if (!UI.mobile)
			{
				// delay the generation a little bit to reduce the stuttering effect on WebGL
				yield return null;
				yield return null;
			}
			MonsterType mt = Dungeon.MonsterTypeNamed(Dungeon.instance.classes[a].monsterType);
			// Slot transforms are named from 1, so class a uses child "Classes/(a+1)"; a class
			// whose type is not found leaves its slot null and its transform unused.
			Transform pos = transform.Find("Classes/" + (a+1));
			if (mt != null)
			{
				Creature c = mt.Generate(pos.position, new RandomStream(1), true);
				if (UI.mobile)
				{
					// there is a bug that simulates lots of SkinnedCloths Unity 4.6.1f1 iOS devices
					// so we destroy the cloths here
					foreach(SkinnedCloth cloth in c.GetComponentsInChildren<SkinnedCloth>(true))
						Destroy(cloth);
				}
				c.SetStatMinMaxToClassLimits();
				c.transform.rotation = pos.rotation;
				c.transform.parent = transform;
				creatures[a] = c;
				c.FaceDirection(pos.forward);
				Destroy(c.GetComponent(typeof(MonsterAI)) as MonsterAI);
				StartCoroutine(c.DoStartRoomBehaviour(ladderPos, false));
			}
			// Only even indices spawn a pet, placed between this slot and the next one, so one pet
			// stands between each pair of classes.
			if (a % 2 == 0)
			{
				Transform pospair = transform.Find("Classes/" +(a+2));
				MonsterType petmt = Dungeon.MonsterTypeNamed(petclasses[a / 2]);
				if (petmt != null)
				{
					Creature pet = petmt.Generate((pos.position + pospair.position) * 0.5f, new RandomStream(1), true);
					pet.SetStatMinMaxToClassLimits();
					pet.transform.rotation = Quaternion.Lerp(pos.rotation, pospair.rotation, 0.5f);
					pet.transform.parent = transform;
					pet.tame.SetSilently(true);
					// With 8 classes, a = 0 and 2 give material 0 and a = 4 and 6 give material 1,
					// matching the rule in SetUpAdvanced.
					pet.SetSpecificRandomMaterial(a/(Dungeon.instance.classes.Length/2));
					pets[a/2] = pet;
					pet.FaceDirection((pos.forward + pospair.forward) * 0.5f);
					// Removing MonsterAI keeps the preview from acting as a live monster; only the
					// start-room behaviour coroutine drives it.
					Destroy(pet.GetComponent(typeof(MonsterAI)) as MonsterAI);
					StartCoroutine(pet.DoStartRoomBehaviour(ladderPos, false));
				}
			}
		}
	}
	
	public virtual IEnumerator GiveTutorialTimed()
	{
		if (!UI.mobile)
		{
			UI.GiveTutorial("tutorhead", "Hello there. I have some, err..., experience here. I " +
			                "think I can help. Click on my head.");
			float tutorialstart = Time.time;
			// Polls every half second for up to ten seconds; if the player has not clicked the
			// head by then, the first tip is marked confirmed and replaced with a second prompt.
			while (Time.time - tutorialstart < 10f && !UI.IsTutorialConfirmed("tutorhead"))
				yield return new WaitForSeconds(0.5f);
			if (!UI.IsTutorialConfirmed("tutorhead"))
			{
				UI.ConfirmTutorial("tutorhead");
				UI.GiveTutorial("tutorhead2", "Hello? Click on my head. Come on, it's all I've got!");
			}
		}
		else
			yield return new WaitForSeconds(3.5f);
		// The class hint is skipped if a player creature already exists, for example after the
		// semicolon shortcut created one quickly.
		if (!Player.creature)
			UI.GiveTutorial("start", "Some classes are easier than others. Maybe start with the Knight if you have never played a game like this before.");
	}


	public virtual IEnumerator Start ()
	{
		selectorType = SelectorType.Basic;

		Sound.PlayMusic(music);
		finished = false;
		room = GetComponent<Room>();
		// A time-seeded stream for names, alignments and stats, so each visit to the room produces
		// different details.
		room.rnd = RandomStream.TimeDependent();

		// Debug check of name variety: it draws 100000 names per sex, counts each distinct result
		// and logs how many were unique with their counts.
		if (testNameLists)
		{
			int tries = 100000;
			foreach (Sex sex in new Sex[]{Sex.Male, Sex.Female})
			{
				Dictionary<string, int> names = new Dictionary<string, int>();
				for (int a = 0; a < tries; a++)
				{
					string name = RandomName(sex, UI.maxNameLength, room.rnd);
					if (!names.ContainsKey(name))
						names.Add(name, 1);
					else
					{
						// The entry is removed and re-added with the incremented count, which
						// amounts to names[name]++.
						int n = names[name] + 1;
						names.Remove(name);
						names.Add(name, n);
					}
				}
				Debug.Log(names.Count + " unique from " + tries + " tries");
				string ns = string.Empty;
				foreach (KeyValuePair<string, int>kvp in names)
					ns += kvp.Key + "(" + kvp.Value + ") ";
				Debug.Log(ns);
			}
		}
			
		if (StartRoomDummy.persistentGameObject)
			Destroy(StartRoomDummy.persistentGameObject);

		// skip stuff if we're loading
		if (Dungeon.loadingGame)
		{
			finished = true;
			yield break;
		}
		
		playerName = UI.defaultPlayerName;
		Player.wizardMode = playerName.StartsWith("Waz the Cheater");

		// comma means the player string is [name];[classname][alignment] (exact case required)
		int comma = playerName.IndexOf(";"[0]);
		if (comma > 0)
		{
			finished = true;
			StartCoroutine(TakePlayerToGame());
			yield break;
		}

		if (Dungeon.instance) ladderPos.z = Dungeon.instance.creatureZ;
		if (room) room.StartRoom();

		// Both setup paths end by starting the tutorial timer; the basic one yields first on
		// desktop and then spreads preview creation over later frames.
		if (selectorType == SelectorType.Advanced)
		{
			SetUpAdvanced();
		}
		else
		{
			if (!UI.mobile)
				yield return new WaitForSeconds(0.25f);
			// stagger this work a bit more
			StartCoroutine(SetUpBasic());
		}
		StartCoroutine(GiveTutorialTimed());
	}

	public static string RandomName(string[] nameList, int maxLength, RandomStream rnd)
	{
		// Each outer pass keeps one base name and makes up to 500 attempts to splice on another;
		// if none match, a new base is drawn. The loop only exits by returning a name of at most
		// maxLength.
		while (true) // loop until we find something that fits
		{
			int index = rnd.Next(0, nameList.Length);
			// this tries to snap names together, matching on letters
			// for example, "James" and "Juliana" would give you "Jameliana", "Julianes", "Juliana"
			for (int iter = 0; iter < 500; iter++)
			{
				int otherIndex = rnd.Next(0, nameList.Length);
				if (index != otherIndex)
				{
					// The cut in the base name starts at index 2 or later, so at least two of its
					// leading letters survive.
					int letterIndex = rnd.Next(2, nameList[index].Length - 1);
					int otherLetterIndex = rnd.Next(1, nameList[otherIndex].Length - 1);
					// Worked case: base "Martha" cut at index 2 ('r') and other "Arthur" cut at
					// index 1 ('r') give "Ma" + "rthur" = "Marthur"; the shared letter appears
					// once.
					if ((nameList[index][letterIndex] == nameList[otherIndex][otherLetterIndex]))
					{
						string combinedName = nameList[index].Substring(0, letterIndex) +
							nameList[otherIndex].Substring(otherLetterIndex);
						if (combinedName.Length <= maxLength)
							return combinedName;
					}
				}
			}
		}
	}

	public virtual string RandomName(Sex sex, int maxLength, RandomStream rnd)
	{
		// Only Sex.Female selects the female list; every other value uses the male list.
		return RandomName(sex == Sex.Female ? femaleNames : maleNames, maxLength, rnd);
	}

	public virtual void GenerateName(RandomStream rnd)
	{
		// only replace once
		if (playerName == string.Empty ||
			playerName.StartsWith(generatedName + " the "))
		{
			// save space for the longest possible suffix?
			int space = 0;
			// space ends as the length of the class's longest alignment suffix, so the name still
			// fits when the player later cycles to any alignment.
			foreach (string suffix in selectedCreature.monsterType.alignmentNameSuffixes)
				if (suffix.Length > space)
					space = suffix.Length;
			string suffix2 = " the " +
				Util.CapitalizeWords(selectedCreature.monsterType.alignmentNameSuffixes[playerAlignmentNumber]);
			// The 5 is the length of " the ". E.g. with a 20-character limit and a longest suffix
			// of 7, the base name gets at most 20 - 7 - 5 = 8 characters.
			generatedName = RandomName(selectedCreature.monsterType.sex, UI.maxNameLength - space - 5, rnd);
			playerName = generatedName + suffix2;
		}
	}

	public virtual void SetAlignment(int a)
	{
		{
			// The alignment index always changes, but the name suffix is rewritten only if the
			// player has not typed their own name.
			playerAlignmentNumber = a;
			if (playerName == string.Empty ||
				playerName.StartsWith(generatedName + " the "))
				playerName = generatedName + " the " +
					Util.CapitalizeWords(selectedCreature.monsterType.alignmentNameSuffixes[playerAlignmentNumber]);
		}
	}

	public virtual void GenerateDetails(RandomStream rnd)
	{
		// Alignment is chosen first, so GenerateName builds the suffix for the new alignment.
		SetAlignment(rnd.Next(0, selectedCreature.monsterType.alignments.Length));
		GenerateName(rnd);
		// Rolls the preview's stats from the class's basis and stat spec; the min/max reset that
		// follows runs after the new values are written.
		Dungeon.instance.SetStats(selectedCreature,
		                          selectedCreature.monsterType.statBasis,
		                          selectedCreature.monsterType.stats, rnd);
		selectedCreature.SetStatMinMaxToClassLimits();
	}
	


	// return true if the start button is pressed
	// the progressbar (start button) is handled here
	bool StartButton(Rect area, string label)
	{
		// Once finishing is set the button disappears, so a second press cannot start
		// TakePlayerToGame again.
		if (finishing)
			return false;
		// The button only appears when generation reports exactly 1; until then the same area
		// shows a progress bar.
		if (Dungeon.GenerationProgress() == 1)
		{
			// Normal start button (after generation)
			if (GUI.Button(area, label, startButtonStyle) ||
			    Util.GetGUIKeyDown(KeyCode.Return) ||
			    UI.input.select.Down())
			{
				finishing = true;
				UI.StopTutorial("start");
				UI.StopTutorial("start2");
				// behold what I do to imply it's still your fault for messing up
				if (selectedCreature.monsterType.Label1() == "valkyrie")
				{
					UI.GiveTutorial("notknight", "OK, Valkyrie is a good choice too.");
					UI.SkipTutorial("notknight2");
				}
				else if (selectedCreature.monsterType.Label1().StartsWith("hunt"))
				{
					UI.GiveTutorialInventory("hunter",
					                         "Oooh, a hunter. Fire your arrows",
					                         UI.input.attack,
					                         "Fight");
					UI.SkipTutorial("notknight");
					UI.SkipTutorial("notknight2");
				}
				else if (selectedCreature.monsterType.Label1() != "knight")
				{
					UI.GiveTutorial("notknight", "OK, pay no attention to me. I'm just some dead guy poking his head in.");
					UI.GiveTutorial("notknight2", "Actually, I'm just a head. A dead head. Ignore me.");
				}
				else
				{
					UI.SkipTutorial("notknight");
					UI.SkipTutorial("notknight2");
				}
				StartCoroutine(TakePlayerToGame());
				return true;
			}
		}
		else
		{
			// Progress bar
			GUI.Label(area, string.Empty, startButtonStyle);
			Rect progressRect = area;
			// Scales the filled part of the bar, e.g. a 200-pixel area at progress 0.4 draws an
			// 80-pixel bar.
			progressRect.width *= Dungeon.GenerationProgress();
			GUI.Button(progressRect, "Generating...", "ProgressBar");
		}
		return false;
	}

	public virtual void OnGUI() {
		// Once the start sequence has begun or finished, nothing is drawn, so the selection UI
		// vanishes at the moment of the press.
		if (finishing) return;
		if (finished) return;
		if (finishing && Event.current.type == EventType.Repaint)
			finished = true;
		UI.StartGUI();
		UI.input.BeginFocusRing();
		if (selectorType == SelectorType.Advanced)
		{
			Rect progressOrStartRectScreen = UI.AdjustScreenNegatives(progressOrStartRect);
			if (editingStats)
			{
				// While points remain unspent, the start area shows the count instead of an OK
				// button, so the editor can only be closed once the budget is used up.
				if (editingStatsFree > 0)
					GUI.Label(progressOrStartRectScreen, editingStatsFree + " points");
				else if (GUI.Button(progressOrStartRectScreen, "OK"))
					editingStats = null;
			}
			else
			{
				// Returning right after a press skips the popup and the focus ring's end for this
				// event.
				if (StartButton(progressOrStartRectScreen, "Start"))
					return;
			}
			UI.DoPopup(AdvancedGUI, string.Empty, UI.mobile ? advancedRectMobile : advancedRect,
			           UI.mobile ? MenuAlign.Right : MenuAlign.Left);
		}
		else // basic
		{
			BasicGUI();
		}
		UI.input.EndFocusRing();
	}

	// returns true if done editing
	public virtual bool DoStatsEdit()
	{
		// calculate number of free points
		int sum = 0;
		int maxsum = 0;
		// Only the first six stats take part in the budget.
		for (int a = 0; a < 6; a++)
		{
			sum += (int)editingStats.stats[a].valueBase;
			maxsum += (int)editingStats.stats[a].valueMax;
		}
		// The free count can go negative when base values add up to more than 75; the edit mode
		// disables increments only at exactly zero. E.g. a sum of 70 leaves 5 free.
		editingStatsFree = 75 - sum;
		GUILayout.BeginHorizontal();
		UI.DoStatsText(editingStatsFree == 0 ? StatTextMode.EditNoInc : StatTextMode.Edit, editingStats.stats,
		               "Label", UI.labelCenterStyle, UI.labelRightStyle,
		               UI.screenHeight < 535 ? -8 : 0);
		GUILayout.EndHorizontal();
		GUILayout.Label(editingStatsFree == 0 ?
			"All 75 points used" :
			Util.PluralNumber(editingStatsFree, "point") + " free",
		                UI.labelCenterStyle);
		return editingStatsFree == 0;

	}
	
	public virtual void DoBasicStatsEdit()
	{
		// GUI.enabled follows completion, so GUI controls drawn after it, such as OK, are disabled
		// until all points are spent; the back input is read directly and still closes the editor.
		GUI.enabled = DoStatsEdit();
		if (UI.input.Button("OK") || UI.input.back.Down())
			editingStats = null;
	}

	public virtual void AdvancedGUI()
	{
		GUILayout.FlexibleSpace();
		if (editingStats)
			DoStatsEdit();
		else
		{
			GUILayout.BeginHorizontal();
			if (UI.mobile)
			{
				// On mobile the name button opens the system keyboard, and the name is copied from
				// it each frame and cut to the maximum length.
				if (GUILayout.Button(playerName, "StartRoomName"))
					mobileKeyboard = TouchScreenKeyboard.Open(playerName, TouchScreenKeyboardType.NamePhonePad);
				if (mobileKeyboard != null)
				{
					playerName = mobileKeyboard.text;
					if (playerName.Length > UI.maxNameLength)
						playerName = playerName.Substring(0, UI.maxNameLength);
				}
			}
			else if (playerName.IndexOf("\n") >= 0)
			{
				playerName = playerName.Replace("\n", string.Empty);
				GUI.FocusControl("NotPlayerName");
			}
			GUIContent alignmentGUIContent = UI.AlignmentGUIContent(selectedCreature == null ?
			                                                  Alignment.Neutral : selectedCreature.monsterType.alignments[playerAlignmentNumber]);
			GUI.SetNextControlName("NotPlayerName");
			if (GUILayout.Button(alignmentGUIContent, "AlignmentButton") && selectedCreature)
				SetAlignment((playerAlignmentNumber + 1) % selectedCreature.monsterType.alignments.Length);
			GUILayout.EndHorizontal();

			classFlick.Begin();
			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical();
			GUILayout.Space(8);
			GUILayout.BeginHorizontal();
			GUILayout.Space(8);
			int ochosenIndex = -1;
			bool chosenDone = false;
			Rect chosenRect = new Rect();
			// The selected and unselected styles are built twice: the first copy draws the tile
			// background and the second, with no background, draws the icon on top.
			GUIStyle selStyle = new GUIStyle("ClassChoiceSelected");
			GUIStyle selStyle2 = new GUIStyle(selStyle);
			selStyle2.normal.background = null;
			GUIStyle unselStyle = new GUIStyle("ClassChoice");
			GUIStyle unselStyle2 = new GUIStyle(unselStyle);
			unselStyle2.normal.background = null;
			unselStyle2.hover.background = null;
			// Adding the class count before the modulo keeps a step left from index 0
			// non-negative: with 8 classes, (0 - 1 + 8) % 8 = 7.
			selectedClass = ((selectedClass
			                  + UI.input.GetAxisHStepped()
			                  + Dungeon.instance.classes.Length) % Dungeon.instance.classes.Length);
			for (int i = 0; i < Dungeon.instance.classes.Length; i++)
			{
				bool sel = selectedClass == i;
				GUI.color = UI.instance.popupColor * new Color(0.8f, 0.8f, 0.8f, 0.8f);
				GUILayout.Label(string.Empty, sel ? selStyle : unselStyle);
				GUI.color = Color.white;
				Rect rectApprox = GUILayoutUtility.GetLastRect();
				if (GUI.Button(rectApprox, Dungeon.instance.classes[i].icon, sel ? selStyle2 : unselStyle2))
				{
					chosenDone = true;
					if (!sel) 
						ochosenIndex = i;
					// Widens the clicked tile by 100 pixels on each side before scrolling, so its
					// neighbours become visible too.
					Rect r = rectApprox;
					r.xMin -= 100;
					r.xMax += 100;
					classFlick.MakeVisible(r);
				}
				if (sel)
					chosenRect = rectApprox;
				// On screens at least 535 pixels tall the grid breaks into two rows after the
				// first half of the classes; shorter screens keep one row.
				if (!(UI.screenHeight < 535) &&
					i == Dungeon.instance.classes.Length / 2 - 1)
				{
					GUILayout.Space(8);
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
					GUILayout.Space(8);
				}
			}
			// The selected tile is drawn again after the loop so its highlight lies on top of the
			// neighbouring tiles.
			GUI.color = UI.instance.popupColor;
			GUI.Label(chosenRect, string.Empty, selStyle);
			GUI.color = Color.white;
			GUI.Label(chosenRect, Dungeon.instance.classes[selectedClass].icon, selStyle2);
			// A new class is applied only after the whole grid has been laid out, so the loop
			// works with one selection value; clicking the already selected class only rerolls its
			// details.
			if (ochosenIndex >= 0)
			{
				selectedClass = ochosenIndex;
				CreateSelectedCreature();
			}
			if (chosenDone)
				GenerateDetails(room.rnd);
			GUILayout.Space(8);
			GUILayout.EndHorizontal();
			GUILayout.Space(8);
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			classFlick.End();
			
			GUILayout.Label(classMT[selectedClass].description, UI.labelSmallWrapStyle);
			GUI.color = UI.instance.popupColor;
			Color frameColor = GUI.color;
			frameColor.a = 0.7f;
			GUI.color = frameColor;
			GUILayout.BeginHorizontal(UI.instance.statsFrameStyle);
			
			GUI.color = Color.white;
			GUILayout.FlexibleSpace();
			// Without a preview, seven empty stats are allocated but only the first six are filled
			// with StatType.None placeholders.
			Stat[] stats = selectedCreature ? selectedCreature.stats : new Stat [7];
			if (!selectedCreature)
			{
				for (int a = 0; a < 6; a++)
					stats[a] = new Stat(StatType.None);
			}
			UI.DoStatsText(StatTextMode.WithShortNames,
			               stats, "Label", UI.labelCenterStyle, UI.labelRightStyle,
			               UI.screenHeight < 535 ? -8 : 0);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			if (GUI.Button(GUILayoutUtility.GetLastRect(), string.Empty, "label")) // have to use an invisible button because it's in a popup
				editingStats = selectedCreature;
		}
		GUILayout.FlexibleSpace();
	}

	public virtual void BasicGUI()
	{
		if (creatures == null)
			return;
		
		// On mobile, controls are disabled while the stats editor is open; on desktop they stay
		// enabled.
		GUI.enabled = 
			((!editingStats) ||
			 !UI.mobile);
		
		int cursel = UI.input.GetAxisHStepped();
		int vert = UI.input.GetAxisVStepped();
		// With an always-on focus ring and nothing selected, a step right is simulated so the
		// first creature gets picked.
		if (UI.input.focusMode == FocusMode.AlwaysOn && !selectedCreature)
			cursel = 1;
		// OnGUI runs for several events per frame; stepped input counts only during Repaint, so
		// one key press moves the selection once.
		if (Event.current.type != EventType.Repaint)
		{
			cursel = 0;
			vert = 0;
		}
		
		if (selectedCreature)
		{
			// white selected label
			GUI.color = new Color(1, 1, 1, 1);
			// place the label and buttons
			Transform creatureTransform = selectedCreature.transform;
			Vector3 namepos = UI.mainCamera.WorldToScreenPoint(creatureTransform.position + nameOffset);
			// Screen coordinates grow upward and GUI coordinates downward, hence the flip before
			// converting to GUI space.
			namepos.y = Screen.height - namepos.y; // stupid flipped GUI again
			namepos = GUIUtility.ScreenToGUIPoint(namepos);

			GUI.Label (new Rect (namepos.x, namepos.y, 1, 1),
				Util.CapitalizeWords(selectedCreature.monsterType.Label1()), labelStyle);

			if (selected)
			{
				// The name area fades in as the creature steps forward: forwardness 0.5 gives
				// alpha 0 and 1 gives alpha 1.
				GUI.color = new Color(1, 1, 1, selectedCreature.startRoomForwardness * 2 - 1);
				// Keeps the name area on screen: it is centred on the creature and then pushed
				// back inside the left or right edge.
				float nameareax = namepos.x - nameAreaWidth / 2;
				if (nameareax < 0) nameareax = 0;
				if (nameareax + nameAreaWidth > UI.screenWidth)
					nameareax = UI.screenWidth - nameAreaWidth;
				GUILayout.BeginArea(new Rect (nameareax, namepos.y - nameAreaHeight,
					nameAreaWidth, nameAreaHeight));
				playerName = UI.input.TextField(playerName, UI.maxNameLength, "StartRoomName");
				if (playerName.IndexOf("\n") >= 0)
				{
					playerName = playerName.Replace("\n", string.Empty);
					GUI.FocusControl("NotPlayerName");
				}

				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				Alignment playerAlignment = selectedCreature.monsterType.alignments[playerAlignmentNumber];
				GUI.SetNextControlName("NotPlayerName");
				if (GUILayout.Button(UI.AlignmentGUIContent(playerAlignment), "AlignmentButtonBasic"))
				{
					SetAlignment((playerAlignmentNumber + 1) % selectedCreature.monsterType.alignments.Length);
				}
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();

				GUILayout.EndArea();

				// stats info
				float statsAddRectX =
					Array.IndexOf(creatures, selectedCreature) < creatures.Length / 2 ?
					0 : statsRightRectOffset;
				Rect statsRectAnywhere = UI.mobile ? statsRectMobile : statsRect;
				// p1 projects the top-left corner and p2 the bottom-right corner; after the y flip
				// they form the GUI rectangle.
				Vector3 p1 = UI.mainCamera.WorldToScreenPoint
					(transform.TransformPoint(new Vector3(
						statsRectAnywhere.xMin + statsAddRectX, statsRectAnywhere.yMax, 0)));
				Vector3 p2 = UI.mainCamera.WorldToScreenPoint
					(transform.TransformPoint(new Vector3(
						statsRectAnywhere.xMax + statsAddRectX, statsRectAnywhere.yMin, 0)));
				p1.y = Screen.height - p1.y; // stupid flipped GUI again
				p2.y = Screen.height - p2.y;
				p1 = GUIUtility.ScreenToGUIPoint(p1);
				p2 = GUIUtility.ScreenToGUIPoint(p2);
				Rect statsRectScreenY = Rect.MinMaxRect(p1.x, p1.y, p2.x, p2.y);
				if (editingStats)
				{
					// While editing, the rectangle grows by amounts that depend on the side, and
					// its top moves to 0 so the popup can extend to the top of the screen.
					statsRectScreenY.xMin -= statsAddRectX == 0 ? 30 : 80;
					statsRectScreenY.xMax += statsAddRectX == 0 ? 100 : 50;
					statsRectScreenY.yMin = 0;
					// GUI is enabled around the popup so its own controls work, then disabled
					// again for the rest of this pass.
					GUI.enabled = true;
					UI.DoPopup(DoBasicStatsEdit, string.Empty, statsRectScreenY, MenuAlign.Bottom);
					GUI.enabled = false;
				}
				else
				{
					GUILayout.BeginArea(statsRectScreenY);
					GUILayout.FlexibleSpace();
					GUILayout.BeginHorizontal();
					GUILayout.FlexibleSpace();
					if (UI.mobile)
						statsLeftStyle = new GUIStyle("StartRoomStatsMobile");
					else
					{
						statsLeftStyle = new GUIStyle("StartRoomStats");
						// Desktop stats text uses the skin font, with its size scaled down below
						// statsNeedWidth; mobile uses its own style as is.
						statsLeftStyle.fontSize = Mathf.RoundToInt(UI.screenWidth >= statsNeedWidth ? statsFontSize : statsFontSize * UI.screenWidth / statsNeedWidth);
						statsLeftStyle.font = GUI.skin.font;
					}
					statsCenterStyle = new GUIStyle(statsLeftStyle);
					statsRightStyle = new GUIStyle(statsLeftStyle);
					statsLeftStyle.alignment = TextAnchor.MiddleLeft;
					statsCenterStyle.alignment = TextAnchor.MiddleCenter;
					statsRightStyle.alignment = TextAnchor.MiddleRight;
					UI.DoStatsText(StatTextMode.WithoutShortNames,
							selectedCreature.stats, statsLeftStyle, statsCenterStyle, statsRightStyle, 0);
					GUILayout.FlexibleSpace();
					GUILayout.EndHorizontal();
					// An invisible button over the stats, or a downward step, opens the editor for
					// the selected creature.
					if (GUI.Button(GUILayoutUtility.GetLastRect(), string.Empty, "StartRoomStatsOverButton") ||
					    vert < 0)
					    	editingStats = selectedCreature;
					GUILayout.FlexibleSpace();
					GUILayout.EndArea();
				}
			}
		}

		if (!editingStats)
		{
			// The start button needs a confirmed selection and a non-empty name.
			if (selected && playerName != string.Empty && selectedCreature != null)
			{
				Rect startButtonRect = new Rect(
					UI.screenWidth / 2 - startButtonWidth / 2,
					UI.screenHeight - startButtonY,
					startButtonWidth, 40);

				if (StartButton(startButtonRect, "Enter"))
					return;
			}
			
			// A click first clears the selection; the code below sets it again if the click landed
			// on a creature.
			if (Event.current.type == EventType.MouseDown)
				selected = false;
			
			Ray ray = UI.mainCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit ();

			Creature over = null;
			// Keyboard path: a horizontal step moves through the previews with wrap-around, and a
			// positive vertical step keeps the current index and thereby confirms the previewed
			// creature.
			if (cursel != 0 || vert > 0)
			{
				selected = false;
				if (selectedCreature)
				{
					int index = Array.IndexOf(creatures, selectedCreature);
					index = (index + cursel + creatures.Length) % creatures.Length;
					over = creatures[index];
				}
				else if (cursel < 0) over = creatures[creatures.Length - 1];
				else over = creatures[0];
			}
			else
			{
				// Mouse path: a thin sphere cast is used, and the first hit belonging to one of
				// the class previews wins, so pets and other creatures are ignored.
				RaycastHit[] hits = Physics.SphereCastAll(ray, 0.1f, 100, Layers.AllCreatures);
				
				foreach (RaycastHit h in hits)
				{
					over = Util.GetComponentInParent(h.collider, typeof(Creature)) as Creature;
					if (Array.IndexOf(creatures, over) >= 0)
					{
						break;
					}
					over = null;
				}
			}
			
			// while the mouse is down the selected creature does not change
			if (selected)
			{
			}
			else if (over && over != selectedCreature)
			{
				if (selectedCreature)
				{
					selectedCreature.SetStartRoomSelected(false);
					if (selectedPet) selectedPet.SetStartRoomSelected(false);
				}
				selectedCreature = over;
				// Keeps the pet paired with the creature: creatures 2k and 2k+1 map to pets[k].
				selectedPet = pets[Array.IndexOf(creatures, selectedCreature) / 2];
			}
			
			// Confirmation happens on a mouse click or a keyboard step; it either clears the
			// choice when nothing is under the cursor or marks the creature and pet selected and
			// rerolls the details.
			if (Event.current.type == EventType.MouseDown || cursel != 0 || vert > 0)
			{
				selected = over != null;
				if (!selected && selectedCreature)
				{
					selectedCreature.SetStartRoomSelected(false);
					if (selectedPet) selectedPet.SetStartRoomSelected(false);
					selectedCreature = null;
					selectedPet = null;
				}
				else if (selectedCreature)
				{
					// Choosing the knight closes both class hints; choosing any other class after
					// the first hint was confirmed brings up the stronger warning.
					if (selectedCreature.monsterType.Label1() == "knight")
					{
						UI.ConfirmTutorial("start");
						UI.ConfirmTutorial("start2");
					}
					else if (UI.IsTutorialConfirmed("start"))
						UI.GiveTutorial("start2", "I really mean it. This game is hard. Try the knight.");
					
					selectedCreature.SetStartRoomSelected(true);
					if (selectedPet) selectedPet.SetStartRoomSelected(true);

					GenerateDetails(room.rnd);
				}
			}
		}
	}
	
	public virtual void DestroyCreatures()
	{
		// The pets array is half as long, hence the creatures.Length / 2 bound; null slots from
		// types that were not found are skipped.
		for (int a = 0; a < creatures.Length; a++)
			if (creatures[a])
				Destroy(creatures[a].gameObject);
		for (int a = 0; a < creatures.Length / 2; a++)
			if (pets[a])
				Destroy(pets[a].gameObject);
	}

	public virtual IEnumerator TakePlayerToGame()
	{
		SmoothMover sm = null;
		float sp = 0;
		Creature pet = null;
		// The real player cannot be placed until the dungeon exists, so everything below waits for
		// generation to complete.
		yield return Dungeon.instance.WaitUntilGenerated();
		
		string characterName = playerName;
		MonsterType monsterType = null;
		MonsterType petType = null;
		Alignment alignment = new Alignment ();
		// No preview is selected only on the semicolon shortcut, so the knight and the little dog
		// serve as defaults for whatever the string does not override.
		if (!selectedCreature)
		{
			// pathetic fallback from "-custom;knight"
			monsterType = Dungeon.MonsterTypeNamed("knight");
			petType = Dungeon.MonsterTypeNamed("little dog");
			bool alignmentSet = false;
			// pathetic exploit as you now type the string as the name
			// [name];[(level <number>; )][class][alignment] (exact case required)
			int comma = playerName.IndexOf(";"[0]);
			if (comma > 0)
			{
				// Everything before the semicolon becomes the character name, and leading spaces
				// after it are skipped.
				characterName = playerName.Substring(0, comma);
				int a = comma + 1;
				while (playerName[a] == " "[0])
					a++;
				// The level prefix is read only in debug mode. E.g. in "level 5 knight", aa points
				// at '5', a skips to 'k', and the substring from aa with length a - aa - 1 gives
				// "5".
				if (Player.InDebugMode() &&
				    string.Compare(playerName, a, "level ", 0, 6) == 0)
				{
					int aa = a + 6;
					a = aa + 1;
					while (playerName[a] == " "[0])
						a++;
					playerLevel = int.Parse(playerName.Substring(aa, a - aa - 1));
				}
				// Alignment names are compared ignoring case at the current position, and a match
				// advances the cursor past the word.
				for (int i = 0; i < UI.alignmentName.Length; i++)
				{
					if (string.Compare(playerName, a, UI.alignmentName[i], 0,
					                   UI.alignmentName[i].Length, true) == 0)
					{
						alignment = (Alignment) i;
						alignmentSet = true;
						a += UI.alignmentName[i].Length;
					}
				}
				while (playerName[a] == " "[0])
					a++;
				// Class names are then compared the same way, ignoring case, and a match replaces
				// the default knight.
				for (int i = 0; i < Dungeon.instance.classes.Length; i++)
				{
					if (string.Compare(playerName, a, Dungeon.instance.classes[i].monsterType, 0,
					                       Dungeon.instance.classes[i].monsterType.Length, true) == 0)
					{
						monsterType = Dungeon.MonsterTypeNamed(Dungeon.instance.classes[i].monsterType);
						a += Dungeon.instance.classes[i].monsterType.Length;
					}
				}
			}
			if (Array.IndexOf(monsterType.alignments, alignment) < 0)
				alignmentSet = false; // for instance, paladin can't be chaotic
			// A missing or disallowed alignment is replaced by a random one from the class's list,
			// using UnityEngine.Random rather than the room stream.
			if (!alignmentSet)
				alignment = monsterType.alignments[Random.Range(0, monsterType.alignments.Length)];
		}
		else
		{
			monsterType = selectedCreature.monsterType;
			if (selectedPet)
				petType = selectedPet.monsterType;
			// Uses the index the player cycled to, so it must match the selected class's
			// alignments array.
			alignment = selectedCreature.monsterType.alignments[playerAlignmentNumber];
			
			if (!UI.mobile)
			{
				// Camera focuses at dungeon level 1
				sm = UI.mainCamera.GetComponent(typeof(SmoothMover)) as SmoothMover;
				// The camera's smoothing value is saved and shortened for the descent; it is
				// restored at the end of the coroutine.
				sp = sm.smoothPosition;
				sm.smoothPosition = dimTime / 2;
				
				if (creatures != null)
				{
					for (int a = 0; a < creatures.Length; a++)
						if (creatures[a] && creatures[a] != selectedCreature)
							creatures[a].StartRoomWalkAway();
					
					for (int a = 0; a < creatures.Length / 2; a++)
						if (pets[a] && pets[a] != selectedPet)
							pets[a].StartRoomWalkAway();
				}
				
				selectedCreature.StartRoomGoDownStairs();
				if (selectedPet) selectedPet.StartRoomPetGoDownStairs();
				
				// d falls by deltaTime / dimTime per frame, so each half of the fade lasts dimTime
				// / 2 seconds (0.25 s with the default 0.5).
				float d = 1;
				for (; d > 0.5f; d -= Time.deltaTime / dimTime)
				{
					foreach (Light li in dimLights)
						li.SendMessage("Dim", d);
					yield return null;
				}
				
				// The camera starts moving only once the lights are half dimmed, and the fade then
				// finishes to 0.
				sm.MoveTo(transform.position + new Vector3(2, -6.2f, 0.3f));
				
				for (; d > 0; d -= Time.deltaTime / dimTime)
				{
					foreach (Light li in dimLights)
						li.SendMessage("Dim", d);
					yield return null;
				}
			}
		}

		// Spawns the player one vertical room spacing plus 4 above the room, at the dungeon's
		// creature depth.
		Vector3 pos = transform.position + new Vector3(2, 1 * Dungeon.instance.spacing.y + 4, Dungeon.instance.creatureZ);
		Player.creature = Dungeon.instance.GenerateCreature(pos, monsterType,
		                                                         new RandomStream(room.rnd.Next()), true, false, true);
		if (selectedCreature)
		{
			// Copies the rolled or edited first six stats as both the base and the best values, so
			// the player starts with exactly what the preview showed.
			for (int a = 0; a < 6; a++)
			{
				Player.creature.stats[a].valueBase = selectedCreature.stats[a].valueBase;
				Player.creature.stats[a].valueBest = selectedCreature.stats[a].valueBase;
			}
		}

		Player.creature.characterName = characterName;
		Player.creature.alignment = alignment;
		Player.creature.ForceClimbing();

		// The pet spawns at a fixed offset from the player.
		pos += Creature.petStartOffset;
		if (petType != null)
		{
			pet = Dungeon.instance.GenerateCreature(pos, petType, new RandomStream(room.rnd.Next()), false, true, true);
			if (selectedPet)
			{
				// well, properly, but a subset of it
				pet.CopyRandomizationsFrom(selectedPet);
				for (int a = 0; a < 6; a++)
				{
					pet.stats[a].valueBase = selectedPet.stats[a].valueBase;
					pet.stats[a].valueBest = selectedPet.stats[a].valueBase;
				}
			}
			// Cats and dogs get the UI's default names; other pet races keep their generated name.
			if (petType.race == Race.Canine)
				pet.characterName = UI.defaultDogName;
			else if (petType.race == Race.Feline)
				pet.characterName = UI.defaultCatName;
			// Unlike the preview, the in-game pet is made tame with the normal setter and is set
			// awake, alert and not peaceful.
			pet.alert.Set(true);
			pet.sleep.Set(false);
			pet.peace.Set(false);
			pet.tame.Set(true);
		}

		if (selectedCreature)
		{
			// Without the class array (the advanced setup), only the single preview pair needs
			// destroying.
			if (creatures != null)
				DestroyCreatures();
			else
			{
				Destroy(selectedCreature.gameObject);
				if (selectedPet) Destroy(selectedPet.gameObject);
			}
		}

		// Setting finished stops OnGUI and the camera following in Update.
		finished = true;
		if (UI.mode == UIMode.Generating)
			StartCoroutine(UI.instance.EndMode());

		yield return null; // let Start events run

		// slow pet's start time
		if (pet) pet.time -= 1.0f;
		if (sm)
		{
			yield return new WaitForSeconds(0.5f);
			// Restores the saved smoothing half a second later; on mobile sm is null and this step
			// is skipped.
			sm.smoothPosition = sp;
		}
	}

	public virtual void Update()
	{
		// little hack to keep player creature at level
		if (Player.creature &&
		    !Player.gameOver &&
		    Player.creature.currentRoom == room)
		{
			// quit player when they go up a tiny step
			if (Player.creature.transform.position.y > quitPlayerY)
			{
				Player.creature.transform.position =
					Player.creature.transform.position =
						new Vector3(Player.creature.transform.position.x,
						            quitPlayerY,
						            Player.creature.transform.position.z);
				Player.DoEndDialog();
			}
		}
		// Until the start sequence begins, the camera is snapped each frame to the room position
		// plus the offset for the current selector.
		if (!finished && !finishing)
		{
			if (!smoother)
				smoother = UI.mainCamera.GetComponent(typeof(SmoothMover)) as SmoothMover;
			Vector3 point = transform.position +
				(selectorType == SelectorType.Advanced ? cameraPositionForAdvanced : cameraPositionForBasic);
			smoother.MoveDirectlyTo(point);
		}
	}
	
	
	public virtual void Main ()
	{
		
	}
}

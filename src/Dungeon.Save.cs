using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

// Saved games: at most three, each a TextTree kept in PlayerPrefs ("SavedGame<id>", the ids listed in "SavedGames").
// The tree's root "WazHack" begins with the header a GameInfo is read from (the first 10 lines); the dungeon itself is
// not saved but generated again from the seed, and the saved state of every room, creature and item laid over it.
public partial class Dungeon {

	public const int saveVersion = 216;
	public const int maxSavedGames = 3;

	[NonSerialized] static int gameToLoad = -1;
	[NonSerialized] static string stringToLoad;
	[NonSerialized] static string lastGameSaveData;
	[NonSerialized] static List<Interactive> serializedComponents = new List<Interactive>();
	[NonSerialized] int gameId = -1; // this game's save slot, once saved
	[NonSerialized] bool insured; // the game is kept saved as it goes, until it ends

	static string SaveKey(int id) {
		return "SavedGame" + id;
	}

	static List<int> SavedGameIds() {
		var ids = new List<int>();
		foreach (string s in PlayerPrefs.GetString("SavedGames").Split(','))
			if (s.Length > 0) ids.Add(int.Parse(s));
		return ids;
	}

	static void SetSavedGameIds(List<int> ids) {
		var s = new string[ids.Count];
		for (int i = 0; i < s.Length; i++) s[i] = ids[i].ToString();
		PlayerPrefs.SetString("SavedGames", string.Join(",", s));
		PlayerPrefs.Save();
	}

	// The saved games, the latest first
	public static GameInfo[] SavedGames() {
		var games = new List<GameInfo>();
		foreach (int id in SavedGameIds()) {
			TextTree t = TextTree.ReadHeader(new StringReader(PlayerPrefs.GetString(SaveKey(id)))).Subtree("WazHack");
			var g = new GameInfo();
			g.id = id;
			g.version = t.GetInt("version");
			g.seed = t.GetInt("seed");
			g.gameMode = (GameMode)t.GetInt("gameMode");
			g.build = TextTree.UnescapeString(t.GetString("build", ""));
			g.name = TextTree.UnescapeString(t.GetString("name", ""));
			g.info = TextTree.UnescapeString(t.GetString("info", ""));
			g.timeStamp = t.GetBoolean("timeStamp") ? t.GetDateTime("timeStamp") : DateTime.MinValue;
			g.time = t.GetFloat("time");
			g.depth = t.GetInt("depth");
			games.Add(g);
		}
		games.Sort((a, b) => b.timeStamp.CompareTo(a.timeStamp));
		return games.ToArray();
	}

	public static void SetGameToLoad(int id) {
		gameToLoad = id;
		stringToLoad = null;
	}

	// A game given as save text (downloaded); it gets a slot of its own when saved
	public static void SetStringToLoad(string text) {
		stringToLoad = text;
		gameToLoad = -1;
	}

	public static void ClearGameToLoad() {
		gameToLoad = -1;
		stringToLoad = null;
	}

	public static void DeleteSavedGame(int id) {
		List<int> ids = SavedGameIds();
		ids.Remove(id);
		PlayerPrefs.DeleteKey(SaveKey(id));
		SetSavedGameIds(ids);
		if (gameToLoad == id) gameToLoad = -1;
	}

	// The text of the game last saved or loaded (a save that failed to load can still be sent)
	public static string LastGameSaveData() {
		return lastGameSaveData;
	}

	public static void AddSerializedComponent(Interactive c) {
		serializedComponents.Add(c);
	}

	public virtual void Save() {
		if (!Player.creature) return; // no game before there is a character
		List<int> ids = SavedGameIds();
		if (gameId < 0) {
			gameId = 1;
			while (ids.Contains(gameId)) gameId++;
		}
		if (!ids.Contains(gameId)) {
			ids.Add(gameId);
			SetSavedGameIds(ids);
		}
		string text = CurrentGameSaveData();
		PlayerPrefs.SetString(SaveKey(gameId), text);
		PlayerPrefs.Save();
		lastGameSaveData = text;
		gameToLoad = gameId;
	}

	// The game is over: its save goes
	public virtual void DeleteSave() {
		insured = false;
		if (gameId >= 0) DeleteSavedGame(gameId);
		gameId = -1;
	}

	// The next level load starts this dungeon again, with a new character
	public virtual void RestartGame() {
		DeleteSave();
		loadGameSeed = seed;
		reloadingGame = true;
	}

	public virtual void StartInsurance() {
		insured = true;
		StartSaveSoonForInsurance();
	}

	public virtual void StartSaveSoonForInsurance() {
		StartCoroutine(SaveSoonForInsurance());
	}

	// Saves when the player is next free, unless the game has ended meanwhile
	public virtual IEnumerator SaveSoonForInsurance() {
		yield return new WaitForSeconds(1);
		while (UI.mode != UIMode.None)
			yield return null;
		if (insured && Player.creature && Player.creature.IsAlive()) Save();
	}

	public virtual string CurrentGameSaveData() {
		var root = new TextTree("WazHack");
		Creature pc = Player.creature;
		int depth = pc.CurrentRoom().depth;
		root.Add("version", saveVersion);
		root.Add("seed", seed);
		root.Add("gameMode", (int)gameMode);
		root.Add("build", TextTree.EscapeString(UI.instance.buildVersion.text.Trim()));
		root.Add("name", TextTree.EscapeString(pc.characterName));
		root.Add("info", TextTree.EscapeString("level " + pc.xpLevel + " " + Player.originalCreature.monsterType.Label1() + ", " + ((depth / 3 + 1) * 100) + " feet"));
		root.Add("timeStamp", DateTime.Now);
		root.Add("time", (float)pc.time);
		root.Add("depth", depth);
		// end of the header
		root.Add("lastPickupCounter", lastPickupCounter);
		TextTree branches = root.Add("branchesRuled");
		for (int b = 0; b < 7; b++) {
			BranchInfo bi = BranchInfoFor((Branch)b);
			if (bi != null) branches.Add(b.ToString(), bi.ruledByPlayer);
		}
		TextTree types = root.Add("monsterTypes");
		foreach (MonsterType mt in monsterTypes)
			if (mt.kills != 0 || mt.countGenerated != 0) mt.SerializeTo(types.Add(mt.index.ToString()));
		types = root.Add("itemTypes");
		foreach (ItemType it in itemTypes)
			if (it.identified || it.numberMade != 0 || !string.IsNullOrEmpty(it.knowledge)) it.SerializeTo(types.Add(it.index.ToString()));
		TextTree rt = root.Add("rooms");
		foreach (Room r in rooms) r.SerializeTo(rt.Add(r.index.ToString()));
		Creature.SerializeAllTo(root.Add("creatures"));
		Item.SerializeAllTo(root.Add("items"));
		Player.SerializeTo(root.Add("player"));
		TextTree ct = root.Add("components");
		for (int i = 0; i < serializedComponents.Count; i++)
			if (serializedComponents[i]) serializedComponents[i].SerializeTo(ct.Add(i.ToString()));
		PlayerInfo.SerializeTo(root.Add("playerInfo"));
		Minimap.SerializeTo(root.Add("minimap"));
		UI.instance.SerializeTo(root.Add("ui"));
		return root.ToString();
	}

	// Generates the saved game's dungeon and lays its state over it
	IEnumerator LoadGame() {
		UI.mode = UIMode.Loading;
		string text = stringToLoad ?? PlayerPrefs.GetString(SaveKey(gameToLoad));
		gameId = stringToLoad != null ? -1 : gameToLoad;
		stringToLoad = null;
		lastGameSaveData = text;
		TextTree read = TextTree.Read(text);
		TextTree t = read != null ? read.Subtree("WazHack") : null;
		if (t == null || t.GetInt("version") != saveVersion) {
			loadingGame = false;
			UI.FatalError("That saved game cannot be read.");
			yield break;
		}
		seed = t.GetInt("seed");
		gameMode = (GameMode)t.GetInt("gameMode");
		lastLoadedUserID = TextTree.UnescapeString(t.GetString("user", "")); // added to games sent by UI.ExtraSaveData
		// before generation, which has thrones of ruled branches taken away
		TextTree branches = t.Subtree("branchesRuled");
		for (int b = 0; b < 7; b++) {
			BranchInfo bi = BranchInfoFor((Branch)b);
			if (bi != null) bi.ruledByPlayer = branches.GetBoolean(b.ToString());
		}
		yield return StartCoroutine(Generate());
		string error = null;
		try {
			Deserialize(t);
		} catch (Exception e) {
			Debug.LogError(e);
			error = e.Message;
		}
		loadingGame = false;
		if (error != null)
			UI.FatalError("The saved game failed to load: " + error);
		else
			StartCoroutine(UI.instance.EndMode());
	}

	void Deserialize(TextTree t) {
		lastPickupCounter = t.GetInt("lastPickupCounter");
		TextTree types = t.Subtree("monsterTypes");
		if (types.HasSubtree())
			foreach (var kv in types) monsterTypes[int.Parse(kv.Key)].Deserialize(kv.Value);
		types = t.Subtree("itemTypes");
		if (types.HasSubtree())
			foreach (var kv in types) itemTypes[int.Parse(kv.Key)].Deserialize(kv.Value);
		TextTree rt = t.Subtree("rooms");
		foreach (Room r in rooms) r.DeserializeEarly(rt.Subtree(r.index.ToString()));
		Creature.DeserializeAllEarly(t.Subtree("creatures"));
		Item.DeserializeAll(t.Subtree("items"));
		Player.DeserializeEarlyFrom(t.Subtree("player"));
		Creature.DeserializeAllLate(t.Subtree("creatures"));
		foreach (Room r in rooms) r.DeserializeLate(rt.Subtree(r.index.ToString()));
		TextTree ct = t.Subtree("components");
		for (int i = 0; i < serializedComponents.Count; i++)
			if (serializedComponents[i] && ct.Subtree(i.ToString()) != null) serializedComponents[i].Deserialize(ct.Subtree(i.ToString()));
		PlayerInfo.DeserializeFrom(t.Subtree("playerInfo"));
		if (t.Subtree("minimap").HasSubtree()) Minimap.Deserialize(t.Subtree("minimap"));
		UI.instance.Deserialize(t.Subtree("ui"));
		Player.DeserializeLateFrom(t.Subtree("player"));
	}

	public static Creature SavedCreature(int i) {
		return Creature.FindIndex(i);
	}

	public static Item SavedItem(int i) {
		return Item.FindIndex(i);
	}
}

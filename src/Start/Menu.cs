// For S2 (level 2's builder): call `UI ui = Scenes.Shared();` to create the objects every level holds (the main camera
// tagged "MainCamera" with SmoothMover and CameraVisualControls, the UI object "GUI" with its skin, styles and art, Sound
// with its clips) and the layer collision matrix; then set ui.tombstone and ui.tombstoneMobile (both are read; the same
// object may serve) to your "Tombstone". Music clips in level 3: Scenes.music (for Player.musicIntensities).
// `Scenes.Fill(gameObject)` does what Unity's serializer does for a scene object or prefab built in code: every null
// serialized field of its components (and their children's) that Unity never leaves null (arrays, lists, strings,
// GUIStyle, RectOffset, AnimationCurve, the game's [Serializable] classes) gets its empty value; Shared() calls it.
//
// The scenes of the start menu (levels 0 Loader, 1 LoaderExtras, 3 Music, 4 GameMobile) and the objects shared with
// level 2.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Scenes {
	public static readonly string[] music = { "Music-CharacterSelect", "Music-Explore", "Music-Tense", "Music-Battle" };

	static readonly string[] sounds = {
		"KickDoor", "OpenDoor", "CloseDoor", "FootStep", "ClimbLadder", "HitGround", "CreateMonster", "PotionDrink", "Eat",
		"Coins", "Swoosh", "Hit", "DeflectSword", "PainMale1", "PainMale2", "PainMale3", "PainFemale1", "PainFemale2",
		"PainFemale3", "CatHiss", "DogGrowl", "UI-focus", "UI-confirm", "UI-cancel", "LevelUp", "Portalize" };

	// the styles the code asks the skin for by name (the UI's own style fields are added by their field names)
	static readonly string[] styles = {
		"LabelSmall", "LabelBig", "ItemMenuToggle", "ItemMenuButton", "ItemMenuHeading", "KeyFocus", "KeyFocusMobile",
		"ItemMenuButtonCurrent", "ItemMenuButtonDuringActionPopup", "ItemMenuButtonSingle", "ItemMenuButtonTextOnly",
		"ItemMenuNoSelect", "ToolButton", "ItemMenuButtonSecondLine", "InfoScrollView", "QuickMessage", "FloatingText",
		"FloatingTextShadow", "MenuDualButton", "CursorInfo", "SolidFadeOut", "Solid", "PopupMenu", "PopupMenuItem",
		"PopupMenuItemForceHover", "PopupMenuItemForceNoHover", "PopupTitleText", "ProgressBar", "HLine", "InfoTab",
		"InfoCloseButton", "InfoPage", "MapButton", "TalentButton", "TalentLevel", "KeyLabel", "KeyButton", "KeyButtonLong", "KeyButtonIcon", "LabelIcon",
		"AvatarInDialog", "StartRoomName", "StartRoomStats", "StartRoomStatsMobile", "StartRoomStatsOverButton",
		"ClassChoice", "ClassChoiceSelected", "AlignmentButton", "AlignmentButtonBasic", "TextInputHint", "Message",
		"MessageMobileTargeting", "NetworkPlayerInfo", "OverButton", "ChatIcon", "Log", "Help", "UnspacedButton",
		"HighScore", "TradeItem", "FontButton", "StatButton", "FocusOn", "FocusOff", "GooglePlayButton", "PayPalButton", "Tutorial",
		"TutorialMobile", "GameButton", "GameButtonSecondLine" };

	// intrinsic icons by the labels UI.OnGUI draws; visuals by the intrinsics that use one (Creature.AddIntrinsicVisual)
	static readonly string[] intrinsicIcons = { "Sickness", "Petrification", "Strangulation", "Speed-1", "Speed-2",
		"Burden-1", "Burden-2", "Burden-3", "Burden-4", "Burden-5", "Hunger" };
	static readonly string[] intrinsicVisuals = { "Sickness", "Confusion", "Stun", "Conflict", "Tameness", "Sleep", "Frozen" };

	// the button bar: icon (prefab name), the Player command it sends, when it shows on mobile
	static readonly (string name, string command, BarButtonUsage usage)[] bar = {
		("Inventory", "UseInventory", BarButtonUsage.Always), ("Equip", "ChangeEquipment", BarButtonUsage.InInventory),
		("Spellbook", "CastSomething", BarButtonUsage.InInventory), ("Chat", "ChatSomething", BarButtonUsage.InInventory),
		("Music", "PlayMusicalInstrument", BarButtonUsage.InInventory), ("Fight", "AttackSomething", BarButtonUsage.OutsideInventory),
		("Rest", "DoRestTime", BarButtonUsage.OutsideInventory), ("Menu", "MainMenu", BarButtonUsage.Always),
		("Confirm", "Confirm", BarButtonUsage.ConfirmCancel), ("Cancel", "Cancel", BarButtonUsage.ConfirmCancel) };

	static GUISkin skin;
	static Dictionary<string, Object> assets = new Dictionary<string, Object>();

	public static void AddLevels() {
		Host.levels[Levels.Loader] = ("Loader", BuildLoader);
		Host.levels[Levels.LoaderExtras] = ("LoaderExtras", BuildLoaderExtras);
		Host.levels[Levels.Music] = ("Music", BuildMusic);
		Host.levels[Levels.GameMobile] = ("GameMobile", BuildGameMobile);
	}

	static void BuildLoader() {
		new GameObject("StartRoomDummy").AddComponent<StartRoomDummy>(); // first: its Start needs the camera before UI.Start disables it
		Shared();
		new GameObject("Loader").AddComponent<Loader>();
	}

	static void BuildLoaderExtras() {
		InAppBilling billing = new GameObject("InAppBilling").AddComponent<InAppBilling>();
		for (int i = 0; i < billing.classProductIcons.Length; i++)
			billing.classProductIcons[i] = Blank("Class-" + InAppBilling.classProductClasses[i]);
		Fill(billing.gameObject);
	}

	static void BuildMusic() {
		Music m = new GameObject("Music").AddComponent<Music>();
		m.music = new MusicClip[music.Length];
		for (int i = 0; i < music.Length; i++)
			m.music[i] = new MusicClip { clip = Clip(music[i]), isSpecialMusic = i == 0 };
		Fill(m.gameObject);
	}

	static void BuildGameMobile() {
		new GameObject("GeneratedIcons").AddComponent<GeneratedIcons>().icons = new Texture2D[0];
		ModifiedSkin ms = new GameObject("ModifiedSkin").AddComponent<ModifiedSkin>();
		ms.baseSkin = Skin();
		Fill(ms.gameObject);
	}

	public static UI Shared() {
		IgnoreLayerCollisions();

		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 0, -12);
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioListener>();
		cam.AddComponent<SmoothMover>();
		cam.AddComponent<CameraVisualControls>();
		cam.AddComponent<QualityRenderMode>();
		cam.AddComponent<FXAA3>();
		cam.AddComponent<SSAOEffect>().enabled = false;
		cam.AddComponent<BloomAndFlares>().enabled = false;
		Fill(cam);

		GameObject go = new GameObject("GUI");
		UI ui = go.AddComponent<UI>();
		go.AddComponent<WelrevexEngine>();
		GameObject tutor = new GameObject("Tutor");
		tutor.transform.parent = go.transform;
		GameObject tutorCamera = new GameObject("Camera");
		tutorCamera.transform.parent = tutor.transform;
		tutorCamera.AddComponent<Camera>();
		Animation tutorAnimation = tutor.AddComponent<Animation>();
		foreach (string clip in new string[] { "pending", "idle" })
			tutorAnimation.AddClip(new AnimationClip { name = clip, length = 1f, wrapMode = WrapMode.Loop }, clip);
		GameObject line = new GameObject("FeedbackLine");
		line.transform.parent = go.transform;
		line.AddComponent<LineRenderer>();

		ui.skin = Skin();
		ui.fontsInit = new Font[] { ui.skin.font, Asset("Font2", () => new Font { name = "Font2" }) };
		foreach (FieldInfo f in typeof(UI).GetFields(BindingFlags.Instance | BindingFlags.Public)) {
			if (f.IsNotSerialized) continue;
			if (f.FieldType == typeof(GUIStyle))
				f.SetValue(ui, new GUIStyle(ui.skin.GetStyle(f.Name)));
			else if ((f.FieldType == typeof(Texture) || f.FieldType == typeof(Texture2D)) && f.Name != "playerPortrait")
				f.SetValue(ui, Blank(f.Name));
			else if (f.FieldType == typeof(Material))
				f.SetValue(ui, Asset(f.Name, () => new Material(Shader.Find("Diffuse")) { name = f.Name }));
		}
		for (int i = 0; i < ui.talentLevelIcon.Length; i++) ui.talentLevelIcon[i] = Blank("TalentLevel" + (i + 1));
		for (int i = 0; i < ui.alignmentIcon.Length; i++) ui.alignmentIcon[i] = Blank("Alignment-" + (Alignment)i);
		ui.busyIconLoop = new Texture2D[] { Blank("Busy") };
		ui.talentActiveColor = new Color(1, 1, 0, 1);
		ui.leftAreaMobile = new Rect(0, 0, 88, 88); // the portrait: a tap opens the character sheet
		ui.mapButtonSizeMobile = new Vector2(64, 64); // the map button at the top right
		ui.intrinsicIconPrefabs = Array.ConvertAll(intrinsicIcons, n => Prefab("Intrinsic-" + n, n));
		ui.intrinsicVisualPrefabs = Array.ConvertAll(intrinsicVisuals, n => Prefab("Visual-" + n, n));
		ui.talentIconPrefabs = new GameObject[(int)Talent.Literacy];
		for (int i = 0; i < ui.talentIconPrefabs.Length; i++)
			ui.talentIconPrefabs[i] = Prefab("Talent-" + (Talent)(i + 1), ((Talent)(i + 1)).ToString());
		ui.defaultButtonBar = Array.ConvertAll(bar, b => new BarButton { text = b.name, prefab = Prefab("Bar-" + b.name, b.name),
			playerCommand = b.command, mobileUsage = b.usage });
		ui.locationCursorPrefab = Prefab("LocationCursor", "LocationCursor");
		ui.fakeLightPrefab = Asset("FakeLight", () => { GameObject l = Host.NewAsset("FakeLight"); l.AddComponent<Light>(); return l; });
		ui.playerInfoPrefab = Asset("PlayerInfo", () => {
			GameObject p = Host.NewAsset("PlayerInfo");
			p.AddComponent<NetworkView>();
			Fill(p.AddComponent<PlayerInfo>().gameObject);
			return p;
		});
		ui.buildVersion = new TextAsset("2.02") { name = "buildVersion" };
		ui.buildSettings = new TextAsset("") { name = "buildSettings" };
		ui.versionNews = new TextAsset("") { name = "versionNews" };
		ui.oldNews = new TextAsset("") { name = "oldNews" };
		Fill(go);

		Sound sound = new GameObject("Sound").AddComponent<Sound>();
		sound.clips = Array.ConvertAll(sounds, n => new SoundInfo { clip = Clip(n) });
		Fill(sound.gameObject);
		return ui;
	}

	// The game's physics layers (Layers.cs): creatures walk through items, corpses, decorations and each other (the
	// creature grid keeps them apart); equipped items collide with walls only; NoCollide and GUI with nothing.
	static void IgnoreLayerCollisions() {
		int[] walkers = { Layers.Player, Layers.Creature, Layers.CreatureVisualColliders };
		int[] passable = { Layers.Player, Layers.Creature, Layers.CreatureVisualColliders, Layers.Item, Layers.ItemNoCollide,
			Layers.Corpse, Layers.CorpseLimb, Layers.PhysicalDecoration, Layers.PhysicalDecorationHittable };
		for (int l = 0; l < 32; l++) {
			Physics.IgnoreLayerCollision(Layers.NoCollide, l);
			Physics.IgnoreLayerCollision(Layers.GUI, l);
		}
		foreach (int p in passable) {
			foreach (int w in walkers) Physics.IgnoreLayerCollision(w, p);
			Physics.IgnoreLayerCollision(Layers.ItemNoCollide, p);
		}
	}

	static GUISkin Skin() {
		if (skin != null) return skin;
		skin = new GUISkin { name = "WazHack", font = Asset("Font1", () => new Font { name = "Font1" }) };
		List<GUIStyle> list = new List<GUIStyle>();
		foreach (string n in styles) list.Add(new GUIStyle(skin.label) { name = n });
		foreach (FieldInfo f in typeof(UI).GetFields(BindingFlags.Instance | BindingFlags.Public))
			if (f.FieldType == typeof(GUIStyle) && !f.IsNotSerialized) list.Add(new GUIStyle(skin.label) { name = f.Name });
		skin.customStyles = list.ToArray();
		return skin;
	}

	// blank placeholder art, one asset per name
	static T Asset<T>(string name, Func<T> make) where T : Object {
		Object o;
		if (!assets.TryGetValue(name, out o)) assets[name] = o = make();
		return (T)o;
	}

	static Texture2D Blank(string name) {
		return Asset(name, () => new Texture2D(64, 64) { name = name });
	}

	static AudioClip Clip(string name) {
		return Asset(name, () => AudioClip.Create(name, 4410, 1, 44100, false, false));
	}

	// a blank model named as its users look it up
	static GameObject Prefab(string key, string name) {
		return Asset(key, () => {
			GameObject g = Host.NewAsset(name);
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			return g;
		});
	}

	public static void Fill(GameObject go) {
		foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Fill(mb, 0);
	}

	static void Fill(object o, int depth) {
		for (Type t = o.GetType(); t != null && t.Namespace != "UnityEngine" && t != typeof(object); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
				object v = f.GetValue(o);
				Type ft = f.FieldType;
				if (v == null) {
					if (ft == typeof(string)) v = "";
					else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if ((ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) || ft == typeof(GUIStyle) ||
						ft == typeof(RectOffset) || ft == typeof(AnimationCurve) || Plain(ft)) v = Activator.CreateInstance(ft, true);
					f.SetValue(o, v);
				}
				if (v != null && depth < 7 && Plain(v.GetType())) Fill(v, depth + 1);
				if (v is Array a && depth < 7) foreach (object e in a) if (e != null && Plain(e.GetType())) Fill(e, depth + 1); // (S2) the tables' entries
			}
	}

	static bool Plain(Type t) {
		return t.IsClass && !t.IsAbstract && t.Assembly == typeof(Scenes).Assembly && !typeof(Object).IsAssignableFrom(t)
			&& t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null;
	}
}

/*
 * Sets up and holds the UI class's global state. Awake loads saved preferences into static fields,
 * using their current values as defaults, registers the instance, and may start a once-a-day news
 * download that ParseNews later splits into link buttons and body text. InitDisplay and
 * CheckServer set resolution, quality and the server version from the platform and page address.
 * Shared counters for silence and active visual effects move the static mode between None,
 * VisualEffect and Ending. Cursor picking casts from the mouse and sorts hits by distance from
 * where the ray meets the player's plane.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class UI : MonoBehaviour
{
	public static UIMode mode = UIMode.Menus;
	public static ShopMode inventoryShopMode = ShopMode.None;
	public static int maxNameLength = 22;
	/// <summary>
	/// Negative means not yet captured; Awake records the sleep timeout here once, on its first
	/// run.
	/// </summary>
	public static int defaultScreenTimeout = -1;
	/// <summary>
	/// Stays Unknown until CheckServer picks a version from the editor, build type or page address.
	/// </summary>
	public static ServerVersion serverVersion = ServerVersion.Unknown;

	/// <summary>
	/// Silence is a nesting counter, so each PushSilence needs a matching PopSilence to restore the
	/// earlier level.
	/// </summary>
	public static void PushSilence()
	{
		++instance.silent;
	}
	
	public static void PopSilence()
	{
		--instance.silent;
	}

	/// <summary>
	/// Counts overlapping effects; mode only moves to VisualEffect from None, so an open menu or
	/// other mode is left alone.
	/// </summary>
	public static void AddActiveVisualEffect()
	{
		activeVisualEffects++;
		if (mode == UIMode.None) mode = UIMode.VisualEffect;
	}
	
	/// <summary>
	/// Mode goes back to None only when the last effect ends and nothing else has taken the mode
	/// meanwhile.
	/// </summary>
	public static void RemoveActiveVisualEffect()
	{
		activeVisualEffects--;
		if (activeVisualEffects == 0 && mode == UIMode.VisualEffect) mode = UIMode.None;
	}

	/// <summary>
	/// Marks the mode as ending for one frame. If nothing claimed the mode during that frame, it
	/// falls back to VisualEffect while effects still run, otherwise to None.
	/// </summary>
	public virtual IEnumerator EndMode()
	{
		mode = UIMode.Ending;
		yield return null;
		if (mode == UIMode.Ending) if (activeVisualEffects == 0) mode = UIMode.None; else mode = UIMode.VisualEffect;
	}

	/// <summary>
	/// Persists the image source and address, then refreshes the networked player's name and image
	/// if one exists.
	/// </summary>
	public virtual void SavePlayerImageSettings()
	{
		PlayerPrefs.SetInt("playerImageUrlType", (int)playerImageUrlType);
		PlayerPrefs.SetString("playerImageUrl", playerImageUrl);
		if (networkPlayerInfo) networkPlayerInfo.SetNameAndImage();
	}
	
	/// <summary>
	/// Any earlier request is disposed first. After the two-second wait, a coroutine that finds a
	/// request already created by another call exits instead of starting a second one.
	/// </summary>
	IEnumerator GetPlayerImage()
	{
		if (wwwPlayerImage != null) wwwPlayerImage.Dispose();
		wwwPlayerImage = null;
		yield return new WaitForSeconds(2);
		if (wwwPlayerImage != null) yield break;
		wwwPlayerImage = new WWW(GravatarUrl());
		// playerImage is cleared first and set again only on an error-free download that yields a
		// texture.
		yield return wwwPlayerImage;
		playerImage = null;
		// Another call may have cleared the field while this download ran; in that case the result
		// is dropped.
		if (wwwPlayerImage != null)
		{
			if (string.IsNullOrEmpty(wwwPlayerImage.error))
			{
				Texture2D tex = wwwPlayerImage.textureNonReadable;
				if (tex)
					playerImage = tex;
			}
			wwwPlayerImage = null;
		}
	}

	/// <summary>
	/// At most one news request is pending at a time; the file name depends on whether the build is
	/// mobile, web player or desktop.
	/// </summary>
	public virtual void GetNews()
	{
		if (news != null) return;
		news = new WWW(welrevex.ContentUrl("news",
			!UI.mobile ? !Application.isWebPlayer ? "desktop.txt" : "webplayer.txt" : "mobile.txt"));
	}

	/// <summary>
	/// Returns true only when the downloaded text differs from the last text seen, and the request
	/// is cleared afterwards, so each download is reported at most once.
	/// </summary>
	public virtual bool ParseNews()
	{
		bool ret = false;
		if (news != null)
		{
			if (string.IsNullOrEmpty(news.error))
			{
				string txt = news.text;
				// The hash covers the full text, link lines included, so a change to a link alone
				// still counts as new news.
				MD5 md5 = new MD5(txt);
				UI.newsWebButton = new string[0];
				UI.newsWebUrl = new string[0];
				// Each leading line "URL address label" adds a button. For "URL a b\nURL c\nbody"
				// the buttons are ["b", "Go"], the addresses ["a", "c"], and the body is "body".
				while (txt.StartsWith("URL "))
				{
					int eol = txt.IndexOf("\n"[0]);
					int space = txt.IndexOf(" "[0], 4);
					string name = "Go";
					string url = string.Empty;
					// With no space before the line end, the whole rest of the line is the address
					// and the label stays "Go".
					if (space < 0 || space > eol)
						url = txt.Substring(4, eol - 4);
					else
					{
						url = txt.Substring(4, space - 4);
						name = txt.Substring(space + 1, eol - space - 1);
					}
					UI.newsWebButton = (string[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), UI.newsWebButton, new string[] {(string)name});
					UI.newsWebUrl = (string[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), UI.newsWebUrl, new string[] {(string)url});
					txt = txt.Substring(eol+1);
				}
				UI.newsWeb = txt;
				// Recording today here stops Awake from fetching news again until the date
				// changes.
				PlayerPrefs.SetString("LastNewsDay", DateTime.Today.ToString("yyyyMMdd"));
				if (PlayerPrefs.GetString("HaveReadNews") != (string)md5)
				{
					PlayerPrefs.SetString("HaveReadNews", (string)md5);
					ret = true;
				}
			}
			news = null;
		}
		return ret;
	}

	/// <summary>
	/// Returns false while the request is missing, failed or still downloading; parsing happens
	/// only once it is done.
	/// </summary>
	public virtual bool UnreadNews() => news != null && string.IsNullOrEmpty(news.error) && news.isDone && ParseNews();

	/// <summary>
	/// Height follows the aspect ratio, e.g. width 640 at 16/9 gives 640 / 1.778 = 360. A refresh
	/// rate of -1 is set on every result.
	/// </summary>
	public virtual Resolution MakeRez(int width, float aspect)
	{
		Resolution rez = new Resolution();
		rez.width = width;
		rez.height = Mathf.RoundToInt(rez.width / aspect);
		rez.refreshRate = -1;
		return rez;
	}

	/// <summary>
	/// Reads display choices from preferences, works out the screen size in inches, and on devices
	/// reporting real display metrics builds a list of selectable resolutions.
	/// </summary>
	public virtual void InitDisplay()
	{
		UI.vsyncChoice = PlayerPrefs.GetInt("vsync", 1) == 1;
		UI.uiScale = PlayerPrefs.GetFloat("uiScale", 1f);
		resolutionChoice = PlayerPrefs.GetInt("resolutionChoice", -1);
		fullScreenChoice = PlayerPrefs.GetInt("fullScreenChoice", 1) == 1;
		screenDpi = Screen.dpi;
		// Diagonal in inches is the pixel diagonal divided by dpi, e.g. 1920x1080 at 96 dpi gives
		// 2203 / 96 ≈ 22.9. Zero dpi means unknown, so 0 is stored.
		if (screenDpi == 0)
			screenDiagonalInches = 0;
		else
			screenDiagonalInches = Mathf.Sqrt((float)(Screen.width*Screen.width + Screen.height*Screen.height) / screenDpi / screenDpi);

		// Runs only when both reported dimensions exceed 100 pixels; otherwise the resolution list
		// is empty.
		if (DisplayMetricsAndroid.WidthPixels > 100 && DisplayMetricsAndroid.HeightPixels > 100)
		{
			float aspect = DisplayMetricsAndroid.WidthPixels * 1f / DisplayMetricsAndroid.HeightPixels;
			forcedResolutions = new Resolution[0];
			// The list climbs with the native width in its sorted place, e.g. width 480 gives 320,
			// 480, 640, 1280 and width 1080 gives 320, 640, 1080, 1280.
			if (DisplayMetricsAndroid.WidthPixels > 320)
				forcedResolutions = (Resolution[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Resolution), forcedResolutions, new Resolution[]{(Resolution)MakeRez(320, aspect)});
			if (DisplayMetricsAndroid.WidthPixels > 640)
				forcedResolutions = (Resolution[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Resolution), forcedResolutions, new Resolution[]{(Resolution)MakeRez(640, aspect)});
			forcedResolutions = (Resolution[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Resolution), forcedResolutions, new Resolution[]{(Resolution)MakeRez(DisplayMetricsAndroid.WidthPixels, aspect)});
			if (DisplayMetricsAndroid.WidthPixels < 640)
				forcedResolutions = (Resolution[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Resolution), forcedResolutions, new Resolution[]{(Resolution)MakeRez(640, aspect)});
			if (DisplayMetricsAndroid.WidthPixels < 1280)
				forcedResolutions = (Resolution[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Resolution), forcedResolutions, new Resolution[]{(Resolution)MakeRez(1280, aspect)});
			// -1 keeps the native size; any other stored choice indexes the list, so it must lie
			// within the list built above.
			if (resolutionChoice == -1)
				Screen.SetResolution(DisplayMetricsAndroid.WidthPixels, DisplayMetricsAndroid.HeightPixels, true);
			else
				Screen.SetResolution(this.forcedResolutions[resolutionChoice].width, this.forcedResolutions[resolutionChoice].height, true);
			StartCoroutine_Auto(this.UpdateQuality());
		}
		else
			forcedResolutions = new Resolution[0];
		
		mainCamera.enabled = false;
		QualitySettings.vSyncCount = !UI.vsyncChoice ? 0 : 1;
	}

	/// <summary>
	/// Sets the static instance and loads every stored preference, using each static field's
	/// current value as its default where one is passed.
	/// </summary>
	public virtual void Awake()
	{
		mobile = true;
		Screen.sleepTimeout = -2;
		// Captured after the timeout has been set above, so it records that value.
		if (UI.defaultScreenTimeout < 0)
			UI.defaultScreenTimeout = Screen.sleepTimeout;
		if (fonts == null && this.fontsInit != null)
			fonts = this.fontsInit;
		if (UI.mobile)
		{
			Application.LoadLevelAdditive(4);
			Room.enableRange = 6;
		}
		mainCamera = Camera.main;
		if ((bool)this.tombstone) this.tombstone.SetActive(false);
		if ((bool)this.tombstoneMobile) this.tombstoneMobile.SetActive(false);
		cameraVisualControls = mainCamera.GetComponent<CameraVisualControls>();
		UI.instance = this;
		Application.RegisterLogCallback(new Application.LogCallback(this.HandleLog));
		this.welrevex = this.GetComponent<WelrevexEngine>();
		// News is fetched at most once per calendar day, by comparing the stored day with today as
		// yyyyMMdd.
		if (news == null)
			if (PlayerPrefs.GetString("LastNewsDay") != DateTime.Today.ToString("yyyyMMdd")) GetNews();
		logWindow = new LogWindow();
		logWindow.open = false;
		messageQueue = new UnityScript.Lang.Array();
		if (input == null)
		{
			input = new GameInput();
			input.LoadFromPrefs();
		}
		highScores = Player.HighScores();
		guildEmail = PlayerPrefs.GetString("guildEmail");
		defaultPlayerName = PlayerPrefs.GetString("defaultPlayerName");
		playerImageUrlType = ImageUrlType.Custom;
		playerImageUrl = PlayerPrefs.GetString("playerImageUrl");
		defaultDogName = PlayerPrefs.GetString("defaultDogName");
		defaultCatName = PlayerPrefs.GetString("defaultCatName");
		gameSpeed = PlayerPrefs.GetFloat("gameSpeed", 1f);
		bool newPostScores = PlayerPrefs.GetInt("postScores", 1) == 1;
		// Without a stored threshold, it becomes 10000 if score posting is on and -1 if it is off.
		postScoreThreshold = PlayerPrefs.GetInt("postScoreThreshold", !newPostScores ? -1 : 10000);
		antiAliasingChoice = PlayerPrefs.GetInt("antiAliasing", !UI.antiAliasingChoice ? 0 : 1) == 1;
		UI.animateCloth = PlayerPrefs.GetInt("animateCloth", !UI.animateCloth ? 0 : 1) == 1;
		// The size-based guess (narrower than 5.8 inches, or dpi unknown) only serves as the
		// default that the stored compactMode overrides.
		compactMode = UI.mobile && (Screen.dpi == 0 || Screen.width / Screen.dpi < 5.8f);
		UI.compactMode = PlayerPrefs.GetInt("compactMode", !UI.compactMode ? 0 : 1) == 1;
		UI.qualityChoice = PlayerPrefs.GetInt("quality", -1);
		UI.brightness = PlayerPrefs.GetFloat("brightness", 1f);
		UI.ssaoChoice = PlayerPrefs.GetInt("ssao", !UI.ssaoChoice ? 0 : 1) == 1;
		UI.anisoChoice = PlayerPrefs.GetInt("aniso", !UI.anisoChoice ? 0 : 1) == 1;
		UI.showFps = PlayerPrefs.GetInt("showFps", 0) == 1;
		serverAddr = PlayerPrefs.GetString("serverAddr");
		fakeLighting = PlayerPrefs.GetInt("fakeLighting", 0) == 1;
		if (UI.mobile)
			qualityChoice = 1;
		else
		{
			// Without a stored quality, fill rate picks a level: above 16000 gives 5, above 8000
			// gives 4, below 1000 gives 2. Anything between, e.g. 5000, falls through to 3.
			if (UI.qualityChoice < 0 && SystemInfo.graphicsPixelFillrate > 0)
				if (SystemInfo.graphicsPixelFillrate > 16000) qualityChoice = 5;
				else if (SystemInfo.graphicsPixelFillrate > 8000) qualityChoice = 4;
				else if (SystemInfo.graphicsPixelFillrate < 1000) qualityChoice = 2;
			if (UI.qualityChoice < 0)
				qualityChoice = 3;
		}

		QualitySettings.SetQualityLevel((int)UI.qualityChoice);
		var fontName = PlayerPrefs.GetString("font");
		if (!string.IsNullOrEmpty(fontName))
			foreach (var font in fonts)
				if (font.name == fontName)
				{
					this.skin.font = font;
					this.skin.GetStyle("CursorInfo").font = font;
					this.skin.GetStyle("SolidFadeOut").font = font;
				}
		UI.volume = PlayerPrefs.GetFloat("volume", UI.volume);
		AudioListener.volume = UI.volume;
		UI.volumeMusic = PlayerPrefs.GetFloat("volumeMusic", UI.volumeMusic);
		UI.volumeMusicSpecial = PlayerPrefs.GetFloat("volumeMusicSpecial", UI.volumeMusicSpecial);
		UI.volumeUI = PlayerPrefs.GetFloat("volumeUI", UI.volumeUI);
		// Splitting with empty entries removed makes an unset preference an empty array rather
		// than one empty name.
		tutorialsDone = PlayerPrefs.GetString("tutorialsDone").Split(new char[]{","[0]}, StringSplitOptions.RemoveEmptyEntries);
		registerName = PlayerPrefs.GetInt("registerName") == 1;
		UI.registerNameMD5 = PlayerPrefs.GetString("registerNameMD5");
		UI.gameStarted = false;
		UI.activeVisualEffects = 0;
		// The tutor and feedback line are optional children; each is looked up by name and hidden
		// if present.
		Transform tutorTransform = this.transform.Find("Tutor");
		if (tutorTransform)
		{
			this.tutor = tutorTransform.gameObject;
			this.tutorCamera = tutor.transform.Find("Camera").camera;
			this.tutor.SetActive(false);
		}
		Transform lineRendererTransform = this.transform.Find("FeedbackLine");
		if (lineRendererTransform)
			this.lineRenderer = lineRendererTransform.GetComponent<LineRenderer>();
		if (Application.isPlaying && lineRenderer)
			lineRenderer.gameObject.SetActive(false);
		UI.fadeToText = string.Empty;
		UI.fadeToColor = new Color(0, 0, 0, 0);
	}
	
	public virtual void SetUserAgent(string s) => userAgent = s;

	/// <summary>
	/// extendedOptions is turned on only when the marker text occurs after the first character of
	/// the location.
	/// </summary>
	public virtual void SetWindowLocation(string s)
	{
		windowLocation = s;
		extendedOptions = windowLocation.IndexOf("extendedOptions") > 0;
	}

	/// <summary>
	/// Decides which server version this build talks to; it returns early and keeps the earlier
	/// value when the address is not http(s) or its host is not recognised.
	/// </summary>
	public virtual void CheckServer()
	{
		// Frame rate is capped at 60 only when the FPS display is off.
		if (!UI.showFps)
			Application.targetFrameRate = 60;
		if (Application.isEditor)
			UI.serverVersion = ServerVersion.Next;
		else
		{
			if (Application.isWebPlayer)
			{
				// The page is asked to send its location and user agent back to the object named
				// GUI, which arrive through SetWindowLocation and SetUserAgent.
				Application.ExternalEval("GetUnity().SendMessage(\"GUI\", \"SetWindowLocation\", window.location.toString());");
				Application.ExternalEval("GetUnity().SendMessage(\"GUI\", \"SetUserAgent\", navigator.userAgent);");
			}
			// Release web-player builds run page script that redirects to the main site unless the
			// page host is one of the listed hosts.
			if (!Debug.isDebugBuild && Application.isWebPlayer)
				Application.ExternalEval("if (document.location.host != 'next-dot-dungeongame-app.example' "
				+ "&& document.location.host != 'old-dot-dungeongame-app.example' "
				+ "&& document.location.host != 'beta-dot-dungeongame-app.example' "
				+ "&& document.location.host != 'www.dungeongame.example' "
				+ "&& document.location.host != 'beta.dungeongame.example' "
				+ "&& document.location.host != 'beta.dungeongame-app.example' "
				+ "&& document.location.host != 'games.welrevex.com') "
				+ "{ document.location='http://www.dungeongame.example/'; }");
			else if (Debug.isDebugBuild)
				UI.serverVersion = ServerVersion.Next;
			else
				UI.serverVersion = ServerVersion.Stable;
			var absoluteUrl = Application.absoluteURL;
			if (absoluteUrl.StartsWith("http://") || absoluteUrl.StartsWith("https://"))
			{
				// Strips the scheme (8 characters for https, 7 for http) so the host can be
				// matched as a prefix, ignoring case.
				absoluteUrl = absoluteUrl.Substring(absoluteUrl.StartsWith("https://") ? 8 : 7);
				if (absoluteUrl.StartsWith("www.dungeongame.example/", StringComparison.InvariantCultureIgnoreCase) ||
					absoluteUrl.StartsWith("dungeongame-app.example/", StringComparison.InvariantCultureIgnoreCase))
					UI.serverVersion = ServerVersion.Stable;
				else if (absoluteUrl.StartsWith("beta-dot-dungeongame-app.example/", StringComparison.InvariantCultureIgnoreCase) ||
					absoluteUrl.StartsWith("beta.dungeongame.example/", StringComparison.InvariantCultureIgnoreCase) ||
					absoluteUrl.StartsWith("beta.dungeongame-app.example/", StringComparison.InvariantCultureIgnoreCase))
					UI.serverVersion = ServerVersion.Beta;
				else if (absoluteUrl.StartsWith("next-dot-dungeongame-app.example/", StringComparison.InvariantCultureIgnoreCase) ||
					absoluteUrl.StartsWith("next.dungeongame-app.example/", StringComparison.InvariantCultureIgnoreCase))
					UI.serverVersion = ServerVersion.Next;
				else if (absoluteUrl.StartsWith("old-dot-dungeongame-app.example/", StringComparison.InvariantCultureIgnoreCase) ||
					absoluteUrl.StartsWith("old.dungeongame-app.example/", StringComparison.InvariantCultureIgnoreCase))
					UI.serverVersion = ServerVersion.Old;
				else if (absoluteUrl.StartsWith("games.welrevex.com/", StringComparison.InvariantCultureIgnoreCase))
					UI.serverVersion = ServerVersion.Emergency;
				else
					return;
			}
			else
				return;
			// A recognised host serving a bundle from any other path is treated as OldSave.
			if (Application.srcValue != "/games/WazHack/WazHack.unity3d")
				UI.serverVersion = ServerVersion.OldSave;
		}
	}

	void DrawZapMarker(Vector3 h)
	{
		// The GUI point's y is flipped against screenHeight, and the texture is centred on it,
		// e.g. a 32x32 marker at (100, 200) is drawn from (84, 184).
		Vector2 v = GUIUtility.ScreenToGUIPoint(Camera.main.WorldToScreenPoint(h));
		v.y = screenHeight - v.y;
		GUI.DrawTexture(new Rect(v.x - zapHitMarker.width / 2, v.y - zapHitMarker.height / 2, zapHitMarker.width, zapHitMarker.height), zapHitMarker);
	}
	
	/// <summary>
	/// The portrait texture is destroyed only on non-mobile builds; the field is cleared on every
	/// build.
	/// </summary>
	public static void RedrawPlayerPortrait()
	{
		if ((bool)instance.playerPortrait)
		{
			if (!UI.mobile) UnityEngine.Object.Destroy(instance.playerPortrait);
			instance.playerPortrait = null;
		}
	}

	void RedrawPlayerPortraitSoon()
	{
		UI gui = this;
		// The flag stops a second render coroutine from starting while one is waiting, and no
		// render starts for a missing, unstarted or dead creature.
		if (!willRedrawPortraitSoon && Player.creature && Player.creature.started && !Player.creature.IsDead())
			StartCoroutine_Auto(gui.RedrawPlayerPortraitCR());
	}
	
	IEnumerator RedrawPlayerPortraitCR()
	{
		willRedrawPortraitSoon = true;
		if (!UI.mobile)
		{
			// Outside mobile, waits 0.2 s and then until a frame takes no more than 0.1 s before
			// rendering.
			yield return new WaitForSeconds(0.2f);
			while (Time.deltaTime > 0.1f) yield return null;
		}
		playerPortrait = Dungeon.RenderCreatureIcon(portraitMaskMaterial, Player.creature, portraitDistance, portraitOffset, UnityEngine.Quaternion.Euler(portraitRotation));
		// If rendering gives no texture, the beast ability icon is shown instead.
		if (!playerPortrait) playerPortrait = beastAbilityIcon;
		willRedrawPortraitSoon = false;
	}

	/// <summary>
	/// Drops the portrait and every cached button, intrinsic and talent icon; defaultButtonBar must
	/// be non-null, while buttonBar may be null.
	/// </summary>
	public virtual void OnQualityChanged()
	{
		UI.RedrawPlayerPortrait();
		var defaultButtonBar = this.defaultButtonBar;
		for (var i = 0; i < defaultButtonBar.Length; i++)
			if (defaultButtonBar[i] != null)
				defaultButtonBar[i].ClearIcon();
		if (buttonBar != null)
		{
			for (var i = 0; i < buttonBar.Length; i++)
				if (buttonBar[i] != null)
					buttonBar[i].ClearIcon();
		}
		this.intrinsicIcon = null;
		this.talentIcon = null;
	}

	public virtual void SetCursorInfo(string s) => cursoredInfo = s;

	/// <summary>
	/// Comparer for Array.Sort that orders hits nearest first by the x and y of each hit point,
	/// measured from sortFromPosition. Squared distances keep the same order without a square root.
	/// </summary>
	public static int DistanceFromPosition(RaycastHit h1, RaycastHit h2)
	{
		const int Smaller = -1;
		const int Equal = 0;
		const int Bigger = 1;
		
		var d1 = (new Vector2(h1.point.x, h1.point.y) - sortFromPosition).sqrMagnitude;
		var d2 = (new Vector2(h2.point.x, h2.point.y) - sortFromPosition).sqrMagnitude;
		
		if (d1 > d2)
			return Bigger;
		else if (d1 < d2)
			return Smaller;
		return Equal;
	}

	/// <summary>
	/// Casts from the mouse through the camera's viewport transform and sorts hits by closeness to
	/// where the ray meets the plane through the player.
	/// </summary>
	void UpdateCursorHits()
	{
		UI game = this;
		var screenPoint = Input.mousePosition;
		var viewportPoint = cameraVisualControls.TransformViewportPoint((Vector2)Camera.main.ScreenToViewportPoint(screenPoint));
		var worldRay = Camera.main.ViewportPointToRay(viewportPoint);
		var distance = 0.0f;
		// The plane faces along the forward axis at the player's depth; if the ray misses it,
		// distance stays 0 and the ray origin is used.
		new UnityEngine.Plane(Vector3.forward, Player.creature.transform.position).Raycast(worldRay, out distance);
		sortFromPosition = worldRay.GetPoint(distance);
		int mask = -3;
		RaycastHit[] hits;
		// Mobile tries a wide 1.0 sphere cast first and a 0.1 one second; desktop tries an exact
		// ray first and a 0.5 sphere second. The second pass runs only when the first leaves no
		// cursored object.
		if (UI.mobile)
		{
			hits = Physics.SphereCastAll(worldRay, 1.0f, float.PositiveInfinity, mask);
			Array.Sort(hits, DistanceFromPosition);
			UpdateCursorHits(hits, false);
			if (cursoredObject == null)
			{
				hits = Physics.SphereCastAll(worldRay, 0.1f, float.PositiveInfinity, mask);
				Array.Sort(hits, DistanceFromPosition);
				UpdateCursorHits(hits, true);
			}
		}
		else
		{
			hits = Physics.RaycastAll(worldRay, float.PositiveInfinity, mask);
			Array.Sort(hits, DistanceFromPosition);
			UpdateCursorHits(hits, true);
			if (cursoredObject == null)
			{
				hits = Physics.SphereCastAll(worldRay, 0.5f, float.PositiveInfinity, mask);
				Array.Sort(hits, DistanceFromPosition);
				UpdateCursorHits(hits, false);
			}
		}
	}

	[NonSerialized]
	static Flickable svFrom = new Flickable();
	[NonSerialized]
	public static Color fadeToColor = new Color(0, 0, 0, 0);
	public static string fadeToText = string.Empty;
	[NonSerialized]
	public static int[] shaddx = new int[]{0, -1, -1, 1, 1};
	[NonSerialized]
	public static int[] shaddy = new int[]{0, 1, -1, -1, 1};
	[NonSerialized]
	public static float uiScale = 1f;
	[NonSerialized]
	static Vector2[] shadowOffset = new Vector2[]{new Vector2(0, 0), new Vector2(1, 1), new Vector2(-1, -1), new Vector2(1, -1), new Vector2(-1, 1)};
	[NonSerialized]
	public static string[] upgradePanelTitle = new string[]{"Character Sheet", "Skills", "Talents"};
	public static int messageAnswer = -1;
	public static float locationCursorSpeed = 10;
	public static int keyInventoryFocus = -1;
	public static Stack<MenuStackRecord> menuStack = new Stack<MenuStackRecord>();
	
	static string[] menuTitle = new string[]{
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		"Options",
		"Graphics Options",
		"Sound Options",
		"Game Options",
		"Controls",
		string.Empty,
		"News",
		"Quit?",
		"Choose Game to Load",
		"Multiplayer",
		"Multiplayer Setup",
		"Error",
		"Delete Saved Game",
		"Version Problem",
		"Send Game File",
		"Bug!",
		"Network",
		"Advanced Network",
		"High Scores",
		"Guild High Scores",
		"Friends High Scores",
		"Player High Scores",
		"Guild Hall",
		"Guild News",
		"The Wish Council",
		"Guild Friends",
		"Add Friend",
		"Edit Friend",
		"Trade",
		"Join the Guild",
		"Gift Membership",
		"Join the Guild",
		"Waz's Store",
		"Waz's Store History",
		"End of Free Dungeon",
		"Thanks!",
		"Welcome",
		"Waiting...",
		"WazHackers Guild Login",
		"WazHackers Guild Login",
		"Credits",
	};
	
	public static Menu menu = Menu.Main;
	static Menu nextMenu = Menu.Main;

	// Options

	public static int qualityChoice = -1;
	/// <summary>
	/// Replaced in Awake by the stored value or a default.
	/// </summary>
	public static int postScoreThreshold = 20000;
	public static bool compactMode = true;
	public static bool preloadAssets = true;
	public static bool ssaoChoice = true;
	public static bool showFps = true;
	public static bool vsyncChoice = true;

	public static float brightness = 1f;
	public static string guildKey = string.Empty;
	public static string guildEmail = string.Empty;
	public static string guildNick = string.Empty;
	public static string guildNickTry = string.Empty;
	public static string defaultPlayerName = string.Empty;
	public static string defaultCatName = string.Empty;
	public static string defaultDogName = string.Empty;
	public static float gameSpeed = 1f;
	
	public static string[] alignmentNameTwoLine = new string[]{
		"Lawful\nGood",
		"Chaotic\nGood",
		"Neutral",
		"Lawful\nEvil",
		"Chaotic\nEvil",
	};
	
	/// <summary>
	/// Lists the same five alignments in the same order as alignmentNameTwoLine, on one line each.
	/// </summary>
	public static string[] alignmentName = new string[]{
		"Lawful Good",
		"Chaotic Good",
		"Neutral",
		"Lawful Evil",
		"Chaotic Evil",
	};
	
	static int failedGameSaveID = -1;
	/// <summary>
	/// Volumes here serve as defaults when Awake reads the stored values.
	/// </summary>
	public static float volume = 0.8f;
	public static float volumeMusic = 0.1f;
	public static float volumeMusicSpecial = 0.2f;
	public static float volumeUI = 0.5f;

	public static GameMode gameMode = GameMode.Single;
	
	/// <summary>
	/// Holds one label per entry of gameModeDescription, in the same order.
	/// </summary>
	public static string[] gameModeLabel = new string[]{
		"Solo",
		"Co-op Game",
		"Competition",
	};
	
	public static string[] gameModeDescription = new string[]{
		"Standard single-player game.",
		"In co-op games, players play in identical dungeons, with mostly " +
		"the same encounters, but the items they find are different. " +
		"Players can trade items by chatting when standing near each " +
		"other's avatar.",
		"In competition games, players play in identical dungeons, with " +
		"mostly the same encounters and items. Players cannot trade items, " +
		"but can see each other's avatar. Results in Guild Friends Highscores!",
	};

	public static string storeUrl = "https://play.google.com/store/apps/details?id=YOUR_APP_ID";
	public static string supplier = string.Empty;

	public static int guildNewsNumber = 5;
	public static string guildNews = "Thanks for playing the BETA!";
	
	static int maxChatLog = 20;
}

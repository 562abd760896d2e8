/*
 * Groups network coroutines, modal dialogs and on-screen feedback for the UI behaviour. Voting and
 * high-score refreshes build a request from a URL helper plus login parameters, yield on the WWW
 * object, and store the result in fields the IMGUI drawing reads. The non-null WWW field is held
 * through a short cooldown and then cleared, so it doubles as a busy flag. Dialog starters set the
 * shared static message fields and swap the guiFunction and guiConfirm delegates, so the generic
 * dialog drawer calls back into the matching draw and confirm methods. Floating texts live in one
 * array that AddFloatingText appends to and UpdateFloatingTexts fades, draws and compacts each
 * frame.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public partial class UI : MonoBehaviour {
	public virtual void  ShowVotableGuildNews (){
		ShowGuildNews();
		// Controls stay greyed out while wwwVote is non-null, which SubmitVote keeps through the
		// request and its three-second hold, so clicks in that window are ignored.
		GUI.enabled=wwwVote==null;
		GUILayout.BeginHorizontal(GUILayout.Width(360));
				// newVote starts equal to the stored vote, so a request is only started when a
				// toggle other than the current one is clicked.
				String selectedVote=PlayerPrefs.GetString("Vote");{}
				String newVote=selectedVote;{}
				// The toggle for the current vote returns true on every frame; the second test
				// keeps that from counting as a new click.
				if (GUILayout.Toggle(selectedVote=="UseWishes",(selectedVote=="UseWishes"?new GUIContent("Use Wishes",voteMarker):new GUIContent("Use Wishes")),menuDualButtonStyle) && selectedVote!="UseWishes") {
					newVote="UseWishes";
				}
				GUILayout.FlexibleSpace();
				if (GUILayout.Toggle(selectedVote=="UseSuggestions",(selectedVote=="UseSuggestions"?new GUIContent("Use Suggestions",voteMarker):new GUIContent("Use Suggestions")),menuDualButtonStyle) && selectedVote!="UseSuggestions") {
					newVote="UseSuggestions";
				}
				// If both toggles report a click in one frame, the later assignment wins and only
				// one vote is submitted.
				if (selectedVote!=newVote) {
					StartCoroutine(SubmitVote("WishesOrSuggestions",newVote));
				}
		GUILayout.EndHorizontal();
		GUI.enabled=true;
	}
	
	public static void  SendBugReportDirect (String subject){
		// Uses the static instance and the current dungeon save, so it can be called from anywhere
		// without a UI reference.
		instance.StartSendBugReportDirect(Dungeon.instance.CurrentGameSaveData(),subject);
	}
	
	public virtual void  StartSendBugReportDirect (String gamedata,String message){
		StartCoroutine(SendBugReportDirect(gamedata,message));
	}
	
	public virtual IEnumerator  SendBugReportDirect (String gamedata,String message){
		pastebin=null;
		// Extra UI state is appended to the save text before upload.
		gamedata+=ExtraSaveData();{}
		// The key is the same email hash as GuildEmailHash's first branch, but it is computed here
		// without the AllowWebLogin check.
		pastebin=Pastebin.Paste((String)new MD5(guildEmail+"K310"),message,gamedata);
		// The request is kept in the pastebin field; yielding on it lets callers that
		// StartCoroutine this resume only after the upload finishes.
		yield return pastebin;
	}
	
	public virtual IEnumerator  PostGameFile (String gamedata){
		YieldInstruction y=DoModalInputDialog("Upload Game","Nick of use game to download.","Cancel","Upload");
		// The prefill is written after the dialog is set up; DoInputDialog, for one, clears
		// inputText during setup.
		inputText=Dungeon.lastLoadedUserID;
		yield return y;
		// Answer 1 is the second button, "Upload"; Cancel gives 0 and skips the upload.
		if (messageAnswer==1) yield return StartCoroutine(SendBugReportDirect(gamedata,"upload\n"+inputText));
		}
	
	public virtual IEnumerator  SendBugReport (String gamedata,bool screenshot,bool newWindow){
		return new BugReportGenerator(gamedata,screenshot,this).GetEnumerator();
	}
	
	public virtual void  RefreshGuildHighScores (){
		// Clearing the field releases the busy flag, so the next refresh can start at once.
		wwwGuildHighScores=null;
	}
	
	/// <summary>
	/// When not logged in, this only clears the shared field. On failure it builds a one-entry list
	/// whose character text carries the error, so the score table shows the error instead of going
	/// blank.
	/// </summary>
	public virtual IEnumerator  RefreshGuildFriendHighScores (){
		if (LoggedIn()) {
			wwwGuildHighScores=new WWW(welrevex.ScriptUrl("gamestats",new String[]{
				"guildfriends=on",
				"fmt=simple",
				}.Concat(LoginParams()).ToArray()));
			yield return wwwGuildHighScores;
			if (!string.IsNullOrEmpty(wwwGuildHighScores.error)) {
				Debug.LogError(wwwGuildHighScores.error);
				guildFriendHighScores=new HighScore[1];
				guildFriendHighScores[0]=new HighScore();
				guildFriendHighScores[0].character="Error "+wwwGuildHighScores.error;
			} else {
				guildFriendHighScores=Player.ParseHighScores(wwwGuildHighScores.text,true);
			}
			// The field stays non-null for ten seconds after the reply, which throttles repeat
			// refreshes.
			yield return new WaitForSeconds(10);
		}
		wwwGuildHighScores=null;
	}
	
	/// <summary>
	/// Shares wwwGuildHighScores with the friends refresh, so either one running holds the busy
	/// flag for both; this one holds it for five seconds.
	/// </summary>
	public virtual IEnumerator  RefreshUserHighScores (){
		if (LoggedIn()) {
			wwwGuildHighScores=new WWW(welrevex.ScriptUrl("gamestats",new String[]{
				"user="+hsUser,
				"fmt=simple",
				}.Concat(LoginParams()).ToArray()));
			yield return wwwGuildHighScores;
			if (!string.IsNullOrEmpty(wwwGuildHighScores.error)) {
				Debug.LogError(wwwGuildHighScores.error);
				userHighScores=new HighScore[1];
				userHighScores[0]=new HighScore();
				userHighScores[0].character="Error "+wwwGuildHighScores.error;
			} else {
				userHighScores=Player.ParseHighScores(wwwGuildHighScores.text,true);
			}
			yield return new WaitForSeconds(5);
		}
		wwwGuildHighScores=null;
	}
	
	/// <summary>
	/// There are three outcomes. A set email with web login allowed is hashed with its suffix;
	/// otherwise, with no key, the result is String.Empty; otherwise the key plus its suffix is
	/// hashed twice. Votes and game downloads send this value.
	/// </summary>
	public virtual String GuildEmailHash (){
		return 
			(!string.IsNullOrEmpty(guildEmail) && AllowWebLogin())
			? (String)new MD5(guildEmail+"K310")
			: (String.IsNullOrEmpty(guildKey))
		 		? String.Empty
		 		: (String)new MD5((String)new MD5(guildKey+"DS200"));
	}
	
	public virtual IEnumerator  SubmitVote (String ballot,String vote){
		if (LoggedIn()) {
			wwwVote=new WWW(welrevex.ScriptUrl("vote",new String[]{
					"emailhash="+GuildEmailHash(),
					"ballot="+ballot,
					"vote="+vote,
					}
					));
			yield return wwwVote;
			if (!string.IsNullOrEmpty(wwwVote.error)) {
				Debug.LogError(wwwVote.error);
			} else {
				// The server's reply, not the clicked choice, becomes the stored vote and decides
				// which toggle is marked. On error the old vote stays selected.
				PlayerPrefs.SetString("Vote",wwwVote.text);
			}
			yield return new WaitForSeconds(3);
			}
		wwwVote=null;
	}
	public static void  OfferJoinGuild (){
		mode=UIMode.Menus;
		// Switches the UI into menu mode before entering the target menu, so the menu draws even
		// when called from gameplay.
		GoInto(Menu.JoinGuildFromWazCreature);
		}
	
	public static void  OfferLoginGuild (){
		mode=UIMode.Menus;
		GoInto(Menu.EnterGuildInfoFromWazCreature);
		}
	public static void  OpenURL (String url,bool newwindow){
		if (Application.isEditor) { // always prefer a new window in editor, because play mode covers entire window
			Debug.LogWarning("Open URL "+url);
			Application.OpenURL(url);
		} else if (newwindow && Application.isWebPlayer) {
			// The URL is escaped because it is placed inside a single-quoted JavaScript string.
			Application.ExternalEval("window.open('"+JsStringContent(url)+"','_blank')");
		} else {
			Debug.LogWarning("Open URL "+url);
			Application.OpenURL(url);
			}
		}
	
	/// <summary>
	/// Backslashes are escaped first so the backslashes added by later replacements are not doubled
	/// again. For example, a'b becomes a\'b. Angle brackets become \x3C and \x3E so the text cannot
	/// close a script tag, and U+2028 and U+2029 are escaped because they end lines in JavaScript
	/// string literals. Null yields an empty string.
	/// </summary>
	private static String JsStringContent (String s){
		if (s==null) return String.Empty;
		return s.Replace("\\","\\\\")
			.Replace("'","\\'")
			.Replace("\"","\\\"")
			.Replace("\n","\\n")
			.Replace("\r","\\r")
			.Replace("<","\\x3C")
			.Replace(">","\\x3E")
			.Replace("\u2028","\\u2028")
			.Replace("\u2029","\\u2029");
	}
	
	public static void  DoHelp (String page){
		if (Application.isWebPlayer) {
			// Opens or reuses a single named help window and focuses it where the browser supports
			// focus.
			Application.ExternalEval("newwin=window.open('/games/WazHack/help/"+JsStringContent(page)+".html','WazHackHelp','height=650,width=550,left=10,top=10,resizable=yes,scrollbars=yes,toolbar=yes,menubar=no,location=no,directories=no,status=yes'); if (window.focus) {newwin.focus()}");
		} else {
			Application.OpenURL("http://www.game-site.example/games/WazHack/help/"+page+".html");
		}
	}
	
	/// <summary>
	/// Leaves fullscreen so the browser is visible, gets a purchase key from the server, and opens
	/// the PayPal checkout page with the key as the custom field. When buying for oneself
	/// (newFriend empty), it then polls an anonymous login with that key until the account is
	/// registered. When buying for a friend, it only clears newFriend.
	/// </summary>
	public virtual IEnumerator  DoPayPal (bool newwindow){
		bool fs = Screen.fullScreen; 
		Screen.fullScreen = false;
		paypalError=String.Empty;
		WWW www=new WWW(welrevex.KeyGenUrl(newFriend));
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.LogError(www.error);
			paypalError="Server Problem. Try again later.";
			yield break;
		}
		// A reply of "RETRY" means the key was not issued. The coroutine stops with a user-facing
		// message, like a network error.
		if (www.text=="RETRY")  {
			paypalError="Server Busy. Try again later.";
			yield break;
		}
		var key=www.text;
		String url=null;
		// The Next server version sends purchases to the PayPal sandbox instead of the live site.
		if (serverVersion==ServerVersion.Next) {
			url="https://www.sandbox.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_SANDBOX_BUTTON_ID&custom="+key;
		} else {
			url="https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID&custom="+key;
			}
		OpenURL(url,newwindow);
		yield return new WaitForSeconds(8);
		if (string.IsNullOrEmpty(newFriend)) {
			int wait=0;
			// wait counts only the 3-second sleeps, not the time LoginAnon takes, so this allows
			// up to 200 polls and the real time can exceed ten minutes.
			while (wait<600) {
				yield return StartCoroutine(welrevex.LoginAnon(key));
				if (welrevex.IsRegistered()) {
					guildEmail=welrevex.loginNames[1];
					guildNick=welrevex.loginNames[0];
					guildNickTry=guildNick;
					PlayerPrefs.SetString("guildEmail",guildEmail);
					// The stored password is cleared and the purchase key saved in its place;
					// everything is flushed with PlayerPrefs.Save at once.
					PlayerPrefs.SetString("guildPassword",string.Empty);
					PlayerPrefs.SetString("guildKey",key);
					PlayerPrefs.Save();
					Player.MakeWazHappy();
					// Fullscreen is toggled back only if the current state differs from the one on
					// entry.
					if (Screen.fullScreen != fs) ToggleFullScreen();
					yield break;
				} else {
					// Leaving the waiting menu cancels polling quietly, without setting
					// paypalError.
					if (menu!=Menu.WaitingForPaypal) yield break;
					yield return new WaitForSeconds(3);
					wait+=3;
					}
			}
			paypalError="Timed out. Try again later. If you purchased, you will receive an email with login details.";
		} else {
			newFriend=string.Empty;
		}
	}
	
	public virtual IEnumerator  DownloadGame (){
		// The dialog is started and awaited in one step; answer 1 is "Download", and anything else
		// returns to the main menu.
		yield return DoModalInputDialog("Download Game","ID of game to download. Note: due to a bug, you need at least 1 saved game. It may be lost.","Cancel","Download");
		if (messageAnswer!=1) {
			GoBackTo(Menu.Main);
			yield break;
		}
		WWW www=Pastebin.Get(
			GuildEmailHash(),
			PlayerPrefs.GetString("guildPassword"),
			inputText
			);
		yield return www;
		var r=www.text;
		// Only a reply starting with "WazHack" is treated as save data. Any other reply, including
		// an empty one, goes to FatalError with the URL and body.
		if (r.StartsWith("WazHack")) {
			Debug.Log("Loaded "+inputText);
			// Queues the text for the dungeon loader and forces the player to load alive before
			// switching to the loading menu.
			Dungeon.SetStringToLoad(r);
			Dungeon.testNoLoader=false;
			Dungeon.forceLoadPlayerAlive=true;
			GoInto(Menu.Loading);
		} else {
			FatalError(www.url+": "+r);
		}
	}
	
	public virtual IEnumerator  LoadCurrentVersion (){
		WWW www = new WWW("/games/WazHack/WazHack.unity3d");
		yield return www;
	    www.LoadUnityWeb();
		// we hold onto the compartment; the load may not actually happen until we are even destroyed
		yield return null;
		// Reached only if LoadUnityWeb has not yet replaced the running content one frame later.
		FatalError("Failed to load current version.\nR.I.P. "+loadPending.name+"\n\n"+www.error);
	}
	
	public virtual IEnumerator  LoadOldVersion (){
		// The archive path is built from the pending save's version, so loadPending must be set
		// before this starts.
		WWW www = new WWW("/games/WazHack/Old/"+loadPending.version+".unity3d");
		yield return www;
	    www.LoadUnityWeb();
		// we hold onto the compartment; the load may not actually happen until we are even destroyed
		yield return null;
		FatalError("Failed to load old version.\nR.I.P. "+loadPending.name+"\n\n"+www.error);
	}
	
	public virtual IEnumerator  UpdateQuality (){
		// The flag stops overlapping runs when quality changes fire several times in a row.
		if (updatingQuality) yield break;
		updatingQuality=true;
		yield return null; // resolution change may not be immediate
		yield return null; // and may need a couple frames
		yield return null; // but it doesn't harm and can't hurt
		updatingQuality=false;
		buttonBar=null; // force button bar to be re-made
		Util.BroadcastMessageAll("OnQualityChanged"); // get textures swapped out
	}
	
	/// <summary>
	/// Runs for the component's lifetime, polling every 0.1 s. Any change in width, height or
	/// fullscreen rebuilds the button bar and recomputes the camera's normal field of view.
	/// </summary>
	public virtual IEnumerator  MonitorResolution (){
		int w=Screen.width;
		int h=Screen.height;
		bool fs = Screen.fullScreen;
		while (true) {
			yield return new WaitForSeconds(0.1f);
			if (w!=Screen.width || h!=Screen.height || fs!=Screen.fullScreen) {
				w=Screen.width;
				h=Screen.height;
				fs = Screen.fullScreen;
				buttonBar=null; // force button bar to be re-made
				cameraVisualControls.CalculateNormalFOV();
			}
		}
	}
	
	/// <summary>
	/// Each frame alpha drops by deltaTime/floatingTextTime. With floatingTextTime 2 and a starting
	/// alpha of 1.5 (1 plus floatingTextOverAlpha 0.5), a text lasts 3 s. All shadows are drawn
	/// before any main text, so no shadow covers another text.
	/// </summary>
	public virtual void  UpdateFloatingTexts (){
		if (floatingTexts.Length==0) return;
		int clearing=0;
		Camera cam=Camera.main;
		// update/discard existing ones
		for (var i = 0; i < floatingTexts.Length; i++) {
			FloatingText ft=floatingTexts[i];
			ft.color.a-=Time.deltaTime/floatingTextTime;
			if (ft.color.a<=0) {
				// Alpha is pinned to exactly 0 so the compaction pass, which tests <=0, drops the
				// same items counted here.
				ft.color.a=0;
				clearing++;
				continue;
				}
			ft.UpdateRect(cam,floatingTextHSpeed,floatingTextVSpeed,floatingTextWaveSpeed);
			ft.Draw(floatingTextShadowStyle);
		}
		for (var i = 0; i < floatingTexts.Length; i++) {
			FloatingText ft=floatingTexts[i];
			ft.Draw(floatingTextStyle);
			}
		// compact
		if (clearing>0) {
			// The new array is sized exactly: for 5 texts with 2 faded, it holds 3.
			FloatingText[] newOnes=new FloatingText[floatingTexts.Length-clearing];
			int j=0;
			for (var i = 0; i < floatingTexts.Length; i++) {
				FloatingText ft=floatingTexts[i];
				if (ft.color.a<=0) continue;
				newOnes[j++]=ft;
			}
			floatingTexts=newOnes;
		}
		// leave it clean
		GUI.color=Color.white;
	}
	
	public static void AddFloatingText(Vector3 pos, String text, Color color) {
		// Nothing is shown before the game starts or while silent is non-zero.
		if (gameStarted && instance.silent==0) {
			color.a+=instance.floatingTextOverAlpha;
			// Existing texts near the same x are nudged up so the new one does not overlap them.
			// Each add builds a new array.
			foreach (var ft in instance.floatingTexts) ft.MoveUpIfNearX(pos.x);
			instance.floatingTexts=instance.floatingTexts.Concat(new FloatingText[]{new FloatingText(pos,text,color)}).ToArray();
		}
	}
	
	public static void AddFloatingText(Vector3 pos, String text, bool good) {
		AddFloatingText(pos,text,(!good)
			?instance.floatingTextBadColor
			:instance.floatingTextGoodColor
			);
	}
	
	public static void ShowChange(Creature c, String text, bool good) {
		if (c.IsDead()) return;
		// good is taken from the player's side. A change marked good on a monster gets the bad
		// colour, and on the player the good colour.
		AddFloatingText(
			c.transform.position+new Vector3(0,c.monsterType.ySize,0), 
			text,
			(good == (c==Player.creature))
		);
	}
	
	public static void ShowChange(Creature c, String text, int amount) {
		if (c.IsDead()) return;
		// Sign and side together pick the colour. The player or a tame creature gaining 5 shows
		// "+5" in the good colour, and losing 3 shows "-3" in bad. An untamed monster losing 3
		// shows good. Zero gives neutral on the player's side but bad on an untamed monster.
		AddFloatingText(
			c.transform.position+new Vector3(0,c.monsterType.ySize,0), 
			text+" "+(amount>=0?"+"+amount.ToString():amount.ToString()),
			(amount<0 != (c.IsPlayer() || c.tame.On()))
				? amount==0
					? instance.floatingTextNeutralColor
					: instance.floatingTextGoodColor
				: instance.floatingTextBadColor
		);
	}
	
	public virtual void  OnEnable (){
	}
	/// <summary>
	/// Disconnects networking and unregisters the log callback when the component is disabled.
	/// </summary>
	public virtual void  OnDisable (){
		StopNetwork();
		Application.RegisterLogCallback(null);
	}
	
	public virtual void  StopNetwork (){
		Network.Disconnect();
		MasterServer.UnregisterHost();
	}
	
	/// <summary>
	/// Two noisy engine message prefixes are dropped. Everything else goes to the log window with a
	/// timestamp. In debug builds every type except plain Log also pops a quick message: warnings
	/// in light blue, all others in red.
	/// </summary>
	public virtual void  HandleLog (String logString,String stackTrace,LogType type){
		if (logString.StartsWith("PhysicsSDK:")) return;
		if (logString.StartsWith("Profiler is")) return;
		if (logWindow!=null) logWindow.Add(System.DateTime.Now.ToString()+": "+logString+"\n"+stackTrace);
		QuickMessage qm;
		if (Debug.isDebugBuild && type!=LogType.Log) {
			qm=DoQuickMessage(logString);
			if (qm!=null)
				if (type==LogType.Warning) qm.color=new Color(0.6f,0.7f,1);
				else                        qm.color=Color.red;
			}
		}
	
	public static float MoveIndicatorToWorldPosition (Transform indicator,Vector3 worldPos){
		// Infinite ranges make the range test always pass, so the result is 1 when on screen or
		// the shrink factor when clipped.
		return MoveIndicatorToWorldPosition(indicator,worldPos,new Vector2(float.PositiveInfinity,float.PositiveInfinity));
	}
	/// <summary>
	/// Projects the target to viewport space. If it lies outside the 0.01–0.99 margin, the point
	/// slides along the line from the player's head toward the target until it reaches the margin.
	/// The edges are checked left, bottom, right, top, each on the already clamped point, so a
	/// corner target can be clamped twice.
	/// </summary>
	public static float MoveIndicatorToWorldPosition (Transform indicator,Vector3 worldPos,Vector2 maxRange){
		// determine vector to target, in screen coordinates
		Vector3 here = Player.creature.HotSpot("Head");
		Vector3 center = Camera.main.WorldToViewportPoint(here);
		Vector3 diff=worldPos-here;
		// determines which side of screen to put it on
		Vector3 pointer = Camera.main.WorldToViewportPoint(worldPos);
		Vector3 orig = pointer;
		bool clipped=false;
		if (pointer.x<0.01f) {
			// With the head at (0.5,0.5) and the target at (-0.5,0), m is 0.5, y becomes 0 +
			// 0.5·(0.01+0.5) ≈ 0.255, and x becomes 0.01.
			float m=(pointer.y-center.y) / (pointer.x-center.x);
			pointer.y=0.01f*m+pointer.y-pointer.x*m;
			pointer.x=0.01f;
			clipped=true;
			}
		if (pointer.y<0.01f) {
			float m=(pointer.x-center.x) / (pointer.y-center.y);
			pointer.x=0.01f*m+pointer.x-pointer.y*m;
			pointer.y=0.01f;
			clipped=true;
			}
		if (pointer.x>0.99f) {
			float m=(pointer.y-center.y) / (pointer.x-center.x);
			pointer.y=0.99f*m+pointer.y-pointer.x*m;
			pointer.x=0.99f;
			clipped=true;
			}
		if (pointer.y>0.99f) {
			float m=(pointer.x-center.x) / (pointer.y-center.y);
			pointer.x=0.99f*m+pointer.x-pointer.y*m;
			pointer.y=0.99f;
			clipped=true;
			}

		float distortSize=1;

		if (clipped) {
			worldPos=Camera.main.ViewportToWorldPoint(pointer);
			// This is the ratio of squared viewport distances from the screen centre, clamped to
			// original. For the example above it is 0.300/1.25 ≈ 0.24, so far targets give small
			// values.
			distortSize=(pointer - new Vector3(0.5f,0.5f,pointer.z)).sqrMagnitude / (orig - new Vector3(0.5f,0.5f,orig.z)).sqrMagnitude;
			}
		indicator.position=worldPos;
		// The range test uses the unclamped world offset from the head, computed before any
		// clipping.
		return (Mathf.Abs(diff.x)<=maxRange.x && Mathf.Abs(diff.y)<=maxRange.y) ? distortSize : 0;
		}


	public virtual void InputTextGUIBugReport(){
		GUILayout.BeginHorizontal();
		GUILayout.Label("Your email:",GUILayout.ExpandWidth(false));
		inputText=input.TextField(inputText);
		GUILayout.EndHorizontal();
		inputText2=input.TextArea(inputText2,2000,GUILayout.Height(200));
	}
	
	public virtual bool InputTextGUIBugReportButtonCheck(int button) {
		return button==0 || IsAdmin() || (inputText.IndexOf("@"[0])>0 && inputText.IndexOf("."[0])>0 && inputText2.Length>10);
	}
	
	public virtual void InputTextGUI(){
		if (inputMultiline)
			inputText=input.TextArea(inputText,2000,GUILayout.Height(200));
		else
			inputText=input.TextField(inputText,100);
	}
	
	public virtual void InputTextConfirm(int button){
		messageAnswer=button;
		// Only dialogs with more than one button notify the player code; Cancel also wipes the
		// typed text.
		if (messageAnswers.Length>1) {
			if (button==0) inputText=string.Empty;
			Player.MessageAnswered(button);
		}
	}
	
	public static void DoInputDialog(String title,String message,String cancel,String button){
		// Put up dialog that has a text entry box
		messageTitle=Capitalize(title);
		messageText=message;
		messageAnswers=new String[]{cancel,button};
		messageAnswer=-1;
		messageCreature=null;
		inputText=inputText2=string.Empty; // this is set as default input
		inputMultiline=false;
		firstInputCycle=true;
		guiIgnoreReturn=false;
		guiFunction=instance.InputTextGUI;
		guiFunctionAnswerValidator=null;
		guiConfirm=instance.InputTextConfirm;
		input.SetFocus(0);
		mode=UIMode.Function;
		System.GC.Collect();
	}
	
	public virtual void ItemKnowledgeGUI(){
		// A player-owned weapon with weapon knowledge above 2 is silently identified here, so the
		// identified branch runs in the same frame and an appraisal is shown.
		bool rate=knowledgeItem.type.category==ItemCategory.Weapon 
			&& knowledgeItem.owner.IsPlayer() 
			&& Player.weaponKnowledge.Value()>2;
		if (rate) knowledgeItem.IdentifySilently();
		if (knowledgeItem.type.identified) {
			if (!string.IsNullOrEmpty(knowledgeItem.type.description)) GUILayout.Label(Sentencify(knowledgeItem.type.description),labelCenterWrapStyle);
			if (rate) GUILayout.Label(knowledgeItem.AppraisalOfWeapon(),labelCenterWrapStyle);
			else if (string.IsNullOrEmpty(knowledgeItem.type.description)) GUILayout.Label(Sentencify(Dungeon.categoryKnowledge[(int)knowledgeItem.type.category]),labelCenterWrapStyle);
		} else {
			GUILayout.Label(Sentencify(Dungeon.categoryKnowledge[(int)knowledgeItem.type.category]),labelCenterWrapStyle);
			if (!knowledgeItem.type.othersLookIdentical) {
				GUILayout.Label("Knowledge of "+knowledgeItem.LabelX()+":");
				inputText=input.TextField(inputText,100);
				// The hint is drawn over the text field's rect only while the field is empty.
				if (string.IsNullOrEmpty(inputText)) GUI.Label(GUILayoutUtility.GetLastRect(),"type anything special you know here","TextInputHint");
			} else
				GUILayout.Label("You can't tell one "+knowledgeItem.LabelX()+" from another.",labelCenterWrapStyle);
		}
		if (knowledgeItem.bucKnown) {
			BUC buc=knowledgeItem.buc;
			if (buc==BUC.Cursed) GUILayout.Label("This one is cursed. Bad things might happen if you use it.",labelCenterWrapStyle);
			else
			if (buc==BUC.Uncursed) GUILayout.Label("This one is not cursed nor blessed.",labelCenterWrapStyle);
			else
			if (buc==BUC.Blessed) 
				if (knowledgeItem.type.identified && knowledgeItem.type.identifiedName=="water") GUILayout.Label("Pouring this on some items would be more interesting!",labelCenterWrapStyle);
				else GUILayout.Label("This one is blessed. It might work a little better. Or a lot better.",labelCenterWrapStyle);
		}
	}
	public virtual void ItemKnowledgeCommit(int button){
		messageAnswer=button;
		// Any button except 0 stores the text. A one-button dialog's OK is index 0, so nothing is
		// stored; DoItemKnowledge uses that layout only when no text field is shown.
		if (button!=0) knowledgeItem.type.knowledge=inputText;
	}
	
	public static void DoItemKnowledge(Item item){
		// Put up dialog that lets player define what they know about an item in their own words
		knowledgeItem=item;
		messageTitle=Capitalize(item.LabelA());
		messageText=string.Empty;
		// Cancel/OK is offered only when the text field will be drawn: the item is unidentified
		// and can be told apart from others.
		if (!knowledgeItem.type.identified && !knowledgeItem.type.othersLookIdentical)
			messageAnswers=new String[]{"Cancel","OK"};
		else
			messageAnswers=new String[]{"OK"};
		messageAnswer=-1;
		messageCreature=null;
		inputText=item.type.knowledge; // this is set as default input
		firstInputCycle=true;
		guiIgnoreReturn=false;
		guiFunction=instance.ItemKnowledgeGUI;
		guiFunctionAnswerValidator=null;
		guiConfirm=instance.ItemKnowledgeCommit;
		mode=UIMode.Function;
	}
	
	public virtual void SerializeTo(TextTree t) {
		// Writes a count, then each escaped message under its index as the key, which Deserialize
		// reads back in the same order.
		var tl=t.Add("messagesOld");
		int n=0;
		tl.Add("count",messagesOld.Count);
		foreach (string msg in messagesOld) {
			tl.Add(n.ToString(),TextTree.EscapeString(msg));
			n++;
		}
	}
	
	public virtual void Deserialize(TextTree t) {
		if (t==null) return;
		var tl=t.Subtree("messagesOld");
		if (tl!=null) {
			int max=tl.GetInt("count");
			// Entries are appended to whatever messagesOld already holds. The queue is not cleared
			// first.
			for (int n=0;n<max;n++)
				messagesOld.Enqueue(TextTree.UnescapeString(tl.Get(n.ToString())));
			}
	}
	

	public virtual void DoChatUI(){
			svChat.Begin(GUILayout.Height(screenHeight/3));
				foreach (ChatMessage chat in chatLog) {
					GUILayout.BeginHorizontal();
						GUILayout.Label(chat.player.image,"ChatIcon");
						// The local player's own messages are drawn at 80% opacity.
						if (chat.player==networkPlayerInfo) GUI.color=new Color(1,1,1,0.8f);
						GUILayout.Label(chat.message);
						GUI.color=Color.white;
					GUILayout.EndHorizontal();
				}
			svChat.End();
			GUILayout.BeginHorizontal();
			// Either the Send button or a Return key-down sends the message, then the field is
			// cleared.
			bool enter=Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return;
			chatMessage=input.TextField(chatMessage,GUILayout.Width(500));
				if (input.Button("Send") || enter) { 
					networkPlayerInfo.SendChat(interactingWithFriend,chatMessage);
					AddChatMessage(chatMessage,networkPlayerInfo); // since network doesn't bounce the message back
					chatMessage="";
				}
			GUILayout.EndHorizontal();
	}
	
	
	public static void AddChatMessage(String msg,PlayerInfo from) {
		// Unity's object truth test skips the call when the UI or sender has been destroyed. The
		// log keeps at most maxChatLog entries, dropping the oldest, and scrolls to the newest.
		if (!instance || !from) return;
		ChatMessage newMsg=new ChatMessage();
		newMsg.player=from;
		newMsg.message=msg;
		instance.chatLog.Add(newMsg);
		if (instance.chatLog.Count>maxChatLog) instance.chatLog.RemoveAt(0);
		instance.svChat.ScrollToBottom();
	}
	
	public virtual void Main (){}
}

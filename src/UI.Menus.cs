/*
 * Draws the menu popup for the current `menu` value with Unity's immediate-mode GUI, running again
 * on every GUI event. `DoMenus` first sizes and places one popup from the menu kind and the loaded
 * level. It then opens it with `BeginPopup`, draws that menu's controls in one large switch, and
 * closes it with `EndPopup`. Menus move between each other through `GoInto`, `GoBackInMenu` and
 * `GoBackTo`, and pass intent forward in shared fields such as `nextMenu`, `gameMode`, `newFriend`
 * and `loadPending`. Network work is started as coroutines whose `WWW` fields (`wwwHelpText`,
 * `wwwCheckFriendsWithServer`, `news`, `pastebin`) are polled on later frames to show progress or
 * results. Most settings are written to `PlayerPrefs` either as they change or when the menu's
 * Back button is pressed.
 */
using UnityEngine;
using System.IO;
using System;

public partial class UI : MonoBehaviour {

void DoMenus(){ 
// Nothing is drawn and `BeginPopup` is never called when no menu is active.
if (menu == Menu.None) return;
// The preview level draws no popup, only a 50x50 close button in the top-right corner that reloads
// level 0.
if ( menu == Menu.ShowPreviewLevel ){
	if ( GUI.Button( new Rect( screenWidth-50, 0, 50, 50), crossOutIcon) )
		Application.LoadLevel(0);
	return;
	}
	
	// The popup width defaults to 450 pixels and is widened for menus with more content. For
	// example, Help and PayToProceed use 1000, and a 1280-wide screen keeps that value.
	var width = 450;
	// The title comes from `menuTitle`, indexed by the enum's integer value, so that array must
	// follow the `Menu` declaration order.
	var title = menuTitle[(int)menu];
	if ( menu == Menu.FriendInteractLive ){
		if ( interactingWithFriend )
			title = "Chat with "+interactingWithFriend.playerName;
		// Fits two trade columns side by side plus 90 pixels for padding.
		width = minimumTradeColumnWidth*2+90;
		}
	else if ( menu == Menu.Store || menu == Menu.StoreHistory )
		width = 640;
	else if ( menu == Menu.Help || menu == Menu.PayToProceed )
		width = 1000;
	// Clamps the width so that on narrow screens the popup is never wider than the screen.
	if ( width > screenWidth )
		width = (int)screenWidth;
	var rect = new Rect();
	var align = MenuAlign.Center;
	// On the title level (level 0), most menus get a box centred horizontally whose top is at
	// mid-screen and whose height is at least 450 or 60% of the screen. For example, with width
	// 450 and a 1280x720 screen, the rect is (415, 360, 450, 450). On mobile the box is aligned to
	// the bottom instead.
	if ( Application.loadedLevel == 0 && menu != Menu.Loading && menu != Menu.Store ){
		rect = new Rect( screenWidth/2-width/2, screenHeight/2, width, Mathf.Max( 450, (screenHeight*0.6f) ) );
		if ( mobile )
			align = MenuAlign.Bottom;
		}
	else if ( menu == Menu.Loading ){
		// The loading menu uses the full-screen message area so the progress text and news have
		// room.
		rect = FullscreenMessageArea();
		}
	else
		rect = new Rect( screenWidth/2-width/2, 0, width, 0 );
	BeginPopup( title, rect, align );
// `&&` binds tighter than `||`, so the version label shows in three cases. The first is the
// desktop main menu when `serverVersion` is at or after Emergency in the enum's order. The second
// is the News menu in every case. The third is the mobile Options menu when the version is at or
// after Emergency.
if ( serverVersion >= ServerVersion.Emergency && menu == Menu.Main && !mobile || (menu == Menu.News || mobile && serverVersion >= ServerVersion.Emergency && menu == Menu.Options) ) {
	if ( serverVersion == ServerVersion.Next )
		GUILayout.Label( "Preview Build "+buildVersion.text, labelCenterStyle );
	else if ( serverVersion == ServerVersion.Old )
		GUILayout.Label( "Old Version", labelCenterStyle );
	else if ( serverVersion == ServerVersion.OldSave )
		GUILayout.Label( "Old Save File Version", labelCenterStyle );
	else if ( serverVersion == ServerVersion.Emergency )
		GUILayout.Label( "Emergency Server", labelCenterStyle );
	else
		GUILayout.Label( "Build "+buildVersion.text, labelCenterStyle );
	}
	switch( menu ){
		case Menu.Main:
			// The main menu has two layouts: one for the title level (or when
			// `Dungeon.testNoLoader` is set) and one while a game is running.
			input.AllowHFocus(true);
			var dualButtonStyle = menuDualButtonStyle;
			if ( Application.loadedLevel == 0 || Dungeon.testNoLoader ){
				// A preview or unknown server build outside the editor requires a web login before
				// play. Until `welrevex` reports it is processing, the menu switches to
				// `EnterGuildInfo`.
				if ( (serverVersion == ServerVersion.Next || serverVersion == ServerVersion.Unknown ) && !Application.isEditor && !LoggedIn() && AllowWebLogin() ){
					// Only the "Logging in..." text can appear here, because this branch is
					// reached only while `IsProcessing()` is true.
					if ( welrevex.IsProcessing() )
						GUILayout.Label( welrevex.IsProcessing() ? "Logging in..." : "You need to login through the Guild Hall to play the preview.", labelCenterWrapStyle );
					else if ( Event.current.type == EventType.Repaint )
						GoInto( Menu.EnterGuildInfo );
					}
				else {
					// With one save, the game is offered directly. With several, a chooser opens
					// instead. With none, the play button reads "Play" rather than "New Game".
					var games = Dungeon.SavedGames();
					if ( games.Length == 1 ){
						if ( GameButton( "Continue ", games[0] ) )
							LoadGame( games[0] );
						GUILayout.Space(8);
						}
					else if ( games.Length > 1 ){
						if ( input.Button("Continue Game...") )
							GoInto( Menu.ChooseGame );
						GUILayout.Space(8);
						}
					// An old-save build offers a return to the current version in place of
					// starting a new game.
					if ( serverVersion == ServerVersion.OldSave ){
						if ( input.Button( "Return to Latest Version" ) )
							StartCoroutine( LoadCurrentVersion() );
						}
					else if ( input.Button( games.Length != 0 ? "New Game" : "Play" ) ){
						gameMode = GameMode.Single;
						// Three saves is the limit shown in the delete menu. Starting a fourth
						// first opens `DeleteGame`, with `nextMenu` set so the deletion continues
						// into `Starting`.
						if ( games.Length == 3 ){
							nextMenu = Menu.Starting;
							GoInto( Menu.DeleteGame );
							}
						else
							GoInto( Menu.Starting );
						}
					if ( IsAdmin() || extendedOptions )
						if ( input.Button( "Download Game" ) )
							StartCoroutine( DownloadGame() );
					}
				if ( input.Button("Multiplayer") ){
					// The friend check runs before the Multiplayer menu opens, so that menu can
					// show "Loading..." until `wwwCheckFriendsWithServer` clears.
					StartCoroutine( CheckFriendsWithServer(false) );
					GoInto( Menu.Multiplayer );
					}
				// Level 1 is loaded additively at most once per session, guarded by
				// `extrasLoaded`. It is skipped on the "Loader-Steam" level and until the streamed
				// level is available.
				if ( Application.loadedLevelName != "Loader-Steam" && Application.CanStreamedLevelBeLoaded(1) && Application.loadedLevel == 0 && !extrasLoaded ){
					extrasLoaded = true;
					Application.LoadLevelAdditiveAsync(1);
					}
				}
			else {
				// From here on is the in-game layout: "Resume Game" simply closes the UI.
				if ( BackButton("Resume Game") )
					mode = UIMode.None;
				// The save, load, restart and forced-failure buttons appear only in debug mode.
				// Load and restart switch to the Loading menu before reloading level 2, so a
				// loading screen shows during the switch.
				if ( Player.InDebugMode() ){
					GUILayout.BeginHorizontal();
					if ( input.Button( "Save Game", dualButtonStyle ) ){
						mode = UIMode.None;
						Dungeon.instance.Save();
						}
					GUILayout.FlexibleSpace();
					if ( input.Button( "Load Game", dualButtonStyle ) ){
						GoInto( Menu.Loading );
						Application.LoadLevel(2);
						}
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
					if ( input.Button( "Restart Game", dualButtonStyle ) ){
						GoInto( Menu.Loading );
						Dungeon.instance.RestartGame();
						Application.LoadLevel(2);
						}
					GUILayout.FlexibleSpace();
					// This button raises a fatal error with a fixed message rather than posting
					// anything directly.
					if ( input.Button( "Pastebin Game", dualButtonStyle ) )
						FatalError( "Forced Failure" );
					GUILayout.EndHorizontal();
						
					if ( input.Button( "Save & Reload Game" ) ){
						GoInto( Menu.Loading );
						Dungeon.instance.Save();
						Application.LoadLevel(2);
						}
					}
				// "Save & Quit" appears only while a player creature exists.
				if ( Player.creature && input.Button("Save & Quit") )
					SaveAndQuit();
				GUILayout.Space(8);
				GUILayout.BeginHorizontal( GUILayout.Width(360) );
				if ( input.Button("I found a bug...", dualButtonStyle ) )
					GoInto( Menu.BugReport );
				GUILayout.EndHorizontal();
				if ( Dungeon.gameMode != GameMode.Single && input.Button("Networking...") )
					GoInto( Menu.Networking );
				}

			// The Guild Hall/News row is hidden on mobile when there is no web login and no login.
			// In game (level 2), it is also hidden on screens 470 pixels tall or less, unless web
			// login is allowed.
			if ( !mobile || AllowWebLogin() || LoggedIn() )
				if ( Application.loadedLevel != 2 || screenHeight > 470 || AllowWebLogin() ){
					GUILayout.BeginHorizontal( GUILayout.Width(360) );
					if ( input.Button("Guild Hall", dualButtonStyle) ){
						// Guild high scores are requested before entering the Guild Hall, so the
						// data can be arriving while the menu opens.
						RefreshGuildHighScores();
						GoInto( Menu.GuildHall );
						}
					GUI.color = Color.white;
					GUILayout.FlexibleSpace();
					if ( input.Button("News", dualButtonStyle) ){
						GetNews();
						GoInto( Menu.News );
						}
					GUILayout.EndHorizontal();
					}
				
			GUILayout.BeginHorizontal( GUILayout.Width(360) );
			if ( input.Button( "Options", dualButtonStyle ) )
				GoInto( Menu.Options );
			GUILayout.FlexibleSpace();
			if ( input.Button( "Help", dualButtonStyle ) )
				DoHelp( "index" );
			GUILayout.EndHorizontal();
			
			// A Quit button appears in game and in standalone desktop builds on the title level.
			// In game with a living player creature, it reads "Give Up" and opens the player's
			// quit dialog instead of quitting.
			if ( Application.loadedLevel != 0 || (!Application.isWebPlayer && !Application.isEditor && !mobile) ) {
				if ( input.Button( Application.loadedLevel == 0 || !Player.creature ? "Quit" : "Give Up" ) ){
					mode = UIMode.None;
					if ( Application.loadedLevel == 0 || !Player.creature )
						Application.Quit();
					else
						Player.DoQuitDialog();
					}
				}
			else if ( mobile ){
				// On the mobile title screen, the hardware back key opens the quit confirmation.
				// Its events are cleared so the same press is not handled again.
				if ( Application.loadedLevel == 0 && input.back.UpEvent() ){
					input.back.ClearEvents();
					GoInto( Menu.QuitConfirm );
					}
				}
				
			break;
		case Menu.Help:
			// The help menu shows the page on top of `helpStack`. An empty stack returns to the
			// main menu, so popping the last page with Back leaves Help.
			if ( helpStack.Count == 0 )
				GoBackTo( Menu.Main );
			else {
				var page = helpStack.Peek();
				string helpText = null;
				// A page is fetched once and then read from `helpCache`. While `wwwHelpText` is
				// downloading, a percentage is shown; for example, a progress of 0.426 shows
				// "Loading... 42%".
				if ( helpCache.ContainsKey( page ) )
					helpText = helpCache[page];
				else if ( wwwHelpText != null ){
					if ( wwwHelpText.isDone ){
						// A failed download caches its error text under the page, so that page
						// keeps showing the error for the rest of the session.
						if ( !String.IsNullOrEmpty( wwwHelpText.error ) )
							helpText = wwwHelpText.error;
						else {
							helpText = wwwHelpText.text;
							// Newlines become spaces so that the greedy `.*` patterns below work
							// on one line. The next pattern then drops everything before the last
							// `<h1`.
							helpText = new System.Text.RegularExpressions.Regex("\n").Replace( helpText, " " );
							helpText = new System.Text.RegularExpressions.Regex(".*<h1").Replace( helpText, "<h1" );
							// The `<h1...>` opening tag becomes a size-40 rich-text tag, followed
							// by a newline, and the closing tag becomes `</size>`, so the page
							// heading renders large in the label.
							helpText = new System.Text.RegularExpressions.Regex(".*<h1[^>]*>").Replace( helpText, "<size=40>\n" );
							helpText = new System.Text.RegularExpressions.Regex("</h1>").Replace( helpText, "</size>" );
							}
						helpCache.Add( page, helpText );
						}
					else helpText = "Loading... "+Mathf.FloorToInt( wwwHelpText.progress*100) + "%";
					}
				else
					wwwHelpText = new WWW( "http://www.dungeon-game.example/games/help/" + page + ".html" );
				helpScroll.Begin();
				GUILayout.Label( helpText, "Help" );
				helpScroll.End();
				if ( BackButton() )
					helpStack.Pop();
				}
			break;
		case Menu.QuitConfirm:
			if ( input.Button("Quit") )
				Application.Quit();
			if ( BackButton() )
				GoBackInMenu();
			break;
		
		case Menu.ChooseGame:
			var savedGames = Dungeon.SavedGames();
			// The save list's scroll height is 55 pixels per save, capped at 190, and scaled by
			// 1.35 on mobile. For example, 2 saves on desktop give 110 and 4 saves give 190.
			spChooseGame.Begin( GUILayout.Height( (mobile ? 1.35f : 1.0f ) * Mathf.Min(190,55*savedGames.Length)) );
			for( var i = 0; i < savedGames.Length; ++i ){
				var info = savedGames[i];
				// An old-save build lists only saves at format version 216.
				if ( serverVersion == ServerVersion.OldSave && info.version != 216 )
					continue;
				// Saves whose version is not 216, or preview saves from a different build, are
				// tinted red to warn that they may not load.
				if ( info.version != 216 || (serverVersion == ServerVersion.Next && info.build != buildVersion.text) )
					GUI.color = new Color(1,0.8f,0.8f);
				if ( GameButton( string.Empty, info ) )
					LoadGame( info );
				GUI.color = Color.white;
				}
			spChooseGame.End();
			if ( input.Button("Delete Game...") ){
				nextMenu = Menu.ChooseGame;
				GoInto( Menu.DeleteGame );
				}
			GUILayout.Space(6);
			if ( BackButton() )
				GoBackInMenu();
			break;
		case Menu.Multiplayer:
			// `disabledMultiplayerSpawn` hides the New Game and friend list only in the
			// logged-in-without-friends case. When not logged in, those controls are still drawn
			// but disabled.
			var disabledMultiplayerSpawn = false;
			if ( !LoggedIn() ){
				if ( welrevex.IsProcessing() )
					GUILayout.Label( new GUIContent( "Logging in...", BusyIcon() ) );
				else if ( mobile )
					if ( AllowWebLogin() ){
						if ( input.Button("Guild Hall") )
							GoInto( Menu.GuildHall );
						}
					else {
						GUILayout.Label( "You need the full version play multiplayer.", labelCenterWrapStyle );
						BuyButton("Upgrade to full dungeon");
						}
				else {
					GUILayout.Label( "You need to be a Guild Member to play multiplayer.", labelCenterWrapStyle );
					if ( input.Button("3 memberships for $12...") )
						OpenURL( "http://www.dungeon-game.example/buy", false );
					if ( input.Button("Guild Hall") )
						GoInto( Menu.GuildHall );
					}
				// `GUI.enabled` stays false for every control drawn after this point until it is
				// reset before the help button below.
				GUI.enabled = false;
				}
			else if ( guildFriends == null || guildFriends.Length == 0 ){
				if ( wwwCheckFriendsWithServer != null)
					GUILayout.Label( new GUIContent( "Loading...", BusyIcon() ) );
				else {
					// An empty `guildKey` means purchases need upgrading. Restoring transactions
					// and showing `Purchasing` handles that.
					if ( string.IsNullOrEmpty( guildKey ) ){
						GUILayout.Label( "Your purchases need to be upgraded (for free) to work with multiplayer.", labelCenterWrapStyle );
						if ( input.Button("Upgrade") ){
							InAppBilling.RestoreTransactions();
							GoInto( Menu.Purchasing );
							}
						}
					else {
						GUILayout.Label( "You need to set a Nickname "+" and add friends in the Guild Hall before you can play multiplayer.", labelCenterWrapStyle );
						if ( String.IsNullOrEmpty( guildNick ) ){
							if ( input.Button("Guild Hall") )
								GoInto( Menu.GuildHall );
							}
						else if ( input.Button("Guild Friends") )
							GoInto( Menu.GuildFriends );
						}
					disabledMultiplayerSpawn = true;
					GUILayout.Space(10);
					}
				GUI.enabled = false;
				}
			if ( !disabledMultiplayerSpawn ){
				if ( input.Button("New Game") ){
					gameMode = GameMode.CoOp;
					GoInto( Menu.MultiplayerSetup );
					}
				if ( LoggedIn() && guildFriends != null && guildFriends.Length > 0 ){
					spMultiplayer.Begin(GUILayout.Height(220));
					for( var i = 0; i < guildFriends.Length; ++i ){
						// The player's own nick appears in the friend list and is skipped here.
						if ( guildFriends[i].nick == guildNick )
							continue;
						if ( guildFriends[i].memberPending )
							GUILayout.Label( new GUIContent( guildFriends[i].nick, BusyIcon() ), "LabelIcon" );
						else if ( guildFriends[i].member ){
							string noSaveReason = null;
							// For each member friend, one of three outcomes applies. An invite at
							// save version 216 gives a play button. An invite at another version
							// reports "different version". A finished invite looks for a local
							// save with the same seed. A friend with no invite seed reports "no
							// game started".
							if ( guildFriends[i].invitegameseed != 0 )
								if ( guildFriends[i].invitestatus == "invited" )
									if ( guildFriends[i].invitesaveversion == 216 ){
										if ( input.Button( "Play "+gameModeLabel[(int)guildFriends[i].invitetype]+" - "+guildFriends[i].nick ) ){
											var games = Dungeon.SavedGames();
											// Accepting an invite with three local saves first
											// opens `DeleteGame`, which then returns to this menu
											// through `nextMenu`.
											if ( games.Length == 3 ){
												nextMenu = Menu.Multiplayer;
												GoInto( Menu.DeleteGame );
												}
											else
												StartCoroutine( UseFriendInvite( guildFriends[i] ) );
											}
										}
									else
										noSaveReason = "different version";
								else {
									// The "finished" reason is cleared if a matching local save is
									// found, so the label is shown only when no save with that
									// seed exists.
									noSaveReason = "you already finished";
									foreach( var savedGame in Dungeon.SavedGames() ){
										if ( savedGame.seed == guildFriends[i].invitegameseed ){
											if ( GameButton( "", savedGame, gameModeLabel[(int)guildFriends[i].invitetype]+" with "+guildFriends[i].nick ) )
												LoadGame(savedGame);
											noSaveReason = "";
											}
										}
									}
							else
								noSaveReason = "no game started";
							if ( !string.IsNullOrEmpty(noSaveReason) )
								GUILayout.Label( guildFriends[i].nick+" - "+noSaveReason );
							}
						}
					spMultiplayer.End();
					}
				}
			GUILayout.Space(6);
			GUILayout.BeginHorizontal();
			// Refresh is disabled and shows a busy icon while a friend check is in flight, so only
			// one check runs at a time.
			if ( wwwCheckFriendsWithServer != null )
				GUI.enabled = false;
			if ( input.Button( wwwCheckFriendsWithServer == null ? new GUIContent("Refresh") : new GUIContent("Refresh", BusyIcon() ), "UnspacedButton", GUILayout.Width(100)) )
				StartCoroutine( CheckFriendsWithServer(true) );
			GUI.enabled = true;
			var helpButtonStyle = new GUIStyle("UnspacedButton");
			if ( input.Button( "Help", helpButtonStyle ) )
				DoHelp( "multiplayer" );
			if ( BackButton(helpButtonStyle) )
				GoBackInMenu();
			GUILayout.EndHorizontal();
			break;
					
		case Menu.MultiplayerSetup:
			// The two toggles act as a radio pair: CoOp counts as selected for any mode other than
			// Compete. The description is looked up by the mode's integer value.
			if ( input.Toggle( gameMode != GameMode.Compete, gameModeLabel[1] ) )
				gameMode = GameMode.CoOp;
			if ( input.Toggle( gameMode == GameMode.Compete, gameModeLabel[2] ) )
				gameMode = GameMode.Compete;
			GUILayout.Label( gameModeDescription[(int)gameMode], labelSmallWrapStyle );
			var existingGames = Dungeon.SavedGames();
			if ( input.Button("Start") )
				if ( existingGames.Length == 3 ){
					nextMenu = Menu.Starting;
					GoInto( Menu.DeleteGame );
					}
				else
					GoInto( Menu.Starting );
			GUILayout.Space(6);
			if ( BackButton() ){
				// Backing out resets the mode to single player so a later single-player start is
				// not left in co-op.
				gameMode = GameMode.Single;
				GoBackInMenu();
				}
			break;
		case Menu.Networking:
			if ( !LoggedIn() ){
				GUILayout.Label( "(requires Guild Membership)" );
				GUI.enabled = false;
				}
			// The server ID label shows `serverid` without its first 8 characters, and only when
			// there is something after them.
			if ( Dungeon.gameMode != GameMode.Single && serverid.Length > 8 )
				GUILayout.Label( "Server ID: "+serverid.Substring(8) );
			if ( Network.isServer || Network.isClient ){
				GUILayout.Label( PlayerInfo.all.Length + " players connected" );
				if ( input.Button( Network.isServer ? "Stop Server" : "Disconnect from Server" ) )
					StopNetwork();
				}
			else if ( Dungeon.gameMode != GameMode.Single ){
				if ( !String.IsNullOrEmpty( networkError ) )
					GUILayout.Label( networkError, labelWrapStyle );
				// Connect is disabled while a friend check or game-sharing check is running.
				if ( wwwCheckFriendsWithServer != null || checkingGameSharing )
					GUI.enabled = false;
				if ( input.Button( "Connect" ) )
					StartCoroutine( CheckGameSharing() );
				GUI.enabled = LoggedIn();
				}
			GUI.enabled = true;
			if ( input.Button( "Advanced" ) ){
				// `mode` is set to `Menus` so the advanced setup opens as a menu even when this
				// menu was reached from in game.
				mode = UIMode.Menus;
				GoInto( Menu.AdvancedNetworkSetup );
				}
			GUILayout.Space(6);
			if ( input.Button( "Resume Game" ) )
				mode = UIMode.None;
			break;
		case Menu.AdvancedNetworkSetup:
			GUILayout.Label( "Advanced setup allows players to connect directly to each other. This is useful if the Master Server is not available, or if you are operating in a private network. You will need to ensure that your router is configured to allow the connection, but you knew that or you would not be here.", labelWrapStyle );
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Port:", GUILayout.Width(100) );
			// `int.TryParse` writes 0 to `serverPort` when the text does not parse, so clearing
			// the field or typing letters sets the port to 0.
			int.TryParse( input.TextField( serverPort.ToString() ), out serverPort );
			var e = NetworkConnectionError.NoError;
			if ( input.Button( "Host" ) ){
				StopNetwork();
				var useNat = false;
				// Hosting accepts up to 32 connections without NAT. Any existing connection is
				// stopped first, and on success the UI closes. A failure is shown for 20 seconds.
				e = Network.InitializeServer(32, serverPort, useNat);
				if ( e == NetworkConnectionError.NoError  )
					mode = UIMode.None;
				else
					DoQuickMessage( "Network: "+e, 20 );
				}
			GUILayout.EndHorizontal();
				
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Server IPv4:", GUILayout.Width(100) );
			serverAddr = input.TextField( serverAddr );
			if ( input.Button( "Join" ) ){
				// The typed address is saved before connecting, so it can be offered again next
				// time.
				PlayerPrefs.SetString( "serverAddr", serverAddr );
				StopNetwork();
				// A `HostData` is built by hand for a direct, non-NAT connection to the single
				// typed IPv4 address and port. Its other string fields are left empty.
				var hostInfo = new HostData();
				hostInfo.useNat = false;
				hostInfo.ip = new string[] { serverAddr };
				hostInfo.port = serverPort;
				hostInfo.gameType = String.Empty;
				hostInfo.gameName = String.Empty;
				hostInfo.guid = String.Empty;
				hostInfo.comment = String.Empty;
				e = Network.Connect( hostInfo );
				if ( e == NetworkConnectionError.NoError )
					mode = UIMode.None;
				else
					DoQuickMessage( "Network: "+e, 20 );
				}
			GUILayout.EndHorizontal();
			GUILayout.Space(6);
			if ( BackButton() )
				GoBackInMenu();
			break;
		case Menu.GuildHall:
			if ( !AllowWebLogin() ){
				// When web login is not allowed and the player is not logged in, mobile shows a
				// buy button. Desktop shows a demo notice whose button clears the stored
				// `guildKey` before opening the store page.
				if ( !LoggedIn() )
					if ( mobile )
						BuyButton( "Buy Full Acesss" );
					else {
						GUILayout.Label( "This is the Demo", labelBigCenterStyle );
						if ( input.Button( "Buy Full Game" ) ){
							PlayerPrefs.SetString( "guildKey", String.Empty );
							OpenURL( storeUrl, true );
							}
						}
				}
			else if ( welrevex.IsProcessing() || welrevex.IsRegistered() ){
				GUILayout.BeginHorizontal();
				GUILayout.Label( "Guild Email:", GUILayout.Width( 120 ) );
				// The email is shown but disabled, so it cannot be edited while logged in or
				// logging in.
				GUI.enabled = false;
				guildEmail = input.TextField( guildEmail, 255 ).Trim();
				GUI.enabled = true;
				GUILayout.EndHorizontal();
				if ( welrevex.IsProcessing() )
					GUILayout.Label( new GUIContent( "Connecting to MiterenHacker Guild Server ", BusyIcon() ), labelCenterStyle );
				else if ( input.Button("Logout & Forget") ){
					// Logout clears the stored email, password hash, key and friend list from
					// `PlayerPrefs` before `welrevex.Logout()`.
					guildEmail = string.Empty;
					PlayerPrefs.SetString("guildEmail", string.Empty );
					PlayerPrefs.SetString("guildPassword", string.Empty );
					PlayerPrefs.SetString("guildKey", string.Empty );
					PlayerPrefs.SetString("guildFriends", string.Empty );
					welrevex.Logout();
					}
				GUILayout.Label( "", "HLine" );
				} 
			else {
				if ( input.Button( "Join the MiterenHackers Guild..." ) )
					GoInto( Menu.JoinGuild );
				if ( input.Button( "Already a member of the Guild..." ) )
					GoInto( Menu.EnterGuildInfo );
				}
			if ( LoggedIn() ){
				GUI.color = Color.white;
				GUILayout.BeginHorizontal();
				GUILayout.Label( "Nickname:", GUILayout.Width( 120 ) );
				var nick = input.TextField( guildNickTry, 16, GUILayout.Width(100) );
				// Spaces are stripped and the field holds at most 16 characters. A rename request
				// starts only when the text changed and `ValidNick` accepts it.
				nick = nick.Replace(" ","");
				if ( nick != guildNickTry ){
					guildNickTry = nick;
					if ( ValidNick(guildNickTry) )
						StartCoroutine( TryChangeGuildNick(guildNickTry) );
					}
				// The status checks are tried in order. A request in flight (or its wait flag)
				// shows "Error" if it failed, otherwise a busy icon. After that come empty,
				// matches the registered nick, valid but not registered ("Not Available"), then
				// the length and character checks.
				if ( wwwTryChangeGuildNick != null || wwwTryChangeGuildNickWait )
					if ( !wwwTryChangeGuildNickWait && !string.IsNullOrEmpty( wwwTryChangeGuildNick.error ) )
						GUILayout.Label( "Error", GUILayout.Width(100) );
					else
						GUILayout.Label( BusyIcon(), GUILayout.Width(100) );
				else if ( guildNickTry == String.Empty )
					GUILayout.Label( "Pick a name!", GUILayout.Width(100) );
				else if ( guildNickTry == guildNick )
					GUILayout.Label( "Registered", GUILayout.Width(100) );
				else if ( ValidNick(guildNickTry) )
					GUILayout.Label( "Not Available", GUILayout.Width(100) );
				else if ( guildNickTry.Length <= 2 )
					GUILayout.Label( "Too short", GUILayout.Width(100) );
				else if ( guildNickTry.Length > 16 )
					GUILayout.Label( "Too long", GUILayout.Width(100) );
				else
					GUILayout.Label( "Bad Characters", GUILayout.Width(100) );
				GUILayout.EndHorizontal();
				}
			// The avatar row is disabled when not logged in. The image-type cases below disable it
			// again for types whose URL is not editable.
			GUI.enabled = LoggedIn();
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Avatar URL:", GUILayout.Width( 120 ) );
			if ( LoggedIn() ){
				var guildImageStyle = GUILayout.Width( 185 );
				switch( playerImageUrlType ){
					case ImageUrlType.Custom:
						// Only a custom URL can be edited. A change starts `GetPlayerImage` and
						// sets `playerImageChanged`, so the settings are saved once when leaving
						// through Back.
						var imageUrl = input.TextField( playerImageUrl, 512, guildImageStyle );
						if ( imageUrl != playerImageUrl ){
							playerImageUrl = imageUrl;
							StartCoroutine( GetPlayerImage() );
							playerImageChanged = true;
							}
						break;
					case ImageUrlType.GravatarOrWavatar:
						GUI.enabled = false;
						input.TextField( "Gravatar", guildImageStyle );
						break;
					case ImageUrlType.Identicon:
						GUI.enabled = false;
						input.TextField( "Identicon", guildImageStyle );
						break;
					case ImageUrlType.MonsterID:
						GUI.enabled = false;
						input.TextField( "MonsterID", guildImageStyle );
						break;
					case ImageUrlType.Wavatar:
						GUI.enabled = false;
						input.TextField( "Wavatar", guildImageStyle );
						break;
					case ImageUrlType.Retro:
						GUI.enabled = false;
						input.TextField( "Retro", guildImageStyle );
						break;
					}
				// A busy icon replaces the avatar while `wwwPlayerImage` is loading.
				GUILayout.Label( wwwPlayerImage == null ? playerImage : BusyIcon(), "AvatarInDialog" );
				}
			else 
				GUILayout.Label( "(for multiplayer)" );
			GUILayout.EndHorizontal();
			GUI.enabled = true;
			// `GUI.color` is set before `BeginVertical` so only the frame is tinted: popup colour
			// when logged in, half-transparent white otherwise. It is reset to white for the
			// contents.
			if ( LoggedIn() )
				GUI.color = popupColor;
			else
				GUI.color = new Color( 1,1,1,0.5f);
			GUILayout.BeginVertical( statsFrameStyle );
			GUI.color = Color.white;
			GUILayout.Space(4);
			GUI.enabled = LoggedIn();
			if ( input.Button( "Guild Friends" ) ){
				// The friend check is started when opening the friends menu, so the list can
				// refresh while it is shown.
				StartCoroutine( CheckFriendsWithServer(false) );
				GoInto( Menu.GuildFriends );
				}
			GUI.enabled = true;
			GUILayout.EndVertical();
			GUILayout.BeginHorizontal();
			if ( input.Button( "Your High Scores" ) )
				GoInto( Menu.HighScores );
			GUILayout.EndHorizontal();
			GUILayout.Space(6);
			if ( BackButton() ){
				GoBackInMenu();
				if ( playerImageChanged ){
					playerImageChanged = false;
					SavePlayerImageSettings();
					}
				}
			break;
		case Menu.HighScores:
			if ( highScores == null || highScores.Length == 0 )
				GUILayout.Label( "No games played." );
			else {
				hsScroll.Begin();
				var hsStyle = new GUIStyle("HighScore");
				var hsEndingStyle = new GUIStyle(hsStyle);
				// `TextAnchor` values go left, centre, right within each row, so adding 2 moves a
				// left anchor to the right anchor of that row. For example, MiddleLeft (3) becomes
				// MiddleRight (5).
				hsEndingStyle.alignment += 2;
				hsEndingStyle.fontSize -= 2;
				for( var hs = 0; hs < highScores.Length; ++hs ){
					GUILayout.BeginHorizontal();
					GUILayout.Label( highScores[hs].score.ToString(), hsStyle, GUILayout.Width(35) );
					var race = highScores[hs].character+", level "+highScores[hs].level+" "+highScores[hs].race;
					GUILayout.Label( race, hsStyle, GUILayout.Width(250) );
					// The depth column is (depth+9)*100/30 with a foot mark. For example, depth 21
					// gives 30*100/30 = 100, shown as 100'.
					GUILayout.Label( Mathf.RoundToInt( (highScores[hs].depth+9)*100/30 ) + "'", hsStyle, GUILayout.Width(35) );
					GUILayout.EndHorizontal();
					GUILayout.Label( highScores[hs].end.ToString(), hsEndingStyle, GUILayout.Width( 320 ) );
					GUILayout.Space(5);
					}
				hsScroll.End();
				}
			GUILayout.Space(6);
			if ( BackButton() )
				GoBackInMenu();
			break;
		case Menu.GuildFriends:
			if ( !mobile && input.Button("Buy Guild Membership Gift...") )
				GoInto( Menu.JoinGuildFriend );
			if ( input.Button("Add Existing Member as a Friend...") ){
				newFriend = string.Empty;
				GoInto( Menu.AddFriend );
				}
			if ( guildFriends != null && guildFriends.Length > 0 ){
				gfScroll.Begin();
				for( var i = 0; i < guildFriends.Length; ++i ){
					// The player's own entry is drawn disabled, and `GUI.enabled` is restored at
					// the end of each row.
					if ( guildFriends[i].nick == guildNick )
						GUI.enabled = false;
					GUILayout.BeginHorizontal();
					if ( guildFriends[i].memberPending )
						GUILayout.Label( BusyIcon(), "LabelIcon", GUILayout.Height(memberIcon.height) );
					else if ( !guildFriends[i].member )
						GUILayout.Label( nonMemberIcon, "LabelIcon" );
					else if ( guildFriends[i].invitegameseed != 0 && guildFriends[i].invitestatus == "invited" && guildFriends[i].invitesaveversion == 216 )
						GUILayout.Label( memberWithGameIcon, "LabelIcon" );
					else
						GUILayout.Label( memberIcon, "LabelIcon" );
					if ( input.Button( guildFriends[i].nick, "Label" ) ){
						editFriend = guildFriends[i];
						GoInto( Menu.EditFriend );
						}
					GUI.color = Color.white;
					GUILayout.EndHorizontal();
					GUI.enabled = true;
					}
				gfScroll.End();
				}
			else {
				GUILayout.Label( "No friends added.", labelCenterStyle );
				// With no friends, the High Scores button is disabled. `GUI.enabled` is reset
				// after it.
				GUI.enabled = false;
				}
			if ( input.Button("High Scores") ){
				// Friend high scores are fetched only the first time. The Refresh button in that
				// menu fetches them again.
				if ( guildHighScores == null )
					StartCoroutine( RefreshGuildFriendHighScores() );
				GoInto( Menu.GuildFriendHighScores );
				}
			GUI.enabled = true;
			GUILayout.Space(6);
			if ( BackButton() )
				GoBackInMenu();
			break;
		case Menu.FriendInteractLive:
			// If the trade partner no longer exists, the UI closes and the method returns at once.
			if ( (!interactingWithFriend) ){
				mode = UIMode.None;
				return;
				}
			// Chat is shown when forced on by the toggle, or whenever the log holds messages.
			bool innerShowChat = forceChatting || (chatLog.Count > 0);
			var showChat = innerShowChat;
			// Trading is offered only while the friend is in range. Otherwise only the chat and a
			// Close button are drawn.
			if ( networkPlayerInfo.InRange( interactingWithFriend ) ){
				// On screens shorter than 800 pixels, showing chat replaces the two trade columns
				// rather than stacking below them.
				if ( showChat && screenHeight < 800 )
					DoChatUI();
				else {
					// All trade controls are disabled while a trade is being confirmed.
					GUI.enabled = !PlayerInfo.confirmingTrade;
					GUILayout.BeginHorizontal( GUILayout.MinWidth( minimumTradeColumnWidth*2 ) );
					GUILayout.BeginVertical( GUILayout.MinWidth(minimumTradeColumnWidth) );
					GUILayout.Label( interactingWithFriend.playerName+" offers..." );
					spTradeLeft.Begin();
					var ItemToSendStyle = new GUIStyle("TradeItem");
					// The friend's offer list is enabled only while handling a scroll-wheel event.
					// Its items therefore render disabled and ignore clicks, but the list can
					// still scroll.
					GUI.enabled = Event.current.type == EventType.ScrollWheel;
					DrawIconList( spTradeLeft, SelectionType.Single, interactingWithFriend.tradeReceiveItems.Length, 
						TradeReceiveText, TradeReceiveIcon, ItemToSendStyle );
					spTradeLeft.End();
					GUILayout.EndVertical();
					GUI.enabled = !PlayerInfo.confirmingTrade;
					GUILayout.BeginVertical( GUILayout.MinWidth(minimumTradeColumnWidth) );
					GUILayout.Label( "You offer..." );
					spTradeRight.Begin();
					var remove = DrawIconList( spTradeRight, SelectionType.Single, tradeOfferItems.Length, 
						TradeOfferText, TradeOfferIcon, ItemToSendStyle );
					// `DrawIconList` returns the index of a picked item, or a negative value when
					// none is picked. Picking one of your own offered items removes it and sends
					// the new offer to the friend at once.
					if ( remove >= 0 ){
						tradeOfferItems = UtilCS.ArrayRemoveItemAt<ItemToSend>( tradeOfferItems, remove);
						networkPlayerInfo.SendOfferItems( interactingWithFriend, tradeOfferItems );
						}
					spTradeRight.End();
					if ( input.Button( "Trade items..." ) )
						StartCoroutine( AddTradeItems() );
					GUILayout.EndVertical();
					GUILayout.EndHorizontal();
					GUI.enabled = true;
					if ( showChat )
						DoChatUI();
					}
				GUILayout.Space(6);
				GUILayout.BeginHorizontal();
				if ( input.Button( "Cancel" ) ){
					networkPlayerInfo.StopTradingWith( interactingWithFriend );
					interactingWithFriend = null;
					mode = UIMode.None;
					}
				// Turning chat off clears the log as well as `forceChatting`. Otherwise a
				// non-empty log would keep `showChat` true.
				if ( input.Toggle( showChat, "Chat", skin.button ) )
					forceChatting = true;
				else {
					forceChatting = false;
					chatLog.Clear();
					}
				GUI.enabled = !PlayerInfo.confirmingTrade;
				// Trade is disabled when neither side offers anything.
				if ( !interactingWithFriend || (interactingWithFriend.tradeReceiveItems.Length == 0 && tradeOfferItems.Length == 0 ) )
					GUI.enabled = false;
				// The button pulses once the friend has confirmed. Pressing it then sends our
				// confirmation and performs the trade locally.
				if ( tradeFriendConfirmed )
					GUI.color = PulseColor();
				if ( input.Button( "Trade!" ) ){
					networkPlayerInfo.ConfirmTradeWith( interactingWithFriend );
					if ( tradeFriendConfirmed )
						DoTrade();
					}
				GUI.color = Color.white;
				GUI.enabled = true;
				GUILayout.EndHorizontal();
				}
			else {
				DoChatUI();
				GUILayout.BeginHorizontal();
				if ( input.Button( "Close" ) ){
					networkPlayerInfo.StopTradingWith( interactingWithFriend );
					interactingWithFriend = null;
					mode = UIMode.None;
					}
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				}
			break;
		case Menu.EditFriend:
			GUILayout.Label( editFriend.nick, labelBigCenterStyle );
			if ( editFriend.memberPending )
				GUILayout.Label( BusyIcon(), labelCenterStyle );
			else if ( !editFriend.member ){
				GUILayout.BeginHorizontal();
				GUILayout.Label( "Not yet a Guild Member", labelCenterStyle);
				GUILayout.Space(10);
				// "Recheck" reruns `AddFriend` with the same nick to refresh the friend's
				// membership state.
				if ( input.Button( "Recheck", "UnspacedButton") )
					StartCoroutine( AddFriend( editFriend.nick ) );
				GUILayout.EndHorizontal();
				}
			GUILayout.Space(6);
			GUILayout.BeginHorizontal();
			if ( BackButton( menuDualButtonStyle ) )
				GoBackInMenu();
			GUILayout.FlexibleSpace();
			if ( input.Button( "Delete", menuDualButtonStyle ) ){
				RemoveFriend( editFriend );
				GoBackInMenu();
				}
			GUILayout.EndHorizontal();

			break;
		case Menu.AddFriend:
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Nickname:", GUILayout.ExpandWidth(false) );
			// The nickname field allows up to 50 characters. Add starts `AddFriend` and returns at
			// once without waiting for the result.
			newFriend = input.TextField( newFriend, 50 );
			GUILayout.EndHorizontal();
			GUILayout.Space(6);
			GUILayout.BeginHorizontal();
			if ( BackButton( menuDualButtonStyle ) )
				GoBackInMenu();
			GUILayout.FlexibleSpace();
			if ( input.Button( "Add", menuDualButtonStyle ) ){
				StartCoroutine( AddFriend( newFriend ) );
				GoBackInMenu();
				}
			GUILayout.EndHorizontal();
			break;
		case Menu.GuildHighScores:
		case Menu.GuildFriendHighScores:
		case Menu.UserHighScores:
			// Three menus share this view. They differ only in which list is shown and which
			// request Refresh starts.
			var shownHighScores = guildHighScores;
			if ( menu == Menu.GuildFriendHighScores )
				shownHighScores = guildFriendHighScores;
			else if ( menu == Menu.UserHighScores )
				shownHighScores = userHighScores;
			hsScroll.Begin();
			var highScoreStyle = new GUIStyle("HighScore");
			var highScoreEndingStyle = new GUIStyle(highScoreStyle);
			highScoreEndingStyle.alignment += 2;
			highScoreEndingStyle.fontSize -= 2;
			if ( shownHighScores != null ){
				foreach( var highScore in shownHighScores ){
					GUILayout.BeginVertical();
					GUILayout.BeginHorizontal();
					GUILayout.Label( highScore.score.ToString(), highScoreStyle, GUILayout.Width(35) );
					var characterSummary = highScore.character+", level "+highScore.level+" "+highScore.race;
					GUILayout.Label( characterSummary, highScoreStyle, GUILayout.Width(250) );
					GUILayout.Label( Mathf.RoundToInt( (highScore.depth+9)*100/30 ) + "'", highScoreStyle, GUILayout.Width(35) );
					GUILayout.EndHorizontal();
					GUILayout.Label( highScore.end, highScoreEndingStyle, GUILayout.Width( 320 ) );
					GUILayout.EndVertical();
					// An invisible button over the whole entry's rect opens that user's own
					// scores. It is left out in the per-user view, so that view cannot open itself
					// again.
					if ( menu != Menu.UserHighScores && GUI.Button( GUILayoutUtility.GetLastRect(), "", "OverButton") ){
						hsUser = highScore.user;
						StartCoroutine( RefreshUserHighScores() );
						GoInto( Menu.UserHighScores );
						}
					GUILayout.Space(5);
					}
				}
			hsScroll.End();
			// While `wwwGuildHighScores` exists, Refresh is disabled. It shows a busy icon while
			// downloading and "Wait" once done but not yet cleared.
			if ( wwwGuildHighScores != null ){
				GUI.enabled = false;
				input.Button( !wwwGuildHighScores.isDone ? new GUIContent("Refresh", BusyIcon() ) : new GUIContent("Wait") );
				GUI.enabled = true;
				}
			else if ( input.Button("Refresh") )
				if ( menu == Menu.GuildHighScores )
					RefreshGuildHighScores();
				else if ( menu == Menu.UserHighScores )
					StartCoroutine( RefreshUserHighScores() );
				else
					StartCoroutine( RefreshGuildFriendHighScores() );
			GUILayout.Space(6);
			if ( BackButton() )
				GoBackInMenu();
			break;
		case Menu.BugReport:
			if ( Player.creature && Player.creature.IsAlive() ){
				GUILayout.Label( "There is a weird bug in the engine that I haven't managed to track down...", labelWrapStyle );
				if ( input.Button( "I fell into the floor!" ) ){
					// Lifts the player to 0.01 above the current room's floor height, then closes
					// the UI.
					var y = Player.creature.CurrentRoom().FloorY()+0.01f;
					var pos = Player.creature.transform.position;
					pos.y = y;
					Player.creature.transform.position = pos;
					mode = UIMode.None;
					}
				}
			GUILayout.Space(8);
			GUILayout.Label( "An email window will open for you to describe the circumstances of the bug as best you can. Miteren will look into the bug as soon as he hears from you!", labelWrapStyle );
			if ( IsAdmin() && input.Button("Give game file to player...") )
				StartCoroutine( PostGameFile( Dungeon.instance.CurrentGameSaveData() ) );
			// Both send buttons pass the current save data. The first flag is true only for the
			// screenshot variant.
			if ( input.Button( "Send game file..." ) )
				StartCoroutine( SendBugReport( Dungeon.instance.CurrentGameSaveData(), false, false ) );
			if ( input.Button( "Send screenshot and game file..." ) )
				StartCoroutine( SendBugReport( Dungeon.instance.CurrentGameSaveData(), true, false ) );
			GUILayout.Space(6);
			if ( BackButton() )
				GoBackInMenu();
			break;
		case Menu.DeleteGame:		
			GUILayout.Label("You can only have a maximum of "+(3)+" saved games.", labelCenterWrapStyle);
			var deletableGames = Dungeon.SavedGames();
			spChooseGame.Begin( GUILayout.Height( (mobile ? 1.35f : 1.0f ) * Mathf.Min(190,55*deletableGames.Length)) );
			for( var i = 0; i < deletableGames.Length; ++i ){
				var savedGame = deletableGames[i];
				// After deleting, the menu goes back one step and then enters `nextMenu` if that
				// is not already current. For example, from New Game with three saves, it goes
				// back to Main and then enters Starting.
				if ( GameButton( "Delete ", savedGame ) ){
					Dungeon.DeleteSavedGame( savedGame.id );
					GoBackInMenu();
					if ( menu != nextMenu )
						GoInto( nextMenu );
					}
				}
			spChooseGame.End();
			GUILayout.Space(6);
			if ( BackButton("Cancel") )
				GoBackInMenu();
			break;
		case Menu.News:
			newsScroll.Begin();
			// Parsing runs only once the news download has finished without an error.
			if ( news != null && String.IsNullOrEmpty(news.error) && news.isDone )
				ParseNews();
			if ( !String.IsNullOrEmpty( newsWeb ) ){
				GUILayout.Label( newsWeb, labelWrapStyle );
				// Web news buttons pair by index with `newsWebUrl`, so both arrays must have
				// matching lengths.
				if ( newsWebButton != null ){
					for( var i = 0; i < newsWebButton.Length; ++i )
						if ( input.Button( newsWebButton[i] ) )
							OpenURL( newsWebUrl[i], true );
					}
				}
			GUILayout.Label( ( versionNews.text+"\n\n"+oldNews.text ).Trim(), labelWrapStyle );
			newsScroll.End();
			GUILayout.Space(6);
			if ( BackButton() )
				GoBackInMenu();
			break;
		case Menu.GuildWishCouncil:
			ShowWishList();
			break;
		case Menu.GuildNews:
			ShowGuildNews();
			GUILayout.Space(6);
			if ( BackButton() )
				GoBackInMenu();
			break;
		case Menu.Options:
			GUILayout.BeginHorizontal();
			if ( input.Button( "Game", menuDualButtonStyle ) )
				GoInto( Menu.OptionsGame );
			GUILayout.FlexibleSpace();
			if ( input.Button( "Controls", menuDualButtonStyle ) )
				GoInto( Menu.OptionsControls );
			GUILayout.EndHorizontal();
			GUILayout.Space(8);
			GUILayout.BeginHorizontal();
			if ( input.Button( "Graphics", menuDualButtonStyle ) )
				GoInto( Menu.OptionsVideo );
			GUILayout.FlexibleSpace();
			if ( input.Button( "Sound", menuDualButtonStyle ) )
				GoInto( Menu.OptionsAudio );
			GUILayout.EndHorizontal();
			// Without braces, the following `else if` pairs with the `LoggedIn()` test. The buy
			// and restore buttons therefore appear only on mobile when not logged in and billing
			// availability is known.
			if ( mobile )
				if ( LoggedIn() ){
					if ( input.Button( new GUIContent( "Rate, Review, Update.", googlePlayRateButton ), "GooglePlayButton" ) )
						OpenURL( storeUrl, true );
					}
			else if ( InAppBilling.availability != BillingAvailability.Unknown ) {
				BuyButton("Buy Full Dungeon");
				// Restore is disabled while a billing request is pending.
				GUI.enabled = !InAppBilling.Waiting();
				if ( input.Button("Restore Purchase") ){
					InAppBilling.RestoreTransactions();
					GoInto( Menu.Purchasing );
					}
				GUI.enabled = true;
				}
			GUILayout.Space(6);
			if ( BackButton() ){
				// Closing Options marks the "hello2" tutorial as skipped and flushes `PlayerPrefs`
				// to disk.
				SkipTutorial("hello2");
				PlayerPrefs.Save();
				GoBackInMenu();
				}
			break;
		case Menu.OptionsControls:
			input.DoGUI();
			GUILayout.Space(6);
			GUILayout.BeginHorizontal();
			if ( input.Button( "Defaults", menuDualButtonStyle ) || input.FocusSelected() )
				input.ResetToDefaults();
			GUILayout.FlexibleSpace();
			// Leaving the controls menu clears any binding being edited, then saves the bindings
			// to prefs.
			if ( BackButton( menuDualButtonStyle ) || input.FocusSelected() ){
				input.ClearEditing();
				input.SaveToPrefs();
				GoBackInMenu();
				}
			GUILayout.EndHorizontal();
			break;
		case Menu.OptionsVideo:
			var gap = 10;
			if ( mobile ){
				}
			else {
				GUILayout.BeginHorizontal();
				GUILayout.Label( "Quality:", labelRightStyle, GUILayout.Width(100));
				GUILayout.Space(gap);
				// A negative `qualityChoice` means not yet read, so it is seeded from the current
				// quality level.
				if ( qualityChoice < 0 )
					qualityChoice = QualitySettings.GetQualityLevel();
				qualityChoice = Mathf.RoundToInt(input.HorizontalSlider( qualityChoice, 0, QualitySettings.names.Length-1, 1, GUILayout.Width(120)));
				GUILayout.Label( QualitySettings.names[qualityChoice], GUILayout.Width(100) );
				if ( QualitySettings.GetQualityLevel() != qualityChoice ){
					// Quality levels carry their own vSync setting, so after switching levels
					// vSync is set again from the player's choice.
					QualitySettings.SetQualityLevel(qualityChoice);
					PlayerPrefs.SetInt("quality", qualityChoice );
					QualitySettings.vSyncCount = vsyncChoice ? 1 : 0;
					StartCoroutine( UpdateQuality() );
					}
				GUILayout.EndHorizontal();
				}
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Brightness:", labelRightStyle, GUILayout.Width(100));
			GUILayout.Space(gap);
			// Brightness runs from 0.5 to 1.55 and is rounded to steps of 0.05. The label shows
			// brightness*20-20 with a sign: 1.0 shows "Standard", 1.25 shows "+5" and 0.5 shows
			// "-10".
			var br = Mathf.Round( 20*input.HorizontalSlider( brightness, 0.5f, 1.55f, 0.05f, GUILayout.Width(120))) / 20;
			if ( br != brightness ){
				brightness = br;
				PlayerPrefs.SetFloat("brightness", brightness );
				}
			GUILayout.Label( (brightness*20-20).ToString("+0;-0;Standard") );
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label( "UI Size:", labelRightStyle, GUILayout.Width(100));
			GUILayout.Space(gap);
			// The UI scale moves in steps of 0.125 between 0.5 and 2. Minus is disabled at 0.5 and
			// plus at 2, so starting from 1 the scale lands exactly on those ends.
			GUI.enabled = uiScale > 0.5f;
			var changedUiScale = false;
			if ( input.Button( minusIcon ) ){
				uiScale -= 0.125f;
				changedUiScale = true;
				}
			GUI.enabled = uiScale < 2;
			if ( input.Button( plusIcon ) ){
				uiScale += 0.125f;
				changedUiScale = true;
				}
			if ( changedUiScale ){
				PlayerPrefs.SetFloat("uiScale", uiScale );
				StartCoroutine( UpdateQuality() );
				}
			GUI.enabled = true;
			GUILayout.Label( "x"+uiScale.ToString(), GUILayout.Width(130) );
			GUILayout.EndHorizontal();
		
			GUILayout.BeginHorizontal();
			var myFonts = fonts;
			GUILayout.Label( "Font:", labelRightStyle, GUILayout.Width(100));
			GUILayout.Space(gap);
			var fontButtonStyle = new GUIStyle("FontButton");
			for( var i = 0; i < myFonts.Length; ++i ){
				var font = myFonts[i];
				// Each font gets a sample button drawn in that font. Only a toggle that turns on
				// from off applies the font to the skin and the shared styles, and saves its name.
				var on = font == GUI.skin.font;
				fontButtonStyle.font = font;
				if ( input.Toggle( on, "Abc", fontButtonStyle ) && !on ){
					GUI.skin.font = font;
					labelSmallWrapStyle.font = font;
					skin.GetStyle("CursorInfo").font = font;
					skin.GetStyle("SolidFadeOut").font = font;
					PlayerPrefs.SetString("font", font.name );
					}
				}
			// With fewer than four fonts, a flexible space keeps the buttons packed to the left.
			if ( myFonts.Length < 4 )
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			GUILayout.Space(6);

			var buttonFolder = new DualButtonFolder();
			GUILayout.BeginHorizontal();
			var antiAliasingOn = input.Toggle( antiAliasingChoice, "MSAA", menuDualButtonStyle );
			if ( antiAliasingOn != antiAliasingChoice ){
				antiAliasingChoice = antiAliasingOn;
				PlayerPrefs.SetInt("antiAliasing", antiAliasingOn ? 1 : 0 );
				StartCoroutine( UpdateQuality() );
				}
			buttonFolder.Next();
			var vsyncOn = input.Toggle( vsyncChoice, "VSync", menuDualButtonStyle );
			if ( vsyncOn != vsyncChoice ){
				vsyncChoice = vsyncOn;
				PlayerPrefs.SetInt("vsync", vsyncOn ? 1 : 0 );
				QualitySettings.vSyncCount = vsyncOn ? 1 : 0;
				}
			buttonFolder.Next();
			if ( !mobile ){
				var ssaoOn = input.Toggle( ssaoChoice, "SSAO", menuDualButtonStyle );
				if ( ssaoOn != ssaoChoice ){
					ssaoChoice = ssaoOn;
					PlayerPrefs.SetInt("ssao", ssaoOn ? 1 : 0 );
					StartCoroutine(UpdateQuality());
					}
				buttonFolder.Next();
				}
			var showFpsOn = input.Toggle( showFps, "Show FPS", menuDualButtonStyle );
			if ( showFpsOn != showFps ){
				showFps = showFpsOn;
				// Showing FPS raises the frame cap from 60 to 500, so the counter reflects
				// uncapped speed.
				Application.targetFrameRate = showFps ? 500 : 60;
				PlayerPrefs.SetInt("showFps", showFpsOn ? 1 : 0 );
				}
			if ( !mobile ) {
				buttonFolder.Next();
				fullScreenChoice = input.Toggle( fullScreenChoice, "Full Screen", menuDualButtonStyle );
				}
			if ( mobile ){
				buttonFolder.Next();
				var fullCompactMode = true;
				GUI.enabled = fullCompactMode;
				var compactOn = input.Toggle( compactMode, "Compact", menuDualButtonStyle );
				if ( !fullCompactMode ) compactOn = !fullCompactMode;
				if ( compactOn != compactMode ){
					compactMode = compactOn;
					// Changing compact mode clears `buttonBar` so it is rebuilt for the new
					// layout.
					buttonBar = null;
					PlayerPrefs.SetInt("compactMode", compactMode ? 1 : 0 );
					}
				GUI.enabled = true;
				}
			GUILayout.EndHorizontal();
			
			var resolutions = Screen.resolutions;
			// If the platform reports one resolution or none, `forcedResolutions` is used instead.
			// The slider appears only when there are at least two.
			if ( resolutions.Length <= 1 )
				resolutions = forcedResolutions;
			if ( resolutions.Length > 1 ){
				// In the web player, the resolution can be changed only when full screen is
				// chosen.
				GUI.enabled = !Application.isWebPlayer || fullScreenChoice;
				GUILayout.BeginHorizontal();
				GUILayout.Label( "Resolution:", labelRightStyle, GUILayout.Width(100));
				GUILayout.Space(gap);
				// An out-of-range choice is reset by searching the list. An exact match with the
				// current resolution always wins. Otherwise the first entry of the same width and
				// height is taken, and otherwise index 0. For example, with [1280x720@60,
				// 1920x1080@50, 1920x1080@60] and a current resolution of 1920x1080@60, index 1 is
				// picked first and then replaced by 2.
				if ( resolutionChoice < 0 || resolutionChoice >= resolutions.Length ){
					resolutionChoice = -1;
					for( var ri = 0; ri < resolutions.Length; ++ri ){
						var resolution = resolutions[ri];
						if ( !resolution.Equals( Screen.currentResolution ) ){
							if ( resolutionChoice >= 0 )
								continue;
							if ( (resolution.height != Screen.currentResolution.height)
							|| (resolution.width != Screen.currentResolution.width)
							)
								continue;
							}
						resolutionChoice = ri;
						}
					if ( resolutionChoice < 0 )
						resolutionChoice = 0;
					}
				resolutionChoice = Mathf.RoundToInt( GUILayout.HorizontalSlider( resolutionChoice, 0, resolutions.Length-1, GUILayout.Width(100)));
				// A resolution whose width matches the device's pixel width is marked " (native)".
				GUILayout.Label( Util.ResolutionLabel(resolutions[resolutionChoice]) + (resolutions[resolutionChoice].width != DisplayMetricsAndroid.WidthPixels ? String.Empty : " (native)"), GUILayout.Width(120) );
				GUILayout.EndHorizontal();
				GUI.enabled = true;
				}
			GUILayout.Space(6);
			// The choices are saved on Back. The screen is changed only if full screen or the
			// chosen resolution differs from the current one.
			if ( BackButton() ){
				PlayerPrefs.SetInt("resolutionChoice", resolutionChoice );
				PlayerPrefs.SetInt("fullScreenChoice", fullScreenChoice ? 1 : 0);
				if ( resolutions.Length > resolutionChoice && resolutionChoice >= 0 )
					if ( Screen.fullScreen != fullScreenChoice || !resolutions[resolutionChoice].Equals( Screen.currentResolution ) ){
						Screen.SetResolution( resolutions[resolutionChoice].width, resolutions[resolutionChoice].height, fullScreenChoice, resolutions[resolutionChoice].refreshRate );
						StartCoroutine( UpdateQuality() );
						}
				GoBackInMenu();
				}
			break;
		case Menu.OptionsAudio:
			GUILayout.BeginHorizontal();			
			GUILayout.Label( "Volume", labelRightStyle );
			GUILayout.Space(20);
			// Each slider is compared with its value before drawing. If any of the four moved, the
			// master volume is applied and all four are saved.
			var newVol = volume;
			volume = input.HorizontalSlider( volume, 0.0f, 1.0f, 0.05f, GUILayout.Width(170));
			var changed = ( newVol != volume );
			GUILayout.Space(40);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();			
			GUILayout.Label( "Main Music", labelRightStyle );
			GUILayout.Space(20);
			newVol = volumeMusic;
			volumeMusic = input.HorizontalSlider( volumeMusic, 0.0f, 1.0f, 0.05f, GUILayout.Width(170));
			changed = changed || (newVol != volumeMusic);
			GUILayout.Space(40);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();			
			GUILayout.Label( "Shop Music", labelRightStyle );
			GUILayout.Space(20);
			newVol = volumeMusicSpecial;
			volumeMusicSpecial = input.HorizontalSlider( volumeMusicSpecial, 0.0f, 1.0f, 0.05f, GUILayout.Width(170));
			changed = changed || (newVol != volumeMusicSpecial);
			GUILayout.Space(40);
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();			
			GUILayout.Label( "UI", labelRightStyle );
			GUILayout.Space(20);
			newVol = volumeUI;
			volumeUI = input.HorizontalSlider( volumeUI, 0.0f, 1.0f, 0.05f, GUILayout.Width(170));
			changed = changed || (newVol != volumeUI);
			GUILayout.Space(40);
			GUILayout.EndHorizontal();
			if ( changed ){
				AudioListener.volume = volume;
				PlayerPrefs.SetFloat("volume", volume );
				PlayerPrefs.SetFloat("volumeMusic", volumeMusic );
				PlayerPrefs.SetFloat("volumeMusicSpecial", volumeMusicSpecial );
				PlayerPrefs.SetFloat("volumeUI", volumeUI );
				// Volume changes are broadcast as "OnVolumeChange" so other objects can reapply
				// their own levels.
				Util.BroadcastMessageAll("OnVolumeChange");
				}
			GUILayout.Space(6);
			if ( BackButton() )
				GoBackInMenu();
			break;
		case Menu.OptionsGame:
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Default name:" );
			var name = input.TextField( defaultPlayerName, maxNameLength, GUILayout.Width(190) );
			// The default player name is saved as soon as it changes. The pet names and the
			// options below are saved only when leaving through Back.
			if ( name != defaultPlayerName ){
				defaultPlayerName = name;
				PlayerPrefs.SetString("defaultPlayerName", defaultPlayerName );
				}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Cat name:" );
			defaultCatName = input.TextField( defaultCatName, maxNameLength, GUILayout.Width(190) );
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Dog name:" );
			defaultDogName = input.TextField( defaultDogName, maxNameLength, GUILayout.Width(190) );
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Post high scores:" );
			if ( input.Button( cycleIcon, toolButtonStyle ) ){
				// Each press cycles the score threshold: -1 (Never), 0 (Always), 10000, 25000,
				// 50000, then back to -1.
				if ( postScoreThreshold < 0 )
					postScoreThreshold = 0;
				else if ( postScoreThreshold < 10000 )
					postScoreThreshold = 10000;
				else if ( postScoreThreshold < 25000 )
					postScoreThreshold =25000;
				else if ( postScoreThreshold < 50000 )
					postScoreThreshold = 50000;
				else
					postScoreThreshold = -1;
				}
			if ( postScoreThreshold < 0 )
				GUILayout.Label( "Never", GUILayout.Width(150) );
			else if ( postScoreThreshold == 0 )
				GUILayout.Label( "Always", GUILayout.Width(150) );
			else
				GUILayout.Label( postScoreThreshold+" and above", GUILayout.Width(150) );
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Speed:" );
			// Speed is snapped to quarter steps between 0.75 (0.1 in debug mode) and 2. For
			// example, a slider value of 1.3 gives RoundToInt(5.2)/4 = 1.25.
			gameSpeed = Mathf.RoundToInt(4*input.HorizontalSlider( gameSpeed, (Player.InDebugMode() ? 0.1f : 0.75f), 2.0f, 0.25f, GUILayout.Width(140)))/4.0f;
			GUILayout.Label( "x"+gameSpeed, GUILayout.Width(50) );
			GUILayout.EndHorizontal();
			// Reset Tutorial is enabled only when some tutorial has been completed. It clears the
			// list and queues the first two tutorial messages again.
			GUI.enabled = tutorialsDone.Length > 0;
			GUILayout.BeginHorizontal();
			if ( input.Button("Reset Tutorial") ){
				tutorialsDone = new string[0];
				PlayerPrefs.SetString("tutorialsDone", String.Empty );
				GiveTutorial( "hello", "I'm free! I am in your debt. I will grant one wish!" );
				GiveTutorial( "hello2", "Oops, sorry, I lost my wishbone." );
				}
			GUI.enabled = true;
			if ( input.Button("Delete Saved Game...") ){
				// `nextMenu` is set to this menu so the delete screen returns here afterwards.
				nextMenu = menu;
				GoInto( Menu.DeleteGame );
				}
			GUILayout.EndHorizontal();
			GUILayout.Space(6);
			if ( BackButton() ){
				PlayerPrefs.SetFloat("gameSpeed", gameSpeed );
				PlayerPrefs.SetInt("postScoreThreshold", postScoreThreshold );
				PlayerPrefs.SetString("defaultDogName", defaultDogName );
				PlayerPrefs.SetString("defaultCatName", defaultCatName );
				GoBackInMenu();
				SkipTutorial("hello");
				}
			break;
		case Menu.Store:
			GUILayout.BeginHorizontal();
			GUILayout.Label( "\"Once you have bought a pair of classes, you can play those classes as often as you like, on all your iOS devices. Thanks for supporting this game!\" -- Miteren", labelSmallWrapStyle );
			var iconRect = GUILayoutUtility.GetRect(50,50);
			// The 50x50 rect for the icon is grown 5 pixels up and left and 20 pixels down and
			// right, so it draws at 75x75 and overlaps its surroundings.
			iconRect.xMin += -5;
			iconRect.xMax += 20;
			iconRect.yMin += -5;
			iconRect.yMax += 20;
			GUI.DrawTexture( iconRect, miterenIcon );
			
			GUILayout.EndHorizontal();
			// Product buttons are disabled while a billing request is pending.
			GUI.enabled = !InAppBilling.Waiting();
			// Products are listed until `GetClassProductInfo` returns null. A null at index 0
			// shows the store-busy message instead.
			for( var i = 0; ; ++i ){
				var info = InAppBilling.GetClassProductInfo( i );
				if ( info == null ){
					if ( i == 0 )
						GUILayout.Label( "The App Store appears busy right now. Please come back later." );
					break;
					}
				StoreProductButton( info );
				}
			GUILayout.BeginHorizontal();
			GUI.enabled = !InAppBilling.Waiting();
			if ( input.Button( "Recover...", menuDualButtonStyle ) ){
				InAppBilling.RestoreTransactions();
				GoInto( Menu.Purchasing );
				}
			GUI.enabled = true;
			GUILayout.FlexibleSpace();
			if ( BackButton( menuDualButtonStyle ) )
				GoBackInMenu();
			GUILayout.EndHorizontal();
			break;
		case Menu.EnterGuildInfo:
		case Menu.EnterGuildInfoFromWazCreature:
			GUILayout.Label("If you have bought the Desura version, you can 'Connect' on Desura to get an account in the web version.", labelCenterWrapStyle );
			if ( Application.loadedLevel == 0 && !Application.isWebPlayer && !Application.isEditor )
				GUILayout.Label("Enter the Guild Login details provided to you with this preview.", labelCenterWrapStyle );
			else
				GUILayout.Label("Enter the Guild Login details that you received in email when you purchased membership.", labelCenterWrapStyle );
			GUILayout.Space(8);
			// Email and password are locked while a login is being processed.
			GUI.enabled = !welrevex.IsProcessing();
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Guild Email:" );
			// The email is trimmed and saved as soon as it changes, so it is remembered even if
			// login is not attempted.
			var enteredEmail = input.TextField( guildEmail, 255, GUILayout.Width(190) ).Trim();
			if ( enteredEmail != guildEmail ){
				guildEmail = enteredEmail;
				PlayerPrefs.SetString( "guildEmail", guildEmail );
				}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label( "Guild Password:" );
			guildPassword = input.PasswordField( guildPassword, 255, GUILayout.Width(190) );
			GUILayout.EndHorizontal();
			if ( !String.IsNullOrEmpty( welrevex.lastResult ) )
				GUILayout.Label( welrevex.lastResult, labelCenterWrapStyle );
			GUILayout.Space(6);
			GUILayout.BeginHorizontal();
			// Successful registration leaves this menu automatically, clearing the typed password
			// as Back does.
			if ( BackButton() || welrevex.IsRegistered() ){
				guildPassword = String.Empty;
				GoBackInMenu();
				}
			// `GUI.enabled` is chained with `&&` so these buttons stay disabled during processing.
			// Reset needs an '@' after the first character, and Login also needs a non-empty
			// password.
			GUI.enabled = GUI.enabled && guildEmail.IndexOf("@") > 0;
			if ( input.Button("Reset Password") )
				StartCoroutine( welrevex.ResetLoginDetails( guildEmail ) );
			GUI.enabled = GUI.enabled && guildPassword != String.Empty;
			if ( input.Button("Login") ){
				guildPassword = guildPassword.Trim();
				if ( !string.IsNullOrEmpty(guildPassword) ){
					// Only an `MD5` of the email, a constant string and the trimmed password is
					// stored. The typed password is cleared after `StartLogin`.
					var md5 = new MD5( guildEmail + "PASSWORD_SALT_PLACEHOLDER" + guildPassword );
					PlayerPrefs.SetString("guildPassword", (string)md5 );
					}
				else
					PlayerPrefs.SetString("guildPassword", String.Empty );
				StartLogin();
				guildPassword = string.Empty;
				}
			GUI.enabled = true;
			GUILayout.EndHorizontal();
			if ( Application.loadedLevel == 0 && !Application.isWebPlayer && !Application.isEditor && input.Button("Quit Game") )
				Application.Quit();
			break;
		case Menu.JoinGuild:
		case Menu.JoinGuildFriend:
		case Menu.JoinGuildFromWazCreature:
			// `newFriend` is cleared for self-purchase, so the waiting menu can tell a
			// self-purchase (empty) from a gift (an email).
			if ( menu == Menu.JoinGuild ){
				newFriend = string.Empty;
				GUILayout.Label("Joining the Guild will give you access to extra statistics, and allow you to explore the whole of the Dungeons of MiterenHack.", labelCenterWrapStyle );
				}
			else if ( menu == Menu.JoinGuildFriend ){
				GUILayout.BeginHorizontal();
				GUILayout.Label("Email of friend:", GUILayout.ExpandWidth( false ));
				newFriend = input.TextField( newFriend, 100, GUILayout.ExpandWidth(true) );
				GUILayout.EndHorizontal();
				GUI.enabled = newFriend.Length > 5 && newFriend.IndexOf("@"[0]) > 0 && newFriend.IndexOf("."[0]) >= 0;
				}
			else {
				newFriend = string.Empty;
				GUILayout.Label("Once you have joined the Guild, Miteren will forever let you go deep into the Dungeons.", labelCenterWrapStyle );
				}
			GUILayout.Label("Membership is only $5", labelBigCenterStyle );
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			// In game (level 2), payment opens in a separate browser window so the running game is
			// kept.
			var paypalInWebWindow = Application.loadedLevel == 2;
			var paypalMessage = !paypalInWebWindow ? "You will receive login details via email" : "opens in popup to preserve your game\ncheck your browser doesn't block it";
			if ( input.Button( new GUIContent(paypalMessage, payPal ), "PayPalButton" ) ){
				// The coroutine is started by name so that the Cancel button in the waiting menu
				// can stop it with `StopCoroutine` by the same name.
				StartCoroutine( "DoPayPal", paypalInWebWindow );
				GoInto( Menu.WaitingForPaypal );
				}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			if ( input.Button("Bulk special: 3 accounts for $12...") )
				OpenURL( "http://www.dungeon-game.example/buy", true);
			if ( paypalInWebWindow )
				GUILayout.Label("You will also receive a password in email.", labelCenterWrapStyle );
			GUI.enabled = true;
			GUILayout.Space(6);
			if ( BackButton() )
				GoBackInMenu();
			break;
		case Menu.PayToProceed:
			GUILayout.Label( new GUIContent( "\"Hi, I'm Miteren.\nI hope you've enjoyed getting this far! Well done by the way. Please upgrade to the full dungeon to keep exploring (with this and every character).", miterenIcon ), labelWrapStyle );
			if ( Dungeon.instance )
				GUILayout.Label( "There are 3000ft of dungeon to explore plus 2 side branches, "+(Dungeon.instance.monsterTypes.Length-10)+" different creatures, "+Dungeon.instance.itemTypes.Length+" different items of loot, and I'm adding more all the time!\"", labelWrapStyle );
			else
				GUILayout.Label( "There are 3000ft of dungeon to explore plus 2 side branches\"", labelWrapStyle );
			GUILayout.Space(5);
			BuyButton("Upgrade to full dungeon");
			if ( AllowWebLogin() && input.Button("I'm already a Guild member...") )
				GoInto( Menu.EnterGuildInfo );
			// If the player becomes logged in while this menu is open, it closes on the next
			// frame.
			if ( LoggedIn() )
				GoBackInMenu();
			if ( input.Button("Back") )
				GoBackInMenu();
			break;
		case Menu.Purchasing:
			// The purchase menu closes by itself once billing is idle with no error. Otherwise it
			// shows "Waiting..." or the error text.
			if ( !InAppBilling.Waiting() && InAppBilling.lastError == String.Empty )
				GoBackInMenu();
			GUILayout.Label( InAppBilling.Waiting() ? "Waiting..." : InAppBilling.lastError, labelWrapStyle );
			if ( BackButton() )
				GoBackTo( Menu.Main );
			break;
		case Menu.WaitingForPaypal:
			// Success is shown only for a self-purchase after registration. For a gift, the menu
			// keeps waiting until an error or Cancel.
			if ( welrevex.IsRegistered() && String.IsNullOrEmpty( newFriend ) ){
				GUILayout.Label( "Welcome to the MiterenHackers Guild!", labelCenterStyle );
				GUILayout.Space(6);
				if ( BackButton() )
					GoBackInMenu();
				}
			else if ( !String.IsNullOrEmpty(paypalError) ){
				GUILayout.Label( paypalError, labelCenterWrapStyle );
				GUILayout.Space(6);
				if ( BackButton() )
					GoBackInMenu();
				}
			else {
				GUILayout.Label( "Waiting for PayPal...", labelCenterStyle );
				if ( Application.loadedLevel == 2 )
					GUILayout.Label( "(in other window)", labelCenterStyle );
				GUILayout.Space(6);
				if ( input.Button("Cancel") ){
					StopCoroutine("DoPayPal");
					paypalError = "PayPal did not notify of a sale. If you did confirm the purchase, you may need to wait a while. You will eventually receive an email with login details. Sorry about this!";
					}
				}
			break;
		case Menu.CDKey:
			GUILayout.Label("Enter your game key to enable the full dungeon:", labelCenterWrapStyle );
			// The key field allows 29 characters.
			guildKey = input.TextField( guildKey, 29, "CDkey" );
			// `demo` is true when the key has under 25 characters or `CDK.Chck` rejects it. Play
			// Demo is enabled only then, and OK only otherwise.
			var demo = guildKey.Length < 25 || !CDK.Chck( guildKey );
			GUILayout.BeginHorizontal();
			// In game, Back just closes the UI. On the title screen, Play Demo clears the key and
			// returns to Main.
			if ( Application.loadedLevel == 2 ){
				if ( input.Button( "Back", "UnspacedButton" ) )
					mode = UIMode.None;
				}
			else {
				GUI.enabled = demo;
				if ( input.Button( "Play Demo", "UnspacedButton" ) ){
					guildKey = String.Empty;
					GoBackTo( Menu.Main );
					}
				GUI.enabled = true;
				}
			if ( input.Button( "Help", "UnspacedButton" ) )
				DoHelp( "gamekey" );
			GUI.enabled = !demo;
			if ( input.Button( "OK", "UnspacedButton" ) ){
				// The key is saved and prefs are flushed immediately.
				PlayerPrefs.SetString("guildKey", guildKey );
				PlayerPrefs.Save();
				GoBackTo( Menu.Main );
				}
			GUILayout.EndHorizontal();
			break;
		case Menu.Error:
			GUILayout.Label( error, labelCenterWrapStyle );
			if ( serverVersion == ServerVersion.Next )
				GUILayout.Label( "Note that with the Preview version, save files usually break across builds.", labelCenterWrapStyle );
			if ( input.Button("Send failed save file...") ){
				GoBackInMenu();
				StartCoroutine( SendBugReport( Dungeon.LastGameSaveData(), false, false ) );
				}
			GUILayout.Space(6);
			if ( BackButton() ){
				// Back first goes back once. If that lands on the loading menu, it goes back
				// again. If menus are no longer shown at all, it opens Main.
				GoBackInMenu();
				if ( menu == Menu.Loading )
					GoBackInMenu();
				if ( mode != UIMode.Menus )
					GoBackTo( Menu.Main );
				}
			break;
		case Menu.SendGame:
			if ( pastebin != null && pastebin.isDone ){
				// A reply not starting with "Bad" leaves the menu at once. Otherwise the reply
				// text is shown with a Back button.
				if ( !pastebin.text.StartsWith( "Bad" ) )
					GoBackInMenu();
				else
					GUILayout.Label( pastebin.text );
				GUILayout.Space(6);
				if ( BackButton() )
					GoBackInMenu();
				}
			else {
				GUILayout.Label( "Sending...");
				GUILayout.Space(6);
				if ( input.Button("Cancel") ){
					// Cancelling disposes the pending request and clears the field, so a later
					// send starts fresh.
					if ( pastebin != null )
						pastebin.Dispose();
					pastebin = null;
					GoBackInMenu();
					}
				}
			break;
		case Menu.VersionError:
			// 216 is the save version this code accepts. A newer save cannot be deleted here,
			// while an older one can.
			if ( loadPending.version > 216 )
				GUILayout.Label("Somehow you are running an older version\nthan required for this game.", labelCenterStyle );
			else {
				GUILayout.Label("That game file is old.\nYou will need to use an old version\nof MiterenHack to play it.", labelCenterStyle );
				if ( input.Button( "Delete "+loadPending.name ) ){
					Dungeon.DeleteSavedGame( loadPending.id );
					loadPending = null;
					GoBackInMenu();
					}
				}
			GUILayout.Space(6);
			if ( BackButton() ){
				loadPending = null;
				GoBackInMenu();
				}
			break;
		case Menu.Starting:
		case Menu.Loading:
			if ( menu == Menu.Starting ){
				// Only a new game copies the chosen mode into `Dungeon` and turns off
				// `testNoLoader`. Loading a save keeps the dungeon's settings.
				Dungeon.gameMode = gameMode;
				Dungeon.testNoLoader = false;
				}
			// -1 is Unity's never-sleep value, keeping the screen on during the load.
			Screen.sleepTimeout = -1;
			GUILayout.Space(20);
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			
			// A pending save at another version only shows "Loading..." and does not start a level
			// load.
			if ( loadPending != null && loadPending.version != 216 )
				GUILayout.Label("Loading...");
			else if ( Application.CanStreamedLevelBeLoaded(2) ){
				GUILayout.Label("Loading...");
				// The load is started in the Repaint pass. `mode` changes away from this menu at
				// the same time, so the load is started from that single draw.
				if ( Event.current.type == EventType.Repaint ){
					mode = menu == Menu.Starting ? UIMode.Generating : UIMode.Loading;
					// `loadingGame` is set only for loading a save that is not a reload.
					Dungeon.loadingGame = !Dungeon.reloadingGame && menu == Menu.Loading;
					if ( mobile )
						StartCoroutine( LoadLevelNextFrame(2) );
					else {
						foreach( var anim in loadingAnimations )
							anim.Play();
						
						Application.backgroundLoadingPriority = ThreadPriority.Low;
						var startLoad = Application.LoadLevelAsync(2);
						startLoad.priority = 0;
						}
					}
				}
			else {
				newsScroll.Begin();
				// Until level 2 is streamed in, the stream progress is shown as a percentage with
				// the version news. For example, 0.374 shows "Loading... 37%".
				GUILayout.Label("Loading... "+Mathf.FloorToInt( Application.GetStreamProgressForLevel(2) * 100)+ "%\n\n"+versionNews.text.Trim(), labelWrapStyle );
				newsScroll.End();
				}
			
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Space(20);
			break;
		case Menu.Credits:			
			break;
		}
	// `classPopup.Select()` is offset by one, so its first entry maps to -1. A changed selection
	// resets the stored class, alignment popup and alignment index.
	if ( classPopup != null){
		var v = preferredClassIndex;
		preferredClassIndex = classPopup.Select()-1;
		if ( v != preferredClassIndex ){
			preferredClass = null;
			alignmentPopup = null;
			preferredAlignmentIndex = 0;
			if ( preferredClass != null )
				preferredAlignment = preferredClass.alignments[preferredAlignmentIndex];
			}
		}
	// Closes the popup opened by `BeginPopup`. The early returns before it happen only when no
	// popup was opened, or when the trade partner is missing.
	EndPopup();
	}
}

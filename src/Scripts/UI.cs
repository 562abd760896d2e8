/*
 * Handles this UI's dealings with the game's web script and with other players. Server calls are
 * coroutines that build a WWW request from a script name, parameters and LoginParams(), yield
 * until it finishes, and store the outcome in UI fields; several of them use a shared WWW field as
 * an "in progress" marker. The friend list is kept in guildFriends, saved to PlayerPrefs as
 * parallel ';'-separated hash and nick strings, and refreshed from the server's friend list.
 * CheckGameSharing uses a friend's invite for the current dungeon seed to find or start a Unity
 * master-server host. Item trades with a connected PlayerInfo move through poll, offer, confirm
 * and DoTrade. The file also builds avatar URLs and draws the wish-list vote screen and the news
 * screen.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;

public partial class UI : MonoBehaviour {

	public virtual IEnumerator GetUserServerInfo()
	{
		// A non-null request field means a fetch is already running, so a second call leaves at
		// once and does not replace userServerInfo while it is loading.
		if (wwwGetUserServerInfo!=null) yield break;
		userServerInfo = new UserServerInfo();
		
		wwwGetUserServerInfo = new WWW(welrevex.ScriptUrl("userinfo",new string[]{"op=list"}.AddArray(LoginParams())));
		// busy stays true from here until the response arrives, so the UI can show a loading
		// state.
		userServerInfo.busy = true;

		yield return wwwGetUserServerInfo;
		
		userServerInfo.busy = false;

		if (!string.IsNullOrEmpty(wwwGetUserServerInfo.error)) {
			userServerInfo.error = "Server Error: "+wwwGetUserServerInfo.error;
		} else {
			try {
				// Any exception thrown while parsing or deserializing is logged, and the user sees
				// only a generic message.
				userServerInfo.Deserialize(TextTree.Read(wwwGetUserServerInfo.text));
			} catch (Exception ex) {
				Debug.LogError(ex);
				userServerInfo.error = "Error parsing server response.";
			}
		}
		// Clearing the field lets the next call start a new fetch; UpdateWishList uses the same
		// field.
		wwwGetUserServerInfo = null;
	}
	
	public static void PayToProceed() {
		// Does nothing while the UI is already in menu mode.
		if (mode != UIMode.Menus) GoBackTo(Menu.PayToProceed);
	}
	
	string TradeReceiveText(int i) {
		return interactingWithFriend.tradeReceiveItems[i].label;
	}

	Texture TradeReceiveIcon(int i) {
		return interactingWithFriend.tradeReceiveItems[i].type.Icon();
	}

	string TradeOfferText(int i) {
		return tradeOfferItems[i].item.Label(tradeOfferItems[i].count);
	}

	Texture TradeOfferIcon(int i) {
		return tradeOfferItems[i].item.Icon();
	}

	public static void InteractWithFriend(PlayerInfo friend) {
		// Only one friend can be handled at a time; a different friend asking during a session is
		// told to wait and their trade is stopped. A repeat request from the current friend is
		// ignored.
		if (instance.interactingWithFriend) {
			if (friend != instance.interactingWithFriend) {
				DoQuickMessage(friend.playerName+" also wants to chat.");
                instance.networkPlayerInfo.StopTradingWith(friend);
			}
		} else {
			instance.StartPollInteractWithFriend(friend);
		}
	}
	
	public static void CancelInteractWithFriend(PlayerInfo friend) {
		if (instance.interactingWithFriend == friend) {
			// Nulling the field also ends the wait loop in PollInteractWithFriend.
			instance.interactingWithFriend = null;
		}
	}
	
	public static void ConfirmTradeWithFriend(PlayerInfo friend) {
		if (instance.interactingWithFriend == friend) {
			instance.tradeFriendConfirmed = true;
			// The trade runs only when both sides have confirmed: the friend here, and the local
			// player through PlayerInfo.confirmingTrade.
			if (PlayerInfo.confirmingTrade) instance.DoTrade();
		}
	}

	public virtual void DoTrade() {
		// remove items
		for (int i=0;i<tradeOfferItems.Length;i++) {
			// Offered items are used up before the received ones are added to the inventory.
			tradeOfferItems[i].item.UseUp();
							
		}
		if (interactingWithFriend) {
			Player.AppearInInventory(interactingWithFriend.CreateReceivedItems());
			
			networkPlayerInfo.StopTradingWith(interactingWithFriend);
		}
		interactingWithFriend = null;
		// Setting mode back to None leaves the trade menu.
		mode = UIMode.None;
	}

	public virtual void StartPollInteractWithFriend(PlayerInfo friend) {
		StartCoroutine(PollInteractWithFriend(friend));
	}
	
	public virtual IEnumerator PollInteractWithFriend(PlayerInfo friend) {
		Debug.Log("PollInteractWithFriend");
		interactingWithFriend = friend;
		tradeFriendConfirmed = false;
		tradeOfferItems = new ItemToSend[0];
		
		// give a turn for the game to leave shop/dungeon and enter trade
		int tr=1;
		// tr starts at 1, so the loop waits at most 19 times × 0.25 s, about 4.75 s, for the UI to
		// reach mode None. It stops early if the friend cancels.
		while (tr < 20 && mode != UIMode.None && interactingWithFriend) {
			Debug.Log("Waiting for UI to trade");
			yield return new WaitForSeconds(0.25f);
			tr++;
		}
		
		// If the UI never became idle or the friend cancelled, the trade is stopped on the network
		// side and no menu opens.
		if (mode != UIMode.None || !interactingWithFriend) {
			if (interactingWithFriend) networkPlayerInfo.StopTradingWith(interactingWithFriend);
			yield break;
		}

		// now start the trade
        networkPlayerInfo.StartTradingWith(friend);
		mode = UIMode.Menus;
		GoInto(Menu.FriendInteractLive);
	}
	
	public virtual bool TradeAllowed(Item it) {
		Container c = it as Container;
		// An item can be offered only if it is not a container holding items, not equipped and not
		// owned by a shop. An empty container passes.
		return (!c || c.inventory.items.Length <=0) && !it.equipped && !it.shopOwner;
	}
	
	public virtual IEnumerator AddTradeItems() {

		Inventory inv = Player.creature.inventory;
		
		// Points the UI's inventory view at the player's inventory before waiting for any dungeon
		// change to finish.
		inventory = inv;
		
		while (Player.dungeonChanging) yield return new WaitForSeconds(0.25f);

		// Each item type the friend will send becomes an unstored instance with count 1. A slot
		// with no type keeps an empty entry whose item is null.
		ItemToSend[] newitems = new ItemToSend[interactingWithFriend.tradeReceiveItems.Length];
		for (int i=0;i<newitems.Length;i++) {
			newitems[i] = new ItemToSend();
			if (interactingWithFriend.tradeReceiveItems[i].type) {
				newitems[i].item = interactingWithFriend.tradeReceiveItems[i].type.CreateUnstoredInstance();
				newitems[i].count = 1;
			}
		}
		
		// The two extra slots leave room for the gold and cure entries in front of the inventory
		// items.
		ItemToSend[] offeritems = new ItemToSend[inv.items.Length+2];
		int c=0;
		
		if (allowGold) {
			offeritems[c] = new ItemToSend();
			offeritems[c].item = interactingWithFriend.goldInstance;
			offeritems[c].count = 1;
			
			c++;
			
			// The cure entry is offered only once PotionOfCure.cures has reached
			// curesNeededToMake, and only when gold is allowed.
			if (PotionOfCure.cures >= PotionOfCure.curesNeededToMake) {
				offeritems[c] = new ItemToSend();
				offeritems[c].item = interactingWithFriend.cureInstance;
				offeritems[c].count = 1;
				
				c++;
			}
		}

		for (int i=0;i<inv.items.Length;i++) {
			Item it = inv.items[i];
			if (!TradeAllowed(it)) continue;
			
			offeritems[c] = new ItemToSend();
			offeritems[c].item = it;
			// Stackable types (multiple non-zero) offer the whole stack; other items count as 1.
			offeritems[c].count = it.type.multiple != 0 ? it.count : 1;
			
			c++;
		}
		
		// Trims unused slots. For example, 10 inventory items give 12 slots; with gold only and 7
		// tradeable items c is 8, so the first 8 are kept.
		tradeOfferItems = c==offeritems.Length? offeritems : offeritems.RangeSubset(0,c);
		// Rebuilds the receive list from the fresh instances, so tradeReceiveItems matches what
		// was built above before the offer is sent.
		interactingWithFriend.tradeReceiveItems = System.Array.ConvertAll(newitems, n => new ItemToReceive(n.item, n.count));
		
		networkPlayerInfo.SendOfferItems(interactingWithFriend, tradeOfferItems);
	}

	public virtual void ToggleFullScreen() {
		Resolution[] rs = Screen.resolutions;
		// A valid resolutionChoice index applies that resolution together with the flipped
		// full-screen flag; any other value only flips the flag.
		if (rs.Length > resolutionChoice && resolutionChoice >= 0) {
			Screen.SetResolution(rs[resolutionChoice].width, rs[resolutionChoice].height, !Screen.fullScreen, rs[resolutionChoice].refreshRate);
		} else {
			Screen.fullScreen = !Screen.fullScreen;
		}
		StartCoroutine(UpdateQuality());
	}
	
	public virtual void LoadFriends() {
		string fh = PlayerPrefs.GetString("guildFriendHashes");
		string fn = PlayerPrefs.GetString("guildFriendNicks");
		// If the new keys are empty, the older "guildFriends" key is converted: each entry is
		// hashed with a fixed suffix added, and its nick is set to "(needs recheck)" until the
		// server confirms it.
		if (string.IsNullOrEmpty(fh)) {
			// build using old setup
			string fs = PlayerPrefs.GetString("guildFriends");
			if (!string.IsNullOrEmpty(fs)) {
				fh = "";
				string[] fsp = fs.Split(";"[0]);
				for (int i=0;i<fsp.Length;i++) {
					// A separator is added before every entry except the first, so both strings
					// get the same number of parts.
					if (!string.IsNullOrEmpty(fh)) {
						fh += ";";
						fn += ";";
					}
					fh += (string)new MD5(fsp[i]+"K310");
					fn += "(needs recheck)";
				}
			}
		}
		
		// Every loaded friend starts as a non-member with memberPending set, which makes the next
		// unforced CheckFriendsWithServer query the server.
		if (!string.IsNullOrEmpty(fh) || !string.IsNullOrEmpty(fn)) {
			string[] fsp = fh.Split(";"[0]);
			string[] fnp = fn.Split(";"[0]);
			guildFriends = new GuildFriend[fsp.Length];
			for (int i=0;i<fsp.Length;i++) {
				GuildFriend gf = new GuildFriend();
				gf.nick = fnp[i];
				gf.emailhash = fsp[i];
				gf.member = false;
				gf.memberPending = true;
				guildFriends[i] = gf;
			}
		} else {
			guildFriends = new GuildFriend[0];
		}
	}
	
	public virtual void SaveFriends() {
		string fh = "";
		string fn = "";
		// Writes the same ';'-joined format that LoadFriends splits; an empty or null list saves
		// two empty strings.
		if (guildFriends != null && guildFriends.Length > 0) {
			fh = guildFriends[0].emailhash;
			fn = guildFriends[0].nick;
			for (int i=1;i<guildFriends.Length;i++) {
				fh += ";" + guildFriends[i].emailhash;
				fn += ";" + guildFriends[i].nick;
			}
		}
		PlayerPrefs.SetString("guildFriendHashes", fh);
		PlayerPrefs.SetString("guildFriendNicks", fn);
	}
	
	public virtual bool ValidNick(string newnick) {
		// Accepts 3 to 16 characters, all letters or digits: "ab" fails on length, "abc1" passes,
		// and "a_b" fails on the underscore.
		if (newnick.Length <= 2 || newnick.Length > 16) return false;
		foreach (char c in newnick) {
			if (!char.IsLetterOrDigit(c)) return false;
		}
		return true;
	}

	public virtual IEnumerator TryChangeGuildNick(string newnick) {
		// The latest requested nick is always stored. A call that arrives while another call is in
		// its one-second wait only updates it, so only the last nick typed in quick succession is
		// sent.
		wwwTryChangeGuildNickNick = newnick;
		if (wwwTryChangeGuildNickWait) yield break;
		wwwTryChangeGuildNickWait = true;
		// Any request still in flight is disposed so that its result is never applied.
		if (wwwTryChangeGuildNick !=null) wwwTryChangeGuildNick.Dispose();
		wwwTryChangeGuildNick = null;
		yield return new WaitForSeconds(1);
		wwwTryChangeGuildNickWait = false;
		// If another call started a request during the wait, this one leaves that request alone.
		if (wwwTryChangeGuildNick !=null) yield break;
		
		newnick = wwwTryChangeGuildNickNick;
		wwwTryChangeGuildNick = new WWW(welrevex.ScriptUrl("account",new string[]{"simple=1","nick="+newnick}.AddArray(LoginParams())));
		WWW www = wwwTryChangeGuildNick;
		yield return www;
		
		if (www != null) {
			if (www.isDone && string.IsNullOrEmpty(www.error)) {
				// Success is an empty reply or one containing "Nickname changed"; only then is the
				// nick stored in guildNick and PlayerPrefs.
				if (www.text == string.Empty || www.text.IndexOf("Nickname changed")>=0) {
					// SUCCESS -- if no message or success message
					guildNick = newnick;
					PlayerPrefs.SetString("guildNick", newnick);
				}
			}
			if (!string.IsNullOrEmpty(www.error)) {
				// WWW ERROR
				Debug.LogError(www.error+" / "+www.text);
			}
		}
		// Clearing the field lets a later change go ahead.
		wwwTryChangeGuildNick = null;
	}
	
	public virtual IEnumerator CheckFriendsWithServer(bool force) {
		if (!LoggedIn()) yield break;
		if (!force) {
			// any changes?
			bool any=false;
			for (int i=0;i<guildFriends.Length;i++) {
				if (guildFriends[i].memberPending) {
					any = true;
					break;
				}
			}
			
			// Without force, the server is skipped when no friend is pending; an empty list is
			// always checked.
			if (!any && guildFriends.Length > 0) yield break;
		}
		
		wwwCheckFriendsWithServer = new WWW(welrevex.ScriptUrl("friends",new string[]{"op=list"}.AddArray(LoginParams())));
		yield return wwwCheckFriendsWithServer;
		
		if (!string.IsNullOrEmpty(wwwCheckFriendsWithServer.error)) {
			Debug.LogError(wwwCheckFriendsWithServer.error);
		} else {
			TextTree ft = TextTree.Read(wwwCheckFriendsWithServer.text).Subtree("WazHackFL");
			
			// Friends arrive as consecutive numbered subtrees "1", "2", …; the loop stops at the
			// first missing number.
			for (int i=1; ft.GetBoolean(i.ToString()); i++) {
				TextTree sub = ft.Subtree(i.ToString());
				string emailhash = sub.Get("id");
				
				GuildFriend gf = null;
				// Server entries are matched to local friends by email hash; a hash not in the
				// list is added as a new friend.
				for (int j=0;j<guildFriends.Length;j++) if (guildFriends[j].emailhash == emailhash) {
					gf = guildFriends[j];
					break;
				}
				if (gf == null) { 
					gf = new GuildFriend();
					guildFriends = guildFriends.Add( gf );
				}
				
				gf.emailhash = emailhash;
				gf.nick = sub.Get("user");
				if (sub.GetBoolean("invitegameseed")) {
					gf.invitegameseed = sub.GetInt("invitegameseed");
					gf.invitesaveversion = sub.GetInt("invitesaveversion");
					gf.invitestatus = sub.Get("invitestatus");
					gf.invitetype = (GameMode)sub.GetInt("invitetype");
				} else {
					// A seed of 0 marks a friend with no current invite.
					gf.invitegameseed = 0;
				}
				gf.member = true;
				gf.memberPending = false;
			}
			
			// Any friend still pending after the server list has been read was not listed by the
			// server, so it is marked as a non-member.
			for (int j=0;j<guildFriends.Length;j++) if (guildFriends[j].memberPending) {
				guildFriends[j].memberPending = false;
				guildFriends[j].member = false;
			}
			
			// Saving happens only after a successful reply; after an error the pending flags stay
			// as they were.
			SaveFriends();
		}
		wwwCheckFriendsWithServer = null;
	}

	public virtual void RemoveFriend(GuildFriend f) {
		GuildFriend[] newl = new GuildFriend[guildFriends.Length-1];
		int k=0;
		// Builds a copy without f. Making the WWW starts the remove request at once; its reply is
		// never read.
		for (int i=0;i<guildFriends.Length;i++) if (guildFriends[i] == f) {
			string[] p = new String[]{"op=remove"}.AddArray(LoginParams());
			if (!string.IsNullOrEmpty(f.emailhash)) p = p.AddArray("friendhash="+f.emailhash);
			if (!string.IsNullOrEmpty(f.nick)) p = p.AddArray("friendnick="+f.nick);
			WWW www = new WWW(welrevex.ScriptUrl("friends",p));
		} else {
			// If f is not in the list, k reaches newl.Length at the last element and the method
			// returns without changing or saving anything.
			if (k == newl.Length) return;
			newl[k] = guildFriends[i];
			k++;
		}

		guildFriends = newl;
		
		SaveFriends();
	}

	public virtual IEnumerator AddFriend(string n) {
		// The player cannot add their own nick.
		if (n == guildNick) yield break;
		GuildFriend newf = null;
		// An existing entry with that nick is reused, so adding the same nick twice makes no
		// duplicate.
		for (int i=0;i<guildFriends.Length;i++) if (guildFriends[i].nick == n) {
			newf = guildFriends[i];
			break;
		}
		if (newf == null) {
			newf = new GuildFriend();
			newf.nick = n;
			newf.member = false;
			
			guildFriends = guildFriends.Add(newf);
			SaveFriends();
		}
		newf.memberPending = true;
		
		WWW www = new WWW(welrevex.ScriptUrl("friends", new string[]{"op=add","friendnick="+n}.AddArray(LoginParams())));
		
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.LogError(www.error);
		} else {
			// Membership is set only on an exact "OK" reply; memberPending is cleared whatever the
			// outcome.
			if (www.text == "OK") {
				newf.member = true;
			}
		}
		newf.memberPending = false;
	}

	public virtual IEnumerator InviteFriends(GameMode gameMode) {
		
		// Sends the game mode as an integer, the current dungeon seed and a fixed save-version
		// number.
		WWW www = new WWW(welrevex.ScriptUrl("friends",new string[]{"op=invite","type="+System.Convert.ToInt32(gameMode),"seed="+Dungeon.instance.seed,"saveVersion="+216}.AddArray(LoginParams())));
		
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.LogError(www.error);
		} else {
			// After a successful invite, sharing is checked again so that networking can start for
			// this seed.
			StartCoroutine(CheckGameSharing());
		}
	}

	public virtual IEnumerator UseFriendInvite(GuildFriend fr) {
		
		// Clears the menu while the request runs.
		menu = Menu.None;
		WWW www = new WWW(welrevex.ScriptUrl("friends",new string[]{"op=useinvite","seed="+fr.invitegameseed}.AddArray(LoginParams())));
		
		yield return www;
		
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.LogError(www.error);
			GoBackTo(Menu.Main);
			// NOTHING DONE TO THE INVITE -- WE STILL HAVE A CHANCE TO TRY AGAIN LATER
		} else if (www.text == "OK") {
			// Accepting the invite loads the friend's seed and game mode before the game starts.
			Dungeon.loadGameSeed = fr.invitegameseed;
			gameMode = fr.invitetype;
			GoInto(Menu.Starting);
		} else {
			Debug.LogError(www.text);
			GoBackTo(Menu.Main);
			// INVITE FAILED, PROBABLY DIDN'T EXIST
		}
	}
	
	public virtual IEnumerator CheckGameSharing() {
		debugNetwork = false;
		if (debugNetwork) Debug.Log("CheckGameSharing");
		
		// Single-player games and the no-dungeon case turn off background running and do no
		// networking.
		if (!Dungeon.instance || Dungeon.gameMode == GameMode.Single) {
			Application.runInBackground = false;
			yield break;
		}
		
		// Keeps the game running while the window is unfocused, so network play continues.
		Application.runInBackground = true;
		
		if (debugNetwork) Debug.Log("  yes, shared");
		if (!LoggedIn()) yield break;
		if (debugNetwork) Debug.Log("  yes, logged in");
		if (Network.isClient || Network.isServer) {
			if (debugNetwork) Debug.Log("Already connected");
			// already connected
			yield break;
		}
		
		// Flag that stops overlapping sharing checks; every exit from here on clears it.
		if (checkingGameSharing) yield break;
		checkingGameSharing = true;
		
		if (debugNetwork) Debug.Log("  yes, not checking already");
		// Waits for any friend fetch already in progress, then forces a new one.
		if (wwwCheckFriendsWithServer != null) yield return wwwCheckFriendsWithServer;
		StartCoroutine(CheckFriendsWithServer(true));
		// The started coroutine runs up to its first yield at once, so the field is already set
		// unless that coroutine left early.
		if (wwwCheckFriendsWithServer == null) {
			checkingGameSharing = false;
			yield break;
		}
		if (debugNetwork) Debug.Log("  yes, checking");
		yield return wwwCheckFriendsWithServer;
		
		serverid = "";
		masterServerError = false;
		
		// assume connection is done via friends list
		if (debugNetwork) Debug.Log(guildFriends.Length+" friends");
		foreach (GuildFriend gf in guildFriends) {
			// Only the first friend whose invite seed matches this dungeon is used; the loop
			// breaks after it.
			if (gf.invitegameseed == Dungeon.instance.seed) {
				if (debugNetwork) Debug.Log("Seed "+gf.invitegameseed+" is shared");
				// "served" means this player is the host. The server id names the host: the friend
				// if they host, our own nick if we do. For example, friend "bob" hosting seed 42
				// gives "…-bob-42", and both sides build the same id.
				bool iShared = gf.invitestatus == "served";
				serverid = "WazHack-"+(!iShared ? gf.nick : guildNick) + "-" + gf.invitegameseed; // arbitrary assignment (hence easy reconnect) for host
				
				// find server with serverid
				MasterServer.ClearHostList();
				if (iShared) DoQuickMessage("Network: Starting server...");
				else DoQuickMessage("Network: Waiting for server...");
				
				int att=0;
				// A client polls up to 150 × 0.2 s = 30 s; the host polls up to 30 × 0.2 s = 6 s.
				// The host list is requested again every 20 polls, every 4 s.
				while (att < (!iShared ? 150 : 30) && MasterServer.PollHostList().Length == 0) {
					if (debugNetwork) Debug.Log("Looking for server "+serverid);
					if (att %20 == 0) MasterServer.RequestHostList(serverid);
					yield return new WaitForSeconds(0.2f);
					att++;
				}
								
				// After OnFailedToConnectToMasterServer has set the error, no connection is
				// attempted.
				if (masterServerError) {
					// oh sod it. assume communication with the service is not possible. give up on WAN connections. (OnMasterServerEvent might take longer)
				} else if (Network.isServer || Network.isClient) {
					// already connected as server / already connected as client -- OK
					DoQuickMessage("Network: Advanced networking in use", 20);
				} else { 
					HostData[] hostData = MasterServer.PollHostList();
					NetworkConnectionError err;
					// Connects to the first listed host. If none is found, this player starts a
					// 32-connection server, using NAT when it has no public address.
					if (hostData.Length > 0) {
						// connect to the first host
						HostData host = hostData[0];
						if (debugNetwork) Debug.Log("Connecting to server "+serverid+" "+host.ip);
						err = Network.Connect(host);
					} else {
						bool useNat = !Network.HavePublicAddress();
						err = Network.InitializeServer(32, serverPort, useNat);
					}
					if (err != NetworkConnectionError.NoError) {
						networkError = err+"";
						DoQuickMessage("Network: "+networkError,20);
					} else {
						networkError = "";
						// can't test right away if was connection error.. other event functions will call DoQuickMessage
					}
				}
				break;
			} else {
				if (debugNetwork) Debug.Log("NOT "+gf.nick+" seed="+gf.invitegameseed);
			}
		}
		
		if (debugNetwork) Debug.Log("Sharing check complete");
		checkingGameSharing = false;
	}
	
	public virtual void OnServerInitialized() {
		// uses This Player
		OnConnectedToServer();
		// Registering under serverid is what lets the clients polling in CheckGameSharing find
		// this host.
		MasterServer.RegisterHost(serverid, "http://roguelike.example", "http://roguelike.example");
	}
	
	public virtual void OnMasterServerEvent(MasterServerEvent msEvent) {
		// Messages are shown for success and for the registration failures, whose values come
		// before RegistrationSucceeded; HostListReceived is ignored.
		if (msEvent == MasterServerEvent.RegistrationSucceeded) {
			DoQuickMessage("Network: Server registered");
		} else if (msEvent < MasterServerEvent.RegistrationSucceeded) {
			// special message
			DoQuickMessage("Network: "+msEvent, 20);
		}
	}

	public virtual void OnFailedToConnectToMasterServer(NetworkConnectionError info) {
		DoQuickMessage("Network: Master Server: "+info, 20);
		DoQuickMessage("Network: (try using Advanced Networking)", 20);
		// Read by the polling in CheckGameSharing to give up on master-server connections.
		masterServerError = true;
	}

	public static string GravatarUrl() {
		return instance.GravatarUrl(guildEmail);
	}
	
	public virtual string GravatarUrl(string email) {
		string md5 = null;
		string url;

		if (!string.IsNullOrEmpty(email)) {
			// An email is trimmed and lowercased before hashing. Without an email, a custom image
			// URL is returned as it is.
			md5 = (string)(new MD5(email.Trim().ToLower()));
		} else if (!string.IsNullOrEmpty(playerImageUrl)) {
			
			url = playerImageUrl;
			return url;
		}
		
		// The URL gets a default-image parameter chosen by the image type; "f=y" forces that
		// default image.
		string gravatar = "?d=monsterid";
		switch (playerImageUrlType) {
			case ImageUrlType.Identicon : gravatar = "?d=identicon&f=y"; break;
			case ImageUrlType.MonsterID : gravatar = "?d=monsterid&f=y"; break;
			case ImageUrlType.Wavatar : gravatar = "?d=wavatar&f=y"; break;
			case ImageUrlType.Retro : gravatar = "?d=retro&f=y"; break;
			// The Custom type returns the custom URL, or else a class image for the original
			// creature, or else an empty string, even when an email is set.
			case ImageUrlType.Custom :
				if (!string.IsNullOrEmpty(playerImageUrl)) {
					url = playerImageUrl;
				} else if (Player.originalCreature) {
					url = "http://www.roguelike.example/images/classes/Creature-"+Player.originalCreature.monsterType.Label1()+".png";
				} else {
					url = "";
				}
				return url;
		}
		
		url = "http://www.gravatar.com/avatar/"+md5+gravatar;
		
		return url;
	}
	
	public virtual void OnConnectedToServer() { // is also called when the host connects the first time
		if (Network.isServer) DoQuickMessage("Network: Multiplayer server started");
		else DoQuickMessage("Network: Connected to Multiplayer server");
		
		// Each side network-instantiates its own PlayerInfo in group 0 and keeps it as
		// networkPlayerInfo.
		networkPlayerInfo = ((GameObject)Network.Instantiate(playerInfoPrefab, Vector3.zero, Quaternion.identity, 0)).GetComponent<PlayerInfo>();
	}

	public virtual void OnPlayerConnected(NetworkPlayer player) {
	}

	public virtual void OnPlayerDisconnected(NetworkPlayer player) {
		// The name is looked up before the player's objects are destroyed below.
		PlayerInfo pli = PlayerInfo.Find(player);
		
		DoQuickMessage("Network: "+(pli ? pli.playerName : "a player") +" disconnected", 10);

		Network.RemoveRPCs(player);
		// Drops the local reference if the disconnected player is this one.
		if (player == Network.player) networkPlayerInfo = null;
		Network.DestroyPlayerObjects(player);
	}
	
	public virtual void OnDisconnectedFromServer(NetworkDisconnection info) {
		DoQuickMessage("Network: disconnected from server", 10);
		networkError = info+"";
	}
	
	public virtual void OnFailedToConnect(NetworkConnectionError error) {
		DoQuickMessage("Network: server connection error: "+error, 20);
		networkError = error+"";
	}

	public virtual int ByRank(WishInfo a, WishInfo b) {
		// Sorts by rank, highest first, then by wish text. For example, ranks 5 and 3 give 3 − 5 =
		// −2, so the rank-5 wish comes first.
		int ru = b.Rank() - a.Rank();
		return ru == 0 ? a.wish.CompareTo(b.wish) : ru;
	}
		
	public virtual IEnumerator UpdateWishList()
	{
		// get wishes
		
		wwwGetUserServerInfo = new WWW(welrevex.ScriptUrl("userinfo",new string[]{"op=wishes"}.AddArray(LoginParams())));
		
		yield return wwwGetUserServerInfo;
		
		if (!string.IsNullOrEmpty(wwwGetUserServerInfo.error)) {
		} else {
			wishes = WishList.Parse(wwwGetUserServerInfo.text);
			// Vote counters restart at zero, together with the freshly loaded list.
			Array.Sort(wishes, ByRank);
			wishesUp = 0;
			wishesDown = 0;
		}
		
		wwwGetUserServerInfo = null;
	}
	
	public virtual void ShowWishList()
	{
		int maxVotes = 5;
		
		GUILayout.Label("Below are the ungranted wishes that players have made. Upvote up to "+maxVotes+" that you think should be granted in future. Downvote up to "+maxVotes+" that are duplicates, silly or simply contain typos. Your own wishes are always +1 (but you may downvote them).", labelWrapStyle);
		GUILayout.Space(4);
		
		if (wishes != null) {
			wishScroll.Begin();
			
			foreach (WishInfo wi in wishes) {
				GUILayout.BeginHorizontal();
				
				if (Application.isEditor) {
					GUILayout.Label(wi.up+"", GUILayout.Width(15));
					GUILayout.Label(wi.down+"", GUILayout.Width(15));
				}
				
				// Own wishes count as upvoted unless the player has downvoted them, and their
				// upvote toggle is disabled.
				if (wi.mine && !wi.myDown) wi.myUp = true;
				
				GUI.enabled = !wi.mine;
				
				GUI.color = !wi.myUp ? new Color(0.8f,0.8f,0.8f) : new Color(1,0.6f,0.1f);
				
				var oldup = wi.myUp;
				wi.myUp = GUILayout.Toggle(oldup, plusIcon, toolButtonStyle, GUILayout.Width(15));
				// Once maxVotes upvotes are used, turning on another one is undone; turning one
				// off still lowers the count.
				if (wishesUp >= maxVotes && !oldup) wi.myUp = false;
				if (wi.myUp) {
					wi.myDown = false;
					if (!oldup) wishesUp++;
				}
				else if (oldup) wishesUp--;
				
				GUI.enabled = true;
				
				GUI.color = !wi.myDown ? new Color(0.8f,0.8f,0.8f) : new Color(0.5f,0.5f,1f);
				
				var olddown = wi.myDown;
				wi.myDown = GUILayout.Toggle(olddown, minusIcon, toolButtonStyle, GUILayout.Width(15));
				// Downvotes follow the same limit, and turning one on clears that wish's upvote.
				if (wishesDown >= maxVotes && !olddown) wi.myDown = false;
				if (wi.myDown) {
					wi.myUp = false;
					if (!olddown) wishesDown++;
				}
				else if (olddown) wishesDown--;
				
				GUI.color = Color.white;
				
				GUILayout.Label(wi.wish);

				GUILayout.EndHorizontal();
			}


			wishScroll.End();
		} else {
			GUILayout.Label(BusyIcon(), labelCenterStyle);
		}
		
		GUILayout.BeginHorizontal();
		
		if (input.Button("Cancel", menuDualButtonStyle)) {
			GoBackInMenu();
		}
		GUILayout.FlexibleSpace();
		// Voting is enabled only when the wishes have loaded and no vote is being sent.
		GUI.enabled = wwwVote == null && wishes != null;
		if (input.Button("Vote", menuDualButtonStyle)) {
			string[] wu = new String[0], wd = new String[0];
			foreach (WishInfo wi in wishes) {
				// Own wishes are left out of the upvote list. The vote string is the comma-joined
				// upvote keys, a '/', then the comma-joined downvote keys, for example "a,b/c".
				if (wi.myUp && !wi.mine) wu = wu.Add(wi.key);
				else if (wi.myDown) wd = wd.Add(wi.key);
			}
			string vote = string.Join(",",wu)+"/"+string.Join(",",wd);
			
			StartCoroutine(SubmitVote("WishVotes",vote));
			GoBackInMenu();
		}
		GUI.enabled = true;
		
		
		
		GUILayout.EndHorizontal();
	}
		

	public virtual void ShowGuildNews()
	{
		// Records the current news number every time the news is drawn.
		PlayerPrefs.SetInt("NewNews", guildNewsNumber);
		
		guildNewsScroll.Begin();
		GUILayout.Label(guildNews, labelWrapStyle);
		guildNewsScroll.End();
	}
}

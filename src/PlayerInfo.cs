/*
 * Keeps one networked component per player in the static all array, added on Awake and removed on
 * OnDestroy, and uses it to share identified item types in co-op, exchange names and images, sync
 * position and health, draw overhead labels, and carry chat and trade offers. The owner's copy
 * waits for the local creature, broadcasts its name, image URL and hashed guild email, and after
 * one second pushes every identified type to the other players. Copies owned by others send this
 * client's identified types to their owners on Start. Trade offers travel as TextTree text. In
 * debug mode, calls aimed at oneself run locally instead of as RPCs.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class PlayerInfo : MonoBehaviour {
	[System.NonSerialized]
	public string playerName;
	[System.NonSerialized]
	public Texture2D image;
	/// <summary>
	/// Hash of the sender's guild email plus a fixed suffix, set by StoreNameAndImage.
	/// </summary>
	private string emailhash;
	
	/// <summary>
	/// Latest synced health: the owner fills these in GetLocalInfo, and OnSerializeNetworkView
	/// streams them to the other copies.
	/// </summary>
	private float hp, hpMax;
	/// <summary>
	/// The synced world position of the player; range checks use it rather than pos.
	/// </summary>
	private Vector3 targetPos;
	/// <summary>
	/// Display position that DoGUI eases toward targetPos each frame.
	/// </summary>
	private Vector3 pos;	
	private WWW wwwImage;
	/// <summary>
	/// Raw text of the other player's last offer, kept so CreateReceivedItems can build real items
	/// later. tradeReceiveItems holds the parsed entries for display.
	/// </summary>
	private string tradeReceiveItemsUnparsed;
	[System.NonSerialized]
	public ItemToReceive[] tradeReceiveItems;
	[System.NonSerialized]
	public static bool confirmingTrade = false;
	private Item goldItem, cureItem;
	
	[System.NonSerialized]
	public static PlayerInfo[] all = new PlayerInfo[0];
	[System.NonSerialized]
	public static float interactRangeSqr = 4;
	[System.NonSerialized]
	public static float positionSmoothing1 = 3, positionSmoothing2 = 3;

	public static void Init() {
	}

	public static void SerializeTo(TextTree t) {
	}

	public static void DeserializeFrom(TextTree t) {
	}
	
	public virtual void Awake() {
		// Appends by building a new array one longer than the old one.
		all = (PlayerInfo[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(PlayerInfo), (System.Array)(all), (System.Array)(new PlayerInfo[] {this}));
	}
	
	public virtual void Start() {
		if (this.networkView.isMine)
			StartCoroutine(SendInitialWhenHavePlayer());
		else
			SendLocalIdentified();
	}
	
	/// <summary>
	/// Uses the synced positions of both players, with a strict comparison: at exactly 2 units
	/// apart the other player is out of range.
	/// </summary>
	public virtual bool InRange(PlayerInfo other) {
		return (other.targetPos - this.targetPos).sqrMagnitude < interactRangeSqr;
	}
	
	/// <summary>
	/// Skips the locally owned entry unless debug mode is on; in debug mode the player counts as
	/// their own partner.
	/// </summary>
	public static PlayerInfo[] OthersInRange(Vector3 pos) {
		PlayerInfo[] rv = new PlayerInfo[0];
		foreach (PlayerInfo p in all) {
			if (p.networkView.isMine && !Player.InDebugMode()) continue;
			if ((p.targetPos - pos).sqrMagnitude >= interactRangeSqr) continue;
			rv = (PlayerInfo[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(PlayerInfo), (System.Array)(rv), (System.Array)(new PlayerInfo[] {p}));
		}
		return rv;
	}
	
	public static PlayerInfo[] AllOthers() {
		PlayerInfo[] rv = new PlayerInfo[0];
		foreach (PlayerInfo p in all) {
			if (p.networkView.isMine && !Player.InDebugMode()) continue;
			rv = (PlayerInfo[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(PlayerInfo), (System.Array)(rv), (System.Array)(new PlayerInfo[] {p}));
		}
		return rv;
	}
	
	/// <summary>
	/// Runs only in co-op and only on copies owned by someone else. It sends each type this client
	/// has identified to that owner, so a joining player learns what the others already know.
	/// </summary>
	public virtual void SendLocalIdentified() {
		if (Dungeon.gameMode == GameMode.CoOp && !this.networkView.isMine) {
			foreach (ItemType it in Dungeon.instance.itemTypes) {
				if (it.identified)
					this.networkView.RPC("IdentifyType", this.networkView.owner, it.index);
			}
		}
	}
	
	/// <summary>
	/// Sends one RPC per non-owned entry in all, and only in co-op while the local creature is
	/// alive and the type is identified.
	/// </summary>
	public static void HonourPact(ItemType type) {
		if (Dungeon.gameMode == GameMode.CoOp && Player.creature.IsAlive() && type.identified) {
			foreach (PlayerInfo pi in all)
				if (!pi.networkView.isMine) pi.networkView.RPC("IdentifyType", pi.networkView.owner, type.index);
		}
	}
	
	[RPC]
	public virtual void IdentifyType(int ti) {
		Dungeon.instance.itemTypes[ti].identified = true;
	}

	/// <summary>
	/// Polls each frame until Player.creature exists, because SetNameAndImage reads its
	/// characterName.
	/// </summary>
	public virtual IEnumerator SendInitialWhenHavePlayer() {
		while (!Player.creature) yield return null;
		this.SetNameAndImage();
		yield return new WaitForSeconds(1);
		
		if (Dungeon.gameMode == GameMode.CoOp) {
			foreach (ItemType it in Dungeon.instance.itemTypes) {
				if (it.identified)
					PlayerInfo.HonourPact(it);
			}
		}
	}
	
	/// <summary>
	/// Rebuilds all without this entry into an array one shorter, then destroys the downloaded
	/// texture, which is not freed along with the component.
	/// </summary>
	public virtual void OnDestroy() {
		if (all.Length == 0)
			return;
		PlayerInfo[] rv = new PlayerInfo[all.Length - 1];
		int j = 0;
		for (int i = 0; i < all.Length; ++i) {
			if (all[i] != this)
				rv[j++] = all[i];
		}
		all = rv;
		Object.Destroy(image);
	}
	
	public virtual void OnDisconnectedFromServer(NetworkDisconnection info) {
		// Destroying the GameObject runs OnDestroy, so every copy leaves all once the connection
		// drops.
		Object.Destroy(this.gameObject);
	}
	
	public virtual void SetNameAndImage() {
		// AllBuffered also delivers the call to players who join later.
		this.networkView.RPC("StoreNameAndImage", RPCMode.AllBuffered, Player.creature.characterName, UI.GravatarUrl(), (new MD5(UI.guildEmail + "SALT_PLACEHOLDER")).ToString());
	}
	
	/// <summary>
	/// Only pixels exactly equal to color become transparent black, so blended edge pixels keep
	/// their colour. Apply uploads the edited pixels.
	/// </summary>
	public virtual void Transparentify(Texture2D image, Color color) {
		Color[] pixels = image.GetPixels();
		for (int i = 0; i < pixels.Length; ++i) {
			if (pixels[i] == color)
				pixels[i] = new Color(0, 0, 0, 0);
		}
		image.SetPixels(pixels);
		image.Apply();
	}
	
	[RPC]
	public virtual IEnumerator StoreNameAndImage(string name, string imageurl, string ehash, NetworkMessageInfo info) {
		playerName = name;
		emailhash = ehash;
		
		if (info.sender != Network.player)
			UI.DoQuickMessage("Network: " + name + " has connected.");
		
		// Download their gravatar identicon
		if ((object)wwwImage != null) wwwImage.Dispose();
		wwwImage = new WWW(imageurl);
		yield return wwwImage;
		// An unfinished request creates no texture, so image keeps whatever it held before.
		if (!wwwImage.isDone) yield break;
		// The 4x4 size is only a starting size; LoadImageIntoTexture resizes the texture to the
		// downloaded image.
		image = new Texture2D(4, 4, TextureFormat.RGBA32, false);
		wwwImage.LoadImageIntoTexture(image);
		if (imageurl.IndexOf("?d=identicon&f=y") > 0) // Only identicons have a transparent background
			Transparentify(image, Color.white);
		else if (imageurl.IndexOf("?d=monsterid&f=y") > 0)
			Transparentify(image, image.GetPixel(0, 0));
	}

	/// <summary>
	/// Both sides stream the same three fields in the same order. When writing, the owner first
	/// refreshes them from its creature. Nothing is streamed until the local creature exists.
	/// </summary>
	public virtual void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
		if (!Player.creature) return;
		if (stream.isWriting && this.networkView.isMine)
			GetLocalInfo();
		stream.Serialize(ref targetPos);
		stream.Serialize(ref hp);
		stream.Serialize(ref hpMax);
	}
	
	public virtual void GetLocalInfo() {
		targetPos = Player.creature.transform.position;
		hp = Player.creature.hp;
		hpMax = Player.creature.hpMax;
	}
	
	/// <summary>
	/// Remote players are always drawn. The local entry is drawn only in debug mode, and its values
	/// are refreshed first so they track the creature every frame.
	/// </summary>
	public static void AllGUI() {
		if (!Player.creature) return;
		foreach (PlayerInfo p in all) {
			if (p.networkView.isMine) {
				if (Player.InDebugMode()) { p.GetLocalInfo(); p.DoGUI(); }
			} else {
				p.DoGUI();
			}
		}
	}
	
	/// <summary>
	/// Returns the first entry whose view owner matches, or null, which AddChatMessage passes on as
	/// the sender.
	/// </summary>
	public static PlayerInfo Find(NetworkPlayer nwp) {
		foreach (PlayerInfo p in all) {
			if (p.networkView.owner == nwp)
				return p;
		}
		return null;
	}
	
	/// <summary>
	/// Calls GUI functions, so it must run inside OnGUI. With positionSmoothing1 = 3 at 60 fps, pos
	/// moves 0.05 units per frame when closer than 1 unit; farther away, Lerp closes 5% of the gap
	/// per frame.
	/// </summary>
	public virtual void DoGUI() {
		// Smoothly interpolate the player's position
		if ((pos - targetPos).sqrMagnitude < 1)
			pos = Vector3.MoveTowards(pos, targetPos, Time.deltaTime * positionSmoothing1);
		else
			pos = Vector3.Lerp(pos, targetPos, Time.deltaTime * positionSmoothing2);
		
		// Floors the returned scale at 0.75, so labels never shrink below three quarters size.
		float zoomScale = Mathf.Max(0.75f, UI.MoveIndicatorToWorldPosition(this.transform, pos));
		Vector3 screenPos = Camera.main.WorldToScreenPoint(this.transform.position);
		screenPos.y = Screen.height - screenPos.y;
	    screenPos = GUIUtility.ScreenToGUIPoint(screenPos); // Adjust for GUI scaling
		
		// 4.5% of the UI width, at least 40: a width of 1280 gives 57.6.
		float boxWidth = Mathf.Max(40, UI.screenWidth * 0.045f);
		float boxHeight = boxWidth * zoomScale;

		// Health bar
		if (hp != hpMax && hpMax > 0) {
			float heightOffset = UI.screenHeight * 0.02f * zoomScale;
			screenPos.y -= heightOffset;

			// The bar spans boxHeight. For example, boxHeight 60 with hp 30 of 40 gives 45 filled
			// and a 15-wide dark remainder.
			float hpWidth = boxHeight * hp / hpMax;
			if (hpWidth > 0) {
				GUI.color = UI.instance.healthColor; GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 0.7f);
				GUI.Box(new Rect(screenPos.x - boxHeight / 2, screenPos.y, hpWidth, heightOffset), string.Empty, "Solid");
			} else hpWidth = 0;
			GUI.color = new Color(0.4f, 0.4f, 0.1f, 0.7f);
			GUI.Box(new Rect(screenPos.x - boxHeight / 2 + hpWidth, screenPos.y, boxHeight - hpWidth, heightOffset), string.Empty, "Solid");
		
			screenPos.y -= 2;
		}
		
		GUI.color = new Color(1, 1, 1, 0.7f);
		
		float heightOfInfo = boxWidth * zoomScale;
		heightOfInfo += 20f;
		// The name shows only at a zoom of exactly 1; any other zoom draws just the image.
		if (zoomScale == 1) {
			screenPos.y -= heightOfInfo;
			GUI.Label(new Rect(screenPos.x - boxHeight / 2, screenPos.y, boxHeight, heightOfInfo), new GUIContent(playerName, image), "NetworkPlayerInfo");
		} else {
			screenPos.y -= heightOfInfo;
			GUI.Label(new Rect(screenPos.x - boxHeight / 2, screenPos.y, boxHeight, heightOfInfo), image, "NetworkPlayerInfo");
		}
		screenPos.y -= 2;
	}
	
	public virtual void StartTradingWith(PlayerInfo p) {
		// Clears p's stale offer, then asks p's owner to run SetTrading on its copy of this
		// player, which opens the trade there.
		confirmingTrade = false;
		// Reset their offers
		p.tradeReceiveItemsUnparsed = string.Empty;
		p.tradeReceiveItems = new ItemToReceive[0];
		if (this == p && Player.InDebugMode())
			SetTrading("on");
		else
			this.networkView.RPC("SetTrading", p.networkView.owner, "on");
	}
	
	public virtual void StopTradingWith(PlayerInfo p) {
		confirmingTrade = false;
		// Reset their offers
		p.tradeReceiveItemsUnparsed = string.Empty;
		p.tradeReceiveItems = new ItemToReceive[0];
		if (this == p && Player.InDebugMode())
			SetTrading("off");
		else
			this.networkView.RPC("SetTrading", p.networkView.owner, "off");
	}
	
	public virtual void ConfirmTradeWith(PlayerInfo p) {
		confirmingTrade = true;
		if (this == p && Player.InDebugMode())
			SetTrading("ready");
		else
			this.networkView.RPC("SetTrading", p.networkView.owner, "ready");
	}
	
	[RPC]
	public virtual void SetTrading(string state) {
		Debug.Log("Trade with " + playerName + " " + state);
		if (state == "on") {
			UI.InteractWithFriend(this);
		} else if (state == "off") {
			UI.CancelInteractWithFriend(this);
		} else if (state == "ready") {
			UI.ConfirmTradeWithFriend(this);
		}
	}
	
	// The items a trade offers for gold, and for a potion of cure (UI.AddTradeItems); made when first asked for.
	public virtual Item goldInstance {
		get {
			// Created on first use and cached per PlayerInfo.
			if (!goldItem) goldItem = Dungeon.ItemTypeNamed("coin", ItemCategory.Coin).CreateUnstoredInstance();
			return goldItem;
		}
	}

	public virtual Item cureInstance {
		get {
			if (!cureItem) cureItem = Dungeon.ItemTypeNamed("cure", ItemCategory.Potion).CreateUnstoredInstance();
			return cureItem;
		}
	}

	public virtual void SendOfferItems(PlayerInfo to, ItemToSend[] its) {
		// Builds a WazHackTrade tree with children "0", "1" and so on, one per item together with
		// its count. SetOfferItems and CreateReceivedItems walk the same numbered keys.
		TextTree tt = new TextTree("WazHackTrade");
		for (int i = 0; i < its.Length; ++i) {
			TextTree itt = tt.Add(i.ToString());
			its[i].item.SerializeTradeableTo(itt, its[i].count);
		}
		if (this == to && Player.InDebugMode()) // Testing mode
			SetOfferItems(tt.ToString());
		else
			this.networkView.RPC("SetOfferItems", to.networkView.owner, tt.ToString());
	}

	public virtual void SendChat(PlayerInfo to, string msg) {
		if (this == to && Player.InDebugMode())
			UI.AddChatMessage(msg, this);
		else
			this.networkView.RPC("AddChatMessage", to.networkView.owner, msg);
	}

	[RPC]
	public virtual void AddChatMessage(string msg, NetworkMessageInfo info) {
		UI.AddChatMessage(msg, Find(info.sender));
	}

	/// <summary>
	/// Builds fresh items from the stored text on each call; null or empty text gives an empty
	/// array. The loop stops at the first numbered key where GetBoolean is false, so the keys must
	/// run contiguously from 0.
	/// </summary>
	public virtual Item[] CreateReceivedItems() {
		Item[] rv = new Item[0];
		if (!string.IsNullOrEmpty(tradeReceiveItemsUnparsed)) {
			TextTree tt = TextTree.Read(tradeReceiveItemsUnparsed);
			TextTree itt = tt.Subtree("WazHackTrade");
			for (int i = 0; itt.GetBoolean(i.ToString()); ++i) {
				TextTree ittt = itt.Subtree(i.ToString());
				Item it = ittt.GetItemType("type").GenerateForDeserialization();
				it.DeserializeTradeable(ittt);
				rv = (Item[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Item), (System.Array)(rv), (System.Array)(new Item[] {it}));
			}
		}
		return rv;
	}
	
	[RPC]
	public virtual void SetOfferItems(string items) {
		confirmingTrade = false;
		Debug.Log("SetOfferItems for " + playerName + "\n" + items);
		tradeReceiveItemsUnparsed = items;
		tradeReceiveItems = new ItemToReceive[0];
		TextTree tt = TextTree.Read(items);
		TextTree itt = tt.Subtree("WazHackTrade");
		for (int i = 0; itt.GetBoolean(i.ToString()); ++i)
			tradeReceiveItems = (ItemToReceive[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(ItemToReceive), (System.Array)(tradeReceiveItems), (System.Array)(new ItemToReceive[] {new ItemToReceive(itt.Subtree(i.ToString()))}));
		
		if (Player.InDebugMode())
			Debug.Log("Received " + tradeReceiveItems.Length + " items: " + items);
	}
}

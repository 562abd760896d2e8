/*
 * Implements part of the UI class that runs inside Unity's immediate-mode GUI. It draws the
 * name-registration popup, queues tutorial hints and draws the tutor overlay. It also holds shared
 * helpers for back, game and purchase buttons, save-and-quit, game loading and the admin check.
 * Tutorials pass through three collections: GiveTutorial appends to the parallel lists
 * tutorialsPendingKeys and tutorialsPending, which must stay index-aligned. TutorGUI shows only
 * entry 0 of those lists. Confirming or skipping moves the key into tutorialsDone, which is saved
 * to PlayerPrefs as a comma-joined string.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public partial class UI : MonoBehaviour
{
	/// <summary>
	/// Returns true while a finished registration request is on screen, so the caller can skip its
	/// other GUI. The popup branches on the response: an error, "OK", or "NO"/"NEW". Setting
	/// registrationRequest to null closes it.
	/// </summary>
	public virtual bool CheckRegistration ()
	{
		if ( registrationRequest != null && registrationRequest.isDone )
		{
			var width = 450;
			
			var rect = new Rect (screenWidth/2-width/2,0,width,0);
			
			BeginPopup ("Register Name", rect, MenuAlign.Center);
			
			if ( !String.IsNullOrEmpty(registrationRequest.error) )
			{
				// A failed request leaves no password claim in effect, so the flag is cleared
				// before the error is shown.
				registerName = false;
				
				GUILayout.Label ("Error: "+registrationRequest.error, labelCenterWrapStyle);
				
				GUILayout.Space (6);
				
				if ( BackButton () )
				{
					registrationRequest = null;
					registerNamePassword = string.Empty;
				}
			}
			else if ( (string)registrationRequest.text == "OK" )
			{
				GUILayout.Label ("Registration successful.", labelCenterWrapStyle );
				
				if ( input.Button ("OK") )
				{
					// Both the flag and the hash are written to PlayerPrefs, so a successful
					// registration survives restarts.
					registerName = true;
					
					PlayerPrefs.SetInt ("registerName", 1);
					PlayerPrefs.SetString ("registerNameMD5", registerNameMD5);
					
					registrationRequest = null;
					registerNamePassword = string.Empty;
				}
			}
			else if ( (string)registrationRequest.text == "NO" || (string)registrationRequest.text == "NEW" )
			{
				// registerName is true when a password was sent, so any non-OK reply means a wrong
				// password. With it false, "NO" means the name is taken and "NEW" means it is
				// free. Only the free-name case asks for confirmation.
				bool confirmVisible = false;
				
				if ( registerName == true || (string)registrationRequest.text == "NO" )
				{
					if ( registerName == false )
						GUILayout.Label ("That name is already taken. If it is yours, enter the password.", labelCenterWrapStyle );
					else
						GUILayout.Label ("Incorrect password", labelCenterWrapStyle );
				}
				else
				{
					GUILayout.Label ("Name available! Make up a password.", labelCenterWrapStyle );
					confirmVisible = true;
				}
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label ("Name:");
				defaultPlayerName = input.TextField (defaultPlayerName, maxNameLength, GUILayout.Width(200));
				GUILayout.EndHorizontal ();
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label ("Password:");
				registerNamePassword = input.PasswordField (registerNamePassword, 20, GUILayout.Width(200));
				GUILayout.EndHorizontal ();
				
				if ( confirmVisible )
				{
					GUILayout.BeginHorizontal ();
					// Tints the confirm label red while the two password entries differ.
					GUI.color = registerNamePassword != registerNamePasswordConfirm ? new Color(1,0.5f,0.5f) : Color.white;
					GUILayout.Label ("Confirm password:");
					registerNamePasswordConfirm = GUILayout.PasswordField (registerNamePasswordConfirm, '*', 20, GUILayout.Width(200));
					GUI.color = Color.white;
					GUILayout.EndHorizontal ();
				}
				
				// The hash is rebuilt on every GUI pass from the prefix "WH", the name and the
				// password. registerNameMD5 therefore always matches the current fields when
				// Register or the later OK uses it.
				registerNameMD5 = (string)new MD5 ("WH"+defaultPlayerName+registerNamePassword);
				
				GUILayout.BeginHorizontal ();
				if ( input.Button ("Cancel") )
				{
					registerName = false;
					registrationRequest = null;
					registerNamePassword = string.Empty;
				}
				// Enabled only with a non-empty password and, for a new name, a matching
				// confirmation. GUI.enabled is restored right after, so later controls are
				// unaffected.
				GUI.enabled = registerNamePassword != string.Empty && (!confirmVisible || registerNamePassword == registerNamePasswordConfirm);
				if ( input.Button ( registerNamePassword == string.Empty ? "Check Name" : "Register" ) )
				{
					// Records whether this request carries a password; the message choice above
					// reads this flag on the next reply.
					registerName = registerNamePassword != string.Empty;
					
					StartRegistrationRequest ();
				}
				GUI.enabled = true;
				GUILayout.EndHorizontal ();
			}
			
			EndPopup ();
			
			return true;
		}
		
		return false;
	}
	
	public virtual Texture2D BusyIcon ()
	{
		// Picks the animation frame from elapsed time. For example, with a 1 s loop of 8 icons at
		// Time.time 2.3, floor(2.3*8)=18 and 18%8=2.
		return busyIconLoop[ (int)(Mathf.FloorToInt (Time.time/busyIconLoopTime * busyIconLoop.Length)%busyIconLoop.Length) ];
	}
	
	/// <summary>
	/// Returns null for joystick keys when no joystick is connected. The lookup table is built
	/// once, lazily, from keyCodeIcons using keyCodeAndroid, and entries with KeyCode.None are
	/// skipped. Dictionary.Add throws if two icons share a key code.
	/// </summary>
	public static Texture2D KeyIcon (KeyCode k)
	{
		if ( GameInputKey.IsJoystick (k) && !input.AnyJoysticks () )
			return null;
		
		if ( keyCodeDict == null )
		{
			keyCodeDict = new Dictionary<KeyCode, Texture2D> ();
			for ( int i=0; i<instance.keyCodeIcons.Length; i++ )
			{
				KeyCode k2 = instance.keyCodeIcons [i].keyCodeAndroid;
				if ( k2 != KeyCode.None )
					keyCodeDict.Add (k2, instance.keyCodeIcons[ i ].icon);
			}
		}
		
		Texture2D icon = null;
		
		return keyCodeDict.TryGetValue (k, out icon) ? icon : null;
	}
	
	/// <summary>
	/// Dictionary keys are the sign followed by the axis name, e.g. "+X". An icon is added only if
	/// its Unity reference is set. Without a joystick or a matching icon, the result is a text
	/// content such as "+X".
	/// </summary>
	public static GUIContent JoyAxisContent (string axis, bool positive)
	{
		if ( joyAxisDict == null )
		{
			joyAxisDict = new Dictionary<string, Texture2D> ();
			for ( int i=0; i<instance.joystickAxisIcons.Length; i++ )
			{
				string a = instance.joystickAxisIcons [i].axisNameAndroid;
				if ( !String.IsNullOrEmpty (a) )
				{
					if ( instance.joystickAxisIcons [i].iconPositive )
						joyAxisDict.Add ("+"+a, instance.joystickAxisIcons [i].iconPositive);
					if ( instance.joystickAxisIcons [i].iconNegative )
						joyAxisDict.Add ("-"+a, instance.joystickAxisIcons [i].iconNegative);
				}
			}
		}
		
		Texture2D icon = null;
		
		axis = (positive?"+":"-")+axis;
		
		return input.AnyJoysticks() && joyAxisDict.TryGetValue (axis, out icon) ? new GUIContent (icon) : new GUIContent (axis);
	}
	
	/// <summary>
	/// Builds a hint sentence and queues it. On desktop it yields "Open the map by pressing M or by
	/// clicking the map". On mobile without AlwaysOn focus, the key part is skipped and it says
	/// "tapping". In AlwaysOn focus, the key gets a "-keybased" suffix so it is tracked apart from
	/// the click version. The sentence then ends at the key label, and the icon comes from
	/// KeyIcon(altKey).
	/// </summary>
	public static bool GiveTutorialInput (string key, string action, GameInputKey inputKey, string clickable)
	{
		string info = action+" by ";
		
		string keylabel = inputKey.FullLabelText (input.focusMode == FocusMode.AlwaysOn && input.AnyJoysticks());
		
		bool keyIconAvailable = true;
		
		if ( !String.IsNullOrEmpty (keylabel) )
		if ( !mobile || input.focusMode == FocusMode.AlwaysOn )
		{
			info += "pressing "+keylabel;
			
			if ( input.focusMode == FocusMode.AlwaysOn )
			{
				key += "-keybased";
				
				keyIconAvailable = false;
			}
			else
				info += " or by ";
		}
		
		if ( keyIconAvailable )
			info += (!mobile?"clicking ":"tapping ")+clickable;
		
		return input.focusMode != FocusMode.AlwaysOn ? GiveTutorial (key, info) : GiveTutorial (key, info, KeyIcon (inputKey.altKey));
	}
	
	/// <summary>
	/// Same sentence rules as GiveTutorialInput. In AlwaysOn focus it appends the
	/// hold-inventory-button instruction instead of a click. The icon is always the button-bar icon
	/// for bbi.
	/// </summary>
	public static bool GiveTutorialInventory (string key, string action, GameInputKey inputKey, string bbi)
	{
		string info = action+" by ";
		
		string keylabel = inputKey.FullLabelText (input.focusMode == FocusMode.AlwaysOn && input.AnyJoysticks());
		
		bool keyIconAvailable = true;
		
		if ( !String.IsNullOrEmpty (keylabel ) )
		if ( !mobile || input.focusMode == FocusMode.AlwaysOn )
		{
			info += "pressing "+keylabel;
			
			if ( input.focusMode == FocusMode.AlwaysOn )
			{
				key += "-keybased";
				
				keyIconAvailable = false;
			}
			else
				info += " or by ";
		}
		
		if ( input.focusMode == FocusMode.AlwaysOn )
		{
			info += "holding the inventory button ("+input.inventory.FullLabelText (input.focusMode == FocusMode.AlwaysOn && input.AnyJoysticks ())+"), then move to the "+ButtonBarLabel (bbi)+" icon.";
			
			keyIconAvailable = false;
		}
		
		if ( keyIconAvailable )
			info += (!mobile?"clicking ":"tapping ")+"the "+ButtonBarLabel (bbi)+" icon.";
		
		return GiveTutorial (key, info, ButtonBarIcon (bbi));
	}
	
	public static bool GiveTutorial (string key, string info)
	{
		return GiveTutorial (key, info, null);
	}

	public static bool GiveTutorial (string key, string info, Texture icon)
	{
		return GiveTutorial (key, info, icon, "idle");
	}
	
	/// <summary>
	/// Returns true without queuing while silent is non-zero. An empty key is always queued, even
	/// repeatedly. Any other key is queued only if it is neither done nor already pending;
	/// otherwise the method returns false. The last queued call sets tutorialAnimation.
	/// </summary>
	public static bool GiveTutorial (string key, string text, Texture icon, string anim)
	{
		if ( instance.silent != 0 )
			return true;
		
		if ( key == String.Empty || (Array.IndexOf (instance.tutorialsDone, key ) < 0 && !instance.tutorialsPendingKeys.Contains (key)) )
		{
			instance.tutorialAnimation = anim;
			
			instance.tutorialsPendingKeys.Add (key);
			
			TutorialInfo ti = new TutorialInfo ();
			
			ti.text = Sentencify (text);
			ti.icon = icon;
			
			instance.tutorialsPending.Add (ti);
			
			// Clears select and back events so the press that triggered the hint does not
			// immediately dismiss it in TutorGUI.
			input.select.ClearEvents ();
			input.back.ClearEvents ();
			
			if ( mobile )
				Player.Interrupt ();
			
			return true;
		}
		
		return false;
	}
	
	public static bool IsTutorialConfirmed (string key)
	{
		return Array.IndexOf (instance.tutorialsDone, key) >= 0;
	}
	
	/// <summary>
	/// Acts only when the key is at the front of the queue, i.e. the hint currently shown.
	/// </summary>
	public static void ConfirmTutorial (string key)
	{
		if ( instance.tutorialsPendingKeys.Count > 0 && instance.tutorialsPendingKeys[0] == key )
			SkipTutorial (key);
	}
	
	public static void ConfirmCurrentTutorial ()
	{
		if ( instance.tutorialsPendingKeys.Count > 0 )
			SkipTutorial (instance.tutorialsPendingKeys[0]);
	}
	
	/// <summary>
	/// Does nothing for keys already done. A pending entry is removed from both lists at the same
	/// index, and its text goes to the old-message store. Any non-empty key is then marked done,
	/// even if it was never pending, so it will not be shown later.
	/// </summary>
	public static void SkipTutorial (string key)
	{
		if ( Array.IndexOf (instance.tutorialsDone, key ) < 0 )
		{
			int i = instance.tutorialsPendingKeys.IndexOf (key);
			
			if ( i >= 0 )
			{
				instance.StoreOldMessage (instance.tutorialsPending[i].text);
				
				instance.tutorialsPendingKeys.RemoveAt (i);
				instance.tutorialsPending.RemoveAt (i);
			}
			
			if ( key != String.Empty )
			{
				// Concat builds a new array on each call, and the whole list is rewritten to
				// PlayerPrefs.
				instance.tutorialsDone = instance.tutorialsDone.Concat (new string[] { key }).ToArray ();
				
				PlayerPrefs.SetString ("tutorialsDone", String.Join (",", instance.tutorialsDone));
			}
		}
	}
	
	public static void StopTutorials ()
	{
		instance.tutorialsPendingKeys.Clear ();
		instance.tutorialsPending.Clear ();
	}
	
	/// <summary>
	/// Removes a pending hint without marking it done, so GiveTutorial can queue it again.
	/// </summary>
	public static void StopTutorial (string key)
	{
		int i = instance.tutorialsPendingKeys.IndexOf (key);
		
		if ( i >= 0 )
		{
			instance.tutorialsPendingKeys.RemoveAt (i);
			instance.tutorialsPending.RemoveAt (i);
		}
	}
	
	/// <summary>
	/// Full-screen tutor layout is used on mobile or in AlwaysOn focus mode, and only while the
	/// tutor object is active.
	/// </summary>
	bool TutorFullScreen ()
	{
		return tutor != null && tutor.activeSelf && (mobile||input.focusMode == FocusMode.AlwaysOn);
	}
	
	/// <summary>
	/// Called in two passes. With button_not_visual true it activates the tutor, picks the
	/// animation and handles dismissal. With false it draws the text. Returns true while a hint is
	/// showing, and deactivates the tutor when the queue is empty.
	/// </summary>
	bool TutorGUI (bool button_not_visual)
	{
		if ( tutor )
		{
			GUI.color = Color.white;
			
			if ( tutorialsPendingKeys.Count == 0 )
			{
				if ( tutor.activeSelf )
					tutor.SetActive (false);
				
				return false;
			}
			else
			{
				bool mobileMode = TutorFullScreen ();
				
				if ( button_not_visual )
				{
					if ( !tutor.activeSelf )
					{
						tutor.SetActive (true);
						
						tutor.animation.Play ("pending");
					}
					
					// The requested animation plays only when exactly one hint is pending; a
					// longer queue keeps the "pending" loop.
					if ( tutorialsPendingKeys.Count == 1 )
						tutor.animation.CrossFade (tutorialAnimation, 1);
					else
						tutor.animation.CrossFade ("pending", 1);
				}
				
				Rect rect = !mobileMode ? tutorialIconRect : tutorialIconRectMobile;
				if ( !mobileMode && Player.creature == null )
					rect.x += tutorialNonGameXAdjust;
				
				// Converts the GUI rect to screen points. The camera rect flips y because camera
				// pixel rects start at the bottom-left while GUI starts at the top-left. It is
				// assigned only during repaint.
				Vector2 min = GUIUtility.GUIToScreenPoint (new Vector2 (rect.xMin, rect.yMin));
				Vector2 max = GUIUtility.GUIToScreenPoint (new Vector2 (rect.xMax, rect.yMax));
				
				if ( Event.current.type == EventType.repaint )
					tutorCamera.pixelRect = Rect.MinMaxRect (min.x, Screen.height-max.y, max.x,Screen.height-min.y);
				
				Rect tutRect = !mobileMode ? tutorialRect : tutorialRectMobile;
				if ( !mobileMode && Player.creature == null )
					tutRect.x += tutorialNonGameXAdjust;
				
				// Widens the text box to reach 400 px from the right edge. For example,
				// screenWidth 1280 and tutorialRect.x 100 give 780, if that exceeds the current
				// width.
				tutRect.width = Mathf.Max (screenWidth-tutorialRect.x-400, tutRect.width);
				
				if ( button_not_visual )
				{
					// An invisible "Label"-styled button covers the text, so clicking it confirms.
					// In full-screen mode, releasing select or back also confirms.
					if ( GUI.Button (tutRect, "", "Label") || (mobileMode && (input.select.UpEvent () || input.back.UpEvent ()) ) )
					{
						ConfirmTutorial (tutorialsPendingKeys[0]);
					}
				}
				else
				{
					GUI.Label (tutRect, new GUIContent (tutorialsPending[0].text, tutorialsPending[0].icon), !mobileMode ? "Tutorial" : "TutorialMobile");
				}
				
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Each line is a space-prefixed name, a value and CRLF; free-text values go through
	/// TextTree.EscapeString. The seed is included only when a dungeon exists, and the log tree is
	/// appended last.
	/// </summary>
	public virtual string ExtraSaveData ()
	{
		string full = "";
		
		full += " serverbuild "+buildVersion.text+"\r\n";
		
		if ( Dungeon.instance )
			full += " buggameseed "+Dungeon.instance.seed+"\r\n";
		
		full += " serverurl "+Application.absoluteURL+"\r\n";
		full += " useragent "+TextTree.EscapeString(userAgent)+"\r\n";
		full += " user "+TextTree.EscapeString(WazHackDatabaseKey ())+"\r\n";
		full += " devicemodel "+TextTree.EscapeString(SystemInfo.deviceModel)+"\r\n";
		full += " operatingsystem "+TextTree.EscapeString(SystemInfo.operatingSystem)+"\r\n";
		
		if ( logWindow != null )
		{
			full += " logs\r\n";
			full += logWindow.TreeString ();
		}
		
		return full;
	}
	
	/// <summary>
	/// The level is reloaded only if mode is still None after Save returns.
	/// </summary>
	public static void SaveAndQuit ()
	{
		mode = UIMode.None;
		Dungeon.instance.Save ();
		
		if ( mode == UIMode.None )
		{
			Dungeon.ClearGameToLoad ();
			Application.LoadLevel (0);
		}
	}
	
	/// <summary>
	/// Players not logged in who are at or past demoEndDepth are sent to PayToProceed. loadPending
	/// is set before the version check, so it is set on both paths below. Only version 216
	/// continues to loading.
	/// </summary>
	public virtual void LoadGame ( GameInfo game )
	{
		if ( !LoggedIn () && game.depth >= Player.demoEndDepth )
		{
			GoInto (Menu.PayToProceed);
		}
		else
		{
			loadPending = game;
			if ( game.version != 216 )
			{
				GoInto (Menu.VersionError);
			}
			else
			{
				Dungeon.SetGameToLoad (game.id);
				
				GoInto (Menu.Loading);
				
				Dungeon.testNoLoader = false;
			}
		}
	}
	
	public virtual bool BackButton ()
	{
		return BackButton ("Back");
	}

	public virtual bool BackButton ( GUIStyle style )
	{
		// Returns true on a click or a back-input release. Back events are then cleared so one
		// release is consumed once. The pressed style is shown while back is held.
		if ( input.Button ( "Back", !input.back.Pressed() ? style : input.GetPressedStyle (style) ) || input.back.UpEvent () )
		{
			input.back.ClearEvents ();
			return true;
		}
		
		return false;
	}
	
	public virtual bool BackButton ( string label )
	{
		if ( input.Button ( label, !input.back.Pressed () ? skin.button : input.GetPressedStyle ("button") ) || input.back.UpEvent () )
		{
			input.back.ClearEvents ();
			return true;
		}
		
		return false;
	}
	
	public virtual bool GameButton ( string prefix, GameInfo game )
	{
		return GameButton (prefix, game, game.info);
	}
	
	/// <summary>
	/// The second line is a GUI.Button drawn over the main button's rect, and a click on either
	/// counts. It is replaced by the full-version notice for locked games.
	/// </summary>
	public virtual bool GameButton ( string prefix, GameInfo game, string secondLine )
	{
		bool ret = input.Button (prefix+game.name, "GameButton");
		
		if ( !LoggedIn() && game.depth >= Player.demoEndDepth )
			secondLine = "Requires Full Version";
			
		if ( GUI.Button ( GUILayoutUtility.GetLastRect(), secondLine, "GameButtonSecondLine" ) )
			ret = true;
		
		return ret;
	}
	
	/// <summary>
	/// Waits two end-of-frame points before loading; it must be run through StartCoroutine.
	/// </summary>
	public virtual IEnumerator LoadLevelNextFrame ( int lvl )
	{
	   yield return new WaitForEndOfFrame();
	   yield return new WaitForEndOfFrame();
	   
	   Application.LoadLevel  (lvl);
	}
	
	/// <summary>
	/// On mobile, a price button appears when billing is Available or NotAvailable and product info
	/// exists. Available purchases in-app; NotAvailable opens the store URL. Both then enter
	/// Purchasing. Unknown shows "Connecting...", and other states draw nothing. On desktop, the
	/// button opens the store URL, then saves and quits.
	/// </summary>
	public virtual void BuyButton ( string label )
	{
		if ( mobile )
		{
			BillingAvailability avail = InAppBilling.availability;
			if ( avail == BillingAvailability.Available || avail == BillingAvailability.NotAvailable )
			{
				var product = InAppBilling.GetProductInfo (InAppBilling.fullProduct);
				if ( product != null && input.Button (new GUIContent (label+" ("+product.price+")", googlePlayBuyButton), "GooglePlayButton") )
				{
					if ( InAppBilling.availability == BillingAvailability.Available )
						InAppBilling.Purchase (InAppBilling.fullProduct);
					else
						OpenURL (storeUrl, true);
					
					GoInto (Menu.Purchasing);
				}
			}
			else if ( avail == BillingAvailability.Unknown )
				GUILayout.Label ("Connecting...", labelCenterWrapStyle);
		}
		else if ( input.Button (label) )
		{
			OpenURL (storeUrl, true);
			SaveAndQuit ();
		}
	}
	
	/// <summary>
	/// prod.icons must hold at least two textures. The right-hand control follows a priority order:
	/// busy spinner, then owned tick, then a buy button.
	/// </summary>
	public virtual void StoreProductButton (ClassProductInfo prod)
	{
		if ( prod == null )
			return;
		
		GUILayout.BeginHorizontal ();
		GUILayout.FlexibleSpace ();
		
		GUILayout.Label (prod.icons[0], "ClassChoiceSelected");
		GUILayout.Label (prod.icons[1], "ClassChoiceSelected");
		GUILayout.Label (prod.label, GUILayout.Width(280));
		// The two leading newlines push the description below the label text in the same rect.
		GUI.Label (GUILayoutUtility.GetLastRect(), "\n\n"+prod.description, "LabelSecondLine");
		
		if ( prod.busy )
			GUILayout.Label (BusyIcon(), "button", GUILayout.Width (60));
		else if ( prod.owned )
			GUILayout.Label (tickIcon, GUILayout.Width (60));
		else if (input.Button (prod.price, "ClassBuyButton", GUILayout.Width (60)))
			InAppBilling.Purchase (prod.id);
		
		GUILayout.Space (10);
		GUILayout.FlexibleSpace ();
		GUILayout.EndHorizontal();
	}
	
	/// <summary>
	/// Returns true only when the instance exists, adminOnMyDevices is set and the device id
	/// matches one of the fixed entries. The id is cached in mdid after the first read.
	/// </summary>
	public static bool IsAdmin ()
	{
		if ( instance && instance.adminOnMyDevices )
		{
			if ( string.IsNullOrEmpty (mdid) )
				mdid = SystemInfo.deviceUniqueIdentifier;

			return mdid == "ADMIN_DEVICE_ID_1" ||
				mdid == "ADMIN_DEVICE_ID_2" ||
				mdid == "ADMIN_DEVICE_ID_3";
		}
		
		return false;
	}
}

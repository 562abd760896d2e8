/*
 * Holds the game's rebindable controls as public GameInputKey and GameInputAxis fields and also
 * acts as a focus-ring layer over Unity's immediate-mode GUI, so menus can be driven by keyboard
 * or joystick. Reflection over the public instance fields drives joystick discovery
 * (FindJoysticks), the rebinding screen (DoGUI) and the prefs string (ToDefString/FromDefString),
 * so any public field of those types becomes an editable, saved control. Update must run once per
 * frame to refresh per-button edge flags and the stepped axes that menu navigation reads. Within a
 * GUI pass, BeginFocusRing resets the counter, each wrapped control takes the next "F"+n name
 * through FocusStyle and checks FocusSelected, and EndFocusRing uses the final count to wrap Tab
 * and stick movement around the ring.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

[Serializable]
public partial class GameInput
{

    /// <summary>
    /// Decides when keyboard/joystick focus is shown; FocusSelected turns AutoOnThenStayOn into
    /// AlwaysOn the first time select is pressed in a menu other than the controls options.
    /// </summary>
    public FocusMode focusMode = FocusMode.AutoOnThenStayOn;

    /// <summary>
    /// Indexed by the integer value of focusMode in DoGUI, so it needs an entry for each mode value
    /// the cycle button can reach.
    /// </summary>
    [NonSerialized]
    public static string[] focusModeName = {"Optional","Auto","Primarily"};

  /// <summary>
  /// Fixed width of each binding toggle drawn by KeyButton.
  /// </summary>
  public int buttonWidth = 60;
  public int descriptionWidth = 300;

	/// <summary>
	/// The field name is the key used in the saved prefs string, so renaming a field drops the
	/// player's saved binding for it.
	/// </summary>
	public GameInputKey moveLeft = new GameInputKey(KeyCode.A,KeyCode.LeftArrow,"Left","Move left");
	public GameInputKey moveRight = new GameInputKey(KeyCode.D,KeyCode.RightArrow,"Right","Move right");
	public GameInputKey moveUp = new GameInputKey(KeyCode.W,KeyCode.UpArrow,"Up","Move up");
	public GameInputKey moveDown = new GameInputKey(KeyCode.S,KeyCode.DownArrow,"Down","Move down");
	/// <summary>
	/// WMAI yields its third argument, so this axis reads "JA7"; the other three choices are
	/// ignored.
	/// </summary>
	public GameInputAxis moveHorizontal = new GameInputAxis(
	    WMAI("JA6","JA6","JA7","JA1"),"Horizontal","Move left and right");
	public GameInputAxis moveVertical = new GameInputAxis(
	    WMAI("JA7","JA7","JA8","JA2"),
	    WMAI(false,false,true,false),"Vertical","Move up and down");
	
	/// <summary>
	/// Both WMAI calls pick their third argument, here "JA6" and true, which go to the GameInputKey
	/// constructor with the V key.
	/// </summary>
	public GameInputKey attack = new GameInputKey(KeyCode.V,
            WMAI("JA3","JA3","JA6","JA3"),
	    WMAI(false,false,true,false),
	    "Violence","Attack with wielded weapon");
	/// <summary>
	/// Tab is also consumed by EndFocusRing to move focus whenever a ring has controls, so this
	/// binding only sees Tab presses that the GUI did not use.
	/// </summary>
	public GameInputKey rest = new GameInputKey(KeyCode.Tab,"JA3",true,
	    "Rest","Rest (time passes quicker)");
	public GameInputKey jump = new GameInputKey(KeyCode.Space,KeyCode.JoystickButton0,
            "Jump","Jump");
	public GameInputKey lootLock = new GameInputKey(KeyCode.L,"Loot/Lock",
            "Interact with nearby doors and containers");
	public GameInputKey pickUp = new GameInputKey(KeyCode.G,
	    KeyCode.Comma,"Get","Pick up nearby items");
	public GameInputKey drop = new GameInputKey(KeyCode.X,"Drop","Drop items you are carrying");
	public GameInputKey quaff = new GameInputKey(KeyCode.Q,"Quaff",
	    "Drink something nearby or in your inventory");
	public GameInputKey read = new GameInputKey(KeyCode.R,"Read",
	    "Read something nearby or in your inventory");
	public GameInputKey eat = new GameInputKey(KeyCode.E,"Eat",
	    "Eat something nearby or in your inventory");
	public GameInputKey thro = new GameInputKey(KeyCode.T,"Throw",
	    "Throw something from your inventory");
	public GameInputKey zap = new GameInputKey(KeyCode.Z,"Zap",
	    "Zap a wand (+Shift to Cast)");
	public GameInputKey castSpell = new GameInputKey(KeyCode.C,
	WMAI(KeyCode.JoystickButton2,KeyCode.JoystickButton2,KeyCode.JoystickButton3,KeyCode.JoystickButton2),
	"Cast",
	    "Cast a spell");
	public GameInputKey chat = new GameInputKey(KeyCode.P,"People/Pets",
	    "Chat/Interact with people or pets");
	public GameInputKey interact = new GameInputKey(KeyCode.F,
            KeyCode.JoystickButton1,"Interact","Interact with current location");
	public GameInputKey equip = new GameInputKey(KeyCode.U,
	    WMAI(KeyCode.JoystickButton5,KeyCode.JoystickButton5,KeyCode.JoystickButton7,KeyCode.JoystickButton5),
	    "Use Equipment","Choose your equipment");
	/// <summary>
	/// inventory, character and selectAll all resolve to JoystickButton4 through WMAI, so one
	/// button press raises all three.
	/// </summary>
	public GameInputKey inventory = new GameInputKey(KeyCode.I,
	    WMAI(KeyCode.JoystickButton3,KeyCode.JoystickButton3,KeyCode.JoystickButton4,KeyCode.JoystickButton3),
	    "Inventory","Examine and use items (+Shift to Use Equipment)");
	public GameInputKey menu = new GameInputKey(KeyCode.Escape,
	    WMAI(KeyCode.JoystickButton6,KeyCode.JoystickButton6,KeyCode.JoystickButton10,KeyCode.JoystickButton6),
	    "Menu","Show main menu");
	public GameInputKey map = new GameInputKey(KeyCode.M,
	    WMAI(KeyCode.JoystickButton7,KeyCode.JoystickButton7,KeyCode.JoystickButton11,KeyCode.JoystickButton7),
	    "Map","Toggle overview map");
	public GameInputKey character = new GameInputKey(KeyCode.Y,
	    WMAI(KeyCode.JoystickButton3,KeyCode.JoystickButton3,KeyCode.JoystickButton4,KeyCode.JoystickButton3),
	    "You","Show your character sheet, skills, and more");
	public GameInputKey selectAll = new GameInputKey(KeyCode.A,
	    WMAI(KeyCode.JoystickButton3,KeyCode.JoystickButton3,KeyCode.JoystickButton4,KeyCode.JoystickButton3),
	    "All","Select/toggle all in inventory selections");
	public GameInputKey sortWeight = new GameInputKey(KeyCode.V,
	    WMAI(KeyCode.JoystickButton2,KeyCode.JoystickButton2,KeyCode.JoystickButton3,KeyCode.JoystickButton2),
	    "Weight","Sort by weight in Drop menu");
	public GameInputKey blow = new GameInputKey(KeyCode.B,
	 "Blow",
	    "Use equipped musical instrument");
	/// <summary>
	/// Shares Escape with menu; which one acts depends on which caller checks it first.
	/// </summary>
	public GameInputKey back = new GameInputKey(KeyCode.Escape,
	 KeyCode.JoystickButton1,
	 "Back",
	    "Go back in menus.");
	/// <summary>
	/// FocusSelected reads this key's down and up events to activate the focused control, and jump
	/// shares JoystickButton0 with it.
	/// </summary>
	public GameInputKey select = new GameInputKey(KeyCode.Return,
	 KeyCode.JoystickButton0,
	 "Confirm",
	    "Confirm items in menus.");

    /// <summary>
    /// The axis baselines are static, so only the first instance constructed actually samples them;
    /// later instances reuse the dictionaries.
    /// </summary>
    public GameInput() {
	if (focusMode == FocusMode.AlwaysOn) focusid = 0;
	FindJoystickBases();
    }

	/// <summary>
	/// Each overload returns its third argument and ignores the other three.
	/// </summary>
	public static bool WMAI(bool w, bool m, bool a, bool i) { return a; }
	public static string WMAI(string w, string m, string a, string i) { return a; }
	public static KeyCode WMAI(KeyCode w, KeyCode m, KeyCode a, KeyCode i) { return a; }

    /// <summary>
    /// Realtime at which the next stepped repeat may fire; 0 means the axis is idle and the next
    /// press fires at once.
    /// </summary>
    private float axisHTimeNext;
    private float axisVTimeNext;

    // useful: these do NOT trigger as early as RAW but have decent repeat rates

    public virtual int GetAxisH() {
        // Keys are read first and the stick overrides them: left plus right gives -1 then 0, and
        // any nonzero stick value forces its sign regardless of keys.
        int h = 0;
        if (moveLeft.Pressed()) h = -1;
        if (moveRight.Pressed()) h += 1;
        int sh = moveHorizontal.GetInt();
        if (sh < 0) h = -1;
        if (sh > 0) h = 1;
        return h;
    }

    public virtual int GetAxisV() {
        int v = 0;
        // Same as GetAxisH with up as +1 and down as -1.
        if (moveUp.Pressed()) v = 1;
        if (moveDown.Pressed()) v -= 1;
        int sv = moveVertical.GetInt();
        if (sv < 0) v = -1;
        if (sv > 0) v = 1;
        return v;
    }

    // for stepping through menus versus the above move selections
    private float axisHStepped;
    /// <summary>
    /// Hold -1, 0 or 1 only on the Update calls where a step fires, so menus move one entry per
    /// step rather than every frame.
    /// </summary>
    private float axisVStepped;
    public virtual int GetAxisHStepped() { return (int) axisHStepped; }
    public virtual int GetAxisVStepped() { return (int) axisVStepped; }

    /// <summary>
    /// Worked trace holding right: first Update has axisHTimeNext 0, the step fires and the next
    /// time becomes now+0.2; frames before then report 0; after that each fire sets now+0.03,
    /// giving a fast repeat; releasing resets to 0 so the next press fires immediately.
    /// </summary>
    private void UpdateSteppedAxes() {
        axisHStepped = GetAxisH();
        if (axisHStepped == 0) axisHTimeNext = 0;
        else if (Time.realtimeSinceStartup > axisHTimeNext)
          axisHTimeNext = Time.realtimeSinceStartup +
              (axisHTimeNext == 0 ? 0.2f : 0.03f);
        else
          axisHStepped = 0;

        axisVStepped = GetAxisV();
        if (axisVStepped == 0) axisVTimeNext = 0;
        else if (Time.realtimeSinceStartup > axisVTimeNext)
          axisVTimeNext = Time.realtimeSinceStartup +
              (axisVTimeNext == 0 ? 0.2f : 0.03f);
        else axisVStepped = 0;
    }



    // BIG note about keyDown,keyUp,keyPressed.
    // If you press a key early in a FixedUpdate() or Start() it is NOT
    // cleared for all UIs that run Update. SO. If you are THINKING
    // about having any select key work on KeyDown(), make sure you clear
    // it after using it!

    public virtual void SaveToPrefs() {
	// Rebuilds the joystick lists after saving because the bindings may have changed; focusMode is
	// stored separately by DoGUI.
	PlayerPrefs.SetString("GameInput",ToDefString());
	FindJoysticks();
    }
    /// <summary>
    /// The first call records the current bindings as defaults before saved ones overwrite them; a
    /// missing prefs string reads as empty and FromDefString then changes nothing.
    /// </summary>
    public virtual void LoadFromPrefs() {
	if (String.IsNullOrEmpty(defaults)) defaults = ToDefString();
	FromDefString(PlayerPrefs.GetString("GameInput"));
	focusMode = (FocusMode) PlayerPrefs.GetInt("focusMode",0);
	FindJoysticks();
    }
    /// <summary>
    /// Does nothing to bindings until LoadFromPrefs has captured defaults; focusMode is set to
    /// AutoOn in memory but not written to prefs here.
    /// </summary>
    public virtual void ResetToDefaults() {
	if (!String.IsNullOrEmpty(defaults)) {
	    PlayerPrefs.SetString("GameInput",defaults);
	    LoadFromPrefs();
	}
	focusMode = FocusMode.AutoOn;
    }

    private string defaults;

    // editing is the GameInputKey we are editing or awaiting input for.
    // key bindings are singletons!!! that's how the UI finds out
    // which one to change when you press a key.

    private GameInputField editing;
    /// <summary>
    /// True when the right-hand (alternate) column is being rebound rather than the primary key.
    /// </summary>
    private bool editingAlt;

    public virtual void ClearEditing() { editing = null; }

    /// <summary>
    /// Keys whose label is empty are refused as bindings.
    /// </summary>
    private bool AllowToBind(KeyCode k) {
	return GameInputKey.KeyLabel(k).Length>0;
    }

    /// <summary>
    /// Uses the icon from UI.KeyIcon when it returns a texture, else the key's text label.
    /// </summary>
    public virtual GUIContent KeyContent(KeyCode k) {
	Texture2D t = UI.KeyIcon(k);
	return (!t ? new GUIContent(GameInputKey.KeyLabel(k)) :
		new GUIContent(t));
    }


    // Toggle a rebinding key value
    private bool KeyButton(bool alt, GameInputKey inputKey) {
	// The alternate column shows the joystick axis when one is bound, otherwise altKey; style is
	// chosen by label length: empty (icon) uses "KeyButtonIcon", one character or two to three
	// starting with 'J' uses "KeyButton", anything else "KeyButtonLong".
	GUIContent kc = (alt && !String.IsNullOrEmpty(inputKey.joyAxis) ?
		UI.JoyAxisContent(inputKey.joyAxis,inputKey.joyAxisPositive) :
		KeyContent(!alt ? inputKey.key : inputKey.altKey));
	string s = kc.text;
	bool f = (inputKey == editing && alt == editingAlt);
	// Toggle returns its new state, so while this key is being edited it keeps returning true
	// until clicked off; DoGUI uses that to keep or clear editing, and FocusSelected lets the
	// joystick turn it on.
	bool t = GUILayout.Toggle(f,kc,FocusStyle(
		s.Length == 0 ? "KeyButtonIcon" : (
		  s.Length == 1 || (s.Length <= 3 && s.Length > 1 &&
			  s[0] == 'J') ?
		  "KeyButton" :
		  "KeyButtonLong"
		  )), GUILayout.Width(buttonWidth));
	if (!t) {
	    t = FocusSelected();
	}
	return t;
    }

    // Like KeyButton, but for a joystick axis readout.
    private bool AxisButton(GameInputAxis inputAxis) {
	// Shows the axis name between signs that flip when inverted, e.g. "- JA1 +" normally and "+
	// JA1 -" inverted.
	bool t = GUILayout.Toggle(inputAxis==editing,
	    (inputAxis.invert ? "+ " : "- ")+inputAxis.axisname+(inputAxis.invert ? " -" : " +"),
		FocusStyle("KeyButton"),
		GUILayout.ExpandWidth(true));
	if (!t) {
	    t = FocusSelected();
	}
	return t;
    }



    //////////////////////////
    // KEY MAPPING TO USE //
    //////////////////////////


    // To make a new key available for mapping, give it variable name and
    // options here. Then, some UI will need to call it with (mKEYNAME.Pressed(x)).
    // Watch case. The variable name shows up in saved prefs as well.


    // NOTE: careful about publically named variables;
    // they become part of the editable user data, and fields with new
    // default values will not show the new default values.

    // When the player is rebinding, store the joystick bindings in here.
    private GameInputKey[] joystickButtons = new GameInputKey[] {};
    /// <summary>
    /// Keys whose alternate input is a joystick axis; Update synthesizes their down/up edges from
    /// axis values.
    /// </summary>
    private GameInputKey[] joystickAxisButtons = new GameInputKey[] {};

    // Find joysticks bound for playing the game.
    public virtual void FindJoysticks() {
	// Rebuilt from empty each call: a key joins joystickButtons when altKey is in
	// JoystickButton0..19 and joins joystickAxisButtons when joyAxis is set, so one key can be in
	// both.
	joystickButtons = new GameInputKey[] {};
	joystickAxisButtons = new GameInputKey[] {};
	FieldInfo[] controls = this.GetType().GetFields(
	        BindingFlags.Instance | BindingFlags.Public);
	foreach (FieldInfo control in controls) {
	    GameInputKey inputKey = control.GetValue(this) as GameInputKey;
	    if (inputKey != null) {
		if (inputKey.altKey >= KeyCode.JoystickButton0 &&
			inputKey.altKey <= KeyCode.JoystickButton19)
		    joystickButtons = joystickButtons.Concat(
			    new GameInputKey[] { inputKey }).ToArray();
		if (!String.IsNullOrEmpty(inputKey.joyAxis))
		    joystickAxisButtons = joystickAxisButtons.Concat(
			    new GameInputKey[] { inputKey }).ToArray();
	    }
	}
    }

    // Are there any joysticks in the game?
    [NonSerialized]
    public static string[] joystickNames = new string[] {};
    /// <summary>
    /// joystickNames is only refreshed when the axis baselines are (re)sampled.
    /// </summary>
    public virtual bool AnyJoysticks() {
	return joystickNames.Length > 0;
    }

    // Find base state of joystick axes so we know which to call "+".
    // Call this here at boot, and ReFindJoystickBases() when mapping new keys.
    // HACK - unity sometimes let's these be +1/-1 at the start. ugh.
    [NonSerialized]
    public static Dictionary<string, bool> normallyNegative = null;
    [NonSerialized]
    public static Dictionary<string, bool> normallyPositive = null;
    /// <summary>
    /// Samples axes JA1..JA10 at rest and records any sitting beyond ±0.1, so DoGUI does not
    /// mistake a resting offset for a deliberate stick push when rebinding.
    /// </summary>
    public virtual void FindJoystickBases() {
	if (normallyNegative == null) {
	    normallyNegative = new Dictionary<string, bool>();
	    normallyPositive = new Dictionary<string, bool>();
	    for (int axis = 1; axis <= 10 /*MAXAXES*/; axis++) {
		string axisname = "JA"+axis;
		float baseline = Input.GetAxisRaw(axisname);
		if (baseline < -0.1f)
		    normallyNegative.Add(axisname,true);
		else if (baseline > 0.1f)
		    normallyPositive.Add(axisname,true);
	    }
	    joystickNames = Input.GetJoystickNames();
	    // Keeps joystickNames non-null so AnyJoysticks can read its Length.
	    if (joystickNames == null) joystickNames = new string[] {};
	}
    }
    /// <summary>
    /// Clearing to null forces a fresh sample; DoGUI calls this when a binding button is pressed so
    /// stick positions at that moment count as rest.
    /// </summary>
    public virtual void ReFindJoystickBases() {
	normallyNegative = null;
	normallyPositive = null;
	FindJoystickBases();
    }

    // Handle joystick buttons not covered by Input.GetKeyDown.
    public virtual void Update() {
	// Records this frame's press and release edges for each joystick-bound button.
	foreach (GameInputKey k in joystickButtons) {
	    k.joyKeyDown = Input.GetKeyDown(k.altKey);
	    k.joyKeyUp = Input.GetKeyUp(k.altKey);
	}
	foreach (GameInputKey k in joystickAxisButtons) {
	    float a = Input.GetAxisRaw(k.joyAxis);
	    // Edge detection against last frame: a positive-bound key reading 0.5 after 0 gets
	    // joyAxisDown true for one frame, both flags false while held, then joyAxisUp true on the
	    // frame it drops back within ±0.1.
	    bool b = (k.joyAxisPositive ? (a > 0.1f) : (a < -0.1f));
	    if (b != k.joyAxisLastFrame) {
		k.joyAxisDown = b;
		k.joyAxisUp = !b;
	    } else {
		k.joyAxisDown = false;
		k.joyAxisUp = false;
	    }
	    k.joyAxisLastFrame = b;
	}
	// Runs last so stepped values read during this frame's GUI reflect the current state.
	UpdateSteppedAxes();
    }


    /// <summary>
    /// Must be called before the first focusable control of each GUI pass, since ids are assigned
    /// by drawing order.
    /// </summary>
    public virtual void BeginFocusRing() { focusid = 0; }

    /// <summary>
    /// When on, horizontal stick steps also move focus, right moving forward like down.
    /// </summary>
    public virtual void AllowHFocus(bool on) { focusHV = on;  }


    private int endfocus;

    /// <summary>
    /// endfocus is the number of ids handed out this pass and is the modulus for wrapping; nothing
    /// moves when no control took an id.
    /// </summary>
    public virtual void EndFocusRing() {
	endfocus = focusid;
	if (endfocus > 0) {
	    if (Event.current.type == EventType.KeyDown) {
		KeyCode kc = Event.current.keyCode;
		if (kc == KeyCode.Tab) {
		    if (Event.current.shift) FocusPrevious();
		    else FocusNext();
		    Event.current.Use();
		}
	    }
	    // Stick navigation is applied on Repaint only, so each stepped value moves focus once
	    // rather than on every GUI event of the frame; up (v>0) goes to the previous control.
	    if (Event.current.type == EventType.Repaint) {
		int v = GetAxisVStepped();
		if (v == 0 && focusHV) v = -GetAxisHStepped();
		if (v > 0) FocusPrevious();
		else if (v < 0) FocusNext();
	    }
	}
	// Keeps Unity's own focus on the control named for our focus index.
	if (focus >= 0)
	    GUI.FocusControl("F"+focus);
    }

    /// <summary>
    /// -1 means no control is focused yet.
    /// </summary>
    private int focus = -1;
    /// <summary>
    /// Index where a select press began; a release only activates if it lands on the same index.
    /// </summary>
    private int focusHot = -1;
    private bool focusChanged = true;
    private int focusid;
    
    /// <summary>
    /// -2 is the idle value for both: focusSelected marks a completed activation, focusPressed the
    /// control drawn in pressed style.
    /// </summary>
    private int focusSelected = -2;
    private int focusPressed = -2;
    private Flickable focusFlickable;
    private bool focusHV;

    /// <summary>
    /// With no focus it first adopts the GUI's focused control; otherwise -1 becomes 0, and with
    /// endfocus 5 focus 4 wraps to 0.
    /// </summary>
    public virtual void FocusNext() {
	focusChanged = true;
	if (focus == -1) TryGetFocus();
	focus = (focus+1)%endfocus;
    }
    // Takes up the focus from the control the GUI has focused (FocusStyle names them "F"+n), if any.
    public virtual void TryGetFocus() {
	// Only names of the form "F" followed by an integer are adopted; anything else leaves focus
	// unchanged.
	string n = GUI.GetNameOfFocusedControl();
	int f;
	if (!string.IsNullOrEmpty(n) && n[0] == 'F' && int.TryParse(n.Substring(1), out f)) {
	    focus = f;
	    focusChanged = true;
	}
    }
    /// <summary>
    /// From -1 with endfocus 5 this gives (−1+5−1)%5 = 3; from 0 it wraps to 4.
    /// </summary>
    public virtual void FocusPrevious() {
	focusChanged = true;
	if (focus == -1) TryGetFocus();
	focus = (focus+endfocus-1)%endfocus;
    }

    /// <summary>
    /// Pressed variants cached by original style name, built once each.
    /// </summary>
    private Dictionary<string,GUIStyle> pressedStyles =
	new Dictionary<string,GUIStyle>();

    /// <summary>
    /// Disabled GUI gets the style unchanged, so disabled controls never look pressed.
    /// </summary>
    public virtual GUIStyle GetPressedStyle(GUIStyle s) {
	return (GUI.enabled ? GetPressedStyle(s.name) : s);
    }
    /// <summary>
    /// The copy makes normal and focused (and their on-states) look like active, so a control held
    /// by keyboard or joystick looks like one held by the mouse.
    /// </summary>
    public virtual GUIStyle GetPressedStyle(string s) {

	if (!GUI.enabled) return new GUIStyle(s);

        GUIStyle g = null;
        if (!pressedStyles.TryGetValue(s,out g)) {
          g = new GUIStyle(new GUIStyle(s));
	  g.normal.background = g.active.background;
	  g.normal.textColor = g.active.textColor;
	  g.focused.background = g.active.background;
	  g.focused.textColor = g.active.textColor;
	  g.onNormal.background = g.onActive.background;
	  g.onNormal.textColor = g.onActive.textColor;
	  g.onFocused.background = g.onActive.background;
	  g.onFocused.textColor = g.onActive.textColor;
	  g.name = s+"-pressed";
	  pressedStyles.Add(s,g);
	}
	return g;
    }

    /// <summary>
    /// Names the next control "F"+focusid so ids follow drawing order; with the GUI disabled no id
    /// is taken, leaving the control out of the ring.
    /// </summary>
    public virtual GUIStyle FocusStyle(string s) {
	GUIStyle ss = null;
	if (GUI.enabled) {
	    ss = null;
	    GUI.SetNextControlName("F"+focusid);
	    if (focusPressed == focusid) ss = GetPressedStyle(s);
	    focusid++;
	}
	return (ss == null ? new GUIStyle(s) : ss);
    }

    /// <summary>
    /// Same as the string overload but returns the passed style itself unless it is the pressed
    /// control.
    /// </summary>
    public virtual GUIStyle FocusStyle(GUIStyle s) {
	if (GUI.enabled) {
	    GUI.SetNextControlName("F"+focusid);
	    if (focusPressed == focusid) s = GetPressedStyle(s.name);
	    focusid++;
	}
	return s;
    }


    // You're switching between Menus. To make the initial text highlight
    // logic work right.
    public virtual void SetInitialFocus(int i) {
	focusHot = -1;
	focusPressed = -2;
	keyboardFocus = -1;
	if (i != focus) focusChanged = true;
	if (focusMode == FocusMode.AlwaysOn) focus = i;
	else focus = -1;
    }
    /// <summary>
    /// Moving focus drops focusHot, so a release on the new control does not complete a press begun
    /// elsewhere.
    /// </summary>
    public virtual void SetFocus(int i) {
	focusPressed = -2;
	if (focus != i) focusHot = -1;
	focus = i;
    }

    // Call before making a GUI that will not be at the END of the ring:
    public virtual bool FocusLogicalPoint() {
	if (!GUI.enabled) return false;
	focusid++;
	return (focus == (focusid-1));
    }

    // Call after calling Focus[Logical]Point:
    public virtual int Focus() { return focus; }
    // If it's generically easier, call this INSTEAD of calling Focus[Logical]Point:
    public virtual bool FocusedLast() { return focus == (focusid-1); }


    /// <summary>
    /// Activation needs both halves on the focused control: select down or Space KeyDown sets
    /// focusHot and draws it pressed, then the release on the same control sets focusSelected and
    /// this returns true once before resetting.
    /// </summary>
    public virtual bool FocusSelected() {
	if (focus == (focusid-1) && GUI.enabled) {
	    // After focus moves, the first Repaint scrolls the registered Flickable so the focused
	    // control's rect is visible.
	    if (focusChanged && Event.current.type == EventType.Repaint) {
		focusChanged = false;
		focusHot = -1;
		if (focusFlickable != null && focusFlickable.active)
		    focusFlickable.MakeVisible(GUILayoutUtility.GetLastRect());
	    }
	    bool p = false;
	    bool f = false;
	    // Events are cleared after use so later controls in the same frame do not also react to
	    // them.
	    if (select.UpEvent() && focusHot == focus) { select.ClearEvents(); p = true; }
	    if (select.DownEvent()) { select.ClearEvents(); f = true; }
	    // Space is read from the GUI event and consumed with Use so other GUI code does not act on
	    // it too.
	    if (Event.current.keyCode == KeyCode.Space) {
		if (Event.current.type == EventType.KeyDown) { f = true; Event.current.Use(); }
		else if (Event.current.type == EventType.KeyUp && focusHot == focus) { p = true; Event.current.Use(); }
	    }
	    if (f) {
		focusHot = focus;
		focusPressed = focus;
		if (focusMode == FocusMode.AutoOnThenStayOn &&
			UI.mode == UIMode.Menus &&
			UI.menu != Menu.OptionsControls)
		    focusMode = FocusMode.AlwaysOn;
	    } else if (p) {
		focusSelected = focus;
		focusPressed = -2;
	    }
	    if (focusSelected == focus) {
		focusSelected = -2;
		focusPressed = -2;
		return true;
	    }
	}
	return false;
    }



    //////////////////////////////
    // Click-type control wrappers
    //////////////////////////////


    public virtual bool Button(GUIContent content) {
	// Each Button overload returns true on a mouse click or when FocusSelected reports
	// keyboard/joystick activation of this control.
	bool click = GUILayout.Button(content,FocusStyle(GUI.skin.button));
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(Texture content) {
	bool click = GUILayout.Button(content,FocusStyle(GUI.skin.button));
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(string content) {
	bool click = GUILayout.Button(content,FocusStyle(GUI.skin.button));
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(GUIContent content, GUIStyle s) {
	bool click = GUILayout.Button(content,FocusStyle(s));
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(GUIContent content, string s) {
	bool click = GUILayout.Button(content,FocusStyle(s));
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(Texture content, string s) {
	bool click = GUILayout.Button(content,FocusStyle(s));
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(Texture content, GUIStyle s) {
	bool click = GUILayout.Button(content,FocusStyle(s));
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(string content, GUIStyle s) {
	bool click = GUILayout.Button(content,FocusStyle(s));
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(Rect r, string content, GUIStyle s) {
	bool click = GUI.Button(r,content,FocusStyle(s));
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(string content, GUIStyle s, GUILayoutOption[] opts) {
	bool click = GUILayout.Button(content,FocusStyle(s),opts);
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(GUIContent content, string s, GUILayoutOption opts) {
	bool click = GUILayout.Button(content,FocusStyle(s),opts);
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(string content, string s, GUILayoutOption opts) {
	bool click = GUILayout.Button(content,FocusStyle(s),opts);
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(GUIContent content, GUIStyle s, GUILayoutOption[] opts) {
	bool click = GUILayout.Button(content,FocusStyle(s),opts);
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }
    public virtual bool Button(Texture content, GUIStyle s, GUILayoutOption[] opts) {
	bool click = GUILayout.Button(content,FocusStyle(s),opts);
	if (!click) {
	    click = FocusSelected();
	}
	return click;
    }

    /// <summary>
    /// Activation by select flips whatever the mouse toggle returned.
    /// </summary>
    public virtual bool Toggle(bool on, string content) {
	bool click = GUILayout.Toggle(on,content,FocusStyle(GUI.skin.toggle));
	if (FocusSelected()) click = !click;
	return click;
    }
    public virtual bool Toggle(bool on, string content, GUIStyle s) {
	bool click = GUILayout.Toggle(on,content,FocusStyle(s));
	if (FocusSelected()) click = !click;
	return click;
    }

    public virtual float HorizontalSlider(float v, float min, float max,
	    float quantum, GUILayoutOption opt) {
	// The thumb style takes the focus id, so focus == focusid-1 means this slider is focused.
	v = GUILayout.HorizontalSlider(v, min, max,
		GUI.skin.horizontalSlider,
		FocusStyle(GUI.skin.horizontalSliderThumb),
		opt);
	// When focused, each horizontal step moves by quantum and clamps: v 0.5, quantum 0.1, step +1
	// gives 0.6; at max it stays at max.
	if (Event.current.type == EventType.Repaint &&
		focus == focusid-1 && GUI.enabled) {
	    int h = GetAxisHStepped();
	    v += h*quantum;
	    if (v < min) v = min;
	    else if (v > max) v = max;
	}
	return v;
    }




    public virtual string PasswordField(string text, int max, GUILayoutOption opts) {
	// If drawing the field changed Unity's focused control, e.g. by a click, the ring adopts it.
	string gfoc = GUI.GetNameOfFocusedControl();
	text = GUILayout.PasswordField(text,'•',max,FocusStyle(UI.instance.skin.textField),opts);
	if (gfoc != GUI.GetNameOfFocusedControl())
	    TryGetFocus();
	return text;
    }



    //////////////////////////////
    // Type in text wrappers
    //////////////////////////////

    private TouchScreenKeyboard mobileKeyboard = null;
    private int keyboardFocus = -1;
    private Flickable scroll = new Flickable();

    /// <summary>
    /// Drawn as a button; clicking or selecting it opens the touch keyboard, which then feeds this
    /// field's text each pass.
    /// </summary>
    private string TextField(string text, int max, GUIStyle s, GUILayoutOption[] opts) {
	if (String.IsNullOrEmpty(text)) text = String.Empty;
	if (GUILayout.Button(text,s,opts) || FocusSelected()) {
	  mobileKeyboard = TouchScreenKeyboard.Open(text,
		  TouchScreenKeyboardType.Default);
	    mobileKeyboard.text = text;
	    // focusid has already been advanced by this field's FocusStyle, so each field compares
	    // against a different value when drawn and only the opened field follows the keyboard.
	    keyboardFocus = focusid;
	} 
	if (mobileKeyboard != null && keyboardFocus == focusid) {
	    // Newlines are stripped and the text truncated to max characters.
	    text = mobileKeyboard.text.Replace("\n","");
	    if (text.Length > max) text = text.Substring(0,max);
	}
	// Once the keyboard reports done, no field follows it any longer.
	if (mobileKeyboard != null && mobileKeyboard.done) {
	    keyboardFocus = -1;
	    mobileKeyboard.text = string.Empty;
	}
	return text;
    }

    /// <summary>
    /// Same flow as TextField but opens a multiline keyboard and keeps newlines.
    /// </summary>
    private string TextArea(string text, int max, GUIStyle s, GUILayoutOption[] opts) {
	if (GUILayout.Button(text,s,opts) || FocusSelected()) {
	  mobileKeyboard = TouchScreenKeyboard.Open(text,
		  TouchScreenKeyboardType.Default,true);
	    keyboardFocus = focusid;
	}
	if (mobileKeyboard != null && keyboardFocus == focusid) {
	    text = mobileKeyboard.text;
	    if (text.Length > max) text = text.Substring(0,max);
	}
	if (mobileKeyboard != null && mobileKeyboard.done) {
	    keyboardFocus = -1;
	    mobileKeyboard.text = string.Empty;
	}
	return text;
    }

    /// <summary>
    /// These overloads use the skin's textField style, and those without max allow 255 characters.
    /// </summary>
    public virtual string TextField(string text, int max, GUILayoutOption[] opts) {
	return TextField(text,max,FocusStyle(UI.instance.skin.textField),opts);
    }
    public virtual string TextField(string text, int max, GUILayoutOption opt) {
	return TextField(text,max,FocusStyle(UI.instance.skin.textField),new GUILayoutOption[]{opt});
    }
    public virtual string TextField(string text, int max) {
	return TextField(text,max,FocusStyle(UI.instance.skin.textField),new GUILayoutOption[]{});
    }
    public virtual string TextField(string text, int max, string s) {
	return TextField(text,max,FocusStyle(s),new GUILayoutOption[]{});
    }
    public virtual string TextField(string text, GUILayoutOption opt) {
	return TextField(text,255,FocusStyle(UI.instance.skin.textField),new GUILayoutOption[]{opt});
    }
    public virtual string TextField(string text) {
	return TextField(text,255,FocusStyle(UI.instance.skin.textField),new GUILayoutOption[]{});
    }
    
    public virtual string TextArea(string text, int max, GUILayoutOption opt) {

	return TextArea(text,max,FocusStyle(UI.instance.skin.textArea),new GUILayoutOption[]{opt});
    }

    /// <summary>
    /// Registers the scroll area that FocusSelected scrolls to keep focus visible.
    /// </summary>
    public virtual void SetFlickable(Flickable f) { focusFlickable = f; }

    public virtual string DebugText() {
	return "f="+focus+" kf="+keyboardFocus+" hf="+focusHot;
    }


    //////////////////////
    // GAMEINPUT OPTIONS UI
    //////////////////////

    public virtual void DoGUI() {
	GUILayout.BeginHorizontal();
	GUILayout.Label("Controller:",UI.labelRightStyle);
	// Cycles the focus mode by integer value, returning to AutoOn after AlwaysOn, and saves it at
	// once.
	if (Button(UI.instance.cycleIcon,UI.toolButtonStyle)) {
	  if (focusMode == FocusMode.AlwaysOn)
	    focusMode = FocusMode.AutoOn;
	  else focusMode = (FocusMode) ((int) focusMode)+1;
	  PlayerPrefs.SetInt("focusMode",(int) focusMode);
	}
        GUILayout.Label(focusModeName[(int) focusMode],
          GUILayout.Width(100));
	GUILayout.EndHorizontal();

	// inputs
	string help = "Select key to change.";
	string desc = String.Empty;

	// Scroll height: screens of 550 or more get 40% of height capped at 450 (1000 gives 400, 1200
	// gives 450); smaller screens get 220.
	scroll.Begin(GUILayout.Height(UI.screenHeight >= 550 ?
	      Mathf.Min(450,UI.screenHeight*0.4f) : 220));
	SetFlickable(scroll);

	FieldInfo[] controls = this.GetType().GetFields(
	        BindingFlags.Instance | BindingFlags.Public);
	KeyCode mkeyc = KeyCode.None;
	string maxis = String.Empty;
	bool mapos = false;
	// A GUI KeyDown supplies the candidate key; otherwise the first held joystick button, and the
	// first axis pushed past ±0.1 away from its recorded rest direction, are taken.
	if (Event.current.type == EventType.KeyDown)
	    mkeyc = Event.current.keyCode;
	else {
	    for (KeyCode k = KeyCode.JoystickButton0;
		    k <= KeyCode.JoystickButton19; k++)
		if (Input.GetKey(k)) { mkeyc = k; break; }
	    for (int axis = 1; axis <= 10 /*MAXAXES*/; axis++) {
		string axisName = "JA"+axis;
		float f = Input.GetAxisRaw(axisName);
		// Depends on FindJoystickBases having filled the dictionaries, which the constructor does.
		if (f < -0.1f && !normallyNegative.ContainsKey(axisName)) {
		    maxis = axisName;
		    mapos = false;
		    break;
		} else if (f > 0.1f && !normallyPositive.ContainsKey(axisName)) {
		    maxis = axisName;
		    mapos = true;
		    break;
		}
	    }
	}
	foreach (FieldInfo control in controls) {
	    object value = control.GetValue(this);
	    GameInputKey inputKey = value as GameInputKey;
	    if (inputKey != null) {
		GUILayout.BeginHorizontal();
		GUILayout.Label(inputKey.label,"KeyLabel");
		if (editing == inputKey) {
		    // An axis candidate wins over a key; binding an axis on the primary column first moves
		    // altKey into key, and altKey is cleared either way.
		    if (mkeyc != KeyCode.None || !String.IsNullOrEmpty(maxis)) {
			if (!String.IsNullOrEmpty(maxis)) {
			    inputKey.joyAxis = maxis;
			    inputKey.joyAxisPositive = mapos;
			    if (!editingAlt) inputKey.key = inputKey.altKey;
			    inputKey.altKey = KeyCode.None;
			} else if (AllowToBind(mkeyc)) {
			    if (inputKey.altKey >= KeyCode.JoystickButton0 &&
			        inputKey.altKey <= KeyCode.JoystickButton19 &&
				!editingAlt) {
				inputKey.key = inputKey.altKey;
				editingAlt = true;
			    }
			    if (editingAlt) inputKey.altKey = mkeyc;
			    else inputKey.key = mkeyc;
			}
			// Editing ends on any captured input, including one AllowToBind refused.
			editing = null;
		    }
		}
		// Starting an edit re-samples axis baselines, and a toggle turned off ends the edit for
		// that column.
		if (KeyButton(false,inputKey)) {
		    ReFindJoystickBases();
		    editingAlt = false;
		    editing = inputKey;
		} else if (inputKey == editing && !editingAlt) editing = null;
		// Tracks whether either of this row's buttons holds focus, so the row's description can
		// show.
		bool last = FocusedLast();
		if (KeyButton(true,inputKey)) {
		    ReFindJoystickBases();
		    editingAlt = true;
		    editing = inputKey;
		} else if (inputKey == editing && editingAlt) editing = null;

		if (!last) last = FocusedLast();
		GUILayout.EndHorizontal();

		// The description appears when the mouse is over the row or the row has focus.
		if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition) ||
			last)
		    desc = inputKey.description;
	    }

	    GameInputAxis inputAxis = value as GameInputAxis;
	    if (inputAxis != null) {
		GUILayout.BeginHorizontal();
		GUILayout.Label(inputAxis.label,"KeyLabel");
		// An axis field only accepts stick movement; inverted is set when the stick moved
		// negative.
		if (editing == inputAxis && !String.IsNullOrEmpty(maxis)) {
		    inputAxis.axisname = maxis;
		    inputAxis.invert = !mapos;
		    editing = null;
		}
		if (AxisButton(inputAxis)) {
		    ReFindJoystickBases();
		    editingAlt = false;
		    editing = inputAxis;
		}
		GUILayout.EndHorizontal();

		if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition) ||
			FocusedLast())
		    desc = inputAxis.description;
	    }
	}
	scroll.End();

	// Descriptions replace the help text only while the mouse is over the scroll area; an active
	// edit overrides both.
	if (GUILayoutUtility.GetLastRect().Contains(
		    Event.current.mousePosition)) help = desc;
	if (editing != null) help = "Press key to bind.";
	GUILayout.Label(help,UI.labelCenterStyle);
    }



    //////////////////////
    // SERIALIZE
    //////////////////////


    public virtual string ToDefString() {

	// Entries are "fieldName:key/alt" with KeyCodes as integers, or "fieldName:key/+axis" or
	// "/-axis" when a joystick axis is bound, joined by ';'; GameInputAxis fields are not written.
	string res = String.Empty;
	FieldInfo[] controls = this.GetType().GetFields(
	        BindingFlags.Instance | BindingFlags.Public);
	foreach (FieldInfo control in controls) {
	    GameInputKey inputKey = control.GetValue(this) as GameInputKey;
	    if (inputKey != null) {
		if (!String.IsNullOrEmpty(res)) res += ";";
		res += control.Name+":"+Convert.ToInt32(inputKey.key)+"/";
		if (!String.IsNullOrEmpty(inputKey.joyAxis))
		    res += (inputKey.joyAxisPositive?"+":"-")+inputKey.joyAxis;
		else res += Convert.ToInt32(inputKey.altKey);
	    }
	}
	return res;
    }
    
    /// <summary>
    /// Builds a field-name lookup, then applies each entry; names with no matching field are
    /// skipped.
    /// </summary>
    public virtual void FromDefString(string def) {
	if (String.IsNullOrEmpty(def)) return;

	try {
	    Dictionary<string, GameInputKey> dd =
		    new Dictionary<string, GameInputKey>();
	    FieldInfo[] controls = this.GetType().GetFields(
		    BindingFlags.Instance | BindingFlags.Public);
	    foreach (FieldInfo control in controls) {
		GameInputKey inputKey = control.GetValue(this) as GameInputKey;
		if (inputKey != null)
		    dd.Add(control.Name,inputKey);
	    }
	    string[] defs = def.Split(';');
	    foreach (string def1 in defs) {
		// An entry without ':' or '/' makes the Substring calls throw, which ends parsing; entries
		// applied before it remain in effect.
		int sepA = def1.IndexOf(':');
		string binding = def1.Substring(0,sepA);
		int sepB = def1.IndexOf('/',sepA);
		KeyCode a = (KeyCode) int.Parse(def1.Substring(sepA+1,sepB-sepA-1));
		KeyCode b = KeyCode.None;
		string axis1 = def1.Substring(sepB+1);
		string axis = String.Empty;
		bool axisPositive = false;
		// The first character after '/' decides: '+' or '-' marks an axis, anything else is parsed
		// as the alternate KeyCode.
		if (axis1[0] == '+') {
		    axis = axis1.Substring(1);
		    axisPositive = true;
		} else if (axis1[0] == '-') {
		    axis = axis1.Substring(1);
		    axisPositive = false;
		} else
		    b = (KeyCode) int.Parse(axis1);
		// All four values are overwritten, so an entry with an alternate key clears any bound axis
		// and vice versa.
		if (dd.ContainsKey(binding)) {
		    dd[binding].key = a;
		    dd[binding].altKey = b;
		    dd[binding].joyAxis = axis;
		    dd[binding].joyAxisPositive = axisPositive;
		}
	    }
	} catch (Exception ex) {
	    // A malformed string is logged rather than thrown, leaving the remaining bindings as they
	    // were.
	    Debug.LogError("GameInput definitions corrupted: "+ex);
	}
    }
}

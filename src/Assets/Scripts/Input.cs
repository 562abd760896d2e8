/*
 * Defines rebindable game controls: keys with an optional alternate key or joystick axis, and
 * named analog axes. GameInputKey answers pressed, down and up queries by combining Unity's polled
 * Input state, OnGUI's Event.current and joystick flags kept in its public fields. ClearEvents
 * resets some of those flags. GameInputAxis reads a raw Unity axis, optionally inverted, and can
 * reduce it to -1, 0 or 1. KeyLabel and FullLabelText build short display text for a binding.
 */
using UnityEngine;
using System;

[System.Serializable]
public class GameInputField : NoBoolean {
    public string label;
    public string description;
    public GameInputField() { }
}

[System.Serializable]
public class GameInputKey : GameInputField {
    public KeyCode key;
    public KeyCode altKey;
    public string joyAxis;
    public bool joyAxisPositive;
    public bool joyKeyDown;
    public bool joyKeyUp;
    public bool joyAxisLastFrame;
    public bool joyAxisDown;
    public bool joyAxisUp;
    private bool initialized;

    public GameInputKey(KeyCode k, KeyCode ak, string lbl, string desc) {
        if (initialized == true) {
        } else 
            initialized = true;
        
        label = lbl;
        key = k;
        altKey = ak;
        description = desc;
    }

    public GameInputKey(KeyCode k, string ja, bool japos, string lbl, string desc) {
        if (initialized == true) {
        } else 
            initialized = true;
        
        label = lbl;
        key = k;
        altKey = KeyCode.None;
        joyAxis = ja;
        joyAxisPositive = japos;
        description = desc;
    }

    public GameInputKey(KeyCode k, string lbl, string desc) {
        if (initialized == true) {
        } else 
            initialized = true;
        
        label = lbl;
        key = k;
        altKey = KeyCode.None;
        description = desc;
    }

    /// <summary>
    /// Resets only the button flags. joyAxisDown and joyAxisUp are left as they are.
    /// </summary>
    public virtual void ClearEvents() {
        joyKeyDown = false;
        joyKeyUp = false;
    }

    /// <summary>
    /// Covers every joystick's buttons, from JoystickButton0 through Joystick4Button19.
    /// </summary>
    public static bool IsJoystick(KeyCode k) {
        return k >= KeyCode.JoystickButton0 && k <= KeyCode.Joystick4Button19;
    }

    /// <summary>
    /// Returns an empty string for keys it has no short name for, such as F1.
    /// </summary>
    public static string KeyLabel(KeyCode k) {
        string name = k.ToString();
        if (k >= KeyCode.A && k <= KeyCode.Z) return name;
        // Only the any-joystick buttons get a label, for example JoystickButton3 becomes "J3".
        // Per-joystick buttons such as Joystick1Button0 fall through and get an empty label.
        if (k >= KeyCode.JoystickButton0 && k <= KeyCode.JoystickButton19) return "J" + ((int)k - (int)KeyCode.JoystickButton0);
        if (k >= KeyCode.Keypad0 && k <= KeyCode.KeypadEquals) {
            // Strips the "Keypad" prefix, so Keypad7 becomes "KP7".
            if (k <= KeyCode.Keypad9) return "KP" + name.Substring(6);
            switch (k) {
                case KeyCode.KeypadPeriod: return "KP.";
                case KeyCode.KeypadDivide: return "KP/";
                case KeyCode.KeypadMultiply: return "KP*";
                case KeyCode.KeypadMinus: return "KP-";
                case KeyCode.KeypadPlus: return "KP+";
                case KeyCode.KeypadEquals: return "KP=";
                default: return string.Empty;
            }
        }
        switch (k) {
            case KeyCode.UpArrow: return "Up";
            case KeyCode.DownArrow: return "Down";
            case KeyCode.LeftArrow: return "Left";
            case KeyCode.RightArrow: return "Right";
            case KeyCode.Insert: return "Ins";
            case KeyCode.Home: return "Home";
            case KeyCode.End: return "End";
            case KeyCode.PageUp: return "PgUp";
            case KeyCode.PageDown: return "PgDn";
            case KeyCode.Tab: return "Tab";
            case KeyCode.Period: return ".";
            case KeyCode.Comma: return ",";
            case KeyCode.Return: return "Return";
            case KeyCode.Space: return "Space";
            case KeyCode.Escape: return "Esc";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Example: key W with altKey UpArrow gives "[W] or [Up]". With joyAxis "Vertical" set positive
    /// and includeJoysticks true, it gives "[W] or +Vertical". A key without a label leaves the
    /// alternate text standing alone.
    /// </summary>
    public virtual string FullLabelText(bool includeJoysticks) {
        string keystring = KeyLabel(key);
        if (!string.IsNullOrEmpty(keystring)) keystring = "[" + keystring + "]";
        string altstring = null;
        if (!string.IsNullOrEmpty(joyAxis)) {
            if (includeJoysticks) altstring = (!joyAxisPositive ? "-" : "+") + joyAxis;
        } else {
            // Joystick alternates are hidden unless includeJoysticks is set.
            if (includeJoysticks || !IsJoystick(altKey)) altstring = KeyLabel(altKey);
            if (!string.IsNullOrEmpty(altstring)) altstring = "[" + altstring + "]";
        }
        return (string.IsNullOrEmpty(keystring) ? string.Empty : keystring) + (string.IsNullOrEmpty(altstring) ? string.Empty : (string.IsNullOrEmpty(keystring) ? altstring : " or " + altstring));
    }

    public virtual bool Pressed() {
        // A 0.1 dead zone on the raw axis value. altKey != 0 skips KeyCode.None.
        return (!string.IsNullOrEmpty(joyAxis) && (joyAxisPositive ? Input.GetAxisRaw(joyAxis) > 0.1f : Input.GetAxisRaw(joyAxis) < -0.1f)) || Input.GetKey(key) || (altKey != 0 && Input.GetKey(altKey));
    }

    public virtual bool Down() {
        return (!string.IsNullOrEmpty(joyAxis) && joyAxisDown) || joyKeyDown || Input.GetKeyDown(key) || (altKey != 0 && Input.GetKeyDown(altKey));
    }

    /// <summary>
    /// For use inside OnGUI. The joystick button flag counts only during Repaint events, and
    /// keyboard keys count only during KeyDown events.
    /// </summary>
    public virtual bool DownEvent() {
        return (!string.IsNullOrEmpty(joyAxis) && joyAxisDown) || (Event.current.type == EventType.Repaint && joyKeyDown) || (Event.current.type == EventType.KeyDown && (Event.current.keyCode == key || (altKey != 0 && Event.current.keyCode == altKey)));
    }

    public virtual bool DownKeyEvent() {
        return Event.current.type == EventType.KeyDown && (Event.current.keyCode == key || (altKey != 0 && Event.current.keyCode == altKey));
    }

    public virtual bool Up() {
        return (!string.IsNullOrEmpty(joyAxis) && joyAxisUp) || joyKeyUp || Input.GetKeyUp(key) || (altKey != 0 && Input.GetKeyUp(altKey));
    }

    public virtual bool UpEvent() {
        // Escape is not matched on KeyUp events. Instead it uses the polled Up() result during
        // Repaint.
        return (!string.IsNullOrEmpty(joyAxis) && joyAxisUp) || (key == KeyCode.Escape ? Event.current.type == EventType.Repaint && Up() : ((Event.current.type == EventType.Repaint && joyKeyUp) || (Event.current.type == EventType.KeyUp && (Event.current.keyCode == key || (altKey != 0 && Event.current.keyCode == altKey)))));
    }

}

[System.Serializable]
public class GameInputAxis : GameInputField {
    public string axisname;
    public bool invert;

    public GameInputAxis(string name, string lbl, string desc) {
        label = lbl;
        axisname = name;
        invert = false;
        description = desc;
    }

    public GameInputAxis(string name, bool inv, string lbl, string desc) {
        label = lbl;
        axisname = name;
        invert = inv;
        description = desc;
    }

    public virtual int GetInt() {
        float v = Get();
        // Values within ±0.01 count as 0, so 0.5 gives 1 and -0.005 gives 0.
        return v < -0.01f ? -1 : v > 0.01f ? 1 : 0;
    }

    public virtual float Get() {
        // Raw value, with no smoothing applied.
        float value = Input.GetAxisRaw(axisname);
        if (invert) value = -value;
        return value;
    }

}

// Stand-in for UnityEngine (Unity 3.5/4.0): IMGUI values (GUIStyle, GUISkin, GUIContent, RectOffset, Event, the text enums),
// Font, GUIText, GUITexture, TextMesh and TouchScreenKeyboard; see README.md.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the IMGUI value types of UnityEngine. GetStyle searches a skin's styles by name.
    /// Host sets the Event for each OnGUI pass. A few text components carry strings and fonts.
    /// Style sizes are estimated from character and line counts rather than measured with a font.
    /// TouchScreenKeyboard.Open only records the keyboard for TextScreen to update.
    /// </summary>
    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = new Color(0, 0, 0, 1);
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyle
    {
        public string name = "";
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public RectOffset border = new RectOffset(), margin = new RectOffset(), padding = new RectOffset(), overflow = new RectOffset();
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public bool wordWrap;
        public float fixedWidth, fixedHeight;

        public static readonly GUIStyle none = new GUIStyle { name = "none" };

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            border = other.border.Copy(); margin = other.margin.Copy(); padding = other.padding.Copy(); overflow = other.overflow.Copy();
            font = other.font; fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
        }

        // a style given by name is looked up in the current skin
        public static implicit operator GUIStyle(string name) => GUI.skin.GetStyle(name);

        // about 8 px a character, 20 px a line, plus the padding; a fixed size wins
        public Vector2 CalcSize(GUIContent content)
        {
            string[] ls = GUI.Text(content).Split('\n');
            int w = 0;
            foreach (string l in ls) w = Math.Max(w, l.Length);
            return new Vector2(fixedWidth > 0 ? fixedWidth : w * 8 + padding.horizontal, fixedHeight > 0 ? fixedHeight : ls.Length * 20 + padding.vertical);
        }

        /// <summary>
        /// Wrapping counts characters rather than breaking at words with the font's metrics as
        /// Unity does. With width 100 and no padding, a line holds 12 characters, so a 30-character
        /// line takes 3 lines and the height is 60. Without wordWrap each line counts once.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            int n = 0, perLine = Math.Max(1, (int)((width - padding.horizontal) / 8));
            foreach (string l in GUI.Text(content).Split('\n')) n += wordWrap ? Math.Max(1, (l.Length + perLine - 1) / perLine) : 1;
            return n * 20 + padding.vertical;
        }
    }

    public class GUISkin : ScriptableObject
    {
        public Font font;
        public GUIStyle box = new GUIStyle { name = "box" }, label = new GUIStyle { name = "label" }, textField = new GUIStyle { name = "textfield" };
        public GUIStyle textArea = new GUIStyle { name = "textarea" }, button = new GUIStyle { name = "button" }, toggle = new GUIStyle { name = "toggle" };
        public GUIStyle window = new GUIStyle { name = "window" };
        public GUIStyle horizontalSlider = new GUIStyle { name = "horizontalslider" }, horizontalSliderThumb = new GUIStyle { name = "horizontalsliderthumb" };
        public GUIStyle verticalSlider = new GUIStyle { name = "verticalslider" }, verticalSliderThumb = new GUIStyle { name = "verticalsliderthumb" };
        public GUIStyle horizontalScrollbar = new GUIStyle { name = "horizontalscrollbar" }, horizontalScrollbarThumb = new GUIStyle { name = "horizontalscrollbarthumb" };
        public GUIStyle horizontalScrollbarLeftButton = new GUIStyle { name = "horizontalscrollbarleftbutton" }, horizontalScrollbarRightButton = new GUIStyle { name = "horizontalscrollbarrightbutton" };
        public GUIStyle verticalScrollbar = new GUIStyle { name = "verticalscrollbar" }, verticalScrollbarThumb = new GUIStyle { name = "verticalscrollbarthumb" };
        public GUIStyle verticalScrollbarUpButton = new GUIStyle { name = "verticalscrollbarupbutton" }, verticalScrollbarDownButton = new GUIStyle { name = "verticalscrollbardownbutton" };
        public GUIStyle scrollView = new GUIStyle { name = "scrollview" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        // a built-in or custom style by name (case ignored); a missing one is logged and a plain style returned
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle[] builtIn = { box, label, textField, textArea, button, toggle, window, horizontalSlider, horizontalSliderThumb,
                verticalSlider, verticalSliderThumb, horizontalScrollbar, horizontalScrollbarThumb, horizontalScrollbarLeftButton,
                horizontalScrollbarRightButton, verticalScrollbar, verticalScrollbarThumb, verticalScrollbarUpButton,
                verticalScrollbarDownButton, scrollView };
            foreach (GUIStyle s in builtIn)
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            foreach (GUIStyle s in customStyles)
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            Debug.LogError("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle { name = styleName };
        }
    }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
        Ignore = 11, Used = 12,
        repaint = Repaint
    }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8 }

    public class Event
    {
        /// <summary>
        /// Starts as an Ignore event and keeps the last event of a frame between passes. In Unity
        /// it is null outside OnGUI.
        /// </summary>
        public static Event current = new Event { type = EventType.Ignore };

        public EventType type;
        public KeyCode keyCode;
        public char character;
        public EventModifiers modifiers;
        public Vector2 mousePosition, delta;
        public int button, clickCount;

        public bool shift
        {
            get { return (modifiers & EventModifiers.Shift) != 0; }
            set { modifiers = value ? modifiers | EventModifiers.Shift : modifiers & ~EventModifiers.Shift; }
        }
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;

        public void Use() { type = EventType.Used; }
    }

    public class Font : Object { }

    public class GUIText : Behaviour
    {
        public string text = "";
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Font font;
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    // No keyboard is on screen: an open keyboard takes Input.inputString as its text when that is set, and is done when
    // Return is pressed (TextScreen.BeginFrame updates it).
    public class TouchScreenKeyboard
    {
        public string text = "";
        public bool active, done, wasCanceled;

        /// <summary>
        /// The keyboard type and autocorrection are ignored here. Unity uses them to choose the
        /// on-screen keyboard.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true)
        {
            TouchScreenKeyboard k = new TouchScreenKeyboard { text = text ?? "", active = true };
            TextScreen.keyboard = k;
            return k;
        }
    }
}

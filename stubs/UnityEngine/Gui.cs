// Stand-in for UnityEngine (Unity 3.5/4.0): IMGUI (GUI, GUILayout, GUILayoutUtility, GUIUtility) drawn as a text screen (TextScreen); see README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // The text screen: the host calls BeginFrame, then for each event pass sets Event.current, calls BeginPass and every
    // OnGUI, then EndFrame. Lines are collected in the Repaint pass and printed when they differ from the last printed.
    internal static class TextScreen
    {
        internal static readonly List<string> lines = new List<string>();
        static List<string> printed = new List<string>();
        static string row;              // the line of the open BeginHorizontal
        static int horizontal;          // BeginHorizontal depth
        static bool repaint;
        static string nextName;         // from GUI.SetNextControlName, taken by the next control
        internal static string focusName = "";  // from GUI.FocusControl
        static bool focusTaken;         // the focused control is drawn already in this pass
        static int fields, fieldsBefore; // text fields drawn in this pass and the one before
        static float x, y, x0, rowHeight;
        static Rect last;
        static readonly Stack<Vector3> areas = new Stack<Vector3>();
        static readonly Stack<Vector3> scrolls = new Stack<Vector3>();
        static readonly List<(int line, Rect rect)> blanks = new List<(int, Rect)>(); // buttons drawn without text or image in this pass: their line (-1: the open row) and rect
        internal static TouchScreenKeyboard keyboard;

        public static void BeginFrame()
        {
            lines.Clear();
            if (keyboard != null && keyboard.active && !string.IsNullOrEmpty(Input.inputString)) keyboard.text = Input.inputString;
        }

        // Return while the touch keyboard is open is its Done key: it closes the keyboard and the game does not see it
        internal static bool KeyboardDone(KeyCode k)
        {
            if (k != KeyCode.Return || keyboard == null || !keyboard.active) return false;
            keyboard.done = true; keyboard.active = false;
            return true;
        }

        public static void BeginPass()
        {
            Flush();
            repaint = Event.current != null && Event.current.type == EventType.Repaint;
            if (repaint) lines.Clear();
            GUI.color = new Color(1, 1, 1, 1); GUI.enabled = true; GUI.matrix = Matrix4x4.identity;
            horizontal = 0; nextName = null; focusTaken = false;
            fieldsBefore = fields; fields = 0;
            x = y = x0 = rowHeight = 0; last = new Rect(0, 0, 1, 1); areas.Clear(); scrolls.Clear(); blanks.Clear();
        }

        public static void EndFrame()
        {
            Flush();
            bool same = lines.Count == printed.Count;
            for (int i = 0; same && i < lines.Count; i++) same = lines[i] == printed[i];
            if (same) return;
            Console.WriteLine("--- frame " + Time.frameCount + " ---");
            foreach (string l in lines) Console.WriteLine(l);
            printed = new List<string>(lines);
        }

        static void Flush()
        {
            if (row != null && repaint) lines.Add(row);
            row = null;
        }

        // adds the text a control shows (in the Repaint pass, unless GUI.color is transparent, or black: an outline's shadow)
        internal static bool Show(string text)
        {
            Color c = GUI.color;
            if (!repaint || c.a <= 0 || (c.r == 0 && c.g == 0 && c.b == 0)) return false;
            if (horizontal > 0) row = row == null ? text : row + "  " + text;
            else lines.Add(text);
            return true;
        }

        // a button without text or image, and the image then drawn on it: the button is printed with the image's name
        internal static void BlankButton(Rect r, bool shown) { if (shown) blanks.Add((horizontal > 0 ? -1 : lines.Count - 1, r)); }
        internal static void DrawnOn(Rect r, Texture image)
        {
            if (image == null || string.IsNullOrEmpty(image.name)) return;
            for (int i = blanks.Count - 1; i >= 0; i--)
            {
                var (line, rect) = blanks[i];
                if (!rect.Contains(r.center)) continue;
                if (line == -1) { if (row != null && row.EndsWith("[]")) row = row.Substring(0, row.Length - 2) + "[" + image.name + "]"; }
                else if (line < lines.Count) lines[line] = lines[line].Replace("[]", "[" + image.name + "]");
                blanks.RemoveAt(i);
                return;
            }
        }

        // a tap (the mouse button going up) inside the rect, in GUI points
        internal static bool Tapped(Rect r) =>
            Event.current != null && Event.current.type == EventType.MouseUp && Event.current.button == 0 &&
            r.Contains(GUIUtility.ScreenToGUIPoint(Event.current.mousePosition));

        // A scroll view lays out its content from its own origin, and takes the whole height of its content
        internal static void BeginScrollView()
        {
            Flush();
            scrolls.Push(new Vector3(x0, x, y));
            areas.Push(new Vector3(x0, x, y));
            x0 = x = y = 0;
        }

        internal static void EndScrollView()
        {
            if (scrolls.Count == 0) return;
            Flush();
            float h = y;
            scrolls.Pop();
            EndArea();
            Place(Screen.width, h, null);
        }

        // a control that takes the name given by SetNextControlName: is it the focused one?
        internal static bool Focused()
        {
            string n = nextName; nextName = null;
            if (n == null || n != focusName || focusTaken) return false;
            return focusTaken = true;
        }

        internal static void Name(string name) { nextName = name; }

        // a text field's text, with the typed text applied once a frame (in the Repaint pass) when it is focused or alone
        internal static string Field(string text, int max, bool focused)
        {
            fields++;
            if (text == null) text = "";
            // What is typed while the touch keyboard is open goes to the keyboard only.
            if (repaint && (focused || fieldsBefore == 1) && (keyboard == null || !keyboard.active))
            {
                // Typed text always goes on the end and Backspace drops only the last character;
                // there is no caret, selection or arrow-key movement as in Unity's text field.
                text += Input.inputString;
                if (Input.GetKeyDown(KeyCode.Backspace) && text.Length > 0) text = text.Substring(0, text.Length - 1);
                if (max >= 0 && text.Length > max) text = text.Substring(0, max);
            }
            return text;
        }

        internal static void BeginHorizontal()
        {
            if (horizontal++ == 0) { Flush(); x = x0; rowHeight = 0; }
        }

        internal static void EndHorizontal()
        {
            if (horizontal == 0 || --horizontal > 0) return;
            Flush();
            x = x0; y += rowHeight; rowHeight = 0;
        }

        internal static void BeginArea(Rect r)
        {
            areas.Push(new Vector3(x0, x, y));
            x0 = x = r.x; y = r.y;
        }

        internal static void EndArea()
        {
            if (areas.Count == 0) return;
            Vector3 v = areas.Pop();
            x0 = v.x; x = v.y; y = v.z;
        }

        // the next rect of the layout: across in a horizontal group, else down the screen
        internal static Rect Place(float w, float h, GUILayoutOption[] options)
        {
            if (options != null)
                foreach (GUILayoutOption o in options)
                {
                    // Only Width, MinWidth and Height change the size; ExpandWidth and
                    // ExpandHeight are kept but ignored, and nothing stretches as in Unity's
                    // layout.
                    if (o.kind == GUILayoutOption.Type.Width || (o.kind == GUILayoutOption.Type.MinWidth && w < o.value)) w = o.value;
                    if (o.kind == GUILayoutOption.Type.Height) h = o.value;
                }
            last = new Rect(x, y, w, h);
            if (horizontal > 0) { x += w; rowHeight = Math.Max(rowHeight, h); }
            else y += h;
            return last;
        }

        internal static Rect Place(GUIContent c, GUIStyle s, GUILayoutOption[] options)
        {
            Vector2 v = (s ?? GUIStyle.none).CalcSize(c);
            return Place(v.x, v.y, options);
        }

        internal static void Space(float pixels) { if (horizontal > 0) Place(pixels, 0, null); else Place(0, pixels, null); }

        internal static Rect Last => last;
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin _skin;
        public static Color color = new Color(1, 1, 1, 1);
        public static bool enabled = true;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static GUISkin skin
        {
            get { return _skin ?? (_skin = new GUISkin()); }
            set { _skin = value; }
        }

        // what a control shows: its text, else the name of its image
        internal static string Text(GUIContent c) => c == null ? "" : !string.IsNullOrEmpty(c.text) ? c.text : c.image != null ? c.image.name ?? "" : "";

        internal static void ShowLabel(GUIContent c) { string t = Text(c); if (t.Length > 0) TextScreen.Show(t); }
        internal static bool ShowButton(GUIContent c, Rect r)
        {
            bool f = TextScreen.Focused();
            string t = Text(c);
            bool shown = TextScreen.Show(f ? ">[" + t + "]<" : "[" + t + "]");
            if (t.Length == 0) TextScreen.BlankButton(r, shown);
            // A left mouse-up inside the rect counts as a click even when the press began
            // elsewhere, while Unity needs the press to start on the same button.
            return GUI.enabled && TextScreen.Tapped(r);
        }
        internal static bool ShowToggle(bool value, GUIContent c, Rect r)
        {
            bool f = TextScreen.Focused();
            string t = Text(c);
            TextScreen.Show((f ? ">" : "") + (value ? "[x]" : "[ ]") + (t.Length > 0 ? " " + t : ""));
            return GUI.enabled && TextScreen.Tapped(r) ? !value : value;
        }
        internal static string ShowField(string text, int max, char mask)
        {
            bool f = TextScreen.Focused();
            text = TextScreen.Field(text, max, f);
            TextScreen.Show((f ? ">{" : "{") + (mask == 0 ? text : new string(mask, text.Length)) + "}");
            return text;
        }
        internal static float ShowSlider(float value)
        {
            bool f = TextScreen.Focused();
            TextScreen.Show((f ? "><" : "<") + value + ">");
            return value;
        }

        /// <summary>
        /// The rect and style are ignored: the text only goes onto the text screen, where Unity
        /// draws it inside the rect.
        /// </summary>
        public static void Label(Rect r, string text) { ShowLabel(new GUIContent(text)); }
        public static void Label(Rect r, Texture image) { ShowLabel(new GUIContent(image)); }
        public static void Label(Rect r, string text, GUIStyle style) { ShowLabel(new GUIContent(text)); }
        public static void Label(Rect r, Texture image, GUIStyle style) { ShowLabel(new GUIContent(image)); }
        public static void Label(Rect r, GUIContent content, GUIStyle style) { ShowLabel(content); }

        public static void Box(Rect r, string text, GUIStyle style) { ShowLabel(new GUIContent(text)); }

        public static bool Button(Rect r, string text) => ShowButton(new GUIContent(text), r);
        public static bool Button(Rect r, Texture image) => ShowButton(new GUIContent(image), r);
        public static bool Button(Rect r, string text, GUIStyle style) => ShowButton(new GUIContent(text), r);
        public static bool Button(Rect r, Texture image, GUIStyle style) => ShowButton(new GUIContent(image), r);
        public static bool Button(Rect r, GUIContent content, GUIStyle style) => ShowButton(content, r);

        /// <summary>
        /// True only on the release, like Button, whereas Unity's RepeatButton stays true on every
        /// frame while it is held down.
        /// </summary>
        public static bool RepeatButton(Rect r, GUIContent content, GUIStyle style) => ShowButton(content, r);

        public static bool Toggle(Rect r, bool value, string text, GUIStyle style) => ShowToggle(value, new GUIContent(text), r);
        public static bool Toggle(Rect r, bool value, GUIContent content, GUIStyle style) => ShowToggle(value, content, r);

        /// <summary>
        /// Nothing is drawn; the texture's name only replaces the empty brackets of a blank button
        /// whose rect holds this rect's centre.
        /// </summary>
        public static void DrawTexture(Rect r, Texture image) { TextScreen.DrawnOn(r, image); }
        /// <summary>
        /// Does nothing here.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect r, Texture image, Rect texCoords) { }

        /// <summary>
        /// The window function is called at once inside this call and the rect comes back
        /// unchanged; Unity calls it later in its own window pass and returns the moved rect.
        /// </summary>
        public static Rect Window(int id, Rect r, WindowFunction func, string title)
        {
            if (!string.IsNullOrEmpty(title)) TextScreen.Show(title);
            func(id);
            return r;
        }
        /// <summary>
        /// Does nothing, so windows cannot be dragged or brought to the front.
        /// </summary>
        public static void DragWindow() { }
        public static void FocusWindow(int id) { }

        public static void SetNextControlName(string name) { TextScreen.Name(name); }
        public static void FocusControl(string name) { TextScreen.focusName = name ?? ""; }
        public static string GetNameOfFocusedControl() => TextScreen.focusName;
    }

    public sealed class GUILayoutOption
    {
        internal enum Type { Width, Height, MinWidth, ExpandWidth, ExpandHeight }
        internal Type kind;
        internal float value;
        internal GUILayoutOption(Type kind, float value) { this.kind = kind; this.value = value; }
    }

    public class GUILayout
    {
        static void DoLabel(GUIContent c, GUIStyle s, GUILayoutOption[] o) { TextScreen.Place(c, s ?? GUI.skin.label, o); GUI.ShowLabel(c); }
        static bool DoButton(GUIContent c, GUIStyle s, GUILayoutOption[] o) => GUI.ShowButton(c, TextScreen.Place(c, s ?? GUI.skin.button, o));
        static bool DoToggle(bool v, GUIContent c, GUIStyle s, GUILayoutOption[] o) => GUI.ShowToggle(v, c, TextScreen.Place(c, s ?? GUI.skin.toggle, o));

        public static void Label(string text, params GUILayoutOption[] options) { DoLabel(new GUIContent(text), null, options); }
        public static void Label(Texture image, params GUILayoutOption[] options) { DoLabel(new GUIContent(image), null, options); }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { DoLabel(content, null, options); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { DoLabel(new GUIContent(text), style, options); }
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { DoLabel(new GUIContent(image), style, options); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { DoLabel(content, style, options); }

        public static bool Button(string text, params GUILayoutOption[] options) => DoButton(new GUIContent(text), null, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => DoButton(new GUIContent(text), style, options);
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) => DoButton(new GUIContent(image), style, options);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => DoButton(content, style, options);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => DoToggle(value, new GUIContent(text), null, options);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => DoToggle(value, new GUIContent(text), style, options);
        public static bool Toggle(bool value, Texture image, GUIStyle style, params GUILayoutOption[] options) => DoToggle(value, new GUIContent(image), style, options);
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) => DoToggle(value, content, style, options);

        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            TextScreen.Place(new GUIContent(text), GUI.skin.textField, options);
            return GUI.ShowField(text, maxLength, (char)0);
        }
        public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options) =>
            PasswordField(password, maskChar, maxLength, GUI.skin.textField, options);
        public static string PasswordField(string password, char maskChar, int maxLength, GUIStyle style, params GUILayoutOption[] options)
        {
            TextScreen.Place(new GUIContent(password), style, options);
            return GUI.ShowField(password, maxLength, maskChar);
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
            HorizontalSlider(value, leftValue, rightValue, GUI.skin.horizontalSlider, GUI.skin.horizontalSliderThumb, options);
        /// <summary>
        /// The range is ignored and the value is returned unchanged, so the slider can never be
        /// moved, unlike Unity's.
        /// </summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options)
        {
            // Takes a fixed 100 by 20 rect whatever the styles.
            TextScreen.Place(100, 20, options);
            return GUI.ShowSlider(value);
        }

        public static void Space(float pixels) { TextScreen.Space(pixels); }
        /// <summary>
        /// Does nothing: no space is taken and the following controls are not pushed aside.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) { TextScreen.BeginHorizontal(); }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { TextScreen.BeginHorizontal(); }
        public static void EndHorizontal() { TextScreen.EndHorizontal(); }
        /// <summary>
        /// Vertical groups do nothing, so inside a horizontal group their controls still run across
        /// the row.
        /// </summary>
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }

        public static void BeginArea(Rect screenRect) { TextScreen.BeginArea(screenRect); }
        public static void EndArea() { TextScreen.EndArea(); }

        /// <summary>
        /// No scrolling: the position comes back as given and the content is laid out at its full
        /// height.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { TextScreen.BeginScrollView(); return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { TextScreen.BeginScrollView(); return scrollPosition; }
        public static void EndScrollView() { TextScreen.EndScrollView(); }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) =>
            GUI.Window(id, screenRect, func, text);

        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Type.Width, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Type.Height, height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(GUILayoutOption.Type.MinWidth, minWidth);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Type.ExpandWidth, expand ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Type.ExpandHeight, expand ? 1 : 0);
    }

    public class GUILayoutUtility
    {
        public static Rect GetLastRect() => TextScreen.Last;
        public static Rect GetRect(float width, float height) => TextScreen.Place(width, height, null);
        /// <summary>
        /// The style is ignored and the rect has exactly the size asked for.
        /// </summary>
        public static Rect GetRect(float width, float height, GUIStyle style) => TextScreen.Place(width, height, null);
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => TextScreen.Place(width, height, options);
    }

    public class GUIUtility
    {
        // GUI.matrix holds a scale and an offset (the game sets a scale)
        public static Vector2 ScreenToGUIPoint(Vector2 p)
        {
            Matrix4x4 m = GUI.matrix;
            return new Vector2((p.x - m.m03) / m.m00, (p.y - m.m13) / m.m11);
        }

        public static Vector2 GUIToScreenPoint(Vector2 p)
        {
            Vector3 v = GUI.matrix.MultiplyPoint3x4(new Vector3(p.x, p.y, 0));
            return new Vector2(v.x, v.y);
        }
    }
}

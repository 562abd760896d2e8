/*
 * Static helpers shared across the game: English wording for counts, plurals, fractions and times;
 * font-measured word wrapping for GUI and TextMesh text; recursive searches and copies over
 * Transform hierarchies; and wrappers that read keys and buttons from the current GUI event. There
 * is also a string-keyed table of shared materials, a seeded shuffle, comparison functions for
 * sorting, and a point-to-ray distance. FoldText relies on MeasureString, and the plural helpers
 * all go through Plural. The GUI key helpers read Event.current, so they only work while an OnGUI
 * pass is running.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System;

[System.Serializable]
public class Util
{
	public delegate bool ItemFilter(Item it);
	public delegate void pickupPostProcess(Item it);

	public static float PathLength(Vector3[] p){
		float len = 0;
		// Sums the straight segments between consecutive points; an array with fewer than two
		// points gives 0.
		for (var i=0; i+1<p.Length; i++) len += (p[i]-p[i+1]).magnitude;
		return len;
	}

	public static void Assert(object condition){
		// Truthiness is decided by the Boo runtime, so non-bool values such as objects or numbers
		// are also accepted.
		if (!Boo.Lang.Runtime.RuntimeServices.ToBool(condition)) Debug.LogError("Assertion failed - see backtrace");
	}

	public static string Unicode(int ch) {
		return char.ConvertFromUtf32(ch);
	}

	public static string CapitalizeWords(string s){
		StringBuilder b = new StringBuilder(s);
		b[0] = char.ToUpper(b[0]);
		// A letter is upper-cased only right after whitespace and lower-cased everywhere else:
		// "hELLO wORLD" becomes "Hello World".
		for (var i=1; i<b.Length; i++) if (char.IsWhiteSpace(b[i-1])) b[i] = char.ToUpper(b[i]); else b[i] = char.ToLower(b[i]);
		return b.ToString();
	}

	/// <summary>
	/// Parentheses mark the plural form. "box(es)" gives "box" or "boxes", and "(man|men)" picks
	/// the part before or after the bar. A word without parentheses just gets "s" appended.
	/// </summary>
	public static string Plural(string word, bool plural){
		var i = word.IndexOf('(');
		if (i < 0) return plural ? word+"s" : word;
		var j = word.IndexOf(')', i+1);
		var k = word.IndexOf('|', i+1);
		// A bar after the closing parenthesis belongs to later text and is ignored.
		if (k > j) k = -1;
		return k <= 0
			? (plural ? word.Substring(0, i)+word.Substring(i+1,j-i-1)+word.Substring(j+1)
				      : word.Substring(0,i)                           +word.Substring(j+1)
				)
			: (plural ? word.Substring(0, i)+word.Substring(k+1,j-k-1)+word.Substring(j+1)
				      : word.Substring(0,i)+word.Substring(i+1,k-i-1)+word.Substring(j+1)
				);
	}

	public static int NumberApproximate(int i) {
		// Rounds to coarser steps as the number grows. Below 20 it is exact; 37 rounds to 35 (step
		// 5), 143 to 150 (step 25), and 3100 to 3000 (step 250). Above 15000 the number is divided
		// by 500, approximated again and multiplied back.
		return i >= 20
			? i > 50
				? i > 100
					? i > 200
						? i > 500
							? i > 2500
								? i > 10000
									? i > 15000
										? NumberApproximate((int) (i/500f))*500
									    : (int) (Mathf.Round(i/500f)*500)
									: (int) (Mathf.Round(i/250f)*250)
							    : (int) (Mathf.Round(i/100f)*100)
						    : (int) (Mathf.Round(i/50f)*50)
					    : (int) (Mathf.Round(i/25f)*25)
				    : (int) (Mathf.Round(i/10f)*10)
			    : (int) (Mathf.Round(i/5f)*5)
		    : i;
	}

	[NonSerialized] static string[] zeroToTwenty = {"zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", 
        "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen", "twenty"};
	public static string NumberAsWords(int i) {
		// Anything above twenty reads as "many".
		return i > 20 ? "many" : zeroToTwenty[i];
	}

	public static string FractionAsWords(float i) {
		return i < 1 
			? (i == 0.5f ? "half" : i == 0.75f ? "three quarters" : i == 0.25f ? "a quarter" : i <= 0.5f ? "some" : "most")
			: "all";
	}

	public static string PluralNumberAsWords(int i, string word) {
		return NumberAsWords(i)+" "+Plural(word, i != 1);
	}

    public static string PluralNumber(float n, string word) {
        // The number is printed with float formatting, so 2.5 gives "2.5 hours".
        return n+" "+Plural(word, n != 1);
    }

	[NonSerialized]
	static GUIStyle guiStyle = new GUIStyle();

	public static Vector2 MeasureString(Font font, string s) {
		guiStyle.font = font;
		return guiStyle.CalcSize(new GUIContent(s));
	}

	/// <summary>
	/// Wraps at spaces so that each line measures no wider than `width` in `font`. After `maxLines`
	/// lines the rest is dropped, because the line budget reaches zero.
	/// </summary>
	public static string FoldText(Font font, float width, string s, int maxLines) {
		// fold words in
		if (maxLines <= 0) return string.Empty;
		// i is the last space known to fit, or -1 before any has been found.
		for (var i=-1;;) {
			if (s.Length <= i+1) return s;	// all of it fits
			var j = s.IndexOf(' ', i+1);
			var w = MeasureString(font, j >= 0 ? s.Substring(0, j) : s).x;
			if (w > width){
				if (i < 0){	// single long word - fold within it
					// Grows the piece until it plus a hyphen no longer fits, and takes at least
					// one character.
					for (i=1; i<s.Length && MeasureString(font, s.Substring(0, i+1)+"-").x<width; i++);
					return s.Substring(0,i)+"-\n"+FoldText(font, width, s.Substring(i), maxLines-1);
				}
				// Breaks at the last space that fitted and folds the remaining text with one line
				// fewer.
				return s.Substring(0, i) + "\n" + FoldText(font, width, s.Substring(i+1), maxLines-1);
			}
			if (j < 0) return s;
			i = j;
		}
	}

	// changes a TextMesh's text (assumed set in the Editor) to folded down
	public static void SetTextMeshFoldedText(Component c, float width, string t, int maxLines){
		TextMesh textMesh = c.GetComponent<TextMesh>();
		textMesh.text = FoldText(textMesh.font, width, t, maxLines);
	}

    public static void Shuffle(UnityScript.Lang.Array a, RandomStream rnd)
    {
        var len = a.length;
        // Each slot i is swapped with a slot drawn by rnd.Next(i, len), so slots that are already
        // placed are never touched again; the same stream state gives the same order.
        for (int i = 0; i < len; i++)
        {
            var j = rnd.Next(i, len);
            if (i != j)
            {
                var t = a[i];
                a[i] = a[j];
                a[j] = t;
            }
        }
    } 

	public static int ByDistance(RaycastHit x, RaycastHit y){
		return x.distance.CompareTo(y.distance);
	}

	public static float NumberPrefix(string s){
		// detect any digit(s) at the front, and pretend they are a float
		var ret = 0.0f;
		for (var i=0; i<s.Length; i++) {
			if (!char.IsDigit(s, i)) break;
			ret = (float) (ret*10 + char.GetNumericValue(s, i));
		}
		return ret;
	}

	public static int ByNumberPrefix(string x, string y){
		var xx = NumberPrefix(x);
		var yy = NumberPrefix(y);
		return xx.CompareTo(yy);
	}

	public static int ByNumberPrefixDescreasing(string x, string y){
		var xx = NumberPrefix(x);
		var yy = NumberPrefix(y);
		return yy.CompareTo(xx);
	}

	static int ByName(Transform x, Transform y){
		// Null or destroyed transforms sort after live ones.
		return x ? y ? x.name.CompareTo(y.name) : -1 : 1;
	}
	
	public static void SortByName(Transform[] t) {
		Array.Sort(t, ByName);
	}	                

	/// <summary>
	/// Above an hour it shows whole hours plus the remainder rounded to 5 minutes: 3900 gives "1
	/// hour, 5 minutes", while 3700 gives just "1 hour". Up to 10 seconds it keeps one decimal
	/// (7.26 gives "7.3 seconds"). Up to 120 it shows whole seconds, and after that rounded
	/// minutes.
	/// </summary>
	public static string TimeString(float t){
		if (t >= 3600){
			var i = Mathf.FloorToInt(t / 3600);
			return t - i*3600 < 5 * 60
				? PluralNumber(i, "hour")
				: PluralNumber(i, "hour(s), ") + TimeString(Mathf.Round((t - i*3600) / 300) * 300);
		}
		return t <= 120 ? (t <= 10 ? PluralNumber(Mathf.Round(t*10)/10, "second") : PluralNumber(Mathf.RoundToInt(t), "second"))
						: PluralNumber(Mathf.RoundToInt(t/60), "minute");
	}

	/// <summary>
	/// Names are joined with "/" from the child nearest `from` down to `to`, e.g. "Arm/Hand".
	/// </summary>
	public static string TransformPath(Transform from, Transform to) {
		var b = new StringBuilder();
		var first = false;
		while (to != from) {
			if (first) b.Insert(0, "/"); else first = true;
			b.Insert(0, to.name);
			to = to.parent;
			if (!to) {
				b.Insert(0, "/");
				// the path described isn't really from this root (`from')!
				break;
			}
		}
		return b.ToString();
	}
	
	public static Transform FindRecursively(Transform from, String name) {
		if (from.name == name) return from;
		foreach (Transform t in from) {
			var ret = FindRecursively(t, name);
			if (ret) return ret;
		}
		return null;
	}

	/// <summary>
	/// The caller provides an array large enough for all matches. Matches are written from index i
	/// onward, and the next free index is returned.
	/// </summary>
	public static int FindAllRecursivelyToArrayStartsWith(Transform from, String name, Transform[] to, int i) {
		// The first-character test is a quick reject before StartsWith.
		if (from.name[0] == name[0] && from.name.StartsWith(name)) to[i++] = from;
		foreach (Transform t in from) i = FindAllRecursivelyToArrayStartsWith(t, name, to, i);
		return i;
	}

	public static Transform[] FindAllRecursivelyStartsWith(Transform from, String name) {
		Transform[] a = {};
		if (from.name[0] == name[0] && from.name.StartsWith(name)) a = new Transform[]{from};
		foreach (Transform t in from) a = ((Transform[]) Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Transform), a, FindAllRecursivelyStartsWith(t, name)));
		return a;
	}

	public static Transform[] FindAllRecursively(Transform from, String name) {
		Transform[] a = {};
		if (from.name == name) a = new Transform[]{from};
		foreach (Transform t in from) a = ((Transform[]) Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Transform), a, FindAllRecursively(t, name)));
		return a;
	}

	public static Component GetComponentInParent(Component from, Type t) {return GetComponentInParent(from.gameObject, t);} 
	public static Component GetComponentInParent(GameObject from, Type t) {
		// Checks the object itself first, then each ancestor in turn; returns null once it passes
		// the root.
		for (;;) {
			var c = from.GetComponent(t);
			if (c) return c;
			var p = from.transform.parent;
			if (!p) return null;
			from = p.gameObject;
		}
	}
	
	public static void CopyLocalTransforms(Transform from, Transform to, bool onlyChildren){
		if (!onlyChildren) {	// do this one
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
		}
		// find children by name
		foreach (Transform child in from) {
			// Children are matched by name among the direct children only; children with no
			// counterpart are skipped along with their subtrees.
			Transform toChild = to.Find(child.name);
			if (toChild) CopyLocalTransforms(child, toChild, false);
		}
	}

	// ensure overridden objects get re-enabled
	public static void SetActiveRecursivelyPreordered(GameObject go){
		// Each parent is activated before its children.
		go.SetActive(true);
		foreach (Transform child in go.transform) SetActiveRecursivelyPreordered(child.gameObject);
	}

	public static void SetRenderersEnabled(GameObject go, bool on){
		var render = go.GetComponentsInChildren(typeof(Renderer));
		for (var i=0; i<render.Length; i++) ((Renderer) render[i]).enabled = on;
	}

	[NonSerialized]
	public static Hashtable sharedMaterials = new Hashtable();
	public static void SetSharedMaterial(string key, Material mat) {sharedMaterials[key] = mat;}
	/// <summary>
	/// A missing key or a value that is not a Material both give null.
	/// </summary>
	public static Material GetSharedMaterial(string key) {var v = sharedMaterials[key]; return v as Material;}

	public static bool GetInputShift(){
		return Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift);
	}

	public static bool GetGUIKeyDown(KeyCode kc){
		return Event.current.type == EventType.KeyDown && Event.current.keyCode == kc;
	}

	public static bool GetGUIKeyUp(KeyCode kc){
		return Event.current.type == EventType.KeyUp && Event.current.keyCode == kc;
	}
	
	public static int GetGUINumberButtonDown(){
		// char.GetNumericValue gives -1 for non-digits, so any other key returns -1, and so does
		// every non-KeyDown event.
		return Event.current.type == EventType.KeyDown ? (int) char.GetNumericValue(Event.current.character): -1;
	}

	public static bool GetGUIButtonDown(string name) {
		// Needs both a real key event in OnGUI and the named Input button, so the press is seen
		// only once per key event.
		return Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.None && Input.GetButtonDown(name);
	}

	public static bool GetGUIButtonUp(string name) {
		return Event.current.type == EventType.KeyUp && Event.current.keyCode != KeyCode.None && Input.GetButtonUp(name);
	}

	public static bool GetGUIButton(string name) {
		return Event.current.type == EventType.Repaint && Input.GetButton(name);
	}

	/// <summary>
	/// Perpendicular distance from p to the infinite line through the ray, so points behind the
	/// origin are measured to its backward extension.
	/// </summary>
	public static float Distance (Ray r, Vector3 p){
		var a = r.direction;
		var b = p - r.origin;
		a = a.normalized;
		//Get projected length
		var scalarProject = Vector3.Dot (a, b);
		//Get point
		var closestPoint = scalarProject * a + r.origin;
		var d = (closestPoint - p).magnitude;
		return d;
	}
	
    public static void BroadcastMessageAll(string methodName, System.Object value){
        var objectsT = (GameObject[]) UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
		// Inactive objects are skipped, and objects without the method are ignored.
		foreach (var obj in objectsT) if (obj.activeSelf)
			obj.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
	}
	
	public static void BroadcastMessageAll(string methodName){ BroadcastMessageAll(methodName, null);}

	public static string ResolutionLabel(Resolution r){
		var s = new StringBuilder();
		s.Append(r.width); s.Append(" x "); s.Append(r.height);
		// A refresh rate of 0 is left out; otherwise the label reads like "1920 x 1080 60Hz".
		if (r.refreshRate > 0) {s.Append(" "); s.Append(r.refreshRate); s.Append("Hz");}
		return s.ToString();
	}

	public static string Uncamel(string cc) {
		// A space goes between each lower-upper pair: "maxLines" becomes "max Lines".
		return new Regex(@"([a-z])([A-Z])").Replace(cc, "$1 $2");
	}

}

/*
 * Stores a tree of string key/value nodes and converts it to and from an indented text format with
 * one node per line. Each node keeps its children in a dictionary keyed by the child's key. The
 * typed Add overloads turn values into strings, and many of them skip a value equal to its
 * default. The typed getters parse the strings back and return that default when the key is
 * absent. Write emits a node's comment, then "key value", then its children one space deeper, and
 * Read rebuilds the tree by treating each line's count of leading spaces as its depth.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Globalization;
[System.Serializable]
public sealed class TextTree {
    string key;
    public bool open;
    string value;
    /// <summary>
    /// Children by key; stays null until the first Add, so readers check it before any lookup and
    /// HasSubtree reports false for a leaf.
    /// </summary>
    Dictionary<string, TextTree> subtree;
    bool initialized;
    /// <summary>
    /// Write emits it as a "# " line above the node; Read skips such lines, so comments are not
    /// loaded back.
    /// </summary>
    string comment;
    public TextTree() {
        if (initialized) return;
        initialized= true;
    }
    public TextTree(string k) {
        if (initialized) {
        }
        else initialized = true;
        this.key= k;
    }
    public TextTree(string k, string v) {
        if (initialized) {
        }
        else initialized = true;
        this.key= k;
        this.value= v;
    }
    public TextTree(string k, int v) {
        if (initialized) {
        }
        else initialized = true;
        this.key= k;
        this.value= v.ToString();
    }
    // Big enough for 32 level depth, which should allow for much nesting
    [System.NonSerialized]
    public static readonly char[] indentChars = "                                ".ToCharArray();

    /// <summary>
    /// Stores the string State returns and returns null even when a node was added; a null stream
    /// writes nothing.
    /// </summary>
    public TextTree Add(string k, RandomStream v) {
        if (v != null) Add(k, v.State());
        return null;
    }

    /// <summary>
    /// Packs local position x,y,z and then local rotation x,y,z,w into one comma list; the "R"
    /// format and the invariant culture keep the floats exact and the separators fixed, and GetTo
    /// reads the seven parts back in this order.
    /// </summary>
    public TextTree Add(string k, Transform t) {
        return Add(k, string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R},{2:R},{3:R},{4:R},{5:R},{6:R}",
            t.localPosition.x, t.localPosition.y, t.localPosition.z,
            t.localRotation.x, t.localRotation.y, t.localRotation.z, t.localRotation.w));
    }

    public TextTree Add(string k, Vector3 v) {
        return Add(k, string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R},{2:R}", v.x, v.y, v.z));
    }

    public TextTree Add(string k, Color c) {
        return Add(k, string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R},{2:R},{3:R}", c.r, c.g, c.b, c.a));
    }

    /// <summary>
    /// Saved as a tick count so GetDateTime can rebuild the exact instant through GetInt64; unlike
    /// a zero int, this key is always written.
    /// </summary>
    public TextTree Add(string k, DateTime t) {
        return Add(k, t.Ticks.ToString());
    }

    public TextTree Add(string k, int v) {
        return Add(k, v, 0);
    }

    /// <summary>
    /// A null type, or a missing or destroyed Unity object in the next two overloads (through
    /// Unity's bool conversion), becomes -1; -1 is also the default, so nothing is written for it.
    /// </summary>
    public TextTree Add(string k, MonsterType m) {
        return Add(k, m == null ? -1 : m.index, -1);
    }

    public TextTree Add(string k, ItemType i) {
        return Add(k, i == null ? -1 : i.index, -1);
    }

    public TextTree Add(string k, Creature c) {
        return Add(k, c ? c.GetIndex() : -1, -1);
    }

    public TextTree Add(string k, Item i) {
        return Add(k, i ? i.GetIndex() : -1, -1);
    }

    /// <summary>
    /// Saved as "roomIndex,wallsIndex", the room's index and the walls' index within that room;
    /// GetSpecialWalls needs exactly these two parts.
    /// </summary>
    public TextTree Add(string k, SpecialWalls s) {
        if (s) Add(k, string.Format("{0},{1}", s.room.index, s.room.SpecialWallsIndex(s)));
        return null;
    }

    /// <summary>
    /// True is stored as the key with an empty value, and false as no key at all; GetBoolean only
    /// tests whether the key is present.
    /// </summary>
    public TextTree Add(string k, bool v) {
        if (v) return Add(k, "");
        return null;
    }

    public TextTree Add(string k, float v) {
        if (v != 0) return Add(k, v.ToString("R"));
        return null;
    }

    public TextTree Add(string k, float v, float def) {
        if (v != def) return Add(k, v.ToString("R"));
        return null;
    }

    public TextTree Add(string k, double v) {
        if (v != 0) return Add(k, v.ToString("R"));
        return null;
    }

    /// <summary>
    /// Writes nothing and returns null when v equals def, so a reader must pass the same default:
    /// Add("x", -1, -1) writes no key, and GetInt("x", -1) then yields -1.
    /// </summary>
    public TextTree Add(string k, int v, int def) {
        if (v != def) return Add(k, v.ToString());
        return null;
    }

    public TextTree Add(string k) {
        return Add(k, "");
    }

    /// <summary>
    /// Values must fit on one line, so backslashes are doubled first and line breaks then become
    /// backslash sequences; GetText applies UnescapeString when reading.
    /// </summary>
    public static string EscapeString(string v) {
        return v.Replace(@"\", @"\\").Replace("\n", @"\n").Replace("\r", @"\r");
    }

    public static string UnescapeString(string v) {
        return v.Replace(@"\r", "\r").Replace(@"\n", "\n").Replace(@"\\", @"\");
    }

    /// <summary>
    /// Dictionary.Add throws on a key that is already present, so a key can be added only once per
    /// node unless it is removed first.
    /// </summary>
    public TextTree Add(string k, string v) {
        if (subtree == null) subtree = new Dictionary<string, TextTree>();
        var n = new TextTree(k, v);
        subtree.Add(k, n);
        return n;
    }

    public TextTree AddCommaList(string k, string[] v) {
        if (v != null && v.Length > 0) return Add(k, string.Join(",", v));
        return null;
    }

    public void Remove(string k) {
        if (subtree != null) subtree.Remove(k);
    }

    public Item GetItem(string k) {
        return Dungeon.SavedItem(GetInt(k, -1));
    }

    public Creature GetCreature(string k) {
        return Dungeon.SavedCreature(GetInt(k, -1));
    }

    public MonsterType GetMonsterType(string k) {
        int i = GetInt(k, -1);
        if (i >= 0) return Dungeon.instance.monsterTypes[i];
        return null;
    }

    public ItemType GetItemType(string k) {
        int i = GetInt(k, -1);
        if (i >= 0) return Dungeon.instance.itemTypes[i];
        return null;
    }

    public RandomStream GetRandomStream(string k) {
        if (subtree != null && subtree.ContainsKey(k)) return RandomStream.FromState(Get(k));
        return null;
    }

    public SpecialWalls GetSpecialWalls(string k) {
        string[] v = GetCommaList(k);
        // Any count other than two parts, including the empty list returned for a missing key,
        // gives null.
        if (v.Length == 2) {
            var room = Dungeon.instance.RoomAtIndex(int.Parse(v[0]));
            return room.SpecialWallsAtIndex(int.Parse(v[1]));
        }
        return null;
    }

    /// <summary>
    /// Expects the seven parts written by Add(string, Transform): parts 0-2 are the position and
    /// parts 3-6 the rotation.
    /// </summary>
    public void GetTo(string k, Transform t) {
        string[] v = GetCommaList(k);
        t.localRotation = new Quaternion(float.Parse(v[3], CultureInfo.InvariantCulture), float.Parse(v[4], CultureInfo.InvariantCulture), float.Parse(v[5], CultureInfo.InvariantCulture), float.Parse(v[6], CultureInfo.InvariantCulture));
        t.localPosition = new Vector3(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture));
    }

    public Vector3 GetVector3(string k) {
        string[] v = GetCommaList(k);
        return new Vector3(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture));
    }

    public Color GetColor(string k) {
        string[] v = GetCommaList(k);
        return new Color(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture), float.Parse(v[3], CultureInfo.InvariantCulture));
    }

    public DateTime GetDateTime(string k) {
        return new DateTime(GetInt64(k));
    }

    public double GetDouble(string k) {
        if (subtree != null && subtree.ContainsKey(k)) return double.Parse(Get(k));
        return 0;
    }

    public float GetFloat(string k) {
        return GetFloat(k, 0);
    }

    public float GetFloat(string k, float def) {
        // Parses with the current culture, which matches Add(string, float), since that overload
        // also formats with the current culture.
        if (subtree != null && subtree.ContainsKey(k)) return float.Parse(Get(k));
        return def;
    }

    public int GetInt(string k) {
        return GetInt(k, 0);
    }

    public bool GetBoolean(string k) {
        return subtree != null && subtree.ContainsKey(k);
    }

    public string GetString(string k, string def) {
        if (subtree != null && subtree.ContainsKey(k)) return Get(k); return def;
    }

    public int GetInt(string k, int def) {
        if (subtree != null && subtree.ContainsKey(k)) return int.Parse(Get(k));
        return def;
    }

    public long GetInt64(string k) {
        return long.Parse(Get(k));
    }

    public string GetText(string k) {
        return UnescapeString(Get(k));
    }

    /// <summary>
    /// Indexes the dictionary with no checks: a missing key throws KeyNotFoundException, and a leaf
    /// node throws on its null dictionary. GetInt64, GetDateTime and GetText therefore need the key
    /// to be present.
    /// </summary>
    public string Get(string k) {
        return subtree[k].value;
    }

    public string[] GetCommaList(string k) {
        // Split keeps empty pieces, so a present key with an empty value yields one empty string
        // rather than an empty array.
        if (subtree != null && subtree.ContainsKey(k)) return Get(k).Split(',');
        return new string[0];
    }

    public TextTree Subtree(string k) {
        if (subtree != null && subtree.ContainsKey(k))
            return subtree[k];
        return null;
    }

    public void SetComment(string c) {
        comment = c;
    }

    public bool HasSubtree() {
        return subtree != null;
    }

    /// <summary>
    /// Lets a node be walked with foreach; a leaf's dictionary is null, so callers check HasSubtree
    /// first.
    /// </summary>
    public Dictionary<string,TextTree>.Enumerator GetEnumerator() {
        return subtree.GetEnumerator();
    }

    public string Comment() {
        return comment;
    }

    /// <summary>
    /// Writes the spaces in chunks of at most 32 from indentChars; an indent of 70 writes 32, then
    /// 32, then 6.
    /// </summary>
    public static void WriteIndent(int indent, StringWriter s) {
        if (indent <= 32) s.Write(indentChars, 0, indent);
        else {
            while(indent > 32) {
                s.Write(indentChars);
                indent -= 32;
            }
            s.Write(indentChars, 0, indent);
        }
    }

    public static TextTree Read(string s) {
        var sr = new StringReader(s);
        return Read(sr);
    }

    public static TextTree Read(TextReader s) {
        return Read(s, 9999999);
    }

    /// <summary>
    /// Stops after the first 10 lines, so only the nodes near the top of the text are loaded.
    /// </summary>
    public static TextTree ReadHeader(TextReader s) {
        return Read(s, 10);
    }

    static TextTree Read(TextReader s, int maxLines) {
        string line = null;
        var lines = 0;
        var MAXDEPTH =50;
        // subtrees[d] is the node that a line at indent d attaches to; the node just added becomes
        // subtrees[d+1], the parent of the lines one space deeper. subtrees[0] is the keyless root
        // that is returned.
        var subtrees = new TextTree[MAXDEPTH];
        var d = 0;
        subtrees[0] = new TextTree();
        int offset = 0;
        try {
            while (true) {
                line = s.ReadLine();
                if (line == null) break;
                offset += line.Length + 1;
                lines ++;
                if (lines > maxLines) break;
                if (line.Length == 0) continue; //Skip blank lines
                int indent =0;
                while (indent < line.Length && line[indent] == ' ') indent++;
                // Lines made only of spaces, and lines whose first non-space character is #, are
                // skipped.
                if (indent == line.Length || line[indent] == '#') continue;
                // The key runs to the first space after the indent, and the value is everything
                // after that space, inner spaces included: "  hp 12" gives indent 2, key "hp" and
                // value "12". A line with no further space gets an empty value.
                int spaceLoc = line.IndexOf(' ', indent);
                string newkey, newvalue;
                if (spaceLoc > 0) {
                    newkey = line.Substring(indent, spaceLoc - indent);
                    newvalue = line.Substring(spaceLoc+1);
                } else {
                    newkey = line.Substring(indent);
                    newvalue = "";
                }
                d= indent;
                // An indent of 49 or more would index past the array, so the whole read returns
                // null.
                if (d+1 >= MAXDEPTH) {
                    Debug.LogError(lines + ": depth exceeded");
                    return null;
                }
                // At indent 1 a repeated key is logged and dropped; at other depths Dictionary.Add
                // throws on it, and the catch logs the line and returns null.
                if (d==1 && subtrees[d].GetBoolean(newkey))
                    Debug.LogError("Ignore dup: "+ newkey + " = "+newvalue);
                else subtrees[d+1] = subtrees[d].Add(newkey, newvalue);
            }
            if (subtrees[0] == null) Debug.LogError("No save data");
            return subtrees[0];
        } catch (Exception e) {
            Debug.LogError(lines+": "+"<"+line+">"+e.ToString()+": "+line);
        }
        return null;
    }

    public override string ToString() {
        StringWriter s = new StringWriter();
        this.Write(s);
        return s.ToString();
    }

    public void Write(StringWriter s) {
        Write(0, s);
    }

    public void Write(int indent, StringWriter s) {
        if (!string.IsNullOrEmpty(comment)) {
            WriteIndent(indent, s);
            s.Write("# ");
            s.WriteLine(comment);
        }

        WriteIndent(indent, s);
        s.Write(key);
        // An empty value writes the bare key, which Read parses back as a key with an empty value.
        if (!string.IsNullOrEmpty(value)) {
            s.Write(" ");
            s.Write(value);
        }
        s.WriteLine();

        // Children are written one space deeper in the dictionary's enumeration order; a child
        // whose stored key differs from its dictionary key is logged but still written.
        if (subtree != null) {
            indent +=1;
            var e = subtree.GetEnumerator();
            while (e.MoveNext()) {
                if (e.Current.Key != e.Current.Value.key)
                    Debug.LogError(string.Format("Error: {0} != {1}", e.Current.Key, e.Current.Value.key));
                e.Current.Value.Write(indent, s);
            }
        }
    }

    public string Key() {
        return key;
    }

    public string Value() {
        return value;
    }
}

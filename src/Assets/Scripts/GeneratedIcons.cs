/*
 * Builds a static lookup of icon textures keyed by texture name when the component wakes, so any
 * code can fetch an icon through Get.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class GeneratedIcons : MonoBehaviour {
    public Texture2D[] icons;
    [System.NonSerialized]
    private static Dictionary<string, Texture2D> dict;

    public GeneratedIcons() { }

    public virtual void Awake() {
        dict = new Dictionary<string, Texture2D>();
        // Null array slots are skipped, and two textures sharing a name make Add throw.
        foreach (Texture2D tex in icons) if (tex) dict.Add(tex.name, tex);
    }

    public static Texture2D Get(string key) {
        Texture2D value = null;
        if (dict.TryGetValue(key, out value)) {
            return value;
        } else {
            Debug.LogError("Icon not found: " + key);
            return null;
        }
    }

    public virtual void Clear() {
        dict = new Dictionary<string, Texture2D>();
    }

}

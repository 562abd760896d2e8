/*
 * Attribute that marks a KeyCode field with an allowed range, from and to, for property drawers.
 */
using UnityEngine;
using System;
using System.Linq;

[System.Serializable]
public class KeyCodeRangeAttribute : PropertyAttribute {
    public KeyCode from;
    public KeyCode to;

    public KeyCodeRangeAttribute(KeyCode f, KeyCode t) {
        from = f;
        to = t;
    }

}

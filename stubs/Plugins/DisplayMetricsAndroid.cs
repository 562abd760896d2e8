// Stand-in for the DisplayMetricsAndroid helper script (Android display metrics): the screen's size; see README.md.
using UnityEngine;

public static class DisplayMetricsAndroid
{
    public static int WidthPixels { get { return Screen.width; } }
    public static int HeightPixels { get { return Screen.height; } }
}

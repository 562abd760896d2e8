/*
 * Draws a GUILayout debug panel listing the meshes, textures and fonts currently loaded, each
 * sorted largest first by Profiler runtime memory size, with foldout toggles and byte totals for
 * meshes and textures. The three arrays are cached in fields and rebuilt only when null or when
 * Refresh was clicked in the same call. OnGUI must therefore be called from a Unity GUI pass, and
 * the scroll position sp carries over between calls.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using Boo.Lang.Runtime;

[System.Serializable]
public class MemoryUsageGUI
{
  public Vector2 sp;
  public Texture2D[] textures;
  public Font[] fonts;
  public Mesh[] meshes;
  public bool showTextures;
  public bool showFonts;
  public bool showMeshes;
  public int totalTextures;
  public int totalMeshes;
  public MemoryUsageGUI()
  {
  }
  /// <summary>
  /// Returns bits per pixel for the listed formats: RGB565 gives 16 and PVRTC_RGB2 gives 2; any
  /// other format yields 0 and logs an error.
  /// </summary>
  public static int PixelSize(TextureFormat t)
  {
    int rt = 0;
    switch (t)
      {
      case TextureFormat.Alpha8:
      case TextureFormat.ATC_RGBA8:
      case TextureFormat.DXT5:
        rt = 8;
        break;
      case TextureFormat.ARGB4444:
      case TextureFormat.RGB565:
        rt = 16;
        break;
      case TextureFormat.RGB24:
        rt = 24;
        break;
      case TextureFormat.ARGB32:
        rt = 32;
        break;
      case TextureFormat.PVRTC_RGB2:
      case TextureFormat.PVRTC_RGBA2:
        rt = 2;
        break;
      case TextureFormat.PVRTC_RGB4:
      case TextureFormat.PVRTC_RGBA4:
      case TextureFormat.ETC_RGB4:
      case TextureFormat.ATC_RGB4:
      case TextureFormat.DXT1:
        rt = 4;
        break;
      default:
        {
          break;
        }
      }
    if ((rt == 0))
      {
        Debug.LogError(("Not handled: " + t));
      }
    return rt;
  }
  public static int TextureSize(Texture t)
  {
    return Profiler.GetRuntimeMemorySize(t);
  }
  /// <summary>
  /// Comparison for Array.Sort that puts larger objects first: with a at 100 bytes and b at 300 it
  /// returns 200, so b sorts before a; equal sizes fall back to name order.
  /// </summary>
  public static int BySize(Object a, Object b)
  {
    int size = (Profiler.GetRuntimeMemorySize(b) - Profiler.GetRuntimeMemorySize(a));
    return ((size == 0) ?
      a.name.CompareTo(b.name) :
      size);  
  }
  public virtual void OnGUI()
  {
    // Read before the scroll view begins so the button stays above the scrolled lists; its result
    // drives all three refresh checks below.
    bool refresh = GUILayout.Button("Refresh");
    sp = GUILayout.BeginScrollView(sp);
    if (((
      this.meshes == null) || 
      refresh))
      {
        this.meshes = ((Resources.FindObjectsOfTypeAll(typeof(Mesh)) as Mesh[]));
        Array.Sort(this.meshes, new Comparison<Mesh>(BySize));
        // Reset before summing so a refresh does not add onto the previous total.
        this.totalMeshes = 0;
        int i = 0;
        Mesh[] data = this.meshes;
        int length = data.Length;
        while ((i < length))
          {
            this.totalMeshes += Profiler.GetRuntimeMemorySize(data[i]);
            ++i;
          }
      }
    this.showMeshes = GUILayout.Toggle(this.showMeshes, ((((
      this.meshes.Length + " Meshes ") + 
      this.totalMeshes) + 
      "B...")));
    if (this.showMeshes)
      {
        int i = 0;
        Mesh[] data = this.meshes;
        int length = data.Length;
        while ((i < length))
          {
            Mesh mesh = data[i];
            // Unity's bool conversion skips entries whose object has been destroyed since the last
            // refresh.
            if (mesh)
              {
                GUILayout.Label((((
                  mesh.name + " ") +
                  mesh.vertexCount) +
                  " verts = ") +
                  Profiler.GetRuntimeMemorySize(mesh));
              }
            ++i;
          }
      }
    if (((
      this.textures == null) || 
      refresh))
      {
        this.textures = ((Resources.FindObjectsOfTypeAll(typeof(Texture2D)) as Texture2D[]));
        Array.Sort(this.textures, new Comparison<Texture2D>(BySize));
        this.totalTextures = 0;
        int j = 0;
        Texture2D[] tmp = this.textures;
        int length2 = tmp.Length;
        while ((j < length2))
          {
            // Uses the same Profiler size as BySize, so the total matches the per-texture figures
            // listed below.
            this.totalTextures += TextureSize(tmp[j]);
            ++j;
          }
      }
    this.showTextures = GUILayout.Toggle(this.showTextures, ((((
      this.textures.Length + " Textures ") + 
      this.totalTextures) + 
      "B...")));
    if (this.showTextures)
      {
        int i2 = 0;
        Texture2D[] textures = this.textures;
        int length3 = textures.Length;
        while ((i2 < length3))
          {
            Texture2D tex = textures[i2];
            if (tex)
              {
                GUILayout.Label((((((
                  tex.name + " ") + 
                  tex.width) + 
                  "x") + 
                  tex.height) + " = ") + 
                  TextureSize(tex));
              }
            ++i2;
          }
      }
    if (((
      this.fonts == null) || 
      refresh))
      {
        this.fonts = ((Resources.FindObjectsOfTypeAll(typeof(Font)) as Font[]));
        // Fonts get no byte total, so their toggle shows only the count.
        Array.Sort(this.fonts, new Comparison<Font>(BySize));
      }
    this.showFonts = GUILayout.Toggle(this.showFonts, ((this.fonts.Length + " Fonts...")));
    if (this.showFonts)
      {
        GUILayout.Label((this.fonts.Length + " Fonts..."));
        int i3 = 0;
        Font[] fonts = this.fonts;
        int length4 = fonts.Length;
        while ((i3 < length4))
          {
            Font font = fonts[i3];
            if (font)
              {
                GUILayout.Label((
                  font.name + " = ") +
                  Profiler.GetRuntimeMemorySize(font));
              }
            ++i3;
          }
      }
    // Closes the scroll view opened by BeginScrollView above; the two calls must stay paired.
    GUILayout.EndScrollView();
  }
}

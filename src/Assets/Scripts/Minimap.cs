/*
 * Keeps minimap textures for a dungeon, one per map section keyed by branch and depth / 3, and
 * paints rooms and passages into them pixel by pixel. Awake stores the single instance that the
 * static helpers use. StartSection selects or creates the texture for a room's section and sets
 * the offset that every drawing and coordinate method reads, so it must run before drawing.
 * ShowRoom paints explored parts of the player's section and ShowRoomWallsFast outlines rooms for
 * magic mapping; both only set needApply, and the coroutine started in Start uploads the pixels.
 * Sections are saved to and loaded from a TextTree as base64 PNGs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class Minimap : MonoBehaviour
{
  [NonSerialized]
  public static Minimap instance;	// singleton: expose active instance
  public Color wallColor;
  public Color roomColor;
  public Color roomUnexploredColor;
  public Color doorColor;
  public Color doorEdgeColor;
  public Color doorBrokenColor;
  public Color doorLockedColor;
  public Color passageColor;
  public Color ladderColor;
  private Dictionary<int, Texture2D> sectionMaps;	// a texture for each map-section
  [NonSerialized]
  public Texture2D texture;		// mini-map texture for our dungeon
  [NonSerialized]
  public SpecialWalls[] specialWalls;		// array of SpecialWall covering interesting walls to show to player
  /// <summary>
  /// Pixel scale of one map unit: positions are multiplied by sw horizontally and by h vertically,
  /// so a room 4 columns wide spans 12 pixels and 14 rows.
  /// </summary>
  private readonly int sw = 3;		// width of a single room square
  private readonly int h = 14;		// height of a single room square
  private readonly Color blank = new Color(0f, 0f, 0f, 0f);
  /// <summary>
  /// In map units (column, depth row), not pixels; StartSection sets it to the section's minimum
  /// column and row.
  /// </summary>
  private Vector2 offset = Vector2.zero;		// offset from minimap to dungeon
  /// <summary>
  /// Pixel size of the section area actually drawn; the texture is rounded up to powers of two and
  /// can be larger.
  /// </summary>
  private int usedWidth;
  private int usedHeight;
  private Room mapSectionRoom;		// which room started the current map section
  private bool needApply;			// need to apply texture updates?
  /// <summary>
  /// Grown only when a larger room needs it, so it can hold more entries than wd * h.
  /// </summary>
  private Color[] lastRoomPix;	// cache texture arrays for last room drawn
  private Room lastRoom;
  public Minimap()
  {
    this.wallColor = Color.black;
    this.roomColor = new Color(0.2f, 0.2f, 0.2f, 0.25f);
    this.roomUnexploredColor = new Color(0f, 0f, 0f, 0.7f);
    this.doorColor = new Color(0.3f, 0.3f, 0.3f, 0.25f);
    this.doorEdgeColor = new Color(0.3f, 0.3f, 0.3f, 0.25f);
    this.doorBrokenColor = new Color(0.2f, 0.2f, 0.2f, 0.25f);
    this.doorLockedColor = new Color(0.8f, 0.1f, 0.1f, 0.25f);
    this.passageColor = new Color(0f, 0f, 0f, 0.25f);
    this.ladderColor = new Color(0.3f, 0.3f, 0.9f);
    this.sectionMaps = new Dictionary<int, Texture2D>();
    this.specialWalls = new SpecialWalls[0];
  }
  // we can have more than one map (usually for each level we descend)
  public static int MapKey(Room r)
  {
    // Three consecutive depths share a key, and the branch sits in the thousands: branch 2 at
    // depth 7 gives 7 / 3 + 2000 = 2002. The decoding below assumes depth / 3 stays under 1000.
    Branch b = r.branch;
    return r.depth / 3 + ((int)b) * 1000;
  }
  
  public static int[] MapKeys()
  {
  	int[] keys = new int[instance.sectionMaps.Count];
  	int num = 0;
  	foreach (int key in instance.sectionMaps.Keys)
      keys[num++] = key;
    return keys;
  }
  
  public static Rect MapBounds()
  {
  	// Starts inverted so the first section's bounds replace them; with no sections the result
  	// stays infinite.
  	float xMin = float.PositiveInfinity;
  	float yMin = float.PositiveInfinity;
  	float xMax = float.NegativeInfinity;
  	float yMax = float.NegativeInfinity;
  	foreach (KeyValuePair<int, Texture2D> kvp in instance.sectionMaps)
  	{
        int key = kvp.Key;
        int br = key / 1000;
        // Decodes the key back to the section's first depth: 2002 gives branch 2 and (2002 - 2000)
        // * 3 = 6.
        int depth = (key - br * 1000) * 3;
        Rect bounds = Dungeon.MapLayerSectionBounds((Branch) br, depth);
	  	if (bounds.xMin < xMin) xMin = bounds.xMin;
	  	if (bounds.xMax > xMax) xMax = bounds.xMax;
 	  	if (bounds.yMin < yMin) yMin = bounds.yMin;
	  	if (bounds.yMax > yMax) yMax = bounds.yMax;
    }
    // Converts map units to pixels with the same sw and h scales the textures use.
    return Rect.MinMaxRect(xMin * instance.sw, yMin * instance.h, xMax * instance.sw, yMax * instance.h);
  }
  
  public static Texture2D MapTexture(int key)
  {
  	return instance.sectionMaps[key];
  }
  
  public static int MapDepth(int key)
  {
    int br = key / 1000;
    return (key - br * 1000) * 3;
  }

  public static Branch MapBranch(int key)
  {
    int br = key / 1000;
	return (Branch) br;
  }
  
  public static Vector2 MapOffset(int key)
  {
    int br = key / 1000;
    int depth = (key - br * 1000) * 3;	// leftmost column and topmost row
    return new Vector2(Dungeon.MapLayerSectionBounds((Branch) br, depth).xMin * instance.sw, depth * instance.h);
  }
  
  public static void SerializeTo(TextTree t)
  {
    foreach (KeyValuePair<int, Texture2D> kvp in instance.sectionMaps)
      t.Add(kvp.Key.ToString(), Convert.ToBase64String(kvp.Value.EncodeToPNG()));
  }
  
  public static void Deserialize(TextTree t)
  {
  	// Clearing first leaves only the loaded sections; the current texture field is not touched
  	// here.
  	instance.sectionMaps.Clear();
    foreach (KeyValuePair<string, TextTree> kvp in t)
    {
      string keyProxy = kvp.Key;
  	  var key = int.Parse(keyProxy);
  	  // The 2 x 3 request becomes a 2 x 4 texture; LoadImage then resizes it to the PNG's
  	  // dimensions.
  	  var value = MakeMapTexture(2, 3);
      value.LoadImage(Convert.FromBase64String(t.Get(keyProxy)));
      instance.sectionMaps[key] = value;
    }
  }

  public virtual void Awake()
  {
    instance = this;
  }
  
  public virtual void Start()
  {
  	StartCoroutine_Auto(KeepEventuallyApplying());
  }

  public virtual Vector2 TextureUsedSize()
  {
    return new Vector2(this.usedWidth, this.usedHeight);
  }
  
  static Texture2D MakeMapTexture(int w, int h)
  {
    // Sizes are rounded up to powers of two, so a 10-column section (30 x 42 pixels) gets a 32 x
    // 64 texture with mipmaps.
    var tex2D = new Texture2D(Mathf.NextPowerOfTwo(w), Mathf.NextPowerOfTwo(h), TextureFormat.ARGB32, true);
    tex2D.wrapMode = TextureWrapMode.Clamp;
    tex2D.anisoLevel = 2;
    return tex2D;
  }
  
  public virtual void StartSection(Room r)
  {
    // Staying in the same section keeps the current texture and offset; a null texture forces a
    // full reselect, which ForgetCurrentWalls relies on.
    if ((
      (texture) && 
      (mapSectionRoom) && 
      MapLayer.SameSection(r, mapSectionRoom)))
      return;
      
    mapSectionRoom = r;
    Rect region = Dungeon.MapLayerSectionBounds(r);
    int key = MapKey(r);
    var minx = region.xMin;
    var maxx = region.xMax;
    // Uploads pending writes to the outgoing texture before the field switches, since the
    // coroutine only applies the current one.
    if (texture)
        texture.Apply();	// save current map section
    offset = new Vector2(minx, region.yMin);
    float wd = ((maxx - minx) + 1);
    usedWidth = (int)(sw * wd);
    // A section always covers three depth rows, matching the depth / 3 grouping in MapKey.
    usedHeight = 3 * h;
    if (sectionMaps.ContainsKey(key))
        texture = sectionMaps[key];
    else
    {
        texture = MakeMapTexture(usedWidth, usedHeight);
        sectionMaps[key] = texture;
        // Every row is set to blank so undrawn areas of a new section are transparent.
        Color[] row = new Color[texture.width];
        for (int i = 0; i < texture.width; i++)
        {
            row[i] = blank;
        }

        for (int i = 0; i < texture.height; i++)
        {
            texture.SetPixels(0, i, texture.width, 1, row);	// blank out the new map texture
        }
        texture.Apply();
    }
    
    UpdateSpecialWalls();
  }

  public virtual void UpdateSpecialWalls()
  {
    specialWalls = new SpecialWalls[0];
    for (var i = 0; i < 3; i++)
    {
        // Scans the three depth rows of the current section; rows with no map layer are skipped.
        MapLayer layer = Dungeon.GetMapLayer((int)(offset.y + i));
        if ((layer != null))
        {
	        foreach (Room rm in layer.rooms)
	        {
		        if (((
		          rm.EverVisited()) || 
		          rm.magicMapped))
		        {
		          int j = 0;
		          while ((true))
		          {
		            // This local sw shadows the pixel-width field sw. Indexes are read until one
		            // yields a false value.
		            SpecialWalls sw = rm.SpecialWallsAtIndex(j++);
		            if ((!sw))
		              break;
		            
		            if ((!sw.ShowOnMap()))
		              continue;
		            
		            specialWalls = specialWalls.Concat(new SpecialWalls[] { sw }).ToArray();
		        }
	          }
	      }
      }
    }
  }

  // translate world coordinates to minimap
  public virtual Vector2 WorldToCurrentMapPoint(Vector3 w)
  {
  	// Adds 0.8 of a row to the y result, 11.2 pixels with h at 14.
  	float fudge = 0.8f;
    // World x 12 with offset.x 10 gives (12 - 10) * 3 = 6 pixels; world y is divided by the
    // dungeon's vertical spacing to get a depth row before the section's row is subtracted.
    return new Vector2((w.x - offset.x) * sw, (((w.y / Dungeon.instance.spacing.y) - offset.y) + fudge) * h);
  }

  // translate world coordinates to specified minimap
  public virtual Vector2 WorldToMapPoint(Vector3 w, int key)
  {
  	float fudge = 0.8f;
  	// Scales first and then subtracts the chosen section's pixel offset, so any stored section can
  	// be targeted, not just the current one.
  	Vector2 mapOffset = MapOffset(key);
    return new Vector2(w.x * sw - mapOffset.x, ((w.y / Dungeon.instance.spacing.y) + fudge) * h - mapOffset.y);
  }

  public virtual void UpdatePlayerSection()
  {
    Room r = Player.creature.CurrentRoom();
    StartSection(r);
  }
  
  public static void ForgetCurrentWalls()
  {
    Room r = Player.creature.CurrentRoom();
    // Clearing the texture first skips both the early return and the Apply in StartSection, so the
    // forgotten section is recreated blank.
    instance.texture = null;
    instance.sectionMaps.Remove(MapKey(r));
    instance.UpdatePlayerSection();
  }
  
  public static void RevealCurrentWalls()
  {
    Room r = Player.creature.CurrentRoom();
    Rect region = Dungeon.MapLayerSectionBounds(r);
    // Walks every depth row of the player's section and outlines rooms and passages of the
    // player's branch, drawing into whichever texture is currently selected.
    for (var y = region.yMin; y <= region.yMax; y++)
    {
        MapLayer layer = Dungeon.GetMapLayer((int)y); 
        foreach (var rm in layer.rooms)
        {
	        if (rm.branch == r.branch)
	        {
	          instance.ShowRoomWallsFast(rm);
	        }
        }
        
        foreach (var rm in layer.passages)
        {
	        if (rm.branch == r.branch)
	        {
	          instance.ShowRoomWallsFast(rm);
	        }
        }
    }
    instance.UpdatePlayerSection();
  }
  
  public static void RevealAllWalls()
  {
    // Switches section per room so each outline lands in its own texture; StartSection applies the
    // outgoing texture on each switch.
    for (var y = 0; y < Dungeon.instance.mapHeight; y++)
    {
        MapLayer layer = Dungeon.GetMapLayer(y);
        foreach (var rm in layer.rooms)
        {
	        instance.StartSection(rm);
	        instance.ShowRoomWallsFast(rm);
        }
        
        foreach (var rm in layer.passages)
        {
	        instance.StartSection(rm);
	        instance.ShowRoomWallsFast(rm);
        }
    }
    instance.UpdatePlayerSection();
  }

  // draw the passed room onto our minimap texture. x2,y2, etc are fractions into the room that show how much of it to draw  
  public virtual void ShowRoom(Room r, float x1f, float x2f, float y1f, float y2f)
  {
    // Only rooms in the player's section are drawn, since the call below selects that section's
    // texture and offset.
    if (((
      (r.depth < 0) || 
      (!Player.creature)) || 
      (!MapLayer.SameSection(r, Player.creature.CurrentRoom()))))
      return;
    UpdatePlayerSection();
    // The buffer is wd pixels wide and h (14) rows high; row 0 is the room's upper edge, where
    // holes up are drawn, and row 13 its lower edge.
    float wd = (r.width * sw);
    Color[] pix;
    bool getNewCache = false;
    // The layout is rebuilt only for a new room; drawing the same room again with other fractions
    // reuses the cached pixels.
    if ((
      (lastRoom != r) || 
      (lastRoomPix == null)))
      {
        if (((
          lastRoomPix == null) || 
          (lastRoomPix.Length < (wd * h))))
          {
            lastRoomPix = new Color[(int)(wd * h)];
          }
        lastRoom = r;
        getNewCache = true;
      }
    pix = lastRoomPix;
    if (getNewCache)
      {
        // Left edge color: with no door, a wall, or an open gap in room color if a path exists; a
        // door shows locked first, then broken, then open or leading to a visited room, else just
        // its edge.
        Color dl = (((!r.DoorLeft())) ? 
          ((!r.HasPathLeft()) ? 
            wallColor : 
            roomColor) : 
          ((r.DoorLeft().locked) ? 
            doorLockedColor : 
            ((r.DoorLeft().broken) ? 
              doorBrokenColor : 
              ((r.DoorLeft().isOpen || 
                r.PathLeft().EverVisited()) ? 
                doorColor : 
                doorEdgeColor))));
        Color dr = (((!r.DoorRight())) ? 
          ((!r.HasPathRight()) ? 
            wallColor : 
            roomColor) : 
          ((r.DoorRight().locked) ? 
            doorLockedColor : 
            ((r.DoorRight().broken) ? 
              doorBrokenColor : 
              ((r.DoorRight().isOpen || 
                r.PathRight().EverVisited()) ? 
                doorColor : 
                doorEdgeColor))));
        // Passage rows: 0-6 and 12-13 blank, 7 and 11 walls, 8-10 the corridor, with door colors
        // on the two end columns where a path exists.
        if (r.isPassage)
          {
            for (int i = 0; (i <= 6); i++)
              {
                for (int x = 0; (x < wd); x++)
                  {
                    pix[(int)(x + (wd * i))] = blank;
                  }
              }
            for (int i = 8; (i <= 10); i++)
              {
                for (int x = 1; (x < wd - 1); x++)
                  {
                    pix[(int)(x + (wd * i))] = passageColor;
                  }
              }
            if (r.HasPathLeft())
              {
	            for (int i = 8; (i <= 10); i++)
	              {
	                pix[(int)(0 + (wd * i))] = dl;
	                pix[(int)(1 + (wd * i))] = dl;
	              }
              }
            if (r.HasPathRight())
              {
	            for (int i = 8; (i <= 10); i++)
	              {
	                pix[(int)((wd - 1) + (wd * i))] = dr;
	                pix[(int)((wd - 2) + (wd * i))] = dr;
	              }
              }
            for (int x = 0; (x < wd); x++)
              {
                pix[(int)(x + (wd * 7))] = wallColor;
                pix[(int)(x + (wd * 11))] = wallColor;
              }

            for (int i = 12; (i <= 13); i++)
              {
                for (int x = 0; (x < wd); x++)
                  {
                    pix[(int)(x + (wd * i))] = blank;
                  }
              }
          }
          else
          {
            // Room rows: 0-1 and 12-13 blank, 2 and 11 walls, 3-10 floor, with wall columns at
            // both ends and two-column openings in rows 8-10.
            for (int x = 0; (x < wd); x++)
              {
                pix[x] = blank;
                pix[(int)(x + (wd * 1))] = blank;
                pix[(int)(x + (wd * 12))] = blank;
                pix[(int)(x + (wd * 13))] = blank;
                pix[(int)(x + (wd * 2))] = wallColor;
                pix[(int)(x + (wd * 11))] = wallColor;
              
                for (int i = 3; (i <= 10); i++)
                  {
                    pix[(int)(x + (wd * i))] = roomColor;
                  }
              }
            for (int i = 2; (i <= 11); i++)
              {
                pix[(int)(wd * i)] = wallColor;
                pix[(int)((wd * i) + wd - 1)] = wallColor;
              }
            if (r.HasPathLeft())
              {
                for (int i = 8; (i <= 10); i++)
                  {
                    pix[(int)(wd * i)] = dl;
                    pix[(int)((wd * i) + 1)] = dl;
                  }
              }
            if (r.HasPathRight())
              {
                for (int i = 8; (i <= 10); i++)
                  {
                    pix[(int)((wd - 1) + (wd * i))] = dr;
                    pix[(int)((wd - 2) + (wd * i))] = dr;
                  }
              }
            // Reads hole slots from index 0 until the first null or maxVHole.
            for (int k = 0; k < Room.maxVHole && ((r.up[k]) != null); k++)
              {
                // Each hole is three pixels wide, starting 5 pixels into its column: holePos 12 in
                // a room at x 10 gives (12 - 10) * 3 + 5 = 11, so columns 11-13.
                int x = (int)((((r.up[k].holePos - r.x) * sw) + 5));
                for (int i = 0; (i <= 2); i++)
                  {
                    pix[(int)(x + (wd * i))] = passageColor;
                    pix[(int)(x + 2 + (wd * i))] = passageColor;
                  }
                if (r.up[k].ladder)
                  {
                    // The ladder runs from the top edge down through row 9 in the middle column.
                    for (int i = 0; (i <= 9); i++)
                      {
                        pix[(int)(x + 1 + (wd * i))] = ladderColor;
                      }
                  }
                else
                  {
                    for (int i = 0; (i <= 2); i++)
                      {
                        pix[(int)(x + 1 + (wd * i))] = passageColor;
                      }
                  }
              }
            for (int k = 0; k < Room.maxVHole && ((r.down[k]) != null); k++)
              {
                int x = (int)((((r.down[k].holePos - r.x) * sw) + 5));
                pix[(int)(x + (wd * 11))] = roomColor;
                pix[(int)(x + 2 + (wd * 11))] = roomColor;
                pix[(int)(x + (wd * 12))] = passageColor;
                pix[(int)(x + 2 + (wd * 12))] = passageColor;
                pix[(int)(x + (wd * 13))] = passageColor;
                pix[(int)(x + 2 + (wd * 13))] = passageColor;
                if (r.down[k].ladder)
                  {
                    for (int i = 8; (i <= 13); i++)
                      {
                        pix[(int)(x + 1 + (wd * i))] = ladderColor;
                      }
                  }
                else
                  {
                    pix[(int)(x + 1 + (wd * 11))] = roomColor;
                    pix[(int)(x + 1 + (wd * 12))] = passageColor;
                    pix[(int)(x + 1 + (wd * 13))] = passageColor;
                  }
              }
          }
      }
    // If all fractions lie inside 0..1 the whole buffer is copied; otherwise only the part they
    // cover is.
    if (!(
      (x1f < 0) || 
      ((y1f < 0) || 
      ((x2f > 1) || 
      (y2f > 1)))))
      {
        texture.SetPixels((int)((r.x - offset.x) * sw), (int)((r.depth - offset.y) * h), (int)wd, h, pix);
      }
    else
      {
        // Maps the 0..1 window back to buffer pixels: wd 30 with x1f -0.5 and x2f 1.5 gives x1 = 7
        // and x2 = 7 + 15 = 22, so 16 columns are drawn.
        int x1 = (int)(wd * -x1f / (x2f - x1f));
        int x2 = (int)((x1 + (wd / (x2f - x1f))));
        int y1 = (int)(h * -y1f / (y2f - y1f));
        int y2 = (int)((y1 + (h / (y2f - y1f))));
        if ((x1 < 0))
          x1 = 0;
        if ((y1 < 0))
          y1 = 0;
        if (((x2 >= wd)))
          {
            x2 = (int)(wd - 1);
          }
        if ((y2 >= h))
          y2 = (h - 1);
        int wid = x2 - x1 + 1;
        int ht = y2 - y1 + 1;
        // Mirrors the row range within the room because the fractions count rows from the opposite
        // edge: y1f -1 and y2f 1 give rows 7-13, which become buffer rows 0-6.
        int yflip = h - y2 - 1;
        y2 = h - y1 - 1;
        y1 = yflip;
        Color[] rp = new Color[ (wid * ht)];
        for (int i = 0; (i <= (x2 - x1)); i++)
          {
            for (int j = 0; (j <= (y2 - y1)); j++)
              {
                Color val = pix[(int)((i + x1) + (wd * (j + y1)))];
                rp[i + (wid * j)] = val;
              }
          }
        texture.SetPixels((int)(((r.x - offset.x) * sw) + x1), (int)(((r.depth - offset.y) * h) + y1), wid, ht, rp);
      }
    needApply = true;
  }

  public virtual void ShowRoomWalls(Room r)
  {
    // Draws into the room's own section, then restores the player's section so ShowRoom keeps
    // working.
    StartSection(r);
    ShowRoomWallsFast(r);
    UpdatePlayerSection();
  }
  
  void ShowRoomWallsFast(Room r)
  {
    r.magicMapped = true;
    float wd = (r.width * sw);
    // Reads the current pixels so only walls, doors and ladders are overwritten and explored floor
    // stays as drawn; texture must already be this room's section.
    Color[] pix = texture.GetPixels((int)((r.x - offset.x) * sw), (int)((r.depth - offset.y) * h), (int)wd, h);
    // Door colors here do not depend on whether the door is open or the far side was visited,
    // unlike in ShowRoom.
    Color dl = (((!r.DoorLeft())) ? 
      ((!r.HasPathLeft()) ? 
        wallColor : 
        roomColor) : 
      ((r.DoorLeft().locked) ? 
        doorLockedColor : 
        ((r.DoorLeft().broken) ? 
          doorBrokenColor : 
          doorColor)));
    Color dr = (((!r.DoorRight())) ? 
      ((!r.HasPathRight()) ? 
        wallColor : 
        roomColor) : 
      ((r.DoorRight().locked) ? 
        doorLockedColor : 
        ((r.DoorRight().broken) ? 
          doorBrokenColor : 
          doorColor)));
    if (r.isPassage)
      {
        // Unvisited passages get the darker unexplored fill, so magic-mapped areas look different
        // from explored ones.
        if (!(r.EverVisited()))
          {
            for (int i = 8; (i <= 10); i++)
            {
                for (int x = 1; x < wd - 1; x++)
                {
                    pix[(int)(x + wd * i)] = roomUnexploredColor;
                }
            }
          }
        // An open gap (room color) keeps the existing pixels; only one end column is painted, not
        // two as in ShowRoom.
        if ((dl != roomColor))
          {
            for (int i = 8; i <= 10; i++)
              {
                pix[(int)(0 + wd * i)] = dl;
              }
          }
        if ((dr != roomColor))
          {
            for (int i = 8; i <= 10; i++)
              {
                pix[(int)(wd - 1 + wd * i)] = dr;
              }
          }
        for (int x = 0; x < wd; x++)
          {
            pix[(int)(x + wd * 7)] = wallColor;
            pix[(int)(x + wd * 11)] = wallColor;
          }
      }
    else
    {
        for (int x = 0; x < wd; x++)
        {
            pix[(int)(x + wd * 2)] = wallColor;
            pix[(int)(x + wd * 11)] = wallColor;
            if (!r.EverVisited())
            {
                for (int i = 3; i <= 10; i++)
                {
                    pix[(int)(x + wd * i)] = roomUnexploredColor;
                }
            }
        }
        for (int i = 2; i <= 11; i++)
        {
            if (i >= 8 && i <= 10)
              {
                if ((dl != roomColor))
                  {
                    pix[(int)(wd * i)] = dl;
                  }
                if ((dr != roomColor))
                  {
                    pix[(int)(wd * i + wd - 1)] = dr;
                  }
              }
            else
              {
                pix[(int)(wd * i)] = wallColor;
                pix[(int)(wd * i + wd - 1)] = wallColor;
              }
        }
        int k = 0;
        while (true)
          {
            if (k == Room.maxVHole || ((r.up[k]) == null))
              {
                break;
              }
            // Same hole position as in ShowRoom; only ladders are drawn, and the hole itself is
            // left as it was.
            int x = (int)((((r.up[k].holePos - r.x) * sw) + 5));
            if (r.up[k].ladder)
              {
                for (int i = 0; i <= 9; i++)
                  {
                    pix[(int)(x + 1 + wd * i)] = ladderColor;
                  }
              }
                k++;
          }
        int k2 = 0;
        while (true)
          {
            if (k2 == Room.maxVHole || ((r.down[k2]) == null))
              {
                break;
              }
            int x = (int)((((r.down[k2].holePos - r.x) * sw) + 5));
            if (r.down[k2].ladder)
              {
                for (int i = 8; i <= 13; i++)
                  {
                    pix[(int)(x + 1 + wd * i)] = ladderColor;
                  }
              }
                k2++;
          }
      }
    texture.SetPixels((int)((r.x - offset.x) * sw), (int)((r.depth - offset.y) * h), (int)wd, h, pix);
    needApply = true;
  }

  public virtual IEnumerator KeepEventuallyApplying()
  {
    while ((Application.isPlaying))
      {
        // Polls five times a second and applies at most once per poll, batching every SetPixels
        // made in between.
        yield return new WaitForSeconds(0.2f);
        if ((needApply))
          {
            texture.Apply();
            needApply = false;
          }
      }
  }
}

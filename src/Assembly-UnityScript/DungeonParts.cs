/*
 * Holds prefabs for dungeon geometry and instantiates them at grid positions under a current
 * parent transform. Each named factory hands one prefab to Make, which places the clone at (x, y *
 * spacingY, 0) and reparents it if SetCurrentParent was called; the collider and door factories
 * then take a component off the clone. Fallback fills unset prefabs from another instance and
 * appends its other list, so a set only has to define what differs. The room factories stamp
 * position, size, branch and this parts set onto the clone's Room component.
 */
using UnityEngine;
using System;
					
[Serializable]
public class DungeonParts {
	public GameObject ceiling;
	public GameObject floor;
	public GameObject floorHigh;
	public GameObject floorFlat;
	public GameObject holeAbove;
	public GameObject holeBelow;
	public GameObject holeBelowSigned;
	public GameObject holeLeft;
	public GameObject holeRight;
	public GameObject ladderTop;
	public GameObject ladderBottom;
	public GameObject ladderBottomAndTop;
	public GameObject passage;
	public GameObject stairLeft;
	public GameObject stairRight;
	public GameObject wall;
	public GameObject wallLeft;
	public GameObject wallRight;
	public GameObject lightBlocker;
	public GameObject colliderCeiling;
	public GameObject colliderFloor;
	public GameObject colliderWall;
	public GameObject colliderWallBottom;
	public GameObject colliderPassageCeiling;
	public GameObject colliderPassageWall;
	/// <summary>
	/// Zero counts as unset, and Fallback then takes the other set's width.
	/// </summary>
	public float colliderHoleWidth = (float)(1);
	public GameObject doorUnbuilt;
	public GameObject door;
	public GameObject[] other;
	public GameObject startRoom;
	public GameObject roomContainer;
	public GameObject light;
	public GameObject lightPassage;
	public int lightRandomPosition;
	public int lightSpacing = (int)(6);
	public int lightSpacingPassage = (int)(4);
	public AudioReverbPreset reverbRoom = AudioReverbPreset.Stoneroom;
	public AudioReverbPreset reverbPassage = AudioReverbPreset.StoneCorridor;
	[NonSerialized]
	public Branch branch;
	[NonSerialized]
	public float spacingY;
	/// <summary>
	/// Set by SetCurrentParent and used by every later Make and Empty call until changed; when
	/// unset, clones stay at the scene root.
	/// </summary>
	private Transform parent;
	
	public virtual GameObject Ceiling(float x, int y) {
	    return Make(ceiling, x, y);
	}
	
	public virtual GameObject Floor(float x, int y) {
	    return Make(floor, x, y);
	}
	
	public virtual GameObject FloorHigh(float x, int y) {
	    return Make(floorHigh, x, y);
	}
	
	public virtual GameObject FloorFlat(float x, int y) {
	    return Make(floorFlat, x, y);
	}
	
	public virtual GameObject HoleAbove(float x, int y) {
	    return Make(holeAbove, x, y);
	}
	
	public virtual GameObject HoleBelow(float x, int y) {
	    return Make(holeBelow, x, y);
	}
	
	public virtual GameObject HoleBelowSigned(float x, int y) {
	    return Make(holeBelowSigned, x, y);
	}
	
	public virtual GameObject HoleLeft(float x, int y) {
	    return Make(holeLeft, x, y);
	}
	
	public virtual GameObject HoleRight(float x, int y) {
	    return Make(holeRight, x, y);
	}
	
	public virtual GameObject LadderTop(float x, int y) {
	    return Make(ladderTop, x, y);
	}
	
	public virtual GameObject LadderBottom(float x, int y) {
	    return Make(ladderBottom, x, y);
	}
	
	public virtual GameObject LadderFull(float x, int y) {
	    return Make(ladderBottomAndTop, x, y);
	}
	
	public virtual GameObject Passage(float x, int y) {
	    return Make(passage, x, y);
	}
	
	public virtual GameObject StairLeft(float x, int y) {
	    return Make(stairLeft, x, y);
	}
	
	public virtual GameObject StairRight(float x, int y) {
	    return Make(stairRight, x, y);
	}
	
	public virtual GameObject Wall(float x, int y) {
	    return Make(wall, x, y);
	}
	
	public virtual GameObject WallLeft(float x, int y) {
	    return Make(wallLeft, x, y);
	}
	
	public virtual GameObject WallRight(float x, int y) {
	    return Make(wallRight, x, y);
	}
	
	public virtual GameObject LightBlocker(float x, int y) {
	    return Make(lightBlocker, x, y);
	}
	
	/// <summary>
	/// The collider factories read the BoxCollider on the clone's root, and GetComponent gives null
	/// if there is none.
	/// </summary>
	public virtual BoxCollider ColliderCeiling(float x, int y) {
	    return Make(colliderCeiling, x, y).GetComponent<BoxCollider>();
	}
	
	public virtual BoxCollider ColliderFloor(float x, int y) {
	    return Make(colliderFloor, x, y).GetComponent<BoxCollider>();
	}
	
	public virtual BoxCollider ColliderWall(float x, int y) {
	    return Make(colliderWall, x, y).GetComponent<BoxCollider>();
	}
	
	public virtual BoxCollider ColliderWallBottom(float x, int y) {
	    // Here the BoxCollider sits on a child named Collider, not on the root.
	    return Make(colliderWallBottom, x, y).transform.Find("Collider").GetComponent<BoxCollider>();
	}
	
	public virtual BoxCollider ColliderPassageCeiling(float x, int y) {
	    return Make(colliderPassageCeiling, x, y).GetComponent<BoxCollider>();
	}
	
	public virtual BoxCollider ColliderPassageWall(float x, int y) {
	    return Make(colliderPassageWall, x, y).GetComponent<BoxCollider>();
	}
	
	public virtual Door MakeUnbuiltDoor(float x, int y) {
	    // The as cast gives null if the prefab has no Door component.
	    return Make(doorUnbuilt, x, y).GetComponent(typeof(Door)) as Door;
	}
	
	public virtual Door MakeBuiltDoor(float x, int y) {
	    return Make(door, x, y).GetComponent(typeof(Door)) as Door;
	}
	
	/// <summary>
	/// Linear search by prefab name; the first match wins, so this set's own entries come before
	/// those appended by Fallback. Returns null without instantiating anything when no name
	/// matches.
	/// </summary>
	public virtual GameObject MakeOther(string name, float x, int y) {
	    for (int i = 0; i < other.Length; i++) {
	        var part = other[i];
	        if (part.name == name)
	        {
	            return Make(part, x, y);
	        }
	    }
	    return null;
	}
	
	/// <summary>
	/// Unity's bool conversion treats unassigned or destroyed references as missing, so those slots
	/// take the fallback's prefab while assigned ones are kept.
	/// </summary>
	public virtual void Fallback(DungeonParts fb) {
	    spacingY = fb.spacingY;
	    if (!(bool)ceiling) ceiling = fb.ceiling;
	    if (!(bool)floor) floor = fb.floor;
	    if (!(bool)floorHigh) floorHigh = fb.floorHigh;
	    if (!(bool)floorFlat) floorFlat = fb.floorFlat;
	    if (!(bool)holeAbove) holeAbove = fb.holeAbove;
	    if (!(bool)holeBelow) holeBelow = fb.holeBelow;
	    if (!(bool)holeBelowSigned) holeBelowSigned = fb.holeBelowSigned;
	    if (!(bool)holeLeft) holeLeft = fb.holeLeft;
	    if (!(bool)holeRight) holeRight = fb.holeRight;
	    if (!(bool)ladderTop) ladderTop = fb.ladderTop;
	    if (!(bool)ladderBottom) ladderBottom = fb.ladderBottom;
	    if (!(bool)ladderBottomAndTop) ladderBottomAndTop = fb.ladderBottomAndTop;
	    if (!(bool)passage) passage = fb.passage;
	    if (!(bool)stairLeft) stairLeft = fb.stairLeft;
	    if (!(bool)stairRight) stairRight = fb.stairRight;
	    if (!(bool)wall) wall = fb.wall;
	    if (!(bool)wallLeft) wallLeft = fb.wallLeft;
	    if (!(bool)wallRight) wallRight = fb.wallRight;
	    if (!(bool)lightBlocker) lightBlocker = fb.lightBlocker;
	    if (!(bool)colliderCeiling) colliderCeiling = fb.colliderCeiling;
	    if (!(bool)colliderFloor) colliderFloor = fb.colliderFloor;
	    if (!(bool)colliderWall) colliderWall = fb.colliderWall;
	    if (!(bool)colliderWallBottom) colliderWallBottom = fb.colliderWallBottom;
	    if (!(bool)colliderPassageCeiling) colliderPassageCeiling = fb.colliderPassageCeiling;
	    if (!(bool)colliderPassageWall) colliderPassageWall = fb.colliderPassageWall;
	    if (colliderHoleWidth == 0) colliderHoleWidth = fb.colliderHoleWidth;
	    if (!(bool)door) door = fb.door;
	    if (!(bool)doorUnbuilt) doorUnbuilt = fb.doorUnbuilt;
	    // Own entries first, then fb's, so MakeOther prefers this set's parts of the same name.
	    other = (GameObject[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(GameObject), other, fb.other);
	    if (!(bool)startRoom) startRoom = fb.startRoom;
	    if (!(bool)roomContainer) roomContainer = fb.roomContainer;
	    if (!(bool)light) light = fb.light;
	    if (!(bool)lightPassage) lightPassage = fb.lightPassage;
	}
	
	public virtual Room StartRoom(float x) {
	    // Built at depth -1 with a fixed offset and width: for x = 100, room.x becomes 92 and
	    // width 20.
	    var room = ((GameObject)Make(startRoom, x, -1)).GetComponent(typeof(Room)) as Room;
	    room.x = x - 8;
	    room.depth = -1;
	    room.width = 20;
	    room.branch = branch;
	    room.parts = this;
	    return room;
	}
	
	public virtual Room NormalRoom(float x, int y, int width) {
	    // The object is centred at x + width/2 while room.x keeps the given x; for x = 10 and
	    // width 6 the object sits at 13.
	    var roomObject = Make(roomContainer, x+width/2f, y);
	    var room = roomObject.GetComponent(typeof(Room)) as Room;
	    room.x = x;
	    room.depth = y;
	    room.width = width;
	    room.branch = branch;
	    room.parts = this;
	    return room;
	}
	
	public virtual Room PassageRoom(float x, int y, int width) {
	    // Same placement as NormalRoom, with isPassage set.
	    var roomObject = Make(roomContainer, x+width/2f, y);
	    var room = roomObject.GetComponent(typeof(Room)) as Room;
	    room.x = x;
	    room.isPassage = true;
	    room.depth = y;
	    room.width = width;
	    room.branch = branch;
	    room.parts = this;
	    return room;
	}
	
	public virtual Room SpecialRoom(Room prefab, float x, int y) {
	    // Places the object at x itself, not at a centre, and leaves width as the prefab has it.
	    var roomObject = Make(prefab.gameObject, x, y);
	    var room = roomObject.GetComponent(typeof(Room)) as Room;
	    room.x = x;
	    room.depth = y;
	    room.branch = branch;
	    room.parts = this;
	    return room;
	}
	
	/// <summary>
	/// Takes a float y, unlike most factories, so lights can sit between depth levels.
	/// </summary>
	public virtual GameObject Light(float x, float y) {
	    return Make(light, x, y);
	}
	
	public virtual GameObject LightPassage(float x, float y) {
	    return Make(lightPassage, x, y);
	}
	
	public virtual void SetCurrentParent(GameObject go) {
	    parent = go.transform;
	}
	
	public virtual GameObject Make(GameObject part, float x, float y) {
	    // Clones always get identity rotation and z 0.
	    var go = UnityEngine.Object.Instantiate(part, new Vector3(x, y*spacingY, (float)(0)), Quaternion.identity) as GameObject;
	    if ((bool)parent) go.transform.parent = parent;
	    return go;
	}
	
	public virtual GameObject Empty(string name, float x, int y) {
	    // Same placement and parenting as Make, but for a new empty object with the given name.
	    var go = new GameObject(name);
	    go.transform.position = new Vector3(x, y * spacingY, (float)(0));
	    if ((bool)parent) go.transform.parent = parent;
	    return go;
	}
}

// The data set's places (issue 15): the dungeon's features the generation places (special walls, special rooms, room
// features), their settings, and the monster and item types they need; blank placeholder art.
using System.Collections.Generic;
using UnityEngine;

public static partial class Data {

	static partial void PlacesMonsters(List<MonsterType> monsters) {
	}

	static partial void PlacesItems(List<ItemType> items) {
		items.Add(new ItemType {identifiedName = "Amulet of Zaw", category = ItemCategory.Amulet, appearance = Look("Amulet of Zaw", ZawPrefab),
			mainMaterial = ItemMaterialType.Gold, preIdentified = true, identified = true, unique = true, frequency = 0, cost = 30000, weight = 20,
			description = "The Amulet of Zaw, the prize of the deep. Bring it back to the light."});
	}

	static partial void PlacesSetUp(Dungeon d) {
		// The win: what rises from the amulet, and what the camera shows at the end
		d.winAmuletParticles = WinAmuletParticles;
		d.winObject = WinObject;
		// What a teleport leaves and where it lands (the wizard's teleport takes the player deep)
		d.teleportOutVisual = Blank("TeleportOut", ref teleportOut);
		d.teleportInVisual = Blank("TeleportIn", ref teleportIn);
		// The Amulet of Zaw lies in a room of its own at the bottom of the main branch
		d.specialRooms = Add(d.specialRooms, new Dungeon.SpecialRoomPlacement {room = ZawRoom, branch = Branch.Main, depth = d.mapHeight - 1});
	}

	static T[] Add<T>(T[] array, params T[] more) {
		var list = new List<T>(array ?? new T[0]);
		list.AddRange(more);
		return list.ToArray();
	}

	// Prefabs (made once)

	static GameObject zaw;
	static Room zawRoom;

	static GameObject winAmuletParticles, winObject;

	// The amulet holds the "Point light" its particles are put on when the player wins
	static GameObject ZawPrefab { get {
		if (zaw) return zaw;
		zaw = ItemPrefab<Amulet>("Amulet", new Vector3(0.2f, 0.05f, 0.2f));
		new GameObject("Point light").transform.parent = zaw.transform;
		return zaw;
	} }

	static GameObject WinAmuletParticles { get {
		if (winAmuletParticles) return winAmuletParticles;
		winAmuletParticles = Host.NewAsset("WinAmuletParticles");
		winAmuletParticles.AddComponent<ParticleEmitter>();
		winAmuletParticles.AddComponent<Light>().intensity = 0;
		return winAmuletParticles;
	} }

	static GameObject WinObject { get { return Blank("WinObject", ref winObject); } }

	static GameObject teleportOut, teleportIn;

	// A blank visual, made once
	static GameObject Blank(string name, ref GameObject made) {
		return made ? made : made = Host.NewAsset(name);
	}

	// The amulet's room: 16 wide, entered only from its right (a passage), with its own floor, ceiling and walls
	static Room ZawRoom { get { return zawRoom ? zawRoom : zawRoom = SpecialRoom("AmuletRoom", 16, RoomConnectionConstraint.RightOnly, r => r.AddItemsExtra(new string[] {"Amulet of Zaw"})); } }

	// A hand-built special room on its floor at y = 0, from x = 0 to its width: walls where it has no path, the wall above
	// the opening onto a passage where it has
	static Room SpecialRoom(string name, float width, RoomConnectionConstraint connectivity, System.Action<Room> extras) {
		GameObject go = Host.NewAsset(name);
		Room r = go.AddComponent<Room>();
		r.width = width;
		r.connectivity = connectivity;
		r.extras = new SpecialRoomExtras[0];
		r.lights = new Light[0];
		extras(r);
		Wall("Floor", new Vector3(width / 2, -1, 0), new Vector3(width, 2, 6)).transform.parent = go.transform;
		Wall("Ceiling", new Vector3(width / 2, Room.ceilingHeightNormal + 1, 0), new Vector3(width, 2, 6)).transform.parent = go.transform;
		bool left = connectivity != RoomConnectionConstraint.RightOnly, right = connectivity != RoomConnectionConstraint.LeftOnly;
		Wall("WallLeft", left ? new Vector3(0, 5, 0) : new Vector3(0, 3, 0), left ? new Vector3(1, 6, 6) : new Vector3(1, 10, 6)).transform.parent = go.transform;
		Wall("WallRight", right ? new Vector3(width, 5, 0) : new Vector3(width, 3, 0), right ? new Vector3(1, 6, 6) : new Vector3(1, 10, 6)).transform.parent = go.transform;
		Scenes.Fill(go);
		return r;
	}
}

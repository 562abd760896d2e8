using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// Dungeon generation: the start room, and below it one map layer per depth of rooms joined left and right by passages
// (with doors) and up and down by holes with ladders; the side branches lie to the right of the main branch.
public partial class Dungeon {

	[NonSerialized] MapLayer[] mapLayers = new MapLayer[0];
	[NonSerialized] List<Room> rooms = new List<Room>(); // by Room.index
	[NonSerialized] Dictionary<Room, RoomFeature> newFeatures = new Dictionary<Room, RoomFeature>(); // to set up when first enabled
	[NonSerialized] bool generated;
	[NonSerialized] static float generationProgress;
	[NonSerialized] static float prewarmProgress = 1;

	IEnumerator NewGame() {
		UI.mode = UIMode.Generating;
		seed = loadGameSeed != 0 ? loadGameSeed : UnityEngine.Random.Range(1, int.MaxValue);
		loadGameSeed = 0;
		reloadingGame = false;
		gameId = -1;
		yield return StartCoroutine(Generate());
		startRoomBelow.StartRoomBelow();
		// A character typed in by name is made without the choosing: wait until it exists
		while (StartRoom.finished && !Player.creature)
			yield return null;
		Player.DoCreateCharacter();
	}

	IEnumerator Generate() {
		generated = false;
		generationProgress = 0;
		var rnd = new RandomStream(seed);
		DungeonParts main = branchParts[(int)Branch.Main];
		int layers = mapHeight;
		for (int b = 0; b < branchParts.Length; b++) {
			BranchInfo bi = BranchInfoFor((Branch)b);
			if (branchParts[b] != null && bi != null && (Branch)b != Branch.Main)
				layers = Mathf.Max(layers, bi.top + bi.height);
		}
		mapLayers = new MapLayer[layers];
		rooms.Clear();
		main.SetCurrentParent(gameObject);
		startRoom = main.StartRoom(0);
		AddRoom(startRoom, rnd);
		yield return null;

		// The main branch; its chains all begin a little left of the start room
		float branchesLeft = 0;
		List<Room> above = null;
		for (int d = 0; d < mapHeight; d++) {
			int first = rooms.Count;
			List<Room> chain = GenerateChain(main, d, -2 * rnd.Next(2, 5), d == 0 ? 2 * rnd.Next(7, 12) : 0, rnd);
			if (d == 0) {
				startRoomBelow = chain[0];
				startRoom.MarkHoleDown(0, startRoomBelow, true);
				startRoomBelow.MarkHoleUp(0, startRoom, true);
			} else if (!ConnectLayers(above, chain, rnd)) {
				RemoveRooms(first); // no ladder fits between it and the depth above: lay the depth again
				d--;
				continue;
			}
			branchesLeft = Mathf.Max(branchesLeft, chain[chain.Count - 1].x + chain[chain.Count - 1].width);
			above = chain;
			generationProgress = (d + 1f) / (layers + 1);
			yield return null;
		}

		// The side branches, each entered along a passage from the main branch at its top
		branchesLeft += 20;
		for (int b = 0; b < branchParts.Length; b++) {
			BranchInfo bi = BranchInfoFor((Branch)b);
			if (branchParts[b] == null || bi == null || (Branch)b == Branch.Main) continue;
			above = null;
			float right = branchesLeft;
			for (int d = bi.top; d < bi.top + bi.height; d++) {
				int first = rooms.Count;
				List<Room> chain = GenerateChain(branchParts[b], d, branchesLeft, 0, rnd);
				if (above != null) {
					if (!ConnectLayers(above, chain, rnd)) {
						RemoveRooms(first);
						d--;
						continue;
					}
				} else if (d < mapHeight) {
					Room entrance = null;
					foreach (Room r in mapLayers[d].rooms)
						if (r.branch == Branch.Main && (!entrance || r.x > entrance.x)) entrance = r;
					Room passage = NewPassage(main, entrance.x + entrance.width, d, (int)(branchesLeft - entrance.x - entrance.width), rnd);
					Join(main, entrance, passage, rnd);
					Join(main, passage, chain[0], rnd);
				}
				right = Mathf.Max(right, chain[chain.Count - 1].x + chain[chain.Count - 1].width);
				above = chain;
				yield return null;
			}
			branchesLeft = right + 20;
		}

		for (int d = 0; d < layers; d++)
			if (mapLayers[d] == null) NewLayer(d, rnd);
		mapHeight = layers;
		foreach (Room r in rooms) {
			if (r != startRoom && !r.isPassage && !r.IsBuilt() && !AddTrain(r, rnd)) AddSpecialWalls(r, rnd); // not in the hand-built special rooms
			r.CalculatePositionInfo();
		}
		// The special rooms laid last, so that the rest stays as it was; the mines' one is their wine cellar
		if (specialRooms != null)
			foreach (SpecialRoomPlacement sr in specialRooms)
				if (sr.last) {
					Room r = AddLast(sr, rnd);
					if (r.branch == Branch.GnomishMines) gnomishMines.wineCellar = r;
				}
		foreach (MineShaft ms in GetComponentsInChildren<MineShaft>(true))
			if (ms.lift) gnomishMines.lift = ms.lift.transform; // the one lift of the mines' shaft
		generated = true;
		generationProgress = 1;
	}

	MapLayer NewLayer(int d, RandomStream rnd) {
		mapLayers[d] = new MapLayer(d, rnd);
		mapLayers[d].rooms = new Room[0];
		return mapLayers[d];
	}

	// Numbers the room, gives it its random streams and puts it on its map layer, put away until the player comes near
	void AddRoom(Room r, RandomStream rnd) {
		r.index = rooms.Count;
		rooms.Add(r);
		r.SetRandom(new RandomStream(rnd.Next()));
		if (r == startRoom) return;
		MapLayer ml = mapLayers[r.depth];
		if (r.isPassage) ml.passages = Utility.AddArrays(ml.passages, new Room[] {r});
		else ml.rooms = Utility.AddArrays(ml.rooms, new Room[] {r});
		r.gameObject.SetActive(false);
	}

	Room NewPassage(DungeonParts parts, float x, int depth, int width, RandomStream rnd) {
		Room passage = parts.PassageRoom(x, depth, width);
		passage.SetInitialLighting(rnd.NextDouble() * 2 * mapHeight >= depth); // deeper is more often dark
		AddRoom(passage, rnd);
		return passage;
	}

	// Rooms and passages rightwards from x at the depth; returns the rooms (the passages are between them)
	List<Room> GenerateChain(DungeonParts parts, int depth, float x, int firstWidth, RandomStream rnd) {
		if (mapLayers[depth] == null) NewLayer(depth, rnd);
		var chain = new List<Room>();
		SpecialRoomPlacement special = null;
		if (specialRooms != null)
			foreach (SpecialRoomPlacement sr in specialRooms)
				if (sr.branch == parts.branch && sr.depth == depth && !sr.last) special = sr;
		int n = rnd.Next(3, 6);
		int specialAt = special == null ? -1 : !special.room.LeftAllowed() ? 0 : !special.room.RightAllowed() ? n - 1 : rnd.Next(n);
		parts.SetCurrentParent(gameObject);
		Room last = null;
		for (int i = 0; i < n; i++) {
			if (last) {
				Room passage = NewPassage(parts, x, depth, 2 * rnd.Next(2, 6), rnd);
				Join(parts, last, passage, rnd);
				x += passage.width;
				last = passage;
			}
			Room r;
			if (i == specialAt) {
				r = parts.SpecialRoom(special.room, x, depth);
				r.InitSpecialRoom();
			} else {
				r = parts.NormalRoom(x, depth, i == 0 && firstWidth > 0 ? firstWidth : 2 * rnd.Next(5, 12));
				r.SetInitialLighting(rnd.NextDouble() * 2 * mapHeight >= depth);
			}
			AddRoom(r, rnd);
			if (last) Join(parts, last, r, rnd);
			chain.Add(r);
			x += r.width;
			last = r;
		}
		// Now and then a bee hive in one of the rooms
		if (beeHives != null && beeHives.hex && depth >= beeHives.minDepth && rnd.NextDouble() < beeHives.rate) {
			Room hive = chain[rnd.Next(chain.Count)];
			if (!hive.IsBuilt() && MonsterTypeNamed("killer bee") != null)
				newFeatures[hive] = new BeeHive(hive);
		}
		return chain;
	}

	// A special room past a passage at the right end of its depth's rooms of its branch
	Room AddLast(SpecialRoomPlacement sr, RandomStream rnd) {
		DungeonParts parts = branchParts[(int)sr.branch];
		Room last = null;
		foreach (Room r in mapLayers[sr.depth].rooms)
			if (r.branch == parts.branch && (!last || r.x > last.x)) last = r;
		parts.SetCurrentParent(gameObject);
		Room passage = NewPassage(parts, last.x + last.width, sr.depth, 2 * rnd.Next(2, 6), rnd);
		Join(parts, last, passage, rnd);
		Room room = parts.SpecialRoom(sr.room, passage.x + passage.width, sr.depth);
		room.InitSpecialRoom();
		AddRoom(room, rnd);
		Join(parts, passage, room, rnd);
		passage.CalculatePositionInfo();
		room.CalculatePositionInfo();
		return room;
	}

	// Links the room or passage right to the one on its left, with a door between a room and a passage now and then
	void Join(DungeonParts parts, Room left, Room right, RandomStream rnd) {
		left.SetRightPath(right);
		right.SetLeftPath(left);
		bool forced = left.ForceDoorRight() || right.ForceDoorLeft();
		if (!forced && (left.isPassage == right.isPassage || rnd.Next(3) != 0)) return;
		parts.SetCurrentParent(right.gameObject);
		// (a hand-built room builds no door of its own, Room.Build: one it asks for is built now)
		Door door = right.IsBuilt() && right.ForceDoorLeft() ? parts.MakeBuiltDoor(right.x, right.depth) : parts.MakeUnbuiltDoor(right.x, right.depth);
		parts.SetCurrentParent(gameObject);
		door.locked = left.ForceDoorRightLocked() || right.ForceDoorLeftLocked() || (!forced && rnd.Next(8) == 0);
		string key = left.SpecialRightDoor() + right.SpecialLeftDoor();
		if (!string.IsNullOrEmpty(key)) door.keyType = key;
		left.SetRightDoor(door);
		right.SetLeftDoor(door);
	}

	static bool HoleNear(RoomVerticalConnection[] holes, float pos) {
		for (int i = 0; i < holes.Length && holes[i] != null; i++)
			if (Mathf.Abs(holes[i].holePos - pos) < 6) return true;
		return false;
	}

	static int CountHoles(RoomVerticalConnection[] holes) {
		int n = 0;
		while (n < holes.Length && holes[n] != null) n++;
		return n;
	}

	// One or two ladders down from the rooms above to the rooms below, where they overlap; false if none fits
	bool ConnectLayers(List<Room> above, List<Room> below, RandomStream rnd) {
		for (int n = 1 + rnd.Next(2); n > 0; n--) {
			var from = new List<Room>();
			var to = new List<Room>();
			var pos = new List<int>();
			foreach (Room a in above) {
				if (!a.DownAllowed() || CountHoles(a.down) >= Room.maxVHole - 1) continue;
				foreach (Room b in below) {
					if (!b.UpAllowed() || CountHoles(b.up) >= Room.maxVHole - 1) continue;
					int lo = (int)Mathf.Max(a.x, b.x) + 2, hi = (int)Mathf.Min(a.x + a.width, b.x + b.width) - 6;
					int forced = Mathf.Max(a.ForceLadderPos(), b.ForceLadderPos());
					for (int p = lo; p <= hi; p += 2)
						if ((forced < 0 || p == forced) && !HoleNear(a.down, p) && !HoleNear(b.up, p)) {
							from.Add(a);
							to.Add(b);
							pos.Add(p);
						}
				}
			}
			if (pos.Count == 0) return below.Exists(b => CountHoles(b.up) > 0);
			int i = rnd.Next(pos.Count);
			from[i].MarkHoleDown(pos[i], to[i], true);
			to[i].MarkHoleUp(pos[i], from[i], true);
		}
		return true;
	}

	// Takes away the rooms and passages added from the index first on
	void RemoveRooms(int first) {
		for (int i = first; i < rooms.Count; i++) {
			MapLayer ml = mapLayers[rooms[i].depth];
			ml.rooms = Array.FindAll(ml.rooms, r => r != rooms[i]);
			ml.passages = Array.FindAll(ml.passages, r => r != rooms[i]);
			newFeatures.Remove(rooms[i]);
			Destroy(rooms[i].gameObject);
		}
		rooms.RemoveRange(first, rooms.Count - first);
	}

	// Now and then special walls in a room, clear of its holes and of other special walls
	void AddSpecialWalls(Room room, RandomStream rnd) {
		if (branchSpecialWalls == null || (int)room.branch >= branchSpecialWalls.Length) return;
		SpecialWallsSettings settings = branchSpecialWalls[(int)room.branch];
		if (settings == null || settings.count >= settings.targetCount || rnd.NextDouble() >= settings.baseRate * room.width) return;
		SpecialWallsInfo info = settings.Choose(room, rnd);
		if (info == null) return;
		float w = info.widthInWalls * spacing.x * 2;
		int slots = Mathf.FloorToInt((room.width - 2 * spacing.x - w) / spacing.x) + 1;
		if (slots <= 0) return;
		for (int tries = 0; tries < 5; tries++) {
			float x = room.x + spacing.x * (1 + rnd.Next(slots));
			if (info.position == SpecialWallsInfo.Position.LeftOnly) {
				if (room.PathLeft()) return;
				x = room.x + spacing.x;
			} else if (info.position == SpecialWallsInfo.Position.RightOnly) {
				if (room.PathRight()) return;
				x = room.x + room.width - spacing.x - w;
			}
			if (Overlaps(room.up, x, w) || Overlaps(room.down, x, w)) continue;
			PlaceSpecialWalls(room, info, x);
			settings.count++;
			return;
		}
	}

	// The mines' trains: now and then (trainRate) one leaves from near the right end of a room for near the left end of the
	// room past the passage on its right (nextTrainExit), clear of their holes; their special walls are the branch's
	// TrainController and TrainExit
	bool AddTrain(Room room, RandomStream rnd) {
		if (room.branch != Branch.GnomishMines || gnomishMines == null || branchSpecialWalls == null) return false;
		SpecialWallsInfo train = null, exit = null;
		foreach (SpecialWallsInfo swi in branchSpecialWalls[(int)room.branch].specials) {
			if (swi.prefab.GetComponent<TrainController>()) train = swi;
			if (swi.prefab.GetComponent<TrainExit>()) exit = swi;
		}
		if (train == null || exit == null) return false;
		if (room == gnomishMines.nextTrainExit) {
			gnomishMines.nextTrainExit = null;
			PlaceSpecialWalls(room, exit, ClearOfHoles(room, exit, room.x + spacing.x, spacing.x));
			return true;
		}
		Room passage = room.PathRight(), next = passage ? passage.PathRight() : null;
		if (!next || !passage.isPassage || next.IsBuilt() || rnd.NextDouble() >= gnomishMines.trainRate) return false;
		float x = ClearOfHoles(room, train, room.x + room.width - spacing.x - train.widthInWalls * spacing.x * 2, -spacing.x);
		float exitX = ClearOfHoles(next, exit, next.x + spacing.x, spacing.x);
		if (float.IsNaN(x) || x < room.x + spacing.x || float.IsNaN(exitX) || exitX + exit.widthInWalls * spacing.x * 2 > next.x + next.width - spacing.x)
			return false;
		PlaceSpecialWalls(room, train, x);
		gnomishMines.nextTrainExit = next;
		return true;
	}

	// From x a wall at a time by step, the first place the special walls are clear of the room's holes
	float ClearOfHoles(Room room, SpecialWallsInfo info, float x, float step) {
		float w = info.widthInWalls * spacing.x * 2;
		for (int tries = 0; tries < 4 && (Overlaps(room.up, x, w) || Overlaps(room.down, x, w)); tries++) x += step;
		return Overlaps(room.up, x, w) || Overlaps(room.down, x, w) ? float.NaN : x;
	}

	void PlaceSpecialWalls(Room room, SpecialWallsInfo info, float x) {
		room.parts.SetCurrentParent(room.gameObject);
		GameObject go = room.parts.Make(info.prefab, x, room.depth);
		room.parts.SetCurrentParent(gameObject);
		room.AddSpecialWalls(info, x, go.GetComponent<SpecialWalls>());
		info.lastDepth = room.depth;
	}

	static bool Overlaps(RoomVerticalConnection[] holes, float x, float w) {
		for (int i = 0; i < holes.Length && holes[i] != null; i++)
			if (holes[i].holePos < x + w && x < holes[i].holePos + 2 * Room.holePosOffset) return true;
		return false;
	}

	public virtual Coroutine WaitUntilGenerated() {
		return StartCoroutine(WaitForGeneration());
	}

	IEnumerator WaitForGeneration() {
		while (!generated)
			yield return null;
	}

	public static float GenerationProgress() {
		return generationProgress;
	}

	// Geometry

	public static MapLayer GetMapLayer(int depth) {
		if (!instance || depth < 0 || depth >= instance.mapLayers.Length) return null;
		return instance.mapLayers[depth];
	}

	public static int MaxDepth() {
		return instance.mapHeight - 1;
	}

	public virtual float FloorY(Room r) {
		return r.depth * spacing.y;
	}

	public virtual Room RoomAt(Vector3 pos) {
		int d = Mathf.FloorToInt((pos.y - Room.roomHeight) / spacing.y);
		if (d == -1 && startRoom && pos.x >= startRoom.x && pos.x < startRoom.x + startRoom.width) return startRoom;
		MapLayer ml = GetMapLayer(d);
		if (ml == null) return null;
		foreach (Room r in ml.rooms)
			if (pos.x >= r.x && pos.x < r.x + r.width) return r;
		foreach (Room r in ml.passages)
			if (pos.x >= r.x && pos.x < r.x + r.width) return r;
		return null;
	}

	public virtual Room RoomAtIndex(int i) {
		return rooms[i];
	}

	// The extent of the branch's map section holding the depth: x in world units, y in depths
	public static Rect MapLayerSectionBounds(Branch branch, int depth) {
		int top = MapLayer.TopOfSection(Mathf.Max(depth, 0));
		float xMin = float.PositiveInfinity, xMax = float.NegativeInfinity;
		for (int d = top; d < top + MapLayer.sectionLayers; d++) {
			MapLayer ml = GetMapLayer(d);
			if (ml == null) continue;
			foreach (Room r in Utility.AddArrays(ml.rooms, ml.passages))
				if (r.branch == branch) {
					xMin = Mathf.Min(xMin, r.x);
					xMax = Mathf.Max(xMax, r.x + r.width);
				}
		}
		if (xMin > xMax) xMin = xMax = 0;
		return Rect.MinMaxRect(xMin, top, xMax, top + MapLayer.sectionLayers - 1);
	}

	public static Rect MapLayerSectionBounds(Room r) {
		return MapLayerSectionBounds(r.branch, r.depth);
	}

	// A room of from's branch between the two depths relative to it, passing the filter, or null
	public static Room RandomRoom(Room from, int d1, int d2, Func<Room, bool> filter) {
		var found = new List<Room>();
		for (int d = from.depth + Mathf.Min(d1, d2); d <= from.depth + Mathf.Max(d1, d2); d++) {
			MapLayer ml = GetMapLayer(d);
			if (ml != null)
				foreach (Room r in ml.rooms)
					if (r.branch == from.branch && filter(r)) found.Add(r);
		}
		return found.Count > 0 ? found[from.rnd.Next(found.Count)] : null;
	}

	public static AudioReverbPreset ReverbAt(Vector3 pos) {
		return instance ? ReverbAt(instance.RoomAt(pos)) : AudioReverbPreset.Off;
	}

	public static AudioReverbPreset ReverbAt(Room r) {
		if (!r) return AudioReverbPreset.Off;
		return r.isPassage ? r.parts.reverbPassage : r.parts.reverbRoom;
	}

	// Building a room: the wall, floor and ceiling parts (when build) and always the colliders, with the holes left open

	public virtual void GenerateRoomParts(DungeonParts parts, Room room, bool build) {
		int d = room.depth;
		float right = room.x + room.width;
		if (build) {
			for (float sx = room.x; sx < right - 0.01f; sx += spacing.x) {
				if (room.isPassage) {
					parts.Passage(sx, d);
					continue;
				}
				parts.Wall(sx, d);
				RoomVerticalConnection down = HoleAt(room.down, sx), up = HoleAt(room.up, sx);
				bool ladderBoth = down != null && up != null && down.ladder && up.ladder && down.holePos == up.holePos;
				if (down == null)
					parts.Floor(sx, d);
				else if (down.holePos == sx) {
					parts.HoleBelow(sx, d);
					if (down.ladder && !ladderBoth) parts.LadderTop(sx, d);
				}
				if (up == null)
					parts.Ceiling(sx, d);
				else if (up.holePos == sx) {
					parts.HoleAbove(sx, d);
					if (ladderBoth) parts.LadderFull(sx, d);
					else if (up.ladder) parts.LadderBottom(sx, d);
				}
			}
			if (room.PathLeft()) parts.HoleLeft(room.x, d); else parts.WallLeft(room.x, d);
			if (room.PathRight()) parts.HoleRight(right, d); else parts.WallRight(right, d);
			room.lightBlocker = parts.LightBlocker(room.x, d);
			Vector3 scale = room.lightBlocker.transform.localScale;
			scale.x = room.width;
			room.lightBlocker.transform.localScale = scale;
		}
		ColliderSpans(parts, parts.ColliderFloor, room, room.down);
		ColliderSpans(parts, room.isPassage ? (Func<float, int, BoxCollider>)parts.ColliderPassageCeiling : parts.ColliderCeiling, room, room.up);
		EndCollider(parts, room, room.PathLeft(), room.x);
		EndCollider(parts, room, room.PathRight(), right);
	}

	static RoomVerticalConnection HoleAt(RoomVerticalConnection[] holes, float x) {
		for (int i = 0; i < holes.Length && holes[i] != null; i++)
			if (holes[i].holePos <= x && x < holes[i].holePos + 2 * Room.holePosOffset) return holes[i];
		return null;
	}

	// Colliders stretched along the room, with a gap of colliderHoleWidth at the middle of each hole
	static void ColliderSpans(DungeonParts parts, Func<float, int, BoxCollider> make, Room room, RoomVerticalConnection[] holes) {
		float half = parts.colliderHoleWidth / 2;
		float a = room.x;
		for (int i = 0; i < holes.Length && holes[i] != null; i++) {
			float c = holes[i].holePos + Room.holePosOffset;
			Stretch(make(a, room.depth), c - half - a);
			a = c + half;
		}
		Stretch(make(a, room.depth), room.x + room.width - a);
	}

	static void Stretch(BoxCollider part, float w) {
		foreach (BoxCollider bc in part.GetComponentsInChildren<BoxCollider>(true)) { // with its front and back parts, if any
			Vector3 size = bc.size;
			size.x = w;
			bc.size = size;
			Vector3 center = bc.center;
			center.x = w / 2;
			bc.center = center;
		}
	}

	// A closed end is walled; a room's open end onto a lower passage keeps the wall above the opening
	static void EndCollider(DungeonParts parts, Room room, Room next, float x) {
		if (!next) {
			if (room.isPassage) parts.ColliderPassageWall(x, room.depth);
			else parts.ColliderWall(x, room.depth);
		} else if (!room.isPassage && next.isPassage)
			parts.ColliderWallBottom(x, room.depth);
	}

	// A room's first visit: its feature, items, mushrooms and monsters
	public virtual IEnumerator RoomFirstEnabled(Room room) {
		yield return null;
		if (room == startRoom || room.isPassage) yield break;
		RoomFeature feature;
		if (newFeatures.TryGetValue(room, out feature)) {
			newFeatures.Remove(room);
			feature.FirstCreated();
		}
		if (room.ItemsDesirable()) {
			for (int i = room.rnd.Next(3); i > 0; i--) {
				ItemType t = ItemType.ChooseRandom(room.rnd);
				if (t == null) break;
				Item it = t.GenerateInactive(room);
				it.FirstCreated(room);
				it.DropNear(RandomFloorPoint(room), room.rnd);
			}
			if (room.rnd.Next(3) == 0 && ItemTypeNamed("coin", ItemCategory.Coin) != null) {
				Item coins = ItemType.GenerateCoins(room.rnd.Next(5, 20) * (room.depth + 2));
				coins.FirstCreated(room);
				coins.DropNear(RandomFloorPoint(room), room.rnd);
			}
		}
		if (mushrooms != null && room.rnd.NextDouble() < mushrooms.rate && ItemTypesNamed("mushroom") != null)
			Mushroom.MakePatch(room);
		// Waz keeps the way below the demo's last depth from those outside the Guild, in its first room
		MonsterType waz = MonsterTypeNamed("Waz");
		if (waz != null && !Player.waz && !UI.LoggedIn() && room.depth == Player.demoEndDepth - 1 && room.branch == Branch.Main
			&& room == GetMapLayer(room.depth).rooms[0])
			GenerateMonster(room, waz);
		if (room.AllowInitialSpawns())
			for (int i = room.crnd.Next(3); i > 0; i--)
				GenerateCreature(room, true);
	}

	Vector3 RandomFloorPoint(Room room) {
		return new Vector3(room.x + 1 + (float)room.rnd.NextDouble() * (room.width - 2), FloorY(room) + 0.5f, 1);
	}

	// Builds the rooms of the section below the room's ahead of time, a room a frame
	public virtual void StartPrewarmContent(Room r) {
		if (prewarmProgress < 1) return;
		StartCoroutine(Prewarm(r));
	}

	IEnumerator Prewarm(Room from) {
		var todo = new List<Room>();
		int top = MapLayer.TopOfSection(from.depth) + MapLayer.sectionLayers;
		for (int d = top; d < top + MapLayer.sectionLayers; d++) {
			MapLayer ml = GetMapLayer(d);
			if (ml != null)
				foreach (Room r in Utility.AddArrays(ml.rooms, ml.passages))
					if (r.branch == from.branch && !r.IsBuilt()) todo.Add(r);
		}
		for (int i = 0; i < todo.Count; i++) {
			prewarmProgress = (float)i / todo.Count;
			if (todo[i]) todo[i].Build();
			yield return null;
		}
		prewarmProgress = 1;
	}

	public static float PrewarmProgress() {
		return prewarmProgress;
	}

	// Once the player exists (new or loaded): the map shows the player's section
	public virtual void InitAfterPlayerCreated() {
		Minimap.instance.UpdatePlayerSection();
	}
}

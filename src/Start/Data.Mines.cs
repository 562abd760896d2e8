// The data set's Gnomish Mines: the side branch the generation lays to the right of the main branch, from
// depth 2 down six depths. Its first depth holds the machine room, whose valve powers the mine shaft (a generator,
// its cables and its lamps run on it); each depth below begins with a room of the mine shaft, with a lever that calls the
// lift; the lift hangs in the top one, with its controls up and down. Now and then a train runs from a room to the next
// (TrainController, TrainExit), its tunnels and track loaded by name (Resources "Gnomish/Train/..."), a gnome (the people's)
// driving it. The gnome king's old wine cellar ends the depth below the machine room, behind a door that only his wine
// cellar key opens, with rats in it; and boots, which the leprechaun king's cobblers make.
// Blank placeholder art.
using System.Collections.Generic;
using UnityEngine;

public static partial class Data {

	// The rats of the wine cellar (frequency 0: only there)
	static partial void MinesMonsters(List<MonsterType> monsters) {
		// Frequency 0 keeps the generation from placing the rat, so only the wine cellar holds
		// one. A start sleeping rate of 0 means it is met awake.
		monsters.Add(new MonsterType {
			name = "sewer rat", description = "A big grey rat, bold and hungry.",
			race = Race.Rodent, xSize = 0.5f, ySize = 0.3f, zSize = 0.3f, difficulty = 1, frequency = 0, level = 0, statBasis = StatBasis.Animal,
			stats = Stats("1d3", "1d6+4", "1d6", "1d2", "1d3", "1d3"),
			hitPointsBase = 1,
			attacks = new Attack[] {new Attack {name = "bite", animationName = "bite", type = AttackType.Bodily, damageDice = "1d3", range = 0.5f}},
			meatSize = 0.2f, equipmentSlots = new EquipmentSlot[0], ai = new AIHints {startSleepingRate = 0}});
	}

	static partial void MinesItems(List<ItemType> items) {
		items.AddRange(new ItemType[] {
			new ItemType {identifiedName = "wine cellar key", category = ItemCategory.Tool, appearance = Look("key", KeyPrefab),
				mainMaterial = ItemMaterialType.Iron, preIdentified = true, identified = true, cost = 10, weight = 3,
				description = "The key to the gnome king's wine cellar."},
			BootsType("boots", ItemMaterialType.Leather, 8, 10, "A pair of plain leather boots."),
			BootsType("iron shoes", ItemMaterialType.Iron, 16, 50, "A pair of heavy shoes of iron."),
		});
	}

	static ItemType BootsType(string name, ItemMaterialType material, int cost, float weight, string description) {
		return new ItemType {identifiedName = name, category = ItemCategory.Boots, appearance = Look(name, BootsPrefab),
			mainMaterial = material, preIdentified = true, identified = true, cost = cost, weight = weight,
			enchantStyle = EnchantStyle.Bonus, enchantmentExpect = 1, description = description};
	}

	static partial void MinesSetUp(Dungeon d) {
		// The branch gets an empty set of its own parts.
		d.branchParts[(int)Branch.GnomishMines] = new DungeonParts {other = new GameObject[0]}; // the main branch's parts stand in
		// With top 2 and height 6 the branch covers depths 2 to 7. The machine room sits at 2, the
		// top shaft room at 3, shaft rooms between at 4 to 6 and the bottom one at 7.
		d.gnomishMines = new BranchInfoGnomishMines {theName = "the Gnomish Mines", top = 2, height = 6, trainRate = 0.2f};
		BranchInfoGnomishMines m = d.gnomishMines;
		// The machine room at the top; the mine shaft's rooms below it, the lift in the highest
		d.specialRooms = Add(d.specialRooms,
			new Dungeon.SpecialRoomPlacement {room = MachineRoom, branch = Branch.GnomishMines, depth = m.top},
			new Dungeon.SpecialRoomPlacement {room = ShaftRoom(0), branch = Branch.GnomishMines, depth = m.top + 1});
		// Between the top and bottom shaft rooms only. For height 3 this adds none. Below height 3
		// the top and bottom rooms would share a depth or be out of order.
		for (int depth = m.top + 2; depth < m.top + m.height - 1; depth++)
			d.specialRooms = Add(d.specialRooms, new Dungeon.SpecialRoomPlacement {room = ShaftRoom(1), branch = Branch.GnomishMines, depth = depth});
		d.specialRooms = Add(d.specialRooms, new Dungeon.SpecialRoomPlacement {room = ShaftRoom(2), branch = Branch.GnomishMines, depth = m.top + m.height - 1});
		// The wine cellar, laid last at the right end of the depth below the machine room (the generation sets m.wineCellar)
		d.specialRooms = Add(d.specialRooms, new Dungeon.SpecialRoomPlacement {room = WineCellar, branch = Branch.GnomishMines, depth = m.top + 1, last = true});
		// The trains, placed by the generation at its rate only: none at random
		AddSpecialWalls(d, Branch.GnomishMines, TrainInfo, TrainExitInfo);
		// This must come after AddSpecialWalls, overriding the rate it set, so trains appear only
		// at trainRate.
		d.branchSpecialWalls[(int)Branch.GnomishMines].baseRate = 0;
		// These keys must match the resource names that TrainInfo gives the TrainController.
		Host.prefabs["Gnomish/Train/TunnelLeft"] = TunnelLeft;
		Host.prefabs["Gnomish/Train/TunnelRight"] = Blank("TunnelRight", ref tunnelRight);
		Host.prefabs["Gnomish/Train/Track"] = Blank("Track", ref track);
	}

	// Prefabs (made once)

	static Room machineRoom, wineCellar;
	/// <summary>
	/// One room per kind, indexed by kind 0 to 2.
	/// </summary>
	static Room[] shaftRooms = new Room[3];
	static SpecialWallsInfo train, trainExit;
	static GameObject tunnelLeft, tunnelRight, track, boots;

	static GameObject BootsPrefab { get { return boots ? boots : boots = ItemPrefab<Armour>("Boots", new Vector3(0.3f, 0.3f, 0.2f)); } }

	// A trigger volume on the layer rays pass through, its box centred on the object at (x, y) of the parent, in the
	// creatures' plane
	static GameObject Volume(GameObject parent, string name, float x, float y, Vector3 size) {
		// z = 1 is the creatures' plane, so they walk into the box. The ignore-raycast layer keeps
		// it out of ray tests.
		GameObject go = Child(parent, name, new Vector3(x, y, 1), Layers.IgnoreRaycast);
		BoxCollider bc = go.AddComponent<BoxCollider>();
		bc.isTrigger = true;
		bc.size = size;
		return go;
	}

	static Animation Animated(GameObject go, string clip, WrapMode wrap) {
		Animation anim = go.AddComponent<Animation>();
		anim.clip = new AnimationClip {name = clip, length = 1f, wrapMode = wrap};
		anim.AddClip(anim.clip, clip);
		// The clip is only registered. It plays when a component starts it, not when the object
		// wakes.
		anim.playAutomatically = false;
		return anim;
	}

	// The machine room, 16 wide, passed through left to right: the valve on the steam pipe drives the generator, whose
	// cables feed the lamps; a leaking pipe blows steam at who passes under it
	static Room MachineRoom { get {
		return machineRoom ? machineRoom : machineRoom = SpecialRoom("MachineRoom", 16, RoomConnectionConstraint.LeftRightOnly, r => {
			GameObject go = r.gameObject;
			GameObject valveObject = Volume(go, "Valve", 6, 1.2f, new Vector3(2.5f, 2.5f, 2));
			valveObject.AddComponent<MeshRenderer>().sharedMaterial = Blank();
			ValveTap valve = valveObject.AddComponent<ValveTap>();
			// The generator is handed this same Animation, so it follows the turning of the valve.
			valve.clickToToggle = Animated(valveObject, "ValveTurn", WrapMode.Loop);
			valve.onAngle = new Vector3(0, 0, 180);
			GameObject steam = Child(go, "Steam", new Vector3(9, 3, 1.5f), Layers.NoCollide);
			valve.onParticles = new ParticleSystem[] {steam.AddComponent<ParticleSystem>()};
			GameObject generatorObject = Child(go, "Generator", new Vector3(9, 0, 2), Layers.NoCollide);
			VoltageGeneratorAnimated generator = generatorObject.AddComponent<VoltageGeneratorAnimated>();
			generator.driveFrom = valve.clickToToggle;
			GameObject lampsObject = Child(go, "Lamps", Vector3.zero, Layers.NoCollide);
			LightController lamps = lampsObject.AddComponent<LightController>();
			var records = new List<LightController.LightPowerRecord>();
			foreach (float x in new float[] {3, 13}) {
				Light lamp = Child(lampsObject, "Lamp", new Vector3(x, 4, 1.5f), Layers.NoCollide).AddComponent<Light>();
				lamp.range = 8;
				// Each lamp is tied to a range of 0 to 1 volts.
				records.Add(new LightController.LightPowerRecord {light = lamp, minVolts = 0, maxVolts = 1});
			}
			lamps.lights = records.ToArray();
			PowerCables cables = Child(go, "Cables", new Vector3(11, 2, 2), Layers.NoCollide).AddComponent<PowerCables>();
			cables.from = generator;
			cables.to = lamps;
			TriggerEffect vent = Volume(go, "SteamVent", 12, 1.5f, new Vector3(2, 3, 2)).AddComponent<TriggerEffect>();
			vent.onEnterEffect = EffectObject<Message>("SteamJet");
			vent.onEnterEffect.GetComponent<Message>().messageYou = "A jet of steam hisses from a leaking pipe.";
		});
	} }

	// A room of the mine shaft (0 the top, holding the lift; 1 between; 2 the bottom), 12 wide, entered from the right only:
	// the shaft against its left wall (x 0 to 4), the lift's cage in it (its middle at 2, its controls up at 1 and down at
	// 3), the lever that calls the lift at 7, and at the way in a word of what is here
	static Room ShaftRoom(int kind) {
		// Cached per kind. A kind outside 0 to 2 throws an index error.
		if (shaftRooms[kind]) return shaftRooms[kind];
		return shaftRooms[kind] = SpecialRoom(kind == 0 ? "MineShaftTop" : kind == 1 ? "MineShaft" : "MineShaftBottom", 12, RoomConnectionConstraint.RightOnly, r => {
			GameObject go = r.gameObject;
			GameObject shaftObject = Child(go, "Shaft", Vector3.zero, Layers.NoCollide);
			MineShaft shaft = shaftObject.AddComponent<MineShaft>();
			shaft.bottom = kind == 2;
			Child(shaftObject, "DriveBelt", new Vector3(2, 4, 2), Layers.NoCollide).AddComponent<MeshRenderer>().sharedMaterial = Blank();
			// Only the top room holds the lift. The rooms below share it, and it leaves its room
			// when that room is put away.
			if (kind == 0) {
				shaft.lift = Child(shaftObject, "Lift", new Vector3(2, 0, 0), Layers.NoCollide);
				shaft.lift.AddComponent<UnparentFromRoom>(); // not put away with the room it starts in
				Child(shaft.lift, "Cage", Vector3.zero, Layers.NoCollide).AddComponent<MeshRenderer>().sharedMaterial = Blank();
				foreach (bool up in new bool[] {true, false}) {
					// The lift's middle sits at x 2 in the room, so Up at -1 lands at 1 and Down
					// at +1 lands at 3.
					GameObject control = Volume(shaft.lift, up ? "Up" : "Down", up ? -1 : 1, 1, new Vector3(2, 2, 2));
					LiftControl lc = control.AddComponent<LiftControl>();
					lc.lift = shaft.lift;
					lc.up = up;
					lc.meshFilter = control.AddComponent<MeshFilter>();
					lc.onMesh = new Mesh {name = "LiftControlOn"};
					lc.offMesh = new Mesh {name = "LiftControlOff"};
				}
			}
			GameObject lever = Volume(go, "Lever", 7, 1, new Vector3(3, 2, 2));
			Animated(lever, "LeverPull", WrapMode.Once);
			lever.AddComponent<Lever>();
			TriggerPlayerCommand sign = Volume(go, "Sign", 11, 1.5f, new Vector3(2, 3, 2)).AddComponent<TriggerPlayerCommand>();
			sign.command = "QuickMessage";
			sign.arg = "A lift cage hangs in a mine shaft here. A lever beside it calls the lift.";
		});
	}

	// The wine cellar, 12 wide, entered from the left only, through a locked door that the wine cellar key opens: three rats
	// in it, tagged as the beasts the gnome king wants slain (BranchInfoGnomishMines.AllBeastsKilled)
	static Room WineCellar { get {
		return wineCellar ? wineCellar : wineCellar = SpecialRoom("WineCellar", 12, RoomConnectionConstraint.LeftOnly, r => {
			r.SetLeftDoorExtra(true, true, "wine cellar key");
			// Three separate rats, each tagged "winecellarbeast" so the branch can count them as
			// killed.
			for (int i = 0; i < 3; i++) r.AddCreatureExtra(new string[] {"sewer rat"}, null, new string[] {"winecellarbeast"});
		});
	} }

	// The train's special walls: where it leaves from, at the right end of a room, and where it arrives, at the left end of
	// the next room
	static SpecialWallsInfo TrainInfo { get {
		return train ?? (train = SpecialWall<TrainController>("Train", 1, 0, (t, go) => {
			t.leftTunnelResource = "Gnomish/Train/TunnelLeft";
			t.rightTunnelResource = "Gnomish/Train/TunnelRight";
			t.extraTrackResource = "Gnomish/Train/Track";
			t.driverMonsterType = "gnome";
		}));
	} }

	static SpecialWallsInfo TrainExitInfo { get {
		return trainExit ?? (trainExit = SpecialWall<TrainExit>("TrainExit", 1, 0, (t, go) => {}));
	} }

	// The tunnel the train comes out of: "TrainController/Train" the train (its travel and its wheels), "CabinBase" its
	// cabin with the driver's place and what the train runs down
	static GameObject TunnelLeft { get {
		if (tunnelLeft) return tunnelLeft;
		tunnelLeft = Host.NewAsset("TunnelLeft");
		GameObject controller = Child(tunnelLeft, "TrainController", Vector3.zero, Layers.NoCollide);
		GameObject trainObject = Child(controller, "Train", Vector3.zero, Layers.NoCollide);
		trainObject.AddComponent<MeshRenderer>().sharedMaterial = Blank();
		Animation anim = Animated(trainObject, "TrainTravel", WrapMode.Once);
		// Set after Animated, which gives every clip a length of 1. The travel lasts 2.
		anim.clip.length = 2;
		// A second clip on the same Animation, looping while the train moves.
		anim.AddClip(new AnimationClip {name = "WheelsTurn", length = 1f, wrapMode = WrapMode.Loop}, "WheelsTurn");
		GameObject cabin = Child(trainObject, "CabinBase", new Vector3(1, 0.5f, 2), Layers.NoCollide);
		Child(cabin, "DriverPosition", new Vector3(0, 0.3f, 0), Layers.NoCollide);
		Child(cabin, "KillerCollider", new Vector3(1, 0.5f, 0), Layers.NoCollide).AddComponent<KillerCollider>().deathDescription = "the train runs %c down";
		// Filled only after every child is added, so the whole tunnel goes into the level at once.
		Scenes.Fill(tunnelLeft);
		return tunnelLeft;
	} }
}

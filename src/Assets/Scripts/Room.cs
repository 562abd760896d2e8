/// The Room class manages a map layout and also acts as a container in the scene hierarchy for all items in the room.
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

[Serializable]
public partial class Room : MonoBehaviour {
	/// <summary>
	/// Starts as Unknown. UpdateVisibility leaves Unknown alone, so the room stays Unknown until
	/// SetEnabledSingleRoom, StartRoom or DeserializeEarly sets it. Several checks in this class
	/// compare with &gt;= Dark or &gt;= Light, so they depend on the order of the Visibility
	/// values.
	/// </summary>
	[NonSerialized] // serialized
	public Visibility visibility = Visibility.Unknown;
	/// <summary>
	/// Chooses what BuildLights creates. None and MagicDark create nothing, Original places the
	/// regular fixtures along the room, and MagicLight places one magic light at the centre.
	/// </summary>
	[NonSerialized] // serialized
	private RoomLighting lighting = RoomLighting.None;
	/// <summary>
	/// UpdateVisibility switches this on only when currentDim is below 0.01, which means the room
	/// is practically fully dimmed.
	/// </summary>
	public GameObject lightBlocker;
	/// <summary>
	/// Resume clears this on the room's first activation and only then runs CreateSpecials, so
	/// special extras are spawned once per room. DeserializeEarly restores it from a save.
	/// </summary>
	private bool firstEnabled = true;
	/// <summary>
	/// PlayerEnter clears this. Update only spawns extra creatures in rooms where it is false.
	/// </summary>
	private bool neverVisited = true;
	[NonSerialized] // serialized
	public bool magicMapped;
	/// <summary>
	/// Number of flow steps SetEnabledInRange walks out from the player's room. Rooms reached at
	/// the last step get r = 0 and are suspended.
	/// </summary>
	[NonSerialized] // not serialized
	public static int enableRange = 8;
	/// <summary>
	/// Extra margin added to half a creature's xSize when SetCreatureInRoom decides whether the
	/// creature has reached a door.
	/// </summary>
	[NonSerialized] // not serialized
	public static float creatureMinDoorDistance = 0.1f;
	[NonSerialized] // not serialized
	public static readonly float roomHeight = 8f;
	/// <summary>
	/// Main generation stream. SetRandom seeds crnd from it, and both streams are saved and
	/// restored.
	/// </summary>
	[NonSerialized] // serialized
	public RandomStream rnd;
	[NonSerialized] // serialized
	public RandomStream crnd;
	[NonSerialized] // not serialized
	public Branch branch;
	[NonSerialized] // not serialized
	public DungeonParts parts;
	/// <summary>
	/// Player time of the last extra-spawn check in Update. A value of zero or less means no check
	/// has run yet, and the first check only starts the clock.
	/// </summary>
	private float lastUpdateTime;
	/// <summary>
	/// AddRoomFeature appends to this array in call order. Save and load match features by index,
	/// so generation must recreate them in the same order.
	/// </summary>
	private RoomFeature[] features;
	public RoomConnectionConstraint connectivity = RoomConnectionConstraint.Any;
	/// <summary>
	/// SetLights only pushes the current dim to lights while this is false, and Dimmer snaps
	/// straight to its target while it is true.
	/// </summary>
	[NonSerialized] // not serialized
	public bool suspended = true; // true until first enabled; then only true while suspended
	/// <summary>
	/// Objects owned by the room that Suspend and Resume switch on and off explicitly. Resume drops
	/// both lists after reactivating their objects, so each list only holds objects added since the
	/// last resume.
	/// </summary>
	private List<Item> suspendedItems;
	private List<Creature> suspendedCreatures;
	
	public virtual string DebugInfo() {
		return visibility.ToString() +
			(!suspended ? " !suspended" : " suspended") +
			(!neverVisited ? " seen" + " currentDim=" + currentDim : " unseen");
	}
	public virtual bool EverVisited() { return !neverVisited; }
	public virtual bool EverEnabled() { return !firstEnabled; }
	/// <summary>
	/// Vertical links are allowed only when connectivity is Any. LeftOnly still allows left, and
	/// RightOnly still allows right.
	/// </summary>
	public virtual bool UpAllowed() { return connectivity == RoomConnectionConstraint.Any; }
	public virtual bool DownAllowed() { return connectivity == RoomConnectionConstraint.Any; }
	public virtual bool LeftAllowed() { return connectivity != RoomConnectionConstraint.RightOnly; }
	public virtual bool RightAllowed() { return connectivity != RoomConnectionConstraint.LeftOnly; }
	/// <summary>
	/// Writes the state that generation can't rebuild. Only the left door is written, and Build
	/// links that same door into the left neighbour's doorRight, so each shared door is saved once,
	/// by the room on its right.
	/// </summary>
	public virtual void SerializeTo(TextTree t) {
		// The third argument is the same value DeserializeEarly uses as its default when reading
		// the key back.
		t.Add("visibility", (int)visibility, (int)Visibility.Light);
		t.Add("lighting", (int)lighting, (int)RoomLighting.Original);
		t.Add("firstEnabled", firstEnabled);
		t.Add("lastUpdateTime", lastUpdateTime);
		t.Add("neverVisited", neverVisited);
		// magicMapped is written only while the room is unvisited.
		if (neverVisited) {
			t.Add("magicMapped", magicMapped);
		}
		t.Add("rnd", rnd);
		t.Add("crnd", crnd);
		// Passages skip features and special walls, and DeserializeLate skips them in the same
		// way.
		if (!isPassage) {
			if (features != null) {
				TextTree fs = t.Add("features");
				fs.Add("count", features.Length);
				// Each feature goes under its index, next to a "count" entry that DeserializeLate
				// checks against the features generation has recreated.
				for (int i = 0; i < features.Length; i++) {
					var ft = fs.Add(i.ToString());
					features[i].SerializeTo(ft);
				}
			}
			if (specialWalls.Length > 0) {
				TextTree sws = t.Add("specialWalls");
				for (int i = 0; i < specialWalls.Length; i++) {
					var ft = sws.Add(i.ToString());
					specialWalls[i].SerializeTo(ft);
				}
			}
		}
		if (doorLeft)
			doorLeft.SerializeTo(t.Add("doorLeft"));
    }
	/// <summary>
	/// First load pass. It restores scalars, random streams and the left door into a freshly
	/// generated room, which is why firstEnabled must still be true here. alternateMaterials is
	/// cached because a room saved as already enabled won't pass through Resume's first-enable
	/// branch.
	/// </summary>
	public virtual void DeserializeEarly(TextTree t) {
		visibility = (Visibility)t.GetInt("visibility", (int)Visibility.Light);
		lighting = (RoomLighting)t.GetInt("lighting", (int)RoomLighting.Original);
		if (!firstEnabled)
			Debug.LogError("First Enabled already false!", this);
		firstEnabled = t.GetBoolean("firstEnabled");
		lastUpdateTime = t.GetFloat("lastUpdateTime", 0);
		neverVisited = t.GetBoolean("neverVisited");
		magicMapped = t.GetBoolean("magicMapped");
		rnd = t.GetRandomStream("rnd");
		crnd = t.GetRandomStream("crnd");
		if (doorLeft)
			doorLeft.Deserialize(t.Subtree("doorLeft"));
		alternateMaterials = GetComponentsInChildren<AlternateMaterials>(true);
	}
	/// <summary>
	/// Second load pass, run once features and special walls exist. It only restores their state by
	/// index and logs when the saved feature count differs from what generation produced.
	/// </summary>
	public virtual void DeserializeLate(TextTree t) {
		if (!isPassage) {
			TextTree fs = t.Subtree("features");
			if (fs != null) {
				if (features == null || features.Length != fs.GetInt("count")) {
					Debug.LogError("Room features inconsistent. Created after Dungeon generation???");
				}
				for (int i = 0; i < features.Length; i++) {
					var ft = fs.Subtree(i.ToString());
					features[i].Deserialize(ft);
				}
			} else {
				if (features != null) {
					Debug.LogError("Room features inconsistent.");
				}
			}
			if (specialWalls.Length > 0) {
				TextTree sws = t.Subtree("specialWalls");
				for (int i = 0; i < specialWalls.Length; i++) {
					var ft = sws.Subtree(i.ToString());
					specialWalls[i].Deserialize(ft);
				}
			}
		}
	}
	
	/// <summary>
	/// IsLit reflects the current dimmed visibility. HasLight only says whether a light source is
	/// configured.
	/// </summary>
	public virtual bool IsLit() { return visibility == Visibility.Light; }
	public virtual bool HasLight() {
		return 
			lighting == RoomLighting.Original ||
			lighting == RoomLighting.MagicLight;
	}
	public virtual void SetBasicLight(bool on) {
	}
	/// <summary>
	/// An unbuilt room only records the setting here, because Build calls BuildLights itself later.
	/// </summary>
	public virtual void SetInitialLighting(bool on) {
		lighting = on ? RoomLighting.Original : RoomLighting.None;
		if (built)
			BuildLights();
	}
	public virtual void BuildLights() {
		switch (lighting) {
		case RoomLighting.None:
		case RoomLighting.MagicDark:
			return;
		case RoomLighting.Original: {
			// original lights
			int numLights = Mathf.FloorToInt(width / (!isPassage ? parts.lightSpacing : parts.lightSpacingPassage));
			float lw;
			if (numLights == 1) {
				lw = x + width / 2;
			} else {
				lw = x + 1.5f + (width - 4) * 1f / (numLights + 2);
			}
			for (int i = 0; i < numLights; i++) {
				float pos = lw;
				// A light is not placed over a special wall unless the wall's type sets addLights.
				// When it is placed, PushLights returns the vertical offset applied to it.
				SpecialWalls sw = SpecialWallsAt(pos);
				float wallOffsetY = 0;
				if (!sw || sw.type.addLights) {
					if (sw)
						wallOffsetY = sw.PushLights();
					GameObject lgo = null;
					if (isPassage)
						lgo = parts.LightPassage(pos, (float)depth);
					else
						lgo = parts.Light(pos, (float)depth);
					if (wallOffsetY != 0) {
						lgo.transform.position = lgo.transform.position + new Vector3(0, wallOffsetY, 0);
					}
				}
				lw += (width - 3) / numLights;
			}
			// Gathers every Light under the room, inactive ones included, so lights belonging to
			// other children are also tracked and dimmed.
			var l = gameObject.GetComponentsInChildren<Light>(true);
			if (l.Length > 0)
				SetLights(l);
			} break;
		case RoomLighting.MagicLight: {
			// Height is 3 above the room origin for rooms and 2 for passages, with x moved to the
			// room's horizontal centre.
			Vector3 vect3 = transform.position + new Vector3(0, !isPassage ? 3f : 2f, 0.5f);
			vect3.x = x + width/2;
			GameObject lgo = (GameObject)Instantiate(Dungeon.instance.magicLightPrefab, vect3, Quaternion.identity);
			lgo.transform.parent = transform;
			SetLights(new Light[] {
				lgo.GetComponentInChildren<Light>()});
			} break;
		}
	}
	/// <summary>
	/// Does nothing if the room is already in the requested magic state. Otherwise SetLights with
	/// an empty array destroys the current lights before the new state is built, and Dim(1) then
	/// fades the room in.
	/// </summary>
	public virtual void SetMagicLight(bool light) {
		if (lighting == (light ? RoomLighting.MagicLight : RoomLighting.MagicDark))
			return;
		SetLights(new Light[0]);
		lighting = light ? RoomLighting.MagicLight : RoomLighting.MagicDark;

		BuildLights();
		Dim(1f);
	}
	/// <summary>
	/// Replaces the tracked lights. Any old light missing from newlights is destroyed, together
	/// with every ParticleEmitter under the light's parent, such as torch smoke.
	/// </summary>
	void SetLights(Light[] newlights) {
		if (lights != null)
			for (int i = 0, il = lights.Length; i < il; i++) {
				if (Array.IndexOf(newlights, lights[i]) < 0) {
					var smokes = lights[i].transform.parent.GetComponentsInChildren(typeof(ParticleEmitter));
					for (int j = 0, jl = smokes.Length; j < jl; j++) {
						Destroy(smokes[j].gameObject);
					}
					Destroy(lights[i].gameObject);
				}
			}
		lights = newlights;
		// Visibility depends on whether any lights remain, so it is recomputed right after the
		// swap.
		UpdateVisibility();
		// A suspended room doesn't push its dim now. Resuming goes through SetEnabledSingleRoom,
		// which calls Dim.
		if (lights != null && !suspended) {
			for (int i = 0; i < lights.Length; i++) {
				lights[i].gameObject.SendMessage("Dim", currentDim);
			}
		}
	}
	/// <summary>
	/// Maps currentDim to visibility. Below 0.5 the room is Disabled. Otherwise it is Light with
	/// lights or Dark without, so a lit room at dim 0.4 reads as Disabled.
	/// </summary>
	public virtual void UpdateVisibility() {
		if (visibility == Visibility.Unknown)
			return;
		if (currentDim < 0.5f) {
			visibility = Visibility.Disabled;
		} else {
			visibility = (lights == null || lights.Length == 0) ? Visibility.Dark : Visibility.Light;
		}
		if ((bool)lightBlocker) lightBlocker.SetActive (currentDim < 0.01f);
	}
	
	// Exit holes
	[NonSerialized] // not serialized
	public int index; // used and cleared by dungeon builder code
	[NonSerialized] // not serialized
	public const int maxVHole = 4;
	[NonSerialized] // not serialized
	public const float holePosOffset = 2f;
	/// <summary>
	/// Up and down holes are kept packed at the front of each array and sorted by holePos. Every
	/// loop over them stops at the first null slot.
	/// </summary>
	[NonSerialized] // not serialized
	public RoomVerticalConnection[] up = new RoomVerticalConnection[maxVHole];
	[NonSerialized] // not serialized
	public RoomVerticalConnection[] down = new RoomVerticalConnection[maxVHole];
	/// <summary>
	/// Clears slots from the front up to the first null, which empties the whole packed list.
	/// </summary>
	public virtual void UnmarkHolesUp() {
		for (int i = 0; i < maxVHole && up[i] != null; i++)
			up[i] = null;
	}
	public virtual void UnmarkHolesDown() {
		for (int i = 0; i < maxVHole && down[i] != null; i++)
			down[i] = null;
	}
	/// <summary>
	/// Sorted insert. The search finds the first slot whose hole is not left of pos, later entries
	/// move one slot toward the end, and the new connection goes into the freed slot with pos
	/// truncated to int. Example: holes at 3 and 9 with pos 6 gives i = 1, moves 9 into slot 2 and
	/// puts 6 in slot 1.
	/// </summary>
	public virtual void MarkHoleUp(float pos, Room destination, bool ladder) {
		int i = 0;
		for (; up[i] != null && up[i].holePos < pos; i++) {}
		if (up[i] != null) {
			for (int j = maxVHole-1; j != i; j--)
				up[j] = up[j-1];
		}
		up[i] = new RoomVerticalConnection(destination, (int)pos, ladder);
	}
	/// <summary>
	/// Same sorted insert as MarkHoleUp, but for holes in the floor.
	/// </summary>
	public virtual void MarkHoleDown(float pos, Room destination, bool ladder) {
		int i = 0;
		for (; down[i] != null && down[i].holePos < pos; i++) {}
		if (down[i] != null) {
			for (int j = maxVHole-1; j != i; j--)
				down[j] = down[j-1];
		}
		down[i] = new RoomVerticalConnection(destination, (int)pos, ladder);
	}
	
	// Horizontal connections
	public Light[] lights;
	
	/// <summary>
	/// Horizontal neighbours. Rooms and passages form left-right chains through these links, which
	/// the flows and IsVisiblyXConnectedTo walk.
	/// </summary>
	private Room roomLeft, roomRight;
	private Door doorLeft, doorRight;
	
	public virtual void SetLeftPath(Room r) { roomLeft = r; }
	public virtual void SetRightPath(Room r) { roomRight = r; }
	/// <summary>
	/// If position cells already exist, the door's right-side cell is this room's first cell.
	/// Otherwise CalculatePositionInfo makes the same link later.
	/// </summary>
	public virtual void SetLeftDoor(Door door) {
		doorLeft = door;
		if (positionInfo != null) {
			doorLeft.positionInfoR = positionInfo[0];
			doorLeft.UpdatePositionInfo();
		}
	}
	/// <summary>
	/// The door's left-side cell is this room's last cell, the mirror of SetLeftDoor.
	/// </summary>
	public virtual void SetRightDoor(Door door) {
		doorRight = door;
		if (positionInfo != null) {
			doorRight.positionInfoL = positionInfo[positionInfo.Length-1];
			doorRight.UpdatePositionInfo();
		}
	}
	
	public virtual Door DoorLeft() { return doorLeft; }
	public virtual Door DoorRight() { return doorRight; }
	
	public virtual Room PathLeft() { return roomLeft; }
	public virtual Room PathRight() { return roomRight; }
	/// <summary>
	/// Uses Unity's object-to-bool conversion, so a destroyed neighbour counts as no path.
	/// </summary>
	public virtual bool HasPathLeft() { return roomLeft; }
	public virtual bool HasPathRight() { return roomRight; }
	// A path that light and walkers go through: no closed door in the way
	public virtual bool HasOpenPathLeft() { return roomLeft && (!doorLeft || doorLeft.isOpen); }
	public virtual bool HasOpenPathRight() { return roomRight && (!doorRight || doorRight.isOpen); }

	/// <summary>
	/// A room with zero or one exit, counting both horizontal neighbours and every up and down
	/// hole.
	/// </summary>
	public virtual bool IsDeadEnd() { return TotalExits() <= 1; }
	public virtual int TotalExits() {
		int n = 0;
		if (roomLeft) n++;
		if (roomRight) n++;
		int i = 0;
		for (; i < maxVHole && up[i] != null; i++) ++n;
		i = 0;
		for (; i < maxVHole && down[i] != null; i++) ++n;
		return n;
	}
	
	/// <summary>
	/// Centre height is 3 above the floor in rooms and 1.5 in passages.
	/// </summary>
	public virtual Vector3 Center() {
		return new Vector3(x + width/2, FloorY() + (!isPassage ? 3f : 1.5f), 0);
	}
	/// <summary>
	/// A box spanning the room's width and roomHeight (8), 3 units deep, used by OnScreen.
	/// </summary>
	public virtual Bounds SpaceBounds() {
		return new Bounds(Center(), new Vector3(width, roomHeight, 3));
	}
	public virtual bool OnScreen() {
		return UI.OnScreen(SpaceBounds());
	}
	
	// Flags
	[NonSerialized] // not serialized
	public float x; // left
	[NonSerialized] // not serialized
	public int depth;
	/// <summary>
	/// World units wide. CalculatePositionInfo makes one cell per whole unit, so width 12.7 gives
	/// 12 cells.
	/// </summary>
	public float width;
	/// <summary>
	/// CalculatePositionInfo applies this to teleportAllowed on this room, and for
	/// HorizontallyVisible on the whole left and right chains.
	/// </summary>
	public TeleportPrevention teleportPrevention = TeleportPrevention.None;
	[NonSerialized] // not serialized
	public bool teleportAllowed = true;
	[NonSerialized] // not serialized
	public int knownSet; // which visibility set of rooms is this in?
	[NonSerialized] // not serialized
	public bool isPassage;
	
	// map flow internal
	private bool flowFlag;
	/// <summary>
	/// flowFlag marks rooms visited by SetEnabledInRange, FindConnectedRoomFlow and
	/// TextNavigationFlowTo, and each caller must clear it afterwards or later searches would skip
	/// those rooms. The recursion only continues through marked rooms, and every marked room was
	/// reached from the origin through marked rooms, so clearing from the origin reaches them all.
	/// </summary>
	private void ClearFlow() {
		if (flowFlag) {
			flowFlag = false;
			for (int i = 0; i < maxVHole && up[i] != null; i++)
				up[i].room.ClearFlow();
			for (int i = 0; i < maxVHole && down[i] != null; i++)
				down[i].room.ClearFlow();
			if (roomLeft) roomLeft.ClearFlow();
			if (roomRight) roomRight.ClearFlow();
		}
	}
	
	/// <summary>
	/// An item is kept and deactivated while a game is loading, when the room is built, or when the
	/// item isn't unbuildable. An unbuildable item arriving at an unbuilt room is destroyed, since
	/// the room will regenerate its contents.
	/// </summary>
	public virtual void AddSuspendedObject(Item it) {
		if (Dungeon.loadingGame || built || !it.IsUnbuildable()) {
			if (suspendedItems == null)
				suspendedItems = new List<Item>();
			suspendedItems.Add(it);
			it.SetActive(false);
		} else {
			Destroy(it.gameObject);
		}
	}
	/// <summary>
	/// An unbuildable creature in an unbuilt room is reduced to its monsterType in unbuiltCreatures
	/// and destroyed. BuildCreatures regenerates it the next time the room is built.
	/// </summary>
	public virtual void AddSuspendedObject(Creature c) {
		if (built || !c.IsUnbuildable()) {
			if (suspendedCreatures == null)
				suspendedCreatures = new List<Creature>();
			suspendedCreatures.Add(c);
			c.SetActive(false);
		} else {
			if (unbuiltCreatures != null)
				unbuiltCreatures = Utility.AddArrays(unbuiltCreatures, new MonsterType[]{c.monsterType});
			else {
				unbuiltCreatures = new MonsterType[1];
				unbuiltCreatures[0] = c.monsterType;
			}
			Destroy(c.gameObject);
		}
	}
	
	/// <summary>
	/// Drops the lights to zero dim at once and caps visibility at Disabled, then hides the room
	/// and its tracked objects.
	/// </summary>
	void Suspend() {
		if (lights != null && lights.Length > 0) {
			currentDim = 0;
			targetDim = 0;
			for (int i = 0; i < lights.Length; i++) {
				lights[i].SendMessage("Dim", currentDim);
			}
		}
		
		// make sure we aren't at too high a visibility!
		if (visibility >= Visibility.Dark)
			visibility = Visibility.Disabled;
		
		suspended = true;
		// Deactivating the room also stops its Mapper and Dimmer coroutines, and OnEnable starts
		// them again.
		gameObject.SetActive(false);
		
		// Tracked creatures and items are switched off explicitly as well.
		if (suspendedCreatures != null) {
			foreach (Creature c in suspendedCreatures) {
				c.SetActive(false);
			}
		}
		if (suspendedItems != null) {
			foreach (Item it in suspendedItems) {
				it.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Activates the room even when it isn't suspended, but only a suspended room goes on to build,
	/// restore objects and refresh visibility.
	/// </summary>
	public virtual void Resume() {
		gameObject.SetActive(true);
		if (!suspended)
			return;
		// Building first lets BuildCreatures and special walls set up before the tracked objects
		// are shown again.
		if (!built)
			Build();
		suspended = false;
		if (suspendedCreatures != null) {
			foreach (Creature c in suspendedCreatures) {
				// Skips tracked objects that were destroyed while the room was suspended.
				if (c) {
					c.SetActive(true);
				}
			}
			suspendedCreatures = null;
		}
		if (suspendedItems != null) {
			foreach (Item it in suspendedItems) {
				if (it) {
					it.SetActive(true);
				}
			}
			suspendedItems = null;
		}
		
		UpdateVisibility();
		
		// First activation only. Special extras are spawned, the alternate materials are cached
		// after that so objects from CreateSpecials are included, special walls and the minimap
		// are told, and Dungeon gets its per-room coroutine.
		if (firstEnabled) {
			CreateSpecials();
			alternateMaterials = GetComponentsInChildren<AlternateMaterials>(true);
			firstEnabled = false;
			foreach (var sw in specialWalls) {
				sw.FirstEnabled();
			}
			Minimap.instance.UpdateSpecialWalls();
			StartCoroutine(Dungeon.instance.RoomFirstEnabled(this));
		}
	}
	
	// Fade in and out
	[NonSerialized] // not serialized
	public const int litRange = 3; // rooms within the range of the player's normal torch are lit
	/// <summary>
	/// currentDim runs from 0 (dark) to 1 (full), and Dimmer moves it toward targetDim. dimTime is
	/// the number of seconds a full 0-to-1 fade takes.
	/// </summary>
	private float currentDim;
	private float targetDim;
	private float dimTime = .5f;
	/// <summary>
	/// Fades currentDim toward targetDim once per frame and sends each step to every light. A
	/// suspended room snaps to the target. A room without a light array also snaps.
	/// </summary>
	IEnumerator Dimmer() {
		bool yes = true;

		if (lights != null) {
			while (currentDim != targetDim) {
				if (suspended == yes) {
					currentDim = targetDim;
					break;
				}
				yield return null;
				
				// Step size is deltaTime / dimTime. With dimTime 0.5 that is 2 per second, about
				// 0.033 per frame at 60 frames per second, and each step is clamped so it can't
				// overshoot.
				if (currentDim < targetDim) {
					currentDim = currentDim + Time.deltaTime / dimTime;
					if (currentDim > targetDim)
						currentDim = targetDim;
				} else if (currentDim > targetDim) {
					// While fading down below 0.8 the room is marked Dark, and UpdateVisibility
					// right after recomputes the value from currentDim.
					if (currentDim < .8f)
						visibility = Visibility.Dark;
					currentDim = currentDim - Time.deltaTime / dimTime;
					if (currentDim < targetDim)
						currentDim = targetDim;
				}
				
				for (int i = 0; i < lights.Length; i++) {
					lights[i].SendMessage("Dim", currentDim);
				}
				UpdateVisibility();
			}
			for (int i = 0; i < lights.Length; i++) {
				lights[i].SendMessage("Dim", currentDim);
			}
		} else
			currentDim = targetDim;
		
		// A fully faded room that still reads Dark or Light is dropped to Disabled.
		if (currentDim == 0 && visibility >= Visibility.Dark)
			visibility = Visibility.Disabled;
		UpdateVisibility();
	}
	AlternateMaterials[] alternateMaterials;
	/// <summary>
	/// Resends the current dim to every light and expects lights to be set.
	/// </summary>
	public virtual void ForceDimmerUpdate() {
		for (int i = 0; i < lights.Length; i++) {
			lights[i].SendMessage("Dim", currentDim);
		}
	}
	/// <summary>
	/// A room with lights and a new target fades through Dimmer, which only starts while the object
	/// is active, because OnEnable starts Dimmer anyway. A room without lights, or with an
	/// unchanged target, snaps currentDim at once.
	/// </summary>
	void Dim(float dim) {
		if (lights != null && lights.Length > 0 && targetDim != dim) {
			StopCoroutine("Dimmer");
			targetDim = dim;
			if (gameObject.activeSelf)
				StartCoroutine(Dimmer());
		} else {
			currentDim = dim;
			targetDim = dim;
			UpdateVisibility();
		}
	}
	
	/// <summary>
	/// r = 99 is above any threshold, so the room resumes, and light false makes Dim(0) leave it
	/// unlit.
	/// </summary>
	public virtual void SetEnabledForDebug() {
		SetEnabledSingleRoom(99, false);
	}
	
	/// <summary>
	/// built is set by Build and InitSpecialRoom and cleared by Unbuild. Only special rooms have
	/// unbuildable false, which makes Unbuild keep their contents. topBuiltLayer and
	/// bottomBuiltLayer record the depth range built so far, which PlayerEnter uses to unbuild far
	/// layers.
	/// </summary>
	private bool built;
	private bool unbuildable = true; // set to false only for special room
	[NonSerialized] // not serialized
	private static int topBuiltLayer;
	[NonSerialized] // not serialized
	private static int bottomBuiltLayer;
	MonsterType[] unbuiltCreatures;
	[NonSerialized] // not serialized
	public static bool quickDarkTute;
	
	public virtual bool IsBuilt() { return built; }
	/// <summary>
	/// Builds at most once per Unbuild. It records the depth, generates room parts (except for the
	/// start room), turns a placeholder left door into a built one, then adds lights, pending
	/// creatures and special walls.
	/// </summary>
	public virtual void Build() {
		if (built)
			return;
		built = true;
		if (depth < topBuiltLayer)
			topBuiltLayer = depth;
		if (depth > bottomBuiltLayer)
			bottomBuiltLayer = depth;
		
		if (this != Dungeon.instance.startRoom) {
			if (parts == null)
				Debug.LogError("NO PARTS", this);
			parts.SetCurrentParent(gameObject);
			Dungeon.instance.GenerateRoomParts(parts, this, true);
		}

		// The replacement door copies the old door's state at the same x. The left neighbour's
		// doorRight is repointed because both rooms reference the same door object.
		if (doorLeft && !doorLeft.built) {
			var newDoor = parts.MakeBuiltDoor(doorLeft.transform.position.x, depth);
			newDoor.CopyFrom(doorLeft);
			doorLeft.RoomLeft().doorRight = newDoor;
			Destroy(doorLeft.gameObject);
			doorLeft = newDoor;
		}
		
		BuildLights();
		BuildCreatures();
		foreach (var sw in specialWalls)
			sw.Build();
	}

	/// <summary>
	/// r is the remaining flow distance from SetEnabledInRange. At r &lt;= 0 the room is suspended
	/// unless it is the player's room. Otherwise it resumes and is lit or dimmed.
	/// </summary>
	private void SetEnabledSingleRoom(int r, bool light) {
		if (r <= 0) { // not visible
			if (!Player.creature || this != Player.creature.currentRoom) { // not player's room
				if (!suspended)
					Suspend();
			}
		} else { // visible
			if (suspended)
				Resume();
			// We're within visible range, so make sure the lighting is up to date
			if (light && r > enableRange - litRange) {
				// With enableRange 8 and litRange 3, only r of 6, 7 or 8 reached through an open
				// path gets full light. Unknown becomes Disabled first, so UpdateVisibility will
				// compute a real value.
				Dim(1f);
				if (visibility == Visibility.Unknown)
					visibility = Visibility.Disabled;
				UpdateVisibility();
			} else
				Dim(0);
			// Alternate materials follow the visibility just set.
			foreach (var am in alternateMaterials)
				am.SetVisibility(visibility);
		}
	}
	/// <summary>
	/// Breadth-first flow from this room. Each step processes one ring of rooms and passes the
	/// shrinking loop counter as r, so the start room gets 8, its neighbours 7, and so on down to
	/// 0. flowRange separately tracks light. It drops by one per open horizontal step, becomes 0
	/// through a closed door, and becomes 2 or 0 through holes. Callers must run ClearFlow
	/// afterwards.
	/// </summary>
	private void SetEnabledInRange(int range) {
		// flow out
		Dictionary<Room,int> flowMap = new Dictionary<Room,int>();
		flowMap.Add(this, range);
		while (flowMap.Count != 0 && range >= 0) {
			var newMap = new Dictionary<Room,int>();
			foreach (var pair in flowMap) {
				var flow = pair.Key;
				int flowRange = pair.Value;
				if (!flow.flowFlag) {
					flow.SetEnabledSingleRoom(range, flowRange > 0);
					flow.flowFlag = true;
					// A closed door still enables the neighbour but gives it flowRange 0, so it
					// stays unlit. A room already queued for this step isn't queued again.
					if (flow.roomLeft && !flow.roomLeft.flowFlag && !newMap.ContainsKey(flow.roomLeft))
						newMap.Add(flow.roomLeft, flow.HasOpenPathLeft() ? flowRange-1 : 0);
					if (flow.roomRight && !flow.roomRight.flowFlag && !newMap.ContainsKey(flow.roomRight))
						newMap.Add(flow.roomRight, flow.HasOpenPathRight() ? flowRange-1 : 0);
					// Light through a hole is capped at 2 and only passes when flowRange is above
					// 2. Otherwise the room beyond gets 0.
					for (int i = 0; i < maxVHole && flow.up[i] != null; i++) {
						if (!flow.up[i].room.flowFlag && !newMap.ContainsKey(flow.up[i].room))
							newMap.Add(flow.up[i].room, flowRange > 2 ? 2 : 0);
					}
					for (int i = 0; i < maxVHole && flow.down[i] != null; i++) {
						if (!flow.down[i].room.flowFlag && !newMap.ContainsKey(flow.down[i].room))
							newMap.Add(flow.down[i].room, flowRange > 2 ? 2 : 0);
					}
				}
			}
			flowMap = newMap;
			--range;
		}
	}

	/// <summary>
	/// Recursively suspends every room reachable through any link. Rooms already suspended stop the
	/// recursion, so cycles end.
	/// </summary>
	public virtual void SuspendConnected() {
		if (suspended)
			return;
		Suspend();

		for (int i = 0; i < maxVHole && up[i] != null; i++)
			up[i].room.SuspendConnected();
		for (int i = 0; i < maxVHole && down[i] != null; i++)
			down[i].room.SuspendConnected();
		if (roomLeft) roomLeft.SuspendConnected();
		if (roomRight) roomRight.SuspendConnected();
	}
	/// <summary>
	/// Asking for a path to itself is reported and answered with (99, 99).
	/// </summary>
	private Vector2 FindConnectedRoomFlow(Room other, float x, int maxRooms, bool ignoreDoors, int dirs) {
		if (this == other) {
			Debug.LogError("FindConnectedRoomFlow: other == this!!!");
			return new Vector2(99, 99);
		} else
			return FindConnectedRoomFlow(this, other, x, maxRooms, ignoreDoors, dirs);
	}
	/// <summary>
	/// Breadth-first search of at most maxRooms rings. Each queued room carries the direction of
	/// the first step out of from, and that direction is returned when other is dequeued.
	/// Vector2.zero means not found. Rooms are marked but not cleared here.
	/// </summary>
	static Vector2 FindConnectedRoomFlow(Room from, Room other, float x, int maxRooms, bool ignoreDoors, int dirs) {
		List<Room> flowList = new List<Room>();
		List<Vector2> dirList = new List<Vector2>();
		flowList.Add(from);
		dirList.Add(Vector2.zero);
		for (int n = 0; n < maxRooms && flowList.Count > 0; ++n) {
			List<Room> newList = new List<Room>();
			List<Vector2> newDirList = new List<Vector2>();
			for (int i = 0; i < flowList.Count; i++) {
				Room flow = flowList[i];
				Vector2 dir = dirList[i];
				// The target is tested before the visited check, so it is found even if it was
				// already marked through another route.
				if (flow == other)
					return dir;
				if (!flow.flowFlag) {
					flow.flowFlag = true;
					// dirs bits are 1 for up, 2 for down, 4 for left and 8 for right. With
					// ignoreDoors false, a closed door blocks the horizontal step.
					if ((dirs & 4) != 0 && (ignoreDoors ? flow.HasPathLeft() : flow.HasOpenPathLeft())) {
						newList.Add(flow.roomLeft);
						newDirList.Add(dir == Vector2.zero ? new Vector2(-1, 0) : dir);
					}
					if ((dirs & 8) != 0 && (ignoreDoors ? flow.HasPathRight() : flow.HasOpenPathRight())) {
						newList.Add(flow.roomRight);
						newDirList.Add(dir == Vector2.zero ? new Vector2(1, 0) : dir);
					}
					
					if ((dirs & 1) != 0) {
						// For a first step through a hole, x holds the offset from the caller's x
						// to the hole's centre, which is holePos + holePosOffset. Example: holePos
						// 10 and x 14 gives -2.
						for (int j = 0; j < maxVHole && flow.up[j] != null; j++) {
							newList.Add(flow.up[j].room);
							newDirList.Add(dir == Vector2.zero ? new Vector2(flow.up[j].holePos + holePosOffset - x, 1) : dir);
						}
					}
					if ((dirs & 2) != 0) {
						for (int j = 0; j < maxVHole && flow.down[j] != null; j++) {
							newList.Add(flow.down[j].room);
							newDirList.Add(dir == Vector2.zero ? new Vector2(flow.down[j].holePos + holePosOffset - x, -1) : dir);
						}
					}
				}
			}
			flowList = newList;
			dirList = newDirList;
		}
		return Vector2.zero;
	}
	/// <summary>
	/// Reduces the search result to unit steps. A vertical result with |x| &lt; 0.2 becomes (0, y).
	/// Otherwise x becomes 1 above 0.1, -1 below -0.1, and 0 in between. Example: (-2, 1) becomes
	/// (-1, 1), meaning go left then up.
	/// </summary>
	public virtual Vector2 FindConnectedRoom(Room other, float x, int maxRooms, bool ignoreDoors, int udlr) {
		Vector2 dir = FindConnectedRoomFlow(other, x, maxRooms, ignoreDoors, udlr);
		// horizontal only
		if (dir.y != 0 && Mathf.Abs(dir.x) < 0.2f)
			dir.x = 0;
		else if (dir.x > 0.1f)
			dir.x = 1;
		else if (dir.x < -0.1f)
			dir.x = -1;
		else
			dir.x = 0;
		// Clears the marks FindConnectedRoomFlow left behind.
		ClearFlow();
		return dir;
	}
	// Left and right are always allowed; this Room's flow knows nothing of the player or of dilemmas.
	public virtual Vector2 FindConnectedRoom(Room other, float x, int maxRooms, bool ignoreDoors, ConnectivityOption options) {
		// Left and right are always searched. The masked AllowUpward and AllowDownward bits of
		// options are passed straight through as direction bits.
		return FindConnectedRoom(other, x, maxRooms, ignoreDoors,
			4 | 8 | (int)(options & (ConnectivityOption.AllowUpward | ConnectivityOption.AllowDownward)));
	}
	
	/// <summary>
	/// Runs whenever the room becomes active, including on each Resume, since deactivation stops
	/// both coroutines.
	/// </summary>
	public virtual void OnEnable() {
		StartCoroutine(Mapper());
		StartCoroutine(Dimmer());
	}
	/// <summary>
	/// Polls minimap updates only for rooms at Dark or above. UpdateMapNow returns true when the
	/// room is off screen or is the unlit player room, so those rooms are polled every 0.1 s. A lit
	/// room shown on screen waits 0.4 s.
	/// </summary>
	public virtual IEnumerator Mapper() {
		while (Application.isPlaying) {
			if (visibility >= Visibility.Dark) {
				yield return new WaitForSeconds(0.100f);
				if (!UpdateMapNow()) {
					yield return new WaitForSeconds(0.300f);
				}
			} else {
				yield return new WaitForSeconds(0.400f);
			}
		}
	}
	/// <summary>
	/// For a lit room, or any room polled while the player carries an active light, it projects the
	/// corners to viewport space, returns true if the room lies outside the 0..1 range, and
	/// otherwise shows the view on the minimap and returns false. An unlit room is only shown when
	/// it is the player's own room.
	/// </summary>
	bool UpdateMapNow() {
		if (visibility >= Visibility.Light || (Player.creature && Player.creature.carriedLight && Player.creature.carriedLight.activeSelf)) {
			// lit and on screen
			Vector3 tl = Camera.main.WorldToViewportPoint(new Vector3(x + 1.1f, transform.position.y - 1.1f, 0));
			// Viewport coordinates run from 0 to 1, so tl at or beyond 1 on either axis means the
			// room starts past the right or top edge.
			if (tl.x >= 1 || tl.y >= 1) return true;
			Vector3 br = Camera.main.WorldToViewportPoint(new Vector3(x - 2.1f + width, transform.position.y + 8.9f, 0));
			if (br.x <= 0 || br.y <= 0) return true;
			Minimap.instance.ShowRoom(this, tl.x, br.x, tl.y, br.y);
			return false;
		} else {
			// current player room
			if (Player.creature && Player.creature.CurrentRoom() == this) {
				Vector3 pos = Player.creature.HotSpot();
				// The unlit player room is mapped through a 5-unit window (2 × roomx2) centred on
				// the player. Example: with the player at x+3.6, the left edge maps to (1.1 - 3.6
				// + 2.5) / 5 = 0.
				float roomx2 = 2.5f;
				Minimap.instance.ShowRoom(this, 
					(x+1.1f - pos.x + roomx2) / (roomx2*2),
					(x-1.7f + width - pos.x + roomx2) / (roomx2*2),
					(transform.position.y-1.1f - pos.y + roomx2) / (roomx2*2),
					(transform.position.y+8.9f - pos.y + roomx2) / (roomx2*2));
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Marks the start room fully lit before enabling it. The 99 makes it resume and get Dim(1).
	/// lights is then taken from its existing children instead of BuildLights.
	/// </summary>
	public virtual void StartRoom() {
		visibility = Visibility.Light;
		currentDim = 1f;
		SetEnabledSingleRoom(99, true);
		lights = GetComponentsInChildren<Light>();
	}
	/// <summary>
	/// Runs the same enable flow as a player entering, without the tutorial, visit or unbuilding
	/// steps.
	/// </summary>
	public virtual void StartRoomBelow() {
		SetEnabledInRange(enableRange);
		ClearFlow();
	}
	
	/// <summary>
	/// Destroys tracked items that are unbuildable and keeps the rest. Items that were already
	/// destroyed are dropped, and the list becomes null when nothing is kept.
	/// </summary>
	public virtual void UnbuildItems() {
		if (suspendedItems != null && suspendedItems.Count > 0) {
			List<Item> items = null;
			foreach (var it in suspendedItems) {
				if (!it) {
					// destroyed
				} else if (it.IsUnbuildable()) {
					Destroy(it.gameObject);
				}
				else
				{
					if (items == null)
						items = new List<Item>();
					items.Add(it);
				}
			}
			suspendedItems = items;
		}
	}
	/// <summary>
	/// Resets unbuiltCreatures, then records and destroys each unbuildable tracked creature so the
	/// next Build can regenerate it by type. Other creatures stay tracked.
	/// </summary>
	public virtual void UnbuildCreatures() {
		if (suspendedCreatures != null && suspendedCreatures.Count > 0) {
			unbuiltCreatures = new MonsterType[0];
			List<Creature> creatures = null;
			foreach (var c in suspendedCreatures) {
				if (!c) {
					// destroyed
				} else if (c.IsUnbuildable()) {
					unbuiltCreatures = Utility.AddArrays(unbuiltCreatures, new MonsterType[]{c.monsterType});
					Destroy(c.gameObject);
				}
				else
				{
					if (creatures == null)
						creatures = new List<Creature>();
					creatures.Add(c);
				}
			}
			suspendedCreatures = creatures;
		}
	}
	/// <summary>
	/// Each recorded type is generated once into this room, and the list is cleared so a later
	/// Build won't repeat it.
	/// </summary>
	public virtual void BuildCreatures() {
		if (unbuiltCreatures != null) {
			foreach (var mt in unbuiltCreatures)
				Dungeon.instance.GenerateMonster(this, mt);
			unbuiltCreatures = null;
		}
	}
	
	/// <summary>
	/// A missing map layer is skipped. Both rooms and passages of the layer are unbuilt.
	/// </summary>
	private static void UnbuildLayer(int d) {
		MapLayer ml = Dungeon.GetMapLayer(d);
		if (ml != null) {
			foreach (var r in ml.rooms) {
				r.Unbuild();
			}
			foreach (var r in ml.passages) {
				r.Unbuild();
			}
		}
	}
	
	/// <summary>
	/// Special walls are always unbuilt, but special rooms (unbuildable false) keep everything
	/// else. Other rooms drop their regenerable creatures, then destroy every child except doors
	/// and special walls, whose lights stay tracked.
	/// </summary>
	private void Unbuild() {
		if (!suspended)
			Suspend();
		
		foreach (var sw in specialWalls)
			sw.Unbuild();
		
		if (!unbuildable)
			return;
		
		UnbuildCreatures();
		
		// Lights under special walls are collected so SetLights keeps them, while the destroyed
		// fixtures fall out of the array.
		Light[] keptLights = new Light[0];
		foreach (Transform tf in transform) {
			if (tf.GetComponent<SpecialWalls>()) {
				keptLights = Utility.AddArrays(keptLights, tf.GetComponentsInChildren<Light>(true));
			} else if (tf.GetComponent<Door>()) {
				continue;
			} else
				Destroy(tf.gameObject);
		}
		SetLights(keptLights);
		
		if (doorLeft && doorLeft.Unbuildable())
			doorLeft.Unbuild();
		
		built = false;
	}
	
	/// <summary>
	/// Shows the dark-room tutorial once for all rooms, refreshes the enabled region around this
	/// room, updates the minimap on a first visit, and then unbuilds layers more than 7 away from
	/// this depth.
	/// </summary>
	public virtual void PlayerEnter() {
		if (!quickDarkTute && visibility == Visibility.Dark && !isPassage) {
			quickDarkTute = true;
			UI.GiveTutorial("darkrooms", "Some rooms are dark. Do you have a light?");
		}
		SetEnabledInRange(enableRange);
		ClearFlow();
		if (neverVisited) {
			neverVisited = false;
			if (specialWalls.Length > 0)
				Minimap.instance.UpdateSpecialWalls();
		}
		UpdateMapNow();
		const int builtLayerRange = 7;
		// Example: topBuiltLayer 2 and depth 10. Since 10 > 9, layer 2 is unbuilt and the top
		// moves to 3. Then 10 > 10 fails and the loop stops.
		while (depth > topBuiltLayer + builtLayerRange) {
			UnbuildLayer(topBuiltLayer);
			topBuiltLayer++;
		}
		while (depth < bottomBuiltLayer - builtLayerRange) {
			UnbuildLayer(bottomBuiltLayer);
			bottomBuiltLayer--;
		}
	}

	/// <summary>
	/// The first special wall with a non-empty music entry wins. Otherwise it returns an empty
	/// string.
	/// </summary>
	public virtual string RoomMusic() {
		foreach (var sw in specialWalls)
			if (!string.IsNullOrEmpty(sw.type.music))
				return sw.type.music;
		return string.Empty;
	}
	
	/// <summary>
	/// Re-runs the enable flow without the tutorial, visit or unbuilding steps of PlayerEnter.
	/// </summary>
	public virtual void FakePlayerReenter() {
		SetEnabledInRange(enableRange);
		ClearFlow();
	}
	public virtual void PlayerExit() {
	}

	///// Content
	
	public virtual void SetRandom(RandomStream r) {
		// crnd gets its own stream seeded from rnd, so draws from one stream don't shift the
		// other.
		rnd = r;
		crnd = new RandomStream(rnd.Next());
	}
	
	/// <summary>
	/// Counts the room itself as connected, but ignores doors and holes.
	/// </summary>
	public virtual bool IsDirectlyXConnectedTo(Room r) {
		return this == r || roomLeft == r || roomRight == r;
	}
	public virtual bool IsDirectlyYConnectedTo(Room r) {
		int i = 0;
		for (; i < maxVHole && up[i] != null; i++)
			if (up[i].room == r)
				return true;
		i = 0;
		for (; i < maxVHole && down[i] != null; i++)
			if (down[i].room == r)
				return true;
		return false;
	}
	/// <summary>
	/// Like IsDirectlyXConnectedTo, except that a closed door between the rooms breaks the link.
	/// </summary>
	public virtual bool IsDirectlyVisiblyXConnectedTo(Room r) {
		if (this == r) return true;
		if (roomLeft == r && (!doorLeft || doorLeft.isOpen)) return true;
		if (roomRight == r && (!doorRight || doorRight.isOpen)) return true;
		return false;
	}
	public virtual bool IsDirectlyVisiblyConnectedTo(Room r) {
		if (IsDirectlyVisiblyXConnectedTo(r)) return true;
		return IsDirectlyYConnectedTo(r);
	}
	/// <summary>
	/// Walks each horizontal chain outward, stopping at the first closed door. It reaches any room
	/// on the same line of sight, not just neighbours.
	/// </summary>
	public virtual bool IsVisiblyXConnectedTo(Room r) {
		if (this == r) return true;
		Room o;
		o = this;
		while (o && (!o.doorLeft || o.doorLeft.isOpen)) {
			o = o.roomLeft;
			if (o == r)
				return true;
		}
		o = this;
		while (o && (!o.doorRight || o.doorRight.isOpen)) {
			o = o.roomRight;
			if (o == r)
				return true;
		}
		return false;
	}
	/// <summary>
	/// True for the room itself, its horizontal neighbours and every room through its holes,
	/// regardless of doors.
	/// </summary>
	public virtual bool IsDirectlyConnectedTo(Room r) {
		if (this == r) return true;
		if (roomLeft == r) return true;
		if (roomRight == r) return true;
		int i = 0;
		for (; i < maxVHole && up[i] != null; i++)
			if (up[i].room == r)
				return true;
		i = 0;
		for (; i < maxVHole && down[i] != null; i++)
			if (down[i].room == r)
				return true;
		return false;
	}
	/// <summary>
	/// Range 0 is identity and range 1 is a direct link. For larger ranges, a neighbour's direct
	/// links cover two steps while ignoring doors. Otherwise a search of range rings runs with
	/// every direction bit set (-1), and closed doors block it.
	/// </summary>
	public virtual bool IsConnectedTo(Room r, int range) {
		if (range == 0) {
			return r == this;
		} else if (range == 1) {
			return IsDirectlyConnectedTo(r);
		} else if (roomLeft && roomLeft.IsDirectlyConnectedTo(r))
			return true;
		else if (roomRight && roomRight.IsDirectlyConnectedTo(r))
			return true;
		else {
			int i = 0;
			for (; i < maxVHole && up[i] != null; i++)
				if (up[i].room.IsDirectlyConnectedTo(r))
					return true;
			i = 0;
			for (; i < maxVHole && down[i] != null; i++)
				if (down[i].room.IsDirectlyConnectedTo(r))
					return true;
			// x is nudged by 0.1 so a path found through a hole still gives a nonzero result.
			return FindConnectedRoom(r, x + 0.1f, range, false, -1) != Vector2.zero;
		}
	}
	
	// Level Generation.
	
	// Returns true iff there is a hole at any point within the given range.
	public virtual bool HoleDownAt(float x) {
		// A down hole counts within the open interval from holePos+1 to holePos+3. Example:
		// holePos 10 covers x from 11 to 13, both ends excluded.
		int i = 0;
		for (; i < maxVHole && down[i] != null; i++)
			if (down[i].holePos + 1f < x && down[i].holePos + 3f > x)
				return true;
		return false;
	}
	/// <summary>
	/// A ladder spans holePos+1.5 to holePos+2.5, widened by r on each side. An up ladder also
	/// needs the point to be above the floor, and a down ladder needs it below floor+2, both within
	/// r.
	/// </summary>
	public virtual bool HasLadderWithin(Vector3 pos, float r) {
		float y = FloorY();
		float px = pos.x;
		int i = 0;
		for (; i < maxVHole && up[i] != null; i++) {
			if (up[i].ladder && up[i].holePos + 1.5f - r < px && up[i].holePos + 2.5f + r > px && pos.y + r > y)
				return true;
		}
		i = 0;
		for (; i < maxVHole && down[i] != null; i++) {
			if (down[i].ladder && down[i].holePos + 1.5f - r < px && down[i].holePos + 2.5f + r > px && pos.y - r < y + 2f)
				return true;
		}
		return false;
	}
	public virtual float FloorY() {
		return Dungeon.instance.FloorY(this);
	}

	// Room Features.
	
	public virtual void AddRoomFeature(RoomFeature f) {
		// Appends, so feature order follows call order.
		if (features == null)
			features = new RoomFeature[]{f};
		else
			features = Utility.AddArrays(features, new RoomFeature[]{f});
	}
	/// <summary>
	/// Every feature gets the interaction. The result is true if any of them reacted.
	/// </summary>
	public virtual bool InteractWithRoomFeatures(Creature c) {
		bool interacted = false;
		if (features != null) {
			foreach (var f in features)
				if (f.Interact(c))
					interacted = true;
		}
		return interacted;
	}
	public virtual bool CanInteractWithRoomFeatures(Creature c) {
		if (features != null) {
			foreach (var f in features)
				if (f.CanInteract(c))
					return true;
		}
		return false;
	}
	/// <summary>
	/// Every feature is attacked, even after one has reacted.
	/// </summary>
	public virtual bool AttackRoomFeatures(Creature c) {
		bool attacked = false;
		if (features != null) {
			foreach (var f in features)
				if (f.BeAttacked(c))
					attacked = true;
		}
		return attacked;
	}

	// Special wall rooms.
	private SpecialWalls[] specialWalls = new SpecialWalls[0];
	
	/// <summary>
	/// Ties the wall to its info and this room, counts another use of the info, and appends the
	/// wall before calling Init.
	/// </summary>
	public virtual void AddSpecialWalls(SpecialWallsInfo swi, float x, SpecialWalls sw) {
		sw.type = swi;
		swi.count++;
		sw.room = this;
		specialWalls = Utility.AddArrays(specialWalls, new SpecialWalls[]{sw});
		sw.Init();
	}

	public virtual bool HasSpecialWalls() {
		return specialWalls.Length > 0;
	}
	
	/// <summary>
	/// True when there are no special walls, and false as soon as one wall's type doesn't want
	/// items.
	/// </summary>
	public virtual bool ItemsDesirable() {
		for (int i = 0; i < specialWalls.Length; ++i) {
			SpecialWalls sw = specialWalls[i];
			if (!sw.type.wantItems)
				return false;
		}
		return true;
	}
	public virtual bool HasRightOnlySpecialWalls() {
		for (int i = 0; i < specialWalls.Length; ++i) {
			SpecialWalls sw = specialWalls[i];
			if (sw.type.position == SpecialWallsInfo.Position.RightOnly)
				return true;
		}
		return false;
	}
	public virtual bool HasLeftOnlySpecialWalls() {
		for (int i = 0; i < specialWalls.Length; ++i) {
			SpecialWalls sw = specialWalls[i];
			if (sw.type.position == SpecialWallsInfo.Position.LeftOnly)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// A wall covers px up to px + widthInWalls × spacing.x × 2. Example: widthInWalls 2 with
	/// spacing.x 1.5 covers 6 units. The first matching wall is returned.
	/// </summary>
	public virtual SpecialWalls SpecialWallsAt(float p) {
		for (int i = 0; i < specialWalls.Length; ++i) {
			SpecialWalls sw = specialWalls[i];
			float px = sw.transform.position.x;
			if (px <= p && px + sw.type.widthInWalls * Dungeon.instance.spacing.x * 2 > p)
				return sw;
		}
		return null;
	}
	/// <summary>
	/// Same test widened by xrange on both sides, collecting every match. It returns null, not an
	/// empty array, when nothing matches.
	/// </summary>
	public virtual SpecialWalls[] SpecialWallsAt(float p, float xrange) {
		SpecialWalls[] s = null;
		for (int i = 0; i < specialWalls.Length; ++i) {
			SpecialWalls sw = specialWalls[i];
			float px = sw.transform.position.x;
			if (px - xrange <= p && px + sw.type.widthInWalls * Dungeon.instance.spacing.x * 2 + xrange > p) {
				if (s == null) {
					s = new SpecialWalls[1];
					s[0] = sw;
				} else
					s = Utility.AddArrays(s, new SpecialWalls[]{sw});
			}
		}
		return s;
	}
	
	/// <summary>
	/// An absent wall is logged and reported as index 0.
	/// </summary>
	public virtual int SpecialWallsIndex(SpecialWalls s) {
		for (int i = 0; i < specialWalls.Length; ++i) {
			if (specialWalls[i] == s)
				return i;
		}
		Debug.LogError("Special room not found", s);
		return 0;
	}
	public virtual SpecialWalls SpecialWallsAtIndex(int i) {
		return i < specialWalls.Length ? specialWalls[i] : null;
	}
	
	// Position information
	private RoomPositionInfo[] positionInfo;
	// RoomPositionInfo flags
	private const int LadderUpFlag = 1;
	/// <summary>
	/// Bit flags OR-ed into RoomPositionInfo.flags, one cell per unit of width.
	/// </summary>
	private const int LadderDownFlag = 2;
	private const int FlatTerrainFlag = 4;
	private const int DoorLeftFlag = 8;
	private const int DoorRightFlag = 16;
	
	/// <summary>
	/// A creature spanning several cells is listed in each one, so a temporary creature flowFlag
	/// counts it once. The marks are reset afterwards only when something was counted, because none
	/// are set otherwise.
	/// </summary>
	public virtual int CountCreatures(Func<Creature, bool> func) {
		int n = 0;
		for (int i = 0; i < positionInfo.Length; i++) {
			for (int j = 0; j < positionInfo[i].creatures.Length; j++) {
				Creature c = positionInfo[i].creatures[j];
				if (c && func(c) && c.flowFlag == 0) {
					c.flowFlag = 1;
					++n;
				}
			}
		}
		if (n != 0) {
			for (int i = 0; i < positionInfo.Length; i++) {
				for (int j = 0; j < positionInfo[i].creatures.Length; j++) {
					Creature c = positionInfo[i].creatures[j];
					if (c)
						c.flowFlag = 0;
				}
			}
		}
		return n;
	}
	
	/// <summary>
	/// Rebuilds the per-unit cells. It records rooms and ladders over and under each hole, flags
	/// flat cells, links door cells and applies teleport prevention. Holes must already be marked.
	/// </summary>
	public virtual void CalculatePositionInfo() {
		positionInfo = new RoomPositionInfo[(int)width];
		int i = 0;
		for (; i < positionInfo.Length; i++)
			positionInfo[i] = new RoomPositionInfo(this);
		i = 0;
		for (; i < up.Length && up[i] != null; i++) {
			// A hole covers two cells starting at holePos + 1 - x. Example: x 20 and holePos 24
			// gives cells 5 and 6.
			int n = (int)(up[i].holePos + 1f - x);
			positionInfo[n].roomAbove = up[i].room;
			positionInfo[n+1].roomAbove = up[i].room;
			if (up[i].ladder) {
				positionInfo[n].flags |= LadderUpFlag;
				positionInfo[n+1].flags |= LadderUpFlag;
			}
		}
		i = 0;
		for (; i < down.Length && down[i] != null; i++) {
			int n = (int)(down[i].holePos + 1f - x);
			positionInfo[n].roomBelow = down[i].room;
			positionInfo[n+1].roomBelow = down[i].room;
			if (down[i].ladder) {
				positionInfo[n].flags |= LadderDownFlag;
				positionInfo[n+1].flags |= LadderDownFlag;
			}
		}
		// Passages are flat everywhere, while rooms only have flat end cells at the doorways.
		// Because the last cell is always flat, UpdateClimbZoneInfo can read cell i+1 safely.
		if (isPassage) {
			for (i = 0; i < positionInfo.Length; i++)
				positionInfo[i].flags |= FlatTerrainFlag;
		} else {
			positionInfo[0].flags |= FlatTerrainFlag; // door
			positionInfo[positionInfo.Length-1].flags |= FlatTerrainFlag; // door
		}
		
		if (doorLeft) {
			doorLeft.positionInfoR = positionInfo[0];
			doorLeft.UpdatePositionInfo();
		}
		if (doorRight) {
			doorRight.positionInfoL = positionInfo[positionInfo.Length-1];
			doorRight.UpdatePositionInfo();
		}

		// HorizontallyVisible forbids teleporting along the whole left and right chains, whether
		// or not doors are closed.
		switch (teleportPrevention) {
		case TeleportPrevention.This:
			teleportAllowed = false;
			break;
		case TeleportPrevention.HorizontallyVisible:
			teleportAllowed = false;
			Room r;
			r = roomLeft;
			while (r) {
				r.teleportAllowed = false;
				r = r.roomLeft;
			}
			r = roomRight;
			while (r) {
				r.teleportAllowed = false;
				r = r.roomRight;
			}
			break;
		case TeleportPrevention.None:
			break;
		}
	}
	
	// Returns true iff placing a create of the same type in these spaces would overlap.
	// i.e., false iff the two coords are degenerate.
	public virtual bool CreatureSameIndexing(Creature c, Vector3 p1, Vector3 p2) {
		return false;
	}
	// Returns the creature in the room nearest to this point.
	public virtual Creature CreatureNearest0(Vector3 pos, Creature exclude, Func<Creature, bool> filter) {
		// Looks only at the single cell under pos, with pos given in world space relative to this
		// room's x.
		int cx = (int)(pos.x - x);
		RoomPositionInfo cpi = positionInfo[cx];
		return cpi.CreatureNearest(pos, exclude, filter);
	}
	public virtual Creature CreatureNearest(Vector3 pos, Creature exclude) {
		return CreatureNearest(pos, exclude, AnyCreature);
	}
	/// <summary>
	/// Compares the creature in the cell under pos with those in the two neighbouring cells, which
	/// may belong to adjacent rooms at the edges, and with the cells straight above and below
	/// through holes. It keeps the closest by DistanceTo.
	/// </summary>
	public virtual Creature CreatureNearest(Vector3 pos, Creature exclude, Func<Creature, bool> filter) {
		int cx = (int)(pos.x - x);
		if (cx < 0 || cx > width) {
			Debug.LogError(pos + " is not even in this Room (H)!", this);
			return null;
		} else {
			RoomPositionInfo cpi = positionInfo[cx];
			Creature bestOverall0 = null;
			if (cx > 0) {
				bestOverall0 = positionInfo[cx - 1].CreatureNearest(pos, exclude, filter);
			} else if (roomLeft) {
				bestOverall0 = roomLeft.positionInfo[roomLeft.positionInfo.Length - 1].CreatureNearest(pos, exclude, filter);
			}
			Creature bestOverall2 = null;
			if (cx < width - 1) {
				bestOverall2 = positionInfo[cx + 1].CreatureNearest(pos, exclude, filter);
			} else if (roomRight) {
				bestOverall2 = roomRight.positionInfo[0].CreatureNearest(pos, exclude, filter);
			}
			Creature bestOverallU = null;
			if (cpi.roomAbove)
				bestOverallU = cpi.roomAbove.CreatureNearest0(pos, exclude, filter);
			Creature bestOverallD = null;
			if (cpi.roomBelow)
				bestOverallD = cpi.roomBelow.CreatureNearest0(pos, exclude, filter);
			Creature bestOverall1 = cpi.CreatureNearest(pos, exclude, filter);
			// With no creature in the centre cell, any candidate found elsewhere wins.
			float bestOverallD_ = !bestOverall1 ? float.PositiveInfinity : bestOverall1.DistanceTo(pos);
			float d;
			if (bestOverall0 && bestOverall0 != bestOverall1) {
				d = bestOverall0.DistanceTo(pos);
				if (d < bestOverallD_) {
					bestOverall1 = bestOverall0;
					bestOverallD_ = d;
				}
			}
			if (bestOverall2 && bestOverall2 != bestOverall1) {
				d = bestOverall2.DistanceTo(pos);
				if (d < bestOverallD_) {
					bestOverall1 = bestOverall2;
					bestOverallD_ = d;
				}
			}
			if (bestOverallU && bestOverallU != bestOverall1) {
				d = bestOverallU.DistanceTo(pos);
				if (d < bestOverallD_) {
					bestOverall1 = bestOverallU;
					bestOverallD_ = d;
				}
			}
			if (bestOverallD && bestOverallD != bestOverall1) {
				d = bestOverallD.DistanceTo(pos);
				if (d < bestOverallD_) {
					bestOverall1 = bestOverallD;
					bestOverallD_ = d;
				}
			}
			return bestOverall1;
		}
	}

	// Returns obstacle, or null if there is none.
	public virtual ObstacleInfo CreatureFits(MonsterType mt, Vector3 pos) {
		// A test with no creature, so facing and door passing don't apply.
		return SetCreatureInRoom(null, mt, pos, true, true);
	}
	public virtual ObstacleInfo CreatureFits(Creature c, Vector3 pos) {
		return SetCreatureInRoom(c, c.monsterType, pos, true, true);
	}
	/// <summary>
	/// Adding and removing both go through SetCreatureInRoom with justTest false, which is what
	/// changes the cell lists.
	/// </summary>
	public virtual void AddCreature(Creature c, Vector3 pos) {
		SetCreatureInRoom(c, c.monsterType, pos, true, false);
	}
	public virtual void RemoveCreature(Creature c, Vector3 pos) {
		SetCreatureInRoom(c, c.monsterType, pos, false, false);
	}
	// Returns obstacle, or null if there is none.
	private ObstacleInfo SetCreatureInRoom(Creature c, MonsterType mt, Vector3 pos, bool yes, bool justTest) {
		// yes means add or test and false means remove, while justTest leaves the cells unchanged.
		// A position outside the room, or an unbuilt room outside loading, returns
		// ObstacleInfo(yes) without touching any cell.
		if (!built && !Dungeon.loadingGame) {
			return new ObstacleInfo(yes);
		}
		float xi = pos.x - x;
		if (xi < 0 || xi > width) // starts outside room
			return new ObstacleInfo(yes);
		float yi = pos.y - Dungeon.instance.FloorY(this);
		SpecialWalls w = SpecialWallsAt(pos.x);
		if (pos.z > 2.1f && w)
			yi -= w.FloorHeight(pos);
		float yt = mt.ySize;
		if (yi + yt < -2f || yi > roomHeight) // outside room vertically
			return new ObstacleInfo(yes);
		// Footprint width is zSize for a creature facing mostly front or back and xSize otherwise.
		// Cells from floor(xi - f/2) to floor(xi + f/2) are covered. Example: xi 5.3 and f 1.2
		// cover cells 4 and 5.
		float f = (c && c.IsFacingMostlyFrontBack()) ? mt.zSize : mt.xSize;
		int i0 = Mathf.FloorToInt(xi - f / 2);
		int i1 = Mathf.FloorToInt(xi + f / 2);
		int numPos = (int)width;
		// Removal widens the span by a cell on each side, so it clears cells from a slightly
		// different earlier position.
		if (!yes) {
			--i0;
			++i1;
		}
		if (w && !w.IsPassable(pos, f, yt))
			return new ObstacleInfo(yes);
		// Adding at the first or last cell is blocked when that side has no neighbour room.
		if (yes && i0 <= 0 && !roomLeft) // starts to left of area
			return new ObstacleInfo(true);
		if (yes && i1 == numPos - 1 && !roomRight) // goes to right of area
			return new ObstacleInfo(true);
		bool hitDoor = false;
		for (int i = i0; i <= i1; i++) {
			RoomPositionInfo cpi = null;
			// Cells beyond either edge are looked up in the neighbour room. Example: i = -1 maps
			// to the left room's cell floor(width - 1).
			if (i < 0) {
				if (!roomLeft) // starts to left of area (can't test!)
					continue;
				cpi = roomLeft.positionInfo[Mathf.FloorToInt(roomLeft.width + i)];
			} else if (i >= numPos) {
				if (!roomRight) // goes to right of area (can't test!)
					continue;
				cpi = roomRight.positionInfo[i - numPos];
			} else
				cpi = positionInfo[i];
			// A creature tall enough to reach past roomHeight under a hole is also placed or
			// tested in the room above at the same position. Without a hole, anything taller than
			// the cell's height is blocked unless a special wall is here.
			if (cpi.roomAbove) {
				if (yi + yt > roomHeight) { // reaches into the room above
					ObstacleInfo o = cpi.roomAbove.SetCreatureInRoom(c, mt, pos, yes, justTest);
					if (o.hit)
						return o;
				}
			} else if (yes && yi + yt > cpi.Height() && !w) // goes too high
				return new ObstacleInfo(true);
			// There's no room below us, so the creature can't be below the floor.
			if (!cpi.roomBelow) {
				if (yes && yi < 0 && !w) // starts below bottom
					return new ObstacleInfo(true);
			}
			if (yes) {
				// Within xSize/2 + 0.2 + creatureMinDoorDistance of a door cell's edge, the
				// creature must pass the door of that cell's room. Once one door is passed,
				// hitDoor skips door checks for the rest of the span.
				if ((cpi.flags & DoorLeftFlag) != 0 && Mathf.Abs(pos.x - (x + i)) < mt.xSize / 2 + 0.2f + creatureMinDoorDistance && !hitDoor) {
					// Creature is past the left wall.
					if (c && c.TryPassDoor(cpi.room.doorLeft, pos, justTest))
						hitDoor = true;
					else
						return new ObstacleInfo(cpi.room.doorLeft);
				}
				if ((cpi.flags & DoorRightFlag) != 0 && Mathf.Abs(pos.x - (x + i + 1)) < mt.xSize / 2 + 0.2f + creatureMinDoorDistance && !hitDoor) {
					// Creature is past the right wall.
					if (c && c.TryPassDoor(cpi.room.doorRight, pos, justTest))
						hitDoor = true;
					else
						return new ObstacleInfo(cpi.room.doorRight);
				}
				// Adds the creature to the cell, or only tests for a collision when justTest is
				// set. The first hit ends the scan.
				ObstacleInfo o = cpi.AddOrCollideWithCreature(c, mt, pos, justTest);
				if (o.hit) {
					return o;
				}
			} else {
				if (!justTest)
					cpi.Remove(c);
			}
		}
		return new ObstacleInfo(false);
	}
	
	/// <summary>
	/// Resets the creature's climb fields, then sets them when it stands over a ladder hole. Flat
	/// cells, positions outside the room, and climbers too far off the cell centre get none.
	/// </summary>
	public virtual void UpdateClimbZoneInfo(Creature c) {
		c.climbZone = false;
		c.climbZoneTop = c.climbZoneBottom = false;
		c.climbZoneRoomAbove = c.climbZoneRoomBelow = null;
		Vector3 p = c.transform.position;
		int i = Mathf.FloorToInt(p.x - x);
		if (i < 0 || i >= positionInfo.Length)
			return; // not in room
		RoomPositionInfo cpi = positionInfo[i];
		if ((cpi.flags & FlatTerrainFlag) != 0)
			return;
		float flatPos = p.x - (x + i + 0.5f);
		// A creature with climbSpeed above zero is rejected more than 0.4 right of centre in even
		// cells, and more than 0.4 left of centre in odd cells.
		if (c.climbSpeed > 0 && ((i & 1) == 0 ? flatPos > 0.4f : flatPos < -0.4f))
			return;
		RoomPositionInfo otherPI = positionInfo[i+1];
		bool above = false;
		int addCZfor = 0;
		if (cpi.roomAbove && (cpi.flags & LadderUpFlag) != 0) {
			above = true;
			c.climbZoneRoomAbove = cpi.roomAbove;
		}
		if (above && otherPI.roomAbove)
			addCZfor = 1;
		float cp = p.y - Dungeon.instance.FloorY(this);
		bool below = false;
		if (cpi.roomBelow && (cpi.flags & LadderDownFlag) != 0 && cp < 1.1f) {
			below = true;
		}
		// When the next cell shares the hole, addCZfor moves climbZoneX to that cell. Example: x
		// 20 with i = 5 gives x 26.
		if (below && otherPI.roomBelow) {
			c.climbZoneRoomBelow = cpi.roomBelow;
			addCZfor = 1;
		}
		if (above || below) {
			c.climbZone = true;
			c.climbZoneX = x + i + addCZfor;
			// Top means standing on the floor above a down ladder with cp in [0, 0.5). Bottom
			// means standing under an up ladder with cp in [-0.05, 0.5).
			c.climbZoneTop = below && cp < 0.5f && cp >= 0;
			c.climbZoneBottom = above && cp < 0.5f && cp >= -0.05f;
		}
	}
	
	public virtual void OnDrawGizmos() {
		if (Application.isPlaying && Player.creature) {
		}
	}
	public virtual void OnDrawGizmosSelected() {
		if (!Application.isPlaying || positionInfo == null)
			return;
		Gizmos.color = new Color(1, 0.3f, 0.3f, 0.5f);
		// Each cell is drawn 2 units above the floor at its own x offset.
		Vector3 o = new Vector3(x, Dungeon.instance.FloorY(this), 0);
		for (int i = 0; i < positionInfo.Length; i++)
			positionInfo[i].DrawGizmos(o + new Vector3(i, 2, 0));
	}
	/// <summary>
	/// Same ring-by-ring flow as SetEnabledInRange, but each room carries the path letters taken so
	/// far (L, R, U, D), so reaching destination returns a string like "LLU". It returns "?" when
	/// the destination is not reached within range rings, and callers must clear flowFlag.
	/// </summary>
	string TextNavigationFlowTo(int range, Room destination) {
		// flow out to the given number of rooms in any direction
		Dictionary<Room,string> flowMap = new Dictionary<Room,string>();
		flowMap.Add(this, "");
		while (flowMap.Count != 0 && range >= 0) {
			var newMap = new Dictionary<Room,string>();
			foreach (var pair in flowMap) {
				var flow = pair.Key;
				var dir = pair.Value;
				if (!flow.flowFlag) {
					if (flow == destination)
						return dir;
					flow.flowFlag = true;
					if (flow.roomLeft && !flow.roomLeft.flowFlag && !newMap.ContainsKey(flow.roomLeft))
						newMap.Add(flow.roomLeft, dir+"L");
					if (flow.roomRight && !flow.roomRight.flowFlag && !newMap.ContainsKey(flow.roomRight))
						newMap.Add(flow.roomRight, dir+"R");
					for (int i = 0; i < maxVHole && flow.up[i] != null; i++) {
						if (!flow.up[i].room.flowFlag && !newMap.ContainsKey(flow.up[i].room))
							newMap.Add(flow.up[i].room, dir+"U");
					}
					for (int i = 0; i < maxVHole && flow.down[i] != null; i++) {
						if (!flow.down[i].room.flowFlag && !newMap.ContainsKey(flow.down[i].room))
							newMap.Add(flow.down[i].room, dir+"D");
					}
				}
			}
			flowMap = newMap;
			--range;
		}
		return "?";
	}
	/// <summary>
	/// Searches up to 10 rings, then clears the marks.
	/// </summary>
	public virtual string TextNavigationTo(Room r) {
		string s = TextNavigationFlowTo(10, r);
		ClearFlow();
		return s;
	}
	/// <summary>
	/// Path from r to this room, so the string is read from r's side.
	/// </summary>
	public virtual string TextNavigationFrom(Room r) {
		return r.TextNavigationTo(this);
	}
	
	///// Class Predicate methods
	
	public static bool AnyCreature (Creature c) { return true; }

	// MonoBehaviour methods
	public virtual void Update() {
		// Features tick every frame. Extra spawning is then considered at most once per
		// generationLimit of player time.
		if (features != null) {
			foreach (var f in features)
				f.Update();
		}
		if (!AllowExtraSpawns())
			return;
		// With enableRange 8 and timeFakeScale 1, the limit is 8 / 2.9 / 1.0, about 2.76.
		float generationLimit = enableRange/2.9f / (0.1f+0.9f * Player.timeFakeScale);
		if (Player.creature && Player.creature.time >= lastUpdateTime + generationLimit) {
			double t = (Player.creature.time - lastUpdateTime) * Player.timeFakeScale;
			// The odds grow with depth and elapsed time. depth/4 is integer division. Example:
			// depth 20 and t 30 gives 100 - 5 - 3 = 92, so rnd.Next(92) must return 0. The value
			// is held at 1 or more.
			int gen = (int)(100 - depth/4 - t*0.1f);
			if (gen < 1)
				gen = 1;
			// The very first check only records the time.
			if (lastUpdateTime <= 0)
				gen = 0;
			lastUpdateTime = (float)Player.creature.time;
			// A spawn requires the room not to be visible, the rnd draws to pass, the room to have
			// been visited, and the player not to be in this room or a direct horizontal
			// neighbour. The draws are evaluated left to right and stop early, so the rnd calls
			// consumed vary from check to check.
			if (gen != 0 && visibility < Visibility.Dark && rnd.Next(gen) == 0 && CountCreatures(AnyCreature) < rnd.Next(5) 
				&& !neverVisited && !IsDirectlyXConnectedTo(Player.creature.currentRoom))
			{
				Creature c = Dungeon.instance.GenerateCreature(this, false);
				if (c) {
					c.sleep.Set (false);
					c.alert.Set (true);
					if (Player.InDebugMode())
						Debug.LogWarning("Generated extra "+c.name+" "+TextNavigationFrom(Player.creature.CurrentRoom()));

					// Meat is kept only when crnd.Next(6) returns 0.
					if (c.meatCount > 0 && crnd.Next(6) > 0) {
						c.meatCount = 0;
					}
				}
			}
		}
	}
	
	// Fundamental initial spawn rule: Not in the start of a level, and not anywhere special
	public virtual bool AllowInitialSpawns() {
		// Passages, rooms with special extras, and rooms with any special wall that doesn't want
		// creatures get no spawns.
		if (isPassage) return false;
		if (extras.Length > 0) return false;
		if (specialWalls.Length > 0) {
			foreach (var sw in specialWalls)
				if (!sw.type.wantCreatures)
					return false;
		}
		return true;
	}
	
	// Fundamental extra spawn rule: So far same as init.
	public virtual bool AllowExtraSpawns() {
		return AllowInitialSpawns();
	}
	
	// Room geometry
	[NonSerialized] // not serialized
	public const float floorDepth = 2f;
	[NonSerialized] // not serialized
	public const float ceilingHeightPassage = 3f;
	[NonSerialized] // not serialized
	public const float ceilingHeightNormal = 6f;
	[NonSerialized] // not serialized
	public const float ceilingDepth = 2f;
	
	// Special room extras.
	public SpecialRoomExtras[] extras;
	
	// Special room extra spawn handling.
	public virtual void AddCreatureExtra(string[] types, string characterName, string[] tags) {
		// Create an extra of the given types as possible, only adding a creature.
		var s = new SpecialRoomExtras();
		// Each call appends a new extras entry with default paths and only a creature set.
		s.initialPaths = new SpecialRoomExtras.ExtraPaths();
		s.initialCreature = new SpecialRoomExtras.ExtraCreature();
		s.initialCreature.types = types;
		s.initialCreature.characterName = characterName;
		s.initialCreature.tags = tags;
		extras = Utility.AddArrays(extras, new SpecialRoomExtras[]{s});
	}
	public virtual void AddItemsExtra(string[] types) {
		// Create an extra of the given types as possible, only adding items.
		var s = new SpecialRoomExtras();
		// Wraps each type name in an InventorySpec, in the given order.
		s.initialPaths = new SpecialRoomExtras.ExtraPaths();
		s.initialItems = new SpecialRoomExtras.ExtraItems();
		var specs = new InventorySpec[types.Length];
		for (int i = 0; i < specs.Length; i++)
			specs[i] = new InventorySpec(types[i]);
		s.initialItems.items = specs;
		extras = Utility.AddArrays(extras, new SpecialRoomExtras[]{s});
	}
	
	public virtual void SetLeftDoorExtra(bool on, bool locked, string specialDoor) {
		// Add a door
		var s = new SpecialRoomExtras();
		// Adds a separate extras entry whose only content is the left path state. A locked door
		// also stores the special door name.
		s.initialPaths = new SpecialRoomExtras.ExtraPaths();
		if (on) {
			if (locked) {
				s.initialPaths.leftPath = SpecialRoomExtras.ExtraPaths.DoorState.Locked;
				s.initialPaths.leftSpecialDoor = specialDoor;
			} else
				s.initialPaths.leftPath = SpecialRoomExtras.ExtraPaths.DoorState.Door;
		} else
			s.initialPaths.leftPath = SpecialRoomExtras.ExtraPaths.DoorState.None;
		extras = Utility.AddArrays(extras, new SpecialRoomExtras[]{s});
	}
	public virtual void SetRightDoorExtra(bool on, bool locked, string specialDoor) {
		var s = new SpecialRoomExtras();
		s.initialPaths = new SpecialRoomExtras.ExtraPaths();
		if (on) {
			if (locked) {
				s.initialPaths.rightPath = SpecialRoomExtras.ExtraPaths.DoorState.Locked;
				s.initialPaths.rightSpecialDoor = specialDoor;
			} else
				s.initialPaths.rightPath = SpecialRoomExtras.ExtraPaths.DoorState.Door;
		} else
			s.initialPaths.rightPath = SpecialRoomExtras.ExtraPaths.DoorState.None;
		extras = Utility.AddArrays(extras, new SpecialRoomExtras[]{s});
	}
	
	/// <summary>
	/// The first extras entry with a non-empty left special door wins. Otherwise it returns an
	/// empty string.
	/// </summary>
	public virtual string SpecialLeftDoor() {
		foreach (var e in extras) {
			if (!string.IsNullOrEmpty(e.initialPaths.leftSpecialDoor))
				return e.initialPaths.leftSpecialDoor;
		}
		return string.Empty;
	}
	public virtual string SpecialRightDoor() {
		foreach (var e in extras) {
			if (!string.IsNullOrEmpty(e.initialPaths.rightSpecialDoor))
				return e.initialPaths.rightSpecialDoor;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// The first extras entry with a positive ladderPos gives an absolute position, x + ladderPos
	/// truncated to int. It returns -1 when there is none.
	/// </summary>
	public virtual int ForceLadderPos() {
		foreach (var e in extras) {
			if (e.initialPaths.ladderPos > 0)
				return (int)(x + e.initialPaths.ladderPos);
		}
		return -1;
	}
	/// <summary>
	/// Counts Door and any state ordered after it, which includes Locked, from any extras entry.
	/// </summary>
	public virtual bool ForceDoorLeft() {
		foreach (var e in extras) {
			if (e.initialPaths.leftPath >= SpecialRoomExtras.ExtraPaths.DoorState.Door)
				return true;
		}
		return false;
	}
	public virtual bool ForceDoorRight() {
		foreach (var e in extras) {
			if (e.initialPaths.rightPath >= SpecialRoomExtras.ExtraPaths.DoorState.Door)
				return true;
		}
		return false;
	}
	public virtual bool ForceDoorLeftLocked() {
		foreach (var e in extras) {
			if (e.initialPaths.leftPath == SpecialRoomExtras.ExtraPaths.DoorState.Locked)
				return true;
		}
		return false;
	}
	public virtual bool ForceDoorRightLocked() {
		foreach (var e in extras) {
			if (e.initialPaths.rightPath == SpecialRoomExtras.ExtraPaths.DoorState.Locked)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Combines every camera control whose centre lies within its range. Zooms multiply, position
	/// comes from the last match, and influence adds cc.influence / (dist / range), capped at 1.
	/// Example: range 10, dist 5 and influence 0.3 adds 0.6. It returns null when nothing is in
	/// range.
	/// </summary>
	public virtual RoomCameraExtra CameraExtras(Vector3 pos) {
		RoomCameraExtra result = null;
		foreach (var extra in extras) {
			var cc = extra.cameraControls;
			if (cc != null && cc.influenceCenter) {
				float dist = (cc.influenceCenter.position - pos).magnitude;
				if (dist < cc.influenceRange) {
					if (result == null) {
						result = new RoomCameraExtra();
						result.zoom = 1f;
					}
					float inf = dist / cc.influenceRange;
					result.zoom *= cc.zoom;
					result.position = cc.influenceCenter.position + cc.offset;
					result.influence += cc.influence / inf;
					if (result.influence > 1)
						result.influence = 1;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Turns a hand-made room into a built room that Unbuild leaves alone. lights must already be
	/// set, and its child special walls are registered with fresh infos.
	/// </summary>
	public virtual void InitSpecialRoom() {
		unbuildable = false;
		lighting = lights.Length > 0 ? RoomLighting.Original : RoomLighting.None;
		built = true;
		foreach (var sw in GetComponentsInChildren<SpecialWalls>(true))
			AddSpecialWalls(new SpecialWallsInfo(), sw.transform.position.x, sw);
	}
	
	public virtual bool CreateSpecials() {
		bool success = true;
		foreach (var s in extras) {
			// For each extras entry, a creature type is picked with rnd. A spawn point places and
			// orients the creature there, otherwise it goes through GenerateMonster. A failed
			// spawn is logged and the method returns false.
			if (s.initialCreature != null && s.initialCreature.types != null && s.initialCreature.types.Length > 0) {
				// create a creature, using initialPaths as well if they are there.
				string t = s.initialCreature.types[rnd.Next(s.initialCreature.types.Length)];
				MonsterType mt = Dungeon.MonsterTypeNamed(t);
				Creature c = null;
				if (s.initialCreature.spawnPoint) {
					// new code
					c = Dungeon.instance.GenerateCreature(s.initialCreature.spawnPoint.position, mt, rnd, false, true, true);
				} else {
					// old (depreciated) code
					c = Dungeon.instance.GenerateMonster(this, mt);
				}
				if (!c) {
					Debug.LogWarning("No creature "+t);
					success = false;
				} else {
					foreach (var tag in s.initialCreature.tags)
						c.AddTag(tag);
					if (!string.IsNullOrEmpty(s.initialCreature.characterName))
						c.characterName = s.initialCreature.characterName;
					
					if (s.initialCreature.spawnPoint) {
						// Specify that this creature must stay in the idle position, for other character types to see.
						c.targetLocation = s.initialCreature.spawnPoint.position;
						// Specify that the creature should face a certain direction.
						c.FaceDirection(s.initialCreature.spawnPoint.forward);
						// A creature that can't walk is also moved to the spawn point's z, since
						// it won't walk there itself.
						if (c.walkSpeed == 0) {
							Vector3 cpos = c.transform.position;
							cpos.z = s.initialCreature.spawnPoint.position.z;
							c.transform.position = cpos;
						}
					}
				}
			}
			if (s.initialItems != null && s.initialItems.items != null && s.initialItems.items.Length > 0) {
				// create items at their spawn point or in the room.
				var everything = InventorySpec.Generate(s.initialItems.items, rnd, this);
				// A single item is placed and activated at the spawn point, several are dropped
				// around it as a linked cluster, and without a spawn point they are dropped near
				// the room centre.
				if (everything != null) {
					foreach (var it in everything) {
						if (s.initialItems.spawnPoint) {
							it.transform.position = s.initialItems.spawnPoint.position;
							it.transform.rotation = s.initialItems.spawnPoint.rotation;
							if (everything.Length == 1)
								it.SetActive(true);
							else // link them together in a cluster
								it.DropNear(s.initialItems.spawnPoint.position, rnd, true, false);
						} else
							it.DropNear(Center(), rnd);
					}
				} else {
					Debug.LogWarning("No items for '"+s.initialItems.items[0].items+"' etc.");
					success = false;
				}
			}
		}
		// True only if every requested creature and item set was created.
		return success;
	}
}

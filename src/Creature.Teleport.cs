public partial class Creature : UnityEngine.MonoBehaviour, SimpleIndexable {

    /// <summary>
    /// Coroutine that hides the creature's renderers and spawns the teleport-out effect at from and
    /// the teleport-in effect at HotSpot(). After about 0.7 seconds it restores the renderers, and
    /// one second after that it destroys both effect objects. The doingTeleportVisual flag makes a
    /// call that starts while another is running exit at once.
    /// </summary>
    public virtual System.Collections.IEnumerator DoTeleportVisual (UnityEngine.Vector3 from, bool suspends) {
        if (doingTeleportVisual)
            yield break;
        doingTeleportVisual = true;
        // The player's UI effect registration is paired with RemoveActiveVisualEffect near the
        // end; both happen only for the player.
        if (IsPlayer ())
            UI.AddActiveVisualEffect ();
        UnityEngine.Renderer[] rs = GetComponentsInChildren<UnityEngine.Renderer> (true);
        // Each renderer's own activeSelf is saved so that only objects that were active before the
        // effect get reactivated afterwards.
        bool[] was =  new bool[rs.Length];
        {for (int i = 0; i < rs.Length; ++i) { 
            was[i] = ((UnityEngine.Component)rs[i]).gameObject.activeSelf;
            // The whole GameObject holding the renderer is turned off, not just the renderer, so
            // anything under that object is hidden too.
            rs [i].gameObject.SetActive (false);
        } }
        UnityEngine.GameObject oout = (UnityEngine.GameObject)Instantiate (Dungeon.instance.teleportOutVisual, from, UnityEngine.Quaternion.identity);
        UnityEngine.GameObject oin = (UnityEngine.GameObject)Instantiate (Dungeon.instance.teleportInVisual, HotSpot (), UnityEngine.Quaternion.identity);
        yield return new UnityEngine.WaitForSeconds (0.3f);
        // The player's camera is released only after the first 0.3 second wait, once both effects
        // are playing.
        if (IsPlayer ())
            Player.freezeCamera = false;
        // When suspends is true, the rooms connected to the departure room, found by position
        // through RoomAt(from), are suspended.
        if (suspends)
            Dungeon.instance.RoomAt (from).SuspendConnected ();
        // PlayerEnter is called on whatever currentRoom holds at this point, so the creature's
        // room should already be the destination.
        if (IsPlayer ())
            currentRoom.PlayerEnter ();
        // After a further 0.4 s, a renderer is re-enabled only if it was active before, still
        // exists, and still has a Creature above it per Util.GetComponentInParent. A piece
        // detached in the meantime stays hidden.
        yield return new UnityEngine.WaitForSeconds (0.4f);
        {for (int i = 0; i < rs.Length; ++i)
            if (was[i] && rs[i] && Util.GetComponentInParent(rs[i].transform, typeof(Creature)))
                rs[i].gameObject.SetActive(true);
        }
        yield return new UnityEngine.WaitForSeconds (0.05f);
        if (IsPlayer ())
            UI.RemoveActiveVisualEffect ();
        // The flag is cleared before the final one-second wait, so a new teleport visual can begin
        // while the old effect objects still exist.
        doingTeleportVisual = false;
        yield return new UnityEngine.WaitForSeconds ((float)1);
        Destroy (oout);
        Destroy (oin);
    }


    public virtual bool TeleportTo (Room r, bool visual) {
        // x is random but kept one unit in from each side of the room: for r.x = 10 and width 6 it
        // falls in [11, 15). y is the room's floor height plus 0.01, and z is fixedZ.
        return TeleportTo (new UnityEngine.Vector3 ((float)(r.x + 1 + rnd.NextDouble () * (r.width - 2)), r.depth * Dungeon.instance.spacing.y + 0.01f, fixedZ), visual);
    }

    public virtual bool TeleportTo (Room r) {
        return TeleportTo (r, true);
    }

    /// <summary>
    /// Both the destination and the current room temporarily allow teleporting so neither can
    /// refuse it. The two original flags are restored afterwards whatever the result.
    /// </summary>
    public virtual bool TeleportForcedTo (Room r) {
        bool allowedR = r.teleportAllowed;
        Room here = CurrentRoom ();
        bool allowedHere = here.teleportAllowed;
        r.teleportAllowed = true;
        here.teleportAllowed = true;
        bool moved = TeleportTo (r, true);
        r.teleportAllowed = allowedR;
        here.teleportAllowed = allowedHere;
        return moved;
    }

    public virtual void Teleport () {
        // The default random teleport goes up to three levels up or down and stays inside the
        // current section.
        Teleport(-3, 3, false);
    }

    public virtual void Teleport(int depthChangeMin, int depthChangeMax, bool outsideSection) {
		// With teleport control, the player picks the destination through
		// Player.DoControlledTeleport. A monster with control only goes on to a random teleport
		// when its flee status is on.
		if (teleportControl.On()) {
			if (IsPlayer()) {
				Player.DoControlledTeleport();
				return;
			}
			else if (!flee.On()) {
				// Intelligent monsters should not teleport to safety randomly when given teleport control
				return;
			}
		}

		// The player gets 50 attempts and other creatures 10. An attempt that finds a room ends
		// the method if the teleport succeeds or if that room forbids teleporting. A null room
		// just uses up an attempt.
		for (int i = 0; i < (IsPlayer() ? 50 : 10); ++i) {
			Room r = RandomNearbyRoom(depthChangeMin, depthChangeMax, outsideSection);
			if (r) {
				if (TeleportTo(r) || !r.teleportAllowed)
					return;
			}
		}
		// The message shows only when every attempt either found no room or found a room that
		// allows teleporting but refused the move.
		if (IsPlayer())
			UI.DoQuickMessage("Strange forces prevent you from teleporting!");
	}

	/// <summary>
	/// Makes 20 tries. Each picks a depth offset in [depthChangeMin, depthChangeMax] inclusive,
	/// which is why 1 is added to Next's exclusive bound; the defaults give -3..3. An offset of 0
	/// can pick another room on the same layer. Returns null when all tries fail.
	/// </summary>
	public virtual Room RandomNearbyRoom(int depthChangeMin, int depthChangeMax, bool outsideSection) {
		Room here = CurrentRoom();
		int depth = here.depth;
		
		for (int i=0; i<20; ++i) {
			int random_depth = depth + rnd.Next(depthChangeMin, depthChangeMax+1);
			MapLayer layer = Dungeon.GetMapLayer(random_depth);
			// A depth with no map layer just wastes a try.
			if (layer != null) {
				Room r = layer.rooms[rnd.Next(layer.rooms.Length)];
				// The room must differ from the current one and share its branch. The section
				// check is skipped when outsideSection is true.
				if ((outsideSection || MapLayer.SameSection(r, here)) && r != here && r.branch == here.branch) {
					return r;
				}
			}
		}

		return null;
	}

	public virtual UnityEngine.Vector3 RandomNearby() {
		// Looks one level up, one level down or on the same level, falling back to the current
		// room and then to HotSpot(). x is chosen the same way as in TeleportTo(Room, bool).
		Room r = RandomNearbyRoom(-1, 1, false);
		if (!r) r = CurrentRoom();
		return r
			? new UnityEngine.Vector3((float)(r.x + 1 + rnd.NextDouble()*(r.width-2)),
					 r.depth * Dungeon.instance.spacing.y + 0.01f,
					 fixedZ)
			: HotSpot();
	}

	public virtual void GenerateCharacterName() {
		characterName = Dungeon.instance.startRoom.GetComponent<StartRoom>().RandomName(sex, 40, rnd);
	}

	/// <summary>
	/// Comparison used by Array.Sort: the nearer interactive sorts first. Distances 2.5 and 4 give
	/// -1.
	/// </summary>
	public virtual int ByInteractiveDistance(Interactive a, Interactive b) {
		float d = DistanceTo(a) - DistanceTo(b);
		return d < 0 ? -1 : d > 0 ? 1 : 0;
	}

	public virtual float DistanceTo(Interactive a) {
		return DistanceTo(a.transform.position);
	}

	/// <summary>The nearest interactive within range</summary> 
	public virtual Interactive NearbyInteractive() {
		// Sorts the stored array in place, then checks only the closest entry against the 3-unit
		// reach.
		if (nearbyInteractives != null && nearbyInteractives.Length > 0) {
			System.Array.Sort(nearbyInteractives, ByInteractiveDistance);
			if (DistanceTo(nearbyInteractives[0].transform.position) < 3) {
				return nearbyInteractives[0];
			}
		}
		return null;
	}

	public virtual bool InteractWithNearbyInteractive() {
		if (nearbyInteractives != null) {
			// Tries interactives from nearest to farthest and stops at the first within 3 units
			// whose Interact accepts this creature, so a near one that declines lets a farther one
			// act.
			System.Array.Sort(nearbyInteractives, ByInteractiveDistance);
			foreach(Interactive i in nearbyInteractives) {
				if (DistanceTo(i.transform.position) < 3 && i.Interact(this)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Each call grows the array by one through concatenation. Nothing checks for duplicates, so
	/// adding the same object twice stores it twice.
	/// </summary>
	public virtual void AddNearbyInteractive(Interactive i) {
		if (nearbyInteractives == null)
			nearbyInteractives = new Interactive[] { i };
		else
			nearbyInteractives = (Interactive[])
				Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Interactive), nearbyInteractives, new Interactive[] { i });
	}

	public virtual void RemoveNearbyInteractive(Interactive i) {
		if (nearbyInteractives != null)
			nearbyInteractives = UtilCS.ArrayRemoveItem(nearbyInteractives, i);
	}

	public virtual void PrewarmAnimations() {
		// Each animation state is blended toward weight 0.1 over 0.25 seconds.
		foreach(UnityEngine.AnimationState a in _animation)
			_animation.Blend(a.name, 0.1f, 0.25f);
	}

	public virtual void SetActive(bool on) {
		if (on) {
			// A dead creature with ragdoll data first reactivates the ragdoll's root hierarchy.
			if (hp <= 0 && ragdollInfo.Length > 0) {
				Util.SetActiveRecursivelyPreordered(ragdollInfo[0].gameObject);
			}
			// Time is caught up before any object is switched on.
			CatchUpTime();
			// When activationOrderAddChildren is set, activationOrder is expanded into every
			// transform beneath each listed object. GetComponentsInChildren with true includes the
			// object itself and inactive children. The flag is then cleared so the expansion
			// happens once.
			if (activationOrderAddChildren) {
				UnityEngine.GameObject[] actOrder = new UnityEngine.GameObject[0];
				foreach(UnityEngine.GameObject go in activationOrder) {
					UnityEngine.Transform[] trs = go.GetComponentsInChildren<UnityEngine.Transform>(true);
					UnityEngine.GameObject[] gos = new UnityEngine.GameObject[trs.Length];
					for (int i=0; i<gos.Length; ++i)
						gos[i] = trs[i].gameObject;
					actOrder = (UnityEngine.GameObject[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(UnityEngine.GameObject), actOrder, gos);
				}
				activationOrder = actOrder;
				activationOrderAddChildren = false;
			}
			gameObject.SetActive(true);
			// Local positions and rotations are recorded once, from the already expanded list.
			// Each later activation snaps every object back to them before enabling it.
			if (activationResetLocalTransform && initialPosition == null) {
				initialPosition = new UnityEngine.Vector3[activationOrder.Length];
				initialRotation = new UnityEngine.Quaternion[activationOrder.Length];
				for (int i=0; i<activationOrder.Length; ++i) {
					initialPosition[i] = activationOrder[i].transform.localPosition;
					initialRotation[i] = activationOrder[i].transform.localRotation;
				}
			}
			for (int i=0; i<activationOrder.Length; ++i) {
				if (activationResetLocalTransform) {
					activationOrder[i].transform.localPosition = initialPosition[i];
					activationOrder[i].transform.localRotation = initialRotation[i];
				}
				activationOrder[i].SetActive(true);
			}
			gameObject.SetActive(true);
			// A rider is activated together with its mount.
			if (rider) rider.SetActive(true);
			DisableSweeps();
			// The idle clip is not forced while mounted or when no idle clip name is set.
			if (_animation && !mount && !string.IsNullOrEmpty(idleAnim))
				_animation.Play(idleAnim);
		}
		else {
			// Clearing detection here destroys any ESP marker before the object is disabled.
			Detect(DetectionType.None);
			gameObject.SetActive(false);
		}
	}

	public virtual void DoCustomizations() {
		// unused counts the optionalParts still slated for destruction, which are kept at the
		// front of the array. Keeping a part copies the last counted entry into its slot: with 4
		// parts, keeping index 1 copies index 3 there and the count drops to 3. The break means
		// only the first customization whose ifMonster matches Label1() applies.
		int unused = optionalParts.Length;
		foreach (CreatureCustomization cust in customizations) {
			if (cust.ifMonster == monsterType.Label1()) {
				foreach (UnityEngine.GameObject go in cust.keepParts) {
					// Remove from the optionalParts to be destroyed
					int i = System.Array.IndexOf(optionalParts, go);
					// A kept part that is not in optionalParts is logged and skipped.
					if (i < 0) {
						UnityEngine.Debug.LogError(go.name + " is not in optionalParts", this);
						continue;
					}
					optionalParts[i] = optionalParts[--unused];
                    
					// Rename part to remove the "-2" for indistinguishable parts
					int index = go.name.IndexOf("-");
					if (index >= 0) {
						go.name = go.name.Substring(0, index);
					}
				}
				foreach (UnityEngine.GameObject destroy in cust.destroyParts) {
					// Listed parts are removed with DestroyImmediate, while leftover optional
					// parts below use the deferred Destroy.
					DestroyImmediate(destroy);
				}
				foreach (CreatureMaterialCustomization matcust in cust.setMaterials) {
					foreach (UnityEngine.Renderer r in matcust.renderers)
						r.sharedMaterial = matcust.material;
				}
				break;
			}
		}
		// Destroy unused parts
		for (int i=0; i<unused; i++) {
			// After the swaps, the first unused entries are exactly the optional parts that no
			// customization kept.
			Destroy(optionalParts[i]);
		}
	}

	public virtual void FirstCreated () {
		if (teleportitis.On ())
			nextTeleportTime = (float)((!Player.creature ? 0 : Player.creature.time) + 15);
		foreach (RandomColorSpec rand in randomizedColors)
			rand.Randomize (rnd);
		// A material index is drawn only when there is more than one material; otherwise
		// randomMaterialIndex keeps its value.
		if (randomizedMaterials.Length > 1)
			randomMaterialIndex = rnd.Next (randomizedMaterials.Length);
		SetRandomizations ();
		CatchUpTime ();
	}

	/// <summary>
	/// Forces a material index and reapplies both colors and material; i must be a valid index into
	/// randomizedMaterials.
	/// </summary>
	public virtual void SetSpecificRandomMaterial (int i) {
		randomMaterialIndex = i;
		SetRandomizations ();
	}

	/// <summary>
	/// Colors go through renderer.material, which in Unity gives each renderer its own material
	/// instance. The chosen material is assigned through sharedMaterial.
	/// </summary>
	void SetRandomizations () {
		foreach (RandomColorSpec rand in randomizedColors)
			rand.renderer.material.SetColor (rand.color, rand.result);
		if (randomizedRenderer)
			randomizedRenderer.sharedMaterial = randomizedMaterials [randomMaterialIndex].material;
	}

	public virtual void FindJiggleTransforms () {
		// Runs only when jiggleParts is set and no entries exist yet, so repeated calls add no
		// duplicates.
		if (!jiggleParts)
			return;
		if (jiggleInfo.Length > 0)
			return;
		UnityEngine.Transform t = null;
		// Bones named Chest, Neck and Head get entries with per-axis scales 13, 10 and 8. A bone
		// that isn't found is skipped.
		t = Util.FindRecursively (transform, "Chest");
		if (t)
			jiggleInfo = (JiggleInfo[])Boo.Lang.Runtime.RuntimeServices.AddArrays (typeof(JiggleInfo), jiggleInfo, new JiggleInfo[]{ new JiggleInfo (t, 13, 13, 13)});
		t = Util.FindRecursively (transform, "Neck");
		if (t)
			jiggleInfo = (JiggleInfo[])Boo.Lang.Runtime.RuntimeServices.AddArrays (typeof(JiggleInfo), jiggleInfo, new JiggleInfo[]{ new JiggleInfo (t, 10, 10, 10)});
		t = Util.FindRecursively (transform, "Head");
		if (t)
			jiggleInfo = (JiggleInfo[])Boo.Lang.Runtime.RuntimeServices.AddArrays (typeof(JiggleInfo), jiggleInfo, new JiggleInfo[]{ new JiggleInfo (t, 8, 8, 8)});
	}
    
	/// <summary>
	/// LateUpdate runs after animation is evaluated, so the rotations applied here sit on top of
	/// this frame's animated pose.
	/// </summary>
	public virtual void LateUpdate() {
		if (!IsPlayer() && faceEnemy && faceEnemyWith && alert.On() && IsAlive() && CanSee(faceEnemy)) {
			UnityEngine.Vector3 fee = faceEnemy.HotSpot("Head");
			// offset is squared distance minus squared range, so a negative value means in range.
			// With range 5, maxOffset is -20; a squared distance of 15 gives offset -10 and blend
			// factor 0.5. Slerp clamps the factor at 1 for closer targets, and RotateTowards caps
			// the turn at faceEnemyMaxAngle degrees from the previous rotation.
			float offset = (fee - transform.position).sqrMagnitude - faceEnemyRange*faceEnemyRange;
			if (offset < 0) {
				UnityEngine.Quaternion rot = faceEnemyWith.rotation;
				faceEnemyWith.LookAt(fee);
				// After LookAt, faceEnemyForward is applied as an extra rotation, so a transform
				// whose facing axis isn't local z can still point at the head.
				faceEnemyWith.Rotate(faceEnemyForward);
				float maxOffset = -faceEnemyRange*faceEnemyRange * 0.8f;
				faceEnemyWith.rotation = UnityEngine.Quaternion.RotateTowards(rot,
						UnityEngine.Quaternion.Slerp(rot, faceEnemyWith.rotation, offset / maxOffset),
						faceEnemyMaxAngle);
			}
		}
		if (mount) {
			// The rider's spine turns toward the mount's forward, offset by riderSpineUp. It is
			// weighted by the mount clip's current weight, or fully when there is no Animation.
			float value = _animation ? _animation[mountAnim].weight : 1;
			riderSpine.rotation = UnityEngine.Quaternion.Slerp(riderSpine.rotation,
					UnityEngine.Quaternion.LookRotation(mount.transform.forward) * UnityEngine.Quaternion.Euler(riderSpineUp),
					value);
		}
		// Jiggle runs only for creatures that are not hiding, not paralysed, frozen or asleep, and
		// alive, with jiggle bones, while a player creature exists. The creature must also have
		// been hit recently, be the player, or share the player's room.
		if (string.IsNullOrEmpty(monsterType.ai.hideAs) && !paralysis.On() && !frozen.On() && !sleep.On() && jiggleInfo.Length > 0 && IsAlive() && Player.creature && (hitJiggle > 0 || IsPlayer() || currentRoom == Player.creature.currentRoom)) {
			// The base amplitude is 0.1, plus 1.2 when confused and 0.6 when stunned. hitJiggle
			// decays by 3 per second; while above zero it adds 1.1 times its value and triples the
			// speed. A hitJiggle of 1 reaches 0 after a third of a second.
			float amount = 0.1f;
			float speed = 0.5f;
			if (confusion.On())
				amount += 1.2f;
			if (stun.On())
				amount += 0.6f;
			if (hitJiggle != 0) {
				hitJiggle -= UnityEngine.Time.deltaTime * 3;
				if (hitJiggle < 0)
					hitJiggle = 0;
				amount += hitJiggle * 1.1f;
				speed *= 3f;
			}
			jiggleTime += speed * UnityEngine.Time.deltaTime;
			for (int i=0; i<jiggleInfo.Length; ++i) {
				JiggleInfo info = jiggleInfo[i];
				// Noise rows i, i+100 and i+200, seeded by the creature's index, give each bone
				// and axis its own motion. The rotation is added on top of the current pose each
				// frame.
				float noiseX = SimplexNoise.Noise(index, i, jiggleTime) * amount;
				float noiseY = SimplexNoise.Noise(index, i + 100, jiggleTime) * amount;
				float noiseZ = SimplexNoise.Noise(index, i + 200, jiggleTime) * amount;
				info.transform.Rotate(info.rotation.x * noiseX, info.rotation.y * noiseY, info.rotation.z * noiseZ);
			}
		}
		if (carriedLight) {
			UnityEngine.Vector3 pos = transform.position;
			// The light follows x and sits half the monster's height above its position, with z
			// pinned to 0.
			carriedLight.transform.position = new UnityEngine.Vector3(pos.x, pos.y + (monsterType.ySize / 2), 0);
		}
	}

    /// <summary>
    /// An attack clip paired with its playback speed; clipSpeed starts at 1.
    /// </summary>
    [System.Serializable]
    public class AttackAnimation {
        public UnityEngine.AnimationClip clip;
        public float clipSpeed;

        public AttackAnimation()
        {
            clipSpeed = 1f;
        }
    }

    /// <summary>
    /// Collider shape and hierarchy depth for one ragdoll bone; AddComponents builds its capsule
    /// collider and rigidbody.
    /// </summary>
    [System.Serializable]
    public class RagdollInfo {
        public UnityEngine.GameObject gameObject;
        public int depth;
        public float radius;
        public float height;
        public int direction;
        public UnityEngine.Vector3 center;
        public UnityEngine.Rigidbody rigidbody;

        public virtual void AddComponents(UnityEngine.GameObject go, UnityEngine.Vector3 velocity) {
            UnityEngine.CapsuleCollider c = (UnityEngine.CapsuleCollider)go.AddComponent(typeof(UnityEngine.CapsuleCollider));
            c.radius = radius;
            c.height = height;
            c.direction = direction;
            c.center = center;
            rigidbody = (UnityEngine.Rigidbody)go.AddComponent(typeof(UnityEngine.Rigidbody));
            // Mass halves with each depth level: 0.75 at depth 0, 0.375 at 1, 0.1875 at 2.
            rigidbody.mass = 0.75f * UnityEngine.Mathf.Pow(2, -depth);
            rigidbody.drag = 0.2f;
            rigidbody.angularDrag = 10;
            rigidbody.velocity = velocity;
        }
    }

    [System.Serializable]
    public class CreatureMaterialCustomization {
        public UnityEngine.Renderer[] renderers;
        public UnityEngine.Material material;
    }
    /// <summary>
    /// Applied by DoCustomizations when ifMonster equals the monster type's Label1().
    /// </summary>
    [System.Serializable]
    public class CreatureCustomization {
        public string ifMonster;
        public UnityEngine.GameObject[] keepParts;
        public UnityEngine.GameObject[] destroyParts;
        public CreatureMaterialCustomization[] setMaterials;
    }

    [System.Serializable]
	public class NameAndMaterial {
		public string newMonsterName;
		public UnityEngine.Material material;
	}

    /// <summary>
    /// rotation holds the per-axis scales that LateUpdate multiplies with noise.
    /// </summary>
    [System.Serializable]
    public class JiggleInfo {
        public UnityEngine.Transform transform;
        public UnityEngine.Vector3 rotation;

        public JiggleInfo (UnityEngine.Transform t, float xr, float yr, float zr) {
            transform = t;
            rotation = new UnityEngine.Vector3(xr, yr, zr);
        }
    }
    
    /// <summary>
    /// DetectionType.None clears detection, destroys the marker and returns true. Any other type is
    /// refused when a marker already exists, when the creature is dead, or when it is hiding under
    /// peace. If the new ESP can't update from the creature, it is removed, detection resets to
    /// None and the method returns false.
    /// </summary>
    public virtual bool Detect (DetectionType t) {
		if (t == DetectionType.None) {
			detectionType = t;
			if (esp) {
				Destroy (esp.gameObject);
				esp = null;
			}
		} else if (esp || hp <= 0)
            return false;
		else if (!string.IsNullOrEmpty(monsterType.ai.hideAs) && peace.On())
			return false; 
		else {
			// The level only rises here, which relies on the enum's ordering.
			if (t > detectionType)
				detectionType = t;
			esp = (ESP)Instantiate (Dungeon.instance.espPrefab);
			if (!esp.UpdateFromCreature (this)) {
				Destroy (esp.gameObject);
				esp = null;
                detectionType = DetectionType.None;
				return false;
			}
		}
		return true;
    }

    public virtual void UpdateESP () {
		if (!esp) return;
		// Telepathic detection lapses once the player's telepathy is off. The marker is also
		// dropped on death or when an update fails.
		if (detectionType == DetectionType.Telepathic && !Player.creature.telepathy.On() ||
		    hp <= 0 || !esp.UpdateFromCreature (this)) {
			Destroy (esp.gameObject);
			detectionType = DetectionType.None;
			esp = null;
		}
    }

    public virtual void SetCarriedLight (bool on) {
        // Without a carried light, the current room's basic light is toggled instead.
        if (carriedLight) carriedLight.SetActive (on);
        else currentRoom.SetBasicLight (on);
    }

    public virtual void DoRiding(float deltaT) {
        float value = 1;
        if (_animation) {
            _animation.CrossFade (mountAnim, 0.5f);
            value = _animation [mountAnim].weight;
        }
        // The mount clip's weight sets how far toward the saddle the rider moves, so a weight of
        // 0.5 puts it halfway. If the dungeon rejects the move, the rider dismounts.
        var saddlePos = UnityEngine.Vector3.Lerp (transform.position, mount.saddle.position, value);
        if (Dungeon.instance.TryMoveCreatureAt (transform.position, saddlePos, this) != null) {
            transform.position = saddlePos;
            transform.rotation = UnityEngine.Quaternion.Slerp (transform.rotation, mount.saddle.rotation, value);
        } else {
            Mount (null);
        }
    }

    public virtual void Mount(Creature other) {
		// Re-mounting the same creature, or a mount that already has a rider, is ignored. The old
		// mount's rider link is cleared before the new one is set, and mounting also clears
		// targetItem.
		if (mount == other || (other && other.rider)) return;
		if (mount) mount.rider = null;
		mount = other;
		if (mount) {
			mount.rider = this;
			targetItem = null;
		}
		
		if (_animation) {
			ProcessAnimations();
			// While mounted, every clip except mountAnim is restricted to riderSpine and its
			// children. On dismount that restriction is removed.
			foreach(UnityEngine.AnimationState state in _animation) {
				if (state.clip.name != mountAnim)
                if (mount)
                    state.AddMixingTransform (riderSpine);
                else
                    state.RemoveMixingTransform (riderSpine);
			}
			_animation.Play(mountAnim);
		}
    }

    /// <summary>
    /// "angry" becomes "convulsive" for amoeboids, molds and vortices, and "disturbed" for
    /// spheroids, fungi and constructs. Any other word or race is returned unchanged.
    /// </summary>
    public virtual string Word(string w) {
		switch (monsterType.race) {
		case Race.Amoeboid:
		case Race.Mold:
		case Race.Vortex:
			switch (w) {
			case "angry": return "convulsive";
			}
			break;
		case Race.Spheroid:
		case Race.Fungus:
		case Race.Construct:
			switch (w) {
			case "angry": return "disturbed";
			}
			break;
		}
		return w;
	}

    public virtual void Log(string s) {
    }

    public virtual void Main() {
    }

    /// <summary>
    /// Removes the MonsterAI and turns each mesh renderer into a detached Decoration on the
    /// physical decoration layer, sorted with ByDecoY. Piece 0 gets an upward velocity change of 3.
    /// The others get the kill force plus jitter, scaled by (n - i)/n: with 4 pieces, indices 1 to
    /// 3 get 3/4, 2/4 and 1/4. A 0.016 s pause after each odd index spreads the work over frames.
    /// </summary>
    public virtual System.Collections.IEnumerator DestroyCoroutine(UnityEngine.Vector3 killforce) {
        Destroy(GetComponent<MonsterAI>());
        UnityEngine.MeshRenderer[] renderers = GetComponentsInChildren<UnityEngine.MeshRenderer>();
        Decoration[] pieces = new Decoration[0];
        foreach (UnityEngine.MeshRenderer mr in renderers) {
            Decoration piece = mr.gameObject.AddComponent<Decoration>();
            mr.gameObject.layer = Layers.PhysicalDecoration;
            mr.transform.parent = null;
            pieces = (Decoration[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Decoration), pieces, new Decoration[] { piece });
        }
        System.Array.Sort(pieces, ByDecoY);
        for (int i = 0; i < pieces.Length; ++i) {
            Decoration piece = pieces[i];
            UnityEngine.MeshCollider mc = piece.gameObject.AddComponent<UnityEngine.MeshCollider>();
            mc.material = Dungeon.instance.creaturePieceMaterial;
            // Unity requires mesh colliders on non-kinematic rigidbodies to be convex.
            mc.convex = true;
            piece.BecomeRigidbody();
            if (i == 0)
                piece.rigidbody.AddForce(new UnityEngine.Vector3(0, 3, 0), UnityEngine.ForceMode.VelocityChange);
            else
                piece.rigidbody.AddForce((killforce + UnityEngine.Random.onUnitSphere * 1.5f) * (pieces.Length - i) / pieces.Length, UnityEngine.ForceMode.VelocityChange);
            if ((i & 1) == 1)
                yield return new UnityEngine.WaitForSeconds(0.016f);
        }
        // The creature object is destroyed only after every piece has been given physics.
        DestroyGameObject();
        yield return null;
    }
}

/*
 * Picks what the mouse points at, places its hover label on screen, and also handles visibility
 * tests, icon caches, screen fades and GUI scaling for the UI. UpdateCursorInfo refreshes raycast
 * hits on every fourth call when not on mobile. UpdateCursorHits scores the hits and passes the
 * winner to SetCursorInfoObject, which moves the selection. The shared fields cursoredObject,
 * cursoredInfo, cursoredLocation and cursoredUI link these steps, and DrawIntrinsicIcon can also
 * set them from a HUD icon. StartGUI sets screenWidth, screenHeight and mousePosition in scaled
 * GUI units, which the drawing code reads afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class UI : MonoBehaviour {
	public virtual void UpdateCursorInfo() {
		if (!cameraVisualControls || !Dungeon.instance) {
			return;
		}
		if (cursoredUI) {
			cursoredObject = null;
		} else if (!(mobile)) {
			// This is a post-increment, so hits refresh when the old count is 0, 4, 8 and so on.
			int _cursorInfoCycle_56_37 = cursorInfoCycle;
			cursorInfoCycle = _cursorInfoCycle_56_37 + 1;
			if (_cursorInfoCycle_56_37 % 4 == 0) {
				UpdateCursorHits();
			}
		}
		// Setting the width to zero hides the debug gizmo. It reappears only if a renderer is
		// found below.
		Vector3 debugSize = debugBounds.size;
		debugSize.x = 0;
		debugBounds.size = debugSize;
		if (cursoredObject || !(string.IsNullOrEmpty(cursoredInfo))) {
			GUI.color = Color.white;
			Vector3 guiPoint = Vector3.zero;
			if (cursoredObject) {
				// Keeps the tallest renderer that is not a particle renderer, judged by y extent.
				// On a tie the earlier renderer stays.
				Renderer[] renderers = cursoredObject.GetComponentsInChildren<Renderer>();
				Renderer r = null;
				if (renderers != null && renderers.Length > 0) {
					for (int i = 0; i < renderers.Length; i++) {
						if (!(renderers[i] as ParticleRenderer)) {
							if (r) {
								if (renderers[i].bounds.extents.y <= r.bounds.extents.y) {
									continue;
								}
							}
							r = renderers[i];
						}
					}
				}
				if (r) {
					// Screen y grows upward, so the label sits 20 px below the bottom of the
					// bounds. If that point is under 40 px, the label moves 20 px above the top
					// instead.
					guiPoint = Camera.main.WorldToScreenPoint(r.bounds.center - new Vector3(0, r.bounds.extents.y, 0)) - new Vector3(0, 20, 0);
					if (guiPoint.y < 40) {
						guiPoint = Camera.main.WorldToScreenPoint(r.bounds.center + new Vector3(0, r.bounds.extents.y, 0)) + new Vector3(0, 20, 0);
					}
					debugBounds = r.bounds;
				} else {
					guiPoint = Camera.main.WorldToScreenPoint(cursoredObject.transform.position) + new Vector3(0, 20, 0);
				}
			} else {
				guiPoint = Camera.main.WorldToScreenPoint(cursoredLocation) + new Vector3(0, 20, 0);
			}
			guiPoint = GUIUtility.ScreenToGUIPoint(guiPoint);
			// Flips y because GUI coordinates grow downward.
			guiPoint.y = screenHeight - guiPoint.y;
			string str = cursoredInfo;
			// When the player is blind, a label more than 0.2 of the width from the centre becomes
			// a blur. For example, x 100 on a width of 800 gives |0.125-0.5| = 0.375, so it blurs.
			// Labels for UI elements are exempt.
			if (!(cursoredUI) && Player.creature.blindness.On() && !((screenWidth <= 0) || Mathf.Abs(guiPoint.x / screenWidth - 0.5f) <= 0.2f)) {
				str = "a blur";
			}
			// The label box is centred on guiPoint.x and has zero height.
			OutlineText(new Rect(guiPoint.x - cursorInfoWidth / 2, guiPoint.y, cursorInfoWidth, 0), str, new GUIStyle("CursorInfo"));
		}
	}
	public virtual void OnDrawGizmos() {
		// The width is positive only when UpdateCursorInfo found a renderer this pass.
		if (debugBounds.size.x > 0) {
			Gizmos.color = new Color(0, 1, 0, 0.3f);
			Gizmos.DrawCube(debugBounds.center, debugBounds.size);
		}
	}
	public static void AlertObject(GameObject go, string label) {
		instance.SetCursorInfoObject(go, label);
	}
	private void SetCursorInfoObject(GameObject go, string label) {
		// Deselects the previous object before it is replaced.
		if (cursoredObject) {
			SetSelected(cursoredObject, false);
		}
		cursoredObject = go;
		if (go) {
			SetSelected(cursoredObject, true);
			SetCursorInfo(label);
		} else {
			SetCursorInfo(string.Empty);
		}
	}
	/// <summary>
	/// Each non-trigger hit climbs its parent chain until some level gives non-empty info. The
	/// highest score wins, ties keep the first, and a score of 0 never wins because bestScore
	/// starts at 0.
	/// </summary>
	private void UpdateCursorHits(RaycastHit[] hits, bool preciseHit) {
		string lastInfo = null;
		GameObject lastObj = null;
		int bestScore = 0;
		foreach (RaycastHit hit in hits) {
			if (hit.collider.isTrigger) {
				continue;
			}
			Transform h = hit.transform;
			string info = null;
			int score = 0;
			GameObject obj = null;
			while (h) {
				// Only obj is reset at each level, so info and score from a lower level carry up
				// the chain.
				obj = null;
				int layer = h.gameObject.layer;
				// This runs for every hit, so cursoredLocation ends at the last non-trigger hit
				// processed.
				cursoredLocation = hit.point;
				cursoredLocationCommand = string.Empty;
				if (layer == Layers.Player) {
					info = string.Empty;
					score = 0;
				} else if (0 != ((1 << (layer & 31)) & Layers.AllMonsters)) {
					Creature creature = Util.GetComponentInParent(h, typeof(Creature)) as Creature;
					if (!(creature)) {
						Debug.LogError(("No Creature script on " + h.gameObject), h);
					} else {
						// A creature counts if it is neither tame nor peaceful, is in conflict, or
						// was hit precisely.
						if (!(creature.IsPlayer()) && ((creature.tame.Off() && creature.peace.Off()) || creature.conflict.On() || preciseHit)) {
							obj = creature.gameObject;
							info = Player.CanSee(creature)
								? creature.LabelX()
								: string.Empty;
							// Scores: dead and tame 9, dead 8, harmless 9 on a precise hit and 3
							// otherwise, tame and not in conflict 4, any other creature 10.
							score = creature.IsDead()
								? (creature.tame.On() ? 9 : 8)
								: ((creature.monsterType.attacks.Length == 0)
									? (preciseHit ? 9 : 3)
									: (creature.tame.On() && !creature.conflict.On()
										? 4
										: 10));
						}
					}
				} else if (0 != ((1 << (layer & 31)) & Layers.AllItems)) {
					Item item = Util.GetComponentInParent(h, typeof(Item)) as Item;
					if (item && Player.CanSee(item) && !(item.owner)) {
						// Shop items count only on precise hits. A shop container scores 5, other
						// shop items 6, and unowned loose items 7.
						if (!(item.shopOwner) || preciseHit) {
							obj = item.gameObject;
							info = item.LabelX();
							score = (item.shopOwner)
								? (item.type.category == ItemCategory.Container ? 5 : 6)
								: 7;
						}
					}
				} else if ("DoorHandle" == h.tag || "Door" == h.tag) {
					Door d = Util.GetComponentInParent(h, typeof(Door)) as Door;
					// Needs a precise hit. A handle always counts, but a door body counts only
					// when the door is closed. On mobile, doors a creature keeps from closing are
					// skipped.
					if (preciseHit && ("DoorHandle" == h.tag || !(d.isOpen)) && (!(mobile) || !(d.CreatureBlockingClose()))) {
						if (d.RoomLeft().IsVisiblyXConnectedTo(Player.creature.CurrentRoom()) || d.RoomRight().IsVisiblyXConnectedTo(Player.creature.CurrentRoom())) {
							if (Player.CanSee(d)) {
								obj = d.gameObject;
								info = d.Label();
								score = 2;
							}
						}
					}
				} else {
					// Fallback: looks for special walls at the hit's x in the room under the hit.
					Room room = Dungeon.instance.RoomAt(hit.point);
					if (room) {
						SpecialWalls sw = room.SpecialWallsAt(hit.point.x);
						if (sw) {
							info = sw.Label();
							score = 2;
						}
					}
				}
				if (!(string.IsNullOrEmpty(info))) {
					break;
				}
				h = h.parent;
			}
			if (score > bestScore) {
				bestScore = score;
				lastInfo = info;
				lastObj = obj;
			}
		}
		// Skips re-selecting an object that is already cursored.
		if (lastObj && cursoredObject == lastObj) {
			return;
		}
		if (!(string.IsNullOrEmpty(lastInfo))) {
			SetCursorInfoObject(lastObj, lastInfo);
		} else {
			SetCursorInfoObject(null, string.Empty);
		}
	}
	public virtual void SetSelected(GameObject go, bool on) {
	}
	public static bool OnScreen(Vector3 p, float x, float y) {
		// Tests two points: the base shifted left by half of x, and the point shifted right by
		// half of x and up by y.
		return OnScreen(new Vector3(p.x - x / 2, p.y, p.z)) || OnScreen(new Vector3(p.x + x / 2, p.y + y, p.z));
	}
	public static bool OnScreen(Vector3 p) {
		Vector3 v = mainCamera.WorldToViewportPoint(p);
		return v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1;
	}
	public static bool OnScreen(Bounds p) {
		Vector3 v0 = mainCamera.WorldToViewportPoint(p.min);
		// Bounds overlap the viewport unless the min corner lies past the right or top edge, or
		// the max corner lies before the left or bottom edge.
		if (!(v0.x > 1 || v0.y > 1)) {
			Vector3 v1 = mainCamera.WorldToViewportPoint(p.max);
			return v1.x >= 0 && v1.y >= 0;
		} else {
			return false;
		}
	}
	public virtual void Update() {
		if (!playerPortrait) {
			RedrawPlayerPortraitSoon();
		}
		input.Update();
	}
	private void DrawIntrinisicIcons() {
		intrinsicIcon = new Dictionary<string, Texture>();
		foreach (GameObject go in intrinsicIconPrefabs) {
			// Add throws if two prefabs share a name.
			intrinsicIcon.Add(go.name, Dungeon.RenderPrefabIcon("Intrinsic-" + go.name, go, 1.2f, new Vector3(0, 0, 1), Quaternion.identity));
		}
	}
	private void DrawIntrinsicIcon(float x, string rscname, string tooltip) {
		if (null == intrinsicIcon) {
			DrawIntrinisicIcons();
		}
		if (!(intrinsicIcon.ContainsKey(rscname))) {
			// The flag makes a missing icon log only once.
			if (!(errDrawIntrinsicIcon)) {
				Debug.LogError("No icon prefab for " + rscname);
				errDrawIntrinsicIcon = true;
			}
		} else {
			Rect r = new Rect(x, intrinsicIconRect.y, intrinsicIconRect.width, intrinsicIconRect.height);
			GUI.DrawTexture(r, intrinsicIcon[rscname]);
			if (Event.current.type == EventType.Repaint && r.Contains(mousePosition)) {
				// Turns the icon rect into a world point 18 px below its bottom edge.
				// Screen.height minus yMax converts GUI y to screen y.
				cursoredLocation = Camera.main.ScreenToWorldPoint(new Vector3(r.x + r.width / 2, Screen.height - r.yMax - 18, -Camera.main.transform.position.z));
				cursoredInfo = tooltip;
				cursoredUI = true;
			}
		}
	}
	public virtual Texture TalentIcon(Talent t) {
		// Rebuilds the whole cache; a null prefab leaves a null entry.
		if (talentIcon == null || rerenderIcons) {
			talentIcon = new Texture[talentIconPrefabs.Length];
			for (int idx = 0; idx < talentIconPrefabs.Length; idx++) {
				GameObject go = talentIconPrefabs[idx];
				if (go) {
					talentIcon[idx] = Dungeon.RenderPrefabIcon("Talent-" + go.name, go, 1 / talentIconZoom, new Vector3(0, 0, 1), Quaternion.identity);
				}
			}
		}
		// Talent values map to slot value minus 1, so talent 1 reads slot 0. A talent value of 0
		// would index -1 and throw.
		int index = ((int)t) - 1;
		return talentIcon[index];
	}
	public static YieldInstruction FadeToClick(Color c, float t) {
		mode = UIMode.FadeTo;
		return FadeTo(c, t);
	}
	public static YieldInstruction FadeTo(Color c, float t) {
		fadeToClicked = false;
		return instance.StartCoroutine(instance.FadeToColor(c, t));
	}
	public static void FadeToTombstone(string cause) {
		instance.StartFadeToTombstoneProc(cause);
	}
	private void StartFadeToTombstoneProc(string cause) {
		StartCoroutine(FadeToTombstoneProc(cause));
	}
	private System.Collections.IEnumerator FadeToTombstoneProc(string cause) {
		yield return FadeTo(Color.black, 0.25f);
		// Converts height into a depth figure; y = -20 gives 100. Depth 100 reads "100 feet down",
		// 6000 reads "1000 fathoms down", and 2 reads "20 inches down".
		float depth = (10 - Player.creature.transform.position.y) * 100 / 30;
		string depthstr = null;
		if (depth > 5000 && depth < 5270) {
			depthstr = "almost a mile below";
		} else if (depth >= 5270 && depth < 5300) {
			depthstr = "a mile below";
		} else if (depth >= 1000) {
			depthstr = (Mathf.RoundToInt(depth / 6 / 10) * 10) + " fathoms down";
		} else if (depth > 9) {
			depthstr = (Mathf.RoundToInt(depth / 5) * 5) + " feet down";
		} else {
			depthstr = (Mathf.RoundToInt(depth * 12 / 10) * 10) + " inches down";
		}
		// Drops the last character of cause, so cause must not be empty.
		cause = cause.Substring(0, cause.Length - 1) + ", " + depthstr + " in " + Dungeon.BranchInfoFor(Player.creature.CurrentRoom()).theName;
		// Uses the mobile tombstone on mobile or with vertex-lit rendering.
		GameObject ts = mobile || Camera.main.actualRenderingPath == RenderingPath.VertexLit ? tombstoneMobile : tombstone;
		ts.SetActive(true);
		GameObject.Find("Tombstone/Name").GetComponent<TextMeshFolder>().text = Player.creature.characterName;
		GameObject.Find("Tombstone/Description").GetComponent<TextMeshFolder>().text = cause;
		yield return new WaitForSeconds(0.15f);
		// After a short pause, fades from black to clear over 3 s to reveal the tombstone.
		yield return FadeTo(new Color(0,0,0,0), 3);
	}
	private System.Collections.IEnumerator FadeToColor(Color c, float t) {
		Color ff = fadeToColor;
		float st = Time.time;
		while (Time.time <= st + t) {
			float v = (Time.time - st) / t;
			// Easing is quadratic, so halfway through the time the colour is a quarter of the way
			// there.
			fadeToColor = Color.Lerp(ff, c, v * v);
			yield return null;
		}
		// Sets the exact target, because the loop can stop before v reaches 1.
		fadeToColor = c;
	}
	public static void DrawLogs(string[] log, int cursor, int logRingSize) {
		// Reads the ring from cursor onward with wraparound. For size 4 and cursor 2 the order is
		// 2, 3, 0, 1, and empty slots are skipped.
		for (int i = 0; i < logRingSize; i++) {
			string m = log[(cursor + i) % logRingSize];
			if (!(string.IsNullOrEmpty(m))) {
				GUILayout.Label(m, "Log");
			}
		}
	}
	public virtual void DoWindows() {
		OverlayWindow.AllGUI();
		if (Util.GetGUIKeyDown(KeyCode.F5)) {
			if (Player.creature && cursoredObject) {
				new DebugObjectWindow(cursoredObject);
			} else {
				new DebugWindowChooser();
			}
		}
	}
	public virtual void OutlineText(Rect r, string t, GUIStyle style) {
		Color oldColor = GUI.color;
		// Draws from the last offset down to index 0, so the white copy at index 0 lands on top of
		// the black ones.
		for (int i = shaddx.Length - 1; i >= 0; i--) {
			GUI.color = (i == 0) ? Color.white : Color.black;
			GUI.Label(new Rect(r.x + shaddx[i], r.y + shaddy[i], r.width, r.height), t, style);
		}
		GUI.color = oldColor;
	}
	/// <summary>
	/// Picks a virtual GUI size with minimums of 640x400 on mobile and 800x450 elsewhere, then
	/// widens one axis to match the screen aspect. For example, 1920x1080 at uiScale 2 becomes
	/// 960x540, giving a GUI matrix scale of 2.
	/// </summary>
	public static void StartGUI() {
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		mousePosition = Event.current.mousePosition;
		Vector2 size = new Vector2(Screen.width, Screen.height);
		if (mobile) {
			if (screenDiagonalInches > 5.8f) {
				size = size * (130 / screenDpi / uiScale);
			} else {
				size = new Vector2(640, 400) / uiScale;
			}
			if (size.x < 640) {
				size.x = 640;
			}
			if (size.y < 400) {
				size.y = 400;
			}
		} else {
			size = size / uiScale;
			if (size.x < 800) {
				size.x = 800;
			}
			if (size.y < 450) {
				size.y = 450;
			}
		}
		if (size.x * screenHeight / screenWidth > size.y) {
			size.y = size.x * screenHeight / screenWidth;
		} else {
			size.x = size.y * screenWidth / screenHeight;
		}
		if ((Screen.width != size.x || Screen.height != size.y)) {
			GUI.matrix = Matrix4x4.Scale(new Vector3(screenWidth / size.x, screenHeight / size.y, 1));
			mousePosition = GUIUtility.ScreenToGUIPoint(mousePosition);
			screenWidth = size.x;
			screenHeight = size.y;
		}
		GUI.skin = instance.skin;
	}
	public virtual void DoScreenGrabbedOnMobile() {
		if (!cameraVisualControls) {
			return;
		}
		if (!mobile) {
			return;
		}
		// The camera shows walls only while the inventory or information panel is open.
		if (mode == UIMode.Inventory || mode == UIMode.InformationPanel) {
			cameraVisualControls.SetWallsOnly(true);
		} else {
			cameraVisualControls.SetWallsOnly(false);
		}
	}
	public static bool ScreenBusy() {
		// The screen counts as busy under any UI mode, an open upgrade panel, a left popup, or a
		// full-screen tutor.
		return mode != UIMode.None || instance.showPlayerUpgrades != UpgradePanel.None || instance.showLeftPopup || instance.TutorFullScreen();
	}
}

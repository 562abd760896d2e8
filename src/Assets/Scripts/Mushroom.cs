/*
 * Makes a food item that grows into patches and can turn a big patch into a monster. When an
 * unspawned mushroom settles against a wall in a room whose visibility is known, it stores itself
 * in a static slot for its colour with a time 0.1 s ahead. Once that time passes, its LateUpdate
 * gathers nearby unspawned mushrooms of the same type and may spawn a monster from the blue or red
 * list, then marks them spawned. Shape varies with a seed that is drawn at creation and saved.
 * MakePatch scatters a cluster when a room is built.
 */
using UnityEngine;
using System.Linq;
using Boo.Lang;

[System.Serializable]
public class Mushroom : Food {
	/// <summary>
	/// Seeds the RandomStream in Start. It stays 8 until FirstCreated replaces it, and it is saved
	/// so the mushroom keeps its shape after loading.
	/// </summary>
	private int shapeSeed;
	/// <summary>
	/// Set once this mushroom has fed a monster spawn. It drops out of later patch counts and lets
	/// IsUnbuildable return true.
	/// </summary>
	private bool spawned;
	
	[System.NonSerialized]
	public static Mushroom checkBluePatch;
	[System.NonSerialized]
	public static float checkBluePatchTime;
	[System.NonSerialized]
	public static Mushroom checkRedPatch;
	[System.NonSerialized]
	public static float checkRedPatchTime;
	/// <summary>
	/// Cache of mushroom item types, filled on first use by MakePatch.
	/// </summary>
	[System.NonSerialized]
	public static ItemType[] itemTypes;
	
	public Mushroom() {
		shapeSeed = 8;
	}
	
	public override void SerializeTo(TextTree t, int n, bool equip) {
		base.SerializeTo(t,n,equip);
		t.Add("shapeSeed",this.shapeSeed);
		t.Add("spawned",this.spawned);
	}
	
	public override void Deserialize(TextTree t) {
		base.Deserialize(t);
		this.shapeSeed = ((int)(System.Math.Truncate(t.GetFloat("shapeSeed"))));
		this.spawned = t.GetBoolean("spawned");
		// Loaded mushrooms stay frozen where they were saved until DropInPosition makes them
		// dynamic again.
		this.rigidbody.isKinematic = true;
	}
	
	public override Texture Icon() {
		return this.type.Icon();
	}
	
	public override string EnchantmentLabel() {
		if (!(this.enchantmentKnown)) {
			return string.Empty;
		}
		// The label follows enchantment: -3 is extremely toxic, -1 toxic, 0 nutritious, 1 or 2
		// tasty, and 3 or more powerful.
		if (this.enchantment < -2) {
			return "extremely toxic ";
		}
		if (this.enchantment < 0) {
			return "toxic ";
		}
		if (this.enchantment == 0) {
			return "nutritious ";
		}
		if (this.enchantment <= 2) {
			return "tasty ";
		}
		return "powerful ";
	}
	
	public override bool IsUnbuildable() {
		return this.spawned && (!((bool)owner) && (!container && (!((bool)shopOwner) && (!(type.category == ItemCategory.Container) && !(type.neverUnbuild)))));
	}
	
	public override void FirstCreated(Room room) {
		base.FirstCreated(room);
		this.shapeSeed = room.rnd.Next();
	}
	
	public override void Start() {
		base.Start();
		Transform main = this.transform.Find("MushroomArmature/Bone/1");
		Transform b2 = main.Find("2");
		Transform c2 = b2.Find("3");
		// The draws happen in a fixed order from the saved seed, so reordering or adding draws
		// would reshape every existing mushroom.
		RandomStream streamLocal = new RandomStream(this.shapeSeed);
		main.localRotation = main.localRotation * Quaternion.Euler(0, streamLocal.Next(15), streamLocal.Next(15));
		b2.localRotation = b2.localRotation * Quaternion.Euler(0, streamLocal.Next(15), streamLocal.Next(15));
		c2.localRotation = c2.localRotation * Quaternion.Euler(0, streamLocal.Next(15), streamLocal.Next(15));
		float distScale = streamLocal.NextSingle(0.3f, 1.9f);
		Vector3 tv = main.localPosition;
		// Each bone moves back along x by NextDouble() * 0.2 * distScale. For example, a draw of
		// 0.5 with distScale 1.9 moves it 0.19.
		tv.x = ((float)(main.localPosition.x - streamLocal.NextDouble() * 0.2f * distScale));
		main.localPosition = tv;
		Vector3 tv0 = b2.localPosition;
		tv0.x = ((float)(b2.localPosition.x - streamLocal.NextDouble() * 0.2f * distScale));
		b2.localPosition = tv0;
		Vector3 tv1 = c2.localPosition;
		tv1.x = ((float)(c2.localPosition.x - streamLocal.NextDouble() * 0.2f * distScale));
		c2.localPosition = tv1;
		c2.localScale = c2.localScale * streamLocal.NextSingle(0.7f, 1.3f);
		main.localScale = main.localScale * streamLocal.NextSingle(0.8f, 1.2f);
	}
	
	public override void DropInPosition(Vector3 pos, Quaternion rot, Vector3 velocity) {
		this.rigidbody.isKinematic = false;
		// The given rotation is dropped, so a mushroom always falls facing forward and upright
		// until it hits a wall.
		base.DropInPosition(pos, Quaternion.LookRotation(Vector3.forward, Vector3.up), velocity);
	}
	
	public override void OnCollisionEnter(Collision collision) {
		if (collision.gameObject.layer != Layers.Walls) {
			return;
		}
		for(int i = 0, len = collision.contacts.Length; i < len; i++) {
			ContactPoint p = collision.contacts[i];
			// A contact within about 0.22 units of the pivot (0.05 squared) freezes the mushroom
			// and snaps it to the contact point.
			if ((p.point - this.transform.position).sqrMagnitude < 0.05f) {
				this.rigidbody.isKinematic = true;
				this.transform.rotation.SetLookRotation(p.normal, this.transform.up);
				this.transform.position = p.point;
				if (!(spawned) && ((bool)CurrentRoom() && CurrentRoom().visibility != Visibility.Unknown)) {
					if (IsBlue()) {
						Instantiate(Dungeon.instance.mushrooms.blueSparkler, this.transform.position, this.transform.rotation);
						// Each landing pushes the check 0.1 s ahead, so in a burst only the last
						// mushroom to land runs it.
						Mushroom.checkBluePatchTime = Time.time + 0.1f;
						Mushroom.checkBluePatch = this;
					} else {
						Instantiate(Dungeon.instance.mushrooms.redSparkler, this.transform.position, this.transform.rotation);
						Mushroom.checkRedPatchTime = Time.time + 0.1f;
						Mushroom.checkRedPatch = this;
					}
				}
			}
		}
	}
	
	public virtual bool IsBlue() {
		// The colour comes only from the first character of the identified name. A name starting
		// with 'b' is blue; anything else is red.
		return type.identifiedName[0] == "b"[0];
	}
	
	/// <summary>
	/// Predicate for Item.All. It keeps unspawned mushrooms of the same type within 1 unit
	/// vertically and 20 horizontally whose rooms are visibly X-connected. This mushroom counts
	/// itself while it is unspawned.
	/// </summary>
	public virtual bool IsNearbyUnspawnedMushroom(Item i) {
		if (i.type.category != ItemCategory.Food) {
			return false;
		}
		Mushroom m = i as Mushroom;
		if (!((bool)m)) {
			return false;
		}
		if (m.spawned) {
			return false;
		}
		if (!(Mathf.Abs(m.transform.position.y - this.transform.position.y) <= 1)) {
			return false;
		}
		if (!(Mathf.Abs(m.transform.position.x - this.transform.position.x) <= 20)) {
			return false;
		}
		if (!(m.type == type)) {
			return false;
		}
		Room a = m.CurrentRoom();
		Room b = CurrentRoom();
		return (bool)a && ((bool)b && a.IsVisiblyXConnectedTo(b));
	}
	
	public override void LateUpdate() {
		if ((bool)checkBluePatch || (bool)checkRedPatch) {
			// Only the scheduled mushroom runs this, and only after its time has passed. Clearing
			// the slot first makes the check happen once.
			if ((IsBlue() ? checkBluePatch : checkRedPatch) == this && !(Time.time < (IsBlue() ? checkBluePatchTime : checkRedPatchTime))) {
				if (IsBlue()) {
					checkBluePatch = null;
				} else {
					checkRedPatch = null;
				}
				Item[] patch = Item.All(IsNearbyUnspawnedMushroom);
				if (patch.Length > 0) {
					string[] monsterTypes = IsBlue() ? Dungeon.instance.mushrooms.blueMonsters : Dungeon.instance.mushrooms.redMonsters;
					ParticleSystem spawnEffect = IsBlue() ? Dungeon.instance.mushrooms.blueSparkler : Dungeon.instance.mushrooms.redSparkler;
					int minSize = IsBlue() ? Dungeon.instance.mushrooms.blueMinimum : Dungeon.instance.mushrooms.redMinimum;
					bool tameSpawn = IsBlue() ? Dungeon.instance.mushrooms.blueTame : Dungeon.instance.mushrooms.redTame;
					// A null monster list means this colour only sparkles and never spawns.
					if (monsterTypes != null) {
						ParticleSystem p = Instantiate(spawnEffect) as ParticleSystem;
						p.enableEmission = false;
						Vector3 center = Vector3.zero;
						int i1 = 0;
						Item[] tmp0 = patch;
						int len0 = tmp0.Length;
						while (i1 < len0) {
							center += tmp0[i1].transform.position;
							p.transform.position = tmp0[i1].transform.position + new Vector3(0, 0.2f, 0);
							// Each mushroom emits 5 + Length/4 particles using integer division,
							// so 10 mushrooms give 7 each.
							p.Emit(5 + (int)(Mathf.Floor(patch.Length/4)));
							i1++;
						}
						center /= (float)(patch.Length);
						// A patch below the minimum stays unspawned, so a later landing can check
						// it again.
						if (patch.Length >= minSize) {
							Creature c1 = null;
							int h1 = 0;
							// Monster names are tried in order until GenerateMonster returns one,
							// and fliers are raised 1 unit. h1 ends one past the success, so h1 ==
							// 1 means the first name worked.
							while(h1 < monsterTypes.Length && !((bool)c1)) {
								MonsterType t = Dungeon.MonsterTypeNamed(monsterTypes[h1]);
								c1 = Dungeon.instance.GenerateMonster(center + new Vector3(0, t.ai.fly ? 1 : 0, 0), t);
								h1 += 1;
							}
							if ((bool)c1) {
								StartCoroutine(c1.SuckParticles(p, 5.0f));
								c1.sleep.Set(false);
								// Only the first choice can be tame. Fallback monsters get a
								// "forms" message.
								if (h1 == 1) {
									if (tameSpawn) {
										UI.DoMessage(LabelX() + " patch", "A friendly " + c1.LabelX() + " appears in the huge mushroom patch!");
										c1.tame.Set(true);
									} else {
										UI.DoMessage(LabelX() + " patch", c1.LabelA() + " appears in the huge mushroom patch!");
									}
								} else {
									UI.DoMessage(LabelX() + " patch", c1.LabelA() + " forms in the huge mushroom patch!");
								}
								int i2 = 0;
								Item[] tmp2 = patch;
								int len2 = tmp2.Length;
								// All patch mushrooms are marked spawned, so they never count
								// toward another monster.
								while (i2 < len2) {
									(tmp2[i2] as Mushroom).spawned = true;
									i2++;
								}
							}
						}
					}
				}
			}
		}
		base.LateUpdate();
	}
	
	public override string[] GetValidInventoryActions(bool userActionsOnly) {
		string[] f = base.GetValidInventoryActions(userActionsOnly);
		// "Make..." appears only for a player holding the mushroom who has some mycology skill.
		if (((bool)owner) && (owner.IsPlayer() && Player.mycology.Value() > 0)) {
			f = f.Concat(new string[] {"Make..."}).ToArray();
		}
		return f;
	}
	
	public override bool DoAction(string action, bool giveNegativeFeedback) {
		if (action == @"Make...") {
			Player.DoMakePotionsFromMushrooms();
			return true;
		}
		return base.DoAction(action,giveNegativeFeedback);
	}
	
	public static void MakePatch(Room room) {
		if (room.branch == Branch.FortLudios) {
			return;
		}
		if (Mushroom.itemTypes == null) {
			Mushroom.itemTypes = (ItemType[])Dungeon.ItemTypesNamed("mushroom");
		}
		ItemType type = room.rnd.Next<ItemType>(Mushroom.itemTypes);
		float yy = room.depth * Dungeon.instance.spacing.y;
		float zz = 0.5f;
		// There are at most two attempts to find a column without a hole; if both fail, no patch
		// is made.
		for(int attempts = 1; attempts < 3; attempts++) {
			// The integer division snaps x to a 4-unit grid. For example, width 20 and a draw of
			// 13 give room.x + 12 + 4.
			Vector3 pos = new Vector3(room.x + room.rnd.Next(((int)(room.width - 4))) / 4 * 4 + 4, yy, zz);
			if (!room.HoleDownAt(pos.x)) {
				int count = room.rnd.Next(4, 12);
				Item[] patch = new Item[count];
				for(int i1 = 0; i1 < count; i1++) {
					Quaternion rot = Quaternion.Euler(0, room.rnd.Next(360), 0);
					for(int tries = 0; tries < 10; tries++) {
						// x spreads ±0.12 * count around the column, so 10 mushrooms spread ±1.2,
						// and z spreads from 0 to 0.7 back.
						Vector3 pos2 = pos + new Vector3(((float)(room.rnd.NextDouble() * (count * 0.24f) - count * 0.12f)), 0, ((float)(room.rnd.NextDouble() * 0.7f)));
						int j = 0;
						// A spot within 0.1 units of an earlier mushroom is rejected. After 10
						// failed tries the slot stays null and that mushroom is skipped.
						for (; j < i1; j++) {
							if (!((bool)patch[j])) {
								continue;
							}
							if ((patch[j].transform.position - pos2).sqrMagnitude < 0.01f) {
								break;
							}
						}
						if (j == i1) {
							patch[i1] = type.Generate(pos2, rot, room);
							break;
						}
					}
				}
				return;
			}
		}
	}
}

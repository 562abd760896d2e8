/*
 * Queries and changes what a Creature carries and wears, picks and launches its attacks and
 * spells, and handles facing, knockback and animation clip setup. The creature's equipmentSlots
 * array runs parallel to monsterType.equipmentSlots, so one index gives both the worn item and its
 * slot definition; for weapon attacks the index into monsterType.attacks is also used as a slot
 * index. Unequip undoes the visual side of wearing, either restoring a skinned mesh or handing an
 * attached item back to physics. Attack choice advances attackCycle between calls and leaves its
 * result in the controlAttack fields that DoAttack reads. ProcessAnimations resolves clip names
 * once per creature, and a static dictionary, cleared by ResetGlobals, keeps sound events from
 * being added twice to a shared clip.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using UnityEngine;


public partial class Creature : MonoBehaviour, SimpleIndexable {

  /// <summary>
  /// Slots are paired by flipping the low bit of the index (0↔1, 2↔3), so the offhand of the slot
  /// holding off is i^1. The offhand is free only when that slot is empty and
  /// EquipmentSlotIsBlocker returns -1 for it. The method returns false when off is not in any
  /// slot.
  /// </summary>
  public virtual bool HaveFreeOffhand(Item off) {
    if (equipmentSlots!=null) {
      for (var i=0; i<equipmentSlots.Length; i++) if (equipmentSlots[i]==off) {
	return equipmentSlots[i^1]==null && EquipmentSlotIsBlocker (i^1) == -1;
      }
    }
    return false;
  }

  public virtual Item FirstEquipped(ItemCategory cat) {
    if (equipmentSlots!=null) {
      // The category comes from the monster type's slot definition, not from the item, so anything
      // in a Weapon slot counts as Weapon here.
      for (var i=0; i<equipmentSlots.Length; i++) if (equipmentSlots[i] && monsterType.equipmentSlots[i].category==cat) {
	return equipmentSlots[i];
      }
    }
    return null;
  }

  public virtual Item[] AllEquipped(ItemCategory cat) {
    // Starts as an empty array and grows by one per match, so callers get an empty array rather
    // than null when nothing matches or equipmentSlots is null.
    var result = new Item[0];
    if (equipmentSlots!=null) {
      for (var i=0; i<equipmentSlots.Length; i++) if (equipmentSlots[i] && monsterType.equipmentSlots[i].category==cat)
	result = result.Concat(new Item[1]{equipmentSlots[i]}).ToArray();
    }
    return result;
  }

  public virtual int FirstEquippedIndex(ItemCategory cat) {
    for (var i=0; i<equipmentSlots.Length; i++) if (equipmentSlots[i] && monsterType.equipmentSlots[i].category==cat) {
      return i;
    }
    return -1;
  }

  /// <summary>
  /// Collects the slot indices of equipped Weapon-category items that are Staffs with a non-null
  /// imbuedSpell. Unlike the methods above, this one tests the item's own category.
  /// </summary>
  public virtual int[] SlotsOfImbuedStaves() {
    var result = new int[0];
    for (var i=0; i<equipmentSlots.Length; i++) if (equipmentSlots[i] && equipmentSlots[i].type.category==ItemCategory.Weapon) {
      var staff = equipmentSlots[i] as Staff;
      if (staff && staff.imbuedSpell!=null) result = result.Concat(new int[1]{i}).ToArray();
    }
    return result;
  }

  public virtual Item FirstEquipped(ItemType type) {
    for (var i=0; i<equipmentSlots.Length; i++) if (equipmentSlots[i] && equipmentSlots[i].type==type) {
      return equipmentSlots[i];
    }
    return null;
  }

  /// <summary>
  /// A match on the equipped item is returned before its compoundedItem is checked; on a match
  /// inside, the compounded item itself is returned, not its holder.
  /// </summary>
  public virtual Item FirstEquippedOrCompounded(ItemType type) {
    for (var i=0; i<equipmentSlots.Length; i++) {
      var e = equipmentSlots[i];
      if (e) {
	if (e.type==type) return e;
	if (e.compoundedItem && e.compoundedItem.type==type) return e.compoundedItem;
      }
    }
    return null;
  }

  /// <summary>
  /// Returns the slot definition whether or not anything is worn there.
  /// </summary>
  public virtual EquipmentSlot FirstEquipmentSlot(ItemCategory cat) {
    for (var i=0; i<equipmentSlots.Length; i++) if (monsterType.equipmentSlots[i].category==cat) {
      return monsterType.equipmentSlots[i];
    }
    return null;
  }

  public virtual float WeightOfMetalEquipment() {
    float w=0;
    foreach (var item in equipmentSlots) if (item && item.type.IsMetal()) w += item.type.weight;
    return w;
  }

  public virtual int FirstEquipmentSlotIndex(ItemCategory cat) {
    for (var i=0; i<equipmentSlots.Length; i++) if (monsterType.equipmentSlots[i].category==cat) {
      return i;
    }
    return -1;
  }

  /// <summary>
  /// A non-Item type logs an error but the search still runs, testing each inventory item with
  /// GetComponent(T).
  /// </summary>
  public virtual Item FirstInventoryItem(System.Type T) {
    if (!T.IsSubclassOf(typeof(Item))) Debug.LogError (T + " is not an Item subclass");
    for (int i=0; i<inventory.items.Length; i++) if (inventory.items[i].GetComponent(T)) {
      return inventory.items[i];
    }
    return null;
  }

  public virtual Item FirstInventoryItem(ItemType type) {
    for (int i=0; i<inventory.items.Length; i++) if (inventory.items[i].type==type) {
      return inventory.items[i];
    }
    return null;
  }

  public virtual Item FirstInventoryItem(string idname) {
    for (int i=0; i<inventory.items.Length; i++) if (inventory.items[i].type.identifiedName==idname) {
      return inventory.items[i];
    }
    return null;
  }

  public virtual Item UnlockingTool (string keyName) {
    // An empty or null key name means any item of the dungeon's generic key type; otherwise the
    // item whose identified name equals keyName.
    return string.IsNullOrEmpty (keyName) ? FirstInventoryItem (Dungeon.instance.keyItemType) : FirstInventoryItem (keyName);
  }

  public virtual Item EquippedBag() { return tool[(int)ToolSlotType.Container]; }
  public virtual Item EquippedMusicalInstrument() { return tool[(int)ToolSlotType.MusicalInstrument]; }

  public virtual int CountEquipped(ItemCategory cat) {
    int count=0;
    for (var i=0; i<equipmentSlots.Length; i++) if (equipmentSlots[i] && monsterType.equipmentSlots[i].category==cat) count++;
    return count;
  }

  /// <summary>
  /// Looks in three places in order: the projectile slot, the item's tool slot, then the body
  /// slots. A foreign owner is logged but does not stop the unequip. Returns false when the item is
  /// in none of them.
  /// </summary>
  public virtual bool Unequip(Item item) {
    if (item.owner != this) Debug.LogError ("Item not mine!", item);
    if (item == equippedProjectiles) {
      item.SetEquipped(false);
      equippedProjectiles = null;
      return true;
    }
    if (item.ToolSlot() != ToolSlotType.None && tool[(int) item.ToolSlot()] == item) {
      item.SetEquipped(false);
      tool[(int) item.ToolSlot()] = null;
      return true;
    }
    for (var i=0; i<equipmentSlots.Length; i++) if (equipmentSlots[i]==item) {
      // noneName is a body part that shows when the slot is empty. For a helm with unhelmedHair
      // set, the hair mesh is swapped in instead of the part being re-enabled.
      if (!string.IsNullOrEmpty(monsterType.equipmentSlots[i].noneName)) {
	var n = Util.FindRecursively(transform, monsterType.equipmentSlots[i].noneName);
	if (n) {
	  if (monsterType.equipmentSlots[i].category==ItemCategory.Helm && unhelmedHair)
	    (n.renderer as SkinnedMeshRenderer).sharedMesh = unhelmedHair;
	  else n.renderer.enabled = true;
	}
      }
      if (!string.IsNullOrEmpty(monsterType.equipmentSlots[i].extraName)) {
	var x = Util.FindRecursively(transform, monsterType.equipmentSlots[i].extraName);
	if (x) x.renderer.enabled = false;
      }
      equipmentSlots[i] = null;
      item.SetEquipped(false);
      // For skinned slots, the creature's own mesh from equipmentSlotMesh is restored, or the
      // renderer is hidden when there is none; cloth simulation follows UI.animateCloth.
      if (equipmentSlotSMR[i]) {
	var sc = equipmentSlotSMR[i].GetComponent<SkinnedCloth>();
	if (equipmentSlotMesh[i]) {
	  equipmentSlotSMR[i].sharedMesh = equipmentSlotMesh[i];
	  equipmentSlotSMR[i].enabled = true;
	  if (sc) sc.enabled = UI.animateCloth;
	} else {
	  equipmentSlotSMR[i].enabled = false;
	  if (sc) sc.enabled = false;
	}
	UpdateEquipmentSlotMaterial (i);
      } else if (equipmentSlotTransform[i]) {
	item.transform.parent = null;
	if (Dungeon.categoryScaleWhenEquipped[(int)item.type.category]) item.transform.localScale = Vector3.one;
	var components = item.GetComponentsInChildren (typeof(PrimaryRigidbody), true);
	var rID = components.Length>0 ? (components[0] as PrimaryRigidbody).primaryRigidbody : item.rigidbody;
	if (rID) {
	  rID.isKinematic = false;
	  rID.detectCollisions = true;
	}
	var itemc = item.GetComponentsInChildren<Collider>(true);
	for (var k=0; k<itemc.Length; k++) if (itemc[k].gameObject.layer==(int)Layer.TransparentFX) itemc[k].gameObject.layer = (int)Layer.ItemInventory;
	else if (itemc[k].gameObject.layer==(int)Layer.ItemInventory) itemc[k].gameObject.layer = (int)Layer.Default;
	item.SetActive (false);
      }
      // The item is placed at the slot's transform, or at the creature's own position, so a later
      // drop appears where it was worn.
      if (equipmentSlotTransform[i]) {
	item.transform.position = equipmentSlotTransform[i].transform.position;
	item.transform.rotation = equipmentSlotTransform[i].transform.rotation;
      } else {
	item.transform.position = transform.position;
	item.transform.rotation = transform.rotation;
      }
      if (this==Player.creature) UI.RedrawPlayerPortrait();
      if (item == lastSkillMessageItem) lastSkillMessageItem = null;
      return true;
    }
    return false;
  }

  /// <summary>
  /// SetFlags(0) clears every flag; a flag then holds the count to drop. Items are flagged when not
  /// equipped, or when equipped in a category that comes off on death; PartOfOwner weapons are
  /// never flagged.
  /// </summary>
  public virtual void DropAllUnworn() {
    inventory.SetFlags (0);
    for (var i=0; i<inventory.items.Length; i++) {
      var item = inventory.items[i];
      if (!item.equipped || Dungeon.categoryUnequipOnDeath[(int)item.type.category]) {
	if (item.type.weaponClass == WeaponClass.PartOfOwner) {
	  continue;
	}
	inventory.flags[i] = inventory.items[i].count;
      }
    }
    inventory.DropFlagged();
  }

  /// <summary>
  /// Flags every item with 1, then clears the flags of PartOfOwner weapons so they stay with the
  /// creature.
  /// </summary>
  public virtual void DropAll() {
    inventory.SetFlags (1);
    for (var i=0; i<inventory.items.Length; i++) {
      var item = inventory.items[i];
      if (item.type.weaponClass == WeaponClass.PartOfOwner)
	inventory.flags[i] = 0;
    }
    inventory.DropFlagged();
  }

  /// <summary>
  /// Refuses unless w is equipped, not cursed, not a projectile, in a body slot, and the target is
  /// within the generic throw effect's range for w.
  /// </summary>
  public virtual bool ThrowWeapon (Weapon w, Vector3 target) {
    if (!w) return false;
    if (!w.equipped) return false;
    if (w.buc == BUC.Cursed) return false;
    if (w.IsProjectile()) return false;
    var slot = FindEquipmentIndex (w);
    if (slot<0) return false;
    RangedAttack ra = Dungeon.instance.genericThrowEffect.GetComponent<RangedAttack>();
    if (DistanceTo(target) > ra.Range(w)) return false;
    var o = Util.FindRecursively (transform,"Neck").position;
    var t = MaybeConfusedTarget (target, o);
    var d = (t - o).normalized;
    // Angle in the XY plane plus 90 degrees: aiming straight right (1,0) gives 90, straight up
    // (0,1) gives 180.
    var angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg + 90;
    // The bow-circle clip is played and sampled at once so the pose matches the angle before the
    // throw.
    if (!string.IsNullOrEmpty (bowCircleAnim)) {
      _animation.Play (bowCircleAnim);
      SetBowAngle (angle, slot);
      _animation.Sample();
    } else Debug.Log ("NO BOW ANIM");
    w.ThrowAt (t);
    return true;
  }

  public virtual bool CastSpell() {
    if (spells.Length>0) {
      // Starts at a random spell and tries each once, wrapping around: with 3 spells and start 2
      // the order is 2, 0, 1.
      var iStart = rnd.Next (spells.Length);
      for (var i=0; i<spells.Length; i++) if (CastSpell ((i+iStart) % spells.Length)) return true;
    }
    return false;
  }
  public virtual bool CastSpell(int n) { return CastSpell (spells[n].type); }
  public virtual bool CastSpell(ItemType spell) {
    // Cost is the spell's own requirement plus its attack's mana cost; nothing is deducted if any
    // check below fails.
    var manaForSpell = spell.ManaRequired() + spell.weaponAttack.manaCost;
    if (mana < manaForSpell) return false;
    var ga = spell.effects;
    Creature target = null;
    // SaveSelf targets the caster. HelpOther targets the caster, or for a tame creature whose
    // target is the player, either one on a coin flip. HarmOther targets targetCreature only if it
    // will be attacked. Any other use leaves no target, and the cast fails.
    if (spell.aiUse == ItemUse.SaveSelf) target = this;
    else if (spell.aiUse == ItemUse.HelpOther) {
      if (tame.On() && targetCreature && targetCreature.IsPlayer()) {
	target = (rnd.Next(2) != 0 ? this : targetCreature);
      } else target = this;
    } else if (spell.aiUse == ItemUse.HarmOther) {
      if (targetCreature && WillAttack(targetCreature)) target = targetCreature;
    }
    if (!target) return false;
    // Two times in three the stricter CanSeeForward check is used, otherwise CanSeeLocation.
    if (rnd.Next(3) != 0 ? !CanSeeForward (target) : !CanSeeLocation(target)) return false;
    if (DistanceTo(target) > spell.weaponAttack.range) return false;
    EffectFunctions ef = ga.GetComponent<EffectFunctions>();
    EffectInput info = null;
    // Direction-style spells are aimed at the target's hot-spot position and roll visibility a
    // second time; the others get the creature itself.
    if (ef && ef.CastStyle() == CastSty.Direction) {
      if (rnd.Next(3) != 0 ? !CanSeeForward (target) : !CanSeeLocation(target)) return false;
      info = new EffectInput (this, spell.weaponAttack.visualHotSpot, spell, target.HotSpot());
    } else info = new EffectInput (this, spell.weaponAttack.visualHotSpot, spell, target);
    if (ef && !ef.ShouldCast (info)) return false;
    if (Player.CanSee(this)) UI.DoQuickMessage (I() + " casts " + spell.identifiedName + (!target ? string.Empty : " at " + (target==this ? Myself() : target.I())));
    // RequireReceiver means the effect object must handle ActivateEffect. Mana is deducted only
    // after the effect has been activated.
    ga.SendMessage ("ActivateEffect", info, SendMessageOptions.RequireReceiver);
    mana -= manaForSpell;
    _characterState = CharacterState.Idle;
    if (_animation) _animation.Play (idleAnim);
    UseTime (spell.weaponAttack.duration);
    return true;
  }

  /// <summary>
  /// Sets the control fields for an untargeted attack to fire now, then runs it through DoAttack.
  /// </summary>
  public virtual bool DoAttackThatCanReach (Vector3 pos, float range) {
    var attack = AttackThatCanReach (pos, range);
    if (attack!=null) {
      controlAttack = attack;
      controlAttackTarget = null;
      controlAttackNow = true;
      DoAttack();
      return true;
    } else return false;
  }

  /// <summary>
  /// Passes the distance left after subtracting the reach, so an attack qualifies when its own
  /// range covers that gap. attackCycle is restored so probing doesn't move the rotation, though
  /// the controlAttack fields keep what NextAttack set.
  /// </summary>
  public virtual Attack AttackThatCanReach (Vector3 pos, float range) {
    var oldattackCycle = attackCycle;
    Attack attack = null;
    range = DistanceTo (pos) - range;
    for (int tryForDamage=0; attack==null && tryForDamage<monsterType.attacks.Length; tryForDamage++)
      attack = NextAttack (range, range, true);
    attackCycle = oldattackCycle;
    return attack;
  }

  public virtual Attack NextAttack (Creature target, bool includeFiring) {
    var range = !target ? 0 : DistanceTo (target);
    var weaponrange = range;
    // Height difference from a point a third of the way up this creature to the top of the target;
    // negative when the target stands lower.
    var deltaheight = !target ? 0 : target.transform.position.y+target.monsterType.ySize - (transform.position.y + monsterType.ySize/3);
    if (target && (target.shielding & Shielding.Front)!=0 && target.IsFacing (transform.position)) return null;
    // Against a lower target, weapon reach is measured against at least the drop: range 1 with
    // deltaheight -2.5 gives weaponrange 2.5.
    if (deltaheight < 0 && weaponrange < -deltaheight) weaponrange = -deltaheight;
    return NextAttack (range, weaponrange, includeFiring);
  }

  public virtual Attack[] SpecialAttacks() {
    var result = new Attack[0];
    // Relies on AttackType ordering: every type at or after Magic counts as special.
    foreach (var it in monsterType.attacks) if ((int)it.type>=(int)AttackType.Magic) result = result.Concat(new Attack[1]{it}).ToArray();
    return result;
  }

  /// <summary>
  /// Steps attackCycle once around all attacks, starting after the last one used, and skips attacks
  /// costing more than the current mana.
  /// </summary>
  private Attack NextAttack (float range, float weaponrange, bool includeFiring) {
    if (!AllowDirectAttack())
      return null;
    int weaponAttackCycle = -1;
    controlAttackLauncher = null;
    controlAttackItem = null;
    for (int i=0; i<monsterType.attacks.Length; i++) {
      attackCycle = (attackCycle+1) % monsterType.attacks.Length;
      var attack = monsterType.attacks[attackCycle];
      if (attack.manaCost>mana) continue;
      if (attack.type==AttackType.Weapon) {
	var index = attackCycle;
	// A weapon in the matching slot qualifies if weaponrange is below the attack's reach plus the
	// weapon's, or if it launches the equipped projectiles. In that case the projectiles become
	// the attack item and the weapon is recorded as the launcher.
	if (equipmentSlots[index] && equipmentSlots[index].type.category==ItemCategory.Weapon) {
	  if (weaponrange < attack.range + equipmentSlots[index].type.weaponAttack.range
	    || (includeFiring && equippedProjectiles && equipmentSlots[index].IsLauncherFor(equippedProjectiles))) {
	    controlAttackItem = equipmentSlots[index];
	    if (includeFiring && equippedProjectiles && controlAttackItem.IsLauncherFor(equippedProjectiles)) {
	      controlAttackLauncher = controlAttackItem;
	      controlAttackItem = equippedProjectiles;
	    }
	    controlAttackNumber = attackCycle;
	    return controlAttackItem.type.weaponAttack;
	  }
	}
	// A weapon attack that reaches on its own, with nothing usable in the slot, is remembered as
	// an unarmed fallback; the last such one seen wins.
	if (weaponrange < attack.range) weaponAttackCycle = attackCycle;
      } else if (range <= attack.range) {
	// The player never uses Magic-or-later attacks this way, and Sticky attacks are skipped while
	// already stuck.
	if (IsPlayer() && (int)attack.type >= (int)AttackType.Magic) continue;
	if (stuckTo && attack.effect && attack.effect.GetComponent<Sticky>()) continue;
	controlAttackNumber = attackCycle;
	return attack;
      }
    }
    // The unarmed fallback uses worn gauntlets, if any, as the attack item.
    if (weaponAttackCycle >= 0) {
      controlAttackNumber = weaponAttackCycle;
      controlAttackItem = FirstEquipped(ItemCategory.Gauntlets);
      return monsterType.attacks[weaponAttackCycle];
    }
    return null;
  }

  public virtual bool AllowPlayerDirectAttack() {
    // With conflict off, a peaceful or tame creature cannot be attacked directly by the player.
    if (conflict.Off()) {
      if (peace.On()) return false;
      if (tame.On()) return false;
    }
    return AllowDirectAttack();
  }

  public virtual bool AllowDirectAttack() {
    // Riding a mount of the Machine race blocks direct attacks.
    return mount && mount.monsterType.race == Race.Machine ? false : true;
  }

  public virtual void ForceClimbing() {
    faceDirection = new Vector3 (0,0,1);
    _characterState = CharacterState.Climbing;
    ProcessAnimations();
    if (_animation)
      _animation.Play (climbDownAnim);
  }

  public virtual bool IsClimbing() { return _characterState == CharacterState.Climbing; }

  public virtual void FaceDirection (Vector3 d) { faceDirection = d.normalized; }
  public virtual void FaceDirectionAnimated (Vector3 d) { faceDirectionTarget = d.normalized; }

  public virtual bool IsFacingLeft() { return faceDirection.x < 0; }

  public virtual bool IsFacingMostlyFrontBack () { return Mathf.Abs(faceDirection.x) < Mathf.Abs(faceDirection.z); }

  /// <summary>
  /// 1 when facing fully toward the side pos is on, 0 when facing fully away, 0.5 when facing along
  /// z. With pos to the right, faceDirection.x = -1 gives 0.
  /// </summary>
  public virtual float Facingness (Vector3 pos) { return
    pos.x >= transform.position.x ? 0.5f + faceDirection.x*0.5f : 0.5f - faceDirection.x*0.5f;
  }

  /// <summary>
  /// Compares only the x sides; a pos at the same x counts as being on the right.
  /// </summary>
  public virtual bool IsFacing (Vector3 pos) { return (pos.x < transform.position.x) == (faceDirection.x < 0); }

  public virtual void Propel (Vector3 v) {
    // Size is the product of the three extents. Above 2.5 the creature isn't moved; above 1.5 the
    // push is quartered, from 0.8 upward halved, so a 1×1×1 creature moves at half. A mounted
    // rider is knocked off.
    var size = monsterType.xSize*monsterType.ySize*monsterType.zSize;
    if (size > 2.5f) return;
    if (frozen.On()) return;
    if (size > 1.5f) v /= 4;
    else if (size >= 0.8f) v /= 2;
    if (mount) {
      if (Player.CanSee(this)) UI.DoQuickMessage (LabelThe() + " is knocked from " + My() + " " + mount.monsterType.Label1());
      Mount (null);
    }
    moveDirection = v.normalized;
    moveSpeed = v.magnitude*8;
    propel = 0.25f;
  }

  public virtual bool MovingVertically() { return moveDirection.y != 0; }

  public virtual void OnEnable() { DisableSweeps(); }

  public virtual void DisableSweeps() {
    // Only direct children are checked, and any whose name starts with "Sweep-" is deactivated.
    foreach (Transform t in transform) if (t.name.StartsWith("Sweep-")) t.gameObject.SetActive(false);
  }

  public virtual void Awake() {}

  public virtual void Start() { started = true; }

  /// <summary>
  /// Order matters: playAutomatically is turned off before ProcessAnimations picks clips, and
  /// Index() runs last.
  /// </summary>
  public virtual void InitEarly() {
    if (faceEnemyForward != Vector3.zero) faceEnemyWith = Util.FindRecursively (transform, "Head");
    alternateMaterials = GetComponentsInChildren<AlternateMaterials>(true);
    FindJiggleTransforms();
    InitIntrinsics();
    // Instantiate gives this creature its own material copy, so changes to it leave the shared
    // asset untouched.
    if (sweepMaterial) sweepMaterial = Instantiate (sweepMaterial) as Material;
    controller = GetComponent (typeof(CharacterController)) as CharacterController;
    moveDirection = transform.TransformDirection(Vector3.forward);
    _animation = GetComponentInChildren (typeof(Animation)) as Animation;
    if (_animation) _animation.playAutomatically = false;
    ProcessAnimations();
    DoCustomizations();
    ExtractRagdollColliders();
    Index();
  }

  public static void ResetGlobals() { soundsDoneForAnimation = new Dictionary<AnimationClip,bool>(); }

  /// <summary>
  /// Adds two FootStep events, at a quarter and at three quarters of the clip, with float
  /// parameters 0.95 and 1.05. The same event object is reused because AddEvent reads its values at
  /// the time of each call.
  /// </summary>
  private void SetupFootStepSounds (string anim) {
    AnimationClip clip = _animation[anim].clip;
    if (soundsDoneForAnimation.ContainsKey (clip)) return;
    soundsDoneForAnimation.Add (clip, true);
    var ae = new AnimationEvent();
    ae.functionName = "FootStep";
    ae.time = 0.25f*clip.length;
    ae.floatParameter = 0.95f;
    ae.messageOptions = SendMessageOptions.DontRequireReceiver;
    clip.AddEvent(ae);
    ae.time = 0.75f*clip.length;
    ae.floatParameter = 1.05f;
    clip.AddEvent(ae);
  }

  /// <summary>
  /// Same scheme as the footsteps, calling ClimbLadder with parameters 0.97 and 1.04.
  /// </summary>
  private void SetupClimbLadderSounds (string anim) {
    AnimationClip clip = _animation[anim].clip;
    if (soundsDoneForAnimation.ContainsKey (clip)) return;
    soundsDoneForAnimation.Add (clip, true);
    var ae = new AnimationEvent();
    ae.functionName = "ClimbLadder";
    ae.time = 0.25f*clip.length;
    ae.floatParameter = 0.97f;
    ae.messageOptions = SendMessageOptions.DontRequireReceiver;
    clip.AddEvent(ae);
    ae.time = 0.75f*clip.length;
    ae.floatParameter = 1.04f;
    clip.AddEvent(ae);
  }


  public virtual void FootStep () { Debug.Log ("Hmm.... called the Creature one!"); }

  /// <summary>
  /// Attack animations are recognised by the prefixes swing, thrust and pound.
  /// </summary>
  public static bool IsAttackAnim (string name) {
    var result = name.StartsWith ("swing");
    if (!result) result = name.StartsWith ("thrust");
    if (!result) result = name.StartsWith ("pound");
    return result;
  }

  bool animationsProcessed;

  // The clip of the name if the creature's Animation has it, else the fallback
  private string AnimOr (string name, string fallback) {
    return _animation[name] != null ? name : fallback;
  }

  // Picks the clips this creature plays for each state (once), and hangs the footstep and ladder sounds on them
  public virtual void ProcessAnimations () {
    if (animationsProcessed || !_animation) return;
    animationsProcessed = true;
    // Fallback chains mean that a creature with only "walk" and "fly" clips gets idle=fly,
    // walk=walk and climbUp=walk.
    idleAnim = AnimOr ("idle", AnimOr ("fly", null));
    idleTameAnim = AnimOr ("idletame", idleAnim);
    sleepAnim = AnimOr ("sleep", idleAnim);
    paralysisAnim = AnimOr ("paralysed", idleAnim);
    walkAnim = AnimOr ("walk", idleAnim);
    flyAnim = AnimOr ("fly", idleAnim);
    jumpAnim = AnimOr ("jump", flyAnim);
    fallAnim = AnimOr ("falling", jumpAnim);
    landAnim = AnimOr ("land", jumpAnim);
    climbUpAnim = AnimOr ("climbup", AnimOr ("climb", walkAnim));
    climbDownAnim = AnimOr ("climbdown", climbUpAnim);
    mountAnim = AnimOr ("mount", idleAnim);
    dieAnim = AnimOr ("die", string.Empty);
    zapSelfAnim = AnimOr ("zapself", string.Empty);
    zapCircleAnim = AnimOr ("zapcircle", string.Empty);
    bowCircleAnim = AnimOr ("bowcircle", string.Empty);
    if (GetComponentInChildren<CreatureSounds>()) {
      // Sound events are added only when a clip differs from the one it falls back to, so an idle
      // clip reused as walk gets no footsteps.
      if (walkAnim != idleAnim) SetupFootStepSounds (walkAnim);
      if (climbUpAnim != walkAnim) SetupClimbLadderSounds (climbUpAnim);
      if (climbDownAnim != climbUpAnim) SetupClimbLadderSounds (climbDownAnim);
    }
  }

  public virtual string IdleAnim () {
    ProcessAnimations();
    // The peaceful idle is used only when its name is set and the Animation has that clip.
    if (peace.On() && !string.IsNullOrEmpty (idlePeacefulAnim) && _animation[idlePeacefulAnim] != null) return idlePeacefulAnim;
    return tame.On() ? idleTameAnim : idleAnim;
  }

  public virtual string SleepAnim () {
    ProcessAnimations();
    return sleepAnim;
  }

  // Filter: armour worn by some other creature
  public virtual bool IsOtherCreatureArmour (Item it) {
    return it.owner && it.owner != this && it.equipped && it.type.IsArmour();
  }
}

/*
 * Handles equipping and unequipping items, and supplies static physics-cast helpers that turn what
 * lies along a line or inside a sphere into ordered Hit records. "Equip" goes through
 * owner.TryEquip; on failure it builds a message, and if the one allowed slot is taken it tries
 * swapping the old item out first. GetHits casts a capsule along a direction, filters the results
 * through ConvertHits, and with bounce set recurses off a reflecting creature or a wall using the
 * range left over. GetAreaHits sorts its sphere-cast results by distance from the static tLoc,
 * which it sets right before sorting.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class Equipment : Item {
	[NonSerialized]
	public string equipVerb;
	[NonSerialized]
	public string unequipVerb;
	[NonSerialized]
	public string curseEquipMessage;
	[NonSerialized]
	const float maxHitRange =  20;
	[NonSerialized]
	public const float maxHitEffectRadius = 2;
	[NonSerialized]
	const float rangeBackAdjust = 0.4f;
	[NonSerialized]
	public const float projectileRadius = .1f;
	
	public Equipment() {
		equipVerb = "equip";
		unequipVerb = "unequip";
	}
	/// <summary>
	/// Equip or Unequip is added only when userActionsOnly is false, and which one depends on the
	/// current equipped state.
	/// </summary>
	public override string[] GetValidInventoryActions(bool userActionsOnly) {
		string[] valid = base.GetValidInventoryActions(userActionsOnly);
		if (!userActionsOnly)
			valid = valid.Concat(new string[]{(equipped ? "Unequip" : "Equip")}).ToArray();
		return valid;
	}
	public override bool DoAction(string action, bool giveNegativeFeedback) {
		if (action == "Equip") {
			EquipResult r = owner.TryEquip(this);
			if (r == EquipResult.Success) {
				// Curse and bless reveals happen only when the owner is visible and the item has a
				// curse message; a cursed item always reveals its BUC here, while a blessed one
				// reveals only to the player.
				if (Player.CanSee(owner) && !String.IsNullOrEmpty(curseEquipMessage)) {
					if (buc == BUC.Cursed) {
						// If the curse is already known the text reads "X <message>"; otherwise it
						// reads "X is cursed - it <message>".
						var toshow = LabelThe() + (bucKnown ? " " : " is cursed - it ") + curseEquipMessage;
						if (owner == Player.creature)
							UI.DoMessage("Cursed!", toshow);
						else
							UI.DoQuickMessage(toshow);
						bucKnown = true;
					}
					else if (owner.IsPlayer()) {
						if (buc == BUC.Blessed && !bucKnown)
							UI.DoQuickMessage(LabelThe()+" feels great.");
						bucKnown = true;
					}
				}
				// A unique type becomes identified simply by being equipped successfully.
				if (type.unique && !type.identified)
					IdentifyType();
				return true;
			}
			else
			{
				if (giveNegativeFeedback)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					if (r == EquipResult.TooHeavy) {
						sb.Append(LabelThe() + " is too big to " + equipVerb);
						if (Player.creature != Player.originalCreature)
							sb.Append(" in your current form");
					}
					else if (r == EquipResult.RobeTangle) {
						if (type.category == ItemCategory.Robe)
							sb.Append("You can't wear a robe and a large shield");
						else
							sb.Append(LabelThe() + " would tangle in your robe. Perhaps something smaller?");
					}
					else if (r == EquipResult.LauncherBlocked) {
						sb.Append(LabelThe() + " needs to be in your left hand, with your right hand free");
					}
					else {
						sb.Append("You");
						// A limit of 0 means this monster type has no slot for the category at
						// all.
						int limit = owner.monsterType.MaxEquip(type.category);
						if (limit == 0) {
							sb.Append(" cannot " + equipVerb + " ");
							sb.Append(LabelA());
							if (Player.creature != Player.originalCreature)
								sb.Append(" in your current form");
						}
						else {
							int eSlot = owner.FirstEquipmentSlotIndex(type.category);
							// With exactly one item of the category worn, the old item is
							// unequipped and the equip retried. A cursed old item refuses the
							// Unequip, so the code falls through to the "only one" message. With
							// other counts, the message names the body part of the first slot.
							if (owner.CountEquipped(type.category) == 1) {
								Item old =  owner.equipmentSlots[eSlot];
								if (old && old.DoAction("Unequip")) {
									if (owner.TryEquip(this) == EquipResult.Success)
										return true;
								}
								sb.Append(" can only " + equipVerb + " one!");
							}
							else
								sb.Append(" do not have a free " + owner.monsterType.equipmentSlots[eSlot].bodyPart);
						}
					}
					sb.Append ("!");
					UI.DoMessage("Cannot Equip", sb.ToString());
				}
			}
			return false;
		}
		else if (action == "Unequip") {
			// A cursed item cannot be removed from a living owner unless it sits in a tool slot;
			// dead owners can shed cursed gear. A player who tries learns the curse either way.
			if (buc == BUC.Cursed && !owner.IsDead() && ToolSlot() == ToolSlotType.None) {
				if (owner.IsPlayer()) {
					if (giveNegativeFeedback)
						UI.DoQuickMessage(owner.I() + " can't "+unequipVerb+" " + LabelYourNoBuc() + " - " + ItIs() + " cursed!");
					bucKnown = true;
				}
				return false;
			}
			return owner.Unequip (this);
		}
		return base.DoAction(action, giveNegativeFeedback);
	}

	/// <summary>
	/// The ray is flattened onto the creature plane, and all wall hits are sorted nearest first.
	/// The nearest non-trigger hit is returned, or a default RaycastHit with a null collider when
	/// nothing solid is hit.
	/// </summary>
	public static RaycastHit GetEndHit(Vector3 from, Vector3 dir, float range) {
		from.z = Dungeon.instance.creatureZ;
		dir.z = 0;
		var endHits = Physics.RaycastAll(from, dir, range, Layers.AllWalls);
		Array.Sort(endHits, Util.ByDistance);
		foreach (var h in endHits)
			if (!h.collider.isTrigger)
				return h;
		return default(RaycastHit);
	}
	public static Vector3 GetEndPoint(Vector3 from, Vector3 dir, float range) {
		var h = GetEndHit(from, dir, range);
		// With no wall in reach, the point at the full range is used.
		return h.collider ? h.point : from + dir * range;
	}
	static RaycastHit[] GetRaycastHits(Vector3 from, Vector3 dir, float range, int layers) {
		from.z = Dungeon.instance.creatureZ;
		dir.z = 0;
		dir.Normalize();
		var to = GetEndPoint(from, dir, range);
		// The capsule spans z±3 around the creature plane, so colliders at any depth near that
		// plane are caught. Its length stops at the first wall.
		var endHits = Physics.CapsuleCastAll(from-new Vector3(0,0,3), from+new Vector3(0,0,3), projectileRadius, dir, (to-from).magnitude, layers);
		Array.Sort(endHits, Util.ByDistance);
		return endHits;
	}
	/// <summary>
	/// The start is pulled back by rangeBackAdjust so things at the origin are included, and gear
	/// worn by exclude is skipped too. Creatures the player cannot see get no marker, and the
	/// trailing endpoint Hit also produces a marker.
	/// </summary>
	public static Vector3[] GetHitMarkerPositions(Vector3 from, Vector3 dir, float range, Creature exclude) {
		from -= dir*rangeBackAdjust;
		var op = new List<Vector3>();
		foreach (var h in GetHits(from, dir, exclude, exclude, range, false)) {
			if (h.creature) {
				// this was tinkered with a lot to get even y fractions to work, depending on creature pivot placement
				if (Player.CanSee(h.creature))
					op.Add(h.creature.transform.position + new Vector3(0, h.creature.monsterType.ySize/2, 0));
			}
			else if (h.item)
				op.Add(h.item.VisualPosition());
			else
				op.Add(h.point);
		}
		return op.ToArray() as Vector3[];
	}
	/// <summary>
	/// At most one of creature, item, decoration or wall is set; the endpoint Hit sets none. On
	/// bounced paths, distance is measured from the first segment's start.
	/// </summary>
	[Serializable]	public class Hit {
		public Vector3 point;
		public float distance;
		public Creature creature;
		public Item item;
		public Decoration decoration;
		public GameObject wall;
		public Vector3 bounceDir;
		
		public Hit(Vector3 p) { point = p; }
		public Hit(Vector3 p, float d, Item x) { point = p; distance = d; item = x; }
		public Hit(Vector3 p, float d, Creature x) { point = p; distance = d; creature = x; }
		public Hit(Vector3 p, float d, Decoration x) { point = p; distance = d; decoration = x; }
		public Hit(Vector3 p, float d, GameObject x, Vector3 b) { point = p; distance = d; wall = x; bounceDir = b; }
		public override string ToString() {
			string op = point.ToString() + "@" + distance + " ";
			if (creature) op += creature.LabelA();
			else if (item) op += item.LabelX();
			else if (decoration) op += decoration.Label();
			else op += " wall";
			return op;
		}
	}

	public  static Hit[] GetHits(Vector3 from, Vector3 dir, Creature exclude, Creature excludeGear, float range, bool bounce) {
		Hit[] results	= new Hit[0];
		var thits = GetRaycastHits(from, dir, range, Layers.AllCreatures+Layers.AllItems+(1<<Layers.PhysicalDecoration));
		if (thits != null && thits.Length > 0)
			results = results.Concat(ConvertHits(from, .3f, thits, exclude, excludeGear, bounce, null)).ToArray();
		if (bounce) {
			bool doingBounce = false;
			Vector3 newStart = default(Vector3);
			Vector3 newDir = default(Vector3);
			Creature incomer = null;
			// ConvertHits stops right after a reflecting creature, so such a creature will be the
			// last entry.
			Hit lastHit = results.Length <= 0 ? null : results[results.Length-1];
			if (lastHit != null && lastHit.creature && lastHit.creature.reflection.On()) {
				newStart = lastHit.point;
				newDir = -dir;
				doingBounce = true;
			}
			else {
				RaycastHit endHit = GetEndHit(from, dir, range);
				if (endHit.collider) {
					// The creature hit last before the wall becomes the exclude for the rebound,
					// so it is not struck twice. In the reflection branch, incomer stays null.
					if (lastHit != null && lastHit.creature)
						incomer = lastHit.creature;
					newStart = endHit.point;
					newDir = Vector3.Reflect(dir, endHit.normal);
					results = results.Concat(new Hit[]{new Hit(endHit.point, endHit.distance, endHit.collider.gameObject, Vector3.Reflect (dir, endHit.normal))}).ToArray();
					doingBounce = true;
				}
			}
			if (doingBounce) {
				// Recursion needs more than 0.05 of range left. Nested distances get dist added;
				// for example, with range 10 and a wall at 4, the rebound runs with range 6, and a
				// hit 2 units into it reports distance 6.
				float dist = (newStart - from).magnitude;
				if (dist < range-.05f) {
					var newHits = GetHits(newStart, newDir, incomer, excludeGear, range-dist, true);
					int i = 0;
					foreach (var h in newHits)
						newHits[i++].distance += dist;
					results = results.Concat(newHits).ToArray();
				}
			}
			else {
				Vector3 endPoint = GetEndPoint(from, dir, range);
				results = results.Concat(new Hit[]{new Hit(endPoint)}).ToArray();
			}
		}
		else {
			Vector3 endPoint = GetEndPoint(from, dir, range);
			results = results.Concat(new Hit[]{new Hit(endPoint)}).ToArray();
		}
		return results;
	}
	/// <summary>
	/// Expects thits sorted nearest first. Hits within minRange and trigger colliders are dropped.
	/// Each creature, item and decoration appears once, and exclude, its mount, their gear and
	/// secure shop goods are skipped.
	/// </summary>
	public static Hit[] ConvertHits(Vector3 from, float minRange, RaycastHit[] thits, Creature exclude, Creature excludeGear, bool bounce, Room nearRoom) {
		var op = new ArrayList();
		var hitCreatures = new HashSet<Creature>();
		var hitItems = new HashSet<Item>();
		var hitDecorations = new HashSet<Decoration>();
		float minRangeSqr = minRange * minRange;
		if (thits != null && thits.Length > 0) {
			foreach (var thit in thits) {
				if ((thit.point - from).sqrMagnitude < minRangeSqr)
					continue;
				if (thit.collider.isTrigger)
					continue;
				var creature = Util.GetComponentInParent(thit.collider, typeof(Creature)) as Creature;
				var item = Util.GetComponentInParent(thit.collider, typeof(Item)) as Item;
				// "layer & 31" keeps the shift within an int. A barrier belonging to exclude or
				// its mount is shot through and handled like any other collider.
				if ((1 << (thit.collider.gameObject.layer & 31) & Layers.AllBarriers) != 0 // barrier inside layermask
					&& (!creature || !exclude || (creature != exclude && creature != exclude.mount))) { // my own barrier is shot through
					// this just damages whatever is closest in any direction. doesn't need barrierDir
					RaycastHit[] itemHits = Physics.SphereCastAll(thit.point + new Vector3(0, 0, -5), 2, new Vector3(0,0,1), 10, Layers.AllItems);
					float barrierDist = thit.distance; // item distance will be this plus
					Vector3 barrierPoint = thit.point;
					foreach (var ih in itemHits) {
						var ihitem = Util.GetComponentInParent(ih.collider, typeof(Item)) as Item;
						if (ihitem && (!ihitem.owner || !exclude || (ihitem.owner != exclude && ihitem.owner != exclude.mount)) && (!nearRoom || nearRoom.IsDirectlyConnectedTo(ihitem.CurrentRoom())) && !hitItems.Contains(ihitem)) {
							hitItems.Add(ihitem);
							op.Add(new Hit(ih.point, barrierDist + (ih.point - barrierPoint).magnitude, ihitem));
						}
					}
					break;
				}
				// A collider with both a Creature and an Item parent is treated as an item.
				if (creature && !item) {
					if ((!exclude || (creature != exclude && creature != exclude.mount)) && !hitCreatures.Contains(creature) && (!creature.Shop() || !creature.Shop().isSecure)) {
						hitCreatures.Add(creature);
						op.Add(new Hit(thit.point, thit.distance, creature));
						// Stopping here makes a reflecting creature, or a hit on the vehicle
						// shield layer, the last entry, which GetHits relies on to start the
						// rebound.
						if (creature.reflection.On() || thit.collider.gameObject.layer == Layers.VehicleShield)
							break;
					}
				}
				else if (item) {
					if ((!item.owner || (item.owner != exclude && (!exclude || item.owner != exclude.mount)) && item.owner != excludeGear && (!excludeGear || item.owner != excludeGear.mount)) 
                      		&& !hitItems.Contains(item) && (!item.shopOwner || !item.shopOwner.isSecure)) {
						hitItems.Add(item);
						op.Add(new Hit(thit.point, thit.distance, item));
						// If the wearer was already hit, its entry moves to the end, so the gear
						// is listed before its owner.
						if (item.owner && hitCreatures.Contains(item.owner)) { // move creature after item
							for (int i = 0; i < op.Count; i++) {
								var h = op[i] as Hit;
								if (h.creature == item.owner) {
									op.RemoveAt(i);
									op.Add(h);
									break;
								}
							}
						}
					}
				}
				else {
					var dec = Util.GetComponentInParent(thit.collider, typeof(Decoration)) as Decoration;
					if (!hitDecorations.Contains(dec)) {
						hitDecorations.Add(dec);
						op.Add(new Hit(thit.point, thit.distance, dec));
					}
				}
			}
		}
		return op.ToArray(typeof(Hit)) as Hit[];
	}
	
	public virtual Hit[] GetHitsTowards (Vector3 towards, float range, bool bounce) {
		// Only wands start back-adjusted; the shot is excluded from hitting its owner and the
		// owner's gear.
		return GetHitsTowards(owner, transform.position, towards, type.category == ItemCategory.Wand, range, bounce);
	}
	public static Hit[] GetHitsTowards (Creature exclude, Vector3 from, Vector3 towards, bool backAdjust, float range, bool bounce) {
		Vector3 dir = (towards - from).normalized;
		if (backAdjust)
			from -= dir*rangeBackAdjust;
		// The range grows by rangeBackAdjust even when the start was not moved.
		range += rangeBackAdjust;
		return GetHits(from, dir, exclude, exclude, range, bounce);
	}
	public static int ByDistanceFromTLoc(RaycastHit a, RaycastHit b) {
		// Compares by squared distance from tLoc, so tLoc must be set before sorting.
		return ((a.point-tLoc).sqrMagnitude).CompareTo((b.point-tLoc).sqrMagnitude);
	}
	[NonSerialized]
	static Vector3 tLoc;
	public static Hit[] GetAreaHits(Vector3 location, float radius, Creature exclude, Room nearRoom) {
		location.z = Dungeon.instance.creatureZ;
		// The sphere sweeps along +z from 3+radius below the plane, over 6+radius*2, so it covers
		// the whole depth band. minRange 0 keeps hits right at the centre.
		var moreHits = Physics.SphereCastAll(location-new Vector3(0,0,3+radius), radius, new Vector3(0,0,1), 6+radius*2, Layers.AllItems+Layers.AllCreatures+(1<<Layers.PhysicalDecoration));
		tLoc = location;
		Array.Sort(moreHits, ByDistanceFromTLoc);
		return ConvertHits(location, 0, moreHits, exclude, exclude, false, nearRoom);
	}
	
	public virtual Hit[] GetAreaHits(Vector3 location, float radius) {
		// Passing the current room limits barrier item hits to rooms directly connected to it.
		return GetAreaHits(location, radius, owner, CurrentRoom());
	}
}

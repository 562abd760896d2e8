/*
 * A portal item that registers itself in the dungeon's allPortalStones list on Awake and removes
 * itself on OnDestroy. Dropping it with positive enchantment spends one charge and activates it,
 * and the activated flag is saved. Update then spawns the portal object and grows it. At full size
 * it teleports the nearest creature, and the player, if standing on it, to a randomly chosen
 * activated stone that has a different prefab, is not carried, and is not in a live shopkeeper's
 * shop.
 */
using System.Linq;
using UnityEngine;

public class PortalStone : Item
{
	public GameObject portalPrefab;

	private GameObject portal;
	private float growth = 1.0f;
	private bool activated = false;
	[System.NonSerialized]
	public static float lastActivation;

	static PortalStone()
	{
		lastActivation = 0;
	}

	public override void SerializeTo(TextTree t, int n, bool equip)
	{
		base.SerializeTo(t, n, equip);
		t.Add("activated", activated);
	}

	public override void Deserialize(TextTree t)
	{
		base.Deserialize(t);
		activated = t.GetBoolean("activated");
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		// The new array is one shorter, so this stone must appear in the list exactly once.
		var cs = new PortalStone[Dungeon.instance.allPortalStones.Length - 1];
		var k=0;
		for (var j=0; j<Dungeon.instance.allPortalStones.Length; j++)
			if (Dungeon.instance.allPortalStones[j] != this)
				cs[k++] = Dungeon.instance.allPortalStones[j];
		Dungeon.instance.allPortalStones = cs;
	}

	public override void Awake()
	{
		base.Awake();
		Dungeon.instance.allPortalStones = Dungeon.instance.allPortalStones.Concat(new[] { this }).ToArray();
	}

	public override void ChargeBy(Item cause)
	{
		var random = Player.creature.rnd;
		float us;
		// A blessed charge gives at least +1 and raises the stone to the type's expected
		// enchantment. A cursed charge gives at most +1, and an uncursed one at most +2. For
		// example, blessed at enchantment 2 with expect 6 gives us = 6, so Enchant(4).
		if (cause.buc == BUC.Blessed)
			us = Mathf.Max(enchantment + 1, (float)type.enchantmentExpect);
		else if (cause.buc == BUC.Cursed) 
			us = Mathf.Min(enchantment + random.d(type.enchantmentExpect/3 + 1), enchantment + 1);
		else
			us = Mathf.Min(enchantment + random.d(type.enchantmentExpect), enchantment + 2);
		
		++recharges;
		if (recharges >= type.maxRecharges)
			UI.DoQuickMessage(LabelThe() + " shudders with magical energy.");
		else
			UI.DoQuickMessage(LabelThe() + " hums with magical energy.");

		// Once recharges exceed maxRecharges, the stone explodes with chance (2m−1)/(2m+1). For
		// example, m = 3 gives a 5/7 chance.
		if (recharges > type.maxRecharges &&
			random.Next(type.maxRecharges*2 + 1) < type.maxRecharges * 2 - 1)
			Explode(cause, false);
		else
			Enchant((int)(us - enchantment));
	}

	/// <summary>
	/// The checks run in order: same room, directly connected, dark, then depth. Each depth step is
	/// shown as about 33 feet, so dd = 3 gives round(10)·10 = 100 feet.
	/// </summary>
	public virtual string PlaceDescription(Room r)
	{
		var c = Player.creature.CurrentRoom();
		if (r == c)
			return "yourself!";
		else if (r.IsDirectlyXConnectedTo(c)) {
			return "the room next door.";
		}
		else if (!r.HasLight())
			return "a dark room.";
		else {
			var dd = r.depth - c.depth;
			if (dd == 0)
				return "a room nearby";
			else
				return "a room " + (Mathf.RoundToInt(Mathf.Abs(dd)*10/3) * 10).ToString() + " feet " +
					(dd >= 0 ? "further below" : "above you");
		}
	}

	public override bool DoAction(string action, bool giveNegativeFeedback)
	{
		if (action == "Drop") {
			// A growth of 0.1 makes the new portal grow in. The message depends on how many
			// destinations Connections finds. Without charge the stone deactivates. Either way,
			// base.DoAction still performs the drop.
			if (enchantment > 0) {
				activated = true;
				enchantment -= 1;
				growth = 0.1f;
				var cs = Connections();
				string message = null;
				if (cs.Length == 0)
					message = "a strange oval shape";
				else if (cs.Length == 1) {
					message = "a portal.\nThrough the portal you can faintly see " + PlaceDescription(cs[0].CurrentRoom());
				}
				else {
					message = "a portal.\nThrough the portal you can faintly see a flickering blur of " + 
							  Util.NumberAsWords(cs.Length) + " locations";
				}
				UI.DoQuickMessage(LabelThe() + " pulses and generates " + message);
				IdentifyType();
			}
			else {
				activated = false;
				if (type.identified)
					UI.DoQuickMessage(LabelThe() + " glows briefly, then fades.");
			}
		}
		return base.DoAction(action, giveNegativeFeedback);
	}

	public virtual void OnDisable()
	{
		StopPortal();
	}

	public virtual bool IsActive()
	{
		return activated;
	}

	public override void SetActive(bool on)
	{
		if (!on)
			StopPortal();
		base.SetActive(on);
	}

	public virtual void StopPortal()
	{
		// The field is cleared first, so an activated stone's Update spawns a fresh portal on its
		// next frame.
		if (portal != null) {
			StartCoroutine(portal.GetComponent<DestroyAfterDelayAuto>().Die());
			var g = portal;
			portal = null;
			Destroy(g);
		}
	}

	public virtual void Update()
	{
		if (activated) {
			if (portal == null)
				portal = (GameObject)GameObject.Instantiate(portalPrefab);
			var pos = transform.position;
			// The portal is placed on the player's z plane.
			pos.z = Player.creature != null ? Player.creature.transform.position.z : 0;
			portal.transform.position = pos;
			// Starting from 0.1, growth reaches 1 after 0.45 seconds. Teleporting only happens at
			// full size.
			growth += Time.deltaTime/0.5f;
			if (growth >= 1.0f) {
				growth = 1.0f;
				var r = CurrentRoom();
				// The nearest creature and the player are checked separately. Only the player is
				// subject to the shared cooldown.
				var c = r.CreatureNearest0(pos, null, Room.AnyCreature);
				if (c != null && c.IsAlive() && c.DistanceTo(pos, 0, 1.5f, 2f) < 0.1f)
					Teleport(c);
				if (Player.creature != null && Player.creature.IsAlive() &&
					Player.creature.DistanceTo(pos, 0, 1.5f, 2f) < 0.1f &&
					Player.creature.time - lastActivation > 0.2f) {
					lastActivation = (float)Player.creature.time;
					Teleport(Player.creature);
				}
			}
			portal.transform.localScale = Vector3.one*growth;
		}
	}

	public virtual PortalStone[] Connections()
	{
		var cs = new PortalStone[0];
		if (Dungeon.instance.allPortalStones.Length < 2)
			return cs;
		for (var i=0; i<Dungeon.instance.allPortalStones.Length; i++) {
			var s = Dungeon.instance.allPortalStones[i];
			// A stone links only to stones with a different prefab that are lying loose, not in a
			// live shopkeeper's shop, and activated.
			if (s.portalPrefab != portalPrefab &&
				s.owner == null &&
				!(s.shopOwner != null && s.shopOwner.ShopKeeperAlive()) &&
				s.activated) {
				cs = cs.Concat(new[] { s }).ToArray();
			}
		}

		return cs;
	}

	public virtual void Teleport(Creature c)
	{
		if (Dungeon.instance.allPortalStones.Length < 2)
			return;

		// There are up to 20 random picks. Picks may land on this stone or on unusable ones, and
		// if none work, nothing happens.
		for (var n = 0; n < 20; ++n) {
			var i = c.rnd.Next (Dungeon.instance.allPortalStones.Length);
			var s = Dungeon.instance.allPortalStones[i];

			if (s.portalPrefab != portalPrefab &&
				s.owner == null &&
				!(s.shopOwner != null && s.shopOwner.ShopKeeperAlive()) &&
				s.activated) {
				var p = s.transform.position;
				p.z = c.transform.position.z;
				// The creature arrives 1.5 of its widths to the side, opposite the side it
				// approached this stone from.
				p.x += (c.transform.position.x >= transform.position.x ? -1.5f : 1.5f) * c.monsterType.xSize;
				if (c.TeleportTo(p, false)) {
					Sound.Play("Portalize", transform.position);
					Sound.Play("Portalize", p);

					if (c.peace.On())
						c.peace.Set(false);

					// The destination's portal regrows from 0.1, so it cannot teleport anyone
					// until it is full size again.
					s.growth = 0.1f;
					// After a player teleports, a save is scheduled and the player's actions are
					// interrupted. Other creatures are stunned for 2 time.
					if (c.IsPlayer()) {
						StartCoroutine(Dungeon.instance.SaveSoonForInsurance());
						Player.Interrupt();
					}
					else
						c.stun.AddTime(2.0f);
					break;
				}
			}
		}
	}

}

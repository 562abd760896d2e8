/*
 * An item that, when dropped or thrown while charged, spends a charge and grows a visible field
 * around itself. Once the field reaches minExplodeRadius, living creatures inside it start a
 * countdown, and when it ends each one is damaged. The stone is then used up, or it re-arms for
 * another attack. Update drives all of this each frame from the time elapsed since the drop.
 * DoAttack gives a direct trigger within half the radius.
 */
using UnityEngine;

public class AttackStone : Item
{
	public GameObject fieldPrefab;
	public string fieldDescription = "red bubble";
	public float radius = 4.0f;
	public float minExplodeRadius = 1.5f;
	public float growthSpeed = 1.0f;
	public float countDownTime = 1.0f;
	public Color colorUnarmed = Color.green;
	public Color colorBase = Color.red;
	public Color colorPulse = Color.white;
	public float emissionProportion = 0.0f;
	public bool pulseOnceBeforeAttack = false;
	public bool loseChargeEveryAttack = false;
	public bool oneShot = true;
	public GameObject explosion;
	public Attack attack;
	public float hitHpMin = 20.0f;
	public float hitHpMax = 30.0f;
	public float killForce = 2.0f;

	private GameObject field;
	private float pulse;
	private float time;
	private float attackTime;
	private bool attacking;
	private Creature dropper = null;

	public override void Awake()
	{
		attack.effect = Dungeon.InstantiateEffect(attack.effect);
		base.Awake();
	}

	public override void SerializeTo(TextTree t, int n, bool equip)
	{
		base.SerializeTo(t, n, equip);
		t.Add("attacking", attacking);
		t.Add("time", time);
		// attackTime is written only while armed, so Deserialize must read attacking before it
		// decides whether to read attackTime.
		if (attacking)
			t.Add("attackTime", attackTime);
		t.Add("dropper", dropper);
	}

	public override void Deserialize(TextTree t)
	{
		base.Deserialize(t);
		attacking = t.GetBoolean("attacking");
		time = t.GetFloat("time");
		if (attacking)
			attackTime = t.GetFloat("attackTime");
		dropper = t.GetCreature("dropper");
	}

	public override bool DoAction(string action, bool giveNegativeFeedback)
	{
		if (action == "Drop" || action == "Throw") {
			dropper = owner;
			attacking = false;
			// With a charge, one is spent and the drop time is set 0.3 earlier, so the field
			// starts partly grown. At growthSpeed 1 the first frame gives r = 0.02 + 0.3 = 0.32.
			// Without a charge, dropper is cleared and Update removes the field.
			if (enchantment > 0) {
				enchantment -= 1;
				time = (float)(Player.creature.time - 0.3f);
				if (Player.CanSee(this)) {
					UI.DoMessage(type.Label(true, false, true), LabelThe() + " pulses and generates a " + fieldDescription);
					IdentifyType();
				}
			}
			else {
				dropper = null;
				if (type.identified && Player.CanSee(this)) {
					UI.DoQuickMessage(LabelThe() + " glows briefly, then fades.");
					enchantmentKnown = true;
				}
			}
		}
		return base.DoAction(action, giveNegativeFeedback);
	}	

	public virtual void OnDisable()
	{
		StopField();
	}

	public virtual void StopField()
	{
		if (field != null) {
			Destroy(field);
			field = null;
		}
	}

	public virtual bool Attackable(Creature c)
	{
		return c.IsAlive();
	}

	public virtual void Update()
	{
		double dt = 0;
		// The field stays active while the stone has been dropped with a charge and enchantment
		// has not gone below zero.
		if (enchantment >= 0 && dropper != null) {
			if (field == null)
				field = (GameObject)GameObject.Instantiate(fieldPrefab);
			field.transform.position = transform.position;
			var t = Player.creature.time - time;
			// Example: growthSpeed 1, radius 4, t = 2 gives r = 2.02, which is past a
			// minExplodeRadius of 1.5. From t = 3.98 on, r is capped at 4.
			double r = growthSpeed == 0 ? radius : 0.02f + growthSpeed*t;
			var flash = 1.0f;
			if (r >= radius)
				r = radius;
			var color = Color.red;
			if (r >= minExplodeRadius) {
				// Targets must lie 0.4 inside the current field size r.
				var cs = Creature.AllInRange(transform.position, (float)(r - 0.4f), this.Attackable);
				if (attacking) {
					// If every target leaves, the stone disarms, and anyone who re-enters starts a
					// full countdown again.
					if (cs.Length == 0) {
						attacking = false;
					}
					else {
						// The pulse rate rises as the deadline nears. With countDownTime 1, dt 0.9
						// gives flash 1, and dt 0.1 gives flash 5.
						dt = attackTime - Player.creature.time;
						if (dt > 0) {
							// counting down
							flash = (float)(flash * countDownTime / (dt + 0.1f));
						}
						else {
							// attack time!
							AttackCreatures(cs, null, dropper, 1);
							if (oneShot) {
								UseUp();
								return;
							}
							// Stones that are not oneShot re-arm for another full countdown.
							attackTime = (float)(Player.creature.time + countDownTime);
							if (loseChargeEveryAttack) {
								enchantment -= 1;
								if (enchantment < 0 && type.identified && Player.CanSee(this)) {
									UI.DoQuickMessage(LabelThe() + " glows briefly, then fades.");
									enchantmentKnown = true;
								}
							}
						}
					}
					// The color moves from colorBase toward colorPulse as dt falls to zero.
					if (pulseOnceBeforeAttack)
						color = Color.Lerp(colorPulse, colorBase, (float)(dt/countDownTime));
					else {
						pulse += Time.deltaTime * flash * 1.6f;
						// The fractional part of pulse makes a sawtooth that flashes brightest
						// each time pulse passes a whole number.
						color = colorBase + colorPulse*(1 - (pulse - Mathf.Floor(pulse)));
					}
				}
				else {
					if (cs.Length > 0) {
						attackTime = (float)(Player.creature.time + countDownTime);
						attacking = true;
						color = colorBase;
					}
					else
						color = colorUnarmed;
				}
			}
			else
				color = colorUnarmed;
			// emissionProportion splits the color between the base material color and its
			// emission.
			field.renderer.material.color = color * (1 - emissionProportion);
			if (emissionProportion > 0)
				field.renderer.material.SetColor("_Emission", color * emissionProportion);
			if (growthSpeed != 0)
				field.transform.localScale = Vector3.one * (float)r;
		}
		else {
			StopField();
		}
	}

	public virtual void AttackCreatures(Creature[] cs, Creature exclude, Creature activator, float power)
	{
		foreach (var c in cs) {
			if (c != exclude) {
				// Damage falls linearly from hitHpMax at the center to hitHpMin at the radius.
				// Example: power 1, distance 2, radius 4 gives Lerp(30, 20, 0.5) = 25, so the dice
				// string is "25".
				attack.damageDice = Mathf.CeilToInt(power * 
										Mathf.Lerp(hitHpMax, hitHpMin, c.DistanceTo(transform.position) / 
																       radius)).ToString();
				c.BeAttacked(attack, activator, this, null);
			}
		}
		if (explosion != null)
			GameObject.Instantiate(explosion, transform.position, Quaternion.identity);
	}

	public virtual void DoAttack(Creature exclude)
	{
		// Only creatures within half the radius count. exclude is both skipped and credited as the
		// attacker. With no charge, the call only reveals the enchantment.
		if (enchantment > 0) {
			var cs = Creature.AllInRange(transform.position, radius*0.5f, this.Attackable);
			if (cs.Length > 0) {
				enchantment -= 1;
				AttackCreatures(cs, exclude, exclude, 1);
				if (oneShot)
					UseUp();
			}
		}
		else
			enchantmentKnown = true;
	}
}

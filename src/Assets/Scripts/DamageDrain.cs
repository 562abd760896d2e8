/*
 * Drains dice-rolled HP from the target and heals the activator by the HP the target actually
 * lost; ShouldCast allows it only below 75% health.
 */
using UnityEngine;

[System.Serializable]
public class DamageDrain : EffectFunctions {
	public string amountDice = "2d6";
	public override bool ShouldCast (EffectInput input) {
		return input.activator.hp / input.activator.hpMax < 0.75f;
	}
	public override void ActivateEffect (EffectInput input) {
		float hp = input.target.hp;
		input.target.LoseHP(input.target.rnd.Dice(amountDice), 
			!input.item ? "life drain" : input.item.LabelA(), input.activator);
		// Healing uses the measured hp difference, so it never exceeds what the target lost.
		input.activator.AddHP(hp - input.target.hp);
	}
}

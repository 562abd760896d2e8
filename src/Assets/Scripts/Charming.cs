/*
 * Charms creatures near the target creature or location. When the player uses it, it picks
 * creatures that are neither tame nor peaceful, pacifies humans and tames the rest. When a monster
 * uses it, tame or peaceful creatures turn hostile toward the player. The item is identified once
 * any creature is affected.
 */
using UnityEngine;

[System.Serializable]
public class Charming : MonoBehaviour {
	public int maxCreatures = 1;
	public float range = 2;
	bool IsTameOrPeaceful (Creature c) {
		return c.IsAlive() && (c.tame.On() || c.peace.On());
	}
	bool IsNotTameOrPeaceful (Creature c) {
		return c.IsAlive() && !IsTameOrPeaceful(c);
	}

	public virtual void ActivateEffect (EffectInput input) {
		Creature[] creatures = null;
		if (input.target) {
			if (input.activator == Player.creature) {
				creatures = input.target.OthersInRange(
					range, IsNotTameOrPeaceful);
			} else {
				creatures = input.target.OthersInRange(
					range, IsTameOrPeaceful);
			}
		} else {
			if (input.activator == Player.creature) {
				creatures = Creature.AllInRange(input.targetLocation, range, 
																	 IsNotTameOrPeaceful);
			} else {
				creatures = Creature.AllInRange(input.targetLocation, range, 
																	 IsTameOrPeaceful);
			}
		}

		bool identify = false;
		// The loop looks only at the first maxCreatures candidates, and creatures that are skipped
		// or resist still use up a slot.
		for (int i = 0; i < creatures.Length && i < maxCreatures; i++) {
			Creature c = creatures[i];
			// Creatures whose type has maxGenerated below 10 are never charmed.
			if (c.monsterType.maxGenerated < 10) {
				continue;
			}
			if (c.TryResistMagic(input.item, input.activator)) {
				continue;
			}
			if (input.activator == Player.creature) {
				if (c.monsterType.race == Race.Human) {
					c.peace.Set(true, input.item);
					if (Player.CanSee(c)) {
						UI.DoQuickMessage(c.IAm() + " mollified!");
					}
					c.targetCreature = null;
				} else {
					// If INT exceeds CHA − 6, taming is temporary, lasting (1 + mastery) × max(10,
					// rnd(100) + 10·CHA − 8·INT); e.g. CHA 14, INT 12, roll 50, mastery 0 gives 50
					// + 140 − 96 = 94.
					if (c.INT.Value() > input.activator.CHA.Value() - 6) {
						float beastMastery = Dungeon.beastMasteryRate[(int) Player.beastMastery.Value()];
						c.tame.AddTime((1 + beastMastery) * 
													 Mathf.Max(10, c.rnd.Next(100) + 
													 input.activator.CHA.Value() * 10 - c.INT.Value() * 8));
					} else {
						c.tame.Set(true, input.item);
					}
				}
			} else {
				c.tame.Set(false, input.item);
				c.peace.Set(false, input.item);
				c.targetCreature = Player.creature;
			}
			identify = true;
		}
		// An empty candidate list with a visible activator reports nothing happening; otherwise,
		// if nothing was affected, an unidentified type records a resistance hint.
		if (creatures.Length == 0 && Player.CanSee(input.activator)) {
			Player.NothingHappens(input.item);
		} else if (identify) {
			input.item.IdentifyType();
		} else if (!input.item.type.identified) {
			input.item.type.knowledge = "a monster resisted it";
		}
	}
}

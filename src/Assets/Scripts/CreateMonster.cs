/*
 * Summons a dice-rolled number of monsters at the target location or the activator's position,
 * each drawn from up to three weighted named types or from a random level-appropriate type. Each
 * creature is woken, gets an optional visual effect, may be tamed depending on who cast it, and
 * spends time. Afterwards the item is identified and one message reports what appeared.
 */
using UnityEngine;

[System.Serializable]
public class CreateMonster : EffectFunctions {
	public string choice1 = "jackal";
	public int choice1Chance = 1;
	public string choice2 = string.Empty;
	public int choice2Chance = 0;
	public string choice3 = string.Empty;
	public int choice3Chance = 0;
	public string countDice = "1d4";
	public bool tame;
	public bool alwaysAlert = true;
	public GameObject visualEffect;
	public string verb = "summon";
	public float useTheirTime = 0.1f;
	public string nothingMessage;

	/// <summary>
	/// Reset at the start of each activation, so it is null when nothing was created.
	/// </summary>
	[System.NonSerialized]
	public Creature lastCreated;

	/// <summary>
	/// Allows casting only while the activator's room holds fewer than 5 creatures.
	/// </summary>
	public override bool ShouldCast (EffectInput input) {
		return input.activator.CurrentRoom().CountCreatures(Room.AnyCreature) < 5;
	}

	public override void ActivateEffect (EffectInput input) {
		this.lastCreated = null;
		int created = 0;
		Creature lastCreated = null;
		int count = input.activator.rnd.Dice(countDice);
		for (int i = 0; i < count; i++) {
			// Weighted pick, e.g. with chances 1, 2, 0 a roll of 0 gives choice1 and 1 or 2 give
			// choice2; a total of exactly 1 skips the roll.
			int chanceTotal = (choice1Chance + choice2Chance + choice3Chance);
			int chanceRand = chanceTotal == 1 ? 0 : input.activator.rnd.Next(chanceTotal);
			string typeName = chanceRand < choice1Chance ? choice1 : 
				(chanceRand < choice1Chance + choice2Chance ? choice2 : choice3);
			MonsterType type = !string.IsNullOrEmpty(typeName) ? 
				Dungeon.MonsterTypeNamed(typeName) : null;
			// A null type falls back to a random non-special type at level (xpLevel·4 + depth)/4,
			// using integer division, e.g. xpLevel 3 and depth 5 give 17/4 = 4.
			if (type == null) {
				Room room = input.activator.CurrentRoom();
				type = Dungeon.RandomMonsterType(room.branch, 
					(int) (input.activator.xpLevel * 4 + room.depth) / 4, input.activator.rnd, 
					Dungeon.NotAllowSpecial);
			}
			Vector3 location = input.activator.transform.position;
			// Vector3.zero counts as no target location.
			if (input.targetLocation != Vector3.zero) {
				location = input.targetLocation;
			}
			Creature c = Dungeon.instance.GenerateCreature(
				location, type, input.activator.rnd, false, true, true);

			if (c) {
				Sound.createMonster.Play(location);
				// Nine in ten summoned creatures get a meat count of zero.
				if (input.activator.rnd.Next(10) != 0) {
					c.meatCount = 0;
				}

				if (alwaysAlert) {
					// Messages are silenced while the creature is forced awake and alert.
					UI.PushSilence();
					c.sleep.Set(false);
					c.alert.Set(true);
					UI.PopSilence();
				}

				if (visualEffect) {
					Instantiate(visualEffect, c.HotSpot(), Quaternion.identity);
				}

				created++;
				lastCreated = c;
				this.lastCreated = c;
				c.CheckPlayerHallucination();
				if (input.activator) {
					if (input.activator == Player.creature) {
						// Player summons are tamed when tame is set or a beast-mastery roll
						// succeeds; canines and felines become tame outright, others for (150 +
						// rnd(10)) × (1 + mastery).
						float beastMastery = Dungeon.beastMasteryRate[(int) Player.beastMastery.Value()];
						if (tame || input.activator.rnd.NextDouble() < beastMastery) {
							if (c.monsterType.race == Race.Canine || c.monsterType.race == Race.Feline) {
								c.tame.Set(true);
							} else {
								c.tame.AddTime((150 + c.rnd.Next(10)) * (1 + beastMastery));
							}
						}
					} else if (tame) {
						if (input.activator.tame.Intrinsically()) {
							c.tame.Set(true);
						} else if (input.activator.tame.TimeRemaining() > 0) {
							c.tame.AddTime(input.activator.tame.TimeRemaining());
						} else if (input.activator.peace.On()) {
							c.peace.Set(true);
						}
					}
				}
				c.UseTime(useTheirTime);
			}
		}
		if (created > 0 && input.item) {
			input.item.IdentifyType();
		}
		if (created == 1) {
			UI.DoQuickMessage(input.activator.I() + " " + input.activator.PluralVerb(verb) + 
				" " + lastCreated.LabelA());
		} else if (created > 1) {
			UI.DoQuickMessage(input.activator.I() + " " + input.activator.PluralVerb(verb) +
				" " + Util.NumberAsWords(created) + (tame ? " friends" : " creatures"));
		} else {
			if (input.activator == Player.creature) {
				// Wands are left out of the nothing-happens message.
				if (!input.item || input.item.type.category != ItemCategory.Wand) {
					if (!string.IsNullOrEmpty(nothingMessage)) {
						UI.DoQuickMessage(nothingMessage);
					} else {
						Player.QuickNothingHappens();
					}
				}
			}
		}
	}
}

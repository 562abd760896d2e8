/*
 * Represents food that may come from a monster, an item type, or neither, and those sources decide
 * its label, vore type, scale, weight, nutrition and eat effects. Both sources are saved, and
 * loading goes through SetFromMonster so the scale is reapplied. Eating is blocked by
 * strangulation. Fresh food triggers its source's effects, while rotten food costs HP and may
 * cause sickness.
 */
using UnityEngine;
using System;
using System.Linq;

[Serializable]
public class Food : Item {
	MonsterType fromMonster;
	ItemType fromItem;

	public Food() {
	}
	public override void SerializeTo(TextTree t, int n, bool equip) {
		base.SerializeTo(t, n, equip);
		t.Add ("fromMonster", fromMonster);
		t.Add ("fromItem", fromItem);
	}
	public override void Deserialize(TextTree t)
	{
		base.Deserialize(t);
		SetFromMonster(t.GetMonsterType("fromMonster"));
		fromItem = t.GetItemType("fromItem");
	}
	
	public virtual MonsterType FromMonster() {
		return fromMonster;
	}
	/// <summary>
	/// Scale is 0.5 × meatSize on every axis, so meatSize 2 gives scale 1. Weight and nutrition for
	/// monster food use the product of the three axes; for example, meatSize 1 gives 0.125. An
	/// appearance containing %i also takes its item source from the monster's meat item type.
	/// </summary>
	public virtual void SetFromMonster(MonsterType mt) {
		fromMonster = mt;
		if (mt != null) {
			transform.localScale = Vector3.one*0.5f*mt.meatSize;
			if (type.appearance.name.IndexOf("%i") >= 0)
				fromItem = Dungeon.ItemTypeNamed(mt.meatItemType, ItemCategory.Food);
		}
	}
	public virtual void SetFromIngredient(Food f) {
		// Takes the ingredient's monster and uses the ingredient's own type as the item source.
		fromMonster = f.fromMonster;
		fromItem = f.type;
	}
	public virtual void SetFromIngredient(ItemType f) {
		fromMonster = null;
		fromItem = f;
	}
	public override Vore VoreType() {
		// A monster source wins: vegetables count as herbivore food and all other monsters as
		// carnivore food. Food with only an item source counts as special.
		if (fromMonster != null)
			return fromMonster.IsVegetable() ? Vore.Herbi : Vore.Carni;
		if (fromItem != null)
			return Vore.Special;
		return base.VoreType();
	}
	public virtual string CompareLabel() {
		// The label joins "_"+monster name and "_"+item label, falling back to the identified type
		// name when there is no item source.
		string op = fromMonster == null ? "" : "_"+fromMonster.name;
		return op + (fromItem == null ? type.identifiedName : "_"+fromItem.Label(false, false, true));
	}
	
	public override string SecondLineDetails() {
		// Calories stay hidden until gastronomy is above 0, and they are shown as nutrition ×3,
		// approximated.
		if (Player.gastronomy.Value() <= 0)
			return "";
		return Util.NumberApproximate((int) (NutritionalValue()*3)) + " calories";
	}

	public override string TypeLabel (bool plural) {
		// %i becomes the monster's label when both sources are set, and otherwise the item's
		// label; with only a monster source, %c is replaced instead.
		if (fromItem != null)
			return fromMonster == null ? type.Label(false, plural, true).Replace("%i", fromItem.Label(false, false, true)) :
				type.Label(false, plural, true).Replace("%i", fromMonster.Label1());
		else
			return fromMonster == null ? base.TypeLabel(plural) : type.Label(false, plural, true).Replace("%c", fromMonster.Label1());
	}
	
	public override string[] GetValidInventoryActions(bool userActionsOnly) {
		string[] valid = base.GetValidInventoryActions(userActionsOnly);
		valid = valid.Concat(new string[]{"Eat"}).ToArray();
		return valid;
	}
	
	public override bool DoAction(string action, bool giveNegativeFeedback) {
		// Eating still returns false.
		if (action == "Eat")
			EatBy(owner);
		else
			return base.DoAction(action, giveNegativeFeedback);
		return false;
	}
	public virtual float NutritionalValue() {
		float freshness = Freshness();
		float nutrition = type.nutrition;
		if (fromMonster != null) // not factoring in meat type here
			nutrition *= transform.localScale.x*transform.localScale.y*transform.localScale.z;
		// Below -0.1 freshness, food keeps only a quarter of its value.
		if (freshness < -.1f)
			nutrition *= 0.25f;
		return nutrition;
	}
	public override float Weight() {
		return base.Weight() * transform.localScale.x*transform.localScale.y*transform.localScale.z;
	}
	public override void EatBy(Creature by) {
		if (by.strangulation.On()) {
			if (Player.CanSee(by))
				UI.DoQuickMessage(by.My() + " throat is too constricted to eat!");
		}
		else {
			float freshness = Freshness();
			if (by.IsPlayer())
				enchantmentKnown = true;
			if (Player.CanSee(by)) {
				Sound.eat.Play(by.HotSpot("Head"));
				UI.DoQuickMessage(by.I()+(by.PluralVerb(" eat "," eats "))+LabelA());
			}
			bool effect = false;
			// Source effects fire only at freshness -0.1 or above, so food between -0.1 and 0
			// gives effects and also the rot penalties.
			if (freshness >= -.1f) {
				if (fromMonster != null) {
					foreach (RatedEffect r in fromMonster.eatEffects) {
						if (by.rnd.NextDouble() < r.rate)
							new EffectInput(by, this).Activate(r.effect);
					}
				}
				else if (fromItem != null) {
					// blessedEffects are preferred whenever they are set, and effects are used as
					// the fallback.
					GameObject go = fromItem.blessedEffects;
					if (!go)
						go = fromItem.effects;
					if (go)
						new EffectInput(by, this).Activate(go);
				}
				effect = by.GainNutrition(NutritionalValue());
			}
			else
				by.GainNutrition(NutritionalValue());
			if (freshness < 0) {
				// A player with gastronomy 3 skips all rot penalties.
				if (by.IsPlayer() && Player.gastronomy.Value() == 3)
					UI.DoQuickMessage("A bit gamey.");
				else {
					if (freshness < 0) {
						if (by.IsPlayer())
							UI.DoQuickMessage("Yuck! Rotten food!");
						by.LoseHP((2-freshness*4), "eating rotten food");
					}
					if (by.IsAlive() && freshness < -.3f)
						by.sickness.AddTime(50);
				}
			}
			
			// When GainNutrition reports an effect, the food is moved into the eater's inventory
			// first and then used up for its effect.
			if (effect) {
				if (owner != by) // how would owner eat outside?
					by.AddToInventory(this);
				UseUpForEffect ();
			}
			else
				UseUp ();
		}
	}
}

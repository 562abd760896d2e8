/*
 * Adds a rolled duration to one chosen intrinsic on the target, or on the activator when
 * activatorNotTarget is set, passes max after adding, then identifies the item or reports nothing
 * happening.
 */
using UnityEngine;

[System.Serializable]
public class AddIntrinsicTime1 : MonoBehaviour {
    public Intrinsic intrinsicAffected;
    public string timeDice = "10+1d40";
    public float max = float.PositiveInfinity;
    public bool identifyIfEffective = true;
    public bool activatorNotTarget;

    public virtual void ActivateEffect(EffectInput input) {
        var target = activatorNotTarget? input.activator : input.target;
        if (!target) return;
        bool notEffective = false;
        if (target.IsAlive()) {
            bool isFood = target.IsPlayer(), isGoodFood = isFood && input.item && input.item.type.category == ItemCategory.Food && Player.gastronomy.Value() > 2; 
            var field = target.intrinsic[(int)intrinsicAffected];
            // Good food blocks bad intrinsics, and cold or poison resistance blocks freezing or
            // sickness, returning before any message.
            if (field.isBad && isGoodFood) return;
            if (intrinsicAffected == Intrinsic.Frozen && target.coldResistance.On()) return;
            if (intrinsicAffected == Intrinsic.Sickness && target.poisonResistance.On()) return;
            // notEffective records whether the intrinsic was off before this addition.
            notEffective = field.Off();
            field.AddTime(target.rnd.DiceOrInf(timeDice), input.item);
            field.MaximateTime(max);
        }
        // Only a player target gets a message, and only when identifyIfEffective is set.
        if (identifyIfEffective && target.IsPlayer()) {
            if (notEffective) {
                if (input.item) input.item.IdentifyAfterUse();
            }
            else Player.NothingHappens(input.item);
        }
    }
}

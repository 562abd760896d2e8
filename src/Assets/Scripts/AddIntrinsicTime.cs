/*
 * Status-effect component: for each non-empty dice string it rolls a duration, halves it and adds
 * it to the matching timed intrinsic on a living target, then identifies the item or tells the
 * player nothing happened.
 */
using UnityEngine;

[System.Serializable]
public class AddIntrinsicTime : MonoBehaviour {
    /// <summary>
    /// An empty string skips that effect; only sickness has a default roll.
    /// </summary>
    public string sickness = "100+2d10";
    public string blindness = "";
    public string hallucination = "";
    public string confusion = "";
    public string paralysis = "";
    public string sleep = "";
    public string petrification = "";
    public string invisibility = "";
    public string seeInvisible = "";
    public string speed = "";
    public string levitation = "";
    public string stun = "";
    public LevitationFreeWill levitationFreeWill = LevitationFreeWill.Unchanged;

    public virtual void ActivateEffect(EffectInput input) {
        bool notEffective = false;
        if (!input.target) return;
        // Food counts as good only when the target is the player, the item is food and gastronomy
        // exceeds 2; good food skips every harmful effect here, leaving only invisibility, see
        // invisible, speed and levitation.
        bool isFood = input.target.IsPlayer(), isGoodFood = isFood && input.item && input.item.type.category == ItemCategory.Food && Player.gastronomy.Value() > 2; 
        if (input.target.IsAlive()) {
            // Sickness applies only with poison resistance off and then always sets notEffective,
            // whereas most others set it only if the intrinsic was off before.
            if (!string.IsNullOrEmpty(sickness) && !isGoodFood && input.target.poisonResistance.Off()) { notEffective = true;
                // Each duration is half the roll, so the default 100+2d10 rolling 110 adds 55.
                input.target.sickness.AddTime(input.target.rnd.DiceOrInf(sickness) / 2, input.item);
            }
            if (!string.IsNullOrEmpty(blindness) && !isGoodFood) {
                if (input.target.blindness.Off()) notEffective = true;
                input.target.blindness.AddTime(input.target.rnd.DiceOrInf(blindness) / 2, input.item);
            }
            if (!string.IsNullOrEmpty(hallucination) && !isGoodFood) {
                if (input.target.hallucination.Off()) notEffective = true;
                input.target.hallucination.AddTime(input.target.rnd.DiceOrInf(hallucination) / 2, input.item);
            }
            if (!string.IsNullOrEmpty(confusion) && !isGoodFood) {
                if (input.target.confusion.Off()) notEffective = true;
                input.target.confusion.AddTime(input.target.rnd.DiceOrInf(confusion) / 2, input.item);
            }
            if (!string.IsNullOrEmpty(paralysis) && !isGoodFood) {
                if (input.target.paralysis.Off()) notEffective = true;
                // A successful magic resistance check cuts paralysis to a single turn instead of
                // the rolled time.
                input.target.paralysis.AddTime(input.target.TryResistMagic(input.item,input.activator)?1:input.target.rnd.DiceOrInf(paralysis) / 2, input.item);
            }
            if (!string.IsNullOrEmpty(sleep) && !isGoodFood) {
                if (input.target.sleep.Off()) notEffective = true;
                input.target.sleep.AddTime(input.target.rnd.DiceOrInf(sleep) / 2, input.item);
            }
            if (!string.IsNullOrEmpty(petrification) && !isGoodFood) {
                if (input.target.petrification.Off()) notEffective = true;
                input.target.petrification.AddTime(input.target.rnd.DiceOrInf(petrification) / 2, input.item);
            }
            if (!string.IsNullOrEmpty(invisibility)) {
                // Invisibility counts only when the target was neither invisible nor able to see
                // invisible.
                if (input.target.seeInvisible.Off() && input.target.invisibility.Off()) notEffective = true;
                input.target.invisibility.AddTime(input.target.rnd.DiceOrInf(invisibility) / 2, input.item);
            }
            // See invisible never sets notEffective, so alone it ends in the nothing-happens
            // message.
            if (!string.IsNullOrEmpty(seeInvisible))
                input.target.seeInvisible.AddTime(input.target.rnd.DiceOrInf(seeInvisible) / 2, input.item);
            // Speed sets notEffective even if the target was already fast.
            if (!string.IsNullOrEmpty(speed)) { notEffective = true;
                input.target.speed.AddTime(input.target.rnd.DiceOrInf(speed) / 2, input.item);
            }
            if (!string.IsNullOrEmpty(stun) && !isGoodFood) {
                if (input.target.stun.Off()) notEffective = true;
                input.target.stun.AddTime(input.target.TryResistMagic(input.item, input.activator) ? 1 : input.target.rnd.DiceOrInf(stun) / 2, input.item);
            }
            if (!string.IsNullOrEmpty(levitation)) {
                if (input.target.levitation.Off()) notEffective = true;
                input.target.levitation.AddTime(input.target.rnd.DiceOrInf(levitation) / 2, input.item);
                // Unchanged leaves levitationStoppable as it was.
                if (levitationFreeWill == LevitationFreeWill.Yes) input.target.levitationStoppable = true;
                else if (levitationFreeWill == LevitationFreeWill.No) input.target.levitationStoppable = false;
            }
        }
        // Messages go out when the player is target or activator; a dead target never sets
        // notEffective, so it gets NothingHappens.
        if (input.target.IsPlayer() || input.activator == Player.creature) {
            if (notEffective) {
                if (input.item) input.item.IdentifyAfterUse();
            }
            else Player.NothingHappens(input.item);
        }
    }
}

/*
 * Gives a timed intrinsic to up to maxCreatures living creatures within range of the target,
 * nearest the activator first. Choose filters the candidates through the input cached in
 * inputTemp, so ActivateEffect stores that input before it calls AllInRange.
 */
using UnityEngine;

[System.Serializable]
public class AddIntrinsicTimeInRange : MonoBehaviour {
    public int maxCreatures = 1;
    public float range = 2;
    public string timeDice = "10+4d4";
    public Intrinsic intrinsic;
    public bool includeActivator;
    public bool includeTarget = true;

    /// <summary>
    /// Lets Choose, which takes only a creature, see the current activator and target.
    /// </summary>
    EffectInput inputTemp;

    bool Choose(Creature c) {
        if (c.IsDead()) {
            return false;
        } else if (c == inputTemp.target && !includeTarget) {
            return false;
        } else if (c == inputTemp.activator && !includeActivator) {
            return false;
        }
        return true;
    }

    public virtual void ActivateEffect (EffectInput input) {
        inputTemp = input;
        Creature[] creatures = null;
        creatures = input.target.AllInRange(range, Choose);
        System.Array.Sort(creatures, delegate (Creature c1, Creature c2) {
            return ((Creature)input.activator).ByDistance(c1, c2);
        });
        bool identify = false;
        // With maxCreatures 1 and three creatures in range, only the one nearest the activator is
        // affected.
        for (int i = 0; i < creatures.Length && i < maxCreatures; i++) {
            Creature c = creatures[i];
            IntrinsicState state = c.intrinsic[(int) intrinsic];
            // Only bad intrinsics can be resisted, and a creature that resists gets no time.
            if (state.isBad && c.TryResistMagic(input.item, input.activator)) {
                continue;
            }
            // This is checked before AddTime, so identify means some creature newly gained the
            // intrinsic.
            if (state.Off()) {
                identify = true;
            }
            state.AddTime(input.target.rnd.DiceOrInf(timeDice), input.item);
        }
        if (creatures.Length == 0 && Player.CanSee(input.activator)) {
            Player.NothingHappens(input.item);
        } else if (identify && input.item) {
            input.item.IdentifyAfterUse();
        } else if (input.item && !input.item.type.identified) {
            input.item.type.knowledge = "a monster resisted it";
        }
    }
}

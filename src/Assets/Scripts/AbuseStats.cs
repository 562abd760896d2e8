/*
 * Unity component whose effect lowers by one the exercise counter of each target attribute whose
 * flag is set, such as STR or CHA.
 */
using UnityEngine;

[System.Serializable]
public class AbuseStats : MonoBehaviour {
    public bool exerciseSTR; public bool exerciseDEX; public bool exerciseCON; public bool exerciseINT; public bool exerciseWIS; public bool exerciseCHA;

    /// <summary>
    /// Each flagged attribute is decremented independently, so several can drop in one call.
    /// </summary>
    public virtual void ActivateEffect(EffectInput input) {
        if (exerciseSTR) --input.target.STR.exercise;
        if (exerciseDEX) --input.target.DEX.exercise;
        if (exerciseCON) --input.target.CON.exercise;
        if (exerciseINT) --input.target.INT.exercise;
        if (exerciseWIS) --input.target.WIS.exercise;
        if (exerciseCHA) --input.target.CHA.exercise;
    }
}

/*
 * Lowers one chosen stat, one random stat, or every stat of the target.
 */
using UnityEngine;

[System.Serializable]
public class DecreaseStats : MonoBehaviour {
	public StatType stat = StatType.All;

	void CheckOutcomes (EffectInput input) {
		// Death by brainlessness is checked only when stat is INT itself.
		if (stat == StatType.INT && input.target.INT.Value() == input.target.INT.valueMin) {
			UI.DoQuickMessage(input.target.My() + " last thoughts fade away.");
			StartCoroutine(input.target.Die("brainlessness", input.activator, Vector3.zero));
		}
	}
	public virtual void ActivateEffect (EffectInput input) {
		if (stat == StatType.Any) {
			// Any tries up to six random stats and stops at the first that drops; only the sixth
			// try passes true as the second argument.
			for (int i = 0; i < 6; i++) {
				if (input.target.DecreaseStat(input.target.rnd.Next(6), i == 5)) {
					CheckOutcomes(input);
					return;
				}
			}
		}	else if (stat == StatType.All) {
			// All walks the stats array until its first null entry.
			for (int i = 0; input.target.stats[i] != null; i++) {
				input.target.DecreaseStat(i, true);
			}
			CheckOutcomes(input);
		} else if (stat != StatType.None) {
			if (input.target.DecreaseStat((int) stat, true)) {
				CheckOutcomes(input);
			}
		}
	}
}

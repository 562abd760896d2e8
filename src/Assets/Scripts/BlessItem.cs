/*
 * Makes the item's blessed/cursed status known and raises it one step, cursed to uncursed or
 * uncursed to blessed; a blessed item stays as it is and gets a fainter message.
 */
using UnityEngine;

[System.Serializable]
public class BlessItem : MonoBehaviour {

	public virtual void ActivateEffect (EffectInput input) {
		Item item = input.item;
		item.bucKnown = true;
		string itLabel = item.LabelX();
		if (item.buc == BUC.Cursed || item.buc == BUC.Uncursed) {
			UI.DoQuickMessage(input.activator.My() + " " + itLabel + " glows briefly.");
			item.buc = item.buc == BUC.Cursed ? BUC.Uncursed : BUC.Blessed;
		} else {
			UI.DoQuickMessage(input.activator.My() + " " + itLabel + " glows very briefly.");
		}
	}

}

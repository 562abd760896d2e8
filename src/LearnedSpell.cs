/*
 * Pairs a spell's item type with the time it is forgotten, saved and loaded under the keys "type"
 * and "forgetTime".
 */
using System;

[Serializable]
public class LearnedSpell {
	public ItemType type;
	public double forgetTime;
	
	public LearnedSpell() {
	}
	
	public LearnedSpell(ItemType t, double ft) {
		type = t;
		forgetTime = ft;
	}

	public virtual void SerializeTo(TextTree t) {
		t.Add("type", type);
		t.Add("forgetTime", forgetTime);
	}

	public virtual void Deserialize(TextTree t) {
		type = t.GetItemType("type");
		forgetTime = t.GetDouble("forgetTime");
	}
}

/*
 * When the target is the player and the living activator has dropped below hpRate of its max HP,
 * the activator begs for its life. It either offers gold or, failing the roll, tricks the player.
 */
using UnityEngine;

[System.Serializable]
public class BegForLife : MonoBehaviour {
	public float hpRate = 0.33f;
	public bool giveInventoryValue = true;
	public int giveGold = 50;
	public int giveGoldPerDepth = 5;
	public string prompt = "Please don't kill me! I'll give you my pot of gold!";
	public string thanks = "Thank you!";
	public string haha = "Haha, tricked you! I'm free!";
	public float honesty = 0.50f;
	
	public virtual void ActivateEffect (EffectInput input) {
		if (input.target.IsPlayer() && input.activator.IsAlive() && 
			!(input.activator.hp / input.activator.hpMax >= hpRate)) {
			// This is the probability of the gold offer: honesty raised to 1 + (CHA − WIS)/4, e.g.
			// honesty 0.5, CHA 12, WIS 8 gives 0.5² = 0.25.
			float chanceHaha = Mathf.Pow(honesty, 1 + (input.activator.CHA.Value() - input.target.WIS.Value()) / 4f);
			if (input.activator.rnd.NextDouble() < chanceHaha) {
				// The offer is giveGold plus giveGoldPerDepth per room depth, plus the shop cost
				// times count of every carried item.
				int totalGold = giveGold + giveGoldPerDepth * input.activator.CurrentRoom().depth;
				foreach (Item it in input.activator.inventory.items) {
					totalGold += it.ShopCost() * it.count;
				}
				Item gold = ItemType.GenerateCoins(totalGold);
				Player.DoBegForLife(input.activator, gold, "\"" + prompt + "\"", "\"" + thanks + "\"");
			} else {
				Player.DoBegForLife(input.activator, null, "\"" + prompt + "\"", "\"" + haha + "\"");
			}
		}
	}
}

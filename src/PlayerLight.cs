/*
 * Fades a spotlight in over the player's creature while its room is dark and its carried light is
 * off, and fades it out otherwise. While lit, the light follows the creature and is sized to it.
 */
using UnityEngine;

[System.Serializable]
public class PlayerLight : MonoBehaviour {
	public Vector3 offset = new Vector3(0, 0, -5);
	public float angleSizeScale = 8;
	public float changeTime = 0.5f;
	/// <summary>
	/// The editor-set intensity, saved before Awake zeroes the light so it starts off.
	/// </summary>
	private float startIntensity;
	
	public virtual void Awake() {
		startIntensity = this.light.intensity;
		this.light.intensity = 0;
	}
	
	public virtual void Update() {
		if (Player.creature) {
			float targetIntensity = (Player.creature.CurrentRoom().visibility == Visibility.Dark && !Player.creature.carriedLight.activeSelf) ? startIntensity : 0;
			// The Lerp factor deltaTime/changeTime closes about 3.3% of the gap per frame at 60
			// fps with 0.5 s, so the light eases toward the target.
			float nextIntensity = Mathf.Lerp(this.light.intensity, targetIntensity, Time.deltaTime / changeTime);
			this.light.enabled = (nextIntensity > 0);
			this.light.intensity = nextIntensity;
			
			if (this.light.enabled) {
				// Raised by half the creature's height so the light sits over its middle.
				this.transform.position = Player.creature.transform.position + offset + new Vector3(0, Player.creature.monsterType.ySize / 2, 0);
				this.light.spotAngle = angleSizeScale * Mathf.Max(Player.creature.monsterType.xSize + Player.creature.monsterType.ySize);
			}
		}
	}
}

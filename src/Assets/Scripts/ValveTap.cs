/*
 * A valve the player toggles, which sets the mine shaft's operational flag and swaps sets of
 * particles and objects between on and off. Each frame it eases its rotation toward the on or off
 * angle, spins its animation at a speed that follows power, and swings an optional pressure gauge
 * needle.
 */
using UnityEngine;

[System.Serializable]
public class ValveTap : Interactive {
	
	public float range = 0.5f;
	
	public Material onMaterial;
	public Animation clickToToggle;
	Material offMaterial;
	public ParticleSystem steamRelease;
	public float steamReleasePowerLossPerParticle = 0.01f;
	
	public GameObject pressureGaugeNeedle;
	
	public float pressureGaugeNeedleMaxZ = 220;
	Quaternion pressureGaugeNeedleMax;
	Quaternion pressureGaugeNeedleMin;
	
	public Vector3 onAngle;
	public Vector3 offAngle;
	public float turnSpeed = 0.01f;
	bool on;
	Vector3 angle;
	
	bool hovered;
	
	public float basePower = 1f;
	
	public ParticleSystem[] onParticles;
	public ParticleSystem[] offParticles;
	public GameObject[] onObject;
	public GameObject[] offObject;
	
	public override void SerializeTo(TextTree t) {
		t.Add("on",on);
	}
	
	public override void Deserialize(TextTree t) {
		on = t.GetBoolean("on");
		UpdateEnablements();
	}
	
	public override bool Interact(Creature c) {
		if(c.IsPlayer()) {
			on = !on;
			UpdateEnablements();
			if(on)
				UI.DoMessage("Valve","You turn the valve on.");
			else
				UI.DoMessage("Valve","You turn the valve off.");
			return true;
		}
		return false;
	}

	public override void Awake () {
		base.Awake();
		angle = offAngle;
		offMaterial = renderer.sharedMaterial;
		
		if(pressureGaugeNeedle) {
			// Max is the rest rotation turned a further pressureGaugeNeedleMaxZ degrees about z;
			// pressure 0 leaves the needle at rest and 1 puts it at max.
			pressureGaugeNeedleMax = Quaternion.Euler(new Vector3(0, 0, pressureGaugeNeedleMaxZ)) * pressureGaugeNeedle.transform.localRotation;
			pressureGaugeNeedleMin = pressureGaugeNeedle.transform.localRotation;
		}
		
		UpdateEnablements();
	}
	
	public virtual void Update() {
		angle = Vector3.Lerp(angle, on ? onAngle : offAngle, turnSpeed);
		
		float pressure = 1.0f;
		float power = on ? basePower : 0;
		
		if(steamRelease) {
			// Each live steam particle drains 1% by default: 30 particles lerp pressure and power
			// to 70%, and 100 or more take them to 0.
			pressure = Mathf.Lerp(pressure, 0, steamRelease.particleCount * steamReleasePowerLossPerParticle);
			power = Mathf.Lerp(power, 0, steamRelease.particleCount * steamReleasePowerLossPerParticle);
		}
		
		if(on)
			pressure *= 0.8f;
		
		AnimationState valveAnimState = clickToToggle[clickToToggle.clip.name];
		// The animation speed chases power at a rate scaled by frame time, so it spins down
		// gradually after closing.
		valveAnimState.speed = Mathf.Lerp(valveAnimState.speed, power, Time.deltaTime);
		
		if(pressureGaugeNeedle) {
			pressureGaugeNeedle.transform.localRotation = Quaternion.Slerp(pressureGaugeNeedle.transform.localRotation,
			Quaternion.Slerp(pressureGaugeNeedleMin, pressureGaugeNeedleMax, pressure),
			Time.deltaTime * 2);
		}
		
		transform.localRotation = Quaternion.Euler(angle);
	}
	
	public virtual void UpdateEnablements() {
		if(Dungeon.instance)
			Dungeon.instance.gnomishMines.mineShaftOperational = on;
		
		foreach(ParticleSystem p in onParticles)
			p.enableEmission = on;
		foreach(ParticleSystem p in offParticles)
			p.enableEmission = !on;
		foreach(GameObject g in onObject)
			if(g.activeSelf != on)
				g.SetActive(on);
		foreach(GameObject g in offObject)
			if(g.activeSelf != !on)
				g.SetActive(!on);
	}
}

/*
 * A coin pile whose look depends on its count. LateUpdate bursts one falling particle per coin
 * when the moving pile is more than 0.1 above its room's origin, and UpdateVisual shows the single
 * child model that fits the coins not still falling, scaled by that number.
 */
using UnityEngine;

[System.Serializable]
public class Coins : Item {
	
	public float rndVelocity = 0.1f;
	
	public Vector3 worldVelocity = new Vector3(0,1,0);
	
	int cn;
	
	ParticleEmitter falling;
	
	AudioSource sound;
	
	public virtual bool Numerous () { return true; }
	
	public override void Awake () {
		base.Awake();
		falling = GetComponentInChildren<ParticleEmitter>();
		falling.emit = false;
	}
	
	public override void SetVelocity(Vector3 v) {
		v += worldVelocity;
		v.z = 0;
		
		base.SetVelocity(v);
		falling.worldVelocity = v;
	}
	
	public override void LateUpdate () {
		base.LateUpdate();
		if(!rigidbody.IsSleeping()) {
			if(transform.position.y - CurrentRoom().transform.position.y > 0.1f && falling.particleCount == 0) {
				falling.gameObject.SetActive(true);
				
				// Spread grows with the square root of the count: 100 coins give 10 * rndVelocity.
				float mag = Mathf.Sqrt((float)count) * rndVelocity;
				falling.rndVelocity = mag * new Vector3(1,1,1);
				falling.Emit(count);
				
				Particle[] ps = falling.particles;
				for(int i = 0; i < ps.Length; i++)
					ps[i].startEnergy *= 1.0f + i*1.0f/ps.Length;
				falling.particles = ps;
			}
		}
		
		// With an unchanged count and no particles left the particle object is hidden; if it is
		// already hidden, UpdateVisual is skipped.
		if(count == cn && falling.particleCount == 0) {
			if(!falling.gameObject.activeSelf)
				return;
			falling.gameObject.SetActive(false);
		}
		cn = count;
		
		UpdateVisual();
	}
	
	public override void OnCollisionEnter (Collision collisionInfo) {
		if(!sound && Player.CanSee(this)) {
			sound = Sound.coins.Play(transform.position);
		}
	}
	
	public virtual void UpdateVisual () {
		int n = count;
		n -= falling.particleCount;
		
		string child = "0";
		float nh = 1;
		if(n < 1) {
			child = "";
		} else if(n == 1) {
			child = "1";
		} else if(n <= 3) {
			child = "3";
		} else if(n < 8) {
			child = "5";
		} else if(n < 30) {
			child = "10";
			// Scale is the cube root of n over a per-bucket divisor: 20 coins give 2.71 / 2.15,
			// about 1.26.
			nh = Mathf.Pow(n, 0.333f) / 2.15f;
		} else if(n < 80) {
			child = "30";
			nh = Mathf.Pow(n, 0.333f) / 3.11f;
		} else if(n < 250) {
			child = "100";
			nh = Mathf.Pow(n, 0.333f) / 4.64f;
		} else if(n < 800) {
			child = "300";
			nh = Mathf.Pow(n, 0.333f) / 6.69f;
		} else if(n < 2500) {
			child = "1000";
			nh = Mathf.Pow(n, 0.333f) / 10f;
		} else {
			child = "3000";
			nh = Mathf.Pow(n, 0.333f) / 14.4f;
		}
		
		foreach(Transform t in transform) {
			if(t != falling.transform) {
				if(t.name == child) {
					t.transform.localScale = new Vector3(nh, nh, nh);
					t.renderer.enabled = true;
					t.gameObject.SetActive(true);
				} else {
					t.renderer.enabled = false;
					t.gameObject.SetActive(false);
				}
			}
		}
	}
}

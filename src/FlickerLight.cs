/*
 * Animates a light with noise-driven flicker of intensity and position, driven by an external dim
 * level. Awake records the light's base values and switches it off. Dim sets the level, toggles
 * the particle emitters, and chooses between the real light and a fake-light prefab instance.
 * While dimmed above zero, Update recomputes targets through UpdateForCycle and eases toward them
 * every frame.
 */
using UnityEngine;


[System.Serializable]
public class FlickerLight : MonoBehaviour {
	
	public float speed = 1;
	public float range = 0.1f;
	public Vector3 movement = new Vector3(0.1f, 0.1f, 0.1f);
	public float movementSpeed = 1;
	public float vertexLitRangeScale = 1.0f;
	public ParticleEmitter[] dimParticleEmitters = null;
	
	private float baseRange;
	private float baseIntensity;
	private Vector3 basePosition;
	private Vector3 uniqueVector;
	private float dim = 0;
	private int cycle;
	private GameObject fakeLight;
	private static int scycle;
	
	private static int cycleSize = 4;
	
	void  Awake (){
		// The shared static counter wraps through 0..3, so neighbouring lights recompute their
		// targets on different frames.
		cycle = scycle++;
		if (scycle >= cycleSize) 
			scycle = 0;
	
		// Front status is taken from the world z at wake time, before any movement.
		isFront = transform.position.z < -1.5f;
		baseIntensity = light.intensity;
		basePosition = transform.localPosition;
		baseRange = light.range;
		targetPos = basePosition;
		targetI = baseIntensity;
		if (baseIntensity < 0.1f)
			Debug.Log("Bad Light base intensity = "+baseIntensity, this);
		uniqueVector = transform.position;
		// The light stays off until Dim gives it a positive level.
		light.intensity = 0;
		light.enabled = false;
	}
	
	private Vector3 targetPos;
	private float targetI;
	static float frontLightZOffsetVertexLit = 0.7f;
	private bool isFront;
	void  Update (){
		if (dim > 0) {
			// At a dim of exactly 1, targets refresh every fourth frame; a partial dim, as during
			// a fade, refreshes them every frame.
			if (++cycle >= cycleSize || (dim != 0 && dim != 1)) {
				cycle = 0;
				UpdateForCycle();
				
			}
			// do this every frame to ensure all lights stay in sync
			// for length of update cycle
			Vector3 tp = targetPos;
			if (Camera.main && Camera.main.actualRenderingPath == RenderingPath.VertexLit && isFront) {
				tp.z += frontLightZOffsetVertexLit;
			}
			// The factor is 1.6/4 = 0.4, so each frame closes 40% of the remaining gap.
			transform.localPosition = Vector3.Lerp(transform.localPosition, tp, 1.6f / cycleSize);
			light.intensity = Mathf.Lerp(light.intensity, targetI, 1.6f / cycleSize);
			
		}
	}
	
	void  UpdateForCycle (){
		Camera cc = Camera.main;
		if (!cc) return;
		float targetR = range;
		float t = Time.time / UI.gameSpeed;
		float tb = baseIntensity * UI.brightness;
		float tbr = baseRange;
		if (cc.actualRenderingPath != RenderingPath.VertexLit) {
				// Offsets 100, 200 and 300 decorrelate the axes, and uniqueVector, taken from the
				// start position, makes each light move differently.
				targetPos = basePosition + Vector3.Scale(movement, new Vector3(
					(float)SimplexNoise.Noise(uniqueVector, 100 + t * movementSpeed),
					(float)SimplexNoise.Noise(uniqueVector, 200 + t * movementSpeed),
					(float)SimplexNoise.Noise(uniqueVector, 300 + t * movementSpeed)
					));
		} else {
			targetPos = basePosition;
			if (light.type != LightType.Spot) 
				tb *= 0.65f;
			tbr *= vertexLitRangeScale;
			targetR *= 1.5f;
		}
		
		// For example, with dim 0.5, tb 2, range 0.1 and noise 0.5, targetI is 0.5*(2+0.05) =
		// 1.025.
		targetI = (float)(dim * (tb + targetR * SimplexNoise.Noise(uniqueVector, t * speed)));
		light.range = tbr;
	}
	
	
	void  Dim (float v){
		foreach (ParticleEmitter pe in dimParticleEmitters) {
			// Emitters run while the level is rising or is above 0.8.
			pe.emit = v > dim || v > 0.8f;
		}
		dim = v;
		// A light with zero base intensity gets only the emitter update.
		if (baseIntensity == 0) return;
		if (dim == 0) {
			light.enabled = false;
			light.intensity = 0;
			if (fakeLight)
				fakeLight.SetActive(false);
		} else {
			if (!isFront && UI.instance.fakeLighting) {
				if (!fakeLight) {
					// The prefab's scale is reapplied after parenting, so it is taken relative to
					// this light.
					fakeLight = Instantiate(UI.instance.fakeLightPrefab, transform.position, transform.rotation) as GameObject;
					Vector3 s = fakeLight.transform.localScale;
					fakeLight.transform.parent = transform;
					fakeLight.transform.localScale = s;
				} else {
					fakeLight.SetActive(true);
				}
				light.enabled = false;
			} else {
				light.enabled = true;
				if (fakeLight)
					Destroy(fakeLight);
			}
			// Targets are refreshed at once instead of waiting for the next cycle.
			UpdateForCycle();
		}
	}

}

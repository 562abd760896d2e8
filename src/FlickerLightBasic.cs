/*
 * Eases the light toward its starting intensity times the dim factor and UI brightness; Dim(0)
 * switches it off.
 */
using UnityEngine;

[System.Serializable]
public class FlickerLightBasic : MonoBehaviour {
		
	private float baseIntensity;
	private float dim = 1;
	
	void  Awake (){
		baseIntensity = light.intensity;
	}
	
	void  Update (){
		// At zero the lerp is skipped, so the zero intensity that Dim forced stays.
		if (dim > 0) {
			light.intensity = Mathf.Lerp(light.intensity, baseIntensity * dim * UI.brightness, Time.deltaTime * 4);
		}
	}
	
	void  Dim (float v){
		dim = v;
		if (baseIntensity == 0) return;
		if (dim == 0) {
			light.enabled = false;
			light.intensity = 0;
		} else {
			light.enabled = true;
		}
	}
	void  Main (){
	}
}

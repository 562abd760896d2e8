/*
 * A coroutine that optionally plays an animation clip, then shrinks the object each frame and
 * fades the alpha of every child material until duration runs out. It then waits one more frame,
 * disables the renderers and destroys the object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ShrinkToNothing : MonoBehaviour {
	public float duration = 1;
	public float power = 1;
	public Vector3 targetScale = new Vector3(0.001f, 0.001f, 0.001f);
	public float fadeSpeed = 0.1f;
	public string fadeShaderColor = "_Color";
	public string playAnimation = String.Empty;
	public float animationFadeLength = 1;
	public IEnumerator Start() {
		if (!string.IsNullOrEmpty(playAnimation) && animation[playAnimation]) {
			animation.CrossFade(playAnimation, animationFadeLength);
			// Stops the clip animationFadeLength seconds before its end.
			yield return new WaitForSeconds(animation[playAnimation].length - animationFadeLength);
			animation.Stop (playAnimation);
		}
		float originalDuration = duration;
		while (true) {
			// The per-second scale factor starts at 1 and moves toward power as duration runs
			// down; raising it to deltaTime keeps the shrink frame-rate independent. E.g. with
			// power 0.5, halfway through the factor is 0.75 per second.
			transform.localScale *= Mathf.Pow(Mathf.Lerp(power, 1, duration / originalDuration), Time.deltaTime);
			if (!string.IsNullOrEmpty(fadeShaderColor)) {
				foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true)) {
					foreach (Material material in renderer.materials) {
						Color color = material.GetColor(fadeShaderColor);
						// Alpha is clamped at zero; at a fadeSpeed of 0.1, full opacity takes ten
						// seconds to vanish.
						color.a = Mathf.Max(0, color.a - fadeSpeed * Time.deltaTime);
						material.SetColor(fadeShaderColor, color);
					}
				}
			}
			duration -= Time.deltaTime;
			if (duration <= 0) {
				yield return null;
				foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true)) {
					renderer.enabled = false;
				}
				Destroy(gameObject);
				yield break;
			}
			yield return null;
		}
	}
}

/*
 * Swaps the renderer's shared materials by visibility level. Each alternative applies only when it
 * is assigned; otherwise the materials captured on Awake return.
 */
using UnityEngine;

[System.Serializable]
public class AlternateMaterials : MonoBehaviour {
	public Material dark;
	public Material secondDarkMaterial;
	public Material disabled;
	private Material[] initialMaterials;

	public virtual void Awake() {
		// Captured once, so SetVisibility must not be called before Awake.
		initialMaterials = this.renderer.sharedMaterials;
	}

	public virtual void SetVisibility(Visibility vis) {
		// Relies on the enum order: Disabled sits below Dark, so a disabled level also passes the
		// dark check if no disabled material is set.
		if (initialMaterials.Length == 2) {
			// Two-material renderers keep two slots. For dark, the second slot uses
			// secondDarkMaterial if set, or else the original second material.
			if (vis <= Visibility.Disabled && disabled)
				this.renderer.sharedMaterials = new Material[] { disabled, disabled };
			else if (vis <= Visibility.Dark && dark)
				this.renderer.sharedMaterials = new Material[] { dark, !secondDarkMaterial ? initialMaterials[1] : secondDarkMaterial };
			else
				this.renderer.sharedMaterials = initialMaterials;
		} else {
			if (vis <= Visibility.Disabled && disabled)
				this.renderer.sharedMaterial = disabled;
			else if (vis <= Visibility.Dark && dark)
				this.renderer.sharedMaterial = dark;
			else
				this.renderer.sharedMaterial = initialMaterials[0];
		}
	}
	
	public void Main() {
		
	}
}

using UnityEngine;

// Names the material an item's renderer uses where there is no light to reflect (instead of a copy without the cubemap).
[System.Serializable]
public class AlternateMaterialsJustForItems : MonoBehaviour {
	public Material noCubemaps;
}

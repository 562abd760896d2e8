/*
 * Declares an inspector attribute that holds a function name and an empty-entry label, plus a
 * serializable record of one special room feature.
 */
using UnityEngine;

[System.Serializable]
public class GUIContentStringAttribute : PropertyAttribute {
	
	public string listFuncName;
	public string empty = string.Empty;
	
	/// <summary>
	/// This form sets the empty label to an empty string.
	/// </summary>
	public GUIContentStringAttribute(string f) {
		listFuncName = f;
		empty = string.Empty;
	}
	public GUIContentStringAttribute(string f, string emptyLabel) {
		listFuncName = f;
		empty = emptyLabel;
	}
}

[System.Serializable]
public class SpecialRoomFeature {
	
	public SpecialRoomFeatureType type = SpecialRoomFeatureType.Creature;
	
	public string[] names;
	public string	@string = null;

	public float	number = 0f;
	
	public Transform spawnPoint = null;
	
}

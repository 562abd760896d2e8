// Unity's built-in layers and the layer an item's colliders take while it is in an inventory (cf. Layers).
[System.Serializable]
public enum Layer {
	Default = 0,
	TransparentFX = 1,
	ItemInventory = 8,
}

/*
 * A scene marker holding item categories (all eighteen by default) and item type names, drawn in
 * the editor as a small green cube.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ShopItemPlace : MonoBehaviour
{
	public ItemCategory[] categories = new ItemCategory[] {
		ItemCategory.Potion,
		ItemCategory.Scroll,
		ItemCategory.Spellbook,
		ItemCategory.Wand,
		ItemCategory.Ring,
		ItemCategory.Amulet,
		ItemCategory.Helm,
		ItemCategory.Cloak,
		ItemCategory.Boots,
		ItemCategory.Gauntlets,
		ItemCategory.Suit,
		ItemCategory.Shield,
		ItemCategory.Weapon,
		ItemCategory.Robe,
		ItemCategory.Container,
		ItemCategory.Tool,
		ItemCategory.Food,
		ItemCategory.Clothes
	};
	public bool deleteParentIfUnused = false;
	public string[] itemTypeNames;
	/// <summary>
	/// itemTypes and lastItemPlaced stay out of Unity serialization, unlike itemTypeNames and the
	/// categories.
	/// </summary>
	[System.NonSerialized]
	public ItemType[] itemTypes;
	[System.NonSerialized]
	public Item lastItemPlaced;

    public virtual void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        // The cube is centred 0.1 above the position with half-height 0.1, so its base rests
        // exactly on the marker.
        Gizmos.DrawCube(transform.position + new Vector3(0, .1f, 0), new Vector3(.2f, .2f, .2f));
    }
}

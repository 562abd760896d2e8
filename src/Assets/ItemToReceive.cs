/*
 * Item type, count and display label for an incoming item, built from a live Item or read from a
 * TextTree.
 */
using System;

[System.Serializable]
public class ItemToReceive {
	public string label;
	public ItemType type;
	public int count;
	
	public ItemToReceive(Item it, int n)
	{
		label = it.Label (n);
		count = n;
		type = it.type;
	}
	
	public ItemToReceive(TextTree t)
	{
		label = TextTree.UnescapeString (t.Get ("label"));
		type = t.GetItemType ("type");
		count = t.GetInt ("count");
	}

}

/*
 * Pairs an Item with how many of it to send.
 */
using System;

[System.Serializable]
public class ItemToSend {
	public Item item;
	public int count;
	
	public ItemToSend() {
	}

	public ItemToSend(Item it, int n)
	{
		item = it;
		count = n;
	}

}

/*
 * Holds a message's title and text together with the Creature it concerns.
 */
using System;

[System.Serializable]
public class QueuedMessage
{
	public string title;
	
	public string text;

	public Creature creature;

	public QueuedMessage(string t, string txt, Creature c)
	{
		this.title = t;
		this.text = txt;
		this.creature = c;
	}
}

/*
 * Serializable pairing of the sending player's info with one chat message's text.
 */
using System;

[System.Serializable]
public class ChatMessage {
	
	public PlayerInfo player;
	public string message;
	
}

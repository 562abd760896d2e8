/*
 * Serializable guild contact: nick, email hash, membership flags and the details of a game invite.
 */
using System;

[System.Serializable]
public class GuildFriend
{
	public string nick;
	public string emailhash;
	public bool member;
	public bool memberPending;

	public int invitegameseed;
	public int invitesaveversion;
	public string invitestatus;
	public GameMode invitetype;
}

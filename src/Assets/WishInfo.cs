/*
 * One wish with its vote counts and flags; Rank turns them into a sort score.
 */
using System;

[System.Serializable]
public class WishInfo
{
	public string key;
	public bool mine;
	public string character;
	public string type;
	public string date;
	
	public string wish;
	
	public int registered;
	public int up;
	public int down;
	public bool myUp;
	public bool myDown;
	
	public virtual int Rank()
	{
		// An upvote counts three and a downvote one; an own upvote adds nothing on one's own wish.
		// For example, registered 2, up 4, down 1 and myUp on another's wish gives 2+12-1+3 = 16.
		return registered + up*3 - down + (myUp&&!mine?3:0) - (myDown?1:0);
	}
}

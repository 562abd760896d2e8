using System;
using System.Collections.Generic;

// The guild's wish list as the server sends it: a TextTree like the friend list, "WazHackWL" holding the wishes 1, 2, ...
public static class WishList
{
	public static WishInfo[] Parse(string text)
	{
		List<WishInfo> wishes = new List<WishInfo>();
		TextTree wl = TextTree.Read(text).Subtree("WazHackWL");
		for (int i = 1; wl.GetBoolean(i.ToString()); i++)
		{
			TextTree sub = wl.Subtree(i.ToString());
			WishInfo wi = new WishInfo();
			wi.key = sub.Get("key");
			wi.mine = sub.GetBoolean("mine");
			wi.character = sub.GetString("character", string.Empty);
			wi.type = sub.GetString("type", string.Empty);
			wi.date = sub.GetString("date", string.Empty);
			wi.wish = sub.GetText("wish");
			wi.registered = sub.GetInt("registered");
			wi.up = sub.GetInt("up");
			wi.down = sub.GetInt("down");
			wi.myUp = sub.GetBoolean("myUp");
			wi.myDown = sub.GetBoolean("myDown");
			wishes.Add(wi);
		}
		return wishes.ToArray();
	}
}

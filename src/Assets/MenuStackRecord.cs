/*
 * Menu stack entry saving a menu and the index of its focused item.
 */
using System;

[System.Serializable]
public class MenuStackRecord
{
	public Menu menu;
	public int focus;
	
	public MenuStackRecord(Menu m, int f)
	{
		menu = m;
		focus = f;
	}
}

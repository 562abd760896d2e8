/*
 * Base for draggable, resizable in-game windows held in a static table of five slots. The
 * constructor takes the first free slot, and that slot index becomes the GUI.Window id. AllGUI
 * draws each open window, and Destroy frees its slot. Subclasses override the parameterless OnGUI
 * to draw content below the title row.
 */
using System;
using UnityEngine;

[System.Serializable]
public class OverlayWindow
{
	private bool resizing;
	public bool open;
	public bool destroyOnClose;

	[System.NonSerialized]
	private static OverlayWindow[] wid = new OverlayWindow[5];
	public int index;
	public Rect area;
	public string title;
	
	/* Constructor */ public OverlayWindow()
	{
		open = true;
		// Slot i starts at (20i, 20i), 400×400, so slot 2 opens at (40, 40).
		for (int i = 0; i < wid.Length; i++)
		if (wid[i] == null)
		{
			wid[i] = this;
			area = new Rect(20*i,20*i,400,400);
			index = i;
			return;
		}
		// With all five slots taken, the window gets no slot and AllGUI never draws it.
		Debug.LogError("Too many windows");
	}

	public static void AllGUI()
	{
		foreach (OverlayWindow ow in wid)
			if (ow != null && ow.open)
				ow.DoGUI();
	}
	
	private void DoGUI()
	{
		area = GUI.Window (index, area, OnGUI, string.Empty);
		// While resizing, the bottom-right corner follows the mouse delta.
		if (resizing)
		{
			area.xMax += Event.current.delta.x;
			area.yMax += Event.current.delta.y;
		}
	}
	
	public virtual void Close()
	{
		open = false;
		if (destroyOnClose)
			Destroy();
	}
	
	public virtual void Destroy()
	{
		wid[index] = null;
	}
		
	//Override this
	public virtual void OnGUI(int windowID)
	{
		OnGUI();
		// Pressing the 18 px icon in the bottom-right corner starts a resize, and any mouse-up
		// ends it.
		if (GUI.Button (new Rect(area.width-18, area.height-18, 18, 18), UI.instance.windowResizeIcon, "label"))
			resizing = true;
		if (Event.current.type == EventType.MouseUp)
			resizing = false;
		// Called last, so the controls above get their events before the window drag does.
		GUI.DragWindow ();
	}
	
	//Override this
	public virtual void OnGUI()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label (title);
		if (GUILayout.Button (UI.instance.crossOutIcon, UI.toolButtonStyle))
			Close ();
		GUILayout.EndHorizontal ();
	}
}

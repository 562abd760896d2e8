/*
 * Overlay window with buttons that open the shared log window or the attack log window.
 */
using System;
using UnityEngine;

[System.Serializable]
public class DebugWindowChooser : OverlayWindow
{
	// Use this for initialization
	public DebugWindowChooser()
	{
		// Closing this chooser frees its overlay window slot.
		destroyOnClose = true;
	}

	//Override this
	public override void OnGUI()
	{
		base.OnGUI ();
		
		if (GUILayout.Button ("Logs"))
			UI.logWindow.open = true;
		// The first click only creates the attack log window, which opens at once because new
		// overlay windows start open.
		if (GUILayout.Button ("Attack Log"))
			if (UI.logAttackWindow == null)
				UI.logAttackWindow = new LogWindow();
			else
				UI.logAttackWindow.open = true;
	}
}

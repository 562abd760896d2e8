using System;
using System.Reflection;
using UnityEngine;

// A debug window (F5 over an object) showing the public fields of the object, or of the scripts on a GameObject.
[System.Serializable]
public class DebugObjectWindow : OverlayWindow
{
	private object target;

	public DebugObjectWindow(object o)
	{
		destroyOnClose = true;
		target = o;
		title = o.ToString();
	}

	public override void OnGUI()
	{
		base.OnGUI();
		GameObject go = target as GameObject;
		if (go)
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
				ShowFields(mb);
		else
			ShowFields(target);
	}

	private void ShowFields(object o)
	{
		GUILayout.Label(o.GetType().Name);
		foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			GUILayout.Label("  " + f.Name + " = " + f.GetValue(o));
	}
}

/*
 * Logs a warning and pauses the editor each time this component is disabled.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class DebugDisable : MonoBehaviour
{
	public DebugDisable()
	{
	}

	public virtual void OnDisable()
	{
		Debug.LogWarning("Disabled", this);
		Debug.Break();
	}

	public virtual void Main()
	{
	}
}

/*
 * Unity component holding one public flag and an empty overridable Main.
 */
using System;
using UnityEngine;
using Boo.Lang;

[Serializable]
public class CreatureDialog : MonoBehaviour
{
	public bool unused = true;
	
	public virtual void Main() {}
}

using System;
using UnityEngine;

[System.Serializable]
public class TestInput : MonoBehaviour
{
	public Renderer[] buttons;
	public Material buttonOn;
	public Material buttonOff;
	public Renderer[] axes;
	
	//Get lists of game objects. Sort them by name, and hook up the lists of renders.
	public virtual void Start()
	{
		System.Array.Sort(buttons, ByName);
		System.Array.Sort(axes, ByName);
	}
	
	//Compare two renders by the names of their game objects
	public static int ByName(Renderer a, Renderer b)
	{
		return a.gameObject.name.CompareTo(b.gameObject.name);
	}
	
	//Change the light to reflect keypress, and joystick movement
	public virtual void Update()
	{
		//KeyCode's 330 to 349 are buttons, not keys.
		for (KeyCode kc = KeyCode.JoystickButton0; kc <= KeyCode.JoystickButton19; kc++)
		{
			int numberButton = kc - KeyCode.JoystickButton0;
			if (numberButton >= buttons.Length)
				break;
			buttons[numberButton].material = (Input.GetKey(kc)?buttonOn:buttonOff);
		}
		//There are 10 joystick axes
		for (int i = 1; i <= 10; i++)
		{
			//Not enough lights on the yellow box
			if (i > axes.Length)
				return;
			float value = Input.GetAxis("JA"+i);
			axes[i-1].material.color = (value<0?new Color(0.75f*-value+0.25f,0,0,1):(value>0?new Color(0,0.9f*value+0.1f,0,1):Color.white));
			Debug.Log ("JA"+i+" = "+value);
		}
	}
	
	//Nothing to do here. Is there anything to do?
	public virtual void Main()
	{
	}
}

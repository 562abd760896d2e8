/*
 * Defines seventeen serializable UI modes with explicit integer values running from 0 to 16.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public enum UIMode {
	/// <summary>
	/// Because None is 0, any unassigned field of this type defaults to None.
	/// </summary>
	None = 0,
	Message = 1,
	Function = 2,
	ChooseButton = 3,
	Inventory = 4,
	Location = 5,
	Target = 6,
	Direction = 7,
	VisualEffect = 8,
	Ending = 9,
	Object = 10,
	Menus = 11,
	Generating = 12,
	Loading = 13,
	List = 14,
	InformationPanel = 15,
	FadeTo = 16,
}

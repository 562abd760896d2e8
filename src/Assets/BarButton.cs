using System;
using UnityEngine;

[System.Serializable]
public class BarButton
{
	public string text;
	
	private Texture icon;
	[System.NonSerialized]
	public Rect rect;
	
	public int posX;
	public int posY;
	
	public GameObject prefab;
	public float distance;
	public float zOffset;
	public Vector3 rotation;

	public BarButtonUsage mobileUsage;
	public bool mobileSpecialPosition;
	
	//In mobile, show this icon in the place of the CancelConfirm bar. It's its own sub-bar
	public bool subInventory;
	
	public bool leftAlignOnDesktop;
	
	public bool debugModeOnly;
	public bool allowWhenBusy;
	public string playerCommand;
	
	[System.NonSerialized]
	public Item item;
	
	public BarButton()
	{
		text = string.Empty;
		distance = 1;
		zOffset = 1;
		mobileUsage = BarButtonUsage.Always;
	}

	public virtual Texture Icon()
	{
		if (prefab)
			if (!icon || UI.instance.rerenderIcons)
			{
					if (Application.isPlaying)
						icon = Dungeon.RenderPrefabIcon ("GUI-"+prefab.name, prefab, distance, new Vector4(0,0,zOffset), Quaternion.Euler (rotation));
			}
		return icon;
	}

	public virtual void ClearIcon()
	{
		icon = null;
	}

	public virtual bool Shown(ButtonBarType bbt)
	{
		if (!Player.creature)
			return false;
		if (Player.gameOver)
			return UI.mode != UIMode.None && playerCommand == "Cancel";
		if (!(Player.ActionAllowed() || allowWhenBusy))
			return false;
		if (debugModeOnly && !UI.IsAdmin())
			return false;
		if (!UI.mobile)	//In desktop mode, everything is always shown
			return true;
		//if mode != None then show ConfirmCancel, commands, inventoryapply, drop. If mode == None, switch between inversory and Always

		//if ButtonBarType.ConfirmCabcel, only show ConfirmCancel, the rest are hidden
		if (bbt == ButtonBarType.ConfirmCancel)
			return mobileUsage == BarButtonUsage.ConfirmCancel;

		//If the ButtonBarType is not ConfirmCancel, then never show ConfirmCancel
		if (mobileUsage == BarButtonUsage.ConfirmCancel)
			return false;
		
		//These are shown all the time
		if (mobileUsage == BarButtonUsage.Always)
			return true;
		//If not shown all the time, each button must specify when to show. Compact mode trumps this.
		if (bbt == ButtonBarType.Inventory)
			return mobileUsage == BarButtonUsage.InInventory || !UI.compactMode;
		else
			return mobileUsage == BarButtonUsage.OutsideInventory || !UI.compactMode;
	}
}

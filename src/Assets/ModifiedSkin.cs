/*
 * On Awake, copies baseSkin into skin and edits the copy, so the source skin stays as it was.
 * Customize runs on every built-in and custom style: it adjusts font size and button padding, maps
 * text colors and backgrounds through colorChanges and textureChanges, and can make hover look
 * like normal. After that, the per-name lists add fixed amounts to chosen style sizes, borders,
 * overflows and margins, on top of the generic changes. CustomizeColor and CustomizeTexture each
 * return the first matching replacement, or the input unchanged.
 */
using System;
using UnityEngine;

//This class just modifies fonts properties.
[System.Serializable]
public class ModifiedSkin : MonoBehaviour
{
	//This is the base skin without modifications.
	[System.NonSerialized]
	public GUISkin skin;
	/// <summary>
	/// Source skin; only its instantiated copy is edited.
	/// </summary>
	public GUISkin baseSkin;
	//Add this number to all font sizes. The font sizes are much smaller on Mobile apps, but that doesn't look good with bigger displays. 
	public float fontSizeBase;
	/// <summary>
	/// Added to every style that already has an explicit font size.
	/// </summary>
	public float fontSizeChange;
	/// <summary>
	/// Matched as substrings of lowercased style names, so "button" also matches longer names that
	/// contain it.
	/// </summary>
	public string[] buttonStrings = new string[] { "button", "toggle", "slider" };
	//Add this much space on the left an right of the buttons (whose name includes the string buttonString).
	public float extraButtonPadding = 12;
	/// <summary>
	/// Added only to styles whose fixed width is already nonzero, and to fixed height likewise.
	/// </summary>
	public float extraFixedButtonWidth = 16;
	public float extraFixedButtonHeight = 16;
	//Add this width to the styles with the corresponding name
	public NamedStyleModification[] adjustFixedWidth;
	public NamedStyleModification[] adjustFixedHeight;
	public NamedStyleModification[] adjustBorderLeft;
	public NamedStyleModification[] adjustBorderRight;
	public NamedStyleModification[] adjustOverflowLeft;
	public NamedStyleModification[] adjustOverflowTop;
	public NamedStyleModification[] adjustOverflowBottom;
	public NamedStyleModification[] adjustMarginTop;
	public NamedStyleModification[] adjustMarginBottom;
	//Set this to true to make the hover attributes the same as the normal attributes.
	public bool noHover = true;
	// Replace this color
	public ColorModification[] colorChanges;
	// Replace this texture
	public TextureModification[] textureChanges;


	//Make a copy of the skin, but with modified font sizes.
	public virtual void Awake()
	{
		// Customize compares lowercased style names, so the patterns must be lowercase too.
		for (int i = 0; i < buttonStrings.Length; i++)
			buttonStrings[i] = buttonStrings[i].ToLower();
		skin = (GUISkin)GameObject.Instantiate(baseSkin);
		Customize (skin.box);
		Customize (skin.label);
		Customize (skin.textField);
		Customize (skin.textArea);
		Customize (skin.button);
		Customize (skin.toggle);
		Customize (skin.window);
		Customize (skin.horizontalSlider);
		Customize (skin.horizontalSliderThumb);
		Customize (skin.verticalSlider);
		Customize (skin.verticalSliderThumb);
		Customize (skin.horizontalScrollbar);
		Customize (skin.horizontalScrollbarThumb);
		Customize (skin.horizontalScrollbarLeftButton);
		Customize (skin.horizontalScrollbarRightButton);
		Customize (skin.verticalScrollbar);
		Customize (skin.verticalScrollbarThumb);
		Customize (skin.verticalScrollbarUpButton);
		Customize (skin.verticalScrollbarDownButton);
		Customize (skin.scrollView);
		// Custom styles get the same generic treatment as the built-in ones.
		foreach (GUIStyle style in skin.customStyles)
			Customize (style);
		// Styles are looked up by name with GetStyle; each named adjustment adds to whatever
		// Customize already produced.
		foreach (NamedStyleModification sfw in adjustFixedWidth)
			skin.GetStyle(sfw.style).fixedWidth += sfw.adjustment;
		foreach (NamedStyleModification sfh in adjustFixedHeight)
			skin.GetStyle(sfh.style).fixedHeight += sfh.adjustment;
		foreach (NamedStyleModification sbl in adjustBorderLeft)
			skin.GetStyle(sbl.style).border.left = (int)(skin.GetStyle(sbl.style).border.left + sbl.adjustment);
		foreach (NamedStyleModification sbr in adjustBorderRight)
			skin.GetStyle(sbr.style).border.right = (int)(skin.GetStyle(sbr.style).border.right + sbr.adjustment);
		foreach (NamedStyleModification sol in adjustOverflowLeft)
			skin.GetStyle(sol.style).overflow.left = (int)(skin.GetStyle(sol.style).overflow.left + sol.adjustment);
		foreach (NamedStyleModification sot in adjustOverflowTop)
			skin.GetStyle(sot.style).overflow.top = (int)(skin.GetStyle(sot.style).overflow.top + sot.adjustment);
		foreach (NamedStyleModification sob in adjustOverflowBottom)
			skin.GetStyle(sob.style).overflow.bottom = (int)(skin.GetStyle(sob.style).overflow.bottom + sob.adjustment);
		
		foreach (NamedStyleModification smt in adjustMarginTop)
			skin.GetStyle(smt.style).margin.top = (int)(skin.GetStyle(smt.style).margin.top + smt.adjustment);
		foreach (NamedStyleModification smb in adjustMarginBottom)
			skin.GetStyle(smb.style).margin.bottom = (int)(skin.GetStyle(smb.style).margin.bottom + smb.adjustment);


	}
	
	public virtual Color CustomizeColor(Color c)
	{
		// Colors are compared as RGBA vectors; a squared distance under 0.01 counts as a match, so
		// (0.95,0.95,0.95,1) matches white (1,1,1,1) with 0.0075.
		Vector4 c4 = c;
		foreach (ColorModification cc in colorChanges)
		{
			Vector4 cc4 = cc.from;
			if ((c4 - cc4).sqrMagnitude < 0.01f)
				return cc.to;
		}
		return c;
	}
	
	public virtual Texture2D CustomizeTexture(Texture2D c)
	{
		foreach (TextureModification tc in textureChanges)
		{
			// Textures match by reference, and the first matching entry wins.
			if (tc.from == c)
				return tc.to;
		}
		return c;
	}
	
	public virtual void Customize(GUIStyle s)
	{
		// fontSizeBase of 0 or less turns font changes off; a style font size of 0 means the
		// default size, so it is set to the base instead.
		if (fontSizeBase > 0)
		{
			if (s.fontSize == 0)
				s.fontSize = (int)fontSizeBase;
			else
				s.fontSize = (int)(s.fontSize + fontSizeChange);
		}
			
		foreach (string bs in buttonStrings)
		{
			// Only the first matching pattern applies, because of the break, so a name matching
			// several patterns is padded once.
			if (s.name.ToLower().IndexOf(bs) >= 0)
			{
				if (s.fixedWidth > 0)
					s.fixedWidth += extraFixedButtonWidth;
				if (s.fixedHeight > 0)
				{
					// Extra fixed height is split between top and bottom padding: 16 gives 8 each.
					s.fixedHeight += extraFixedButtonHeight;
					s.padding.top = (int)(s.padding.top + extraFixedButtonHeight/2);
					s.padding.bottom = (int)(s.padding.bottom + extraFixedButtonHeight/2);
				}
				else
				{
					// Without a fixed height, extraButtonPadding goes to top and bottom padding:
					// 12 gives 6 each.
					s.padding.top = (int)(s.padding.top + extraButtonPadding/2);
					s.padding.bottom = (int)(s.padding.bottom + extraButtonPadding/2);

				}
				break;
			}
		}
			
		s.normal.textColor = CustomizeColor(s.normal.textColor);
		s.active.textColor = CustomizeColor(s.active.textColor);
		s.onNormal.textColor = CustomizeColor(s.onNormal.textColor);
		s.onActive.textColor = CustomizeColor(s.onActive.textColor);
		// A focused state without its own background takes the hover text color instead.
		s.focused.textColor = CustomizeColor(s.focused.background?s.focused.textColor:s.hover.textColor);
		s.onFocused.textColor = CustomizeColor(s.onFocused.background?s.onFocused.textColor:s.onHover.textColor);
			
		if (!noHover)
		{
			s.hover.textColor = CustomizeColor(s.hover.textColor);
			s.onHover.textColor = CustomizeColor(s.onHover.textColor);
		}
			
		s.normal.background = CustomizeTexture(s.normal.background);
		s.active.background = CustomizeTexture(s.active.background);
		s.onNormal.background = CustomizeTexture(s.onNormal.background);
		s.onActive.background = CustomizeTexture(s.onActive.background);
		// Same fallback as for the text colors: focused states without a background take the hover
		// background.
		s.focused.background = CustomizeTexture(s.focused.background?s.focused.background:s.hover.background);
		s.onFocused.background = CustomizeTexture(s.onFocused.background?s.onFocused.background:s.onHover.background);
		if (!noHover)
		{
			s.hover.background = CustomizeTexture(s.hover.background);
			s.onHover.background = CustomizeTexture(s.onHover.background);
		}
			
		if (noHover)
		{
			// Runs after the normal states are customized, so hover shows the customized values.
			s.hover = s.normal;
			s.onHover = s.onNormal;
		}
	}
	
	//Nothing to do here. Is there anything to do?
	public virtual void Main()
	{
	}
}

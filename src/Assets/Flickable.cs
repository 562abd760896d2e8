/*
 * Wraps a GUILayout scroll view with touch flick scrolling, plus a small manual layout for rows of
 * controls inside it. Content is drawn between Begin and End. On each repaint, End decays the
 * velocity, reads touches inside the view to set a new velocity, and moves the scroll position.
 * Once the view is nearly still, End eases it toward focusArea, which ScrollToBottom and
 * MakeVisible set. The row helpers share layoutX, layoutY and layoutH: BeginHorizontal starts a
 * row, each control advances layoutX by its own width, and EndHorizontal moves down one row.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Flickable
{
	public bool active;
	public Vector2 position;
	public Vector2 velocity;
	/// <summary>
	/// Each repaint scales velocity by 1 - deltaTime/inertia; with 0.5 and a 0.02 s frame, that is
	/// 0.96 per frame.
	/// </summary>
	public float inertia = 0.5f;
	/// <summary>
	/// Fraction of the remaining distance to focusArea covered per second while easing.
	/// </summary>
	public float focusSpeed = 8.0f;
	public bool dragging;
	public Rect focusArea = new Rect(0,0,0,0);

	[System.NonSerialized]
	public static int glowSize = 50;
	[System.NonSerialized]
	public static float glowPersist = 1.0f;

	private float layoutH;
	private float layoutX0;
	private float layoutX;
	private float layoutY;
	private Rect lastRect;
	public Rect area;

	public virtual void Begin()
	{
		Begin (null, new GUILayoutOption[0]);
	}

	public virtual void Begin(GUILayoutOption opt)
	{
		Begin (null, new GUILayoutOption[] { opt });
	}

	public virtual void Begin(GUIStyle style)
	{
		Begin (style, new GUILayoutOption[0]);
	}

	public virtual void Begin(GUIStyle style, GUILayoutOption[] opts)
	{
		Color c = GUI.color;
		if (UI.mobile)
		{
			// On mobile the scroll view is drawn more opaque the faster it moves: speed 5 gives
			// alpha 0.5, and speed 10 or more is fully opaque.
			float alpha = Mathf.Min(1.0f, velocity.magnitude*0.1f);
			GUI.color = new Color (c.r, c.g, c.b, alpha);
		}
		Vector2 newPosition;
		if (style == null)
			newPosition = GUILayout.BeginScrollView (position, opts);
		else
			newPosition = GUILayout.BeginScrollView (position, style, opts);
		// A position change from the view's own scrollbars cancels any focus target and stops
		// inertia on the axis that changed.
		if (newPosition != position)
		{
			focusArea = new Rect(0,0,0,0);
			velocity = new Vector2 (newPosition.x!=position.x?0:velocity.x, newPosition.y!=position.y?0:velocity.y);
		}
		position = newPosition;
		GUI.color = c;
		active = true;
	}

	public virtual void End()
	{
		active = false;
		GUILayout.EndScrollView ();
		if (Event.current.type == EventType.Repaint)
		{
			velocity *= (1-Time.deltaTime/inertia);
			//Kill it if it gets too slow
			if (velocity.sqrMagnitude < 1)
				velocity = Vector2.zero;
			area = GUILayoutUtility.GetLastRect();
			for (int i = 0 ; i < Input.touchCount ; ++i)
			{
				Touch t = Input.GetTouch(i);
				Vector2 p = t.position;
				// Touch positions count y from the bottom of the screen, GUI from the top.
				p.y = Screen.height - p.y;
				Vector2 p2 = GUIUtility.ScreenToGUIPoint(p);
				if (area.Contains(p2))
				{
					switch (t.phase)
					{
					case TouchPhase.Began:
						focusArea = new Rect(0,0,0,0);
						break;
					case TouchPhase.Moved:
						focusArea = new Rect(0,0,0,0);
						if (t.deltaTime > 0)
							velocity = new Vector2(-t.deltaPosition.x, t.deltaPosition.y)/t.deltaTime;
						// A speed above about 8.4 (square root of 70) counts as a drag until the
						// touch ends or is canceled.
						if (velocity.sqrMagnitude > 70)
							dragging = true;
						break;
					case TouchPhase.Ended:
					case TouchPhase.Canceled:
						dragging = false;
						break;
					}
				}
			
			}
			// Converts the screen-space step to GUI units by transforming two points and
			// subtracting, which cancels any GUI translation.
			position += GUIUtility.ScreenToGUIPoint(velocity * Time.deltaTime) - GUIUtility.ScreenToGUIPoint(Vector2.zero);
			if (velocity.sqrMagnitude < 0.1f)
			{
				// A zero-sized focusArea means there is nothing to bring into view.
				if (focusArea.width != 0 || focusArea.height != 0)
				{
					Rect f = focusArea;
					// f becomes the focus rect relative to the visible part of the content.
					f.x -= position.x;
					f.y -= position.y;
					// Eases in proportion to the overhang: 100 px off the left edge, with a 0.02 s
					// frame and focusSpeed 8, moves 16 px this frame.
					if (f.xMin < 0)
						position.x -= -f.xMin * Time.deltaTime * focusSpeed;
					else if (f.xMax > area.width)
						position.x += (f.xMax - area.width) * Time.deltaTime * focusSpeed;
					// Small tolerances stop tiny leftovers from rounding; the target is cleared
					// only once it fits both across and down.
					if (f.yMin < -0.01f)
						position.y -= -f.yMin * Time.deltaTime * focusSpeed;
					else if (f.yMax > area.height + 0.01f)
						position.y += (f.yMax - area.height) * Time.deltaTime * focusSpeed;
					else if (f.xMin >= -0.01f && f.xMax <= area.width+0.01f)
						focusArea = new Rect(0,0,0,0);
				}
				else
					focusArea = new Rect(0,0,0,0);
			}
		}
	}

	public virtual void ScrollToBottom()
	{
		// A 1×1 rect far below any content makes End keep easing the view down.
		focusArea = new Rect(0,99999,1,1);
	}
	public virtual void MakeVisible(Rect area)
	{
		// The rect is in content coordinates; easing starts only after the flick speed drops below
		// the threshold.
		focusArea = area;
	}



	//These are to allow horizontal layout in this
	public virtual void BeginHorizontal(float h)
	{
		layoutH = h;
		// Reserves one row of layout space and places the row's controls by hand inside it,
		// starting 20 px in.
		Rect r = GUILayoutUtility.GetRect (1, layoutH);
		layoutX = r.x;
		layoutX += 20;
		layoutX0 = layoutX;
		layoutY = r.y;
	}

	public virtual void Label(GUIContent c, GUIStyle s)
	{
		Vector2 size = s.CalcSize(c);
		// Each control is as wide as its style measures the content and as tall as the row.
		lastRect = new Rect(layoutX, layoutY, size.x, layoutH);
		GUI.Label(lastRect, c, s);
		layoutX += size.x;
	}
	
	public virtual bool Toggle(bool on, GUIContent c, GUIStyle s)
	{
		Vector2 size = s.CalcSize(c);
		lastRect = new Rect(layoutX, layoutY, size.x, layoutH);
		bool rv = GUI.Toggle (lastRect, on, c, s);
		layoutX += size.x;
		return rv;
	}

	public virtual bool Button(GUIContent c, GUIStyle s)
	{
		Vector2 size = s.CalcSize(c);
		lastRect = new Rect(layoutX, layoutY, size.x, layoutH);
		bool rv = GUI.Button(lastRect, c, s);
		layoutX += size.x;
		return rv;
	}

	public virtual bool RepeatButton(GUIContent c, GUIStyle s)
	{
		Vector2 size = s.CalcSize(c);
		lastRect = new Rect(layoutX, layoutY, size.x, layoutH);
		bool rv = GUI.RepeatButton(lastRect, c, s);
		layoutX += size.x;
		return rv;
	}

	public virtual void ExpandingToLeave(float w)
	{
		// Moves the next control so w pixels are left before the view's right edge: width 300 with
		// w 80 puts it at x 220.
		layoutX = area.width-w;
	}

	public virtual void EndHorizontal()
	{
		lastRect = new Rect(layoutX0, layoutY, layoutX, layoutH);
		// The next row starts right below this one.
		layoutY += layoutH;
	}
	
	public virtual bool CurrentAreaVisible()
	{
		// During the Layout event row positions are not final, so rows report as hidden.
		if (Event.current.type == EventType.Layout)
			return false;
		// A row is visible when it overlaps the band from position.y down one view height.
		if (layoutY + layoutH < position.y)
			return false;
		if (layoutY > position.y + area.height)
			return false;
		return true;
	}
	
	public virtual Rect GetLastRect()
	{
		return lastRect;
	}
}

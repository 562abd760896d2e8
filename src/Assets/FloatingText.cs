/*
 * Floating label that rises and sways from a world position; UpdateRect projects it to GUI
 * coordinates each frame before Draw renders it.
 */
using UnityEngine;

[System.Serializable]
public class FloatingText
{
	public float startTime;
	public Vector3 pos;
	public Rect rect;
	public string text;
	public Color color;
	public float rand;
	
	public FloatingText(Vector3 p, string t, Color c)
	{
		pos = p;
		rect = new Rect(p.x, p.y, 0, 0);
		text = t;
		color = c;
		// A random delay of up to 0.25 s keeps labels created together from moving in step.
		startTime = Time.time + Random.value*0.25f;
		// Noise offset from 1000 to 1200, so each label samples its own stretch of noise.
		rand = 1000 + Random.value * 200;
	}

	public virtual void UpdateRect(Camera c, float hSpeed, float vSpeed, float waveSpeed)
	{
		float age = Time.time - startTime;
		// Sideways sway is simplex noise scaled by hSpeed; the rise is age times vSpeed.
		Vector3 worldPos = pos + new Vector3((float)(hSpeed * SimplexNoise.Noise(pos, (double)(rand + age * waveSpeed))), age * vSpeed, 0);
		Vector3 screenPos = c.WorldToScreenPoint(worldPos);
		screenPos = GUIUtility.ScreenToGUIPoint(screenPos);
		rect.x = screenPos.x;
		// Screen y counts up from the bottom, GUI y down from the top.
		rect.y = UI.screenHeight - screenPos.y;
	}

	public virtual void MoveUpIfNearX(float x)
	{
		if (Mathf.Abs(pos.x - x) < 0.4f)
			pos.y += 0.4f;
	}

	public virtual void Draw(GUIStyle s)
	{
		GUI.color = color;
		// Alpha above 1 is clamped for drawing only; the stored color keeps its value.
		if (color.a > 1)
		{
			Color clamped = GUI.color;
			clamped.a = 1;
			GUI.color = clamped;
		}
		GUI.Label(rect, text, s);
	}
		
}

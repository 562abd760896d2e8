using UnityEngine;

// A drop-down choice in a GUILayout: a button showing the chosen entry, opening the list of entries.
public class Popup
{
	public string[] choices = new string[0];
	public int selected;
	private bool open;

	public virtual int Select()
	{
		if (GUILayout.Button(selected < choices.Length ? choices[selected] : string.Empty))
			open = !open;
		if (open)
			for (int i = 0; i < choices.Length; i++)
				if (GUILayout.Button(choices[i]))
				{
					selected = i;
					open = false;
				}
		return selected;
	}
}

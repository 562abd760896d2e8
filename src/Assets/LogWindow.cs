/*
 * Overlay window keeping the last 500 log lines in a ring buffer, drawn in a flick-scroll view and
 * exportable as escaped text.
 */
using System;
using UnityEngine;

[System.Serializable]
public class LogWindow : OverlayWindow
{
	// Use this for initialization
	public LogWindow()
	{
		sp = new Flickable();
		log = new string[logRingSize];
		title = "Log";
	}
	
	public Flickable sp;

	private int logNext;
	private const int logRingSize = 500;
	private string[] log;

    public virtual void Add(string s)
    {
       log[logNext] = s;
       // Wraps at 500, so each new line overwrites the oldest.
       logNext = (logNext+1)% logRingSize;
    }

	public virtual string TreeString()
	{
		string result = string.Empty;
		for (int i = 0; i < logRingSize; i++)
		{
			// Walks back from the newest entry: with logNext 0, i 0 reads slot 499.
			int index = (logNext-1-i+logRingSize)%logRingSize;
			string log1 = log[index];
			if (!string.IsNullOrEmpty(log1))
				result += "  " + i + " " + TextTree.EscapeString(log1) + "\r\n";
		}
		
		return result;
	}
	    
    public override void Close()
    {
    	base.Close();
    }
    
	//Override this
	public override void OnGUI()
	{
		base.OnGUI ();
		
		sp.Begin ();
	    UI.DrawLogs(log, logNext, logRingSize);
	    sp.End();
	}
	
}

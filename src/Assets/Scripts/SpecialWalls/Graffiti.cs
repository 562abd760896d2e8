/*
 * Wall writing that picks a rumour line when its room is initialised, optionally hints at its
 * truth, and may appear in blood. Rumour lines are loaded once into a shared array. Each usable
 * line starts with a t, f or u tag and a space, and untagged lines are skipped. PlayerEnter
 * announces the writing, and Interact shows it with a hint that depends on WIS.
 */
using UnityEngine;
using System;
using Boo.Lang;
using System.Collections;

[Serializable]
public class Graffiti : SpecialWalls
{
	public GameObject unknownTruthChild;
	public GameObject knownTruthChild;
	public float knownRate = 0.2f;
	public int knownMinDepth = 12;
	private string message;
	private MessageValidity validity;
	[NonSerialized]
	public static string[] lines;
	[NonSerialized]
	private static string[] validityHint = new string[3] { "Seems unlikely.", "Weird.", "Interesting!" };
	[NonSerialized]
	private static string[] validityHintUnwise = new string[3] { "Wow!", "Weird!", "Oooh!" };
	private float hintrnd = 0f;
	public static string GetTrueRumour(RandomStream rnd)
	{
		// Requires at least one line tagged t, since the loop has no other exit.
		if (lines == null) lines = Dungeon.instance.rumours.text.Split( new []{"\r"[0],"\n"[0]}, StringSplitOptions.RemoveEmptyEntries );
		string message;
		while (true)
		{
			string m = rnd.Next<string>(lines);
			if (m.StartsWith("t "))
			{
				message = m.Substring(2);
				break;
			}
			else
				continue;
		}
		return message;
	}
	public override void Init ()
	{
		if (lines == null) lines = Dungeon.instance.rumours.text.Split( new []{"\r"[0],"\n"[0]}, StringSplitOptions.RemoveEmptyEntries );
		while (true)
		{
			this.message = this.room.rnd.Next<string>(Graffiti.lines);
			if (this.message.StartsWith("t "))
				validity = Graffiti.MessageValidity.True;
			else if (this.message.StartsWith("f "))
				validity = Graffiti.MessageValidity.False;
			else if (this.message.StartsWith("u "))
				validity = Graffiti.MessageValidity.Unhelpful;
			else
				continue;
			this.message = this.message.Substring(2);
			break;
		}
		// hintrnd is drawn once, so this wall gives the same hint on every read.
		this.hintrnd = (float)this.room.rnd.NextDouble();
		// Sometimes, truths written in blood
		if (validity == Graffiti.MessageValidity.True && this.room.rnd.NextDouble() < this.knownRate && this.room.depth >= this.knownMinDepth)
			this.unknownTruthChild.SetActive(false);
		else
			this.knownTruthChild.SetActive(false);
	}
	public override void PlayerEnter ()
	{
		if (this.room.IsLit() || Player.creature.stealth.On())
		{
			// Noticing needs sight and a roll above 11 / (8 + WIS): at WIS 14 that threshold is
			// 0.5, and at WIS 3 it is 1.0.
			if (!Player.creature.blindness.On() && 11f / (8 + Player.creature.WIS.Value()) < this.room.rnd.NextSingle())
				if (this.knownTruthChild.activeSelf)
					UI.DoQuickMessage("There is something written on the wall here, in blood!");
				else if (Player.creature.WIS.Value() < 10)
					UI.DoQuickMessage("You can see the writing on the wall.");
				else
					UI.DoQuickMessage("There is something written on the wall here.");
		}
	}
	public override IEnumerator Interact ()
	{
		string hint = string.Empty;
		// Above 10 + hintrnd * 15 WIS the honest hint is shown. Below 5, for hintrnd under 1, the
		// hint is shifted one or two places so it never matches: True (2) with hintrnd 0.7 gives
		// (2 + 1 + 1) % 3 = 1, Weird. Below 10 an exclamation unrelated to truth is shown, and
		// otherwise there is no hint.
		if (Player.creature.WIS.Value() > 10 + this.hintrnd * 15)
			hint = "\n\n" + Graffiti.validityHint[(int)this.validity];
		else if (Player.creature.WIS.Value() < 5)
			hint = "\n\n" + Graffiti.validityHint[((Convert.ToInt32(this.validity) + 1 + Mathf.FloorToInt(this.hintrnd * 2)) % 3)];
		else if (Player.creature.WIS.Value() < 10)
			hint = "\n\n" + Graffiti.validityHintUnwise[Mathf.FloorToInt(this.hintrnd * 100) % 3];
		string title = "Writing on the wall";
		if (this.room.IsLit())
		{
			if (Player.creature.blindness.Off())
				UI.DoMessage(title, "\"" + UI.Sentencify(this.message) + "\"" + hint);
			else
				UI.DoMessage(title, "It's too blurry to read, but there is a message here.");
		}
		else
			UI.DoMessage(title, "It's too dark to read, but there is a message here.");
		return UnityScript.Lang.UnityRuntimeServices.EmptyEnumerator;
	}
	
	[Serializable]
	public enum MessageValidity
	{
		/// <summary>
		/// Order matters, because the values index validityHint.
		/// </summary>
		False,
		Unhelpful,
		True
	}
}

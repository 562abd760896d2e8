/*
 * Hand-placed wall writing with a set message: the player is told of it on entering its trigger
 * and can read it when it is lit and the player is not blind.
 */
using System;
using UnityEngine;
using Boo.Lang;

[Serializable]
public class GraffitiFixed : Interactive
{
	public string preMessage = "There is something written on the wall here.";
	public string message;
	public string subText;
	public Light specificLight;
	
	public override bool RequiresSerialization()
	{
		return false;
	}
	
	public virtual bool IsLit()
	{
		// With no specificLight it always counts as lit; otherwise the light's intensity must
		// exceed 0.1.
		return !this.specificLight || this.specificLight.intensity > 0.1f;
	}
	
	public override void OnTriggerEnter(Collider other)
	{
		Creature c = other.gameObject.GetComponent<Creature>();
		if (c)
		{
			base.OnTriggerEnter(other);
			if (c.IsPlayer())
				UI.DoQuickMessage(this.preMessage);
		}
	}
	
	public override bool Interact(Creature c)
	{
		if (c.IsPlayer())
		{
			string title = "Writing on the wall";
			if (this.IsLit())
			{
				if (Player.creature.blindness.Off())
					UI.DoMessage(title, "\"" + UI.Sentencify(this.message) + "\"\n" + this.subText);
				else
					UI.DoMessage(title, "It's too blurry to read, but there is a message here.");
			}
			else
				UI.DoMessage(title, "It's too dark to read, but there is a message here.");
			// Returns true only for the player, marking the interaction as handled.
			return true;
		}
		else
			return false;
	}
}

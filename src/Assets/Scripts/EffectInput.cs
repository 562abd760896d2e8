/*
 * Carries the context of one effect: who triggers it, an optional hotspot name, a target creature,
 * item or location, and optional amounts. Each constructor fills a different subset of fields, and
 * any field it does not set keeps its default. The Activate methods hand this object to every
 * component on an effects GameObject through Unity's SendMessage("ActivateEffect"), so receivers
 * read whichever fields suit them.
 */
using Boo.Lang;
using System;
using UnityEngine;

[System.Serializable]
public class EffectInput {
	
	public Creature activator;
	
	public string activatorHotSpot;
	
	public Creature target;
	
	public Item item;
	
	public Item targetItem;
	
	public ItemType itemType;
	
	public Vector3 targetLocation;
	
	public int[] amounts;
	
	/// <summary>
	/// Uses i.type directly, so i must not be null here.
	/// </summary>
	public EffectInput(Creature t, Item i) {
		activator = t;
		activatorHotSpot = string.Empty;
		target = t;
		item = i;
		itemType = i.type;
	}
	
	/// <summary>
	/// With no item, itemType is null, so receivers must cope with a missing type.
	/// </summary>
	public EffectInput(Creature t) {
		activator = t;
		activatorHotSpot = string.Empty;
		target = t;
		item = null;
		itemType = null;
	}
	
	public EffectInput(Creature a, string hs, ItemType t) {
		activator = a;
		activatorHotSpot = hs;
		target = a;
		item = null;
		itemType = t;
	}
	
	public EffectInput(Creature a, string hs, Creature t, Item i) {
		activator = a;
		activatorHotSpot = hs;
		target = t;
		item = i;
		itemType = i.type;
	}
	
	public EffectInput(Creature a, string hs, Creature t) {
		activator = a;
		activatorHotSpot = hs;
		target = t;
		item = null;
		itemType = null;
	}
	
	/// <summary>
	/// No target creature is set, and the item may be null because the bool check guards reading
	/// i.type.
	/// </summary>
	public EffectInput(Creature a, Item i, Vector3 loc) {
		activator = a;
		activatorHotSpot = string.Empty;
		target = null;
		item = i;
		itemType = ((bool)i ? i.type : null);
		targetLocation = loc;
	}
	
	public EffectInput(Creature a, Item i, Item ti) {
		activator = a;
		activatorHotSpot = string.Empty;
		target = null;
		item = i;
		itemType = ((bool)i ? i.type : null);
		targetItem = ti;
	}
	
	public EffectInput(Creature a, string hs, ItemType it, Vector3 loc) {
		activator = a;
		activatorHotSpot = hs;
		target = null;
		item = null;
		itemType = it;
		targetLocation = loc;
	}
	
	public EffectInput(Creature a, string hs, ItemType it, Creature t) {
		activator = a;
		activatorHotSpot = hs;
		target = t;
		item = null;
		itemType = it;
	}
	
	public EffectInput(Creature a, string hs, Item i, Vector3 loc) {
		activator = a;
		activatorHotSpot = hs;
		target = null;
		item = i;
		itemType = ((bool)i ? i.type : null);
		targetLocation = loc;
	}
	
	/// <summary>
	/// The amounts array is stored by reference, and i must be non-null.
	/// </summary>
	public EffectInput(Creature t, Item i, int[] a) {
		activator = t;
		activatorHotSpot = string.Empty;
		target = t;
		item = i;
		itemType = i.type;
		amounts = a;
	}
	
	/// <summary>
	/// An inactive effects object only gets an error log; the message is still sent.
	/// </summary>
	public virtual void Activate(GameObject effects) {
		if (!(effects.activeSelf)) {
			Debug.LogError("Use ActivateOnce");
		}
		Do("ActivateEffect", effects, SendMessageOptions.RequireReceiver);
	}
	
	/// <summary>
	/// Sends the message to a fresh copy and then destroys it, so the template itself is never
	/// used.
	/// </summary>
	public virtual void ActivateOnce(GameObject effects) {
		GameObject newFX = UnityEngine.Object.Instantiate(effects) as GameObject;
		Do("ActivateEffect", newFX, SendMessageOptions.RequireReceiver);
		UnityEngine.Object.Destroy(newFX);
	}
	
	/// <summary>
	/// RequireReceiver makes Unity log an error when no component handles op.
	/// </summary>
	public virtual void Do(string op, GameObject effects, SendMessageOptions opt) {
		effects.SendMessage(op, this, opt);
	}
}

/*
 * Applies a door effect. At a target location it breaks, unlocks, opens, closes or locks the doors
 * inside a small sphere, as the flags allow. On a targeted container it locks or unlocks it.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class DoorInteraction : MonoBehaviour
{
	public bool unlock;
	
	public bool @lock;
	
	public bool open;
	
	public bool close;
	
	public bool force;
	
	public bool chestsToo;
	
	/// <summary>
	/// With these defaults a plain instance opens doors and breaks locked ones.
	/// </summary>
	public DoorInteraction()
	{
		open = true;
		force = true;
	}

	public virtual void ActivateEffect(EffectInput input)
	{
		// Wall-layer colliders within 0.5 units that are not tagged "Door" are skipped. Breaking
		// or unlocking a locked door ends the whole loop.
		Collider[] array = Physics.OverlapSphere(input.targetLocation, 0.5f, Layers.AllWalls);
		Vector3 vector = (!input.activator) ? input.item.transform.position : input.activator.transform.position;
		foreach (Collider collider in array)
		{
			if (!(collider.tag == "Door"))
			{
				continue;
			}
			Door door = Util.GetComponentInParent(collider, typeof(Door)) as Door;
			if (door.locked)
			{
				if (force)
				{
					door.SetBroken(true, vector);
					UI.DoQuickMessage("The door busts open.");
					break;
				}
				if (unlock)
				{
					door.SetLocked(false);
					if (open)
					{
						door.SetOpen(true, vector);
						UI.DoQuickMessage("The door unlocks and opens.");
					}
					else
					{
						UI.DoQuickMessage("The door unlocks.");
					}
					break;
				}
			}
			// A locked door with neither force nor unlock set falls through here and is left
			// unchanged, since every later step needs it unlocked.
			if (door.isOpen)
			{
				if (close)
				{
					door.SetOpen(false, vector);
					UI.DoQuickMessage("The door closes.");
				}
			}
			else if (open && !door.locked)
			{
				door.SetOpen(true, vector);
				UI.DoQuickMessage((!force) ? "The door opens." : "The door bursts open.");
			}
			// This runs after closing, so with both close and lock set an open door is closed and
			// locked in one pass.
			if (!door.isOpen && !door.locked && @lock)
			{
				door.SetLocked(true);
				UI.DoQuickMessage("The door locks.");
			}
		}
	}

	public virtual void ActivateEffectOnItem(EffectInput input)
	{
		Container container = input.targetItem as Container;
		if ((bool)container)
		{
			// Unlock is tried first, so with both flags set a locked container is only unlocked.
			if (unlock && container.locked)
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(container.LabelThe(), " unlocks."));
				container.SetLocked(false);
			}
			else if (@lock && !container.locked && container.lockable)
			{
				UI.DoQuickMessage(RuntimeServices.op_Addition(container.LabelThe(), " locks."));
				container.SetLocked(true);
			}
		}
	}

	public virtual void Main()
	{
	}
}

/*
 * Animates a flail. While its owner moves with the flail equipped, the local rotations of the hand
 * slot and its three ancestors are recorded once and then pulled back toward those recordings each
 * LateUpdate. During an attack, FixedUpdate pushes the head rigidbody away from the owner and
 * toward the handle's height.
 */
using System;
using UnityEngine;

[Serializable]
public class SpikedFlailPhysics : MonoBehaviour
{
    public Rigidbody head;
    public Transform handle;
    public float force;
    Item item;
    /// <summary>
    /// Set after the first capture; later frames only blend toward the stored rotations.
    /// </summary>
    bool wasEquipped = false;
    /// <summary>
    /// Holds the hand slot's rotation followed by those of its parent, grandparent and
    /// great-grandparent.
    /// </summary>
    Quaternion[] origQ;

    public SpikedFlailPhysics()
    {
        force = 1;
        origQ = new Quaternion[4];
    }

    void Awake()
    {
        item = GetComponent<Item>();
    }

    void LateUpdate()
    {
        if (item.equipped && item.owner.IsMoving())
        {
            int eqx = item.owner.FindEquipmentIndex(item);
            var hand = item.owner.equipmentSlotTransform[eqx];
            if (!wasEquipped)
            {
                origQ[0] = hand.localRotation;
                origQ[1] = hand.parent.localRotation;
                origQ[2] = hand.parent.parent.localRotation;
                origQ[3] = hand.parent.parent.parent.localRotation;
                wasEquipped = true;
            }
            else
            {
                // Weights fall from .9 at the hand to .6 three levels up, so the hand is held
                // nearly at its stored pose while the outer joints keep more of their animated
                // rotation.
                hand.localRotation = Quaternion.Slerp(hand.localRotation, origQ[0], .9f);
                hand.parent.localRotation = Quaternion.Slerp(hand.parent.localRotation, origQ[1], .8f);
                hand.parent.parent.localRotation = Quaternion.Slerp(hand.parent.parent.localRotation, origQ[2], .7f);
                hand.parent.parent.parent.localRotation = Quaternion.Slerp(hand.parent.parent.parent.localRotation, origQ[3], .6f);
            }
        }
    }

    void FixedUpdate()
    {
        if (item.owner && item.owner.IsAttackingWith(item, .3f))
        {
            // The horizontal part points from the owner to the head. The vertical part is replaced
            // by the handle's height minus the head's, which swings the head outward and toward
            // handle level.
            var d = head.position - item.owner.transform.position;
            d.y = handle.position.y - head.position.y;
            head.AddForce(d.normalized * force);
        }
    }

    public virtual void Main()
    {
    }
}

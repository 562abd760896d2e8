/*
 * Ammunition that can be fired only when the owner's first equipped weapon is a launcher for it.
 * Both firing and throwing from a launcher go through Player.DoFireLauncher, and FireAt places the
 * projectile at the launcher before calling HaveEffect. The stack's look is a set of child objects
 * named by size, and Update polls count to switch them when the stack changes.
 */
using System;
using UnityEngine;

[Serializable]
public class Projectile : Weapon
{
    /// <summary>
    /// The count last drawn. Update compares against it so that UpdateVisual runs only when count
    /// changes.
    /// </summary>
    int cn;

    public Projectile()
    {
        cn = -1;
    }

    public override string[] GetValidInventoryActions(bool userActionsOnly = false)
    {
        bool validFire;
        Item launcher;
        launcher = owner.FirstEquipped(ItemCategory.Weapon);
        validFire = false;
        if (launcher)
        {
            if (launcher.IsLauncherFor(this))
                validFire = true;
        }

        // The base action list is replaced, not extended, so only these actions plus "Fire" are
        // offered.
        string[] validActions = {
            "Knowledge",
            "Drop",
            !equipped ? "Equip" : "Unequip"
        };
        if (validFire)
            validActions = (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), validActions, new[] { "Fire" });

        return validActions;
    }

    public virtual bool FireAt(Vector3 targetLocation)
    {
        Weapon launcher = owner.FirstEquipped(ItemCategory.Weapon) as Weapon;
        if (launcher && launcher.IsLauncherFor(this))
        {
            transform.position = launcher.transform.position;
            HaveEffect(targetLocation);
            return false;
        }

        return false;
    }

    public override bool DoAction(string action, bool giveNegativeFeedback = false)
    {
        if (action == "Fire" || action == "Throw")
        {
            Weapon launcher = owner.FirstEquipped(ItemCategory.Weapon) as Weapon;
            if (launcher && launcher.IsLauncherFor(this))
            {
                Player.DoFireLauncher(launcher, this, false);
                return true;
            }

            // Without a launcher, "Fire" fails, but "Throw" falls through to the base throw.
            if (action == "Fire")
                return false;
        }

        return base.DoAction(action, giveNegativeFeedback);
    }

    public override void SetActive(bool on)
    {
        base.SetActive(on);
        if (on)
            UpdateVisual();
    }

    public override void Start()
    {
        base.Start();
        UpdateVisual();
    }

    public virtual void Update()
    {
        if (count != cn)
        {
            cn = count;
            UpdateVisual();
        }
    }

    public virtual void UpdateVisual()
    {
        // Counts map to the child named for their bucket: 1 shows "1", 2–3 show "3", 4–7 show "5",
        // 8–29 show "10" and 30 or more show "30". Below 1, no child matches, so all are hidden.
        int c = count;
        var cstr = "0";
        if (c < 1)
            cstr = string.Empty;
        else if (c == 1)
            cstr = "1";
        else if (c <= 3)
            cstr = "3";
        else if (c < 8)
            cstr = "5";
        else if (c < 30)
            cstr = "10";
        else
            cstr = "30";
        // Every direct child is switched, so at most the matching one stays visible.
        foreach (Transform tt in transform)
        {
            if (tt.name == cstr)
                tt.gameObject.SetActive(true);
            else
                tt.gameObject.SetActive(false);
        }
    }
}

/*
 * Models a staff weapon that stores one imbued spell and builds up mana toward casting it,
 * optionally with a bound gem (compoundedItem) mounted at gemPosition. TimePasses adds mana
 * according to the charging style, and kills made with the staff's own attack can add mana too.
 * Every gain goes through AddMana, which caps the total and switches the charge particles on or
 * off. Charges turns stored mana into whole casts, and that count drives the label, the offered
 * inventory actions and the Cast action. The spell and mana are saved and restored after the base
 * weapon data.
 */
using System;
using UnityEngine;

[Serializable]
public class Staff : Weapon
{
    [NonSerialized]
    public static Color neutralColor = new Color(.5f, .5f, .5f, .75f);
    /// <summary>
    /// Spells whose skillRequired matches this school charge by the chargeBy rule; any other spell
    /// charges at half the base amount whatever the style.
    /// </summary>
    public Skill magicSchool;
    public Transform gemPosition;
    public ParticleSystem chargeParticles;
    [NonSerialized]
    public ItemType imbuedSpell;
    [NonSerialized]
    public float mana;
    /// <summary>
    /// Per-time multiplier in TimePasses, defaulting to .025 from the constructor.
    /// </summary>
    public float manaRate;
    public StaffChargeStyle chargeBy;

    [Serializable]
    public enum StaffChargeStyle
    {
        Time,
        FullHealth,
        BeingInDark,
        BeingInLight,
        Killing
    }

    public Staff()
    {
        manaRate = .025f;
        chargeBy = StaffChargeStyle.Time;
    }

    public override Vector3 IconCenter()
    {
        return new Vector3(1, 0, 1.6f);
    }

    public override Texture Icon()
    {
        Texture staffic;
        if (compoundedItem)
        {
            // When emission is on but the staff object is inactive, the gem is re-mounted first so
            // the specific icon is built with it in its socket.
            if (chargeParticles.enableEmission && !gameObject.activeSelf)
                FixCompoundedGem();
            staffic = SpecificIcon();
        }
        else
            staffic = base.Icon();
        return staffic;
    }

    public override void SerializeTo(TextTree t, int n, bool equip)
    {
        base.SerializeTo(t, n, equip);
        t.Add("imbuedSpell", imbuedSpell);
        t.Add("mana", mana);
    }

    public override void Deserialize(TextTree t)
    {
        base.Deserialize(t);
        imbuedSpell = t.GetItemType("imbuedSpell");
        mana = t.GetFloat("mana");
    }

    public override void Start()
    {
        chargeParticles.enableEmission = false;
        chargeParticles.startColor = neutralColor;
        // Mounts a gem that was already bound when the staff starts, for example one restored by
        // Deserialize.
        FixCompoundedGem();
    }

    public virtual void FixCompoundedGem()
    {
        if (compoundedItem)
        {
            // The gem follows the staff's active state, stops acting on its own, ignores physics
            // and sits at the socket with an identity local transform.
            compoundedItem.SetActive(gameObject.activeSelf);
            compoundedItem.enabled = false;
            compoundedItem.rigidbody.isKinematic = true;
            compoundedItem.transform.parent = gemPosition;
            compoundedItem.transform.localPosition = Vector3.zero;
            compoundedItem.transform.localRotation = Quaternion.identity;
            compoundedItem.transform.localScale = Vector3.one;
            int i = 0;
            // The true argument includes inactive children, so every collider on the gem is
            // removed and the mounted gem never collides.
            var coliders = compoundedItem.GetComponentsInChildren<Collider>(true);
            for (int j = coliders.Length; i < j; i++)
                Destroy(coliders[i]);
            // The charge particles take the colour of the gem's first renderer, so the gem needs
            // at least one renderer.
            chargeParticles.startColor = compoundedItem.GetComponentsInChildren<Renderer>(true)[0].sharedMaterial.color;
            // Drops the cached icon so the next Icon call rebuilds it with the gem in place.
            ClearSpecificIcon();
        }
    }

    public override string CompoundLabel(string lab)
    {
        return lab;
    }

    public virtual int Charges()
    {
        // Example: mana 7 with a spell costing 3 gives floor(2.33) = 2 charges; with no spell the
        // result is 0.
        return imbuedSpell != null ? (int)Mathf.Floor(mana / imbuedSpell.ManaRequired()) : 0;
    }

    public override string SecondLineDetails()
    {
        string detailedLabel;
        if (compoundedItem)
        {
            if (imbuedSpell != null)
            {
                int c;
                c = Charges();
                string str = null;
                if (c == 0)
                    str = !equipped ? global::Boo.Lang.Runtime.RuntimeServices.op_Addition("uncharged ", compoundedItem.LabelX()) : global::Boo.Lang.Runtime.RuntimeServices.op_Addition("charging ", compoundedItem.LabelThe());
                else if (c == 1)
                    str = global::Boo.Lang.Runtime.RuntimeServices.op_Addition("charged with ", imbuedSpell.identifiedName);
                else
                    str = global::Boo.Lang.Runtime.RuntimeServices.op_Addition(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(c, " charges of "), imbuedSpell.identifiedName);
                detailedLabel = str;
            }
            else
                detailedLabel = global::Boo.Lang.Runtime.RuntimeServices.op_Addition("with a bound ", compoundedItem.LabelX());
        }
        else if (imbuedSpell != null)
        {
            if (Charges() > 0)
                detailedLabel = global::Boo.Lang.Runtime.RuntimeServices.op_Addition("charged with ", imbuedSpell.identifiedName);
            else
                detailedLabel = global::Boo.Lang.Runtime.RuntimeServices.op_Addition(!equipped ? "uncharged " : "charging ", imbuedSpell.identifiedName);
        }
        else
            detailedLabel = string.Empty;
        return detailedLabel;
    }

    public override string[] GetValidInventoryActions(bool userActionsOnly = false)
    {
        var validActions = base.GetValidInventoryActions(userActionsOnly);
        // Cast is offered only while equipped and holding at least one spell's worth of mana,
        // which is the same condition as Charges() >= 1.
        if (equipped && imbuedSpell != null && !(imbuedSpell.ManaRequired() > mana))
            validActions = (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), validActions, new[] { "Cast" });
        // With a gem, Store Spell appears only while the staff holds no spell, and Change Gem
        // always appears; without a gem, Store Spell always appears and Bind Gem needs a socket.
        if (compoundedItem)
        {
            if (imbuedSpell == null)
                validActions = (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), validActions, new[] { "Store Spell" });
            validActions = (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), validActions, new[] { "Change Gem" });
        }
        else
        {
            validActions = (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), validActions, new[] { "Store Spell" });
            if (gemPosition)
                validActions = (string[])global::Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(string), validActions, new[] { "Bind Gem" });
        }
        return validActions;
    }

    public override bool DoAction(string action, bool giveNegativeFeedback = false)
    {
        if (action == "Cast")
        {
            if (Charges() < 1)
                UI.DoQuickMessage(global::Boo.Lang.Runtime.RuntimeServices.op_Addition(LabelThe(), " has not charged itself yet. Keep holding it."));
            else if (compoundedItem && compoundedItem.type.maxRecharges == 0)
            {
                compoundedItem.Explode(this, true);
                owner.LoseHP(5, "exploding glass");
                chargeParticles.startColor = neutralColor;
            }
            else
            {
                Player.DoCastSpell(imbuedSpell, this);
                // Re-applies the cap and refreshes the particle flag after the cast.
                AddMana(0);
            }

            return false;
        }

        if (action == "Store Spell")
            Player.DoImbueSpell(this);
        else if (action == "Change Gem")
            Player.DoSmashGem(this);
        else if (action == "Bind Gem")
            Player.DoBindGem(this);
        else
            return base.DoAction(action, giveNegativeFeedback);
        return false;
    }

    public override void Killed(Creature c, Attack attack)
    {
        // Example: xpLevel 4 and net enchantment 2 give 3 + .15 = 3.15 mana per qualifying kill.
        if (chargeBy == StaffChargeStyle.Killing && imbuedSpell != null && imbuedSpell.skillRequired == magicSchool && Equals(attack, type.weaponAttack))
            AddMana(owner.xpLevel * .75f + NetEnchantment() * .075f);
    }

    public override void TimePasses(float t)
    {
        if (!(t <= 0) && equipped && imbuedSpell != null)
        {
            // Example: t = 1, manaRate .025, xpLevel 4, enchantment 2 gives .025 × 5 = .125 base
            // mana.
            float m = t * manaRate * (owner.xpLevel + NetEnchantment() * .5f);
            if (imbuedSpell.skillRequired != magicSchool)
                AddMana(m * .5f);
            else
            {
                switch (chargeBy)
                {
                    case StaffChargeStyle.Time:
                        AddMana(m);
                        break;
                    case StaffChargeStyle.FullHealth:
                        // Full health gains five times the base; below full it gains nothing.
                        if (owner.hp >= owner.hpMax)
                            AddMana(m * 5);
                        break;
                    case StaffChargeStyle.BeingInLight:
                        // A room with its own light doubles the base; a room that is lit but lacks
                        // its own light halves it.
                        if (owner.currentRoom.HasLight())
                            AddMana(m * 2);
                        else if (owner.currentRoom.IsLit())
                            AddMana(m * .5f);
                        break;
                    case StaffChargeStyle.BeingInDark:
                        // An unlit room gives five times the base; a lit room with its own light
                        // gives half; a lit room without one gives nothing.
                        if (!owner.currentRoom.IsLit())
                            AddMana(m * 5);
                        else if (owner.currentRoom.HasLight())
                            AddMana(m * .5f);
                        break;
                }
            }
        }
    }

    public virtual void AddMana(float m)
    {
        mana += m;
        // The cap is 1 cast without a gem, 10 casts for a gem with maxRecharges 0, and otherwise
        // maxRecharges casts. Example: maxRecharges 3 and a cost of 4 cap mana at 12. imbuedSpell
        // must be set here.
        float max = (!compoundedItem ? 1 : compoundedItem.type.maxRecharges == 0 ? 10 : compoundedItem.type.maxRecharges) * imbuedSpell.ManaRequired();
        if (mana > max)
            mana = max;
        // Particles emit exactly while at least one charge is stored.
        chargeParticles.enableEmission = Charges() > 0;
    }
}

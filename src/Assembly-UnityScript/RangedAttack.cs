/*
 * Resolves a thrown or launched item attack. ShouldCast defers to an EffectFunctions component on
 * the weapon attack's effect when there is one. ActivateEffect traces hits toward the target,
 * attacks the first living creature it finds and drops the item near the end point. Range gives
 * its reach from a launcher, or from weight and strength. Range reads item.owner, so
 * ActivateEffect calls it before the item leaves inventories. Both methods choose the launcher the
 * same way: the first equipped weapon, kept only if it launches this item.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class RangedAttack : DirectionalAttack
{
    [Serializable]
    public enum HitTargettingType
    {
        Range,
        AreaOfEffect
    }

    [Serializable]
    public enum HitLocationEffect
    {
        None,
        Bounces,
        BouncesAndFinal,
        BouncesElseFinal
    }

    public RangedAttack.HitTargettingType targettingType;

    public float rangeByWeight = 0.0f;

    public float rangeDropPerCreatureHit = 2.0f;

    public float rangeDropPerItemHit = 0.5f;

    public float rangeDropPerDecorationHit = 0.1f;

    public float rangeDropPerWallBounce = 1.0f;

    public bool bounceOffDoors = true;

    public float areaOfEffectRadius = 2.0f;

    public string targetHotSpot;

    public bool affectCreatures = true;

    public bool affectItems = true;

    public bool affectDecorations = true;

    public RangedAttack.HitLocationEffect affectLocations = RangedAttack.HitLocationEffect.None;

    public bool maxOncePerCreature;

    public bool maxOncePerItem;

    public GameObject visualEffect;

    public bool alwaysIdenfify;

    /// <summary>
    /// Static, so every RangedAttack shares this cap; Range applies it only on the weight-based
    /// path.
    /// </summary>
    [NonSerialized]
    public static float maxRange = 40f;

    public override bool ShouldCast(EffectInput input)
    {
        bool result;
        // With no item type, or no effect object on its weapon attack, the base decision stands;
        // an effect without EffectFunctions also falls back to it.
        if (input.itemType == null || !(bool)input.itemType.weaponAttack.effect)
        {
            result = base.ShouldCast(input);
        }
        else
        {
            EffectFunctions component = input.itemType.weaponAttack.effect.GetComponent<EffectFunctions>();
            result = (bool)component ? component.ShouldCast(input) : base.ShouldCast(input);
        }
        return result;
    }

    // The item (an arrow fired from its launcher, or a thrown weapon or potion) flies from the activator towards the target
    // location, as far as its range: the first creature on the way takes its attack (with the launcher's), or it stops at
    // the end of the way; from there it falls and lies where it lands.
    public virtual IEnumerator ActivateEffect(EffectInput input)
    {
        Item item = input.item;
        Creature activator = input.activator;
        // Computed while the item still has its owner, because Range dereferences item.owner.
        float range = Range(item);
        Vector3 from = activator.HotSpot(input.activatorHotSpot);
        Vector3 dir = (input.targetLocation - from).normalized;
        Weapon launcher = activator.FirstEquipped(ItemCategory.Weapon) as Weapon;
        // A weapon that is not a launcher for this item is ignored, so the item counts as thrown
        // by hand and no launcher is passed to BeAttacked.
        if ((bool)launcher && !launcher.IsLauncherFor(item))
        {
            launcher = null;
        }
        Equipment.Hit[] hits = Equipment.GetHitsTowards(activator, from, input.targetLocation, true, range, false);
        // With no hits the end point is full range along the aim direction.
        Vector3 end = hits.Length > 0 ? hits[hits.Length - 1].point : from + dir * range;
        foreach (Equipment.Hit hit in hits)
        {
            // Only the first living creature in the hit array is attacked; dead ones and
            // non-creature hits are skipped.
            if (affectCreatures && (bool)hit.creature && hit.creature.IsAlive())
            {
                hit.creature.BeAttacked(input.itemType.weaponAttack, activator, item, launcher);
                end = hit.point;
                break;
            }
        }
        if ((bool)item.owner)
        {
            item.RemoveFromInventories();
        }
        // Keeps the drop height between 0.1 and 1.7 whatever the hit height.
        end.z = Mathf.Clamp(end.z, 0.1f, 1.7f);
        // Steps back 0.3 along the flight direction so the item lands short of the hit point.
        item.DropInPosition(end - dir * 0.3f, Quaternion.identity, dir);
        activator.UseTime(input.itemType.weaponAttack.duration);
        // Waits one frame after the drop and time cost before the potion check.
        yield return null;
        if (item.type.category == ItemCategory.Potion) // a potion breaks where it falls, with its area effect (as EffectMoveAlongPath's)
        {
            item.blameOwner = activator;
            yield return StartCoroutine(item.MonitorThrow(true));
        }
    }

    public virtual float Range(Item item)
    {
        Weapon weapon = item.owner.FirstEquipped(ItemCategory.Weapon) as Weapon;
        if ((bool)weapon && !weapon.IsLauncherFor(item))
        {
            weapon = null;
        }
        float num = item.type.weaponAttack.range;
        if ((bool)weapon)
        {
            // With a launcher, range is the item's range times the launcher's range squared, e.g.
            // 2 × 3 × 3 = 18.
            num *= (float)weapon.type.weaponAttack.range * (float)weapon.type.weaponAttack.range;
        }
        else if (this.rangeByWeight != 0f && item.type.category != ItemCategory.Wand)
        {
            // Without a launcher, a nonzero rangeByWeight (ignored for wands) sets the range: e.g.
            // 10 / (10 + weight 10) × (10 + STR 20) = 15, capped at maxRange 40. Otherwise the
            // item's own range is used.
            num = this.rangeByWeight / (float)(10 + item.type.weight) * (float)(10 + item.owner.STR.Value());
            if (!(num <= RangedAttack.maxRange))
            {
                num = RangedAttack.maxRange;
            }
        }
        return num;
    }
}

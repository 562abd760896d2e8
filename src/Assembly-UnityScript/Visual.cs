/*
 * Spawns a visual effect prefab for an effect activation and places it according to placement. At
 * the target, it follows the target creature's hot spot. At the attacker, it faces the target and
 * follows the activator. From attacker to target, it stays put, its particle emitters are rescaled
 * for the distance, and any line renderer is drawn between the two points. Item-based effects may
 * scale it uniformly by the activator's spell power.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class Visual : MonoBehaviour
{
    public GameObject visualEffect;

    public VisualEffectLocation placement;

    public string targetHotSpot;

    public virtual void ActivateEffect(EffectInput input)
    {
        Vector3 position = default(Vector3);
        Quaternion identity = default(Quaternion);
        Vector3 forward = default(Vector3);
        if (this.placement == VisualEffectLocation.AtTargetUnrotated)
        {
            // Without a target creature, the raw target location is used. For any placement not
            // handled here, position and rotation keep their default values.
            position = ((!input.target) ? input.targetLocation : input.target.HotSpot(this.targetHotSpot));
            identity = Quaternion.identity;
        }
        else if (this.placement == VisualEffectLocation.AtAttackerTowardsTarget || this.placement == VisualEffectLocation.FromAttackerToTarget)
        {
            position = input.activator.HotSpot(input.activatorHotSpot);
            forward = ((!input.target) ? input.targetLocation : input.target.HotSpot(this.targetHotSpot)) - position;
            identity = Quaternion.LookRotation(forward);
        }
        GameObject obj = (GameObject)UnityEngine.Object.Instantiate(this.visualEffect, position, identity);
        if (input.itemType != null)
        {
            float spellPower = input.activator.SkillSpellPower(input.itemType);
            // A power of exactly 1 leaves the prefab's own scale untouched.
            if (spellPower != 1f)
            {
                obj.transform.localScale = new Vector3(spellPower, spellPower, spellPower);
            }
        }
        if (this.placement == VisualEffectLocation.AtTargetUnrotated && (bool)input.target)
        {
            StartCoroutine(TrackCreature(input.target, obj, this.targetHotSpot));
        }
        else if (this.placement == VisualEffectLocation.AtAttackerTowardsTarget)
        {
            StartCoroutine(TrackCreature(input.activator, obj, input.activatorHotSpot));
        }
        else if (this.placement == VisualEffectLocation.FromAttackerToTarget)
        {
            float magnitude = forward.magnitude;
            Component[] componentsInChildren = obj.GetComponentsInChildren(typeof(ParticleEmitter));
            int i = 0;
            Component[] array = componentsInChildren;
            for (int length = array.Length; i < length; i++)
            {
                float num2 = 5f;
                float num3 = 2.5f;
                ParticleEmitter particleEmitter = array[i] as ParticleEmitter;
                // Distances under 2 are treated as 2. At a distance of 10 the square root is about
                // 3.16, so energies scale by 3.16/2.5, about 1.26, and velocities by 3.16/2, about
                // 1.58. Their product is the distance divided by 5, so travel length grows in
                // proportion to distance.
                float sqrtDistance = Mathf.Sqrt(Mathf.Max(2f, magnitude));
                particleEmitter.minEnergy *= sqrtDistance / num3;
                particleEmitter.maxEnergy *= sqrtDistance / num3;
                particleEmitter.localVelocity *= sqrtDistance / (num2 / num3);
                particleEmitter.rndVelocity *= sqrtDistance / (num2 / num3);
            }
            LineRenderer lineRenderer = obj.GetComponentInChildren(typeof(LineRenderer)) as LineRenderer;
            if ((bool)lineRenderer)
            {
                UpdateLineRenderer(lineRenderer, new Vector3[2]
                {
                    position,
                    position + forward
                });
            }
        }
    }

    public virtual IEnumerator TrackCreature(Creature target, GameObject go, string hs)
    {
        // Runs once per frame until either the effect object or the creature is destroyed, as
        // judged by Unity's overloaded null comparison.
        while (go != null && target != null)
        {
            go.transform.position = target.HotSpot(hs);
            yield return (object)null;
        }
    }

    public virtual void UpdateLineRenderer(LineRenderer lr, Vector3[] points)
    {
        // World space is needed because the points are absolute positions, not offsets from the
        // effect object.
        lr.useWorldSpace = true;
        lr.SetVertexCount(points.Length);
        for (int i = 0; i < points.Length; i++)
        {
            lr.SetPosition(i, points[i]);
        }
    }
}

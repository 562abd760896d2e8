/*
 * Dragon behaviour: the dragon sleeps from creation and plays a slow sleep clip or a noise-timed
 * idle, chosen by its sleep flag. While awake, it bends a chain of neck bones toward the player
 * after animation has been applied. The chain starts at the head's parent and climbs ikCount
 * ancestors. Per-bone offsets persist in ikQuat and are layered onto each frame's animated pose.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[System.Serializable]
public class DragonAI : MonsterAI 
{
	public float wakeRange;

	public int ikCount;

	public Transform head;

	public float ikRate;

	public float ikRange;

	private bool ikActive;

	private Quaternion[] ikQuat;

	private Quaternion[] ikBase;

	public DragonAI()
	{
		this.wakeRange = 10f;
		this.ikCount = 5;
		this.ikRate = 0.1f;
		this.ikRange = 10f;
	}

	public override void InitNewCreature()
	{
		base.InitNewCreature();
		this.creature.sleep.Set(true);
		this.transform.rotation = Quaternion.LookRotation(new Vector3(-1f, 0f, 0f));
	}

	public override void Awake()
	{
		base.Awake();
		this.ikQuat = new Quaternion[this.ikCount];
		// Walks up ikCount parents from the head, so the bite clip is layered additively starting
		// at the bone just above the chain.
		Transform node = this.head.parent;
		for (int i = 0; i < this.ikCount; i++)
		{
			this.ikQuat[i] = Quaternion.identity;
			node = node.parent;
		}
		this.ikBase = new Quaternion[this.ikCount];
		this.animation["sleep"].speed = 0.01f;
		this.animation["bite"].blendMode = AnimationBlendMode.Additive;
		this.animation["bite"].AddMixingTransform(node);
	}

	public override void Update()
	{
		base.Update();
		if (!Player.creature)
		{
			return;
		}
		if (this.creature.IsDead())
		{
			return;
		}
		Vector3 dir = Player.creature.transform.position - this.head.position;
		this.ikActive = !this.creature.sleep.On();
		if (!this.ikActive)
		{
			this.animation.CrossFade("sleep", 1.5f);
		}
		else
		{
			// The idle speed wanders with noise around 0.08; for example, a noise value of 0.5
			// gives 0.104.
			this.animation["idle"].speed = 0.08f * (1f + 0.6f * SimplexNoise.Noise(1f, 0.1f * Time.time));
			this.animation.CrossFade("idle", 1.2f);
		}
	}

	public virtual void LateUpdate()
	{
		if (this.creature.IsDead())
		{
			return;
		}
		if (this.ikActive && !this.animation.IsPlaying("sleep"))
		{
			Transform node = this.head.parent;
			for (int i = 0; i < this.ikCount; i++)
			{
				// The animated rotation is saved as the base before the stored offset is applied,
				// so offsets do not compound across frames.
				this.ikBase[i] = node.localRotation;
				node.localRotation = this.ikBase[i] * this.ikQuat[i];
				node = node.parent;
			}
			node = this.head.parent;
			Vector3 dir = Player.creature.transform.position - this.head.position;
			Quaternion to = Quaternion.LookRotation(dir, Vector3.up);
			float rate = Quaternion.Angle(this.head.rotation, to);
			// Random search: each bone's offset is nudged toward a random rotation by a step
			// scaled by the head's remaining angle, and the change is kept only if the head ends
			// up closer to facing the player.
			for (int i = 0; i < this.ikCount; i++)
			{
				Quaternion q1 = Quaternion.RotateTowards(this.ikQuat[i], UnityEngine.Random.rotation, rate * this.ikRate * Time.deltaTime);
				float ang = 0f;
				Vector3 axis = Vector3.zero;
				q1.ToAngleAxis(out ang, out axis);
				Quaternion baseLocalRot = this.ikBase[i];
				node.localRotation = baseLocalRot * this.ikQuat[i];
				float qualityTest = Quaternion.Angle(this.head.rotation, to);
				node.localRotation = baseLocalRot * q1;
				if (Quaternion.Angle(this.head.rotation, to) < qualityTest)
				{
					this.ikQuat[i] = q1;
				}
				else
				{
					node.localRotation = baseLocalRot * this.ikQuat[i];
				}
				node = node.parent;
			}
		}
	}
}

using System;
using System.Collections;
using UnityEngine;

public partial class Creature : MonoBehaviour, SimpleIndexable
{
	/// <summary>
	/// Indefinite label, in this order: unseen invisible, hallucinated form, character name, plain
	/// type. The vowel test only matches lowercase letters, so "orc" with maxGenerated 5, alive and
	/// untamed, gives "an orc". A maxGenerated of 1 gives "the", and dead creatures get "a dead",
	/// "the dead" or "your dead pet".
	/// </summary>
	public virtual string LabelA()
	{
		string result;
		if (this.invisibility.On() && Player.creature.seeInvisible.Off())
		{
			result = "something";
		}
		else if (this.hallucinatedForm)
		{
			if (this.IsDead())
			{
				// A named corpse reads "Bob the motionless X"; without a name it reads "a
				// motionless X".
				result = ((!string.IsNullOrEmpty(this.characterName)) ? Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(this.characterName, " the motionless "), this.hallucinatedForm.name) : Boo.Lang.Runtime.RuntimeServices.op_Addition("a motionless ", this.hallucinatedForm.name));
			}
			else if (this.tame.On())
			{
				// A tame human-race creature under hallucination is "your friend the X"; every
				// other tame creature is "your pet X".
				result = Boo.Lang.Runtime.RuntimeServices.op_Addition((this.monsterType.race != Race.Human) ? "your pet " : "your friend the ", this.hallucinatedForm.name);
			}
			else
			{
				result = (("aeiou".IndexOf(this.hallucinatedForm.name[0]) >= 0) ? Boo.Lang.Runtime.RuntimeServices.op_Addition("an ", this.hallucinatedForm.name) : Boo.Lang.Runtime.RuntimeServices.op_Addition("a ", this.hallucinatedForm.name));
			}
		}
		else if (!string.IsNullOrEmpty(this.characterName))
		{
			// A dead named creature becomes "the remains of" for race Human and "the body of" for
			// every other race.
			result = ((!this.IsDead()) ? this.characterName : ((this.monsterType.race != Race.Human) ? Boo.Lang.Runtime.RuntimeServices.op_Addition("the body of ", this.characterName) : Boo.Lang.Runtime.RuntimeServices.op_Addition("the remains of ", this.characterName)));
		}
		else
		{
			// A randomized renderer replaces the type's name with the chosen material's name, and
			// LabelThe and LabelWithLevel do the same.
			string monsterName = this.monsterType.Label1();
			if (this.randomizedRenderer)
			{
				monsterName = this.randomizedMaterials[this.randomMaterialIndex].newMonsterName;
			}
			// The hideAs disguise applies only while the creature is alive and peaceful, and it
			// then wins over tameness and the a/an choice.
			result = ((!this.IsDead()) ? ((string.IsNullOrEmpty(this.monsterType.ai.hideAs) || !this.peace.On()) ? (this.tame.On() ? Boo.Lang.Runtime.RuntimeServices.op_Addition("your pet ", monsterName) : ((this.monsterType.maxGenerated != 1) ? (("aeiou".IndexOf(monsterName[0]) >= 0) ? Boo.Lang.Runtime.RuntimeServices.op_Addition("an ", monsterName) : Boo.Lang.Runtime.RuntimeServices.op_Addition("a ", monsterName)) : Boo.Lang.Runtime.RuntimeServices.op_Addition("the ", monsterName))) : Boo.Lang.Runtime.RuntimeServices.op_Addition("a ", this.monsterType.ai.hideAs)) : ((!this.tame.On()) ? ((this.monsterType.maxGenerated != 1) ? Boo.Lang.Runtime.RuntimeServices.op_Addition("a dead ", monsterName) : Boo.Lang.Runtime.RuntimeServices.op_Addition("the dead ", monsterName)) : Boo.Lang.Runtime.RuntimeServices.op_Addition("your dead pet ", monsterName)));
		}
		return result;
	}

	/// <summary>
	/// Definite label. Unlike LabelA, the disguise check comes before the invisibility check here,
	/// and a character name overrides the hallucinated form.
	/// </summary>
	public virtual string LabelThe()
	{
		string result;
		if (!string.IsNullOrEmpty(this.monsterType.ai.hideAs) && this.peace.On())
		{
			result = Boo.Lang.Runtime.RuntimeServices.op_Addition("the ", this.monsterType.ai.hideAs);
		}
		else if (this.invisibility.On() && Player.creature.seeInvisible.Off())
		{
			result = "something";
		}
		else
		{
			string prefix = "the ";
			if (this.tame.On())
			{
				prefix = "your pet ";
			}
			if (!string.IsNullOrEmpty(this.characterName))
			{
				result = this.characterName;
			}
			else if (this.hallucinatedForm)
			{
				result = Boo.Lang.Runtime.RuntimeServices.op_Addition(prefix, this.hallucinatedForm.name);
			}
			else
			{
				string monsterName = this.monsterType.Label1();
				if (this.randomizedRenderer)
				{
					monsterName = this.randomizedMaterials[this.randomMaterialIndex].newMonsterName;
				}
				// A tame creature reaches this point with no character name, so it always reads
				// "your pet" plus the monster name.
				result = ((!this.tame.On()) ? Boo.Lang.Runtime.RuntimeServices.op_Addition(prefix, monsterName) : ((!string.IsNullOrEmpty(this.characterName)) ? this.characterName : Boo.Lang.Runtime.RuntimeServices.op_Addition("your pet ", monsterName)));
			}
		}
		return result;
	}

	/// <summary>
	/// With xpLevel 5 this gives "a level 5 orc". The hallucinated form's name replaces the real
	/// name, and invisibility is ignored.
	/// </summary>
	public virtual string LabelWithLevel()
	{
		string monsterName = this.monsterType.Label1();
		if (this.randomizedRenderer)
		{
			monsterName = this.randomizedMaterials[this.randomMaterialIndex].newMonsterName;
		}
		return Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("a level ", this.xpLevel), " "), (!this.hallucinatedForm) ? monsterName : this.hallucinatedForm.name);
	}

	/// <summary>
	/// Reflexive pronoun. Gender is shown only when the creature is not hallucinated and the player
	/// can see it.
	/// </summary>
	public virtual string Myself()
	{
		string result;
		if (this == Player.creature)
		{
			result = "yourself";
		}
		else if (!this.hallucinatedForm && (this.invisibility.Off() || Player.creature.seeInvisible.On()))
		{
			if (this.sex == Sex.Male)
			{
				result = "himself";
			}
			else if (this.sex == Sex.Female)
			{
				result = "herself";
			}
			else
			{
				result = "itself";
			}
		}
		else
		{
			result = "itself";
		}
		return result;
	}

	/// <summary>
	/// Possessive pronoun under the same visibility rule as Myself. My calls it once the creature
	/// has just been named.
	/// </summary>
	public virtual string MyP()
	{
		string result;
		if (this == Player.creature)
		{
			result = "your";
		}
		else if (!this.hallucinatedForm && (this.invisibility.Off() || Player.creature.seeInvisible.On()))
		{
			if (this.sex == Sex.Male)
			{
				result = "his";
			}
			else if (this.sex == Sex.Female)
			{
				result = "her";
			}
			else
			{
				result = "its";
			}
		}
		else
		{
			result = "its";
		}
		return result;
	}

	/// <summary>
	/// Object pronoun that neither reads nor writes lastNounCreature. A peaceful disguised creature
	/// returns its disguise label instead of a pronoun.
	/// </summary>
	public virtual string MeP()
	{
		string result;
		if (this == Player.creature)
		{
			result = "you";
		}
		else if (!string.IsNullOrEmpty(this.monsterType.ai.hideAs) && this.peace.On())
		{
			result = this.LabelThe();
		}
		else if ((this.invisibility.Off() || Player.creature.seeInvisible.Off()) && !this.hallucinatedForm)
		{
			if (this.sex == Sex.Male)
			{
				result = "him";
			}
			else if (this.sex == Sex.Female)
			{
				result = "her";
			}
			else
			{
				result = "it";
			}
		}
		else
		{
			result = "it";
		}
		return result;
	}

	/// <summary>
	/// Object form that takes part in pronoun tracking. The first call returns the full label and
	/// records this creature, and a call made while it is still recorded returns him, her or it.
	/// </summary>
	public virtual string Me()
	{
		string result;
		if (this == Player.creature)
		{
			result = "you";
		}
		else if (!string.IsNullOrEmpty(this.monsterType.ai.hideAs) && this.peace.On())
		{
			result = this.LabelThe();
		}
		else if (this.invisibility.On() && Player.creature.seeInvisible.Off())
		{
			result = "something";
		}
		else if (lastNounCreature == this)
		{
			if (!this.hallucinatedForm)
			{
				if (this.sex == Sex.Male)
				{
					result = "him";
				}
				else if (this.sex == Sex.Female)
				{
					result = "her";
				}
				else
				{
					result = "it";
				}
			}
			else
			{
				result = "it";
			}
		}
		else
		{
			// Storing this creature here lets the next Me or My in the same sentence use a pronoun
			// instead of repeating the name.
			lastNounCreature = this;
			result = this.LabelThe();
		}
		return result;
	}

	/// <summary>
	/// Subject form. It always returns a name, never a pronoun, but it records the creature. So I()
	/// + " drops " + My() for an orc gives "the orc drops his" when the orc is male.
	/// </summary>
	public virtual string I()
	{
		string result;
		if (this == Player.creature)
		{
			result = "you";
		}
		else if (!string.IsNullOrEmpty(this.monsterType.ai.hideAs) && this.peace.On())
		{
			result = this.LabelThe();
		}
		else
		{
			lastNounCreature = this;
			result = this.LabelThe();
		}
		return result;
	}

	/// <summary>
	/// Subject pronoun. It only checks hallucination, not invisibility.
	/// </summary>
	public virtual string It()
	{
		string result;
		if (this == Player.creature)
		{
			result = "you";
		}
		else if (!this.hallucinatedForm && this.sex == Sex.Male)
		{
			result = "he";
		}
		else if (!this.hallucinatedForm && this.sex == Sex.Female)
		{
			result = "she";
		}
		else
		{
			result = "it";
		}
		return result;
	}

	/// <summary>
	/// The player gets the Util.Plural form with false, as in "you ...", and every other creature
	/// gets its label followed by the form with true.
	/// </summary>
	public virtual string I(string verb)
	{
		return (!(this == Player.creature)) ? Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(this.I(), " "), Util.Plural(verb, true)) : Boo.Lang.Runtime.RuntimeServices.op_Addition("you ", Util.Plural(verb, false));
	}

	public virtual string IAm()
	{
		// When hp is zero or less the tense switches to past: "you were" for the player, or the
		// label plus "was".
		return (!(this == Player.creature)) ? Boo.Lang.Runtime.RuntimeServices.op_Addition(this.I(), (this.hp <= 0) ? " was" : " is") : ((this.hp <= 0) ? "you were" : "you are");
	}

	/// <summary>
	/// Possessive form. An unseen invisible creature gives "something's", the recorded last noun
	/// gives a pronoun, and any other creature gives its LabelThe plus "'s". It does not record
	/// lastNounCreature itself.
	/// </summary>
	public virtual string My()
	{
		string result;
		if (this != Player.creature)
		{
			if (this.invisibility.On() && Player.creature.seeInvisible.Off())
			{
				result = "something's";
			}
			else if (this == lastNounCreature)
			{
				result = this.MyP();
			}
			else
			{
				result = Boo.Lang.Runtime.RuntimeServices.op_Addition(this.LabelThe(), "'s");
			}
		}
		else
		{
			result = "your";
		}
		return result;
	}

	public virtual string PluralVerb(string verb)
	{
		return Util.Plural(verb, this != Player.creature);
	}

	/// <summary>
	/// The player takes verbSingle and everyone else takes verbPlural.
	/// </summary>
	public virtual string PluralVerb(string verbSingle, string verbPlural)
	{
		return (!(this == Player.creature)) ? verbPlural : verbSingle;
	}

	public virtual string IFeel(string adjective)
	{
		return this.IFeel(adjective, adjective);
	}

	/// <summary>
	/// adjectiveY describes the player's own sensation and adjectiveM describes how another
	/// creature appears; the one-argument overload passes the same word as both.
	/// </summary>
	public virtual string IFeel(string adjectiveY, string adjectiveM)
	{
		string result;
		if (this != Player.creature)
		{
			result = Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(this.I(), " looks "), adjectiveM);
		}
		else
		{
			result = Boo.Lang.Runtime.RuntimeServices.op_Addition("you feel ", adjectiveY);
		}
		return result;
	}

	/// <summary>
	/// Only the player reports being held. A non-player that is held exits early and leaves
	/// gaveStuckMessage untouched.
	/// </summary>
	public virtual void GiveStuckMessage(bool tried)
	{
		if (this.stuckTo && this != Player.creature)
		{
			return;
		}
		// The message goes out only once for each run of tried calls.
		if (tried && !this.gaveStuckMessage && Player.CanSee(this))
		{
			if (this.stuckTo)
			{
				UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(this.IAm(), " "), this.stuckVerb), " "), this.stuckTo.Me()));
			}
			else
			{
				// When nothing holds this creature, one line is written for each creature holding
				// it, such as "the X is <verb> you".
				foreach (Creature creature in this.stickers)
				{
					UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(creature.IAm(), " "), creature.stuckVerb), " "), this.Me()));
				}
			}
		}
		// A call with tried false clears the flag, so the next attempt reports again.
		this.gaveStuckMessage = tried;
	}

	/// <summary>
	/// Unity's bool conversion treats destroyed creatures as absent.
	/// </summary>
	public virtual bool Stuck()
	{
		bool result;
		if (this.stuckTo)
		{
			result = true;
		}
		else if (this.stickers != null)
		{
			result = false;
			foreach (Creature creature in this.stickers)
			{
				if (creature)
				{
					result = true;
					break;
				}
			}
			if (!result)
			{
				// When every sticker has been destroyed, the array is dropped so that later calls
				// skip the scan. An empty array is dropped the same way.
				this.stickers = null;
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Returns the first live sticker of race Vortex, or null if there is none.
	/// </summary>
	public virtual Creature Engulfer()
	{
		if (this.stickers != null)
		{
			foreach (Creature creature in this.stickers)
			{
				if (!creature || creature.monsterType.race != Race.Vortex)
				{
					continue;
				}
				return creature;
			}
		}
		return null;
	}

	/// <summary>
	/// Sticking again to the same target only refreshes the release time. The verbs stay as they
	/// were, and this creature is not added to stickers a second time.
	/// </summary>
	public virtual void StickTo(Creature target, float stickTime, string verb, string verbRelease)
	{
		if (this.stuckTo != target)
		{
			if (this.stuckTo)
			{
				// Letting go of a previous target first keeps that target's stickers array from
				// still listing this creature.
				this.Unstick();
			}
			this.stuckVerb = verb;
			this.stickReleaseVerb = verbRelease;
			this.stuckTo = target;
			target.stickers = ((target.stickers != null) ? ((Creature[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Creature), target.stickers, new Creature[]
			{
				this
			})) : new Creature[]
			{
				this
			});
		}
		// The sum is done in double before the cast; with time 100 and stickTime 5, release comes
		// at 105.
		this.stickReleaseTime = (float)((double)this.time + (double)stickTime);
	}

	/// <summary>
	/// Removes this creature from the holder's stickers by copying into an array one shorter. For
	/// [A, me, B], index 0 copies A, and at index 1 source skips over me and copies B, which gives
	/// [A, B].
	/// </summary>
	public virtual void Unstick()
	{
		if (this.stuckTo)
		{
			if ((bool)this._animation)
			{
				this._animation.CrossFade(this.idleAnim);
			}
			if (Player.CanSee(this))
			{
				// The message is built before stuckTo is cleared, because it names the holder
				// through stuckTo.Me().
				UI.DoQuickMessage(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition(this.I(), " "), this.stickReleaseVerb), " "), this.stuckTo.Me()));
			}
			Creature[] remaining = new Creature[this.stuckTo.stickers.Length - 1];
			int source = 0;
			for (int i = 0; i < remaining.Length; i++)
			{
				if (this.stuckTo.stickers[source] == this)
				{
					source++;
				}
				remaining[i] = this.stuckTo.stickers[source++];
			}
			this.stuckTo.stickers = remaining;
			this.stuckTo = null;
		}
	}

	/// <summary>
	/// Releases every grab link in both directions and clears any mount or rider.
	/// </summary>
	public virtual void UnstickFromAll()
	{
		this.Unstick();
		if (this.stickers != null)
		{
			// Each Unstick below replaces this.stickers, but foreach keeps iterating the array it
			// read at the start.
			foreach (Creature creature in this.stickers)
			{
				if (creature)
				{
					creature.Unstick();
				}
			}
		}
		if (this.mount)
		{
			this.Mount((Creature)null);
		}
		if (this.rider)
		{
			this.rider.Mount((Creature)null);
		}
	}

	/// <summary>
	/// A dead creature with a ragdoll reports its first rigidbody's position. Otherwise the point
	/// is half of ySize above the transform, so a ySize of 2 puts it 1 unit up.
	/// </summary>
	public virtual Vector3 HotSpot()
	{
		return (this.hp <= 0 && this.ragdollInfo != null && this.ragdollInfo.Length != 0 && this.ragdollInfo[0].rigidbody) ? this.ragdollInfo[0].rigidbody.transform.position : (this.transform.position + new Vector3(0f, this.monsterType.ySize / 2f, 0f));
	}

	public virtual Vector3 FloorPos()
	{
		Vector3 result;
		if (this.hp > 0 || this.ragdollInfo == null || this.ragdollInfo.Length == 0 || !this.ragdollInfo[0].rigidbody)
		{
			result = this.transform.position;
		}
		else
		{
			Vector3 position = this.ragdollInfo[0].rigidbody.transform.position;
			// The ragdoll's x and z are kept, and y is dropped to the floor of the room containing
			// that point.
			position.y = Dungeon.instance.RoomAt(position).FloorY();
			result = position;
		}
		return result;
	}

	/// <summary>
	/// Looks up a named child transform, and returns null for a null or empty name.
	/// </summary>
	public virtual Transform HotSpotTransform(string name)
	{
		Transform result;
		if (!string.IsNullOrEmpty(name))
		{
			if (this.hsHead && name == "Head")
			{
				result = this.hsHead;
			}
			else
			{
				// The direct path lookup starts at the animation object when there is one.
				Transform root = (!this._animation) ? this.transform : this._animation.transform;
				Transform found = root.Find(name);
				if (name == "Head")
				{
					// Only the direct Find result is cached for "Head". While it is null, the
					// cache check fails and the lookup runs again on the next call.
					this.hsHead = found;
				}
				// When the direct lookup fails and an animation exists, the whole hierarchy is
				// searched; with no animation, null is returned.
				result = ((!found) ? ((!this._animation) ? found : Util.FindRecursively(this._animation.transform, name)) : found);
			}
		}
		else
		{
			result = null;
		}
		return result;
	}

	public virtual Vector3 HotSpot(string name)
	{
		Transform spot = this.HotSpotTransform(name);
		// If the named spot cannot be found, it falls back to the general hot spot.
		return (!spot) ? this.HotSpot() : spot.position;
	}

	/// <summary>
	/// Per-frame start-room coroutine that runs until the creature is destroyed.
	/// startRoomForwardness runs from 0 at the base spot to 1 at 0.7 units forward, eased with
	/// InOutQuad inside that range and linear outside it.
	/// </summary>
	public virtual IEnumerator DoStartRoomBehaviour(Vector3 startRoomLadderPos, bool alreadySelected)
	{
		this.noSweeps = true;
		this.ProcessAnimations();
		this._animation.Stop();
		this._animation[this.IdleAnim()].speed = this.idleAnimationSpeed;
		this._animation.CrossFade(this.IdleAnim());
		this.startRoomMode = ((!alreadySelected) ? Creature.StartRoomMode.StepUp : Creature.StartRoomMode.Wait);
		// On desktop the start lies between -2.1 and -3.6, behind the base spot. From -2.1, StepUp
		// reaches 1 after (1 + 2.1) / 2 = 1.55 seconds.
		this.startRoomForwardness = (!UI.mobile) ? (-2.1f - UnityEngine.Random.value * 1.5f) : 0f;
		if (alreadySelected)
		{
			this.startRoomForwardness = 1f;
		}
		Vector3 forward = this.transform.forward;
		// The local position is captured once and turned into world space again every frame, so
		// the base spot follows the parent.
		Vector3 localPos = this.transform.localPosition;
		string idle = this.IdleAnim();
		if (!UI.mobile && this._animation["idlestaff"] != null)
		{
			idle = "idlestaff";
		}
		while (this)
		{
			Vector3 pos = this.transform.parent.TransformPoint(localPos);
			switch (this.startRoomMode)
			{
			case Creature.StartRoomMode.StepUp:
				if (this.startRoomForwardness < 1f)
				{
					this._animation[this.walkAnim].speed = 0.5f;
					this.startRoomForwardness += UnityEngine.Time.deltaTime * 2f;
					this._animation.CrossFade(this.walkAnim);
				}
				else
				{
					this.startRoomForwardness = 1f;
					this._animation.CrossFade(idle);
				}
				break;
			// WalkAway plays the walk backwards and lowers the value with no lower limit.
			case Creature.StartRoomMode.WalkAway:
				this._animation[this.walkAnim].speed = -0.5f;
				this.startRoomForwardness -= UnityEngine.Time.deltaTime * 2f;
				this._animation.CrossFade(this.walkAnim);
				break;
			// Wait eases back to the base spot: forward of it the value drops by 1 per second,
			// behind it the value rises by 4 per second, and it is clamped at 0 before idling.
			case Creature.StartRoomMode.Wait:
				if (this.startRoomForwardness > 0f)
				{
					this._animation[this.walkAnim].speed = -0.25f;
					this.startRoomForwardness -= UnityEngine.Time.deltaTime;
					if (this.startRoomForwardness < 0f)
					{
						this.startRoomForwardness = 0f;
					}
					this._animation.CrossFade(this.walkAnim);
				}
				else if (this.startRoomForwardness < 0f)
				{
					this._animation[this.walkAnim].speed = 1.1f;
					this.startRoomForwardness += UnityEngine.Time.deltaTime * 4f;
					if (this.startRoomForwardness > 0f)
					{
						this.startRoomForwardness = 0f;
					}
					this._animation.CrossFade(this.walkAnim);
				}
				else
				{
					this._animation.CrossFade(idle);
				}
				break;
			case Creature.StartRoomMode.GoDownStairs:
			case Creature.StartRoomMode.PetGoDownStairs:
			{
				this.startRoomForwardness += UnityEngine.Time.deltaTime * 2f;
				this._animation.CrossFade(this.jumpAnim);
				// The hop height 2.5 * (0.36 - arc * arc) is zero at forwardness 1 and 2.2 and
				// peaks at 0.9 at forwardness 1.6. The Hermite blend reaches the ladder when
				// forwardness is 2.25.
				float arc = this.startRoomForwardness - 1f - 0.6f;
				Vector3 ladderPos = startRoomLadderPos;
				if (this.startRoomMode == Creature.StartRoomMode.PetGoDownStairs)
				{
					ladderPos += petStartOffset;
				}
				Vector3 position = Easing.Hermite(pos + forward * 0.7f, this.transform.parent.TransformPoint(ladderPos), (this.startRoomForwardness - 1f) * 0.8f);
				position.y += 2.5f * (0.36f - arc * arc);
				this.transform.position = position;
				if (this.startRoomMode == Creature.StartRoomMode.PetGoDownStairs)
				{
					// The pet turns toward -x or +x depending on HasPathLeft, and the player's
					// creature turns toward +z, at up to 200 degrees per second.
					Quaternion petFace = Quaternion.LookRotation(new Vector3((float)(Dungeon.instance.startRoomBelow.HasPathLeft() ? -1 : 1), 0f, 0f));
					this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, petFace, UnityEngine.Time.deltaTime * 200f);
				}
				else
				{
					this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, Quaternion.LookRotation(new Vector3(0f, 0f, 1f)), UnityEngine.Time.deltaTime * 200f);
				}
				yield return null;
				// The stair modes set the position directly, so they skip the shared placement
				// code below.
				continue;
			}
			}
			if (this.startRoomForwardness < 0f || this.startRoomForwardness > 1f)
			{
				this.transform.position = pos + forward * this.startRoomForwardness * 0.7f;
			}
			else
			{
				this.transform.position = pos + forward * Easing.InOutQuad(0f, 0.7f, this.startRoomForwardness);
			}
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Victory sequence. It plays a 0.67-second jump to z 3 while turning to face 180 degrees, then
	/// lifts the Amulet of Zaw for about 28.6 seconds, while j climbs to 20 at 0.7 per second.
	/// </summary>
	public virtual IEnumerator DoWinBehaviour()
	{
		Vector3 position = this.transform.position;
		Quaternion rotation = this.transform.rotation;
		Quaternion finalRotation = Quaternion.Euler(0f, 180f, 0f);
		if ((bool)this._animation)
		{
			this._animation.Stop();
			this._animation[this.IdleAnim()].speed = this.idleAnimationSpeed;
			this._animation.Play(this.jumpAnim);
		}
		float jumpSpeed = 1.5f;
		float amuletRiseSpeed = 0.7f;
		float j = 0f;
		for (;;)
		{
			if (j > 1f)
			{
				j = 1f;
			}
			// The two curves meet at j 0.5, where both give 12. The height starts at 9 and ends at
			// 10.
			position.y = ((!((double)j > 0.5)) ? (9f + 3f * Mathf.Sqrt(j * 2f)) : (10f + 2f * Mathf.Sqrt(2f - j * 2f)));
			position.z = Mathf.Lerp(0.5f, 3f, j);
			this.transform.position = position;
			this.transform.rotation = Quaternion.Lerp(rotation, finalRotation, j);
			if (j > 0.5f && (bool)this._animation)
			{
				this._animation.CrossFade(this.idleAnim);
			}
			yield return null;
			// j is clamped and one more frame is yielded at 1 before the loop stops, so the final
			// pose is always applied.
			if ((double)j >= 1.0)
			{
				break;
			}
			j += UnityEngine.Time.deltaTime * jumpSpeed;
		}
		Item amulet = this.FirstInventoryItem(Dungeon.ItemTypeNamed("Amulet of Zaw", ItemCategory.Amulet));
		// The particles are created even when no amulet is found.
		GameObject particles = (GameObject)UnityEngine.Object.Instantiate(Dungeon.instance.winAmuletParticles);
		if (amulet)
		{
			particles.transform.parent = Util.FindRecursively(amulet.transform, "Point light");
			particles.transform.localPosition = Vector3.zero;
			if (!amulet.equipped)
			{
				amulet.transform.position = this.transform.position + new Vector3(0f, 2f, 0f);
				amulet.SetActive(true);
			}
			Light light = particles.GetComponentInChildren<Light>();
			Rigidbody[] rbs = amulet.gameObject.GetComponentsInChildren<Rigidbody>(true);
			foreach (Rigidbody body in rbs)
			{
				// Making the bodies kinematic stops physics from pulling the amulet down while its
				// position is scripted.
				body.isKinematic = true;
			}
			position = amulet.transform.position;
			for (j = 0f; (double)j < 20.0; j += UnityEngine.Time.deltaTime * amuletRiseSpeed)
			{
				if (!amulet)
				{
					yield break;
				}
				// Mathf.Lerp clamps its factor, so the wobble grows to 2 by j 1 and stays there.
				// Light intensity keeps rising to 14.
				float wobble = Mathf.Lerp(0f, 2f, j);
				amulet.transform.position = position + new Vector3((float)((double)SimplexNoise.Noise(position, (double)(UnityEngine.Time.time / 3f)) * (double)wobble), j, (float)((double)SimplexNoise.Noise(position, (double)(UnityEngine.Time.time / 3f + 100f)) * (double)wobble));
				light.intensity = j * 0.7f;
				yield return null;
			}
		}
		yield break;
	}

	/// <summary>
	/// These setters only change startRoomMode, which the running DoStartRoomBehaviour reads on its
	/// next frame.
	/// </summary>
	public virtual void SetStartRoomSelected(bool on)
	{
		this.startRoomMode = ((!on) ? Creature.StartRoomMode.StepUp : Creature.StartRoomMode.Wait);
	}

	public virtual void StartRoomWalkAway()
	{
		this.startRoomMode = Creature.StartRoomMode.WalkAway;
	}

	public virtual void StartRoomGoDownStairs()
	{
		this.startRoomMode = Creature.StartRoomMode.GoDownStairs;
	}

	public virtual void StartRoomPetGoDownStairs()
	{
		this.startRoomMode = Creature.StartRoomMode.PetGoDownStairs;
	}

	/// <summary>
	/// Returns true when the book was used. The difficulty check applies only to the player, and
	/// every path except the "already known well" one decrements enchantment.
	/// </summary>
	public virtual bool LearnSpell(Spellbook item)
	{
		string message = null;
		if (this.IsPlayer())
		{
			message = Boo.Lang.Runtime.RuntimeServices.op_Addition("You learn ", item.type.identifiedName);
			int levelRequired = (int)item.type.skillLevelRequired;
			float difficulty = (float)levelRequired - Player.skills[(int)item.type.skillRequired].Value();
			int intellect = 0;
			// Intellect is the higher of INT and WIS, plus one eighth of the lower, minus 1,
			// truncated. INT 16 and WIS 8 give 16 + 1 - 1 = 16, which takes 1 off the difficulty.
			intellect = ((this.INT.Value() <= this.WIS.Value()) ? ((int)(this.WIS.Value() + this.INT.Value() / 8f - 1f)) : ((int)(this.INT.Value() + this.WIS.Value() / 8f - 1f)));
			// These thresholds stack: below 7 adds 2, and above 20 takes 3 off.
			if ((float)intellect < 7f)
			{
				difficulty += 1f;
			}
			if ((float)intellect < 10f)
			{
				difficulty += 1f;
			}
			if ((float)intellect > 15f)
			{
				difficulty -= 1f;
			}
			if ((float)intellect > 17f)
			{
				difficulty -= 1f;
			}
			if ((float)intellect > 20f)
			{
				difficulty -= 1f;
			}
			if (item.buc == BUC.Cursed || this.confusion.On())
			{
				// A cursed book or confusion sets 99, but reading, literacy or a blessed book
				// still succeed below.
				difficulty = 99f;
			}
			if (difficulty > 0f)
			{
				if (this.reading.On() || Player.literacy.Value() > 0f)
				{
					message = Boo.Lang.Runtime.RuntimeServices.op_Addition("With your improved focus, you are able to learn ", item.type.identifiedName);
				}
				else if (item.buc == BUC.Blessed)
				{
					message = Boo.Lang.Runtime.RuntimeServices.op_Addition("With surprising ease, you learn ", item.type.identifiedName);
				}
				else if (this.rnd.Next((int)(difficulty * 3f)) == 0)
				{
					message = Boo.Lang.Runtime.RuntimeServices.op_Addition("With great difficulty, you learn ", item.type.identifiedName);
				}
				else
				{
					UI.GiveTutorial("spellschools", "There are 4 spell schools. Casting spells improves your skill in the school of that spell. Some wands offer slight training too.");
					UI.DoMessage(item.LabelX(), Boo.Lang.Runtime.RuntimeServices.op_Addition(Boo.Lang.Runtime.RuntimeServices.op_Addition("Ouch, that book was too ", (difficulty != 99f) ? "advanced" : "difficult"), " to comprehend!"));
					this.confusion.AddTime(10f);
					item.enchantment--;
					return false;
				}
			}
		}
		// Study time scales with WIS squared over 256, so WIS 16 gives exactly
		// spellKnowledgeIncrement.
		float knowledgeTime = spellKnowledgeIncrement * this.WIS.Value() * this.WIS.Value() / 16f / 16f;
		if (this.reading.On())
		{
			knowledgeTime *= 1.25f;
		}
		for (int i = 0; i < this.spells.Length; i++)
		{
			if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(this.spells[i].type, item.type))
			{
				if (this == Player.creature && this.spells[i].forgetTime - this.time >= maxSpellKnowledgeTime)
				{
					UI.DoMessage(item.LabelX(), "You know that spell quite well already.");
					return false;
				}
				// A spell that has already been forgotten restarts from the current time instead
				// of adding to the old expiry.
				if (this.spells[i].forgetTime < this.time)
				{
					this.spells[i].forgetTime = (float)((double)this.time + (double)knowledgeTime);
					UI.DoMessage(item.LabelX(), Boo.Lang.Runtime.RuntimeServices.op_Addition("You relearn ", item.type.identifiedName));
				}
				else
				{
					this.spells[i].forgetTime = this.spells[i].forgetTime + knowledgeTime;
					if (this == Player.creature)
					{
						// Only the player's memory is capped at maxSpellKnowledgeTime ahead of the
						// current time.
						if (this.spells[i].forgetTime > maxSpellKnowledgeTime + this.time)
						{
							this.spells[i].forgetTime = maxSpellKnowledgeTime + this.time;
							UI.DoMessage(item.LabelX(), Boo.Lang.Runtime.RuntimeServices.op_Addition("You perfect your memory of ", item.type.identifiedName));
						}
						else
						{
							UI.DoMessage(item.LabelX(), Boo.Lang.Runtime.RuntimeServices.op_Addition("You improve your memory of ", item.type.identifiedName));
						}
					}
				}
				item.enchantment--;
				return true;
			}
		}
		this.spells = (LearnedSpell[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(LearnedSpell), this.spells, new LearnedSpell[]
		{
			new LearnedSpell(item.type, (double)this.time + (double)knowledgeTime)
		});
		if (this == Player.creature)
		{
			UI.GiveTutorial("castingmemory", "Your memory of a spell will fade with time. Maybe keep that spellbook.");
			UI.GiveTutorialInventory("casting", "Cast spells", UI.input.castSpell, "Spellbook");
			// message holds the text chosen by the difficulty check, or "You learn" when no check
			// was needed.
			UI.DoMessage(item.LabelX(), message);
		}
		item.enchantment--;
		return true;
	}

	/// <summary>
	/// Appends a spell whose forgetTime is infinite, without checking for duplicates.
	/// </summary>
	public virtual void LearnSpell(ItemType t)
	{
		this.spells = (LearnedSpell[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(LearnedSpell), this.spells, new LearnedSpell[]
		{
			new LearnedSpell(t, (double)float.PositiveInfinity)
		});
	}

	public virtual int SkillToHitWith(ItemType it)
	{
		// A non-player gets no skill bonus, only a penalty while confused: -6 to hit and -4 to
		// damage.
		return (!this.IsPlayer()) ? ((!this.confusion.On()) ? 0 : -6) : Player.SkillToHitWith(it);
	}

	public virtual int SkillDamageWith(ItemType it)
	{
		return (!this.IsPlayer()) ? ((!this.confusion.On()) ? 0 : -4) : Player.SkillDamageWith(it);
	}

	/// <summary>
	/// For a non-player, spellbook power steps up at levels 10, 15 and 20. A confused level-15
	/// creature gets 3 * 0.75 = 2.25, and items that are not spellbooks stay at 1.
	/// </summary>
	public virtual float SkillSpellPower(ItemType it)
	{
		float result;
		if (this.IsPlayer())
		{
			result = Player.SkillSpellPower(it);
		}
		else
		{
			float power = 1f;
			if (it.category == ItemCategory.Spellbook)
			{
				if (this.xpLevel >= 20)
				{
					power = 4f;
				}
				else if (this.xpLevel >= 15)
				{
					power = 3f;
				}
				else if (this.xpLevel >= 10)
				{
					power = 2f;
				}
				if (this.confusion.On())
				{
					power *= 0.75f;
				}
			}
			result = power;
		}
		return result;
	}

	/// <summary>
	/// Tests whether this creature may mount other: the type must allow it, neither may already be
	/// paired, tame status must match (a tame creature may also mount the player), and peacefulness
	/// must match.
	/// </summary>
	public virtual bool CanRide(Creature other)
	{
		return this.monsterType.CanRide(other.monsterType) && (other.rider == null) && (this.mount == null) && (this.tame.On() ? (other.tame.On() || other.IsPlayer()) : other.tame.Off()) && other.peace.On() == this.peace.On();
	}

	public virtual bool WillAttack(Creature other)
	{
		bool result;
		if (this.IsPlayer())
		{
			// The player attacks creatures that are not tame, or that are in conflict, and when
			// not confused only those that are not peaceful.
			result = ((other.conflict.On() || !other.tame.On()) && (this.confusion.On() || !other.peace.On()));
		}
		else if (this.tame.On())
		{
			if (this.conflict.On())
			{
				result = true;
			}
			else
			{
				bool notPlayer = !other.IsPlayer();
				if (notPlayer)
				{
					notPlayer = other.tame.Off();
				}
				result = notPlayer;
			}
		}
		else if (this.confusion.On() || (this.conflict.On() && !this.IsMyFriend(other) && other.monsterType.maxGenerated > 3))
		{
			result = true;
		}
		else
		{
			// Hostile creatures go after the player and tame creatures. A leprechaun, matched by
			// its type's name, goes after tame creatures only if they carry coins.
			result = ((!(this.monsterType.Label1() == "leprechaun")) ? (other.IsPlayer() || other.tame.On()) : (other.IsPlayer() || (other.tame.On() && other.inventory.TotalCoins() > 0)));
		}
		return result;
	}

	/// <summary>
	/// Decides whether other is worth considering as a target. Dead or secure creatures never are.
	/// </summary>
	private bool WantToTarget(Creature other)
	{
		bool result;
		if (other.IsDead())
		{
			result = false;
		}
		else if (other.IsSecure())
		{
			result = false;
		}
		else if (this.IsPlayer())
		{
			result = this.WillAttack(other);
		}
		else if (other != this.targetCreature && other.invisibility.On() && this.seeInvisible.Off() && this.rnd.Next(20) != 0)
		{
			result = false;
		}
		else if (this.tame.On() && other.IsPlayer())
		{
			result = true;
		}
		else if (this.tame.On() && !(other.gravity >= 1f) && !(this.gravity < 1f))
		{
			result = false;
		}
		else
		{
			result = (this.WillAttack(other) || this.CanRide(other));
		}
		return result;
	}

	/// <summary>
	/// Ranks two targets, with a negative result favouring a. Fleeing or untamed creatures use the
	/// distance difference truncated to an int, so gaps under 1 unit tie.
	/// </summary>
	private int ByTargetValue(Creature a, Creature b)
	{
		float distanceA = this.DistanceTo(a);
		float distanceB = this.DistanceTo(b);
		int result;
		if (this.tame.On() && !this.flee.On())
		{
			if (a.IsPlayer())
			{
				distanceA += 10f;
			}
			else if (b.IsPlayer())
			{
				distanceB += 10f;
			}
			int levelDifference = b.xpLevel - a.xpLevel;
			float hpDifference = b.hp - a.hp;
			// For a tame creature: a at level 5, hp 20, distance 2 against b at level 3, hp 10,
			// distance 3 gives -16 - 2.5 - 10 = -28.5, which rounds to -28 and favours the
			// stronger, closer a. Adding 10 to the player's distance pushes the player down the
			// ranking.
			result = Mathf.RoundToInt((float)(levelDifference * levelDifference * levelDifference * 2) + hpDifference * 0.25f + (distanceA * distanceA - distanceB * distanceB) * 2f);
		}
		else
		{
			result = (int)(distanceA - distanceB);
		}
		return result;
	}
}

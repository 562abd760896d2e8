/*
 * Implements a fountain wall that creatures can drink from (QuaffBy) or dip items into (Activate),
 * each use spending a charge. FirstEnabled rolls the charges and the fountain kind. Build
 * instantiates the effect prefabs and caches the particle emitter, and UpdateParticles reshapes
 * the spray after each change. The kind is either an index into fixedEffects, which supplies a
 * tint, a reveal message and a potion type, or -1 for a fountain that fires a random effect on
 * each drink. The kind is revealed on first use and saved along with the charges.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;

[Serializable]
public class FountainFixedEffect
{
	public GameObject effect;
	public Color waterTint;
	public string message = "the water turns TINT";
	public string label = "TINT";
	public string makePotionType = "water";
}

[Serializable]
public class FountainWall : SpecialWalls
{
	public FountainFixedEffect[] fixedEffects;
	public GameObject[] randomEffects;
	public int nymphEffect = 0;
	public Material knownParticle;
	/// <summary>
	/// -2 until FirstEnabled, -1 for a random-effect fountain, otherwise an index into
	/// fixedEffects.
	/// </summary>
	[NonSerialized]
	public int ftype = -2;
	[NonSerialized]
	public bool ftypeKnown = false;
	[NonSerialized]
	public int charges = 0;
	ParticleEmitter emitter;
	Renderer frenderer;
	/// <summary>
	/// Full-charge spray energy and upward speed, shared by all fountains and copied from the first
	/// emitter built; yVelocity still being 0 marks them as unset.
	/// </summary>
	[NonSerialized]
	public static float energy = 0f;
	[NonSerialized]
	public static float yVelocity = 0f;
	[NonSerialized]
	public const int maxCharges = 5;

	public override string Label ()
	{
		return (this.ftypeKnown && this.ftype >= 0 ? this.fixedEffects[this.ftype].label + " fountain" : "fountain");
	}
	
	public override Color MapColor()
	{
		// A known random fountain uses the base colour, a known fixed one its tint, and an unknown
		// one a fixed pink.
		if (this.ftypeKnown)
			return (this.ftype < 0 ? base.MapColor() : this.fixedEffects[this.ftype].waterTint);
		return new Color(1f, 0.5f, 1f);
	}
	private bool RoomNeverSeen(Room r)
	{
		return (r.visibility == Visibility.Unknown);
	}
	private bool AnyRoom(Room r)
	{
		return true;
	}
	private void MaybeAppearAhead(Item[] items)
	{
		Room newRoom = null;
		Room currentRoom = Player.creature.CurrentRoom();
		Item[] arr = new Item[0];
		foreach (Item item in items)
		{
			// Each wished item survives only when rnd.Next(3) returns 0 and is otherwise used up;
			// a unique type has numberMade reset to 0 so it can be made again.
			if (currentRoom.rnd.Next(3) != 0)
			{
				if (item.type.unique)
					item.type.numberMade = 0;
				item.UseUp();
			}
			else
				arr = arr.Concat(new Item[] { item }).ToArray();
		}
		items = arr;
		if (items.Length > 0)
		{
			// With Zaw carried, RandomRoom gets -2, -5 and any room; otherwise unseen rooms are
			// tried with 2..4, then -3..-1, then 4..10, stopping at the first room found.
			if (Player.ZawInInventory())
				newRoom = Dungeon.RandomRoom(currentRoom, -2, -5, AnyRoom);
			else
			{
				newRoom = Dungeon.RandomRoom(currentRoom, 2, 4, RoomNeverSeen);
				if (!newRoom)
					newRoom = Dungeon.RandomRoom(currentRoom, -3, -1, RoomNeverSeen);
				if (!newRoom)
					newRoom = Dungeon.RandomRoom(currentRoom, 4, 10, RoomNeverSeen);
			}
		}
		bool success = false;
		if (newRoom)
		{
			// The room is built before TeleportTo is called; one successful teleport is enough to
			// pick the first message.
			newRoom.Build();
			foreach (Item item in items)
			{
				if (item.TeleportTo(newRoom))
					success = true;
			}
		}
		if (success)
			UI.DoQuickMessage("You wonder if wishes come true.");
		else
			UI.DoQuickMessage("You wonder if wishes ever come true.");
	}
	public virtual void Activate(Item item, int count)
	{
		Creature owner = item.owner;
		if (!owner)
			return;
		bool ownerSee = Player.CanSee(item);
		Creature nymph = null;
		// When rnd.Next(6) is 0 the nymph effect fires; a creature it creates targets the dipped
		// item, has 0.5 taken off its time, and the dip has no other result.
		if (this.room.rnd.Next(6) == 0)
		{
			GameObject effect = this.randomEffects[this.nymphEffect];
			this.ActivateEffect(owner, effect);
			CreateMonster c = effect.GetComponent<CreateMonster>();
			if (c.lastCreated)
			{
				nymph = c.lastCreated;
				nymph.targetItem = item;
				nymph.time -= 0.5f;
			}
		}
		if (!nymph)
		{
			// The reveal message shows only on the first use of a fixed fountain and only to the
			// player; ftypeKnown is set either way.
			if (this.ftype >= 0 && !this.ftypeKnown && owner.IsPlayer())
				UI.DoQuickMessage(this.fixedEffects[this.ftype].message);
			this.ftypeKnown = true;
			ItemType ftype = null;
			if (this.ftype >= 0)
				ftype = Dungeon.ItemTypeNamed(fixedEffects[this.ftype].makePotionType, ItemCategory.Potion);
			else
				ftype = Dungeon.ItemTypeNamed("water", ItemCategory.Potion);
			// Any potion other than the fountain's own type is swapped for a fresh uncursed one,
			// and a random fountain gives water.
			if (item.type.category == ItemCategory.Potion && item.type != ftype)
			{
				if (ownerSee)
					UI.DoQuickMessage(item.LabelThe() + " is replaced by " + (this.ftype < 0 ? "water" : "liquid") + " from the fountain.");
				item.UseUp();
				item = ftype.GenerateInactive(this.room);
				item.buc = BUC.Uncursed;
				owner.AddToInventory(item);
			} 
			else if (item.type.category == ItemCategory.Scroll && item.type.identifiedName != "blank paper")
			{
				// A scroll that is not already blank becomes blank paper with the same BUC.
				if (ownerSee)
					UI.DoQuickMessage(item.LabelThe() + " turns blank.");
				BUC b = item.buc;
				item.UseUp();
				item = Dungeon.ItemTypeNamed("blank paper", owner.rnd).GenerateInactive(this.room);
				item.buc = b;
				owner.AddToInventory(item);
			} 
			else if (item.type.category == ItemCategory.Coin)
			{
				// The wish strength is a quarter per coin, so 8 coins give 2.0; the coins are then
				// removed and used up.
				Player.DoWish("Fountain", "Make a wish!", "Not likely for a mere " + Util.PluralNumber(count, "coin"), (float)count * 0.25f, MaybeAppearAhead);
				owner.inventory.Remove(item, count).UseUp();
			}
			else if (item.type.category == ItemCategory.Weapon)
			{
				bool success = false;
				// Only fixed fountains affect weapons. Of the 12 rolls, six try Rust and fall back
				// to CorrodeOrRot, three try only CorrodeOrRot, one decay-proofs, one
				// erosion-proofs and 8 does nothing.
				if (this.ftype >= 0)
				{
					int roll = this.room.rnd.Next(12);
					switch (roll)
					{
					case 0:
					case 1: // Rust
					case 2:
					case 3:
					case 9:
					case 10:
						success = item.Rust();
						if (!success)
							success = item.CorrodeOrRot();
						break;
					case 4:
					case 5: // Corrode
					case 11:
						if (!success)
							success = item.CorrodeOrRot();
						break;
					case 6: // Decay-proof
						success = item.MakeDecayProof();
						break;
					case 7: // Erosion-proof
						success = item.MakeErosionProof();
						break;
					case 8: // Nothing
						break;
					}
				}
				if (!success)
					UI.DoQuickMessage("Nothing happens");
			}
			else
				UI.DoQuickMessage("Nothing happens");
		}
		// Charges fall on every dip, whether or not a nymph appeared.
		this.charges--;
		if (this.charges == 0)
			UI.DoQuickMessage("The fountain dries up.");
		this.UpdateParticles();
	}
	
	private void ActivateEffect(Creature target, GameObject effect)
	{
		Debug.Log("Fountain " + effect.name);
		EffectInput e = new EffectInput(target);
		e.Activate(effect);
	}
	
	private void UpdateParticles()
	{
		// -2 means the kind is not rolled yet, so nothing sprays.
		if (this.ftype == -2)
			this.emitter.emit = false;
		else if (this.charges == 0)
		{
			this.emitter.emit = false;
			// When dry, the renderer keeps only its first shared material and drops any further
			// slots.
			this.frenderer.sharedMaterials = new Material[1] { this.frenderer.sharedMaterial };
		}
		else
		{
			this.emitter.emit = true;
			// The spray shrinks with the charges left: 3 of 5 gives fs 0.6, so 0.36 of full energy
			// and 0.6 of full upward speed.
			float fs = (float)this.charges / (float)FountainWall.maxCharges;
			this.emitter.maxEnergy = FountainWall.energy * fs * fs;
			Vector3 v = this.emitter.localVelocity;
			v.y = FountainWall.yVelocity * fs;
			this.emitter.localVelocity = v;
			if (this.ftype >= 0 && this.ftypeKnown)
			{
				// Change color of particles if we know the color is specific
				ParticleAnimator pa = this.emitter.GetComponent<ParticleAnimator>();
				Color[] colAni = pa.colorAnimation;
				for (int i = 0; i < colAni.Length; ++i)
					colAni[i] *= fixedEffects[this.ftype].waterTint;
				pa.colorAnimation = colAni;
				this.emitter.renderer.material = this.knownParticle;
			}
		}
	}
	
	public override void Init()
	{
	}
	public override void Build()
	{
		// Only the first Build caches the emitter and renderer and replaces the prefab references
		// with instantiated copies; later calls only refresh the spray.
		if (!this.emitter)
		{
			this.emitter = this.GetComponentsInChildren<ParticleEmitter>(true)[0];
			this.frenderer = this.transform.Find("WallFountain").renderer;
			if (FountainWall.yVelocity == 0f)
			{
				FountainWall.energy = this.emitter.maxEnergy;
				FountainWall.yVelocity = this.emitter.localVelocity.y;
			}
			for (int i = 0; i < this.randomEffects.Length; ++i)
				this.randomEffects[i] = Dungeon.InstantiateEffect(this.randomEffects[i]);
			for (int i = 0; i < this.fixedEffects.Length; ++i)
				this.fixedEffects[i].effect = Dungeon.InstantiateEffect(this.fixedEffects[i].effect);
		}
		this.UpdateParticles();
	}
	
	public override void FirstEnabled()
	{
		// The kind draw spans both effect lists, and any value past the fixed ones becomes -1, so
		// with 4 fixed effects a draw of 5 gives a random-effect fountain.
		this.charges = this.room.rnd.Next(3, FountainWall.maxCharges + 1);
		int fountainType = this.room.rnd.Next(this.fixedEffects.Length + this.randomEffects.Length);
		if (fountainType >= this.fixedEffects.Length)
			fountainType = -1;
		this.ftype = fountainType;
		this.UpdateParticles();
	}
	public override void SerializeTo(TextTree t)
	{
		t.Add("type", this.ftype);
		t.Add("typeKnown", this.ftypeKnown);
		t.Add("charges", this.charges);
	}
	public override void Deserialize(TextTree t)
	{
		this.ftype = t.GetInt("type");
		this.ftypeKnown = t.GetBoolean("typeKnown");
		this.charges = t.GetInt("charges");
	}
	public override void PlayerEnter()
	{
	}
	public override IEnumerator Interact()
	{
		return Player.DoFountain(this);
	}
	public override float PushLights()
	{
		return 1.0f;
	}
	public override bool Quaffable()
	{
		return true;
	}
	public override void QuaffBy(Creature target)
	{
		// A dry fountain ends the drink before any time is spent.
		if (this.charges <= 0)
		{
			UI.DoQuickMessage("The fountain is dry.");
			return;
		}
		target.UseTime(0.5f);
		target.FaceDirectionAnimated(new Vector3(0, 0, 1));
		if (this.ftype == -1)
		{
			// A random-effect fountain picks a fresh effect on each drink, using the drinker's
			// random stream.
			this.ActivateEffect(target, this.randomEffects[target.rnd.Next(this.randomEffects.Length)]);
		}
		else
		{
			if (!this.ftypeKnown && target.IsPlayer())
				UI.DoQuickMessage(this.fixedEffects[this.ftype].message);
			this.ActivateEffect(target, this.fixedEffects[this.ftype].effect);
		}
		this.ftypeKnown = true;
		this.charges--;
		if (this.charges == 0)
			UI.DoQuickMessage("The fountain dries up.");
		this.UpdateParticles();
	}
}

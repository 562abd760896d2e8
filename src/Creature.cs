/*
 * Defines a Unity component for game creatures: shared tables of text, experience thresholds and
 * burden factors, followed by per-creature movement, animation, combat, equipment, intrinsic and
 * stat state. The constructor builds every IntrinsicState and Stat object and arranges them in the
 * fixed-order intrinsic, attackFormResistance and stats arrays. SerializeTo then walks those
 * arrays by position, so the saved keys depend on that order. Many fields are marked NonSerialized
 * for Unity but are still written out explicitly by SerializeTo, along with private fields such as
 * attackCycle, lycanthropeType and the sticking data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public partial class Creature : MonoBehaviour, SimpleIndexable {
	//Nutritional value of a corpse.
	public static float maxFoodStore = 1000f;

	//Description of what happens when you attack an appropriately resistant creature.
	static string[] attackFormResistanceDescription = {null, "resist(s) the fire", "resist(s) the cold", null, "ground(s) the shock", "neutralize(s) the poison", null, null, "stay(s) wide awake", "breathe(s) magically", "breathe(s) magically"};

	//Description of what happens when you attack an appropriately vulnerable creature.
	static string[] attackFormWeaknessDescription = {"brittle", "susceptible to fire", "susceptible to cold", "especially susceptible", "susceptible to shock", "susceptible to poison", "susceptible to magic", "susceptible to acid", "dreaming forever", "susceptible to water", "susceptible to suffocation"};

	//Some little adverbs describing encumberance level 
	static string[] burdenAdj = {"unencumbered", "burdened", "stressed", "strained", "overtaxed", "overloaded"};
	/// <summary>
	/// Six entries, like burdenAdj and the six-entry burden tables further down, giving a wording
	/// used for pets at each burden level.
	/// </summary>
	public static string[] burdenAdjPet = {"unencumbered", "burdened", "very burdened", "overloaded", "very overloaded", "totally overloaded"};

	//Registry of every creature ever born on the level!  Totally useful.
	[System.NonSerialized]
	static SimpleIndex<Creature> creatureIndex = new SimpleIndex<Creature>();

	//slow t the time scale in which sleeping creatures move around.
	[System.NonSerialized]
	public static float sleepAnimSpeed = 0.1f;

	//At what speed do creatures "want" to slide down a ladder if not manually climbing.
	public static float jumpSpeedMin = .5f;

	//Height range.
	public static float minCreatureZ = -.1f;
	/// <summary>
	/// Upper height limit; the separate passage limit below is lower (1.1 against 1.8).
	/// </summary>
	public static float maxCreatureZ = 1.8f;
	public static float maxCreatureZPassage = 1.1f;

	//At what XP level does a creature level up?
	public static int[] nextLevelXP = {0, 20, 40, 80, 160, 320, 640, 1280, 2560, 5120, 10000, 20000, 40000, 80000, 160000, 320000, 640000, 1280000, 2560000, 5120000, 10000000, 20000000, 30000000, 40000000, 50000000, 60000000, 70000000, 80000000, 90000000, 100000000, 150000000, 200000000, 300000000, 400000000, 500000000, 600000000, 700000000, 800000000, 900000000, 1000000000, 1100000000, 1200000000, 1300000000, 1400000000, 1500000000, 1600000000, 1700000000, 1800000000, 1900000000, 2000000000, 2010000000, 2020000000, 2030000000, 2040000000, 2050000000, 2060000000, 2070000000, 2080000000, 2090000000, 2100000000};

	//Names/comments associated with the six main char stats
	public static string[][] statTutes = {
			new string[] {"Strength helps you carry stuff. Although I think muscles are overrated.", "Strength helps you hit with melee weapons.", "Strength helps you kick open doors. If you like being noisy."},
			new string[] {"Dexterity helps you land a hit in combat.", "Dexterity helps you land a hit with ranged weapons."},
			new string[] {"Constitution helps you deal with poison and hunger. I wish I had a stomach.", "Constitution helps you carry heavy loads."},
			new string[] {"Intelligence helps you learn spells.", "Intelligence helps you cast spells."},
			new string[] {"Wisdom helps you learn and remember spells.", "Wisdom helps you remember spells."},
			new string[] {"Charisma helps you interact well with other creatures. But I discovered we are all ugly on the inside."}
		};

	//Have we not yet produced our first dead pet?
	public static bool firstDeadPet = true;

	//Where does the player begin at level start if it's just a staircase, relative to the down staircase.
	public static Vector3 petStartOffset = new Vector3(0, -1.1f, .5f);

	//The maximum time different stages of a spell's "learned" level have.
	public static float maxSpellKnowledgeTime = 7200f;

	//How much time each additional learned stage of a spell adds.
	public static float spellKnowledgeIncrement = 4000f;

	/// <summary>
	/// Unity does not serialize this field, but the constructor always creates it and SerializeTo
	/// writes it under "inventory".
	/// </summary>
	[System.NonSerialized]
	public Inventory inventory;
	int attackCycle;
	public Vector3 faceDirection = Vector3.zero;
	/// <summary>
	/// These three timers are written with Mathf.Infinity as the extra argument to Add, in the same
	/// way that -1, Neuter and Neutral are passed for fields that start at those values.
	/// </summary>
	float nextPolymorphTime;
	float nextTeleportTime;
	float nextLycanthropicTime;
	[System.NonSerialized]
	public int specialWallTriggerState = -1;
	[System.NonSerialized]
	public string characterName;
	[System.NonSerialized]
	public Sex sex = Sex.Neuter;
	[System.NonSerialized]
	public Alignment alignment = Alignment.Neutral;
	[System.NonSerialized]
	public MonsterType monsterType;
	/// <summary>
	/// Private but still saved by SerializeTo under "lycanthropeType".
	/// </summary>
	MonsterType lycanthropeType;
	[System.NonSerialized]
	public double time;
	public int xp;
	public int xpLevel = 1;
	/// <summary>
	/// Starts equal to xpLevel at 1; both are saved separately, along with xp.
	/// </summary>
	public int xpLevelBest = 1;
	public float hp;
	[System.NonSerialized]
	public int hpMax;
	[System.NonSerialized]
	public float mana;
	[System.NonSerialized]
	public int manaMax;
	[System.NonSerialized]
	public LearnedSpell[] spells = new LearnedSpell[0];
	[System.NonSerialized]
	public float nutrition = 380f;
	[System.NonSerialized]
	public int meatCount;
	/// <summary>
	/// Two independent random streams; SerializeTo writes both.
	/// </summary>
	[System.NonSerialized]
	public RandomStream rnd;
	[System.NonSerialized]
	public RandomStream invrnd;
	/// <summary>
	/// The sticking verbs and release time below are saved only while stuckTo refers to a live
	/// Unity object.
	/// </summary>
	string stuckVerb;
	string stickReleaseVerb;
	Creature[] stickers;
	Creature stuckTo;
	float stickReleaseTime;
	/// <summary>
	/// Starts at -1.
	/// </summary>
	int index = -1;

	//Animation names.
	string idleAnim;
	string idleTameAnim;
	public string idlePeacefulAnim;
	string sleepAnim;
	string paralysisAnim;
	string walkAnim;
	string jumpAnim;
	string fallAnim;
	string landAnim;
	string climbUpAnim;
	string climbDownAnim;
	string flyAnim;
	[System.NonSerialized]
	public string mountAnim;
	string dieAnim;
	string zapSelfAnim;
	string zapCircleAnim;
	string bowCircleAnim;
	string currentAttackAnim;
	public bool walkAnimationForLadderCrossing;
	public float idleAnimationSpeed = 1f;
	public float walkAnimationSpeed = 1f;
	public float jumpAnimationSpeed = 1.15f;
	public float landAnimationSpeed = 1f;
	public float climbAnimationSpeed = 1f;
	public float flyAnimationSpeed = 1f;
	public float dieAnimationSpeed = 1f;
	/// <summary>
	/// Unlike the other animation speeds above, this one has no initializer and starts at 0.
	/// </summary>
	float attackAnimationSpeed;
	public float pushPower = 2f;

	[System.NonSerialized]
	public bool climbZone;
	[System.NonSerialized]
	public Room climbZoneRoomAbove;
	[System.NonSerialized]
	public Room climbZoneRoomBelow;
	[System.NonSerialized]
	public float climbZoneX;
	[System.NonSerialized]
	public bool climbZoneTop;
	[System.NonSerialized]
	public bool climbZoneBottom;
	float climbDir;
	[System.NonSerialized]
	public SpecialWalls specialWalls;
	bool atDoor;

	[System.NonSerialized]
	public Vector2 control = Vector2.zero;
	[System.NonSerialized]
	public bool controlRest = true;
	[System.NonSerialized]
	public bool controlJump;
	[System.NonSerialized]
	public bool controlAttackReady;
	[System.NonSerialized]
	public bool controlAttackNow;
	[System.NonSerialized]
	public Attack controlAttack;
	[System.NonSerialized]
	public int controlAttackNumber;
	Attack attack;
	int attackNumber;
	[System.NonSerialized]
	public Item controlAttackItem;
	Item attackItem;
	[System.NonSerialized]
	public Item controlAttackLauncher;
	Item attackLauncher;
	[System.NonSerialized]
	public Creature controlAttackTarget;
	Creature attackTarget;
	[System.NonSerialized]
	public bool attacking;
	[System.NonSerialized]
	public float attackTimeRemaining;
	[System.NonSerialized]
	public float attackTimePoint;
	Door nearbyDoor;
	[System.NonSerialized]
	public int flowFlag;
	[System.NonSerialized]
	public string[] tags;

	[System.NonSerialized]
	public Item[] equipmentSlots;
	[System.NonSerialized]
	public Transform[] equipmentSlotTransform;
	[System.NonSerialized]
	public SkinnedMeshRenderer[] equipmentSlotSMR;
	[System.NonSerialized]
	public Mesh[] equipmentSlotMesh;
	[System.NonSerialized]
	public Material[] equipmentSlotMaterial0;
	[System.NonSerialized]
	public Material[] equipmentSlotMaterial1;
	[System.NonSerialized]
	public Item equippedProjectiles;
	public Mesh helmedHair;
	[System.NonSerialized]
	public Mesh unhelmedHair;

	/// <summary>
	/// Indexed by burden level 0 to 5. The first increase message is empty, since nothing rises
	/// into level 0, and the last decrease message is empty, since nothing drops into level 5.
	/// </summary>
	string[] burdenInc = {"", "Your movements are slowed slightly because of your load.", "You rebalance your load. Movement is difficult.", "You stagger under your load. Movement is very hard.", "You can barely move a handspan with this load!", "You cannot move with your load."};
	string[] burdenDec = {"Your movements are now unencumbered.", "Your movements are only slowed slightly because of your load.", "You rebalance your load. Movement is still difficult.", "You stagger under your load. Movement is still very hard.", "You manage to barely stand. Movement is still extremely difficult.", ""};
	/// <summary>
	/// Three speed levels; entry 1 pairs a 1.3333 speed factor with a 0.875 time scale.
	/// </summary>
	float[] speedSpeed = {1f, 1.3333f, 1.6666f};
	float[] speedTimeScale = {1f, 0.875f, 0.8f};
	/// <summary>
	/// At burden level 2, the burdenSpeed, burdenTimeScale and burdenToHit tables give a 0.5 speed
	/// factor, a 1.4 time scale and a -3 to-hit. Level 5 has 0 speed, matching the "You cannot
	/// move" message.
	/// </summary>
	float[] burdenSpeed = {1f, 0.85f, 0.5f, 0.25f, 0.125f, 0f};
	float[] burdenTimeScale = {1f, 1.08f, 1.4f, 1.6f, 1.8f, 2f};
	int[] burdenToHit = {0, -1, -3, -5, -20, -20};

	/// <summary>
	/// Fixed at three tool entries.
	/// </summary>
	[System.NonSerialized]
	public Item[] tool = new Item[3];
	[System.NonSerialized]
	public Shielding shielding = Shielding.None;

	CharacterController controller;
	Animation _animation;
	CharacterState _characterState;
	public float walkSpeed = 2f;
	public float climbSpeed = 2f;
	public float inAirControlAcceleration = 3f;
	public float jumpHeight = 0.5f;
	public float gravity = 20f;
	public float speedSmoothing = 10f;
	public float rotateSpeed = 500f;
	public bool canJump = true;
	float jumpRepeatTime = 0.05f;
	float jumpTimeout = 0.15f;
	float groundedTimeout = 0.3f;
	Vector3 moveDirection = Vector3.zero;
	float verticalSpeed;
	float moveSpeed;
	Vector3 faceDirectionTarget;
	[System.NonSerialized]
	public float propel;
	CollisionFlags collisionFlags;
	bool jumpInProgress;
	bool jumpReachedApex;
	/// <summary>
	/// The jump timestamps start at negative values rather than 0.
	/// </summary>
	float lastJumpButtonTime = -10f;
	float lastJumpTime = -1f;
	float lastJumpStartHeight;
	Vector3 inAirVelocity = Vector3.zero;
	float lastGroundedTime;
	/// <summary>
	/// Public tuning value, 0.25 by default; climbZOffset below starts at 0.
	/// </summary>
	public float fixedZ = 0.25f;
	public float climbZOffset;

	[System.NonSerialized]
	public static Dictionary<AnimationClip, bool> soundsDoneForAnimation;
	[System.NonSerialized]
	public bool started;
	public Material sweepMaterial;
	GameObject sweep;
	[System.NonSerialized]
	static Transform sweepParent;
	bool noSweeps;
	Vector2 stunDirection = new Vector2(1, 1);
	Vector3 hitNormal;
	public bool speciallyAnimated;
	bool zapping;
	[System.NonSerialized]
	public Hunger hungerStatus = Hunger.NotHungry;
	public bool showHits;
	[System.NonSerialized]
	public GameObject standingOnObject;

	/// <summary>
	/// Private and unset in the shown code, yet SerializeTo reads its Length whenever hp is not
	/// above 0.
	/// </summary>
	RagdollInfo[] ragdollInfo;
	public GameObject deathReplacement;
	public bool deathReplacementKeepChildren = true;
	public GameObject killedEffect;
	/// <summary>
	/// Starts at -100 rather than 0.
	/// </summary>
	float ragdolledTime = -100f;
	public RagdollJointType ragdollJointType = RagdollJointType.Skeletal;
	public int ragdollSwingLimit = 20;
	public float ragdollSpringForce = 100f;
	public Vector3 ragdollAxis = new Vector3(0, 1, 0);
	public float ragdollDamper = 10f;
	public float ragdollMaxDistance = 0.4f;
	bool ragdollKinematicized;

	[System.NonSerialized]
	public IntrinsicState sickness;
	[System.NonSerialized]
	public IntrinsicState blindness;
	[System.NonSerialized]
	public IntrinsicState hallucination;
	[System.NonSerialized]
	public IntrinsicState confusion;
	[System.NonSerialized]
	public IntrinsicState paralysis;
	[System.NonSerialized]
	public IntrinsicState sleep;
	[System.NonSerialized]
	public IntrinsicState alert;
	[System.NonSerialized]
	public IntrinsicState petrification;
	[System.NonSerialized]
	public IntrinsicState invisibility;
	[System.NonSerialized]
	public IntrinsicState seeInvisible;
	[System.NonSerialized]
	public IntrinsicState speed;
	[System.NonSerialized]
	public IntrinsicState levitation;
	[System.NonSerialized]
	public bool levitationStoppable;
	[System.NonSerialized]
	public IntrinsicState polymorph;
	[System.NonSerialized]
	public IntrinsicState stun;
	[System.NonSerialized]
	public IntrinsicState fireResistance;
	[System.NonSerialized]
	public IntrinsicState poisonResistance;
	[System.NonSerialized]
	public IntrinsicState confusionResistance;
	[System.NonSerialized]
	public IntrinsicState coldResistance;
	[System.NonSerialized]
	public IntrinsicState shockResistance;
	[System.NonSerialized]
	public IntrinsicState polymorphControl;
	[System.NonSerialized]
	public IntrinsicState telepathy;
	[System.NonSerialized]
	public IntrinsicState stealth;
	[System.NonSerialized]
	public IntrinsicState jumping;
	[System.NonSerialized]
	public IntrinsicState waterWalking;
	[System.NonSerialized]
	public IntrinsicState fumbling;
	[System.NonSerialized]
	public IntrinsicState reflection;
	[System.NonSerialized]
	public IntrinsicState displacement;
	[System.NonSerialized]
	public IntrinsicState lifeSaving;
	[System.NonSerialized]
	public IntrinsicState magicalBreathing;
	[System.NonSerialized]
	public IntrinsicState slowDigestion;
	[System.NonSerialized]
	public IntrinsicState sleepiness;
	[System.NonSerialized]
	public IntrinsicState polymorphPrevention;
	[System.NonSerialized]
	public IntrinsicState burden;
	[System.NonSerialized]
	public IntrinsicState foodConsumption;
	[System.NonSerialized]
	public IntrinsicState peace;
	[System.NonSerialized]
	public IntrinsicState protection;
	[System.NonSerialized]
	public IntrinsicState flee;
	[System.NonSerialized]
	public IntrinsicState sleepResistance;
	[System.NonSerialized]
	public IntrinsicState teleportitis;
	[System.NonSerialized]
	public IntrinsicState teleportControl;
	[System.NonSerialized]
	public IntrinsicState tame;
	[System.NonSerialized]
	public IntrinsicState strangulation;
	[System.NonSerialized]
	public IntrinsicState reading;
	[System.NonSerialized]
	public IntrinsicState infravision;
	[System.NonSerialized]
	public IntrinsicState cancellation;
	[System.NonSerialized]
	public IntrinsicState conflict;
	[System.NonSerialized]
	public IntrinsicState dweomery;
	[System.NonSerialized]
	public IntrinsicState frozen;
	[System.NonSerialized]
	public IntrinsicState[] intrinsic;
	/// <summary>
	/// Parallel to attackFormResistanceDescription, with null at the same positions (0, 3, 6, 7)
	/// where that table has no text. Positions 9 and 10 both use magicalBreathing, matching their
	/// identical "breathe(s) magically" texts.
	/// </summary>
	IntrinsicState[] attackFormResistance;
	public Vector3 intrinsicVisualPosition = Vector3.zero;
	public Vector3 intrinsicVisualRotation = Vector3.zero;

	[System.NonSerialized]
	public Stat STR = new Stat(StatType.STR, "strength", "strong", "weak", 18);
	[System.NonSerialized]
	public Stat DEX = new Stat(StatType.DEX, "dexterity", "agile", "clumsy", 18);
	[System.NonSerialized]
	public Stat CON = new Stat(StatType.CON, "constitution", "tough", "fragile", 18);
	[System.NonSerialized]
	public Stat INT = new Stat(StatType.INT, "intelligence", "smart", "stupid", 18);
	[System.NonSerialized]
	public Stat WIS = new Stat(StatType.WIS, "wisdom", "wise", "foolish", 18);
	[System.NonSerialized]
	public Stat CHA = new Stat(StatType.CHA, "charisma", "charismatic", "shy", 18);
	[System.NonSerialized]
	public Stat toHit = new Stat(StatType.ToHit);
	[System.NonSerialized]
	public Stat armour = new Stat(StatType.AC, "armour");
	[System.NonSerialized]
	public Stat damageBonus = new Stat(StatType.DamageBonus);
	[System.NonSerialized]
	public Stat magicRes = new Stat(StatType.MR, "magic resistance");
	[System.NonSerialized]
	public Stat regeneration = new Stat(StatType.Regeneration, "regeneration");
	[System.NonSerialized]
	public Stat magicRegeneration = new Stat(StatType.MagicRegeneration, "magic regeneration");
	[System.NonSerialized]
	public Stat[] stats;

	public Room currentRoom;
	[System.NonSerialized]
	public static Creature lastNounCreature;
	Item lastSkillMessageItem;
	Item lastTwoHandPenaltyWeapon;
	bool gaveStuckMessage;
	Transform hsHead;
	StartRoomMode startRoomMode = StartRoomMode.Wait;
	[System.NonSerialized]
	public float startRoomForwardness;
	[System.NonSerialized]
	public Item targetItem;
	[System.NonSerialized]
	public Creature targetCreature;
	[System.NonSerialized]
	public Vector3 targetLocation;
	GameObject hallucinatedForm;
	Visibility roomVis = Visibility.Light;
	AlternateMaterials[] alternateMaterials;
	SpecialVisualization specialVisualization = SpecialVisualization.None;
	Renderer[] otherRenderers;
	Material[] otherRendererMaterials;
	Material specialMaterial;
	Material specialParticleMaterial;
	bool doingTeleportVisual;
	public GameObject[] activationOrder;
	public bool activationOrderAddChildren = true;
	public bool activationResetLocalTransform = true;
	Vector3[] initialPosition;
	Quaternion[] initialRotation;
	public GameObject[] optionalParts;
	public CreatureCustomization[] customizations;
	public RandomColorSpec[] randomizedColors;
	[System.NonSerialized]
	public int randomMaterialIndex;
	public Renderer randomizedRenderer;
	public NameAndMaterial[] randomizedMaterials;
	[System.NonSerialized]
	public Creature faceEnemy;
	public float faceEnemyRange = 7f;
	public float faceEnemyMaxAngle = 30f;
	public Transform faceEnemyWith;
	public Vector3 faceEnemyForward = new Vector3(0, 0, 0);
	public bool jiggleParts = true;
	public JiggleInfo[] jiggleInfo = new JiggleInfo[0];
	float hitJiggle;
	float jiggleTime;
	DetectionType detectionType = DetectionType.None;
	ESP esp;
	[System.NonSerialized]
	public GameObject carriedLight;
	public Transform saddle;
	public Transform riderSpine;
	public Vector3 riderSpineUp = new Vector3(0, 0, -90);
	[System.NonSerialized]
	public Creature mount;
	[System.NonSerialized]
	public Creature rider;
	Interactive[] nearbyInteractives;
	/// <summary>
	/// Number of main stats, which lead the stats array.
	/// </summary>
	public const int nNormalStats = 6;
	[System.NonSerialized]
	public CreatureLogger logger;

	/// <summary>
	/// Runs when the component instance is created, before any Unity callbacks. It constructs every
	/// IntrinsicState with this creature as owner, then builds the lookup arrays from those same
	/// objects, so each array entry and its named field refer to one shared instance.
	/// </summary>
	public Creature() {
		inventory = new Inventory(this);
		sickness = new IntrinsicState(this, Intrinsic.Sickness);
		blindness = new IntrinsicState(this, Intrinsic.Blindness);
		hallucination = new IntrinsicState(this, Intrinsic.Hallucination);
		confusion = new IntrinsicState(this, Intrinsic.Confusion);
		paralysis = new IntrinsicState(this, Intrinsic.Paralysis);
		sleep = new IntrinsicState(this, Intrinsic.Sleep);
		alert = new IntrinsicState(this, Intrinsic.Alertness);
		petrification = new IntrinsicState(this, Intrinsic.Petrification);
		invisibility = new IntrinsicState(this, Intrinsic.Invisibility);
		seeInvisible = new IntrinsicState(this, Intrinsic.SeeInvisible);
		speed = new IntrinsicState(this, Intrinsic.Speed);
		levitation = new IntrinsicState(this, Intrinsic.Levitation);
		polymorph = new IntrinsicState(this, Intrinsic.Polymorph);
		stun = new IntrinsicState(this, Intrinsic.Stun);
		fireResistance = new IntrinsicState(this, Intrinsic.FireResistance);
		poisonResistance = new IntrinsicState(this, Intrinsic.PoisonResistance);
		confusionResistance = new IntrinsicState(this, Intrinsic.ConfusionResistance);
		coldResistance = new IntrinsicState(this, Intrinsic.ColdResistance);
		shockResistance = new IntrinsicState(this, Intrinsic.ShockResistance);
		polymorphControl = new IntrinsicState(this, Intrinsic.PolymorphControl);
		telepathy = new IntrinsicState(this, Intrinsic.Telepathy);
		stealth = new IntrinsicState(this, Intrinsic.Stealth);
		jumping = new IntrinsicState(this, Intrinsic.Jumping);
		waterWalking = new IntrinsicState(this, Intrinsic.WaterWalking);
		fumbling = new IntrinsicState(this, Intrinsic.Fumbling);
		reflection = new IntrinsicState(this, Intrinsic.Reflection);
		displacement = new IntrinsicState(this, Intrinsic.Displacement);
		lifeSaving = new IntrinsicState(this, Intrinsic.LifeSaving);
		magicalBreathing = new IntrinsicState(this, Intrinsic.MagicalBreathing);
		slowDigestion = new IntrinsicState(this, Intrinsic.SlowDigestion);
		sleepiness = new IntrinsicState(this, Intrinsic.Sleepiness);
		polymorphPrevention = new IntrinsicState(this, Intrinsic.PolymorphPrevention);
		burden = new IntrinsicState(this, Intrinsic.Burden);
		foodConsumption = new IntrinsicState(this, Intrinsic.FoodConsumption);
		peace = new IntrinsicState(this, Intrinsic.Peace);
		protection = new IntrinsicState(this, Intrinsic.Protection);
		flee = new IntrinsicState(this, Intrinsic.Flee);
		sleepResistance = new IntrinsicState(this, Intrinsic.SleepResistance);
		teleportitis = new IntrinsicState(this, Intrinsic.Teleportitis);
		teleportControl = new IntrinsicState(this, Intrinsic.TeleportControl);
		tame = new IntrinsicState(this, Intrinsic.Tameness);
		strangulation = new IntrinsicState(this, Intrinsic.Strangulation);
		reading = new IntrinsicState(this, Intrinsic.Reading);
		infravision = new IntrinsicState(this, Intrinsic.Infravision);
		cancellation = new IntrinsicState(this, Intrinsic.Cancellation);
		conflict = new IntrinsicState(this, Intrinsic.Conflict);
		dweomery = new IntrinsicState(this, Intrinsic.Dweomery);
		frozen = new IntrinsicState(this, Intrinsic.Frozen);
		// Positions here set the "intrinsics" keys written by SerializeTo; new intrinsics must be
		// appended to keep the existing keys.
		intrinsic = new IntrinsicState[] {sickness, blindness, hallucination, confusion, paralysis, sleep, petrification, invisibility, seeInvisible, speed, levitation, fireResistance, polymorph, polymorphControl, stun, telepathy, poisonResistance, confusionResistance, stealth, jumping, waterWalking, fumbling, reflection, displacement, lifeSaving, magicalBreathing, slowDigestion, sleepiness, polymorphPrevention, alert, burden, foodConsumption, coldResistance, shockResistance, peace, protection, flee, sleepResistance, teleportitis, teleportControl, tame, strangulation, reading, infravision, cancellation, conflict, dweomery, frozen};
		// Eleven entries, lined up with the two attack-form description tables.
		attackFormResistance = new IntrinsicState[] {null, fireResistance, coldResistance, null, shockResistance, poisonResistance, null, null, sleepResistance, magicalBreathing, magicalBreathing};
		// Positions 6 to 8 are left null; SerializeTo skips them, so toHit is saved under key "9"
		// and magicRegeneration under "14".
		stats = new Stat[] {STR, DEX, CON, INT, WIS, CHA, null, null, null, toHit, armour, damageBonus, magicRes, regeneration, magicRegeneration};
	}

	/// <summary>
	/// Writes this creature's persistent state into the given tree and returns that same tree.
	/// Nested data goes into child nodes from Add, and the collections are keyed by their array
	/// position.
	/// </summary>
	public virtual TextTree SerializeTo (TextTree t) {
		// Labels the node with the creature's description before any fields are added.
		t.SetComment(LabelA());
		t.Add("transform", transform);
		inventory.SerializeTo(t.Add("inventory"));
		t.Add("attackCycle", attackCycle);
		t.Add("faceDirection", faceDirection);
		t.Add("nextPolymorphTime", nextPolymorphTime, Mathf.Infinity);
		t.Add("nextTeleportTime", nextTeleportTime, Mathf.Infinity);
		t.Add("nextLycanthropicTime", nextLycanthropicTime, Mathf.Infinity);
		t.Add("specialWallTriggerState", specialWallTriggerState, -1);
		t.Add("monsterType", monsterType);
		t.Add("characterName", characterName);
		// Enums are stored as ints, each passed with its starting value as the extra argument.
		t.Add("sex", (int) sex, (int) Sex.Neuter);
		t.Add("alignment", (int) alignment, (int) Alignment.Neutral);
		t.AddCommaList("tags", tags);
		t.Add("levitationStoppable", levitationStoppable);
		t.Add("lycanthropeType", lycanthropeType);
		t.Add("time", time);
		t.Add("xp", xp);
		t.Add("xpLevel", xpLevel);
		t.Add("xpLevelBest", xpLevelBest);
		// Every intrinsic is written, each under its position in the intrinsic array: "0" for
		// sickness, "1" for blindness, and so on.
		TextTree itt = t.Add("intrinsics");
		int iIndex = 0;
		foreach(IntrinsicState iT in intrinsic) {
			TextTree itempT = itt.Add(iIndex.ToString());
			iT.SerializeTo(itempT);
			iIndex++;
		}
		TextTree stt = t.Add("stats");
		// Null slots are skipped, but the remaining stats keep their array position as key, so
		// keys jump from "5" to "9".
		for(int statIndex = 0; statIndex < stats.Length; statIndex++) if(stats[statIndex] != null) { TextTree stempT = stt.Add(statIndex.ToString()); stats[statIndex].SerializeTo(stempT); }
		t.Add("hp", hp);
		t.Add("hpMax", hpMax);
		t.Add("mana", mana);
		t.Add("manaMax", manaMax);
		TextTree spt = t.Add("spells");
		// The count is written before the numbered entries, so a reader can size the array first;
		// with no spells only "count" = 0 appears.
		spt.Add("count", spells.Length);
		iIndex = 0;
		foreach(LearnedSpell lT in spells) {
			TextTree ltempT = spt.Add(iIndex.ToString());
			lT.SerializeTo(ltempT);
			iIndex++;
		}
		t.Add("nutrition", nutrition);
		t.Add("meatCount", meatCount);
		t.Add("rnd", rnd);
		t.Add("invrnd", invrnd);
		// References to other creatures and the target item are written as values in their own
		// right, next to the plain target location.
		t.Add("stuckTo", stuckTo);
		t.Add("mount", mount);
		t.Add("targetItem", targetItem);
		t.Add("targetCreature", targetCreature);
		t.Add("targetLocation", targetLocation);
		// Unity's implicit bool is false for both null and destroyed objects, so the three
		// sticking fields are omitted unless the creature is attached to a live one.
		if(stuckTo) {
			t.Add("stuckVerb", stuckVerb);
			t.Add("stickReleaseVerb", stickReleaseVerb);
			t.Add("stickReleaseTime", stickReleaseTime);
		}
		// The negated test also matches a NaN hp, which hp <= 0 would not, so any non-positive or
		// NaN hp saves ragdoll poses.
		if(!(hp > 0)) {
			TextTree ragt = t.Add("rigidbodies");
			// Adds "awake" only when the first ragdoll body exists and is non-kinematic, that is,
			// when physics is still simulating it.
			if(ragdollInfo.Length > 0 && ragdollInfo[0].rigidbody && !ragdollInfo[0].rigidbody.isKinematic) ragt.Add("awake", true);
			foreach(RagdollInfo info in ragdollInfo) {
				// Entries that are null, or whose GameObject has been destroyed, are skipped.
				if(info != null) if(info.gameObject) {
					Transform ragObject = info.gameObject.transform;
					// The key is the body's transform path under this creature with spaces turned
					// into underscores, so a part named "Left Hip" is keyed with "Left_Hip". Its
					// transform is stored as the value.
					ragt.Add(Util.TransformPath(transform, ragObject).Replace(" ", "_"), ragObject);
				}
			}
		}
		// Written only when color specs exist; each result is keyed by its index in
		// randomizedColors.
		if(randomizedColors.Length > 0) {
			TextTree rct = t.Add("randomizedColors");
			for(int i = 0; i < randomizedColors.Length; i++)
				rct.Add(i.ToString(), randomizedColors[i].result);
		}
		// Saves the chosen random material index so a reload can pick the same material.
		t.Add("randomMaterialIndex", randomMaterialIndex);
		// Stored as an int, with DetectionType.None passed as the extra argument, matching its
		// starting value.
		t.Add("detectionType", (int) detectionType, (int) DetectionType.None);
		return t;
	}
}

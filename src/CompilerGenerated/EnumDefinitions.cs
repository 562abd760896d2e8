/*
 * Declares the shared enumerations and two small interfaces used across the game for alignment,
 * damage, items, intrinsics, menus, creatures, skills, stats and sound placement. Every enum is
 * marked Serializable. Apart from the few with explicit values, each numbers its members from zero
 * in declaration order, so inserting or reordering a member changes the integer behind every
 * member after it. A few enums carry a counting member whose value equals the number of members
 * declared before it.
 */
using System;

[Serializable]
public enum Alignment
{
	LawfulGood,
	ChaoticGood,
	Neutral,
	LawfulEvil,
	ChaoticEvil,
}

[Serializable]
public enum AttackForm
{
	Physical,
	Fire,
	Cold,
	Irresistable,
	Shock,
	Poison,
	Magic,
	Acid,
	Sleep,
	Drown,
	Suffocate,
}

[Serializable]
public enum AttackType
{
	Weapon,
	Bodily,
	Magic,
	Irresistable,
	Gaze,
}

[Serializable]
public enum BUC
{
	/// <summary>
	/// None is the zero value, so a BUC field left at its default reads as None rather than any of
	/// the three blessing states.
	/// </summary>
	None,
	Blessed,
	Uncursed,
	Cursed,
}

[Serializable]
public enum BarButtonUsage
{
	Never,
	Always,
	InInventory,
	OutsideInventory,
	ConfirmCancel,
}

[Serializable]
public enum BillingAvailability
{
	Unknown,
	NotAvailable,
	Available,
}

[Serializable]
public enum Branch
{
	/// <summary>
	/// None is 0 and the default, while All is 1.
	/// </summary>
	None,
	All,
	Main,
	GnomishMines,
	CrystalCaves,
	FortLudios,
	Ufo,
}

[Serializable]
public enum ButtonBarType
{
	Normal,
	Inventory,
	ConfirmCancel,
}

[Serializable]
public enum CastSty
{
	Self,
	Direction,
	Target,
}

[Serializable]
public enum ConfirmCancelState
{
	Waiting,
	Confirm,
	Cancel,
}

/// <summary>
/// Implementers receive text through Log and are asked to drop what they have collected through
/// ClearLog.
/// </summary>
public interface CreatureLogger
{
	void Log(string s);
	void ClearLog();
}

[Serializable]
public enum CustomerStatus
{
	Unmet,
	Neutral,
	Good,
	Bad,
}

[Serializable]
public enum DetectionType
{
	None,
	Telepathic,
	Permanent,
}

[Serializable]
public enum DoorBypass
{
	None,
	Open,
	PassThrough,
	OozeThrough,
}

[Serializable]
public enum EditorHost
{
	LocalServer,
	ProductionServer,
	PreviewServer,
}

[Serializable]
public enum EnchantAffectWhat
{
	CreaturesAndItems,
	ItemsOnly,
}

[Serializable]
public enum EnchantStyle
{
	None,
	EquipTime,
	Charge,
	Bonus,
	Freshness,
}

[Serializable]
public enum EquipResult
{
	/// <summary>
	/// Success is the zero value, so an EquipResult left at its default reads as Success; every
	/// other member names a reason equipping did not happen.
	/// </summary>
	Success,
	NoSlot,
	FullSlot,
	FullSlots,
	TooHeavy,
	LauncherBlocked,
	RobeTangle
}

[Serializable]
public enum FocusMode
{
	AutoOn,
	AutoOnThenStayOn,
	AlwaysOn,
}

[Serializable]
public enum GameMode
{
	Single,
	CoOp,
	Compete,
}

[Serializable]
public enum Hunger
{
	/// <summary>
	/// Values rise from 0 for Oversatiated to 6 for Starved, so a larger value is a later stage in
	/// this listed order.
	/// </summary>
	Oversatiated,
	Satiated,
	NotHungry,
	Hungry,
	Weak,
	Fainting,
	Starved,
}

[Serializable]
public enum ImageUrlType
{
	Custom,
	GravatarOrWavatar,
	Identicon,
	MonsterID,
	Wavatar,
	Retro,
}

[Serializable]
public enum Intrinsic
{
	/// <summary>
	/// Sickness is 0 and Frozen, the last, is 47; members appended after Frozen leave all existing
	/// values unchanged.
	/// </summary>
	Sickness,
	Blindness,
	Hallucination,
	Confusion,
	Paralysis,
	Sleep,
	Petrification,
	Invisibility,
	SeeInvisible,
	Speed,
	Levitation,
	FireResistance,
	Polymorph,
	PolymorphControl,
	Stun,
	Telepathy,
	PoisonResistance,
	ConfusionResistance,
	Stealth,
	Jumping,
	WaterWalking,
	Fumbling,
	Reflection,
	Displacement,
	LifeSaving,
	MagicalBreathing,
	SlowDigestion,
	Sleepiness,
	PolymorphPrevention,
	Alertness,
	Burden,
	FoodConsumption,
	ColdResistance,
	ShockResistance,
	Peace,
	Protection,
	Flee,
	SleepResistance,
	Teleportitis,
	TeleportControl,
	Tameness,
	Strangulation,
	Reading,
	Infravision,
	Cancellation,
	Conflict,
	Dweomery,
	Frozen,
}

[Serializable]
public enum ItemCategory
{
	Coin,
	Gem,
	Potion,
	Scroll,
	Spellbook,
	Wand,
	Ring,
	Amulet,
	Helm,
	Cloak,
	Boots,
	Gauntlets,
	Suit,
	Shield,
	Weapon,
	Robe,
	Container,
	Tool,
	Food,
	Clothes,
	EyeWear,
}

[Serializable]
public enum ItemMaterialType
{
	/// <summary>
	/// Unknown is 0 and the default. The underscore entries hold their slots, so Glass is 9, Stone
	/// 11 and Wood 17 only while every entry above them stays in place.
	/// </summary>
	Unknown,
	Iron,
	Bronze,
	Silver,
	Gold,
	Mithril,
	___Metal6,
	___Metal7,
	___Metal8,
	Glass,
	Crystal,
	Stone,
	___Mineral4,
	___Mineral5,
	___Mineral6,
	___Mineral7,
	___Mineral8,
	Wood,
	Leather,
	FoodProcessed,
	Cloth,
	Paper,
	Bone,
	Feather,
	Oil,
	FoodPlant,
	FoodMeat,
}

[Serializable]
public enum ItemUse
{
	Useful,
	HarmOther,
	HelpSelf,
	SaveSelf,
	EmergencySaveSelf,
	EmergencySuicide,
	HelpOther,
}

[Serializable]
public enum LevitationFreeWill
{
	Unchanged,
	Yes,
	No,
}

[Serializable]
public enum Menu
{
	None,
	Main,
	Starting,
	Loading,
	Help,
	Options,
	OptionsVideo,
	OptionsAudio,
	OptionsGame,
	OptionsControls,
	ShowPreviewLevel,
	News,
	QuitConfirm,
	ChooseGame,
	Multiplayer,
	MultiplayerSetup,
	Error,
	DeleteGame,
	VersionError,
	SendGame,
	BugReport,
	Networking,
	AdvancedNetworkSetup,
	HighScores,
	GuildHighScores,
	GuildFriendHighScores,
	UserHighScores,
	GuildHall,
	GuildNews,
	GuildWishCouncil,
	GuildFriends,
	AddFriend,
	EditFriend,
	FriendInteractLive,
	JoinGuild,
	JoinGuildFriend,
	JoinGuildFromWazCreature,
	Store,
	StoreHistory,
	PayToProceed,
	Purchasing,
	CDKey,
	WaitingForPaypal,
	EnterGuildInfo,
	EnterGuildInfoFromWazCreature,
	Credits,
}

[Serializable]
public enum MenuAlign
{
	Top,
	Bottom,
	Center,
	CenterVFull,
	Full,
	IconList,
	InformationMode,
	BottomDoNotOverlap,
	Left,
	Right,
}

/// <summary>
/// Implemented by objects that draw their own extra interface content when DoGUI is called.
/// </summary>
public interface MessageExtra
{
	void DoGUI();
}

[Serializable]
public enum PickUpMode
{
	Instant,
	Quick,
	Full,
}

[Serializable]
public enum Race
{
	Amoeboid,
	Aquator,
	Arachnid,
	Bat,
	Bird,
	Canine,
	Construct,
	Deity,
	Dragon,
	Dwarf,
	Elemental,
	Fairy,
	Feline,
	Fungus,
	Gargoyle,
	Giant,
	Gnome,
	Goblin,
	Human,
	Insect,
	Kobold,
	Leprechaun,
	Machine,
	MajorDemon,
	Mimic,
	MindFlayer,
	MinorDemon,
	Mold,
	Nymph,
	Ogre,
	Orc,
	Quadruped,
	Rodent,
	Snake,
	Spheroid,
	Troll,
	Vortex,
	
	/// <summary>
	/// NRaces equals 37, the count of races above it, and moves up whenever a race is inserted
	/// before it. None is pinned at 10000 so it stays outside the 0 to NRaces range however many
	/// races are added.
	/// </summary>
	NRaces,
	
	None = 10000,
}

[Serializable]
public enum RiderRequirement
{
	NotNeeded,
	InactiveWithout,
}

[Serializable]
public enum RiderScale
{
	Never,
	Goblin,
	Human,
	Giant,
}

[Serializable]
public enum RoomConnectionConstraint
{
	Any,
	LeftOnly,
	RightOnly,
	LeftRightOnly,
}

[Serializable]
public enum RoomLighting
{
	None,
	Original,
	MagicLight,
	MagicDark,
}

[Serializable]
public enum SelectedPlayerFunctions
{
	Identify,
	Wish,
	Charge,
	ControlledTeleport,
	RevealMap,
	ForgetMap,
}

[Serializable]
public enum SelectionType
{
	None,
	Single,
	Multiple,
	MultipleWithCounts,
}

[Serializable]
public enum SelectorType
{
	Basic,
	Advanced,
}

[Serializable]
public enum ServerVersion
{
	Unknown,
	Stable,
	Beta,
	Next,
	Old,
	OldSave,
	Emergency,
}

[Serializable]
public enum Sex
{
	Neuter,
	Male,
	Female,
	Either,
}

[Serializable]
public enum Shielding
{
	None,
	Front,
}

[Serializable]
public enum ShopBuyType
{
	Nothing,
	SameTypes,
	Anything,
}

[Serializable]
public enum ShopMode
{
	None,
	Buy,
	Sell,
	Take,
	Services,
}

[Serializable]
public enum Skill
{
	/// <summary>
	/// None is 0 and Bows is 12; the three underscore entries fill 13 to 15.
	/// </summary>
	None,
	LifeSpells,
	DeathSpells,
	LightSpells,
	DarkSpells,
	Knives,
	Swords,
	Greatswords,
	Backswords,
	Axes,
	Clubs,
	Polearms,
	Bows,
	___Weapons9,
	___Skill14,
	___Skill15,
}

[Serializable]
public enum SkillLevel
{
	/// <summary>
	/// Levels rise from 0 for Unlearnable to 6 for GrandMaster.
	/// </summary>
	Unlearnable,
	Unskilled,
	Basic,
	Skilled,
	Expert,
	Master,
	GrandMaster,
}

[Serializable]
public enum SoundEffectPosition
{
	Activator,
	Target,
	Item,
}

[Serializable]
public enum SpecialRoomFeatureType
{
	Creature,
	Item,
	LeftDoor,
	RightDoor,
	LeftDoorLocked,
	RightDoorLocked,
	HoleUp,
	HoleDown,
	LadderUp,
	LadderDown,
}

[Serializable]
public enum StatBasis
{
	Human,
	Wizard,
	Mindless,
	Insect,
	Animal,
	Beast,
	Monster,
	Nimble,
	
	/// <summary>
	/// Count is 8, the number of bases declared before it.
	/// </summary>
	Count,
}

[Serializable]
public enum StatTextMode
{
	WithShortNames,
	WithoutShortNames,
	Edit,
	EditNoInc,
}

[Serializable]
public enum StatType
{
	/// <summary>
	/// STR through CHA take 0 to 5, so the six core stats occupy the lowest values; None and the
	/// aggregate or derived entries start at 6.
	/// </summary>
	STR,
	DEX,
	CON,
	INT,
	WIS,
	CHA,
	
	None,
	Any,
	All,
	ToHit,
	AC,
	DamageBonus,
	MR,
	Regeneration,
	MagicRegeneration,
	Skill,
	Talent,
}

[Serializable]
public enum Talent
{
	/// <summary>
	/// None is 0 and Literacy 16; the twelve reserved entries fill 17 to 28, which keeps
	/// NightmareMode at 29.
	/// </summary>
	None,
	Gastronomy,
	BattleMagery,
	DualWielding,
	FirstAid,
	MagicPrecision,
	ShieldParry,
	WeaponKnowledge,
	WeaponPrecision,
	Commerce,
	BeastMastery,
	Dweomery,
	Wizardry,
	Courage,
	Fury,
	Mycology,
	Literacy,
	_Reserved1,
	_Reserved2,
	_Reserved3,
	_Reserved4,
	_Reserved5,
	_Reserved6,
	_Reserved7,
	_Reserved8,
	_Reserved9,
	_Reserved10,
	_Reserved11,
	_Reserved12,
	NightmareMode,
}

[Serializable]
public enum TalentLevel
{
	None,
	Basic,
	Skilled,
	Expert,
}

[Serializable]
public enum TeleportPrevention
{
	None,
	This,
	HorizontallyVisible,
}

[Serializable]
public enum ToolSlotType
{
	/// <summary>
	/// None is set to 100, and Lamp restarts numbering at 0, so Container is 1 and
	/// MusicalInstrument 2. Count is fixed at 3 to match those three slots, and None lies outside
	/// the 0 to 2 range.
	/// </summary>
	None = 100,
	Lamp = 0,
	Container,
	MusicalInstrument,
	
	Count = 3,
}

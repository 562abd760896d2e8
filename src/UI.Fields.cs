/*
 * Holds the stored state of the UI MonoBehaviour: Inspector-set layout rectangles, GUIStyles,
 * colours, textures and tuning numbers, alongside private per-instance state and public static
 * fields that other code can read through the class name. Public instance fields without
 * [NonSerialized] are serialized by Unity, so values saved in a scene or prefab replace the
 * initializers written here. The initializers only take effect on a freshly added or reset
 * component. Static fields exist once per process, are not saved with the component, and keep
 * their values across scene loads until code changes them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public partial class UI : MonoBehaviour
{
    int silent;

    /// <summary>
    /// Static, so this flag belongs to the process rather than to one UI object; it starts false
    /// and stays true across scene loads until code clears it again.
    /// </summary>
    [System.NonSerialized]
    public static bool gameStarted = false;
    [System.NonSerialized]
    public static int activeVisualEffects = 0;

    public Color uiColor = Color.white;
    /// <summary>
    /// The InEditor and OnMyDevices flags are plain serialized bools, so each scene or prefab keeps
    /// its own settings. adminInEditor alone defaults to true.
    /// </summary>
    public bool mobileInEditor;
    public bool adminInEditor = true;
    public bool adminOnMyDevices;
    public bool loggedInInEditor;
    public bool allowWebLoginInEditor;

    public bool debugNetwork;

    [System.NonSerialized]
    public static bool mobile = false;
    public GUISkin skin;

    /// <summary>
    /// fontsInit is filled in the Inspector, while the static fonts array below is never filled by
    /// Unity and stays null until code assigns it.
    /// </summary>
    public Font[] fontsInit;
    [System.NonSerialized]
    public static Font[] fonts;

    public Rect leftArea;
    public Rect leftAreaMobile;
    public GUIStyle leftStyle;
    public GUIStyle leftStyleMobile;
    public Color leftColor = Color.white;

    /// <summary>
    /// Rect arguments are x, y, width, height, so this default covers x and y from 4 to 84, an 80
    /// by 80 square inset 4 units from the corner.
    /// </summary>
    public Rect portraitArea = new Rect(4, 4, 80, 80);
    public Rect portraitAreaMobile = new Rect(4, 4, 80, 80);
    public float portraitDistance = 2;
    public Vector3 portraitOffset = Vector3.zero;
    public Vector3 portraitRotation = Vector3.zero;
    public Material portraitMaskMaterial;

    /// <summary>
    /// Public but excluded from serialization, so it does not show in the Inspector and is null
    /// each time the component loads.
    /// </summary>
    [System.NonSerialized]
    public Texture playerPortrait;

    public Rect popupLeftArea;
    public Rect popupLeftAreaExtended;
    public GUIStyle popupLeftButtonStyle;
    public Rect popupLeftButtonArea;
    public Rect popupLeftButtonAreaMobile;

    /// <summary>
    /// The inventory fields from here to inventoryAllowNotAny are static, so there is only one
    /// inventory selection state per process however many UI objects exist.
    /// </summary>
    static Inventory inventory;
    static string[] inventoryLabelCache;
    static string inventoryTitle = null;
    static string inventoryButton = null;
    static string inventoryCancelButton = null;
    [System.NonSerialized]
    public static Shop inventoryShop;

    /// <summary>
    /// Callback fields start null, meaning no filter or action handler is set. A caller must check
    /// for null before invoking them.
    /// </summary>
    static InventoryFilterCallback inventoryFilter = null;
    static string[] inventoryFilterArgs = null;

    static InventoryGetActionsCallback inventoryCallBackGetActions = null;
    static InventoryDoActionCallback inventoryCallBackDoAction = null;
    static SelectionType inventorySelectionType;
    [System.NonSerialized]
    public static Item inventorySelectedItem;
    [System.NonSerialized]
    public static bool inventoryAllowNotAny = false;

    static Creature messageCreature;
    /// <summary>
    /// UnityScript.Lang.Array holds untyped elements, so entries read back from it come out as
    /// object and must be cast to their real type.
    /// </summary>
    static UnityScript.Lang.Array messageQueue;
    static string messageTitle;
    static string messageText;
    [System.NonSerialized]
    public static MessageExtra messageExtra;
    static string[] messageAnswers;
    static GameObject dialogObject;

    public GUIStyle barStyle;

    public GUIStyle healthStyle;
    public Rect healthMaxArea;
    public Vector2 healthAreaMobileOffset;
    public Rect healthArea;
    public Color healthColor = Color.red;
    public int healthMinWidth;
    public float healthScale = 1.0f;

    public GUIStyle manaStyle;
    public Rect manaMaxArea;
    public Rect manaArea;
    public Color manaColor = Color.blue;
    public int manaMinWidth;
    public float manaScale = 1.0f;

    public float upgradesAvailablePulse = 0.5f;
    public Color upgradesAvailableColor = Color.red;
    public Color upgradesNotAvailableColor = Color.green;

    public GUIStyle statsFrameStyle;

    public Rect mapArea;
    public Rect mapAreaMobile;
    public Vector2 mapScaleMobile = Vector2.one;
    public Vector2 mapScale = Vector2.one;
    public Color mapColor = Color.white;
    public Color mapColorMobile = Color.white;
    /// <summary>
    /// Dark grey, 0.3 on each colour channel, at 70% opacity (alpha 0.7).
    /// </summary>
    public Color unimportantMapIconColor = new Color(0.3f, 0.3f, 0.3f, 0.7f);
    public Vector2 mapButtonSize;
    public Vector2 mapButtonSizeMobile;
    public Texture playerMapIcon;
    public Texture playerMapIconOverview;

    public GUIStyle popupStyle;
    public GUIStyle popupStyleFull;
    public GUIStyle popupStyleFullUntitled;
    public GUIStyle popupContentStyle;
    public GUIStyle popupContentStyleFull;
    public GUIStyle popupContentStyleFullUntitled;
    public GUIStyle popupIconListContentStyle;
    public Rect popupArea;
    public Rect popupAreaFull;
    public Rect popupAreaMobileInventory;
    public Color popupColor = Color.white;
    public GUIStyle popupTitleStyle;
    public GUIStyle popupTitleTextStyle;
    public Color popupContentColor = Color.white;
    public Color popupContentColorLoaderMain = Color.white;
    public string popupContent;
    public int minimumTradeColumnWidth = 300;
    /// <summary>
    /// Off by default, because a serialized bool defaults to false.
    /// </summary>
    public bool allowGold; // trades may offer gold (and a potion of cure)
    public GUIStyle popupButtonStyle;
    public Vector2 actionMenuOffset = Vector2.zero;

    public Texture plusIcon;
    public Texture minusIcon;
    public Texture allIcon;
    public Texture weightIcon;
    public Texture2D crossOutIcon;
    public Texture2D tickIcon;
    public Texture2D cycleIcon;
    public Texture2D registerNameIcon;
    public Texture2D unregisterNameIcon;
    public Texture2D memberIcon;
    public Texture2D memberWithGameIcon;
    public Texture2D nonMemberIcon;
    public Texture2D categoryOpenIcon;
    public Texture2D categoryClosedIcon;
    public Texture2D windowResizeIcon;
    public Texture2D pactIcon;
    public Texture2D embargoIcon;
    public Texture keyFocusMarker;
    public Texture voteMarker;
    public Texture2D wazIcon;
    public Texture miterenIcon;
    public Texture2D payPal;
    public Texture2D downloadIcon;

    public Texture2D spellbookReadImage;
    /// <summary>
    /// Default size is 100 wide by 50 high. The texcoord rect below, (0, 0, 1, 1), spans the whole
    /// unit square, which in normalized coordinates is the entire texture.
    /// </summary>
    public Vector2 spellbookReadImageSize = new Vector2(100, 50);
    public Rect spellbookReadImageTexCoords = new Rect(0, 0, 1, 1);

    /// <summary>
    /// Starts as a zero-length array rather than null, so a loop over it runs zero times and
    /// reading Length cannot throw before anything is stored.
    /// </summary>
    QuickMessage[] quickMessages = new QuickMessage[0];
    /// <summary>
    /// Queue keeps first-in first-out order: the oldest enqueued string is the first one Dequeue
    /// returns.
    /// </summary>
    Queue<string> messagesOld = new Queue<string>();

    public int messagesOldMax = 500;

    public Rect quickMessageRect;
    public float quickMessageSpacingMobile = 10; // pixels between rects
    public float quickMessagePersistTime = 10.0f; // time before messages start to get removed from the pane
    /// <summary>
    /// Private timing value starting at zero. It is not serialized, so it resets whenever the
    /// component is created.
    /// </summary>
    float lastMessageDropTime = 0.0f;
    public float quickMessageForceDropTime = 1.0f; // how fast messages go away when more messages than can fit on the screen arrive

    public Rect targetingMessageArea;

    public Rect infoRect;
    public Rect intrinsicIconRect;
    public float intrinsicIconSpacing = 3;
    [System.NonSerialized]
    public static UI instance;
    [System.NonSerialized]
    public static GUIStyle labelRightStyle;
    [System.NonSerialized]
    public static GUIStyle labelWrapStyle;
    [System.NonSerialized]
    public static GUIStyle labelCenterStyle;
    [System.NonSerialized]
    public static GUIStyle labelCenterWrapStyle;
    [System.NonSerialized]
    public static GUIStyle labelSmallStyle;
    [System.NonSerialized]
    public static GUIStyle labelSmallWrapStyle;
    [System.NonSerialized]
    public static GUIStyle labelSmallRightStyle;
    [System.NonSerialized]
    public static GUIStyle labelBigCenterStyle;
    [System.NonSerialized]
    public static GUIStyle menuDualButtonStyle;
    LineRenderer lineRenderer;
    string[] tutorialsDone;
    GameObject tutor;
    Camera tutorCamera;
    bool extendedOptions = false;
    /// <summary>
    /// Starts as string.Empty rather than null, so string members can be called on it before any
    /// URL is assigned.
    /// </summary>
    string playerImageUrl = string.Empty;
    ImageUrlType playerImageUrlType = ImageUrlType.Custom;
    bool playerImageChanged = false;
    Texture2D playerImage = null;
    /// <summary>
    /// Holds a UnityEngine.WWW request object, null until one is created. A WWW exposes isDone, so
    /// a request can be checked again on later frames.
    /// </summary>
    WWW wwwPlayerImage = null;
    [System.NonSerialized]
    public static GameInput input;
    [System.NonSerialized]
    public static WWW news;
    [System.NonSerialized]
    public static string newsWeb;
    [System.NonSerialized]
    public static string[] newsWebButton;
    [System.NonSerialized]
    public static string[] newsWebUrl;

    Resolution[] forcedResolutions;

    [System.NonSerialized]
    public static bool forceDemo = false;

    [System.NonSerialized]
    public static GUIStyle itemMenuToggleStyle;
    [System.NonSerialized]
    public static GUIStyle itemMenuButtonStyle;
    [System.NonSerialized]
    public static GUIStyle itemMenuHeadingStyle;
    [System.NonSerialized]
    public static GUIStyle keyFocusStyle;
    [System.NonSerialized]
    public static GUIStyle itemMenuButtonCurrentStyle;
    [System.NonSerialized]
    public static GUIStyle itemMenuButtonDuringActionPopupStyle;
    [System.NonSerialized]
    public static GUIStyle itemMenuButtonSingleStyle;
    [System.NonSerialized]
    public static GUIStyle itemMenuButtonTextOnlyStyle;
    [System.NonSerialized]
    public static GUIStyle itemMenuNoSelectStyle;
    [System.NonSerialized]
    public static GUIStyle toolButtonStyle;
    [System.NonSerialized]
    public static GUIStyle itemMenuButtonSecondLineStyle;
    [System.NonSerialized]
    public static GUIStyle infoScrollViewStyle;
    [System.NonSerialized]
    public static GUIStyle quickMessageStyle;
    [System.NonSerialized]
    public static GUIStyle floatingTextStyle;
    [System.NonSerialized]
    public static GUIStyle floatingTextShadowStyle;

    /// <summary>
    /// Defaults to the literal "Unknown" until code replaces it.
    /// </summary>
    string userAgent = "Unknown";

    string windowLocation = string.Empty;

    bool showLeftPopup = false;
    public Texture zapHitMarker;
    bool willRedrawPortraitSoon = false;
    GameObject cursoredObject;
    Vector3 cursoredLocation;
    string cursoredInfo;
    string cursoredLocationCommand;
    float cursoredLocationStartTime;
    bool cursoredUI;
    public int cursorInfoWidth = 150;
    public Material selectionMaterial;
    public Material selectionMaterialVertexLit;

    [System.NonSerialized]
    public static CameraVisualControls cameraVisualControls;
    int cursorInfoCycle;
    [System.NonSerialized]
    public static Vector2 sortFromPosition;
    Bounds debugBounds;
    Dictionary<string, Texture> intrinsicIcon;
    public GameObject[] intrinsicIconPrefabs;
    public GameObject[] intrinsicVisualPrefabs;
    bool errDrawIntrinsicIcon;

    /// <summary>
    /// The length comes from the number of values in the Hunger enum when the component is
    /// constructed, e.g. five enum values give five colours. Saved Inspector data then replaces the
    /// array, so its length can differ from the enum if values were added or removed after saving.
    /// </summary>
    public Color[] hungerStatusColor = new Color[System.Enum.GetValues(typeof(Hunger)).Length];

    public GameObject[] talentIconPrefabs;
    Texture[] talentIcon;
    public Vector2 talentIconSize = new Vector2(64, 64);
    public float talentIconZoom = 1f;
    /// <summary>
    /// Default length is three. As with alignmentIcon (five entries), the saved Inspector array
    /// replaces it, so code indexing it must not assume the default length.
    /// </summary>
    public Texture[] talentLevelIcon = new Texture[3];

    [System.NonSerialized]
    public static bool fadeToClicked;
    public GameObject tombstone;
    public GameObject tombstoneMobile;
    [System.NonSerialized]
    public static LogWindow logAttackWindow;
    [System.NonSerialized]
    public static LogWindow logWindow;

    /// <summary>
    /// Static copies of screen metrics and the mouse position that any class can read without a UI
    /// reference. They hold zero until code writes them.
    /// </summary>
    [System.NonSerialized]
    public static float screenWidth;
    [System.NonSerialized]
    public static float screenHeight;
    [System.NonSerialized]
    public static float screenDiagonalInches;
    [System.NonSerialized]
    public static float screenDpi;
    [System.NonSerialized]
    public static Vector2 mousePosition;
    Texture2D grabbedScreen;
    [System.NonSerialized]
    public static Camera mainCamera;

    int infoTab;
    /// <summary>
    /// Both arrays hold three entries in the same order, so index n in infoScroll corresponds to
    /// tab name n. Adding a tab means adding a Flickable here as well to keep the lengths equal.
    /// </summary>
    string[] infoTabs = new string[] {"Messages", "Identified", "Map"};
    /// <summary>
    /// Each tab gets its own Flickable instance, so scroll state in one tab does not carry over to
    /// another.
    /// </summary>
    Flickable[] infoScroll = new Flickable[] {new Flickable(), new Flickable(), new Flickable()};
    string infoSearch = string.Empty;
    int infoNumber;
    float infoMapXOffset;
    /// <summary>
    /// Private and initialised to 250, unlike the serialized fields. Changing it means editing this
    /// line, not the Inspector.
    /// </summary>
    float mapXOffset = 250;
    bool centerMapOnPlayer = true;
    /// <summary>
    /// With only two constructor arguments, z is 0, so the default is (0.5, 1.25, 0).
    /// </summary>
    public Vector3 mapOverviewScale = new Vector3(0.5f, 1.25f); //This is used to quickly change center scaling of overview map
    public RectOffset mapOverviewMargins;
    public float infoIconSize = 80;
    public float infoIconMagnification = 1.8f;
    public int buttonBarHeight = 30;
    public int barButtonWidth = 40;
    public int barButtonWidthMobile = 50;
    public int barButtonHeightMobile = 50;
    public int barButtonIconY;
    public GUIStyle barButtonStyle;
    public GUIStyle barButtonMobileFocusStyle;
    public GUIStyle barButtonCaptionStyle;
    /// <summary>
    /// White at 20% opacity, so dimmed buttons keep their colours but appear faint.
    /// </summary>
    public Color buttonBarDimColor = new Color(1, 1, 1, 0.2f);
    public Color buttonBarHoverColor = Color.white;
    public float buttonBarIconWidth = 64;
    public float buttonBarFocusMagnification = 1.5f;
    public Texture barButtonRMBIcon;
    public Texture beastAbilityIcon;
    public BarButton[] defaultButtonBar;
    /// <summary>
    /// defaultButtonBar is edited in the Inspector, whereas buttonBar is public but NonSerialized,
    /// so it is null on load until code builds it.
    /// </summary>
    [System.NonSerialized]
    public BarButton[] buttonBar;
    public bool rerenderIcons;
    /// <summary>
    /// -1 lies outside every valid array index, which lets it stand for no selection. Code reading
    /// these ints must check for it before indexing.
    /// </summary>
    int chosenButton = -1;
    int nMobileSpecialPosition = -1;

    UpgradePanel showPlayerUpgrades = UpgradePanel.None;
    public GUIStyle skillStyle;
    public GUIStyle skillTickStyle;
    public GUIStyle skillThumbStyle;
    public GUIStyle skillPlusStyle;
    public GUIStyle skillBarStyle;
    public Color skillBarColor = Color.green;
    public Color skillBarSpell1Color = Color.green;
    public Color skillBarSpell2Color = Color.red;
    /// <summary>
    /// Mid grey, 0.5 on each channel, at half opacity.
    /// </summary>
    public Color skillBarExerciseColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    public Texture skillIcon;
    public int skillSpell1LabelWidth = 50;
    public int skillSpell2LabelWidth = 50;
    public int skillWeaponLabelWidth = 100;
    public int skillLabel1Margin = 10;
    public int skillLabel2Margin = 10;
    /// <summary>
    /// Private array with no initializer, so it is null until code allocates it.
    /// </summary>
    int[] skillUpgradePoints;
    Talent selectedTalent;
    public Texture2D talentButtonSelected;
    public Color talentActiveColor;

    public bool logMessages;
    [System.NonSerialized]
    public static string inputText;
    [System.NonSerialized]
    public static string inputText2;
    [System.NonSerialized]
    public static bool inputMultiline;
    [System.NonSerialized]
    public static bool firstInputCycle;
    [System.NonSerialized]
    public static Vector3 chosenLocation;
    [System.NonSerialized]
    public static Creature chosenTarget;
    [System.NonSerialized]
    public static Vector3 locationRangeLimit;
    [System.NonSerialized]
    public static float directionRangeLimit;
    /// <summary>
    /// Static and NonSerialized on a private field: the value is shared process-wide and never
    /// written to the scene.
    /// </summary>
    [System.NonSerialized]
    static Transform chooseTransformFrom;
    [System.NonSerialized]
    static ItemCategory chooseTransformCategory;
    [System.NonSerialized]
    static int chooseTransformEquipmentIndex;
    [System.NonSerialized]
    static Vector3 chooseDirectionFrom;
    public GameObject locationCursorPrefab;
    [System.NonSerialized]
    static GameObject locationCursor;

    /// <summary>
    /// Begins in the Waiting state, and each new component starts there again.
    /// </summary>
    ConfirmCancelState confirmCancelState = ConfirmCancelState.Waiting;

    [System.NonSerialized]
    public static string[] menuActions;
    
    [System.NonSerialized]
    public static GameInputKey doubleDownInput;
    [System.NonSerialized]
    public static System.Comparison<Item> inventorySort;

    [System.NonSerialized]
    public static bool enableCategoryOpenClose;
    MenuAlign menuAlign;

    /// <summary>
    /// Private Rect with no initializer, so it begins as all zeros.
    /// </summary>
    Rect currentPopupArea;

    float lastRepeatTime = 0f;
    /// <summary>
    /// repeatTimeStart (0.5) is about seven times repeatTime (0.07). Both are private constants
    /// fixed here rather than in the Inspector.
    /// </summary>
    float repeatTime = 0.07f;
    float repeatTimeStart = 0.5f;
    bool selectAll;

    Item menuActionItem;
    int menuActionKeyFocus = -1;
    int menuActionIndex = -1;
    /// <summary>
    /// Zero-sized rect at the origin until code assigns a real area.
    /// </summary>
    Rect actionItemRect = new Rect(0, 0, 0, 0);
    Vector2 lastMenuKeyFocusMousePosition = Vector2.zero;

    public float iconWidth = 64;
    public Vector2 iconOffset = Vector2.zero;
    public Vector2 iconOffsetMobile = Vector2.zero;
    public float iconFocusMagnification = 1.25f;
    [System.NonSerialized]
    public static string[] listText = null;
    [System.NonSerialized]
    public static Texture[] listIcon = null;
    /// <summary>
    /// Same -1 sentinel as chosenButton, meaning no index is currently held.
    /// </summary>
    int lastFocus = -1;
    [System.NonSerialized]
    public static IconListActionsCallback iconListActionsCallback = null;
    [System.NonSerialized]
    public static IconListDoActionCallback iconListCallBackDoAction = null;
    bool focusFlickable;

    //Inventory filter stuff
    bool[] inventoryCategoryClosed;

    HighScore[] highScores;

    bool fullScreenChoice;
    [System.NonSerialized]
    public static bool antiAliasingChoice;
    [System.NonSerialized]
    public static bool animateCloth;
    [System.NonSerialized]
    public static bool anisoChoice;
    /// <summary>
    /// -1 means no resolution entry is chosen yet.
    /// </summary>
    int resolutionChoice = -1;

    public Animation[] loadingAnimations;

    string guildPassword = string.Empty;
    WelrevexEngine welrevex;
    Popup classPopup;
    Popup alignmentPopup;
    int preferredClassIndex;
    MonsterType preferredClass;
    /// <summary>
    /// By default the alignment is random, and preferredAlignment falls back to Neutral.
    /// </summary>
    bool preferredAlignmentRandom = true;
    Alignment preferredAlignment = Alignment.Neutral;
    int preferredAlignmentIndex;
    public Texture[] alignmentIcon = new Texture[5];
    [System.NonSerialized]
    static string error;
    GameInfo loadPending;
    bool extrasLoaded;
    Texture2D capturedFrame;
    WWW pastebin;
    [System.NonSerialized]
    public static bool muteMusicWhilePaused;

    public TextAsset versionNews;
    public TextAsset oldNews;

    Flickable newsScroll = new Flickable();
    Flickable guildNewsScroll = new Flickable();

    WWW registrationRequest;
    bool registerName;
    [System.NonSerialized]
    public static string registerNameMD5;
    string registerNamePassword = string.Empty;
    string registerNamePasswordConfirm = string.Empty;
    public Texture2D[] busyIconLoop;
    public float busyIconLoopTime = 1.0f;
    List<string> tutorialsPendingKeys = new List<string>();
    List<TutorialInfo> tutorialsPending = new List<TutorialInfo>();
    public KeyCodeIcon[] keyCodeIcons;
    [System.NonSerialized]
    static Dictionary<KeyCode, Texture2D> keyCodeDict;
    public JoyAxisIcon[] joystickAxisIcons;
    [System.NonSerialized]
    static Dictionary<string, Texture2D> joyAxisDict;
    public Rect tutorialIconRect = new Rect(80, 0, 40, 40);
    public Rect tutorialIconRectMobile = new Rect(80, 0, 40, 40);
    public Rect tutorialRect = new Rect(100, 0, 300, 40);
    public Rect tutorialRectMobile = new Rect(100, 0, 300, 40);
    /// <summary>
    /// Negative default, so it moves by 200 units toward smaller x.
    /// </summary>
    public int tutorialNonGameXAdjust = -200;
    string tutorialAnimation = "idle";
    public TextAsset buildVersion;
    public TextAsset buildSettings;
    Flickable hsScroll = new Flickable();
    Flickable gfScroll = new Flickable();
    Flickable pfScroll = new Flickable();
    GuildFriend editFriend;
    string newFriend = string.Empty;

    Flickable spTradeLeft = new Flickable();
    Flickable spTradeRight = new Flickable();
    Flickable spMultiplayer = new Flickable();
    Flickable spChooseGame = new Flickable();

    public Texture googlePlayBuyButton;
    public Texture googlePlayRateButton;
    [System.NonSerialized]
    public static string mdid;
    Popup mousePopup;
    MemoryUsageGUI mug;
    UserServerInfo userServerInfo;
    WWW wwwGetUserServerInfo;
    PlayerInfo interactingWithFriend;
    ItemToSend[] tradeOfferItems;
    bool tradeFriendConfirmed;
    [System.NonSerialized]
    public GuildFriend[] guildFriends;
    WWW wwwTryChangeGuildNick;
    bool wwwTryChangeGuildNickWait;
    string wwwTryChangeGuildNickNick;
    WWW wwwCheckFriendsWithServer;
    bool checkingGameSharing;
    public string networkError = string.Empty;
    string serverid = string.Empty;
    /// <summary>
    /// Private default port number that code can overwrite at run time. It is not set from the
    /// Inspector.
    /// </summary>
    int serverPort = 22104;
    string serverAddr = string.Empty;
    bool masterServerError;
    public GameObject playerInfoPrefab;
    [System.NonSerialized]
    public PlayerInfo networkPlayerInfo;
    WishInfo[] wishes;
    int wishesUp;
    int wishesDown;
    Flickable wishScroll = new Flickable();
    [System.NonSerialized]
    public static HighScore[] guildHighScores;
    WWW wwwGuildHighScores;
    [System.NonSerialized]
    public static HighScore[] guildFriendHighScores;
    string hsUser = string.Empty;
    [System.NonSerialized]
    public static HighScore[] userHighScores;
    WWW wwwVote;
    string paypalError = string.Empty;
    /// <summary>
    /// Stack gives last-in first-out order, so the most recently pushed key is the first one
    /// popped.
    /// </summary>
    Stack<string> helpStack = new Stack<string>();
    /// <summary>
    /// Dictionary keyed by string. Reading an absent key through the indexer throws, so lookups
    /// should go through TryGetValue or ContainsKey.
    /// </summary>
    Dictionary<string, string> helpCache = new Dictionary<string, string>();
    WWW wwwHelpText;
    Flickable helpScroll = new Flickable();
    [System.NonSerialized]
    public static bool updatingQuality = false;
    public Color floatingTextGoodColor = Color.green;
    public Color floatingTextBadColor = Color.red;
    /// <summary>
    /// Three-argument Color leaves alpha at 1, so this is an opaque light grey at 0.8 per channel.
    /// </summary>
    public Color floatingTextNeutralColor = new Color(.8f, .8f, .8f);
    public float floatingTextTime = 2.0f;
    public float floatingTextHSpeed = 8;
    public float floatingTextVSpeed = 20;
    public float floatingTextWaveSpeed = 2;
    public float floatingTextOverAlpha = 1;
    /// <summary>
    /// Begins as an empty array rather than null, like quickMessages.
    /// </summary>
    FloatingText[] floatingTexts = new FloatingText[0];
    Flickable logScroll = new Flickable();
    int logSelected;
    [System.NonSerialized]
    public static GuiFunctionCallback guiFunction;
    [System.NonSerialized]
    public static GuiAnswerValidatorCallback guiFunctionAnswerValidator;
    [System.NonSerialized]
    public static GuiConfirmCallback guiConfirm;
    [System.NonSerialized]
    public static bool guiIgnoreReturn;
    [System.NonSerialized]
    public static Item knowledgeItem;
    public GameObject fakeLightPrefab;
    public bool fakeLighting;
    bool forceChatting;
    /// <summary>
    /// Starts as an empty list, so appending works without a null check.
    /// </summary>
    List<ChatMessage> chatLog = new List<ChatMessage>();
    string chatMessage = string.Empty;
    Flickable svChat = new Flickable();
}

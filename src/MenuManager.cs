/*
 * Keeps one prefab per menu type, creates pages from it through the current Zenject container, and
 * tracks which pages are open. Pages report themselves through AddMenu and RemoveMenu. Those
 * flagged PushToStack go onto an ordered stack that hands out sorting orders, and removing the top
 * non-overlay page reactivates the pages beneath it. Other pages go into an unordered set counted
 * as overlays. Scene containers are layered over the root container and must be disposed in
 * reverse order. Escape presses pass through a chain of handlers that ends at the topmost stacked
 * page or PrivarenMenuManager.
 */
using System.Collections.Generic;
using Zenject;
using System.Linq;
using System;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Manager for all kind of menus, both stacked and non-stacked. Stacked are dialog type of menus
/// </summary>
public class MenuManager : SingletonBehaviour<MenuManager>
{
    /// <summary>
    /// Both events are raised after the page has been recorded or removed, so subscribers that
    /// query the stack see the updated state.
    /// </summary>
    public event Action<MenuPage> MenuOpened;
    public event Action<MenuPage> MenuClosed;

    /// <summary>
    /// CreateTypeMappings reads every public field declared here at Awake and keys each assigned
    /// prefab by its runtime component type. Unassigned fields are skipped. Two fields whose
    /// prefabs share a component type make Dictionary.Add throw.
    /// </summary>
    public AbortAppLoadingScreen AbortAppLoadingScreen;
    public AudioCalibrationErrorPopup AudioCalibrationErrorPopup;
    public AuthAttributionMenuPage AuthAttributionMenuPage;
    public AuthSignUpMenuPage AuthSignUpMenuPage;
    public AuthStartUpMenuPage AuthStartUpMenuPage;
    public AuthLogInMenuPage AuthLogInMenuPage;
    public AuthForgotPassMenuPage AuthForgotPasswordMenuPage;
    public AuthAddEmailMenuPage AuthAddEmailMenuPage;
    public AuthSetUsernameMenuPage AuthSetUsernameMenuPage;
    public BannedNotification BannedNotification;
    public CollectionMenuPage CollectionMenuPage;
    public CollectionSearchMenuPage CollectionSearchMenuPage;
    public CollectionContextPopup CollectionContextPopup;
    public CreateAccountMenuPage CreateAccountMenuPage;
    public EditCollectionPage EditCollectionPage;
    public SelectCollectionPage SelectCollectionPage;
    public CreateContentMenuPage CreateContentMenuPage;
    public CreditsMenuPage CreditsMenuPage;
    public DevMenu DevMenu;
    public DiagnosticMenuPage DiagnosticMenuPage;
    public DummyMenuPage DummyMenuPage;
    public FingerColorsPopup FingerColorsPopup;
    public GenericChoiceBox GenericChoiceBox;
    public GenericChoicePopup GenericChoicePopup;
    public GenericContextPopup GenericContextPopup;
    public GenericErrorPopup GenericErrorPopup;
    public GenericLoadingScreen GenericLoadingScreen;
    public GenericInputBox GenericInputBox;
    public GenericMessageBox GenericMessageBox;
    public GenericWaitingScreen GenericWaitingScreen;
    public GetReadyMenuPage GetReadyMenuPage;
    public GuidedMissionMenuPage GuidedMissionMenuPage;
    public GuideStepsMenuPage GuideStepsMenuPage;
    public InitialMenuPage InitialMenuPage;
    public LevelUpPopup LevelUpPopup;
    public MenuBar MenuBar;
    public MinigameOverviewMenuPage MinigameOverviewMenuPage;
    public NativeVideoPlayer NativeVideoPlayer;
    public NewsMenuPage NewsMenuPage;
    public NoInternetPopup NoInternetPopup;
    public PianoNotationMenuPage PianoNotationMenuPage;
    public ComputerKeyboardMenuPage ComputerKeyboardMenuPage;
    public PortraitErrorPopup PortraitErrorPopup;
    public RatingMenuPage RatingMenuPage;
    public SkillTestEndMenuPage SkillTestEndMenuPage;
    public SongContextPopup SongContextPopup;
    public SongDetailsMenuPage SongDetailsMenuPage;
    public SongFilterMenuPage SongFilterMenuPage;
    public SongMenuPage SongMenuPage;
    public WorkoutsMenuPage WorkoutsMenuPage;
    public SongOverviewMenuPage SongOverviewMenuPage;
    public TaskMenuPage TaskMenuPage;
    public TopSearchMenuPage TopSearchMenuPage;
    public SongEndMenuPage SongEndMenuPage;
    public SongFailedMenuPage SongFailedMenuPage;
    public StandaloneWebViewMenuPage StandaloneWebViewMenuPage;
    public SyllabusMenuPage SyllabusMenuPage;
    public WelcomeBackScreen WelcomeBackScreen;
    public WhatIsYourPianoSetupScreen WhatIsYourPianoSetupScreen;
    public RateGateMenu RateGateMenu;
    public AssignmentsMenuPage AssignmentsMenuPage;
    public NotificationMenuPage NotificationMenuPage;
    public ChallengeHistoryMenuPage ChallengeHistoryMenuPage;
    public CurrentChallengeMenuPage CurrentChallengeMenuPage;
    public PreviousChallengeMenuPage PreviousChallengeMenuPage;
    public AudioCalibration AudioCalibration;
    public MissionMenuPage MissionMenuPage;
    public MissionEndMenuPage MissionEndMenuPage;
    public TrackSelectionMenu TrackSelectionMenu;
    public TeacherEnrollmentForm TeacherEnrollmentForm;
    public ClassroomMenuPage ClassroomMenuPage;
    public StudentSyllabusMenuPage StudentSyllabusMenuPage;
    public MinigameEndMenuPage MinigameEndMenuPage;
    public AddAssignmentForm AddAssignmentForm;
    public StudentInviteMenuPage StudentInviteMenuPage;
    public StudentInviteForm StudentInviteForm;
    public StudentMissionMenuPage StudentMissionMenuPage;
    public MassAssignmentForm MassAssignmentForm;
    public TermsOfServiceMenuPage TermsOfServiceMenuPage;
    public LinuxFileBrowserMenuPage LinuxFileBrowserMenuPage;
    public VariablesMenuPage VariablesMenuPage;
    public SongOverviewAndEndMenuPage SongOverviewAndEndMenuPage;


    // instrument free
    [Header("Instrument Free")]
    public EarPuzzleMenuPage EarPuzzleMenuPage;
    public FindNoteMenuPage FindNoteMenuPage;

    // soundcheck
    [Header("Soundcheck")]
    public TroubleshootInputMenu TroubleshootMenu;
    public TroubleshootClippingMenu ClippingMenu;

    // onboarding
    [Header("Onboarding, tuning and tuning tutorial")]
    public TuningSuccessMenuPage TuningSuccessMenuPage;
    public OnboardingInstrumentMenuPage OnboardingInstrumentMenuPage;
    public OnboardingSkillsMenuPage OnboardingSkillsMenuPage;
    public TunerIntroMenuPage TunerIntroMenuPage;
    public SkipTuningMenuPage SkipTuningMenuPage;
    public TunerMenuPage TunerMenuPage;
    public TuningTutorialMenuPage TuningTutorialMenuPage;
    public TuningInformationPopup TuningInformationPopup;
    public OnboardingScoreOverlay OnboardingScoreOverlay;
    public OnboardingEvaluationMenuPage OnboardingEvaluationMenuPage;
    public OnboardingSongMenuPage OnboardingSongMenuPage;

    // settings
    [Header("Settings")]
    public AudioSetupMenuPage AudioSetupMenuPage;
    public GameSettingsMenuPage GameSettingsMenuPage;
    public ProfileSettingsMenuPage ProfileSettingsMenuPage;
    public NotificationsSettingsMenuPage NotificationsSettingsMenuPage;
    public SupportMenuPage SupportMenuPage;
    public LicenseMenuPage LicenseMenuPage;

    // session
    [Header("MGPM")]
    public NotationSelectionMenuPage NotationSelectionMenuPage;
    public SongTimeLineUI SongTimeLineUI;
    public PauseMenuTrigger PauseMenuTrigger;
    public Lyrics2DMenuPage Lyrics2DPage;
    public PauseMenuPage PauseMenuPage;
    public PianoKeysMenuPage PianoKeysMenuPage;
    public AutoPauseHint AutoPauseHint;
    public TextAnnotationPopup TextAnnotationPopup;
    public GuitarNeckPopup GuitarNeckPopup;
    public StringNearFarArrowPopup StringNearFarArrowPopup;
    public MainGamePlayScoreUI MainGamePlayScoreUI;
    public PracticeModeControlsUI PracticeModeControlsUI;
    public SongEditorControls SongEditorControls;
    public ChordDiagramShower ChordDiagramShower;
    public ChordNotifierUI ChordNotifierUI;
    public NavigationControlsMenuPage NavigationControlsMenuPage;
    public MixerMenuPage MixerMenuPage;
    public MasteryModeUI MasteryModeUI;

    //Home
    [Header("Home / Daily Lesson")]
    public HomeMenuPage HomeMenuPage;
    public NewHomeMenuPage NewHomeMenuPage;
    public DailyLessonMenuPage DailyLessonMenuPage;
    public DailyLessonStageCarouselMenuPage DailyLessonStageCarouselMenuPage;
    public DailyLessonStagePlaylistMenuPage DailyLessonStagePlaylistMenuPage;
    public DailyLessonStageMenuPage DailyLessonStageMenuPage;

    //certificates
    [Header("Certificates")]
    public RequestCertificateMenuPage RequestCertificateMenuPage;
    public CertificateSentMenuPage CertificateSentMenuPage;

    //voice
    [Header("Voice")]
    public HomeVoiceMenuPage HomeVoiceMenuPage;
    public VoiceRangeMenuPage VoiceRangeMenuPage;
    public VoiceOnboardingMenuPage VoiceOnboardingMenuPage;
    public ChaseVoiceNoteMenuPage ChaseVoiceNoteMenuPage;
    public ShieldVoiceTrainerMenuPage ShieldVoiceTrainerMenuPage;
    public VibratoVisualizer VibratoVisualizerMenuPage;
    public DeliveryVoiceTrainerMenuPage DeliveryVoiceTrainerMenuPage;
    public BreakOutMenuPage BreakOutMenuPage;
    public InteractiveVideoMenuPage InteractiveVideoMenuPage;
    public VoiceTeacherSelectionMenuPage VoiceTeacherSelectionMenuPage;
    public VoiceTeacherDetailsMenuPage VoiceTeacherDetailsMenuPage;
    public TrainingPlanMenuPage TrainingPlanMenuPage;
    public InteractiveVideoEditorMenuPage InteractiveVideoEditorMenuPage;
    public VideoSelectionMenuPage VideoSelectionMenuPage;
    public VideoDetailsMenuPage VideoDetailsMenuPage;
    public VideoEditorMenuPage VideoEditorMenuPage;
    public VideoEditorButtonsMenuPage VideoEditorButtonsMenuPage;
    public VideoEditorButtonsPopupMenuPage VideoEditorButtonsPopupMenuPage;
    public VideoEditorPitchTestMenuPage VideoEditorPitchTestMenuPage;
    public VideoEditorPitchDrawerMenuPage VideoEditorPitchDrawerMenuPage;
    public VideoEditorSpectrogramMenuPage VideoEditorSpectrogramMenuPage;
    public VideoEditorChaseNoteEventMenuPage VideoEditorChaseNoteEventMenuPage;
    public VideoEditorChaseNotePopupMenuPage VideoEditorChaseNotePopupMenuPage;
    public VideoEditorOptionsEventMenuPage VideoEditorOptionsEventMenuPage;
    public VideoEditorOptionsPopupMenuPage VideoEditorOptionsPopupMenuPage;
    public VideoEditorEndActionPopupMenuPage VideoEditorEndActionPopupMenuPage;
    public VideoEditorSongSelectionMenuPage VideoEditorSongSelectionMenuPage;
    public VideoEditorGenericEventMenuPage VideoEditorGenericEventMenuPage;
    public VideoEditorGenericPopupMenuPage VideoEditorGenericPopupMenuPage;
    public VideoEditorSaveMenuPage VideoEditorSaveMenuPage;
    public SongSelectionEditorMenuPage SongSelectionEditorMenuPage;
    public SpectrogramMenuPage SpectrogramMenuPage;
    public BreakOutEditorMenuPage BreakOutEditorMenuPage;
    public TransposeMenuPage TransposeMenuPage;

    // song creator
    [Header("Song Creator")]
    public BackingTrackMenuPage BackingTrackMenuPage;
    public SongSavePage SongSavePage;
    public TranscriptionLevelMenuPage TranscriptionLevelMenuPage;
    public YouTubeTranscriptionLevelMenuPage YouTubeTranscriptionLevelMenuPage;

    // revenue
    [Header("Revenue")]
    public LicensedPremiumMenuPage LicensedPremiumMenuPage;
    public FreeTrialMenuPage FreeTrialMenuPage;
    public WeeklyFreeTrialMenuPage WeeklyFreeTrialMenuPage;
    public ShopMenuPage ShopMenuPage;
    public AndroidPaymentUI AndroidPaymentUI;
    public WeeklyPlanReturningUser WeeklyPlanReturningUser;
    public FailedPaymentsNotificationPage FailedPaymentsNotificationPage;
    public HardPaywallMenuPage HardPaywallMenuPage;
    public PremiumPurchasedMenu PremiumPurchasedMenu;
    public PaymentDetailsPage PaymentDetailsPage;
    public PaymentDetailsVerticalPage PaymentDetailsVerticalPage;
    public AdvertisementMenuPage AdvertisementMenuPage;

    // minigames
    [Header("Mini Games")]
    public MGLickMenuPage MGLickMenuPage;
    public MGNotificationMenuPage MGNotificationMenuPage;

    // profile
    [Header("Profile")]
    public ProfileStatsMenuPage ProfileStatsMenuPage;
    public FollowerMenuPage FollowerMenuPage;
    public FollowingMenuPage FollowingMenuPage;
    public FriendSearchMenuPage FriendSearchMenuPage;
    public PublicProfileMenuPage PublicProfileMenuPage;

    // profile activity
    [Header("Profile activity")]
    public ProfileActivityMenuPage ProfileActivityMenuPage;
    public DailyGoalMenuPage DailyGoalMenuPage;
    public DailyGoalCongratsPopup DailyGoalCongratsPopup;

    // guides
    [Header("Guides")]
    public GuideStepsContent GuideStepsContent;
    public SongsGuideMenuPage SongsGuideMenuPage;

    // offline
    [Header("Play without Privaren")]
    public ChordChartMenuPage ChordChartMenuPage;

    /// <summary>
    /// Holds the root container at the bottom and scene containers above it; Instantiate always
    /// resolves through the top one.
    /// </summary>
    private readonly Stack<DiContainer> diContainerStack = new Stack<DiContainer>();
    private Dictionary<Type, MonoBehaviour> typeMappings = new Dictionary<Type, MonoBehaviour>();
    /// <summary>
    /// Used as a stack whose last element is the topmost page; a List is used because pages can
    /// also be removed from the middle.
    /// </summary>
    private List<MenuPage> menuStack = new List<MenuPage>();
    /// <summary>
    /// A set, so adding an already registered overlay again has no effect.
    /// </summary>
    private HashSet<MenuPage> nonStackedMenus = new HashSet<MenuPage>();

    /// <summary>
    /// Hidden overlays stay registered, so only those active in the hierarchy are counted.
    /// </summary>
    public int VisibleOverlaysCount {
        get {
            return nonStackedMenus.Count(menu => menu.gameObject.activeInHierarchy);
        }
    }

    /// <summary>
    /// When true, DispatchBackPressed returns at once and Escape is ignored completely.
    /// </summary>
    public bool BackButtonDisabled { get; set; }

    /// <summary>
    /// Mappings are built here, so any Instantiate call before this Awake cannot find a prefab.
    /// </summary>
    private void Awake() {
        base.RegisterSingleton();
        CreateTypeMappings();
    }

    /// <summary>
    /// Called by Zenject with the root container; until it runs, the container stack is empty and
    /// Peek in Instantiate throws.
    /// </summary>
    [Inject]
    public void Initialize(DiContainer rootContainer) {
        diContainerStack.Push(rootContainer);
    }

    /// <summary>
    /// The returned IDisposable is bound in the scene container itself, so the pop runs when that
    /// container's disposables are disposed.
    /// </summary>
    public void RegisterSceneContainer(DiContainer sceneContainer) {
        diContainerStack.Push(sceneContainer);
        // Example: root R, then scenes A and B registered; disposing A first pops B, the check
        // fails and InvalidOperationException is thrown.
        IDisposable dispose = Disposable.FromAction(delegate {
            DiContainer container = this.diContainerStack.Pop();
            if (container != sceneContainer)
                throw new InvalidOperationException("Popping Scene installer in the wrong order");
        });
        sceneContainer.Bind<IDisposable>().FromInstance(dispose);
    }

    private void OnDestroy() {
        base.UnregisterSingleton();
    }

    /// <summary>
    /// DeclaredOnly limits the scan to fields declared in MenuManager, leaving out inherited public
    /// fields. Unity's overloaded null check also skips references to destroyed objects.
    /// </summary>
    private void CreateTypeMappings() {
        FieldInfo[] fields = GetType()
            .GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
        foreach (FieldInfo field in fields) {
            MonoBehaviour prefab = field.GetValue(this) as MonoBehaviour;
            if (prefab != null)
                typeMappings.Add(prefab.GetType(), prefab);
        }
    }

    /// <summary>
    /// Instantiate given type of menu page into the scene
    /// </summary>
    public T Instantiate<T>(Action<DiContainer> extraBindings = null) where T : MenuPage {
        // The lookup needs the exact runtime type of the prefab's component; a prefab whose
        // component is a subclass of T is not found under T.
        Type type = typeof(T);
        MonoBehaviour prefab;
        if (typeMappings.TryGetValue(type, out prefab)) {
            DiContainer container = diContainerStack.Peek();
            // A child container keeps the extra bindings local to this one instantiation, so they
            // never leak into the shared scene or root container.
            if (extraBindings != null) {
                container = new DiContainer(container);
                extraBindings(container);
            }
            // Pages are parented under the manager and renamed to the type name; GetOpenMenuNames
            // returns these names, and analytics logs them.
            T instance = container.InstantiatePrefabForComponent<T>(typeMappings[type], gameObject.transform);
            instance.gameObject.name = type.Name;
            return instance;
        }

        // Reached when no field holds a prefab of type T.
        throw new MissingReferenceException("Could not find MenuManager reference for " + type.FullName);
    }

    /// <summary>
    /// Routing depends only on the page's PushToStack flag, and MenuOpened fires in both cases.
    /// </summary>
    public void AddMenu(MenuPage menu) {
        if (menu.PushToStack) {
            PushToStack(menu);
        } else {
            nonStackedMenus.Add(menu);
        }
        if (MenuOpened != null) {
            MenuOpened(menu);
        }
    }

    /// <summary>
    /// Removing a page that was never added is harmless in both branches, but MenuClosed is still
    /// raised.
    /// </summary>
    public void RemoveMenu(MenuPage menu) {
        if (menu.PushToStack) {
            PopFromStack(menu);
        } else {
            nonStackedMenus.Remove(menu);
        }
        if (MenuClosed != null) {
            MenuClosed(menu);
        }
    }

    /// <summary>
    /// Re-adding a page already in the stack moves it to the top. It is popped first, which may
    /// reactivate pages below if it was topmost, then it is made active again and appended.
    /// </summary>
    private void PushToStack(MenuPage menu) {
        if (menuStack.Contains(menu)) {
            PopFromStack(menu);
            menu.gameObject.SetActive(true);
        }

        // Pages with ManualSortingOrder keep their own value and are ignored when the next value
        // is computed.
        if (!menu.ManualSortingOrder) {
            menu.SortingOrder = GetNextFrontSortingOrder();
        }

        menuStack.Add(menu);
    }

    /// <summary>
    /// Example: non-manual pages with orders 0 and 2, plus a manual page on top, give 4, because
    /// the manual page is skipped. An empty stack, or one holding only manual pages, gives 0.
    /// </summary>
    private int GetNextFrontSortingOrder() {
        MenuPage front = menuStack.LastOrDefault(menu => !menu.ManualSortingOrder);
        if (front == null) {
            return 0;
        }

        return front.SortingOrder + 2;
    }

    /// <summary>
    /// Nothing happens on an empty stack, and List.Remove silently ignores a page that is not
    /// present.
    /// </summary>
    private void PopFromStack(MenuPage menu) {
        if (menuStack.Count == 0) {
            return;
        }

        MenuPage topmost = menuStack[menuStack.Count - 1];
        // Example: stack [A, B, C] with B removed leaves [A, C] and changes no page's active
        // state.
        if (topmost != menu) {
            // Remove menu control but do no other state modification
            // (for removing from middle of menu stack)
            menuStack.Remove(menu);
            return;
        }

        // Remove control and modify menu state
        // (for removing topmost menu, e.g. closing it)
        menuStack.RemoveAt(menuStack.Count - 1);

        // Removing an overlay leaves lower pages untouched. Otherwise pages are reactivated from
        // the top down, stopping after the first non-overlay one. Example: [A, B(overlay), X] with
        // X removed activates B, then A, and stops.
        if (!topmost.Overlay) {
            IEnumerable<MenuPage> previousMenus = GetPreviousMenus(menu);
            foreach (MenuPage previous in previousMenus) {
                OpenMenu(previous);

                if (!previous.Overlay) {
                    break;
                }
            }
        }
    }

    private IEnumerable<MenuPage> GetPreviousMenus(MenuPage exclude) {
        return GetPreviousMenus(exclude, menuStack.Count - 1);
    }

    /// <summary>
    /// Walks from startIndex down to 0 lazily, skipping exclude. The list is read during the
    /// caller's foreach, so callers only toggle active state while iterating.
    /// </summary>
    private IEnumerable<MenuPage> GetPreviousMenus(MenuPage exclude, int startIndex) {
        for (int i = startIndex; i >= 0; --i) {
            MenuPage menu = menuStack[i];
            if (menu == exclude) {
                continue;
            }
            yield return menu;
        }
    }

    public bool IsInStack(MenuPage menu) {
        return menuStack.Contains(menu);
    }

    /// <summary>
    /// Close is a non-public instance method found by reflection on each page, called from the top
    /// of the stack down. Reverse copies the list before yielding, so Close may remove pages from
    /// menuStack while the loop runs.
    /// </summary>
    public void HideMenus(MenuPage except) {

        foreach (var p in menuStack.AsEnumerable().Reverse().Where(menu => menu != except)) {
            // Instead of maintaining list of methods in both mappings and distributor switch
            // reflection is used
            p.GetType().GetMethod("Close", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(p, null);
        }
    }

    /// <summary>
    /// Compares runtime types, not instances, so a different page of the same type also matches; an
    /// empty stack gives false.
    /// </summary>
    public bool TopmostPageTypeMatches(MenuPage menu) {
        if (menuStack.Count == 0) {
            return false;
        }

        return menuStack.Last().GetType() == menu.GetType();
    }

    /// <summary>
    /// An overlay page leaves the pages beneath it visible. For a non-overlay page, every page
    /// below it is deactivated, while pages above it are left alone. A page not in the stack
    /// changes nothing.
    /// </summary>
    public void DisableLowerMenus(MenuPage menu)
    {
        if (menu.Overlay)
            return;

        if (menuStack.Count == 0)
        {
            return;
        }

        int index = menuStack.IndexOf(menu);

        if (index < 0)
        {
            return;
        }

        // Starting at the page's own index is fine, because GetPreviousMenus skips the page
        // itself.
        IEnumerable<MenuPage> lowerMenus = GetPreviousMenus(menu, index);
        foreach (MenuPage lower in lowerMenus)
        {
            CloseMenu(lower);
        }
    }

    /// <summary>
    /// CloseMenu and OpenMenu only toggle the GameObject; the page stays in the stack and no event
    /// is raised.
    /// </summary>
    private void CloseMenu(MenuPage menu)
    {
        menu.gameObject.SetActive(false);
    }

    private void OpenMenu(MenuPage menu)
    {
        menu.gameObject.SetActive(true);
    }

    /// <summary>
    /// On Android, Unity reports the system back button as KeyCode.Escape, so this also handles the
    /// back button.
    /// </summary>
    private void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            DispatchBackPressed();
        }
    }

    /// <summary>
    /// Order is bottom to top, so the last name is the topmost page. Unity's null check skips
    /// destroyed pages that are still in the list.
    /// </summary>
    public IEnumerable<string> GetOpenMenuNames() {
        return menuStack.Where(menu => menu != null).Select(menu => menu.gameObject.name);
    }

    /// <summary>
    /// Handlers are tried in a fixed order, and the first one that applies consumes the press.
    /// </summary>
    private void DispatchBackPressed() {
        if (BackButtonDisabled) return;

        if (PianoFingerSetupCalibration.InPianoFingerCalibration) {
            SingletonBehaviour<PianoKeysLighter>.Instance.pianoFingerSetupCalibration.BackToMission();
            return;
        }

        // While an active mini game is running, the press is swallowed and nothing else handles
        // it.
        if (MiniGameMain.gameType != MiniGame.Content.None && SingletonBehaviour<MiniGameMain>.Instance.gameObject.activeInHierarchy) {
            return;
        }

        // Only the topmost page is consulted; if it does not support back, pages below are not
        // asked.
        if (menuStack.Count > 0) {
            MenuPage topmost = menuStack[menuStack.Count - 1];
            if (topmost.SupportsBackButton) {
                topmost.OnBackPressed();
                return;
            }
        }

        if (EditorUICanvas.IsOpen) {
            EditorUICanvas.Instance.ExitEditorButtonPressed();
            return;
        }

        // Reached when the stack is empty or its top page declines, and the editor canvas is not
        // open.
        SingletonBehaviour<PrivarenMenuManager>.Instance.DispatchBackPressed();
    }

    /// <summary>
    /// Choice index 0 is "Yes". Any other choice just closes the popup, and Application.Quit has no
    /// effect inside the Unity editor.
    /// </summary>
    public static void ShowExitQuestion() {
        global::GenericChoicePopup.Show("Exit Privaren", "Do you really want to exit?", new[] { "Yes", "No" },
            choice => {
                if (choice == 0) {
                    Application.Quit();
                }
            }, false);
    }
}

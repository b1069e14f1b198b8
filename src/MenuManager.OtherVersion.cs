/*
 * Tracks the stack of open menu pages, layers their canvases in push order, and routes the back
 * key. Awake indexes the inspector-assigned page fields by runtime type, so Instantiate<T> can
 * clone the matching page. Pages report themselves through PushToStack and PopFromStack. Pushing
 * places a page's canvas above the current top, and a non-overlay page can deactivate the pages
 * beneath it through DisableLowerMenus. Popping the top reactivates them down to the next
 * non-overlay page. MenuOpened and MenuClosed let listeners follow these changes, and Update turns
 * Escape into a back action or an exit prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class MenuManager : SingletonBehaviour<MenuManager> {
    public event Action<MenuPage> MenuOpened;

    public event Action<MenuPage> MenuClosed;

    public AbortAppLoadingScreen AbortAppLoadingScreen;

    public AuthAttributionMenuPage AuthAttributionMenuPage;

    public AuthSignUpMenuPage AuthSignUpMenuPage;

    public AuthStartUpMenuPage AuthStartUpMenuPage;

    public AuthLogInMenuPage AuthLogInMenuPage;

    public AuthForgotPassMenuPage AuthForgotPasswordMenuPage;

    public AuthAddEmailMenuPage AuthAddEmailMenuPage;

    public AuthSetUsernameMenuPage AuthSetUsernameMenuPage;

    public AdvertisementMenuPage AdvertisementMenuPage;

    public BackingTrackMenuPage BackingTrackMenuPage;

    public BannedNotification BannedNotification;

    public CollectionMenuPage CollectionMenuPage;

    public CollectionSearchMenuPage CollectionSearchMenuPage;

    public CollectionContextPopup CollectionContextPopup;

    public EditCollectionPage EditCollectionPage;

    public SelectCollectionPage SelectCollectionPage;

    public CreateContentMenuPage CreateContentMenuPage;

    public CreditsMenuPage CreditsMenuPage;

    public DevMenu DevMenu;

    public DummyMenuPage DummyMenuPage;

    public FreeTrialMenuPage FreeTrialMenuPage;

    public WeeklyFreeTrialMenuPage WeeklyFreeTrialMenuPage;

    public WeeklyPlanReturningUser WeeklyPlanReturningUser;

    public FingerColorsPopup FingerColorsPopup;

    public ProfileStatsMenuPage ProfileStatsMenuPage;

    public FollowerMenuPage FollowerMenuPage;

    public FollowingMenuPage FollowingMenuPage;

    public FriendSearchMenuPage FriendSearchMenuPage;

    public GenericChoiceBox GenericChoiceBox;

    public GenericChoicePopup GenericChoicePopup;

    public GenericContextPopup GenericContextPopup;

    public GenericErrorPopup GenericErrorPopup;

    public GenericLoadingScreen GenericLoadingScreen;

    public GenericMessageBox GenericMessageBox;

    public GenericWaitingScreen GenericWaitingScreen;

    public GetReadyMenuPage GetReadyMenuPage;

    public GuideMenuPage GuideMenuPage;

    public InitialMenuPage InitialMenuPage;

    public LevelUpPopup LevelUpPopup;

    public MenuBar MenuBar;

    public MinigameOverviewMenuPage MinigameOverviewMenuPage;

    public NativeVideoPlayer NativeVideoPlayer;

    public NewsMenu NewsMenu;

    public NoInternetPopup NoInternetPopup;

    public PaymentDetailsPage PaymentDetailsPage;

    public PianoNotationMenuPage PianoNotationMenuPage;

    public PortraitErrorPopup PortraitErrorPopup;

    public PremiumPurchasedMenu PremiumPurchasedMenu;

    public RatingMenuPage RatingMenuPage;

    public ShopMenuPage ShopMenuPage;

    public ShopMenuPageHigherIosPrices ShopMenuPageHigherIosPrices;

    public SkillTestEndMenuPage SkillTestEndMenuPage;

    public SongContextPopup SongContextPopup;

    public SongDetailsMenuPage SongDetailsMenuPage;

    public SongFilterMenuPage SongFilterMenuPage;

    public SongMenuPage SongMenuPage;

    public WorkoutsMenuPage WorkoutsMenuPage;

    public SongOverviewMenuPage SongOverviewMenuPage;

    public TaskMenuPage TaskMenuPage;

    public SongSavePage SongSavePage;

    public SongEndMenuPage SongEndMenuPage;

    public SongFailedMenuPage SongFailedMenuPage;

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

    public EarPuzzleMenuPage EarPuzzleMenuPage;

    public FindNoteMenuPage FindNoteMenuPage;

    public AddAssignmentForm AddAssignmentForm;

    public StudentInviteMenuPage StudentInviteMenuPage;

    public StudentInviteForm StudentInviteForm;

    public StudentMissionMenuPage StudentMissionMenuPage;

    public MassAssignmentForm MassAssignmentForm;

    public HardPaywallMenuPage HardPaywallMenuPage;

    public TermsOfServiceMenuPage TermsOfServiceMenuPage;

    [Header("Daily goal")]
    public DailyGoalMenuPage DailyGoalMenuPage;

    public DailyGoalCongratsPopup DailyGoalCongratsPopup;

    [Header("Soundcheck")]
    public TroubleshootInputMenu TroubleshootMenu;

    public TroubleshootClippingMenu ClippingMenu;

    [Header("Onboarding, tuning and tuning tutorial")]
    public OnboardingInstrumentMenuPage OnboardingInstrumentMenuPage;

    public OnboardingSkillsMenuPage OnboardingSkillsMenuPage;

    public TunerIntroMenuPage TunerIntroMenuPage;

    public SkipTuningMenuPage SkipTuningMenuPage;

    public TunerMenuPage TunerMenuPage;

    public TuningTutorialMenuPage TuningTutorialMenuPage;

    public TuningInformationPopup TuningInformationPopup;

    public OnboardingScoreOverlay OnboardingScoreOverlay;

    public OnboardingEvaluationMenuPage OnboardingEvaluationMenuPage;

    [Header("Settings")]
    public AudioSetupMenuPage AudioSetupMenuPage;

    public GameSettingsMenuPage GameSettingsMenuPage;

    public ProfileSettingsMenuPage ProfileSettingsMenuPage;

    public NotificationsSettingsMenuPage NotificationsSettingsMenuPage;

    public SupportMenuPage SupportMenuPage;

    public LicenseMenuPage LicenseMenuPage;

    [Header("MGPM")]
    public PauseMenuPage PauseMenuPage;

    public StatusPopup StatusPopup;

    public AutoPauseHint AutoPauseHint;

    public TextAnnotationPopup TextAnnotationPopup;

    public GuitarNeckPopup GuitarNeckPopup;

    public StringNearFarArrowPopup StringNearFarArrowPopup;

    [Header("Home / Daily Lesson")]
    public HomeMenuPage HomeMenuPage;

    public DailyLessonMenuPage DailyLessonMenuPage;

    public DailyLessonStageMenuPage DailyLessonStageMenuPage;

    [Header("Certificates")]
    public RequestCertificateMenuPage RequestCertificateMenuPage;

    public CertificateSentMenuPage CertificateSentMenuPage;

    /// <summary>
    /// Page object keyed by its runtime type, filled once in Awake.
    /// </summary>
    private Dictionary<Type, MonoBehaviour> typeMappings = new Dictionary<Type, MonoBehaviour>();

    /// <summary>
    /// Open pages from bottom (index 0) to top (last); PushToStack keeps each page in it at most
    /// once.
    /// </summary>
    private List<MenuPage> menuStack = new List<MenuPage>();

    /// <summary>
    /// When true, DispatchBackPressed swallows every back press without acting, so the exit prompt
    /// is not shown either.
    /// </summary>
    public bool BackButtonDisabled {
        get;
        set;
    }

    private void Awake() {
        base.RegisterSingleton();
        CreateTypeMappings();
    }

    private void OnDestroy() {
        base.UnregisterSingleton();
    }

    private void CreateTypeMappings() {
        // Only public instance fields declared on MenuManager itself are read. Null fields are
        // skipped, and each entry is keyed by the object's runtime type, so a field holding a
        // subclass is found under the subclass. Two fields holding objects of the same type make
        // Add throw.
        FieldInfo[] fields = base.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
        FieldInfo[] array = fields;
        foreach (FieldInfo fieldInfo in array) {
            MonoBehaviour monoBehaviour = fieldInfo.GetValue(this) as MonoBehaviour;
            if (monoBehaviour != null) {
                typeMappings.Add(monoBehaviour.GetType(), monoBehaviour);
            }
        }
    }

    public void Instantiate<T>() where T : MenuPage {
        Type typeFromHandle = typeof(T);
        // Throws KeyNotFoundException unless some field holds an object of exactly type T. The
        // clone is renamed to the type name, which GetOpenMenuNames later reports.
        MonoBehaviour monoBehaviour = this.InstantiateAndPrepare(typeMappings[typeFromHandle]);
        monoBehaviour.gameObject.name = typeFromHandle.Name;
    }

    public void PushToStack(MenuPage menuPage) {
        // A page already in the stack keeps its place and sorting order, and no second MenuOpened
        // is raised.
        if (menuStack.Contains(menuPage)) {
            return;
        }
        // The sorting order must be taken before the add, while the previous top is still last.
        SetSortingOrder(menuPage);
        menuStack.Add(menuPage);
        if (this.MenuOpened != null) {
            this.MenuOpened(menuPage);
        }
    }

    private int GetNextFrontSortingOrder(MenuPage menuPage) {
        if (menuPage is MenuBar) {
            return -1;
        }
        if (menuStack.Count > 0) {
            MenuPage menuPage2 = menuStack[menuStack.Count - 1];
            Canvas componentInChildren = menuPage2.GetComponentInChildren<Canvas>();
            // Each page goes two above the top page's canvas, so over a top at order 4 the new
            // page gets 6; only a menu bar on top gives an offset of -1 instead. An empty stack
            // starts at 0. Every page needs a Canvas on itself or a child, or this throws.
            return componentInChildren.sortingOrder + ((!(menuPage2 is MenuBar)) ? 2 : (-1));
        }
        return 0;
    }

    private void SetSortingOrder(MenuPage menuPage) {
        Canvas componentInChildren = menuPage.GetComponentInChildren<Canvas>();
        componentInChildren.sortingOrder = GetNextFrontSortingOrder(menuPage);
    }

    public void PopFromStack(MenuPage menuPage) {
        if (menuStack.Count == 0) {
            return;
        }
        MenuPage closingMenuPage = menuStack[menuStack.Count - 1];
        // A page closing from below the top is just removed, or ignored if absent, with no
        // reactivation and no MenuClosed event.
        if (closingMenuPage != menuPage) {
            menuStack.Remove(menuPage);
            return;
        }
        menuStack.RemoveAt(menuStack.Count - 1);
        // Closing a non-overlay top walks down from the new top reactivating pages, stopping after
        // the first non-overlay one: with [A, B(overlay), C] and C closing, B and then A are
        // reactivated. DisableLowerMenus deactivates nothing for an overlay, so closing one
        // reopens nothing.
        if (!closingMenuPage.Overlay) {
            IEnumerable<MenuPage> previousMenus = GetPreviousMenus(menuPage);
            foreach (MenuPage item in previousMenus) {
                OpenMenu(item);
                if (!item.Overlay) {
                    break;
                }
            }
        }
        if (this.MenuClosed != null) {
            this.MenuClosed(menuPage);
        }
    }

    private IEnumerable<MenuPage> GetPreviousMenus(MenuPage closingMenu) {
        // Called after the closing page was removed, so the walk starts at the new top; the stop
        // test cannot match, and the caller's break decides where it ends.
        return GetPreviousMenus(closingMenu, menuStack.Count - 1);
    }

    private IEnumerable<MenuPage> GetPreviousMenus(MenuPage closingMenu, int closingMenuIndex) {
        // Lazily yields pages from closingMenuIndex down to index 0, stopping before closingMenu
        // if it is met; a start index of -1 yields nothing.
        for (int i = closingMenuIndex; i >= 0; i = i - 1) {
            MenuPage menu = menuStack[i];
            if (!(menu == closingMenu)) {
                yield return menu;
                continue;
            }
            break;
        }
    }

    public bool IsInStack(MenuPage menuPage) {
        return menuStack.Contains(menuPage);
    }

    public void HideMenus(MenuPage except) {
        // AsEnumerable makes Reverse the LINQ method rather than List's in-place void one. LINQ's
        // Reverse buffers the stack before yielding, so pages that remove themselves in
        // OnBackPressed do not disturb the loop, which handles the top page first.
        foreach (MenuPage item in from menu in menuStack.AsEnumerable().Reverse()
            where menu != except
            select menu) {
            item.OnBackPressed();
        }
    }

    public bool TopmostPageTypeMatches(MenuPage menuPage) {
        if (menuStack.Count == 0) {
            return false;
        }
        // Exact runtime types are compared, so a subclass of the given page's type does not match.
        return menuStack.Last().GetType() == menuPage.GetType();
    }

    public void DisableLowerMenus(MenuPage menuPage) {
        if (menuPage.Overlay) {
            return;
        }
        if (menuStack.Count == 0) {
            return;
        }
        int num = menuStack.IndexOf(menuPage);
        if (num < 0) {
            return;
        }
        // Starting one below the page deactivates every page under it, while the page and anything
        // above it stay as they are. PopFromStack reactivates them, down to the first non-overlay
        // page, when this page leaves the top.
        IEnumerable<MenuPage> previousMenus = GetPreviousMenus(menuPage, num - 1);
        foreach (MenuPage item in previousMenus) {
            CloseMenu(item);
        }
    }

    private void CloseMenu(MenuPage menuPage) {
        // Deactivation only; the page stays in the stack.
        menuPage.gameObject.SetActive(false);
    }

    private void OpenMenu(MenuPage menuPage) {
        menuPage.gameObject.SetActive(true);
    }

    private void Update() {
        // Unity also reports the Android back button as Escape.
        if (Input.GetKeyDown(KeyCode.Escape) && !DispatchBackPressed()) {
            ShowExitQuestion();
        }
    }

    public IEnumerable<string> GetOpenMenuNames() {
        return this.menuStack.Select((MenuPage menuPage) => {
            // Names come bottom to top, and the query is lazy, so it reflects the stack when
            // enumerated.
            return menuPage.gameObject.name;
        });
    }

    /// <summary>
    /// Returns true when the press was consumed. Checks run in priority order and the first match
    /// wins, so menu pages are asked only after calibration, mini game, gameplay and editor states.
    /// </summary>
    private bool DispatchBackPressed() {
        if (BackButtonDisabled) {
            return true;
        }
        if (PianoFingerSetupCalibration.InPianoFingerCalibration) {
            SingletonBehaviour<PianoKeysLighter>.Instance.pianoFingerSetupCalibration.BackToMission();
            return true;
        }
        if (MiniGameMain.gameType != MGType.NONE && SingletonBehaviour<MiniGameMain>.Instance.gameObject.activeInHierarchy) {
            // An active mini game swallows the press with no action.
            return true;
        }
        if (SingletonBehaviour<MainGameplayController>.Instance != null && SingletonBehaviour<MainGameplayController>.Instance.InMainGamePlay && !SingletonBehaviour<MainGameplayController>.Instance.InTuner && !MiniGameMain.GameplayGame) {
            KeyboardInputHandler.TogglePause();
            return true;
        }
        if (EditorUICanvas.IsOpen) {
            EditorUICanvas.Instance.ExitEditorButtonPressed();
            return true;
        }
        if (menuStack.Count > 0) {
            MenuPage menuPage = menuStack[menuStack.Count - 1];
            // Only the top page is asked; if it does not support the back button, pages below are
            // not tried and the press goes to the other menu manager.
            if (menuPage.SupportsBackButton) {
                menuPage.OnBackPressed();
                return true;
            }
        }
        if (SingletonBehaviour<PrivarenMenuManager>.Instance.DispatchBackPressed()) {
            return true;
        }
        return false;
    }

    private void ShowExitQuestion() {
        if (SingletonBehaviour<MainGameplayController>.Instance != null && SingletonBehaviour<MainGameplayController>.Instance.IsPlaying()) {
            // Gameplay is paused before the prompt and is not resumed here, whatever the answer.
            SingletonBehaviour<MainGameplayController>.Instance.Pause(true);
        }
        global::GenericChoicePopup.Show("Exit Privaren", "Do you really want to exit?", new string[2] {
            "Yes",
            "No"
        }, delegate(int? choice) {
            // Index 0 is "Yes"; "No" or a null choice leaves the app running.
            if (choice == 0) {
                Application.Quit();
            }
        }, false);
    }
}

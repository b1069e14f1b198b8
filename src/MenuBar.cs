/*
 * Builds the top menu bar. Each eMenuBarEntry maps to a TopMenuButtonAction that holds its
 * bottom-bar actions, and menuLayout picks which entries appear and in what order. Show creates
 * the instance and records a start entry. UpdateProfile runs in Start and on profile events: it
 * rebuilds the top buttons, focusing that entry once, then resets it to None. Awake picks the
 * layout from the DailyLesson toggle, and UpdatePremiumUser drives the badge, the upgrade buttons
 * and a red dot remembered per profile in PlayerPrefs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuBar : MenuPage<MenuBar>
{
    public MenuButtonManager TopButtonManager;
    public MenuButtonManager BottomButtonManager;

    public TopMenuButton ProfileButton;
    public Text ProfileName;
    public AccumulatingLevelDisplayController ProfileLevel;
    public Image PremiumBadge;
    public NotificationCircle UpgradeButtonFree;
    public NotificationCircle UpgradeButtonPremium;
    public GameObject TunerIcon;
    public TopMenuButton SettingsIconButton;

    /// <summary>
    /// Holds every entry, including Profile and Settings, which may be absent from menuLayout and
    /// are reached through ProfileButton or SettingsIconButton instead.
    /// </summary>
    private Dictionary<eMenuBarEntry, TopMenuButtonAction> menuStructureDict;
    /// <summary>
    /// Order of the top buttons. Awake replaces it when DailyLesson is enabled.
    /// </summary>
    private eMenuBarEntry[] menuLayout;
    /// <summary>
    /// Entry to focus on the next UpdateProfile. It is reset to None afterwards, so only the first
    /// rebuild after Show focuses it.
    /// </summary>
    private eMenuBarEntry startAccess;

    public SongsMenuBar SongsMenuBarPrefab;

    public MenuBar()
    {
        // The Syllabus label is chosen once, here, from DailyLesson. The predicate lambdas are
        // only stored, so their toggles and profile checks run when they are later called. The
        // Songs action fetches SongsMenuBarPrefab through Instance lazily rather than at
        // construction.
        var menuStructureDict = new Dictionary<eMenuBarEntry, TopMenuButtonAction>
        {
            {
                eMenuBarEntry.Profile,
                new TopMenuButtonAction(null, new MenuButtonAction[]
                {
                    new BottomMenuPageButtonAction("Profile", typeof(ProfileStatsMenuPage), null, null), 
                    new BottomMenuPageButtonAction("Followers", typeof(FollowerMenuPage), null, null),
                    new BottomMenuPageButtonAction("Following", typeof(FollowingMenuPage), null, null),
                    new BottomMenuActionButtonAction(FriendSearchMenuPage.Show),
                })
            },
            {
                eMenuBarEntry.Home,
                new TopMenuButtonAction("Home", true, new MenuButtonAction[]
                {
                    new BottomMenuPageButtonAction(string.Empty, typeof(HomeMenuPage), null, null),
                })
            },
            {
                eMenuBarEntry.Syllabus,
                new TopMenuButtonAction(FeatureToggles.DailyLesson.IsEnabled ? "Learn" : "Home", new MenuButtonAction[]
                {
                    new BottomMenuPageButtonAction("Missions", typeof(SyllabusMenuPage), null, null), 
                    new BottomMenuPageButtonAction("Workouts", typeof(WorkoutsMenuPage), null, () => FeatureToggles.HomeWorkouts.IsEnabled),
                    new BottomMenuPageButtonAction("Daily goal", typeof(DailyGoalMenuPage), null, () => FeatureToggles.DailyGoal.IsEnabled),
                    new BottomMenuPageButtonAction("Assignments", typeof(AssignmentsMenuPage), null, () => ProfileManager.Instance.Current.IsStudent),
                })
            },
            {
                eMenuBarEntry.Songs,
                new TopMenuButtonAction("Songs", new MenuButtonAction[]
                {
                    new BottomMenuCustomButtonAction(() => Instance.SongsMenuBarPrefab),
                })
            },
            {
                eMenuBarEntry.Challenges,
                new TopMenuButtonAction("Challenges", new MenuButtonAction[]
                {
                    new BottomMenuPageButtonAction("Latest", typeof(CurrentChallengeMenuPage), null, null), 
                    new BottomMenuPageButtonAction("History", typeof(ChallengeHistoryMenuPage), null, null), 
                })
            },
            {
                eMenuBarEntry.Edu,
                new TopMenuButtonAction("Edu", new MenuButtonAction[]
                {
                    new BottomMenuPageButtonAction(string.Empty, typeof(ClassroomMenuPage), null, () => FeatureToggles.TeacherDashboard.IsEnabled && TeacherProfileManager.Instance.IsTeacher), 
                })
            },
            {
                eMenuBarEntry.Settings,
                new TopMenuButtonAction("Settings", new MenuButtonAction[]
                {
                    new BottomMenuPageButtonAction("Game", typeof(GameSettingsMenuPage), null, null), 
                    new BottomMenuPageButtonAction("Profile", typeof(ProfileSettingsMenuPage), null, null), 
                    new BottomMenuPageButtonAction("Notifications", typeof(NotificationsSettingsMenuPage), null, null), 
                    new BottomMenuPageButtonAction("Credits", typeof(CreditsMenuPage), null, null), 
                    new BottomMenuPageButtonAction("Support", typeof(SupportMenuPage), null, null),
                })
            },
        };
        this.menuStructureDict = menuStructureDict;
        // Default layout, used when DailyLesson is disabled. Settings sits in the bar itself.
        this.menuLayout = new[]
        {
            eMenuBarEntry.Syllabus,
            eMenuBarEntry.Songs,
            eMenuBarEntry.Challenges,
            eMenuBarEntry.Settings,
            eMenuBarEntry.Edu,
        };
    }

    /// <summary>
    /// Builds a new array from menuLayout on every access, so a layout change in Awake takes
    /// effect. For example, the default layout yields the Syllabus, Songs, Challenges, Settings and
    /// Edu actions in that order. An entry missing from the dictionary would throw a
    /// KeyNotFoundException.
    /// </summary>
    private MenuButtonAction[] menuStructure
    {
        get
        {
            var originalArray = new MenuButtonAction[menuLayout.Length];
            for (int i = 0; i < menuLayout.Length; ++i)
            {
                originalArray[i] = menuStructureDict[menuLayout[i]];
            }
            return originalArray;
        }
    }

    /// <summary>
    /// Defaults to Syllabus. CreateInstance must run first, because ShowInstance is called on
    /// Instance.
    /// </summary>
    public static void Show(eMenuBarEntry startAccess = eMenuBarEntry.Syllabus)
    {
        CreateInstance(); 
        Instance.ShowInstance(startAccess);
    }

    private void ShowInstance(eMenuBarEntry startAccess)
    {
        // Stored before Open so the following UpdateProfile can focus this entry.
        this.startAccess = startAccess;
        Open();
    }

    public void ChangeTopMenuFocus(eMenuBarEntry entry)
    {
        // Both checks are needed: Profile is in the dictionary but never in menuLayout, and
        // Settings leaves the layout when DailyLesson is enabled. Entries like these are ignored.
        if (menuStructureDict.ContainsKey(entry) && menuLayout.Contains(entry))
        {
            TopButtonManager.ReplaceButtons(menuStructureDict[entry], menuStructure);
        }            
    }

    protected override void Awake()
    {
        base.Awake();

        // When the toggle is disabled, the settings icon is removed and Settings stays in the
        // default layout. When enabled, Home takes the first slot, Settings leaves the bar, and
        // the icon opens the Settings action using the top manager's bottom manager.
        if (FeatureToggles.DailyLesson.IsDisabled)
        {
            Destroy(SettingsIconButton.gameObject);
        }
        else
        {
            menuLayout = new[]
            {
                eMenuBarEntry.Home,
                eMenuBarEntry.Syllabus,
                eMenuBarEntry.Songs,
                eMenuBarEntry.Challenges,
                eMenuBarEntry.Edu,
            };
            SettingsIconButton.Initialize(TopButtonManager.MenuButtonHighlight, menuStructureDict[eMenuBarEntry.Settings], TopButtonManager.BottomButtonManager);
        }

        // Each of these subscriptions is undone in OnDestroy.
        ProfileManager.OnProfileLoadedFirstTime += UpdateProfile;
        ProfileManager.OnProfileUpdated += UpdateProfile;
        LevelUp.CurrentMasterLevelChanged += UpdateLevel;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        ProfileManager.OnProfileLoadedFirstTime -= UpdateProfile;
        ProfileManager.OnProfileUpdated -= UpdateProfile;
        LevelUp.CurrentMasterLevelChanged -= UpdateLevel;
    }

    void Start()
    {
        // The news page opens when there is unread news, on every session but the first.
        if (!AnalyticsManager.FirstSession)
        {
            NewsMenuPage.Show(true);
        }

        // The argument is unused by UpdateProfile. The call builds the top buttons now, even
        // before any profile event arrives.
        UpdateProfile(null);

        ProfileButton.Initialize(TopButtonManager.MenuButtonHighlight, menuStructureDict[eMenuBarEntry.Profile], BottomButtonManager);

        // One-shot flag: the daily goal red dot is set to 1, then the flag is cleared so it only
        // shows once.
        if (PrivarenSettings.ShowRedDotForDailyGoal)
        {
            TopMenuPage<DailyGoalMenuPage>.NotificationHandler.NotificationCount = 1;
            PrivarenSettings.ShowRedDotForDailyGoal = false;
        }
    }

    private void UpdateProfile(Profile profile)
    {
        // Name, level and premium state need a loaded profile, but the buttons and tuner icon are
        // refreshed either way.
        if (ProfileManager.Instance.Current != null)
        {
            ProfileName.text = ProfileManager.Instance.Current.Username;
            UpdateLevel();
            UpdatePremiumUser();
        }
        // Show(eMenuBarEntry.Songs) passes the Songs action here as the focus on the first
        // rebuild. Later profile events pass null, because startAccess is reset to None below.
        TopButtonManager.ReplaceButtons( startAccess != eMenuBarEntry.None ? menuStructureDict[startAccess] : null, menuStructure);
        TunerIcon.SetActive(ProfileManager.CurrentInstrument.IsTunable());

        startAccess = eMenuBarEntry.None;
    }

    private void UpdateLevel()
    {
        ProfileLevel.Reset(LevelUp.CurrentMasterLevel);
    }

    private void UpdatePremiumUser()
    {
        bool isPremium = ProfileManager.Instance.Current.IsPremium();
        bool isTrial = ProfileManager.Instance.Current.Subscription.OnFreeTrial;

        // Non-premium users see the free upgrade button, premium trial users see the badge and the
        // premium button, and premium users not on trial see only the badge.
        PremiumBadge.gameObject.SetActive(isPremium);
        UpgradeButtonFree.gameObject.SetActive(!isPremium);
        UpgradeButtonPremium.gameObject.SetActive(isPremium && isTrial);

        // The key is per profile Id. A missing or 0 value shows the dot; OnUpgradePressed writes
        // 1, which keeps it hidden for that profile in later sessions.
        bool showRedDot = 
            PlayerPrefs.GetInt("PremiumUserBadgeRedDotShown_" + ProfileManager.Instance.Current.Id, 0) == 0;

        UpgradeButtonFree.Count = showRedDot ? 1 : 0;
        UpgradeButtonPremium.Count = showRedDot ? 1 : 0;
    }

    /// <summary>True while one of the upgrade buttons (free or premium trial) is shown.</summary>
    public bool IsUpgradeButtonActive()
    {
        return UpgradeButtonFree.gameObject.activeSelf || UpgradeButtonPremium.gameObject.activeSelf;
    }

    public void OnUpgradePressed()
    {
        // Counts are cleared right away as well as persisted below, so the dot disappears without
        // waiting for the next UpdatePremiumUser.
        UpgradeButtonFree.Count = 0;
        UpgradeButtonPremium.Count = 0;

        PlayerPrefs.SetInt("PremiumUserBadgeRedDotShown_" + ProfileManager.Instance.Current.Id, 1);

        ShopMenuPage<ShopMenuPage>.Show(false, null);
    }

    /// <summary>
    /// Overridden with an empty body, so a back press on this page has no effect.
    /// </summary>
    public override void OnBackPressed()
    {

    }

    public static void ShowSongsAdd()
    {
        CreateContentMenuPage.Show();
    }

    public void ShowTuner()
    {
        // The tuner opens only if permission is granted. It receives the name of the last entry in
        // the open-menu list at that moment.
        MicrophonePermissions.AskPermissionsFromUser(allowed =>
        {
            if (allowed)
            {
                string prevMenuName = MenuManager.Instance.GetOpenMenuNames().Last();
                TunerMenuPage.Show(prevMenuName, null);               
            }
        });
    }
}

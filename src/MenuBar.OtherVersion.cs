/*
 * Builds and drives the top and bottom menu bars. Awake picks the top tab layout from the
 * instrument and daily-lesson mode, fills a dictionary mapping each top page to its button action,
 * and wires the settings button. Start then wires the profile button and the weekly activity
 * display. Profile and level events re-run UpdateProfile, which refreshes the name, level and
 * upgrade badges and rebuilds the top buttons from the layout. The remaining public methods open
 * the tuner, search, shop and tutorial pages and send analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine.Events;
using Zenject;

public class MenuBar : MenuPage<MenuBar>
{
    public MenuButtonManager TopButtonManager;

    public MenuButtonManager BottomButtonManager;

    public TopMenuButton ProfileButton;
    public Text ProfileName;
    public AccumulatingLevelDisplayController ProfileLevel;

    public NotificationCircle UpgradeButtonFree;
    public NotificationCircle UpgradeButtonPremium;

    public GameObject TunerIcon;
    public GameObject SearchIcon;
    public TopMenuButton SettingsIconButton;

    [SerializeField] private Image voiceRangeIcon;
    [SerializeField] private Sprite voiceRangeSprite;
    [SerializeField] private GenericDigitalProgressBar activityDisplay;

    private Dictionary<ProfileTopMenuPage, TopMenuButtonAction> menuStructureDict;
    private ShopManager shopManager;
    private NotificationsManager notificationsManager;

    /// <summary>
    /// Default tab order for non-voice players outside daily-lesson mode; Awake replaces it in the
    /// other two cases.
    /// </summary>
    private ProfileTopMenuPage[] menuLayout = new[]
    {
        ProfileTopMenuPage.Syllabus,
        ProfileTopMenuPage.Songs,
        ProfileTopMenuPage.Challenges,
        ProfileTopMenuPage.Edu
    };

    /// <summary>
    /// Builds a new array on each call by looking up each layout page in menuStructureDict. It
    /// therefore needs CreateMenuStructure to have run, and every layout page needs a dictionary
    /// entry. With the default layout it yields the Syllabus, Songs, Challenges and Edu actions in
    /// that order.
    /// </summary>
    private MenuButtonActionBase[] menuStructure
    {
        get
        {
            MenuButtonActionBase[] structure = new MenuButtonActionBase[menuLayout.Length];
            for (int i = 0; i < menuLayout.Length; i++)
            {
                structure[i] = menuStructureDict[menuLayout[i]];
            }

            return structure;
        }
    }

    [Inject]
    public void Initialize(ShopManager pShopManager, NotificationsManager pNotificationsManager)
    {
        shopManager = pShopManager;
        notificationsManager = pNotificationsManager;
    }

    public static void Show()
    {
        CreateInstance(null);
        Instance.Open();
    }

    /// <summary>
    /// The empty override keeps the base class's close behaviour from running for this page.
    /// </summary>
    protected override void Close()
    {
    }

    /// <summary>
    /// Ignores pages outside the current layout, such as Profile or Settings, and pages with no
    /// entry. Otherwise it rebuilds the top buttons from the layout with the requested page's
    /// action focused.
    /// </summary>
    public void ChangeTopMenuFocus(ProfileTopMenuPage pPage)
    {
        if (!menuStructureDict.ContainsKey(pPage) || !menuLayout.Contains(pPage))
        {
            return;
        }

        TopButtonManager.ReplaceButtons(menuStructureDict[pPage], menuStructure);
    }

    /// <summary>
    /// Maps every top page to its action, including Profile and Settings. Those two are in no
    /// layout; they are bound to dedicated buttons in Start and Awake. Lambdas passed to bottom
    /// actions read game state each time they run, not once here.
    /// </summary>
    private void CreateMenuStructure()
    {
        menuStructureDict = new Dictionary<ProfileTopMenuPage, TopMenuButtonAction>
        {
            {
                ProfileTopMenuPage.Profile, new TopMenuButtonAction(
                    null, false,
                    new MenuButtonActionBase[]
                    {
                        new BottomMenuButtonAction("Activity", typeof(ProfileActivityMenuPage), null,
                            () => GameState.DailyLesson.ActiveWeeks),
                        new BottomMenuButtonAction("Profile", typeof(ProfileStatsMenuPage)),
                        new BottomMenuButtonAction("Followers", typeof(FollowerMenuPage), null, null, true),
                        new BottomMenuButtonAction("Following", typeof(FollowingMenuPage), null, null, true),
                        new InstrumentMenuButtonAction(SimpleMenuPage<NotificationMenuPage>.Show, notificationsManager),
                        new SearchMenuButtonAction(SimpleMenuPage<FriendSearchMenuPage>.Show)
                    })
            },
            {
                ProfileTopMenuPage.Home, new TopMenuButtonAction("Home", false, false, true,
                    new MenuButtonActionBase[]
                    {
                        ProfileManager.CurrentInstrument == Instrument.Voice
                            ? new BottomMenuButtonAction(string.Empty, typeof(HomeVoiceMenuPage))
                            : new BottomMenuButtonAction(string.Empty, typeof(HomeMenuPage))
                    })
            },
            {
                ProfileTopMenuPage.Syllabus, GetButtonForSyllabus()
            },
            {
                ProfileTopMenuPage.Songs, new TopMenuButtonAction(
                    "Songs", true,
                    new BottomMenuButtonAction("Popular", typeof(SongMenuHomePage), null, null, true),
                    new BottomMenuButtonAction("My Repertoire", typeof(SongMenuRepertoirePage), null, null, true),
                    new AddMenuButtonAction(SimpleMenuPage<CreateContentMenuPage>.Show))
            },
            {
                ProfileTopMenuPage.Challenges, new TopMenuButtonAction(
                    "Challenges", true,
                    new BottomMenuButtonAction("Latest", typeof(CurrentChallengeMenuPage), null, null, true),
                    new BottomMenuButtonAction("History", typeof(ChallengeHistoryMenuPage), null, null, true))
            },
            {
                ProfileTopMenuPage.Edu, new TopMenuButtonAction("Edu", true, true, false,
                    new MenuButtonActionBase[]
                    {
                        new BottomMenuButtonAction(string.Empty, typeof(ClassroomMenuPage), null,
                            () => MusiciansAssociationManager.IsTeacher)
                    })
            },
            {
                ProfileTopMenuPage.Settings, new TopMenuButtonAction("Settings", false,
                    new BottomMenuButtonAction("Game", typeof(GameSettingsMenuPage)),
                    new BottomMenuButtonAction("Profile", typeof(ProfileSettingsMenuPage)),
                    new BottomMenuButtonAction("Notifications", typeof(NotificationsSettingsMenuPage)),
                    new BottomMenuButtonAction("Credits", typeof(CreditsMenuPage)),
                    new BottomMenuButtonAction("Support", typeof(SupportMenuPage)))
            }
        };
    }

    /// <summary>
    /// Voice players get a Learn tab with Missions, Workouts and Daily goal. Other instruments also
    /// get Assignments, tied to a student check, and their tab reads Learn in daily-lesson mode and
    /// Home otherwise. Daily goal's lambda negates ActiveWeeks, the opposite of the Profile page's
    /// Activity entry.
    /// </summary>
    private TopMenuButtonAction GetButtonForSyllabus()
    {
        TopMenuButtonAction action;
        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            action = new TopMenuButtonAction("Learn", false,
                new BottomMenuButtonAction("Missions", typeof(SyllabusMenuPage)),
                new BottomMenuButtonAction("Workouts", typeof(WorkoutsMenuPage), null, null, true),
                new BottomMenuButtonAction("Daily goal", typeof(DailyGoalMenuPage), null, () => !GameState.DailyLesson.ActiveWeeks));
        }
        else
        {
            action = new TopMenuButtonAction(GameState.DailyLesson.DailyLesson ? "Learn" : "Home", false,
                new BottomMenuButtonAction("Missions", typeof(SyllabusMenuPage)),
                new BottomMenuButtonAction("Workouts", typeof(WorkoutsMenuPage), null, null, true),
                new BottomMenuButtonAction("Daily goal", typeof(DailyGoalMenuPage), null, () => !GameState.DailyLesson.ActiveWeeks),
                new BottomMenuButtonAction("Assignments", typeof(AssignmentsMenuPage), null,
                    () => ProfileManager.Instance.Current.IsStudent));
        }

        return action;
    }

    /// <summary>
    /// Order matters: the layout is chosen first, then CreateMenuStructure fills the dictionary
    /// that SettingsIconButton reads, then the profile and level events are hooked.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Voice is checked first, so a voice player in daily-lesson mode still gets three tabs.
        // Daily-lesson mode gets five tabs, with Home in front; otherwise the default four stay.
        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            menuLayout = new[]
            {
                ProfileTopMenuPage.Home,
                ProfileTopMenuPage.Syllabus,
                ProfileTopMenuPage.Songs
            };
        }
        else if (GameState.DailyLesson.DailyLesson)
        {
			menuLayout = new[]
			{
				ProfileTopMenuPage.Home,
				ProfileTopMenuPage.Syllabus,
				ProfileTopMenuPage.Songs,
				ProfileTopMenuPage.Challenges,
				ProfileTopMenuPage.Edu
			};
		}

        CreateMenuStructure();

        SettingsIconButton.Initialize(TopButtonManager.MenuButtonHighlight,
            menuStructureDict[ProfileTopMenuPage.Settings], TopButtonManager.BottomButtonManager);

        ProfileManager.OnProfileLoadedFirstTime += UpdateProfile;
        ProfileManager.OnProfileUpdated += UpdateProfile;
        PlayerLevel.CurrentMasterLevelChanged += UpdateLevel;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        ProfileManager.OnProfileLoadedFirstTime -= UpdateProfile;
        ProfileManager.OnProfileUpdated -= UpdateProfile;
        PlayerLevel.CurrentMasterLevelChanged -= UpdateLevel;
    }

    private void Start()
    {
        // The news page opens only when this is not the first session.
        if (SessionTracker.FirstSession == false)
        {
            NewsMenuPage.Show(true);
        }

        UpdateProfile();

        // Runs after Awake has filled the dictionary, so the Profile entry exists here.
        ProfileButton.Initialize(TopButtonManager.MenuButtonHighlight, menuStructureDict[ProfileTopMenuPage.Profile],
            BottomButtonManager);

        // The activity display stays hidden until the weekly-activity stream emits while
        // ActiveWeeks is on. It then subscribes to the day count, and DoOnSubscribe sets the
        // target and a zero step before the first value arrives. The profile activity red-dot flag
        // is consumed once: it sets a count of 1 and clears the flag. AddTo disposes both
        // subscriptions with this component.
        activityDisplay.gameObject.SetActive(false);
        ActivityService.ObserveWeeklyActivity(false).Subscribe(delegate
        {
            if (GameState.DailyLesson.ActiveWeeks == false)
            {
                return;
            }

            WeeklyActivity.ActiveDayCountThisWeek.DoOnSubscribe(delegate
            {
                activityDisplay.Initialize(WeeklyActivity.ActiveDaysTarget, 0);
            }).Subscribe(delegate(int value)
            {
                activityDisplay.CurrentStep.Value = value;
            }).AddTo(this);

            activityDisplay.gameObject.SetActive(true);

            if (FlagManager.ShouldShowRedDotForProfileActivity)
            {
                ProfileActivityMenuPage.NotificationHandler.NotificationCount = 1;
                FlagManager.ShouldShowRedDotForProfileActivity = false;
            }
        }).AddTo(this);
    }

    /// <summary>
    /// The optional parameter lets this serve both profile events and direct calls. Name, level and
    /// premium badges update only when a current profile exists, but the top buttons and tuner icon
    /// refresh regardless. The tuner icon shows for tunable instruments or voice.
    /// </summary>
    private void UpdateProfile(ProfileWrapper pProfile = null)
    {
        if (ProfileManager.Instance.Current != null)
        {
            ProfileName.text = ProfileManager.Instance.Current.Username;
            UpdateLevel();
            UpdatePremiumUser();
        }

        TopButtonManager.ReplaceButtons(menuStructure);
        TunerIcon.SetActive(ProfileManager.CurrentInstrument.IsTunable() ||
                            ProfileManager.CurrentInstrument == Instrument.Voice);

        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            voiceRangeIcon.sprite = voiceRangeSprite;
        }
    }

    /// <summary>
    /// For voice, the level display is hidden and the profile button's left padding is overridden.
    /// Other instruments reset the display to the current master level.
    /// </summary>
    private void UpdateLevel()
    {
        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            ProfileLevel.Hide();

            HorizontalLayoutGroup paddingLayout = ProfileButton.GetComponent<HorizontalLayoutGroup>();
            paddingLayout.padding.left = -15;
        }
        else
        {
            ProfileLevel.Reset(PlayerLevel.CurrentMasterLevel, true);
        }
    }

    /// <summary>
    /// A non-empty payment incident hides both upgrade buttons. Otherwise Free shows for an
    /// unsubscribed user when ads are featured, and Premium for lifetime access or for an
    /// unsubscribed user when ads are not featured. For example, a subscribed user without lifetime
    /// access sees neither.
    /// </summary>
    private void UpdatePremiumUser()
    {
        bool isLifetimePremium = ProfileManager.Instance.Current.Subscription.IsLifetimeAccess();
        var current = ProfileManager.Instance.Current;
        if (!string.IsNullOrEmpty(current.Subscription.PaymentIncident))
        {
            UpgradeButtonFree.gameObject.SetActive(false);
            UpgradeButtonPremium.gameObject.SetActive(false);
        }
        else
        {
            UpgradeButtonFree.gameObject.SetActive(!current.Subscription.IsSubscribed() &&
                                                   AdService.ShouldAdsBeFeatured());
            UpgradeButtonPremium.gameObject.SetActive(isLifetimePremium ||
                                                      (!current.Subscription.IsSubscribed() && !AdService.ShouldAdsBeFeatured()));
        }

        // The red-dot key is per profile id and reads 0 when absent, so the badge shows until
        // OnUpgradePressed stores 1 for that profile.
        bool shouldShowRedDotForButtons = PlayerPrefs.GetInt("PremiumUserBadgeRedDotShown_" + ProfileManager.Instance.Current.Id, 0) == 0;
        UpgradeButtonFree.Count = shouldShowRedDotForButtons ? 1 : 0;
        UpgradeButtonPremium.Count = shouldShowRedDotForButtons ? 1 : 0;
    }

    /// <summary>
    /// Clears both badges and stores the per-profile key, so later UpdatePremiumUser calls keep
    /// them at zero.
    /// </summary>
    public void OnUpgradePressed()
    {
        UpgradeButtonFree.Count = 0;
        UpgradeButtonPremium.Count = 0;
        PlayerPrefs.SetInt("PremiumUserBadgeRedDotShown_" + ProfileManager.Instance.Current.Id, 1);

        // Unsubscribed users who had a trial get Upgrade, those who did not get Try Premium, and
        // subscribers get Upgrade All Instruments.
        string eventActionString;
        if (!ProfileManager.Instance.Current.Subscription.IsSubscribed())
        {
            eventActionString = ProfileManager.Instance.Current.Subscription.HadFreeTrial ? "Upgrade" : "Try Premium";
        }
        else
        {
            eventActionString = "Upgrade All Instruments";
        }

        AnalyticsManager.PostUpgradeEvent(eventActionString, null, true, false);

        shopManager.GotoShop(false, null, "UpgradeButton");
    }

    public static void ShowSongsAdd()
    {
        SimpleMenuPage<CreateContentMenuPage>.Show();
    }

    /// <summary>
    /// Voice opens the voice range page with an evaluator from the voice analysis service. Other
    /// instruments open the tuner, passing the last entry of the open menu names.
    /// </summary>
    public void ShowTuner()
    {
        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            VoiceRangeGenericMenuPage<VoiceRangeMenuPage>.Show(LanleTor.VoiceAnalysisService.GetInstance()
                .GetWelEvaluator());
        }
        else
        {
            string currentMenuPage = MenuManager.Instance.GetOpenMenuNames().Last();
            TunerMenuPage<TunerMenuPage>.Show(currentMenuPage);
        }
    }

    public void ShowSearch()
    {
        SimpleMenuPage<TopSearchMenuPage>.Show();
        SendSearchButtonAnalytics();
    }

    public void ShowSearchGuide()
    {
        StartCoroutine(ShowSearchGuideDelayed());
    }

    /// <summary>
    /// Waits half a second, then points a tutorial at SearchIcon. The first-time search flag is
    /// cleared when the tutorial stream terminates, whether it completes or errors.
    /// </summary>
    private IEnumerator ShowSearchGuideDelayed()
    {
        yield return new WaitForSeconds(0.5f);

        List<TutorialRequest> requests = new List<TutorialRequest>();
        requests.Add(new TutorialRequest("Tap here to search for songs", SearchIcon,
            TutorialRequest.Direction.Bottom, null, true));

        TutorialExtensions.ShowTutorial(this, requests).DoOnTerminate(() => FlagManager.IsFirstTimeWithTopSearch = false).Subscribe();
    }

    private void SendSearchButtonAnalytics()
    {
        AnalyticsManager.PostEvent("Search Opened", new Dictionary<string, object>(), false, true);
        AnalyticsManager.PostFunnelEvent("Search", new Dictionary<string, object>());
    }
}

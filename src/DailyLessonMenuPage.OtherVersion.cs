/*
 * Turns each change of DailyLesson.State into a child menu instantiated under the page content,
 * and keeps the heading, background color, action button and back button in step with that state.
 * Only one child menu exists at a time: a state arriving while one is shown is queued and applied
 * when that menu is destroyed. StagePlay closes this page and opens the carousel or playlist stage
 * page instead. Opening the page raises OpenedEvent, which DailyLesson uses to resume loading a
 * saved Ongoing lesson.
 */
using System;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using Zenject;

/// <summary>
/// Creates and subscribes to <see cref="DailyLesson.State"/> changes to open a sequence of child menus (represented by the field <see cref="currentStateMenu"/>)
/// that each correspond to <see cref="DailyLesson"/> states. This Menu Page has a 'step' based progression that hosts several sub menus that are displayed to the user. 
/// </summary>
public class DailyLessonMenuPage : SimpleMenuPage<DailyLessonMenuPage>
{
    public UnityEngine.UI.Text Heading;
    public UnityEngine.GameObject BackButton;
    public UnityEngine.UI.Button ActionButton;
    public UnityEngine.CanvasGroup ActionButtonGroup;
    public UnityEngine.UI.Text ActionButtonLabel;
    public UnityEngine.UI.Image ActionButtonImage;

    // These prefab references are the menus that are included as a state in the DailyLesson. 
    // The menus that are included in the DailyLesson include: Extent Selection, Explainer, Loading, Stage Intro, Stage Conclusion, End, Summary, Path Selection, Rating, and Reminder Scheduling 
    public DailyLessonExtentSelectionMenu ExtentSelectionMenuPrefab;
    public DailyLessonExplainerMenu ExplainerMenuPrefab;
    public DailyLessonLoadingMenu LoadingMenuPrefab;
    public DailyLessonStageIntroMenu StageIntroMenuPrefab;
    public DailyLessonStageConclusionMenu StageConclusionMenuPrefab;
    public DailyLessonEndMenu EndMenuPrefab;
    public DailyLessonSummaryMenu SummaryMenuPrefab; 
    public DailyLessonPathSelectionMenu PathSelectionMenuPrefab; 
    public DailyLessonRatingMenu RatingMenuPrefab;
    public DailyLessonReminderSchedulingMenu ReminderSchedulingMenuPrefab;

    /// <summary>
    /// DailyLesson.Reload subscribes to this when resuming an Ongoing lesson, to start loading once
    /// the page opens.
    /// </summary>
    public static event Action OpenedEvent;

    private UnityEngine.RectTransform contentRectTransform; // Stores the view so child menus can be instantiated as its children. 
    private DailyLessonMenu currentStateMenu;
    /// <summary>
    /// Holds only one pending state, so a later state overwrites an earlier queued one; Idle means
    /// nothing is queued.
    /// </summary>
    private DailyLessonState queuedState = DailyLessonState.Idle;
    private DailyLessonBackground background;
    private IDisposable currentStateMenuSubscription;

    /// <summary>
    /// For stage states this reads DailyLesson.CurrentStage, so it needs a current stage then.
    /// </summary>
    public static UnityEngine.Color CurrentStateColor { get { return GetStateColor(DailyLesson.State.Value); } }
    public static string CurrentStepTitle { get { return GetStateTitle(DailyLesson.State.Value); } }

    public static void Show()
    {
        // During stage play the stage page is opened directly instead of this menu page.
        if (DailyLesson.State.Value == DailyLessonState.StagePlay)
        {
            LaunchStage();
        }
        else
        {
            CreateInstance(null);
            Instance.Open();
        }
    }

    public static UnityEngine.Color GetStateColor(DailyLessonState state)
    {
        switch (state)
        {
            case DailyLessonState.StageIntro:
            case DailyLessonState.StagePlay:
            case DailyLessonState.StageConclusion:
            case DailyLessonState.PathSelection:
                return DailyLesson.CurrentStage.Color;

            case DailyLessonState.End:
            case DailyLessonState.Summary:
            case DailyLessonState.Rating:
            case DailyLessonState.ReminderScheduling:
                return Colors.Badges.Gold;

            default:
                return Colors.Green;
        }
    }

    public static string GetStateTitle(DailyLessonState state)
    {
        switch (state)
        {
            case DailyLessonState.StageIntro:
            case DailyLessonState.StagePlay:
            case DailyLessonState.StageConclusion:
                return DailyLesson.CurrentStage.Title.ToUpper();

            case DailyLessonState.PathSelection:
                return "SELECT YOUR PATH";

            case DailyLessonState.Summary:
                return "LESSON SUMMARY";

            case DailyLessonState.ReminderScheduling:
                return "KEEP UP THE GOOD WORK";

            case DailyLessonState.Setup:
                return "YOUR PERSONALIZED LESSON";

            default:
                return string.Empty;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        contentRectTransform = Content.GetComponent<UnityEngine.RectTransform>();
        background = Background.GetComponent<DailyLessonBackground>();

        // Set active menu
        DailyLesson.State
            .DistinctUntilChanged()
            .Where(state => state != DailyLessonState.Idle)
            .Subscribe(Refresh)
            .AddTo(this);

        // Continue sets the next state while currentStateMenu is still set, so Refresh queues it
        // until the current menu is destroyed.
        ActionButton.OnClickAsObservable().Subscribe(click =>
        {
            DailyLesson.Continue();
            currentStateMenu.Hide();
        })
            .AddTo(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Disposable.SafeDispose(ref currentStateMenuSubscription);
    }

    protected override void Open()
    {
        base.Open();
        OpenedEvent?.Invoke();
    }

    private static void LaunchStage()
    {
        if (DailyLesson.CurrentStage.DisplayMode == StageDisplayMode.Playlist)
        {
            DailyLessonStagePlaylistMenuPage.Show();
        }
        else
        {
            DailyLessonStageCarouselMenuPage.Show();
        }
    }

    private void Refresh(DailyLessonState state)
    {
        // Done closes the page and opens no menu.
        if (state == DailyLessonState.Done)
        {
            Close();
            return;
        }

        // A menu is still shown; the state waits until its destruction calls Refresh again.
        if (currentStateMenu != null)
        {
            queuedState = state;
            return;
        }

        DailyLessonMenu menuPrefab = GetMenuPrefab(state);

        // No prefab for StagePlay, after GetMenuPrefab has already closed the page and launched
        // the stage, or for states without a menu such as Start.
        if (menuPrefab == null)
        {
            return;
        }

        Disposable.SafeDispose(ref currentStateMenuSubscription);
        currentStateMenu = contentRectTransform.InstantiateUGUI(menuPrefab, false);
        // When the menu is destroyed, the queued state is applied; with nothing queued Idle is
        // passed, which maps to no prefab, so no menu opens.
        currentStateMenuSubscription = currentStateMenu.OnDestroyAsObservable().Subscribe(destroyed =>
        {
            currentStateMenu = null;
            DailyLessonState nextState = queuedState;
            queuedState = DailyLessonState.Idle;
            Refresh(nextState);
        });
        currentStateMenu.Initialize();
        currentStateMenu.Show();

        Heading.text = CurrentStepTitle;

        background.UpdateColor(CurrentStateColor, false);
        UpdateActionButton(state);

        // Depends on the enum order: back is allowed up to Loading and from Summary onward, and
        // never during the stage steps in between.
        SupportsBackButton = state <= DailyLessonState.Loading || state >= DailyLessonState.Summary;
        BackButton.SetActive(SupportsBackButton);
    }

    // Matches the correct menu prefab with the corresponding DailyLesson states. If the state is DailyLessonState.StagePlay, close the menu and launch the stage. 

    private DailyLessonMenu GetMenuPrefab(DailyLessonState state)
    {
        switch (state)
        {
            case DailyLessonState.Setup:
                return ExtentSelectionMenuPrefab;

            case DailyLessonState.Intro:
                return ExplainerMenuPrefab;

            case DailyLessonState.Loading:
                return LoadingMenuPrefab;

            case DailyLessonState.StageIntro:
                return StageIntroMenuPrefab;

            // This case has side effects: it closes the page and launches the stage page, and
            // Refresh then stops on the null result.
            case DailyLessonState.StagePlay:
                Close();
                LaunchStage();
                return null;

            case DailyLessonState.StageConclusion:
                return StageConclusionMenuPrefab;

            case DailyLessonState.PathSelection:
                return PathSelectionMenuPrefab;

            case DailyLessonState.End:
                return EndMenuPrefab;

            case DailyLessonState.Summary:
                return SummaryMenuPrefab;

            case DailyLessonState.Rating:
                return RatingMenuPrefab;

            case DailyLessonState.ReminderScheduling:
                return ReminderSchedulingMenuPrefab;
        }

        return null;
    }

    /// <summary>
    /// Depending on the menu state, the action button will either have a label (str text) of 'Start', 'Continue', or 'Finish' 
    /// </summary>
    private void UpdateActionButton(DailyLessonState state)
    {
        // Hidden at once and revealed after the delay, so a button left from the previous state
        // never shows; states with no label keep it hidden.
        ActionButton.gameObject.SetActive(false);
        string label = string.Empty;
        TimeSpan delay = TimeSpan.Zero;

        switch (state)
        {
            case DailyLessonState.Intro:
                label = "Start";
                // The explainer's Start button appears only after 2.75 seconds.
                delay = TimeSpan.FromSeconds(2.75d);
                break;

            case DailyLessonState.Summary:
                label = "Continue";
                break;

            case DailyLessonState.Rating:
                label = PlatformDefines.Mobile ? "Continue" : "Finish";
                break;

            case DailyLessonState.ReminderScheduling:
                label = "Finish";
                break;
        }

        bool hasLabel = !string.IsNullOrEmpty(label);

        if (hasLabel)
        {
            ActionButtonLabel.text = label;
            ActionButtonImage.color = CurrentStateColor;
        }

        // Tied to the page through AddTo, so a pending reveal is dropped if the page is destroyed
        // first.
        Observable.Timer(delay).Subscribe(tick =>
        {
            ActionButton.gameObject.SetActive(hasLabel);

            if (hasLabel)
            {
                ActionButtonGroup.alpha = 0.0f;
                // Fades the button in from transparent to opaque over half a second.
                ActionButtonGroup.DOFade(1.0f, 0.5f);
            }
        })
            .AddTo(this);
    }
}

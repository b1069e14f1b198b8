/*
 * The daily lesson's main page, which follows DailyLesson.State and shows one state menu at a time
 * in its content area. On each state change it hides the current menu and, once that menu is
 * destroyed, builds the prefab for the latest state. It then updates the background color,
 * heading, back button and action button. The action button forwards presses to
 * DailyLesson.HandleState; StagePlay hands over to the stage page, and Done closes the page.
 * Opening the page raises OpenedEvent, which DailyLesson uses to load tasks for a resumed lesson.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System;

public class DailyLessonMenuPage : SimpleMenuPage<DailyLessonMenuPage> {
    
    public static event Action OpenedEvent;

    public Text Heading;

    public GameObject BackButton;

    public Button ActionButton;

    public Text ActionButtonLabel;

    public DailyLessonBackground DailyLessonBackground;

    public DailyExtentSelectionMenu ExtentSelectionMenuPrefab;

    public DailyLessonLoadingMenu LoadingMenuPrefab;

    public DailyLessonStageIntroMenu StageIntroMenuPrefab;

    public DailyLessonStageConclusionMenu StageConclusionMenuPrefab;

    public DailyLessonEndMenu EndMenuPrefab;

    public DailyLessonPathSelectionMenu PathSelectionMenuPrefab;

    public DailyLessonRatingMenu RatingMenuPrefab;

    public DailyLessonSchedulingMenu SchedulingMenuPrefab;

    private RectTransform contentRectTransform;

    private DailyLessonMenu currentStateMenu;

    private DailyLessonState? queuedState;

    private IDisposable actionButtonSubscription;

    public static Color CurrentStateColor => GetStateColor(DailyLesson.State.Value);

    public static string CurrentStepTitle => GetStateTitle(DailyLesson.State.Value);

    /// <summary>
    /// During StagePlay the page is created but not opened. The background takes the stage color
    /// without a transition, and the stage page is shown instead.
    /// </summary>
    public static void Show() {
        CreateInstance();

        if (DailyLesson.State.Value == DailyLessonState.StagePlay) {
            Instance.UpdateBackground(false);
            DailyLessonStageMenuPage.Show();
        } else {
            Instance.Open();
        }
    }

    // Templates

    public static Color GetStateColor(DailyLessonState state) {
        switch (state) {
            case DailyLessonState.StageIntro:
            case DailyLessonState.StagePlay:
            case DailyLessonState.StageConclusion:
            case DailyLessonState.PathSelection:
                return DailyLesson.CurrentStage.Color;
            case DailyLessonState.End:
            case DailyLessonState.Rating:
            case DailyLessonState.ReminderScheduling:
                return Colors.Badges.Gold;
            default:
                return Colors.Green;
        }
    }

    /// <summary>
    /// Stage titles come from the current stage in upper case, and End and Rating show no heading.
    /// </summary>
    public static string GetStateTitle(DailyLessonState state) {
        switch (state) {
            case DailyLessonState.StageIntro:
            case DailyLessonState.StagePlay:
            case DailyLessonState.StageConclusion:
                return DailyLesson.CurrentStage.Title.ToUpper();
            case DailyLessonState.PathSelection:
                return "SELECT YOUR PATH";
            case DailyLessonState.ReminderScheduling:
                return "SCHEDULE A REMINDER";
            case DailyLessonState.End:
            case DailyLessonState.Rating:
                return string.Empty;
            default:
                return "YOUR DAILY LESSON";
        }
    }

    // Overrides

    protected override void Awake() {
        base.Awake();

        contentRectTransform = Content.GetComponent<RectTransform>();
        // DistinctUntilChanged skips repeats of the same state, so a menu is rebuilt only on a
        // real change. Both subscriptions end with the page.
        DailyLesson.State.DistinctUntilChanged().Subscribe(Refresh).AddTo(this);
        this.ActionButton.OnClickAsObservable().Subscribe(x => DailyLesson.HandleState()).AddTo(this);
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        Disposable.SafeDispose(ref actionButtonSubscription);
    }

    protected override void Open() {
        base.Open();

        if (OpenedEvent != null) {
            OpenedEvent();
        }
    }

    // Private

    private void Refresh(DailyLessonState state) {
        if (state == DailyLessonState.Done) {
            Close();
            return;
        }

        // If a menu is still shown, only the first change starts hiding it and listens for its
        // destruction. Later changes just overwrite queuedState, so only the latest state is
        // built; for example, Rating then Done within one fade-out goes straight to Done and
        // closes the page.
        if (currentStateMenu != null) {
            if (queuedState == null) {
                currentStateMenu.OnDestroyAsObservable().Subscribe(x => {
                    currentStateMenu = default(DailyLessonMenu);
                    // Runs with currentStateMenu cleared, so it builds the queued state's menu
                    // directly.
                    Refresh(queuedState.Value);
                    queuedState = null;
                });
                currentStateMenu.Hide();
            }
            queuedState = state;
            return;
        }

        var menuPrefab = GetMenuPrefab(state);
        if (menuPrefab != null) {
            currentStateMenu = Instantiate(menuPrefab);
            // Passing false keeps the prefab's local layout, which Initialize then records as the
            // end position.
            currentStateMenu.RectTransform.SetParent(contentRectTransform, false);
            currentStateMenu.Initialize();
            currentStateMenu.Show();
        }

        UpdateBackground(true);
        UpdateActionButton(state);
        Heading.text = CurrentStepTitle;
        // Compares the enum's underlying values: the back button is offered only up to Loading and
        // from End onward, not for the states in between.
        SupportsBackButton = state <= DailyLessonState.Loading || state >= DailyLessonState.End;
        BackButton.SetActive(SupportsBackButton);
    }

    private DailyLessonMenu GetMenuPrefab(DailyLessonState state) {
        switch (state) {
            case DailyLessonState.Setup:
                return ExtentSelectionMenuPrefab;
            case DailyLessonState.Loading:
                return LoadingMenuPrefab;
            case DailyLessonState.StageIntro:
                return StageIntroMenuPrefab;
            case DailyLessonState.StagePlay:
                // StagePlay has no menu here: the page closes and the stage page takes over.
                Close();
                DailyLessonStageMenuPage.Show();
                return null;
            case DailyLessonState.StageConclusion:
                return StageConclusionMenuPrefab;
            case DailyLessonState.PathSelection:
                return PathSelectionMenuPrefab;
            case DailyLessonState.End:
                return EndMenuPrefab;
            case DailyLessonState.Rating:
                return RatingMenuPrefab;
            case DailyLessonState.ReminderScheduling:
                return SchedulingMenuPrefab;
            default:
                return null;
        }
    }

    private void UpdateBackground(bool transition) {
        this.DailyLessonBackground.UpdateColor(CurrentStateColor, transition);
    }

    private void UpdateActionButton(DailyLessonState state) {
        var label = string.Empty;

        switch (state) {
            case DailyLessonState.End:
                label = "Continue";
                break;
            case DailyLessonState.Rating:
                label = PlatformDefines.Mobile ? "Continue" : "Finish";
                break;
            case DailyLessonState.ReminderScheduling:
                label = "Finish";
                break;
        }

        // The button is hidden in every state without a label, so HandleState can be reached only
        // from End, Rating and ReminderScheduling.
        var hasLabel = !string.IsNullOrEmpty(label);
        if (hasLabel) {
            ActionButtonLabel.text = label;
        }

        this.ActionButton.gameObject.SetActive(hasLabel);
    }
}

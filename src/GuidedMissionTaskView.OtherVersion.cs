/*
 * Drives one task row in a guided mission list, showing its state and routing a click to the right
 * way of starting the task. Awake builds the task holder with Populate passed in, and Initialize
 * stores the task and calls Populate, which sets the title, the badges, the icon and the locked
 * look. Populate also records which badges it left hidden, and a coroutine started on each enable
 * reads those flags one second later to play their animations. A click passes the lock check and
 * then PlayTask, which first runs the licensed-song check and then branches on the task type
 * string. The premium window and genre selection are chained through callbacks that lead back to
 * PlayTask or to song selection.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

public class GuidedMissionTaskView : MonoBehaviour
{
    [Header("Sprites")]
    public Sprite Song;
    public Sprite Video;
    public Sprite SkillTest;
    public Sprite MiniGame;

    [Header("References")]
    public Button MainButton;
    public Image Icon;
    public Image ButtonCheckMark;
    public Text Title;
    public Image Star;
    public Image FavoriteIcon;
    public AnimateOnEnable CheckMarkAnimation;
    public AnimateOnEnable FavoriteAnimation;
    public AnimateOnEnable StarAnimation;
    public ButtonAnimator ButtonAnimator;

    [SerializeField]
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Each flag is set by Populate to true when its badge was left hidden, and is cleared by
    /// DelayedCheckMarkAnimation just before it plays that animation, so each animation plays at
    /// most once per Populate.
    /// </summary>
    private bool canAnimateCheckmark;
    private bool canAnimateStar;
    private bool canAnimateFavorite;
    private ObservableReference<Task> taskProperty;
    /// <summary>
    /// Subscription that re-enables the mission play button when a tutorial video finishes; it is
    /// disposed before a new one is made and in OnDestroy.
    /// </summary>
    private IDisposable unlockAfterPlayback;

    public Task Task
    {
        get { return taskProperty.Value; }
    }

    private void Awake()
    {
        taskProperty = new ObservableReference<Task>(Populate);
    }

    private void OnEnable()
    {
        // The coroutine runs on the shared CoroutineRunner rather than on this object, which is
        // why it checks activeInHierarchy itself after the wait.
        CoroutineRunner.Instance.StartCoroutine(DelayedCheckMarkAnimation());

        // On an enable before Initialize there is no task yet, and Populate would dereference it.
        if (Task == null) return;
        Populate();
    }

    private IEnumerator DelayedCheckMarkAnimation()
    {
        yield return new WaitForSeconds(1f);
        // If the row was disabled during the wait, the flags stay set and the next enable tries
        // again.
        if (!gameObject.activeInHierarchy) yield break;

        if (canAnimateCheckmark)
        {
            canAnimateCheckmark = false;
            CheckMarkAnimation.Play();
        }

        if (canAnimateStar)
        {
            canAnimateStar = false;
            StarAnimation.Play();
        }

        if (canAnimateFavorite)
        {
            canAnimateFavorite = false;
            FavoriteAnimation.Play();
        }
    }

    protected virtual void OnDestroy()
    {
        taskProperty.Value = null;
        // Ends the video-finished subscription so its handler no longer runs once this row is
        // gone.
        Disposable.SafeDispose(ref unlockAfterPlayback);
    }

    public void Initialize(Task task)
    {
        taskProperty.Value = task;
        Populate();
    }

    protected virtual void Populate()
    {
        // Rich-text bold marks unlocked tasks; locked titles stay plain.
        var format = Task.IsLocked ? "{0}" : "<b>{0}</b>";
        if (Task.Type == "skilltest")
        {
            // Every "skilltest" task must be a SkilltestTask, or this cast throws.
            var skillTest = (Privaren.Models.SkilltestTask)Task;
            // For example, Level 2 with Category "Rhythm" gives "Level 2 skill test on Rhythm",
            // bold when unlocked.
            Title.text = string.Format(format, "Level " + skillTest.Level + " skill test on " + skillTest.Category);
        }
        else
        {
            Title.text = string.Format(format, Task.Title);
        }

        ButtonCheckMark.gameObject.SetActive(Task.IsCompleted);
        canAnimateCheckmark = !ButtonCheckMark.gameObject.activeSelf;

        // Fewer than 3 stars hides the star; exactly 3 tints it silver and 4 or more tint it gold.
        Star.gameObject.SetActive(Task.Stars >= 3);
        canAnimateStar = !Star.gameObject.activeSelf;

        if (Task.Stars >= 3)
        {
            Star.color = Task.Stars == 3 ? Colors.Badges.Silver : Colors.Badges.Gold;
        }

        // Only a SongTask whose song is a favorite shows the heart; every other task type hides
        // it.
        var songTask = Task as SongTask;
        if (songTask != null && songTask.SongData.IsFavoriteSong)
        {
            FavoriteIcon.gameObject.SetActive(true);
        }
        else
        {
            FavoriteIcon.gameObject.SetActive(false);
        }
        canAnimateFavorite = !FavoriteIcon.gameObject.activeSelf;

        // Icon may be unassigned, and then no sprite is set.
        if (Icon != null)
            Icon.sprite = GetIcon();

        SetLocked();

        ButtonAnimator.InitializeColors();
    }

    private Sprite GetIcon()
    {
        // Unknown type strings fall through to the Song sprite, the same as play_song and
        // practice_song.
        switch (Task.Type)
        {
            case "tutorial_video":
            case "interactive_video":
            case "onboarding":
                return Video;
            case "minigame":
            case "teacher_selection":
            case "action":
                return MiniGame;
            case "skilltest":
                return SkillTest;
            case "play_song":
            case "practice_song":
            default:
                return Song;
        }
    }

    protected virtual void SetLocked()
    {
        // Locked rows are drawn at 60% opacity; subclasses can replace this.
        canvasGroup.alpha = Task.IsLocked ? 0.6f : 1f;
    }

    public void OnClicked()
    {
        // In development mode a locked task still plays.
        if (Task.IsLocked && !PrivarenSettings.DevelopmentMode)
        {
            MenuSounds.Play(MenuSounds.baeQcUf.BUTTON_CLICK_NOT_AVAILABLE);
            return;
        }

        PlayTask();
    }

    private void OnPremiumWindowCloseAfterMission(bool backClicked)
    {
        // A back click does nothing; otherwise, while the profile still lacks licensed content,
        // the user is sent to genre selection.
        if (!backClicked && !SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
        {
            GoToSongSelection();
        }
    }

    private void OnPremiumWindowCloseAfterSongSelection(bool backClicked)
    {
        // Unity's overloaded equality makes this true once the row is destroyed while the window
        // was open.
        if (this == null)
        {
            return;
        }

        // Back with licensed content now granted plays the task; back without it reopens the
        // premium window with the mission handler; closing any other way goes to song selection.
        if (backClicked && SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
        {
            PlayTask();
        }
        else if (backClicked)
        {
            LicensedPremiumMenuPage.Show(OnPremiumWindowCloseAfterMission, analyticsReason: "UnlockFromMission", analyticsSource: GKORHYe.UnlockFromMission);
        }
        else
        {
            GoToSongSelection();
        }
    }

    private void OnSongSelected(Genre? genre)
    {
        if (this == null) return;

        // A null genre changes nothing and starts nothing.
        if (genre != null)
        {
            // The chosen genre is stored both in UserData and on the task; the cast expects a
            // SongTask.
            UserData.Genre = genre.Value;
            ((SongTask)Task).SetGenre(genre.Value);

            // Genre.None, or a profile with licensed content, plays at once; any other genre
            // without that license opens the premium window, whose close handler is
            // OnPremiumWindowCloseAfterSongSelection.
            if (genre != Genre.None && !SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
            {
                LicensedPremiumMenuPage.Show(OnPremiumWindowCloseAfterSongSelection, analyticsReason: "LicensedSongInSongSelection", analyticsSource: GKORHYe.UnlockFromMission);
            }
            else
            {
                PlayTask();
            }
        }
    }

    private void GoToSongSelection()
    {
        string subscriptionFlow;

        Subscription subscription = SingletonBehaviour<ProfileManager>.Instance.Current.Subscription;
        // The label handed to genre selection is "Upgrade" when KQCfYaf returns true, otherwise
        // "Start free trial" until a free trial has started, and "Subscribe" after that.
        if (subscription.KQCfYaf())
        {
            subscriptionFlow = "Upgrade";
        }
        else
        {
            subscriptionFlow = !subscription.FreeTrialStarted ? "Start free trial" : "Subscribe";
        }

        // The premium windows whose handlers lead here are opened only for song tasks, so the cast
        // holds on those paths.
        GenreSelectionMenuPage.Show(((SongTask)Task).OEaFSaf(GenreSelectionMenuPage.GenresForFreeUser), OnSongSelected, subscriptionFlow, false);
    }

    public void Play(PlayMode mode)
    {
        if (!IsAuthorizedToPlayTask())
        {
            return;
        }
        TaskExtensions.Play(Task, UserGameplayConfiguration.FromPlayMode(mode));
    }

    private void PlayTask()
    {
        if (!IsAuthorizedToPlayTask())
        {
            return;
        }

        // While the mission page is showing, its next-task animation is stopped and its play
        // button disabled before the task starts.
        if (GuidedMissionMenuPage.Visible.Value)
        {
            GuidedMissionMenuPage.Instance.StopGoToNextAnimation();
            GuidedMissionMenuPage.Instance.TogglePlayButtonInteractable(false);
        }

        CurrentState.CurrentTask = Task;

        switch (Task.Type)
        {
            case "play_song":
            case "practice_song":
                // Direct launch skips the overview page and plays with the default configuration.
                if (Task.ParentMission.IsDirectLaunchEnabled)
                {
                    TaskExtensions.Play(Task, UserGameplayConfiguration.Default());
                }
                else
                {
                    SongOverviewMenuPage.Show((SongTask)Task);
                }
                break;
            case "minigame":
            case "action":
                if (Task.ParentMission.IsDirectLaunchEnabled)
                {
                    TaskExtensions.Play(Task, UserGameplayConfiguration.Default());
                }
                else
                {
                    MinigameOverviewMenuPage.Show(Task);
                }
                break;
            case "tutorial_video":
                // The earlier subscription is dropped first so repeated clicks don't stack
                // handlers; for an incomplete video the play button comes back when playback
                // finishes, and then the default branch plays it in MainGameplay mode.
                Disposable.SafeDispose(ref unlockAfterPlayback);
                if (!Task.IsCompleted)
                {
                    unlockAfterPlayback = Observable.FromEvent(handler => TaskExtensions.VideoTaskPlaybackFinished += handler, handler => TaskExtensions.VideoTaskPlaybackFinished -= handler)
                        .Subscribe(_ => GuidedMissionMenuPage.Instance.TogglePlayButtonInteractable(true));
                }
                goto default;

            default:
                Play(PlayMode.MainGameplay);
                break;
        }
    }

    private bool IsAuthorizedToPlayTask()
    {
        var songTask = Task as SongTask;

        // Only a SongTask that includes licensed content and isn't a free song task is checked, so
        // other tasks pass. For example, a licensed song on a profile without licensed content
        // opens the premium window and returns false, so the caller starts nothing.
        var needToPremiumCheck = songTask != null && songTask.IsLicensedContentIncluded && !songTask.IsFreeSongTask;
        if (needToPremiumCheck && songTask.SongData.SongMeta.IsLicensed && !SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
        {
            LicensedPremiumMenuPage.Show(OnPremiumWindowCloseAfterMission, analyticsReason: "LicensedSongInMission", analyticsSource: GKORHYe.UnlockFromMission);
            return false;
        }

        return true;
    }
}

/*
 * Shows one mission task as a button, with icon, title, completion checkmark, star badge and
 * favourite mark, and starts the task when clicked. Populate fills the view from the current task
 * and records which badges were hidden. On enable, a coroutine plays the matching badge animations
 * once the view is active. Clicking a locked task only plays a sound. Otherwise play authorization
 * may open a premium page, song selection, or both. Their callbacks come back into the same view,
 * either to play the task or to offer song selection.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GuidedMissionTaskView : MonoBehaviour
{
    /// <summary>
    /// Set by Populate to true whenever the matching badge is hidden, and cleared once its
    /// animation plays.
    /// </summary>
    private bool canAnimateCheckmark;
    private bool canAnimateStar;
    private bool canAnimateFavorite;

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

    private ObservableReference<Task> taskProperty;

    public Task Task { get { return taskProperty.Value; } }

    private void Awake()
    {
        taskProperty = new ObservableReference<Task>(Populate);
    }

    private void OnEnable()
    {
        // The coroutine runs on the shared runner rather than on this object, and it waits until
        // this object is active in the hierarchy.
        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DelayedCheckMarkAnimation());

        if (Task != null)
            Populate();
    }

    private IEnumerator DelayedCheckMarkAnimation()
    {
        while (!gameObject.activeInHierarchy)
            yield return null;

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
        // Clearing the task when the view is destroyed lets go of the task reference.
        taskProperty.Value = null;
    }

    public void Initialize(Task task)
    {
        taskProperty.Value = task;
        Populate();
    }

    protected virtual void Populate()
    {
        // The "skilltest" type must be a SkilltestMissionTask; otherwise the cast throws.
        if (Task.Type == "skilltest")
        {
            SkilltestMissionTask skillTest = (SkilltestMissionTask)Task;
            Title.text = "Level " + skillTest.Level + " skill test on " + skillTest.Category;
        }
        else
            Title.text = Task.Title;

        ButtonCheckMark.gameObject.SetActive(Task.IsCompleted);

        canAnimateCheckmark = !ButtonCheckMark.gameObject.activeSelf;

        // Three stars gives a silver star, more gives gold, and fewer hides it.
        Star.gameObject.SetActive(Task.Stars >= 3);

        canAnimateStar = !Star.gameObject.activeSelf;

        if (Task.Stars >= 3)
            Star.color = Task.Stars == 3 ? Colors.Badges.Silver : Colors.Badges.Gold;

        SongTask songTask = Task as SongTask;

        // Only song tasks can show the favourite mark; every other task hides it.
        if (songTask != null)
            FavoriteIcon.gameObject.SetActive(songTask.SongData.IsFavoriteSong);
        else
            FavoriteIcon.gameObject.SetActive(false);

        canAnimateFavorite = !FavoriteIcon.gameObject.activeSelf;

        if (Icon != null)
            Icon.sprite = GetIcon();

        SetLocked();

        ButtonAnimator.InitializeColors();
    }

    private Sprite GetIcon()
    {
        switch (Task.Type)
        {
            case "tutorial_video":
            case "onboarding":
                return Video;

            case "skilltest":
                return SkillTest;

            case "minigame":
            case "action":
            case "interactive_video":
            case "teacher_selection":
                return MiniGame;

            case "play_song":
            case "practice_song":
            // Unknown task types also get the song icon.
            default:
                return Song;
        }
    }

    protected virtual void SetLocked()
    {
        Title.color = Task.IsLocked ? Colors.Badges.Locked : Colors.White;
        if (Icon != null)
            Icon.color = Task.IsLocked ? Colors.Badges.Locked : Colors.White;
        // Title, icon and favourite mark all use the locked colour together.
        FavoriteIcon.color = Task.IsLocked ? Colors.Badges.Locked : Colors.White;
    }

    public void OnClicked()
    {
        // In development mode locked tasks can still be played.
        if (Task.IsLocked && !PrivarenSettings.DevelopmentMode)
        {
            MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE);
            return;
        }

        PlayTask();
    }

    private void OnPremiumWindowCloseAfterMission(bool unlock)
    {
        // When the premium page closes without unlocking and the profile still lacks licensed
        // content, the user is sent to song selection instead.
        if (!unlock && !SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
            GoToSongSelection();
    }

    private void OnPremiumWindowCloseAfterSongSelection(bool unlock)
    {
        // These callbacks can arrive after the view is destroyed, which Unity reports as null.
        if (this == null)
            return;

        if (unlock && SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
        {
            PlayTask();
        }
        else if (unlock)
        {
            // The unlock was reported but the licence is still missing, so the mission-unlock
            // premium page opens again.
            LicensedPremiumMenuPage.Show(OnPremiumWindowCloseAfterMission, null, null, null, "UnlockFromMission", LicensedPremiumMenuPage.Mode.UNLOCK_FROM_MISSION);
        }
        else
        {
            GoToSongSelection();
        }
    }

    private void OnSongSelected(Genre? result)
    {
        if (this == null)
            return;

        // A null result leaves the genre and the task unchanged.
        if (result.HasValue)
        {
            UserData.Genre = result.Value;
            (Task as SongTask).SetGenre(result.Value);

            // Only genre None plays without a licence.
            if (result.Value != Genre.None && !SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
            {
                LicensedPremiumMenuPage.Show(OnPremiumWindowCloseAfterSongSelection, null, null, null, "LicensedSongInSongSelection", LicensedPremiumMenuPage.Mode.UNLOCK_FROM_MISSION);
            }
            else
            {
                PlayTask();
            }
        }
    }

    private void GoToSongSelection()
    {
        string nextSongText;
        Subscription subscription = SingletonBehaviour<ProfileManager>.Instance.Current.Subscription;

        // Picks the song selection button label from the subscription state: upgrade first, then
        // subscribe after a trial has started, otherwise a free trial.
        if (subscription.IsUpgradableSubscription())
            nextSongText = "Upgrade";
        else
            nextSongText = subscription.FreeTrialStarted ? "Subscribe" : "Start free trial";

        // The explicit cast throws if the current task is not a SongTask.
        OnboardingSongMenuPage.Show((SongTask)Task, OnSongSelected, nextSongText);
    }

    /// <summary>
    /// The mode is not used; after authorization this always calls Task.Play.
    /// </summary>
    public void Play(PlayMode mode)
    {
        if (!IsAuthorizedToPlayTask())
            return;

        Task.Play();
    }

    private void PlayTask()
    {
        if (!IsAuthorizedToPlayTask())
            return;

        // The current task is recorded before any overview page or launch.
        MissionManager.CurrentTask = Task;

        switch (Task.Type)
        {
            case "play_song":
            case "practice_song":
                if (Task.ParentMission.IsDirectLaunchEnabled)
                    Task.Play();
                else
                    SongOverviewMenuPage.Show(Task as SongTask);
                break;

            case "minigame":
            case "action":
                if (Task.ParentMission.IsDirectLaunchEnabled)
                    Task.Play();
                else
                    MinigameOverviewMenuPage.Show(Task);
                break;

            default:
                // Other types go through Play, which checks authorization a second time.
                Play(PlayMode.MainGameplay);
                break;
        }
    }

    private bool IsAuthorizedToPlayTask()
    {
        SongTask songTask = Task as SongTask;

        // Only song tasks that include licensed content and are not free songs can be blocked.
        // Every other task is always authorized.
        bool licensedSongInOfflineMission = songTask != null && songTask.IsLicensedContentIncluded && !songTask.IsFreeSongTask;

        if (licensedSongInOfflineMission && songTask.SongData.SongMeta.IsLicensed && !SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
        {
            // Opening the premium page here means a close without unlocking falls back to song
            // selection through OnPremiumWindowCloseAfterMission.
            LicensedPremiumMenuPage.Show(OnPremiumWindowCloseAfterMission, null, null, null, "LicensedSongInMission", LicensedPremiumMenuPage.Mode.UNLOCK_FROM_MISSION);
            return false;
        }

        return true;
    }
}

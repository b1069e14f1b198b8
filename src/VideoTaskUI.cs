/*
 * A task card for tutorial videos. Populate shows the description, enables play only for
 * "tutorial_video" tasks that are unlocked or in development mode, and greys the icon when the
 * task is locked. Play shows the hard paywall when it is required. Otherwise it raises
 * OnVideoOpened and plays the video full screen. When the video closes it either asks for a rating
 * or completes the task, then raises OnVideoClosed.
 */
using System;
using UnityEngine.UI;

/// <summary>
/// This is a little different from a generic TaskUI because we set
/// the close callback of the video plugin to play next.
/// </summary>
public class VideoTaskUI : TaskUI
{
    public Image Icon;
    public Fader Content;

    public static event Action<TutorialVideoTask> OnVideoOpened;
    public static event Action<TutorialVideoTask> OnVideoClosed;

    /// <summary>
    /// Static, so it is shared by every video card; no shown code sets it back to false.
    /// </summary>
    public static bool VideoRatedInSession = false;

    protected override void Populate(bool isNavigatedToFromNext)
    {
        base.Populate(isNavigatedToFromNext);

        this.Description.text = Task.Description;

        this.Content.Show();
        bool enablePlayButton = this.Task.Type == ("tutorial_video") && (!Task.IsLocked || PrivarenSettings.DevelopmentMode);

        EnablePlayButton(enablePlayButton);

        if (Icon != null)
        {
            var iconColor = (Task.IsLocked ? Colors.Grey6 : Colors.White);
            ButtonAnimator.ChangeGraphicColor(Icon, iconColor);
        }
    }

    protected override void Play()
    {
        if (HardPaywallMenuPage.ShouldBeShown())
        {
            HardPaywallMenuPage.Show();
        }
        else
        {
            // Play expects a TutorialVideoTask here, since its Url is read right after this cast.
            var videoTask = Task as TutorialVideoTask;

            if (OnVideoOpened != null)
            {
                OnVideoOpened(Task as TutorialVideoTask);
            }

            PrivarenMoviePlayer.PlayFullScreenVideo(videoTask.Url,
                            () =>
                            {
                                if (this == null) // when we play the tutorial the first time this object is already deleted
                                {
                                    return;
                                }

                                if (ShouldShowRating())
                                {
                                    VideoRatedInSession = true; // ensure that we don't ask for video rating more than once in a play session
                                    // With a rating, completion waits until the rating page calls
                                    // back.
                                    RatingMenuPage.Show(Task, "VideoFinished", () => CompleteTask());
                                }
                                else
                                {
                                    CompleteTask();
                                }

                                if (OnVideoClosed != null)
                                {
                                    OnVideoClosed(Task as TutorialVideoTask);
                                }
                            });

            // Runs as soon as playback starts, before the close callback.
            OnTaskPlayStarted();
        }
    }

    private void CompleteTask()
    {
        // Marks the task fully complete with a completion value of 1.
        Task.SetCompletion(1f, true, true);
    }

    private bool ShouldShowRating()
    {
        if (DailyLesson.IsStageRunning)
        {
            return false;
        }

        if (VideoRatedInSession)
        {
            return false;
        }

        // A non-zero stored rating means the user already rated this task.
        if (RatingRepository.GetRating(Task) != 0)
        {
            return false;
        }

        // The integer Range excludes its upper bound, giving 0 to 4, so an unrated video asks for
        // a rating one time in five.
        return UnityEngine.Random.Range(0, 5) == 0;
    }
}

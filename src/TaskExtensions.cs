/*
 * Starts a learning task from its type string by opening the matching game, video, minigame,
 * script or menu page. PlayTask first checks the end-of-lesson paywall and the licensed-content
 * upgrade, then records the task and dispatches on Task.Type. Action and minigame tasks wait for
 * the overlay transition to the menu, and voice minigames also pass a paywall, an interlude ad and
 * a microphone check. Video tasks download first, may show a rating menu, and then mark completion
 * and raise VideoTaskPlaybackFinished. The static flag isVideoPlaybackFinishedInRmMode is shared
 * across calls, so at most one rating menu opens here per static lifetime.
 */
using System;
using UniRx;
using UnityEngine;
using Privaren.Models;

public static class TaskExtensions
{
    /// <summary>
    /// Raised after a tutorial video is marked complete and progress is refreshed. It stays null
    /// until something subscribes.
    /// </summary>
    public static event System.Action VideoTaskPlaybackFinished;

    private const float RATING_MENU_DELAY = 0.3f;
    /// <summary>
    /// Set once a rating menu has been shown for a video. Nothing in this class clears it, so every
    /// later video skips the rating.
    /// </summary>
    private static bool isVideoPlaybackFinishedInRmMode;

    /// <summary>
    /// Type strings must match the runtime class, because several cases use direct casts that throw
    /// InvalidCastException on a mismatch. onTaskUnlocked is only handed to the upgrade popup.
    /// </summary>
    public static void PlayTask(this Privaren.Models.Task task, UserGameplayConfiguration gameplayConfiguration, Action<bool> onTaskUnlocked = null)
    {
        if (gameplayConfiguration == null)
        {
            throw new Exception("No UserGameplayConfiguration provided");
        }
        if (LegacySingleton<PopupManager>.Instance.ShowEndLessonPaywall())
        {
            return;
        }
        if (LegacySingleton<PopupManager>.Instance.UpgradeToLicensedContentForTask(task as SongTask, onTaskUnlocked))
        {
            return;
        }
        // These three steps run before the switch, so tasks of an unknown type are still
        // registered as current and in history.
        TaskSession.CurrentTask = task;
        TaskHistory.Register(task);
        TaskUI.OnTaskPlayStarted(task);
        switch (task.Type)
        {
            case "action":
                // The first handler receives each value of the transition observable and the
                // second receives its error. OnReportCompleted gets false on error and then does
                // nothing.
                LegacySingleton<ExclusiveOverlayManager>.Instance.BeginTransitionToMenu(true).Subscribe<Unit>(
                    _ => OnReportCompleted(task as ActionTask, true, gameplayConfiguration.PlayMode),
                    _ => OnReportCompleted(task as ActionTask, false, gameplayConfiguration.PlayMode));
                break;
            case "minigame":
                LegacySingleton<ExclusiveOverlayManager>.Instance.BeginTransitionToMenu(true).Subscribe<Unit>(
                    _ => StartMinigame(task as MinigameTask, gameplayConfiguration.Part, true),
                    _ => StartMinigame(task as MinigameTask, gameplayConfiguration.Part, false));
                break;
            case "tutorial_video":
                PlayVideo((VideoTask)task, gameplayConfiguration.WasStartedFromGuidedLesson);
                break;
            case "skilltest":
                ((SkillTest)task).StartSkillTestForTask();
                break;
            case "onboarding":
                OnboardingController.Instance.StartFromSyllabus(LearnNowDialogMessageTemplate.Unknown);
                break;
            case "play_song":
                StartGame((SongTask)task, gameplayConfiguration);
                break;
            case "practice_song":
                // This changes the caller's configuration object, so a reused configuration stays
                // in practice mode for later plays.
                gameplayConfiguration.StartInPracticeMode = true;
                StartGame((SongTask)task, gameplayConfiguration);
                break;
            case "interactive_video":
                PlayInteractiveVideo((InteractiveVideoTask)task);
                break;
            case "teacher_selection":
                {
                    TeacherSelectionTask teacherSelectionTask = (TeacherSelectionTask)task;
                    // If TaskData is null, the task is registered but no page opens.
                    if (teacherSelectionTask.TaskData != null)
                    {
                        VoiceTeacherSelectionMenuPage.Show(teacherSelectionTask.TaskData, teacherSelectionTask);
                    }
                }
                break;
            default:
                Debug.LogError("Type " + task.Type + "not implemented");
                break;
        }
    }

    /// <summary>
    /// The ad callback calls this method again, so the paywall and ad checks repeat after the ad
    /// before the page opens. Errors from the transition are swallowed and leave no page shown.
    /// </summary>
    private static void PlayInteractiveVideo(InteractiveVideoTask task)
    {
        if (LegacySingleton<PopupManager>.Instance.ShowEndLessonPaywall())
        {
            return;
        }
        if (LegacySingleton<PopupManager>.Instance.ShowInterludeAd(delegate { PlayInteractiveVideo(task); }))
        {
            return;
        }
        if (task.TaskData != null)
        {
            LegacySingleton<ExclusiveOverlayManager>.Instance.BeginTransitionToMenu(true).Subscribe<Unit>(x =>
            {
                InteractiveVideoMenuPage.Show(task.TaskData, task, false);
            }, (System.Exception others) => {});
        }
    }

    /// <summary>
    /// A task with a SongId goes through the delayed loading-screen path. Otherwise the script
    /// starts at once. Either way the minigame overview is hidden while a guided mission page is
    /// visible.
    /// </summary>
    private static void OnReportCompleted(ActionTask task, bool success, TaskPlayMode playMode)
    {
        if (!success)
        {
            return;
        }
        if (!string.IsNullOrEmpty(task.SongId))
        {
            StartMidiGame(task, playMode);
        }
        else
        {
            StartScriptTask(task, playMode);
        }
        if (MenuPage<GuidedMissionMenuPage>.Visible.Value)
        {
            MinigameOverviewMenuPage.Hide();
        }
    }

    private static void StartMidiGame(ActionTask task, TaskPlayMode playMode)
    {
        GenericLoadingScreen.Show(string.Empty, string.Empty, false, null);
        // Waits RATING_MENU_DELAY (0.3 s) before starting the script. The loading screen is
        // hidden afterwards if it still exists.
        WaitForSecondsInvokeHelper.Invoke(SingletonBehaviour<CoroutineRunner>.Instance, RATING_MENU_DELAY, delegate
        {
            StartScriptTask(task, playMode);
            if (MenuPage<GenericLoadingScreen>.Instance != null)
            {
                MenuPage<GenericLoadingScreen>.Instance.gameObject.SetActive(false);
            }
        });
    }

    /// <summary>
    /// The negated != uses Unity's overloaded comparison, so a destroyed runner also counts as
    /// missing and is skipped. Init must come before Run.
    /// </summary>
    private static void StartScriptTask(ActionTask task, TaskPlayMode playMode)
    {
        ScriptRunner scriptRunner = SingletonBehaviour<ScriptRunner>.Instance;
        if (!(scriptRunner != null))
        {
            return;
        }
        scriptRunner.Init(task);
        scriptRunner.Run(playMode);
    }

    /// <summary>
    /// part is only used by the Puzzle game. The three voice games go through
    /// ShowMinigameAndPaywall, while the others open directly without the microphone check.
    /// </summary>
    private static void StartMinigame(MinigameTask task, int? part, bool success)
    {
        if (!success)
        {
            return;
        }
        switch (task.GameType)
        {
            case MinigameType.Puzzle:
                EarPuzzleMenuPage.Show(task, part);
                break;
            case MinigameType.FindNote:
                FindNoteMenuPage.Show(task, false);
                break;
            case MinigameType.ChaseVoiceNote:
                {
                    Action action = delegate
                    {
                        ChaseVoiceNoteMenuPage.Show(task);
                    };
                    ShowMinigameAndPaywall(action);
                    break;
                }
            case MinigameType.ShieldVoiceTrainer:
                ShieldVoiceTrainerMenuPage.Show(task);
                break;
            case MinigameType.VibratoVisualizer:
                VibratoVisualizer.Show();
                break;
            case MinigameType.DeliveryVoiceTrainer:
                {
                    Action action2 = delegate
                    {
                        DeliveryVoiceTrainerMenuPage.Show(task);
                    };
                    ShowMinigameAndPaywall(action2);
                    break;
                }
            case MinigameType.VoiceBreakOut:
                {
                    Action action3 = delegate
                    {
                        BreakOutMenuPage.Show(task);
                    };
                    ShowMinigameAndPaywall(action3);
                    break;
                }
            default:
                Debug.LogError("Game type " + task.GameType + " not implemented");
                break;
        }
        if (MenuPage<GuidedMissionMenuPage>.Visible.Value)
        {
            MinigameOverviewMenuPage.Hide();
        }
    }

    /// <summary>
    /// If microphone permission is denied, nothing opens and no error is reported.
    /// </summary>
    private static void ShowMinigameAndPaywall(Action showMinigame)
    {
        if (LegacySingleton<PopupManager>.Instance.ShowEndLessonPaywall())
        {
            return;
        }
        if (LegacySingleton<PopupManager>.Instance.ShowInterludeAd(delegate { ShowMinigameAndPaywall(showMinigame); }))
        {
            return;
        }
        MicPermission.CheckMicrophonePermission(delegate (bool microphonePermissionGranted)
        {
            if (microphonePermissionGranted && showMinigame != null)
            {
                showMinigame();
            }
        });
    }

    private static void PlayVideo(VideoTask task, bool wasStartedFromGuidedLesson)
    {
        // Playback logic only runs in the callback passed to the download.
        RemoteFiles.DownloadOrFail(task.Url, delegate
        {
            StartPlayVideo(task, wasStartedFromGuidedLesson);
        });
    }

    /// <summary>
    /// When a rating is allowed, completion waits until the rating menu calls back. If the menu is
    /// never closed, the task is not marked complete.
    /// </summary>
    private static void StartPlayVideo(VideoTask task, bool wasStartedFromGuidedLesson)
    {
        bool flag = IsVideoRatingAllowed(task, wasStartedFromGuidedLesson);
        if (flag)
        {
            isVideoPlaybackFinishedInRmMode = true;
            RatingMenuPage.Show(task, "VideoFinished", delegate
            {
                OnVideoPlaybackFinished(task);
            });
        }
        else
        {
            OnVideoPlaybackFinished(task);
        }
    }

    private static void OnVideoPlaybackFinished(VideoTask task)
    {
        // Completion is set to 1f, which is full completion, before progress is refreshed for the
        // current instrument.
        task.SetCompletion(1f, true, true);
        SyllabusManager.RefreshProgress(InstrumentSelection.LegacyCurrentInstrument, null);
        if (TaskExtensions.VideoTaskPlaybackFinished != null)
        {
            TaskExtensions.VideoTaskPlaybackFinished();
        }
    }

    /// <summary>
    /// The checks run in order: guided lessons never rate, then a rating already shown here, then
    /// any popup for this task this session. For example, with none of these true, Range(0, 5)
    /// returns an int from 0 to 4, so a rating appears with 1 in 5 odds.
    /// </summary>
    private static bool IsVideoRatingAllowed(Privaren.Models.Task task, bool wasStartedFromGuidedLesson)
    {
        if (wasStartedFromGuidedLesson)
        {
            return false;
        }
        if (isVideoPlaybackFinishedInRmMode)
        {
            return false;
        }
        if (RatingMenuDisplayer.GetPopupCountThisSession(task) != 0)
        {
            return false;
        }
        return UnityEngine.Random.Range(0, 5) == 0;
    }

    private static void StartGame(SongTask task, UserGameplayConfiguration gameplayConfiguration)
    {
        SongLever.ShowLesson(task.SongData, gameplayConfiguration, null);
    }
}

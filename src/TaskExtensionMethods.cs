/*
 * Starts a task and routes it to the screen that runs its kind. Play first checks the hard
 * paywall. For song tasks, when a callback is given, it also checks the song license. It then
 * records the task as current, reports it to analytics and the task UI, and dispatches on the
 * task's Type string. Several branches close the screen curtain first, and some also wait for the
 * asset loader or microphone permission before a page opens. Tutorial videos end through
 * OnVideoFinished, which may show a rating popup before marking the task complete.
 */
using System;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;

public static class TaskExtensionMethods
{
	private const float FADE_DURATION = 0.3f;
	private const float FADE_OVERLAY_EXTRA_ALPHA = 1f;

	/// <summary>
	/// Set when a rating popup is shown after a video. Nothing in this class clears it, so
	/// ShouldShowRatingPopup returns false for every later video in the same run of the app.
	/// </summary>
	private static bool IsShowingRatingPopupWhenFinishedVideo;
	
	public static void Play(this Task task, VisualTheme visualTheme = VisualTheme.Normal, int? partID = null, bool enableNoteDurationVisualisation = false, Action<bool> licensedCheckResultAction = null)
    {
		// The paywall check comes before everything else, so a blocked user never changes the
		// current task or sends a start event.
		if (HardPaywallMenuPage.ShouldBeShown ())
		{
			HardPaywallMenuPage.Show ();
			return;
		}

		// The license check runs only when the caller passes a callback and the task is a
		// SongTask; free song tasks skip it.
		if(licensedCheckResultAction != null && task is SongTask)
		{
			SongTask playSongTask = task as SongTask;

			if(!playSongTask.IsFreeSongTask && playSongTask.SongData.SongMeta.IsLicensed && !SongDataManager.IsUserAllowedToPlaySong (playSongTask.SongData))
			{
				// Play stops here and hands the callback to the unlock page.
				LicensedPremiumMenuPage.Show (licensedCheckResultAction, null, source: "LicensedSongInTask", mode: LicensedPremiumMenuPage.Mode.UNLOCK_FROM_MISSION);
				return;
			}
		}

		// These three steps run for every type that passes the checks, including an unknown type,
		// which afterwards only logs an error.
		MissionManager.CurrentTask = task;
        TaskAnalytics.TrackTaskStarted(task);
        TaskUI.OnTaskPlayStarted(task.Id);

		// Fetched once before the switch; only the minigame and interactive video branches pass it
		// on.
		var welEvaluator = LanleTor.Instance.GetExerciseSong().GetWelEvaluator();
		
		switch(task.Type)
        {
            case "action":
                // The curtain's error handler still calls OnScriptChanged, but with false, which
                // does nothing, so the action does not start. The minigame branch below behaves
                // the same way through OnMiniGame.
                ScreenCurtainController.ClosePage(true).Subscribe(_ =>
					OnScriptChanged(task as ActionTask, true, visualTheme)
					,
					(exception) =>
					{
						OnScriptChanged(task as ActionTask, false, visualTheme);
					}
				);
                break;
            case "minigame":
                ScreenCurtainController.ClosePage(true).Subscribe(_ =>
					OnMiniGame(task as MinigameTask, welEvaluator, partID, true)
					,
					(exception) =>
					{
						OnMiniGame(task as MinigameTask, welEvaluator, partID, false);
					}
				);
                break;
			case "tutorial_video":
            {
                PlayVideo(task as TutorialVideoTask);
                break;
            }
            case "skilltest":
            {
                (task as SkilltestMissionTask).StartSkilltestSong();
                break;
            }
            case "onboarding":
			{
				OnboardingManager.Play();
				break;
			}
			case "play_song":
				OnSongStart(task as SongTask, enableNoteDurationVisualisation, visualTheme);
				break;
			case "practice_song":
				// Practice songs always turn on note duration visualisation, whatever flag was
				// passed to Play.
				OnSongStart(task as SongTask, true, visualTheme);
				break;
			case "interactive_video":
				OnInteractiveVideoStart(task as InteractiveTutorialVideoTask, welEvaluator);
				break;
			case "teacher_selection":
				// A teacher selection task without TaskData opens nothing.
				if(((TeacherTask)task).TaskData != null)
				{
					VoiceTeacherSelectionMenuPage.Show(((TeacherTask)task).TaskData, (TeacherTask)task);
				}
				break;
			default:
				Debug.LogError("Type " + task.Type + "not implemented");
				break;
		}
	}

	private static void OnInteractiveVideoStart(InteractiveTutorialVideoTask interactiveVideoTask, WelEvaluator welEvaluator)
	{
		// Deferred until the asset loader reports completion; if loading has already completed it
		// runs at once. A curtain error is swallowed, and no page opens then.
		Action start = () =>
		{
			if(interactiveVideoTask.TaskData != null)
			{
				ScreenCurtainController.ClosePage(true).Subscribe
				(
					(_) => InteractiveVideoMenuPage.Show(interactiveVideoTask.TaskData, interactiveVideoTask, false), 
					(e) => { }
				);
			}
		};
		if (DrasarenAssetLoader.Instance.isLoadingComplete())
		{
			start();
		}
		else
		{
			DrasarenAssetLoader.Instance.AddLoadingCompleteListener(start);
		}
	}

	private static void OnMiniGame(MinigameTask miniGameTask, WelEvaluator welEvaluator, int? partID, bool success)
	{
		if(!success)
			return;

		// Three game types go through ShowIfDrasarenAssetLoaded, which also requires microphone
		// permission; the others open at once.
		switch(miniGameTask.GameType)
		{
			case MinigameType.Puzzle:
				EarPuzzleMenuPage.Show(miniGameTask, partID);
				break;
			case MinigameType.FindNote:
				FindNoteMenuPage.Show(miniGameTask, false);
				break;
			case MinigameType.ChaseVoiceNote:
				ShowIfDrasarenAssetLoaded(() => ChaseVoiceNoteMenuPage.Show(miniGameTask, welEvaluator));
				break;
			case MinigameType.ShieldVoiceTrainer:
				ShieldVoiceTrainerMenuPage.Show(miniGameTask);
				break;
			case MinigameType.VibratoVisualizer:
				VibratoVisualizer.Show(welEvaluator);
				break;
			case MinigameType.DeliveryVoiceTrainer:
				ShowIfDrasarenAssetLoaded(() => DeliveryVoiceTrainerMenuPage.Show(miniGameTask));
				break;
			case MinigameType.VoiceBreakOut:
				ShowIfDrasarenAssetLoaded(() => BreakOutMenuPage.Show(welEvaluator, miniGameTask));
				break;
			default:
				Debug.LogError("Game type " + miniGameTask.GameType.ToString() + " not implemented");
				break;
		}
	}

	private static void ShowIfDrasarenAssetLoaded(Action show)
	{
		Action start = () =>
		{
			// show runs only when the permission observable emits a value; if it errors or
			// completes without one, the page never opens.
			MicrophonePermission.RequirePermission().Subscribe(_ =>
			{
				show();
			});
		};
		if (DrasarenAssetLoader.Instance.isLoadingComplete())
		{
			start();
		}
		else
		{
			DrasarenAssetLoader.Instance.AddLoadingCompleteListener(start);
		}
	}

	private static void OnSongStart(SongTask playSongTask, bool enableNoteDurationVisualisation, VisualTheme visualTheme)
	{
		Song song = playSongTask.SongData;
		// This task setting is passed as noteDurationVisualisationEnabled, while the caller's flag
		// fills the second positional argument of PlaySong.
		bool enableNoteDuration = playSongTask.CurrentSongTaskData.IsNoteDurationVisualisationEnabled;

		SongLoader.PlaySong(song, enableNoteDurationVisualisation, false, playSongTask.CurrentSongTaskData.UseGentleTimingTexts, isBallBouncingBeforeSongDisabled: playSongTask.CurrentSongTaskData.IsBallBouncingBeforeSongDisabled, noteDurationVisualisationEnabled: enableNoteDuration);
	}

    private static void OnScriptChanged(ActionTask actionTask, bool isReady, VisualTheme visualTheme)
	{
		// A false isReady, which comes from a failed curtain close, skips all of this.
		if(isReady)
		{
			// The back button stays blocked for 1 second. The script starts at FADE_DURATION, 0.3
			// s, so the button is still blocked for about 0.7 s after the script runs.
			SingletonBehaviour<MenuManager>.Instance.BackButtonDisabled = true;

			if(!string.IsNullOrEmpty(actionTask.SongId))
			{
				// Only tasks with a song show a loading screen; the delayed step below hides it
				// once the script has started.
				GenericLoadingScreen.Show(String.Empty, String.Empty, false, null);
			}

			CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, FADE_DURATION, () =>
			{
				ScriptRunner scriptRunner = SingletonBehaviour<ScriptRunner>.Instance;
				if(scriptRunner != null)
				{
					scriptRunner.Init(actionTask.Script, actionTask);
					scriptRunner.Run();
				}

				if(MenuPage<GenericLoadingScreen>.Instance != null)
				{
					MenuPage<GenericLoadingScreen>.Instance.gameObject.SetActive(false);
				}
			});

			CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, 1f, () => SingletonBehaviour<MenuManager>.Instance.BackButtonDisabled = false);

			if(GuidedMissionMenuPage.Visible.Value)
			{
				MinigameOverviewMenuPage.Hide();
			}
		}
	}

	private static void PlayVideo(TutorialVideoTask videoTask)
    {
		string videoName = videoTask.Url;

		// The callback fires when playback ends, and completion is recorded from there, not when
		// playback starts.
		PrivarenMoviePlayer.PlayFullScreenVideo(videoName, () => OnVideoFinished(videoTask));
	}

	private static void OnVideoFinished(TutorialVideoTask videoTask)
	{
		if(ShouldShowRatingPopup(videoTask))
		{
			IsShowingRatingPopupWhenFinishedVideo = true;
			
			// VideoTaskFinished is passed as the popup's callback, so completion waits until the
			// popup reports back.
			RatingMenuPage.Show(videoTask, "VideoFinished", ()=>VideoTaskFinished(videoTask));
		}
		else
		{
			VideoTaskFinished(videoTask);
		}
	}
	
	private static void VideoTaskFinished(TutorialVideoTask videoTask)
	{
		videoTask.SetCompletion(1.0f, true, true);
		TaskEvents.SendFinishedVideoEvent(null);
	}
	
	private static bool ShouldShowRatingPopup(Task task)
	{
		// No popup appears while a daily lesson stage runs, after one has already been shown, or
		// once the task has a rating.
		if(DailyLesson.IsStageRunning)
			return false;
		
		if(IsShowingRatingPopupWhenFinishedVideo)
			return false;
		
		// The popup is offered only if the task was never rated.
		if (RatingRepository.GetRating(task) != 0)
			return false;
		
		// The integer overload of Range excludes its upper bound, giving 0 to 4, so an eligible
		// video shows the popup one time in five.
		return (UnityEngine.Random.Range(0,5) == 0);
	}
}

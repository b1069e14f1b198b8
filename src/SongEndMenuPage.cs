/*
 * Builds and runs the end-of-song screen. The static Show creates the page and fills it with the
 * song, exercise and optional part. Populate then decides from the scoring records whether the
 * player succeeded, raises SongFinishedEvent, schedules the score reveal and plays feedback
 * sounds. The overview, statistics and leaderboard tabs are created in TabContent the first time
 * they are used, and ShowTab swaps between them. Leaving through back, replay or a suggested
 * action first passes daily-lesson checks, an optional daily-goal popup and the rating gate, with
 * SongData, Part, currentTab and isRatingEnabled shared across these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Drasaren;
using UnityEngine;
using UnityEngine.UI;

public class SongEndMenuPage : AnimatedMenuPage<SongEndMenuPage>
{
	/// <summary>
	/// Raised from Populate with the song id and whether the player finished without failing; it is
	/// null-checked because there may be no subscribers.
	/// </summary>
	public static event Action<string, bool> SongFinishedEvent;

	public UnityEngine.UI.Text Title;

	public MenuButtonManager ButtonManager;

	public SongEndSuggestionManager SuggestionsManager;

	public SongOverview OverviewPrefab;

	public SongLeaderboard LeaderboardPrefab;

	public SongStatistics StatisticsPrefab;

	public ContentAnimator TabContent;

	public ScoreCounterView ScoreCounter;

	public UnityEngine.UI.Text HighscoreLabel;

	public SongEndNewScoreIcon NewScoreIcon;

	public GameObject FavoriteButton;

	public GameObject UnfavoriteButton;

	public GameObject ReplayButton;

	public DirectionAnimator TopAnimator;

	public DirectionAnimator BottomAnimator;

	public ChallengeBackground ChallengeBackground;

	public ChallengeColoring ChallengeColoring;

	public GameObject RateSongButton;

	public RatingDisplay RatingDisplay;

	public DailyGoalDial DailyGoalDial;

	/// <summary>
	/// Each tab instance is created on its first display and reused afterwards, so later visits
	/// only re-initialize it.
	/// </summary>
	private SongOverview overviewInstance;

	private SongLeaderboard leaderboardInstance;

	private SongStatistics statisticsInstance;

	/// <summary>
	/// GameObject of the tab shown last; while it is null, ShowTab shows the first tab directly
	/// without the hide animation.
	/// </summary>
	private GameObject currentTab;

	/// <summary>
	/// Written by ShowRatingDisplay; when true, going back passes through the rating gate before
	/// closing.
	/// </summary>
	private bool isRatingEnabled;

	/// <summary>
	/// Labels already logged by this instance, so each tab sends its analytics event at most once.
	/// </summary>
	private List<string> sentAnalyticsEvents = new List<string>();

	public ExerciseData ExerciseData
	{
		get;
		private set;
	}

	public SongData SongData
	{
		get;
		private set;
	}

	/// <summary>
	/// Null when no part is set; the NextPart suggestion reads Part.Value, so it needs a part to be
	/// present.
	/// </summary>
	public int? Part
	{
		get;
		private set;
	}

	/// <summary>
	/// When set and the player succeeded, Populate plays success sounds instead of the normal ones;
	/// TakeSkillTest opens this mission.
	/// </summary>
	public Mission SuggestedSkillTest
	{
		get;
		set;
	}

	public bool IsSyllabusSong
	{
		get
		{
			return SongData.IsFromSyllabus;
		}
	}

	/// <summary>
	/// True only when the current task belongs to a skill-test mission; in that case
	/// ShowNavigationElements hides the rating controls.
	/// </summary>
	public bool IsSkillTestSong
	{
		get
		{
			return MissionManager.CurrentTask != null && MissionManager.CurrentTask.ParentMission != null && MissionManager.CurrentTask.ParentMission.IsSkillTest;
		}
	}

	/// <summary>
	/// CreateInstance runs before Instance is used, because ShowInstance is reached through that
	/// singleton.
	/// </summary>
	public static void Show(SongData songData, ExerciseData exerciseData, int? part)
	{
		MenuPage<SongEndMenuPage>.CreateInstance();
		MenuPage<SongEndMenuPage>.Instance.ShowInstance(songData, exerciseData, part);
	}

	public static void Hide()
	{
		if (!(MenuPage<SongEndMenuPage>.Instance == null))
		{
			MenuPage<SongEndMenuPage>.Instance.Close();
		}
	}

	/// <summary>
	/// The song context is stored before Open and Populate because both of them, and the tab
	/// actions, read SongData and Part.
	/// </summary>
	private void ShowInstance(SongData songData, ExerciseData exerciseData, int? part)
	{
		DailyLesson.OnSongEnded();
		SongData = songData;
		ExerciseData = exerciseData;
		Part = part;
		Title.text = SongData.Title.ToUpper();
		ChallengeBackground.Populate(SongData.WeeklyChallenge);
		ChallengeColoring.Populate(SongData.WeeklyChallenge);
		Open();
		Populate();
		// Global and Friends are always added; My Level comes first only when its feature toggle
		// is on, so the submenu has two or three entries.
		List<MenuButtonAction> leaderboardActions = new List<MenuButtonAction>();
		if (FeatureToggles.UserLevelLeaderboard.IsEnabled)
		{
			leaderboardActions.Add(new OnClickMenuButtonAction("My Level", delegate
			{
				ShowTab(delegate
				{
					ShowLeaderboards(LeaderboardType.MyLevel);
				});
			}));
		}
		leaderboardActions.Add(new OnClickMenuButtonAction("Global", delegate
		{
			ShowTab(delegate
			{
				ShowLeaderboards(LeaderboardType.Global);
			});
		}));
		leaderboardActions.Add(new OnClickMenuButtonAction("Friends", delegate
		{
			ShowTab(delegate
			{
				ShowLeaderboards(LeaderboardType.Friends);
			});
		}));
		ReplayButton.SetActive(!DailyLesson.CurrentStageCompleted);
		// The Timing suggestion in ExecuteSuggestedAction clicks Buttons[1], so reordering these
		// entries changes which tab it opens.
		ButtonManager.ReplaceButtons(new OnClickMenuButtonAction("Overview", delegate
		{
			ShowTab(ShowOverview);
		}), new OnClickMenuButtonAction("Statistics", delegate
		{
			ShowTab(ShowStatistics);
		}), new TopMenuButtonAction("Leaderboards", leaderboardActions.ToArray()));
	}

	private void Populate()
	{
		// PlayerFailedInSong also initializes red-dot settings on success, so it is called once
		// here and the result is reused.
		bool didPlayerFinishSongSuccessfully = !PlayerFailedInSong();
		if (SongEndMenuPage.SongFinishedEvent != null)
		{
			SongEndMenuPage.SongFinishedEvent(SongData.SongId, didPlayerFinishSongSuccessfully);
		}
		RateGate.CalculateShouldBeShown();
		UpdateFavorite();
		SessionMetrics.AddCurrentSong((!didPlayerFinishSongSuccessfully) ? "failed" : "succeeded");
		AnalyticsHelper.AddAudioSnapshot(SongData);
		int lastHighscore = ScoresHelper.LastHighscore;
		int latestTotalScore = ScoringHandler.Instance.GetLatestTotalScore();
		bool isNewHighscore = latestTotalScore > lastHighscore;
		HighscoreLabel.text = lastHighscore.ToString();
		NewScoreIcon.gameObject.SetActive(isNewHighscore);
		int count = ScoringHandler.Instance.CurrentSongRecords.Count;
		// Each play record adds 0.6 s; for example, two records give 0.7 + 2 × 0.6 = 1.9 s before
		// the top and bottom panels animate in and the score counts up.
		float entranceDelay = 0.7f + (float)count * 0.6f;
		CoroutineExtensions.SafelyStartDelayedCoroutine(this, entranceDelay, delegate
		{
			TopAnimator.Show();
			BottomAnimator.Show();
			ScoreCounter.CountToValue(latestTotalScore, 0, 0.7f);
			if (isNewHighscore)
			{
				NewScoreIcon.Show(1.4f);
			}
		});
		// A new highscore adds 3 × 0.7 = 2.1 s instead of 1.4 s; with 1.9 s of entrance delay,
		// mission feedback starts after 4.0 s or 3.3 s.
		float delay = entranceDelay + (float)((!isNewHighscore) ? 2 : 3) * 0.7f;
		SuggestionsManager.DoMissionFeedback(this, delay);
		// Mission feedback is already scheduled at this point, so only the sounds and the
		// daily-goal dial are skipped here.
		if (AdLessonController.Instance.NoFeedbackToUser)
		{
			return;
		}
		if (!didPlayerFinishSongSuccessfully)
		{
			SuggestionsManager.PlayFailSounds();
		}
		else if (SuggestedSkillTest != null)
		{
			SuggestionsManager.PlaySuccessSounds();
		}
		else
		{
			SuggestionsManager.PlayNormalSounds();
		}
		DailyGoalDial.gameObject.SetActive(FeatureToggles.DailyGoal.IsEnabled);
		DailyGoalManager.Get(DailyGoalType.Stars, delegate(DailyGoalLog log)
		{
			// The dial fills 0.3 s after the panels start to enter.
			OnDailyGoalLogLoaded(log, entranceDelay + 0.3f);
		});
	}

	private void OnDailyGoalLogLoaded(DailyGoalLog log, float delay)
	{
		// Logged only when the goal has been reached at least once, with that count as the event
		// value.
		if (log.Current.TimesReached > 0)
		{
			AppEvent.LogEvent(new Dictionary<AppEventType, int>
			{
				{
					AppEventType.DailyGoalReached,
					log.Current.TimesReached
				}
			});
		}
		CoroutineExtensions.SafelyStartDelayedCoroutine(this, delay, delegate
		{
			DailyGoalDial.Initialize(log.Current.Count, log.Current.Goal);
		});
	}

	/// <summary>
	/// Maps each suggestion to a navigation step, and unlisted values fall back to the back-press
	/// path.
	/// </summary>
	public void ExecuteSuggestedAction(SongEndSuggestionManager.SuggestedAction suggestedAction)
	{
		switch (suggestedAction)
		{
		case SongEndSuggestionManager.SuggestedAction.TakeSkillTest:
		{
			// The page leaves through the back path first, and then the mission page opens on the
			// suggested skill test.
			OnBackPressed();
			MissionMenuPage.Show(SuggestedSkillTest);
			break;
		}
		case SongEndSuggestionManager.SuggestedAction.TryAgain:
		case SongEndSuggestionManager.SuggestedAction.AlmostPerfect:
			OnReplayClicked();
			break;
		case SongEndSuggestionManager.SuggestedAction.PlayInPracticeMode:
			Close();
			MenuController.GoToSong(SongData, Part, true);
			break;
		case SongEndSuggestionManager.SuggestedAction.NextPart:
			Close();
			MenuController.GoToSong(SongData, Part.Value + 1, false);
			break;
		case SongEndSuggestionManager.SuggestedAction.NextSong:
			OnBackPressed();
			ResumeMissionIfNeeded();
			break;
		case SongEndSuggestionManager.SuggestedAction.Timing:
		{
			ButtonManager.Buttons[1].OnClicked();
			break;
		}
		case SongEndSuggestionManager.SuggestedAction.TroubleshootAudio:
		{
			TroubleshootMenu<TroubleshootInputMenu>.Show();
			break;
		}
		case SongEndSuggestionManager.SuggestedAction.OpenTuner:
			MainGameplayController.Instance.OpenTuner(true);
			break;
		case SongEndSuggestionManager.SuggestedAction.SkipDailyLessonTask:
			ResumeDailyLesson(true);
			break;
		case SongEndSuggestionManager.SuggestedAction.ContinueDailyLesson:
			ResumeDailyLesson(false);
			break;
		default:
			OnBackPressed();
			break;
		}
	}

	/// <summary>
	/// Any record with zero stars counts as a failure; for example, records of 3 and 0 stars fail,
	/// and so does a song stopped for failing. On success, each red-dot setting is set to true only
	/// while it is still unset, so a stored value is kept.
	/// </summary>
	private bool PlayerFailedInSong()
	{
		bool songStoppedDueToUserFailing = ScoringHandler.Instance.SongStoppedDueToUserFailing;
		List<SongPlayInformation> currentSongRecords = ScoringHandler.Instance.CurrentSongRecords;
		bool hasZeroStarRecord = false;
		for (int i = 0; i < currentSongRecords.Count; i++)
		{
			if (currentSongRecords[i].StarCount == 0)
			{
				hasZeroStarRecord = true;
			}
		}
		bool playerFailed = songStoppedDueToUserFailing || hasZeroStarRecord;
		if (!playerFailed)
		{
			if (!PrivarenSettings.ShowRedDotForSongs.HasValue)
			{
				PrivarenSettings.ShowRedDotForSongs = true;
			}
			if (!PrivarenSettings.ShowRedDotForChallenges.HasValue)
			{
				PrivarenSettings.ShowRedDotForChallenges = true;
			}
		}
		return playerFailed;
	}

	/// <summary>
	/// There are three cases. The first tab shows at once. If the page is inactive, the old tab is
	/// hidden without animation. Otherwise any coroutine on this behaviour is stopped before the
	/// animated reload starts.
	/// </summary>
	private void ShowTab(Action showTab)
	{
		if (currentTab == null)
		{
			showTab();
		}
		else if (!base.gameObject.activeSelf)
		{
			currentTab.gameObject.SetActive(false);
			showTab();
		}
		else
		{
			StopAllCoroutines();
			StartCoroutine(ReloadCoroutine(showTab));
		}
	}

	/// <summary>
	/// Waits until TabContent reports AnimationState 0 before swapping tabs. showTab repoints
	/// currentTab, so the SetActive(true) that follows applies to the new tab.
	/// </summary>
	private IEnumerator ReloadCoroutine(Action showTab)
	{
		TabContent.Hide();
		while (TabContent.AnimationState != 0)
		{
			yield return null;
		}
		currentTab.SetActive(false);
		showTab();
		currentTab.SetActive(true);
		TabContent.Show();
		// The challenge banner and instrument background are hidden only while the leaderboard tab
		// is shown.
		bool active = leaderboardInstance == null || currentTab != leaderboardInstance.gameObject;
		ChallengeBackground.BannerImage.gameObject.SetActive(active);
		GetComponentInChildren<InstrumentBackground>(true).Toggle(active);
	}

	private void SendAnalyticsEvent(string actionLabel)
	{
		if (!sentAnalyticsEvents.Contains(actionLabel))
		{
			Analytics.LogEvent("Song End Screen Accessed", "Game", string.Empty, new Dictionary<string, string>
			{
				{
					"Song End Screen Action",
					actionLabel
				},
				{
					"Song Type",
					SongData.Type.ToString()
				}
			}, true, true);
			sentAnalyticsEvents.Add(actionLabel);
		}
	}

	private void ShowOverview()
	{
		if (overviewInstance == null)
		{
			// The tab is created under TabContent, and PrepareTab zeroes its anchored position and
			// size delta so that it matches its anchors with no offset.
			overviewInstance = TabContent.gameObject.InstantiateAndPrepare(OverviewPrefab);
			PrepareTab(overviewInstance);
		}
		// Initialized on every visit, so the tab reflects the current song and part even when it
		// is reused.
		overviewInstance.Initialize(SongData, SongOverview.SongOverviewMode.EndScreen, Part);
		currentTab = overviewInstance.gameObject;
		// Overview and statistics show the bottom navigation and rating controls; the leaderboard
		// hides them.
		ShowNavigationElements(true);
		SendAnalyticsEvent("Overview");
	}

	private void ShowLeaderboards(LeaderboardType scope)
	{
		if (leaderboardInstance == null)
		{
			leaderboardInstance = TabContent.gameObject.InstantiateAndPrepare(LeaderboardPrefab);
			PrepareTab(leaderboardInstance);
		}
		leaderboardInstance.Initialize(SongData, scope, Part);
		currentTab = leaderboardInstance.gameObject;
		ShowNavigationElements(false);
		SendAnalyticsEvent("Leaderboard");
	}

	private void ShowStatistics()
	{
		if (statisticsInstance == null)
		{
			statisticsInstance = TabContent.gameObject.InstantiateAndPrepare(StatisticsPrefab);
			PrepareTab(statisticsInstance);
		}
		statisticsInstance.Initialize(SongData);
		currentTab = statisticsInstance.gameObject;
		ShowNavigationElements(true);
		SendAnalyticsEvent("Statistics");
	}

	private void PrepareTab(MonoBehaviour tabInstance)
	{
		RectTransform rectTransform = tabInstance.transform as RectTransform;
		rectTransform.anchoredPosition = Vector2.zero;
		rectTransform.sizeDelta = Vector2.zero;
	}

	private void UpdateFavorite()
	{
		FavoriteButton.SetActive(!SongData.IsFavoriteSong);
		UnfavoriteButton.SetActive(SongData.IsFavoriteSong);
	}

	public void OnFavoriteClicked()
	{
		MenuController.ToggleFavorite(SongData);
		UpdateFavorite();
	}

	private void ShowNavigationElements(bool b)
	{
		BottomAnimator.gameObject.SetActive(b);
		UpdateFavorite();
		bool arg = b && !IsSkillTestSong;
		ShowRatingDisplay(arg);
	}

	public void ShowRatingDisplay(bool b)
	{
		bool isRated = RatingRepository.GetRating(SongData) > 0;
		// Rating is enabled for a non-syllabus song, or for a syllabus song played whole and not
		// stopped for failing unless it was already rated. For example, a whole syllabus song that
		// was failed and is unrated gives false.
		isRatingEnabled = b && (!IsSyllabusSong || (overviewInstance.Part == null && (!ScoringHandler.Instance.SongStoppedDueToUserFailing || isRated)));
		if (isRatingEnabled)
		{
			RatingDisplay.Initialize(SongData);
		}
		// The rate button and the rating display are mutually exclusive: the first shows before a
		// rating exists, the second after.
		RateSongButton.SetActive(!isRated && isRatingEnabled);
		RatingDisplay.gameObject.SetActive(isRated && isRatingEnabled);
	}

	private void Replay()
	{
		TuningInformationPopup.IsLocked = true;
		MenuController.GoToSong(SongData, Part);
	}

	/// <summary>
	/// RateGate.CalculateShouldBeShown ran in Populate, so this checks the decision made when the
	/// screen opened.
	/// </summary>
	private void CloseAndShowRateGate()
	{
		Close();
		if (RateGate.ShouldBeShown())
		{
			SimpleMenuPage<RateGateMenu>.Show();
		}
	}

	/// <summary>
	/// During a running daily-lesson stage, the goal popup and the rating gate are skipped and the
	/// lesson resumes.
	/// </summary>
	public override void OnBackPressed()
	{
		if (DailyLesson.IsStageRunning)
		{
			ResumeDailyLesson();
			return;
		}
		ShowDailyGoalReachedOrContinue(DailyGoalType.Stars, OnBackPressedWhenNoGoalReached);
	}

	/// <summary>
	/// Inside a lesson stage the song replays directly, without the goal popup or the paywall
	/// check.
	/// </summary>
	public void OnReplayClicked()
	{
		if (DailyLesson.IsStageRunning)
		{
			Close();
			Replay();
		}
		else
		{
			ShowDailyGoalReachedOrContinue(DailyGoalType.Stars, OnReplayClickedWhenNoGoalReached);
		}
	}

	/// <summary>
	/// The callback runs at once, or it is handed to the congratulations popup to run afterwards.
	/// </summary>
	private void ShowDailyGoalReachedOrContinue(DailyGoalType type, Action callback)
	{
		if (DailyGoalManager.HasReachedGoal(type))
		{
			DailyGoalCongratsPopup.Show(SongData.Type, callback);
		}
		else
		{
			callback();
		}
	}

	/// <summary>
	/// With rating enabled, the rating gate and SongRatingGiver's post routine run before the page
	/// closes.
	/// </summary>
	private void OnBackPressedWhenNoGoalReached()
	{
		if (isRatingEnabled)
		{
			RatingController.CloseRatingGate(SongData, "SongEnd", delegate
			{
				SongRatingGiver.PostRoutine(CloseAndShowRateGate);
			});
		}
		else
		{
			CloseAndShowRateGate();
		}
	}

	/// <summary>
	/// The page closes first; then the paywall is shown if it applies, and the replay starts only
	/// otherwise.
	/// </summary>
	private void OnReplayClickedWhenNoGoalReached()
	{
		Close();
		if (HardPaywallMenuPage.ShouldBeShown())
		{
			HardPaywallMenuPage.Show();
		}
		else
		{
			Replay();
		}
	}

	public void OnRatingDisplayClicked()
	{
		// After a rating is given, the rate button is replaced by the rating display.
		RatingMenuPage.Show(SongData, "SongEnd", delegate
		{
			RateSongButton.SetActive(false);
			RatingDisplay.gameObject.SetActive(true);
		});
	}

	/// <summary>
	/// In a lesson stage the action runs at once; otherwise the rating gate closes first and the
	/// goal popup may follow.
	/// </summary>
	public void TryExecuteSuggestedAction(SongEndSuggestionManager.SuggestedAction suggestedAction)
	{
		if (DailyLesson.IsStageRunning)
		{
			ExecuteSuggestedAction(suggestedAction);
		}
		else
		{
			RatingController.CloseRatingGate(SongData, "SongEnd", delegate
			{
				CheckForReachedGoalAndExecuteSuggestedAction(suggestedAction);
			});
		}
	}

	private void CheckForReachedGoalAndExecuteSuggestedAction(SongEndSuggestionManager.SuggestedAction suggestedAction)
	{
		// NextPart skips the goal popup so the next part opens without interruption.
		if (suggestedAction != SongEndSuggestionManager.SuggestedAction.NextPart && DailyGoalManager.HasReachedGoal(DailyGoalType.Stars))
		{
			DailyGoalCongratsPopup.Show(SongData.Type, delegate
			{
				ExecuteSuggestedAction(suggestedAction);
			});
		}
		else
		{
			ExecuteSuggestedAction(suggestedAction);
		}
	}

	private void ResumeMissionIfNeeded()
	{
		if (MenuPage<MissionMenuPage>.Instance != null)
		{
			SongDetailsMenuPage.Hide();
			// The task is captured before the one-second wait, so the mission page advances from
			// the task that was played. The instance is checked again because the page may close
			// during the wait.
			Task currentTaskCopy = MissionManager.CurrentTask;
			SingletonBehaviour<CoroutineRunner>.Instance.WaitForSecondsAndExecute(1f, delegate
			{
				if (MenuPage<MissionMenuPage>.Instance != null)
				{
					MenuPage<MissionMenuPage>.Instance.GoToNextTaskToPlay(currentTaskCopy);
				}
			});
		}
	}

	private void ResumeDailyLesson(bool skipTask = false)
	{
		// The task is skipped only when the stage page exists; the song page hides and this page
		// closes once SongRatingGiver's routine finishes.
		if (skipTask && MenuPage<DailyLessonStageMenuPage>.Instance != null)
		{
			MenuPage<DailyLessonStageMenuPage>.Instance.OnSkipClicked();
		}
		SongDetailsMenuPage.Hide();
		SongRatingGiver.PostRoutine(Close);
	}
}

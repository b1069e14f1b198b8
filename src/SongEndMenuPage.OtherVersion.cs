/*
 * Drives the end-of-song screen. The static Show creates the single page instance, stores the
 * song, exercise and part, fills the header and schedules the score reveal. It then sets up
 * Overview, Statistics and a Leaderboards menu whose three sub-tabs share one leaderboard view.
 * Each tab view is built once and re-initialized on every visit, and ShowNavigationElements turns
 * the bottom bar and rating widgets off only on the leaderboard tab. Back, replay and suggested
 * actions first pass through a daily-goal popup, a rating prompt and the mission feedback wrapper,
 * unless a goal stage is running. ShowRatingDisplay sets isRatingEnabled, and that chain reads it
 * later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Drasaren.Analytics.Validation;
using Synthesia.Analysis;
using Synthesia.Menus;
using Synthesia.Menus.EvaluationReport;
using Synthesia.Menus.MasterPlan;
using Synthesia.Menus.MasterPlan.Models;
using Synthesia.Menus.Shop;
using Synthesia.Menus.Skilltest;
using Synthesia.Model.Goals;
using Synthesia.MusicRepresentations;
using Synthesia.Networking;
using Synthesia.Networking.CloudContent;
using Synthesia.Networking.DailyGoals;
using Synthesia.Networking.Ratings;
using Synthesia.UI;
using Synthesia.UI.Dials;
using Synthesia.User.Profile;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SongEndMenuPage : TabbedMenuPage<SongEndMenuPage>
{
	public Text Title;
	public PublicProfileAccessControl OwnerButton;
	public SongEndSuggestionManager SuggestionsManager;
	public SongOverview OverviewPrefab;
	public SongLeaderboard LeaderboardPrefab;
	public SongStatistics StatisticsPrefab;
	public ScoreCounterView ScoreCounter;
	public Text HighscoreLabel;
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

	private SongOverview overviewInstance;
	private SongLeaderboard leaderboardInstance;
	private SongStatistics statisticsInstance;

	/// <summary>
	/// Written by ShowRatingDisplay on every tab switch. ShowRatingOrContinue reads it, so the
	/// rating prompt appears only if rating was allowed on the last shown tab.
	/// </summary>
	private bool isRatingEnabled;

	private static readonly YLog Log = new YLog("SongEndMenuPage");

	public ExerciseData ExerciseData { get; private set; }
	public SongData SongData { get; private set; }
	public int? Part { get; private set; }
	public SkilltestData SuggestedSkillTest { get; set; }
	public bool IsSyllabusSong => SongData.IsFromSyllabus;
	public int[] AttemptedPartIndices { get; private set; }

	public static void Show(SongData songData, ExerciseData exerciseData, int? part)
	{
		// CreateInstance must run first because ShowInstance is called through Instance.
		CreateInstance();
		Instance.ShowInstance(songData, exerciseData, part);
	}

	public static void Hide()
	{
		// Hide does nothing if no page has been created yet.
		if (Instance == null) return;
		Instance.Close();
	}

	private void ShowInstance(SongData songData, ExerciseData exerciseData, int? part)
	{
		GoalManager.IncrementTotalTimesLastSongEndScreenShown();
			
		SongData = songData;
		ExerciseData = exerciseData;
		Part = part;

		Title.text = SongData.Title.ToUpper();

		OwnerButton.Initialize(songData.OwnerData, PublicProfileSource.SongEnd);
		ChallengeBackground.Populate(SongData.WeeklyChallenge);
		ChallengeColoring.Populate(SongData.WeeklyChallenge);
		// Read at show time so the Statistics tab describes the parts loaded for the run that just
		// ended.
		AttemptedPartIndices = MainGameplayController.Instance.LoadedPartIds;
		
		Open();
		Populate();

		var tabs = new List<MenuButtonDefinition>();

		tabs.Add(new MenuButtonDefinition("My Level", () => ShowTab(() => ShowLeaderboards(LeaderboardType.MyLevel))));
		// The Global sub-tab gets a red dot only when the song belongs to a weekly challenge.
		tabs.Add(new MenuButtonDefinition("Global",
			() => ShowTab(() => ShowLeaderboards(LeaderboardType.Global)),
			hasRedDot: songData.WeeklyChallenge != null));
		tabs.Add(new MenuButtonDefinition("Friends", () => ShowTab(() => ShowLeaderboards(LeaderboardType.Friends))));

		ReplayButton.SetActive(!GoalManager.IsCurrentStageRunningAndCompleted);

		// Button order matters, because the Timing suggested action clicks Buttons[1], which is
		// Statistics here.
		ButtonManager.ReplaceButtons(new MenuButtonDefinition("Overview", () => ShowTab(ShowOverview)),
									new MenuButtonDefinition("Statistics", () => ShowTab(ShowStatistics)),
									new MultiMenuButtonDefinition("Leaderboards", true, tabs.ToArray()));
	}

	private void Populate()
	{
		// Besides reporting failure, this turns the red-dot preferences on after a song that was
		// not failed.
		var failed = PlayerFailedInSong();

		// Computed now so that CloseAndShowRateGate can later just read ShouldBeShown.
		RateGate.CalculateShouldBeShown();

		UpdateFavorite();

		var currentHighscore = SongResults.LastHighscore;
		var currentScore = ScoringHandler.Instance.GetLatestTotalScore();
		// The new score must be strictly higher, so matching the old highscore of 5000 with 5000
		// shows no icon.
		var isNewHighscore = currentScore > currentHighscore;

		NewScoreIcon.gameObject.SetActive(isNewHighscore);
		HighscoreLabel.text = currentHighscore.ToString();

		var anyNotes = ScoringHandler.Instance.CurrentSongRecords.Count;
		// The reveal waits 0.7 s plus 0.6 s per song record, so 3 records give 0.7 + 1.8 = 2.5 s
		// and no records give 0.7 s.
		var startTime = 0.7f + anyNotes * 0.6f;
		this.PerformActionAfterDelayInSeconds(startTime, () => {
			TopAnimator.Show();
			BottomAnimator.Show();
			ScoreCounter.CountToValue(currentScore, 0, 0.7f);
			if (isNewHighscore) {
				// The icon pops 1.4 s after the score count starts, after two 0.7 s steps.
				NewScoreIcon.Show(1.4f);
			}
		});

		// Adds one 0.7 s step per reveal stage: 3 records with a new highscore give 2.5 + 2.1 =
		// 4.6 s, otherwise 2.5 + 1.4 = 3.9 s, before mission feedback starts.
		var totalDelay = startTime + (isNewHighscore ? 3 : 2) * 0.7f;

		SuggestionsManager.DoMissionFeedback(this, totalDelay);
		// The dial stays hidden until the goal state arrives and the timer below fires.
		DailyGoalDial.gameObject.SetActive(false);

		GoalHelper.GetCurrentGoalState(shouldUpdate: true)
			.Subscribe(goalStateResponse => {
				// The reached event is sent only when the goal was reached at least once.
				if (goalStateResponse.TimesReached > 0) {
					UserEvents.Send(new Dictionary<DailyGoalType, int> {{DailyGoalType.DailyGoalReached, goalStateResponse.TimesReached}}, null)
						.Subscribe()
						.AddTo(this);
				}

				// Subscribing with a Timer is to ensure that it doesn't somehow execute until all donuts are processed and the goal includes all result data
				Observable.Timer(TimeSpan.FromSeconds(startTime + 0.3f))
					.Subscribe(_ => {
						// The timer counts from when the goal response arrives, not from Populate,
						// so the dial can appear later than startTime + 0.3 s.
						DailyGoalDial.Initialize(goalStateResponse.CurrentCountScaled, goalStateResponse.TargetScaled);
						DailyGoalDial.gameObject.SetActive(true);
					})
					.AddTo(this);
			}, ex => {
				// On failure the error is only logged and the dial stays hidden.
				Log.Warning("An error ocurred while getting the daily goal: '{0}'.", ex.Message);
			})
			.AddTo(this);	
			
		// Failure sounds take priority, and success sounds play only when a skill test is
		// suggested.
		if (!DeveloperSettings.Instance.NoFeedbackToUser) {
			if (failed)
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
		}
	}

	private void Replay()
	{
		Close();
		SongLoop.Start(SongData, Part);
	}

	private void CloseAndShowRateGate() {
		Close();

		// Checked after closing, so the rate gate opens on top of whatever screen follows.
		if (RateGate.ShouldBeShown()) {
			SimpleMenuPage<RateGateMenu>.Show();
		}
	}

	public void ExecuteSuggestedAction(SongEndSuggestionManager.SuggestedAction suggestedAction)
	{
		switch (suggestedAction)
		{
			case SongEndSuggestionManager.SuggestedAction.TakeSkillTest:
				// OnBackPressed may itself run the end-screen chain or resume the daily lesson
				// before the mission page opens.
				OnBackPressed();
				MissionMenuPage.Show(SuggestedSkillTest);
				break;

			case SongEndSuggestionManager.SuggestedAction.TryAgain:
			case SongEndSuggestionManager.SuggestedAction.AlmostPerfect:
				OnReplayClicked();
				break;

			case SongEndSuggestionManager.SuggestedAction.PlayInPracticeMode:
				Close();
				SongLoop.Start(SongData, Part, true, false, false);
				break;

			case SongEndSuggestionManager.SuggestedAction.NextPart:
				Close();
				// Assumes Part has a value, and starts the part after the current one.
				SongLoop.Start(SongData, Part.Value + 1);
				break;

			case SongEndSuggestionManager.SuggestedAction.NextSong:
				OnBackPressed();
				ResumeMissionIfNeeded();
				break;

			case SongEndSuggestionManager.SuggestedAction.Timing:
				// Acts like a click on the Statistics button.
				ButtonManager.Buttons[1].OnClicked();
				break;

			case SongEndSuggestionManager.SuggestedAction.TroubleshootAudio:
				TroubleshootMenu<TroubleshootInputMenu>.Show();
				break;

			case SongEndSuggestionManager.SuggestedAction.OpenTuner:
				MainGameplayController.Instance.OpenTuner(toggle: true);
				break;

			case SongEndSuggestionManager.SuggestedAction.SkipDailyLessonTask:
				ResumeDailyLesson(fastForward: true);
				break;

			case SongEndSuggestionManager.SuggestedAction.ContinueDailyLesson:
				ResumeDailyLesson();
				break;

			case SongEndSuggestionManager.SuggestedAction.LearnByHeart:
				Close();
				SongLoop.Start(SongData, Part, false, true, false);
				break;

			// Any other action falls back to normal back navigation.
			default:
				OnBackPressed();
				break;
		}
	}

	private bool PlayerFailedInSong()
	{
		var playerFailed = ScoringHandler.Instance.PlayerFailedInSong();

		if (!playerFailed) {
			// Null means the preference was never set, so only unset values become true and an
			// existing false stays false.
			if (PreferencesClass.ShowRedDotForSongs == null) {
				PreferencesClass.ShowRedDotForSongs = true;
			}

			if (PreferencesClass.ShowRedDotForChallenges == null) {
				PreferencesClass.ShowRedDotForChallenges = true;
			}
		}

		return playerFailed;
	}

	protected override IEnumerator ReloadCoroutine(Action onReloaded = null) {
		yield return base.ReloadCoroutine(onReloaded);

		// Runs after the base reload finishes. The value is true when no leaderboard exists yet or
		// another tab is current, so the banner and instrument background hide only on the
		// leaderboard tab.
		var showingRankingTab = leaderboardInstance == null || CurrentTab != leaderboardInstance.gameObject;
		ChallengeBackground.BannerImage.gameObject.SetActive(showingRankingTab);
		gameObject.GetComponentInChildren<InstrumentBackground>(true).Toggle(showingRankingTab);
	}

	private void ShowOverview()
	{
		// Created once under TabContent and re-initialized on each visit to refresh its data.
		if (overviewInstance == null)
			overviewInstance = TabContent.gameObject.InstantiateAndPrepare(OverviewPrefab);
		overviewInstance.Initialize(SongData, SongOverview.LayoutMode.EndScreen, Part);
		CurrentTab = overviewInstance.gameObject;
		ShowNavigationElements(true);
	}

	private void ShowLeaderboards(LeaderboardType type)
	{
		if (leaderboardInstance == null)
			leaderboardInstance = TabContent.gameObject.InstantiateAndPrepare(LeaderboardPrefab);
		
		// One instance serves My Level, Global and Friends, and only the type passed here changes.
		leaderboardInstance.Initialize(SongData, type, Part);

		CurrentTab = leaderboardInstance.gameObject;
		ShowNavigationElements(false);
	}

	private void ShowStatistics()
	{
		if (statisticsInstance == null)
			statisticsInstance = TabContent.gameObject.InstantiateAndPrepare(StatisticsPrefab);
		statisticsInstance.Initialize(SongData, AttemptedPartIndices);
		
		CurrentTab = statisticsInstance.gameObject;
		ShowNavigationElements(true);

		// An analytics event is sent every time the tab is shown, not just the first time.
		AnalyticsEvents.SectionView("Statistics", new Dictionary<string, object> {{"Source", "Song End Screen"}});
	}

	private void UpdateFavorite()
	{
		FavoriteButton.SetActive(!SongData.IsFavoriteSong);
		UnfavoriteButton.SetActive(SongData.IsFavoriteSong);
	}

	public void OnFavoriteClicked()
	{
		SongData.ToggleFavorite("Song End Screen");
		UpdateFavorite();
	}

	private void ShowNavigationElements(bool visible)
	{
		BottomAnimator.gameObject.SetActive(visible);
		// Refreshes the favorite buttons whenever the bottom bar is toggled, so they match the
		// song's current state.
		UpdateFavorite();
		ShowRatingDisplay(visible);
	}

	public void ShowRatingDisplay(bool visible)
	{
		var userRating = RateSong.GetRating(SongData);
		
		// Non-syllabus songs allow rating whenever visible is true. Syllabus songs also need the
		// overview to have no part, and either the song must not have stopped through failure or
		// the user must have rated already: a failed whole syllabus song rated 3 still shows the
		// display.
		isRatingEnabled = visible && (!IsSyllabusSong || (!overviewInstance.Part.HasValue && (!ScoringHandler.Instance.SongStoppedDueToUserFailing || userRating > 0)));

		if (isRatingEnabled)
			RatingDisplay.Initialize(SongData);

		// A rating of 0 or less counts as unrated, so at most one of the button and the display is
		// active.
		RateSongButton.SetActive(userRating <= 0 && isRatingEnabled);
		RatingDisplay.gameObject.SetActive(userRating > 0 && isRatingEnabled);
	}

	public override void OnBackPressed()
	{
		// During a goal stage, back skips the popups and returns to the daily lesson.
		if(GoalManager.IsStageRunning) {
			ResumeDailyLesson();
			return;
		}

		ShowEndScreensAndContinue(CloseAndShowRateGate);
	}

	public void OnReplayClicked()
	{
		// During a goal stage, replay starts at once without the end-screen chain.
		if(GoalManager.IsStageRunning) {
			Replay();
			return;
		}
		
		ShowEndScreensAndContinue(Replay);
	}

	private void ShowEndScreensAndContinue(Action continueAction)
	{
		// Order is daily-goal popup, then rating prompt, then mission feedback, then the action,
		// and each step calls the next only once it is done.
		ShowDailyGoalReachedOrContinue(() => ShowRatingOrContinue(() => MissionFeedbackWrapper.RunActionBeforeFinish(continueAction)));
	}

	private void ShowDailyGoalReachedOrContinue(Action continueAction)
	{
		GoalHelper.GetCurrentGoalState(shouldUpdate: true)
			.Subscribe(goalStateResponse =>
			{
				// The popup receives the continuation, so the chain resumes when it closes.
				if (goalStateResponse.ShouldNotifyCompletion
					&& GameSettingsMenuPage.IsDailyGoalPopupEnabled.Value)
				{
					DailyGoalCongratsPopup.Show(SongData.Type, continueAction);
				}
				else
				{
					continueAction();
				}
			}, ex => {
				Log.Warning("An error ocurred while getting the daily goal: '{0}'.", ex.Message);
				// An error still continues the chain, so the user is not left on this screen.
				continueAction();
			}); 
	}

	private void ShowRatingOrContinue(Action continueAction) {
		if (isRatingEnabled) {
			RatingPrompter.RateIfRelevant(SongData, "SongEnd", continueAction);
		} else {
			continueAction();
		}
	}

	public void OnRatingDisplayClicked() {
		// After rating, the rate button is swapped for the rating display.
		RatingMenuPage.Show(SongData, "SongEnd", () => {
			RateSongButton.SetActive(false);
			RatingDisplay.gameObject.SetActive(true);
		});
	}

	public void OnDailyGoalDialClicked()
	{
		MenuNavigator.Follow<HomeMenuPage>("activity");
	}

	public void TryExecuteSuggestedAction(SongEndSuggestionManager.SuggestedAction suggestedAction)
	{
		// NextPart and in-stage actions bypass the popups and prompts.
		if(GoalManager.IsStageRunning || suggestedAction == SongEndSuggestionManager.SuggestedAction.NextPart) {
			ExecuteSuggestedAction(suggestedAction);
			return;
		}

		ShowEndScreensAndContinue(()=>ExecuteSuggestedAction(suggestedAction));
	}

	private void ResumeMissionIfNeeded()
	{
		SongDetailsMenuPage.Hide();

		// The task is captured now because the page closes during the delay.
		var task = DailyLessonsFactory.CurrentTask;

		// We delay the resuming of the mission so that it can register the score before leaving this screen
		// even though this invokes a Close on this menu
		CoroutineRunner.Instance.PerformActionAfterDelayInSeconds(1f, () => {
			// Checked because the mission page may be gone after the one-second delay.
			if (MissionMenuPage.Instance != null) {
				MissionMenuPage.Instance.GoToNextTaskToPlay(task);
			}
		});
	}

	private void ResumeDailyLesson (bool fastForward = false)
	{
		// Skips the stage only when fastForward is set and a stage is running.
		if(fastForward && GoalManager.IsStageRunning) {
			DailyLessonStageCarouselMenuPage.Instance.OnSkipClicked();
		}

		SongDetailsMenuPage.Hide();
		// Close runs inside the mission feedback wrapper, so the feedback finishes first.
		MissionFeedbackWrapper.RunActionBeforeFinish(Close);
	}
}

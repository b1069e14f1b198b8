/*
 * Runs a two-part skill test in which the lead exercise is played first and the rhythm exercise
 * second. Initialize must be called first: it stores the state and the finish callback, then
 * starts a coroutine that downloads both songs and their exercise assets. PlayNextExercise reads
 * the flags leadExerciseStarted and rhythmExerciseStarted to choose what happens next: start the
 * lead exercise, start the rhythm exercise, or end the test. Scores go into the shared
 * OnboardingState. RestartTest and RestartChallenge share one pool of three restarts.
 */
using System;
using System.Collections;
using MusicRepresentations;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Utilities;

public class LevelTestRunner
{
	/// <summary>
	/// Reading .Value throws when the suggested level is null, which happens for instruments other
	/// than guitar and piano; it is read only when no imported song is playable.
	/// </summary>
	public int LeadLevel { get { return onboardingState.GetSuggestedLeadSkillLevel().Value; } }
	public int RhythmLevel { get {return onboardingState.GetSuggestedRhythmSkillLevel().Value;} }
	private const int NUM_RESTARTS = 3;
	public int RestartCount { get; private set; }

	/// <summary>
	/// Starts at 3 and drops by one for each restart of either kind, so after two restarts one is
	/// left.
	/// </summary>
	public int RestartsLeft {
		get {
			return NUM_RESTARTS - RestartCount;
		}
	}

	public bool PlayerCanRestart {
		get {
			return RestartsLeft > 0;
		}
	}

	private SongData leadSong;
	private SongData rhythmSong;

	private ExerciseAssets leadExerciseData;
	private ExerciseAssets rhythmExerciseData;

	private OnboardingState onboardingState;
	private Action onFinished;

	private bool leadExerciseStarted;

	private bool rhythmExerciseStarted;

	public void Initialize(OnboardingState state, Action finishCallback) {
		onboardingState = state;
		onFinished = finishCallback;

		DownloadExercise();
	}

	private void DownloadExercise() {
		// This is a plain class, so the coroutine is hosted on the singleton CoroutineRunner.
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DownloadChallengeAssets(OnExerciseDone));
	}

	/// <summary>
	/// Choice 0 reruns the whole download, and the null checks there skip whatever was already
	/// fetched; any other choice marks the test as played and finishes onboarding.
	/// </summary>
	private void OnExerciseDone(bool succeeded) {
		GenericLoadingScreen.Hide();

		if(succeeded) {
			PlayNextExercise();
		} else {
			GenericChoicePopup.Show("Privaren could not download the skill test song", 
				"Make sure you are connected to the Internet and try again",
				new [] {
					"Try again"
				}, i => {
					if(i == 0) {
						DownloadExercise();
					} else {
						onboardingState.SkillTestPlayed = true;
						onFinished();
					}
				}, false);
		}
	}

	private IEnumerator DownloadChallengeAssets(Action<bool> doneCallback) {
		GenericLoadingScreen.Show("Preparing some songs for you...", "Loading songs");

		// Both levels stay null when an imported song is playable, and null is passed on to
		// SongDatabase.Download.
		int? leadLevel = null;
		int? rhythmLevel = null;

		if (!MusicImportManager.CanPlayAnyImportedSong())
		{
			leadLevel = LeadLevel;
			rhythmLevel = RhythmLevel;
		}

		// Each step runs only if its field is still null, so a retry resumes at the step that
		// failed; the first failure reports false and stops.
		if(leadSong == null) {
			yield return DownloadSongData("lead", leadLevel, l => leadSong = l);

			if (leadSong == null)
			{
				doneCallback(false);
				yield break;
			}
		}

		if(rhythmSong == null) {
			yield return DownloadSongData("rhythm", rhythmLevel, r => rhythmSong = r);

			if(rhythmSong == null) {
				doneCallback(false);
				yield break;
			}
		}

		// Songs are fetched before assets because each asset set is converted from its song.
		if (leadExerciseData == null) {
			yield return DownloadExerciseAssets(leadSong, le => leadExerciseData = le);
			if (leadExerciseData == null) {
				doneCallback(false);
				yield break;
			}
		}

		if (rhythmExerciseData == null) {
			yield return DownloadExerciseAssets(rhythmSong, re => rhythmExerciseData = re);
			if (rhythmExerciseData == null) {
				doneCallback(false);
				yield break;
			}
		}

		doneCallback(true);
	}

	private IEnumerator DownloadSongData(string category, int? level, Action<SongData> callback) {
		bool downloadDone = false;
		SongData song = null;
		SongDatabase.Download(category, level, songData => {
			downloadDone = true;
			song = songData;
		});

		// Polls once per frame until SongDatabase invokes the callback; song stays null if the
		// download failed.
		while(!downloadDone) {
			yield return null;
		}

		if(song == null) {
			Debug.LogErrorFormat("Failed to download SongData for {0} level {1}", category, level);
		}

		callback(song);
	}

	private IEnumerator DownloadExerciseAssets(SongData song, Action<ExerciseAssets> callback) {
		GenericLoadingScreen.Show("Preparing a " + song.Category.ToLower() + " song for you...", "Loading songs");
		bool isSure = ExerciseConverter.ShouldUseMidi();
		// Passing false to ToYieldInstruction stops errors from being thrown, so failure is read
		// from HasError instead.
		var observable = ExerciseConverter.Convert(song, null, isSure, null).ToYieldInstruction(false);
		yield return observable;

		if(observable.HasError) {
			Debug.LogError("Failed to load SongData: " + observable.Error);
			callback(null);
		} else {
			callback(observable.Result);
		}
	}

	public void PlayNextExercise() {
		PlayNextExercise(true);
	}

	/// <summary>
	/// recordLeadScore is false only from RestartChallenge, so replaying the rhythm part does not
	/// record the lead score a second time.
	/// </summary>
	private void PlayNextExercise(bool recordLeadScore) {
		// Once rhythm has started, this call ends the test: it keeps the best rhythm score, stops
		// gameplay and opens the evaluation page with the restart choice.
		if(rhythmExerciseStarted) {
			onboardingState.FinishRhythmExercise();
			OnboardingScoreOverlay.Hide();
			SingletonBehaviour<MainGameplayController>.Instance.Stop();
			SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay().Subscribe();

			OnboardingEvaluationMenuPage.Show(onboardingState, OnRestartPressed);
			return;
		}

		if(leadExerciseStarted && recordLeadScore) {
			onboardingState.FinishLeadExercise();
		}

		AnnotationDisplay.Show(leadExerciseStarted ? rhythmExerciseData.ExerciseData.Annotations : leadExerciseData.ExerciseData.Annotations);
		SingletonBehaviour<MainGameplayController>.Instance.ExitMainGameplay().Subscribe(unit => {
			SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DoPlayExercise(
					leadExerciseStarted ? rhythmSong : leadSong,
					leadExerciseStarted ? rhythmExerciseData : leadExerciseData
			));

			// The flag flips after StartCoroutine has already run DoPlayExercise up to its first
			// yield.
			if(!leadExerciseStarted) {
				leadExerciseStarted = true;
			} else
			{
				rhythmExerciseStarted = true;
			}
		});
	}

	private IEnumerator DoPlayExercise(SongData song, ExerciseAssets exerciseData) {
		string exerciseType = song.Category.ToUpper();

		// Runs before the caller flips its flag, so the page shows 1 for the lead part and 2 for
		// the rhythm part.
		GetReadyMenuPage.Show(leadExerciseStarted ? 2 : 1, exerciseType);
		yield return new WaitForSeconds(2f);

		OnboardingScoreOverlay.Show(exerciseType, song.Level);
		MainGameplayController instance = SingletonBehaviour<MainGameplayController>.Instance;
		AsyncScene[] scenes = MainGameplayController.ScenesForCurrentInstrument();
		instance.EnterMainGameplay(new GameplaySession(exerciseData, scenes, null)).Subscribe(unit => {
			GetReadyMenuPage.Hide();
		});
	}

	/// <summary>
	/// Called by the evaluation page: true restarts the whole test, false marks it as played and
	/// finishes.
	/// </summary>
	private void OnRestartPressed(bool isRestartPressed) {
		if(isRestartPressed) {
			RestartTest();
		} else
		{
			onboardingState.SkillTestPlayed = true;
			onFinished();
		}
	}

	/// <summary>
	/// Clears both flags so the test restarts from lead; nothing is recorded here because
	/// leadExerciseStarted is false, and earlier scores stay as high scores.
	/// </summary>
	private void RestartTest()
	{
		if(!PlayerCanRestart) {
			return;
		}

		RestartCount++;
		leadExerciseStarted = false;
		rhythmExerciseStarted = false;

		PlayNextExercise();
	}
	public void IncreaseRightNotesCount(int noteCount)
	{
		// Appends notes to the SongAndScore of whichever part is running: rhythm once it has
		// started, otherwise lead.
		SongAndScore songAndScore = rhythmExerciseStarted ? rhythmExerciseData.SongAndScore : leadExerciseData.SongAndScore;
		SingletonBehaviour<MainGameplayController>.Instance.AppendExerciseData(songAndScore, noteCount, GameplaySession.Latest.TimeSectionIds);
	}
	public void SkipExercise()
	{
		// Marks the overlay's calculator as skipped before PlayNextExercise reads its result.
		MenuPage<OnboardingScoreOverlay>.Instance.EvaluationCalculator.Skipped = true;
		PlayNextExercise();
	}

	/// <summary>
	/// Restarts only the current part. During rhythm, for example, only the rhythm flag clears, so
	/// lead stays done and rhythm replays.
	/// </summary>
	public void RestartChallenge()
	{
		if(!PlayerCanRestart) {
			return;
		}

		RestartCount++;
		if (rhythmExerciseStarted)
		{
			rhythmExerciseStarted = false;
		}
		else
		{
			leadExerciseStarted = false;
		}
		PlayNextExercise(false);
	}
}

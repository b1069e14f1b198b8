/*
 * One menu page serves as both the song overview and the song outcome screen. Each static Show
 * method creates the instance, sets the mode and song, builds a suggestion source for that mode
 * and opens the page. Open asks that source for the primary and secondary suggestions and binds
 * them to the two buttons. An overview started from a task first loads the song behind a loading
 * screen and records whether the task was incomplete; a later outcome uses that record. A button
 * click only logs the chosen suggestion.
 */
using System;
using Evaluation;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SongOverviewAndEndMenuPage : AnimatedMenuPage<SongOverviewAndEndMenuPage>
{
	private static readonly YLog Log = new YLog("Song Overview and End Screen");

	public enum DisplayMode
	{
		Overview, Outcome
	}

	[SerializeField] private Button primaryActionButton;
	[SerializeField] private Button secondaryActionButton;
	
	private SongActionSuggestionBase suggestionManager;	
	private AdLessonController playtimeManager;
	private readonly UniRx.CompositeDisposable clickSubscriptions = new UniRx.CompositeDisposable();

	private SongTask songTask;
	private SongData songData;
	private bool isSongTaskAndStartedIncomplete;

	public DisplayMode Mode { get; private set; }

	public static void ShowOverview(SongTask songTask)
	{
		CreateInstance();
		Instance.ShowInstanceAsOverview(songTask);
	}

	public static void ShowOverview(SongData song, string source)
	{
		CreateInstance();
		Instance.ShowInstanceAsOverview(song, source);
	}

	public static void ShowOutcome(SongData song, ExerciseData exercise, int? part)
	{
		CreateInstance();
		Instance.ShowInstanceAsOutcome(song, exercise, part);
	}

	public static void Hide()
	{
		// Hide does nothing when no instance exists.
		if (Instance == null) return;
		Instance.Close();
	}

	/// <summary>
	/// Zenject supplies the controller. ShowInstanceAsOutcome reads it, so injection must happen
	/// before an outcome is shown.
	/// </summary>
	[Inject]
	public void InjectDependencies(AdLessonController playtimeManager)
	{
		this.playtimeManager = playtimeManager;
	}

	protected override void Open()
	{
		base.Open();

		var buttons = suggestionManager.GetSuggestions();
		// Cleared first, so a page shown again (the overview, then the outcome) does not dispatch
		// the earlier suggestions too.
		clickSubscriptions.Clear();
		primaryActionButton.OnClickAsObservable().Subscribe(_ => DispatchAction(buttons.Item1)).AddTo(clickSubscriptions);

		// A secondary suggestion of type None hides the second button and leaves it unbound.
		var shouldShowSecondaryButton = buttons.Item2.Type != SongActionType.None;
		if (shouldShowSecondaryButton)
		{
			secondaryActionButton.OnClickAsObservable().Subscribe(_ => DispatchAction(buttons.Item2)).AddTo(clickSubscriptions);
		}
		secondaryActionButton.gameObject.SetActive(shouldShowSecondaryButton);
	}

	private void ShowInstanceAsOverview(SongTask task)
	{
		songTask = task;
		if (songTask != null)
		{
			// This is the only place the flag is set. An overview opened later from a song, not a
			// task, leaves it unchanged.
			isSongTaskAndStartedIncomplete = songTask.Completion < 1f;
		}
		// The song's data loads first, behind the loading screen.
		GenericLoadingScreen.ShowFor(SongDataCache.Load(songTask.SongData), song => ShowInstanceAsOverview(song, null),
			error => UnityEngine.Debug.LogError("Could not load song " + songTask.SongId + ": " + error.Message), "Loading song...");
	}
	private void ShowInstanceAsOverview(SongData song, string source)
	{
		Mode = DisplayMode.Overview;
		songData = song;
		suggestionManager = new SongOverviewActionSuggestion(song);
		Open();
	}
	
	private void ShowInstanceAsOutcome(SongData song, ExerciseData exercise, int? part)
	{
		Mode = DisplayMode.Outcome;
		songData = song;
		// The outcome reads the injected controller's feedback setting, the current scoring
		// records, the correct-note percentage and the stored incomplete-task flag.
		suggestionManager = new SongOutcomeActionSuggestion(playtimeManager.ShowFeedbackToUser.Value, ScoringHandler.Instance.CurrentSongRecords, ScoringHandler.Instance.CurrentSongCorrectNotesPercentage(), part, isSongTaskAndStartedIncomplete);
		Open();
	}

	private void DispatchAction(SongActionSuggestion action)
	{
		Debug.Log(action.ToString());
	}
}

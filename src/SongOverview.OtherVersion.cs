/*
 * Shows a song's summary panel. It loads the song and score asynchronously and switches between
 * loading, failed and content faders. It then sets up the part list, the rating display and the
 * play, practice, details, favourite, homework and chord chart buttons, based on view mode, lock
 * state and instrument. Initialize caches the result from SongController when one exists and
 * otherwise starts Reload, which drops replies for a song that is no longer current. Play may show
 * a chord trainer invitation before starting the song. The free-trial callbacks send non-premium
 * users to song selection or a premium page when a licensed song cannot be played.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class SongOverview : TaskUI
{
	/// <summary>
	/// Selects which controls appear. Task shows details and a level-gated practice button.
	/// NoDetails shows practice without details. EndScreen hides every action button, the chord
	/// chart and the rating display.
	/// </summary>
	public enum ViewMode
	{
		Task,
		NoDetails,
		EndScreen
	}

	/// <summary>
	/// Minimum Rhythm skill level before the chord chart button gets its one-time introduction
	/// annotation.
	/// </summary>
	private const int ChordChartIntroductionLevel = 1;
	private const string ChordChartAnnotationTag = "Song Overview Chord Chart Button";

	public SongPartList SongPartList;
	public Fader LoadingIndicator;
	public Fader LoadingFailed;
	public Fader Content;
	public GameObject ExtraGoldBadge;
	public LayoutElement DescriptionElement;
	public Button PracticeButton;
	public Button DetailsButton;
	public Button FavoriteButton;
	public Button UnfavoriteButton;
	public Button AssignHomeworkButton;
	public Button ChordChartButton;
	public ChallengeColoring ChallengeColoring;
	public RatingDisplay RatingDisplay;

	/// <summary>
	/// Holds the current song; the callback given in Awake calls PopulateSong(true, true), and
	/// OnDestroy clears the value by setting null.
	/// </summary>
	private DisposableReferenceProperty<SongData> songDataProperty;
	/// <summary>
	/// Null means not yet loaded or failed to load; Loaded reports this, and Populate stops before
	/// the part list and rating while it is null.
	/// </summary>
	private CompleteSongAndScore songAndScore;
	/// <summary>
	/// Chart data is cached per song; Initialize resets it to null so IsChordChartAvailable
	/// computes it again for a new song.
	/// </summary>
	private ChordChartMenuPage.MusicData chordChartData;
	private UIAnnotation chordChartButtonAnnotation;
	/// <summary>
	/// Filled by IsChordTrainerAvailable right before Play reads it; Reload clears it.
	/// </summary>
	private Dictionary<string, object> chordTrainerData;
	/// <summary>
	/// Designer height of the description, read in Awake before any Populate changes
	/// preferredHeight, so the full value can be restored when a task is shown.
	/// </summary>
	private float descriptionHeight;

	public SongData SongData
	{
		get { return songDataProperty.Value; }	
	}

	public int? Part { get; private set; }

	public ViewMode ViewOptions { get; private set; }

	public bool Locked
	{
		get { return Task != null && Task.IsLocked; }
	}

	public bool Loaded
	{
		get { return songAndScore != null; }
	}

	/// <summary>
	/// Rating is offered only while browsing: no song task running, no stage running, and not on
	/// the end screen.
	/// </summary>
	private bool IsRatingAllowed
	{
		get
		{
			if (SongTask.CurrentTask != null)
				return false;
			if (ViewOptions == ViewMode.EndScreen)
				return false;
			if (StageTask.IsStageRunning)
				return false;
			return true;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		descriptionHeight = DescriptionElement.preferredHeight;
		songDataProperty = new DisposableReferenceProperty<SongData>(() => PopulateSong(true, true));
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();
		songDataProperty.Value = null;
	}

	public void Initialize(SongTask task, ViewMode view)
	{
		base.Initialize(task);
		Initialize(task.SongData, view);
	}

	public override void Initialize(TaskInfo task)
	{
		Initialize((SongTask) task, ViewMode.Task);
	}

	/// <summary>
	/// Returns early when the same song and part are already shown, so repeated calls don't reload.
	/// Otherwise it takes the cached result from SongController.GetSongAndScore and either
	/// populates at once or starts a first-attempt Reload.
	/// </summary>
	public void Initialize(SongData songData, ViewMode view, int? part = null)
	{
		if (SongData == songData && Part == part)
			return;

		songAndScore = SongController.GetSongAndScore(songData);
		chordChartData = null;

		songDataProperty.Value = songData;
		Part = part;
		ViewOptions = view;

		ChallengeColoring.Populate(SongData.WeeklyChallenge);
		// Runs before loading finishes so title, description and buttons appear; it returns before
		// the part list while songAndScore is still null.
		Populate();
		if (songAndScore == null)
		{
			Reload(true);
		}
		else
		{
			PopulateSong(true);
		}
	}

	public void Reload()
	{
		Reload(false);
	}

	/// <summary>
	/// Shows the loading fader and subscribes to SongController.Loaded, with the subscription tied
	/// to this component by AddTo. requestedSong is captured so that a reply arriving after the
	/// overview switched songs is ignored. On error, a first attempt shows the failure at once,
	/// while a manual retry waits one second first.
	/// </summary>
	public void Reload(bool firstAttempt)
	{
		LoadingIndicator.Show();
		LoadingFailed.Hide();
		Content.Hide();
		chordTrainerData = null;
		var requestedSong = SongData;
		Action<long> onServerFailed = _ =>
		{
			if (SongData != requestedSong) return;
			// Clearing the result makes Loaded false, so PopulateSong(Loaded) takes the failure
			// branch and shows LoadingFailed.
			this.songAndScore = null;
			PopulateSong(Loaded);
		};
		SongController.Loaded(SongData)
			.Subscribe(
				songAndScore =>
				{
					if (SongData != requestedSong) return;
					this.songAndScore = songAndScore;
					// Loaded is true here unless the stream delivered null, in which case the
					// failed state is shown.
					PopulateSong(Loaded);
				},
				_ =>
				{
					if (firstAttempt)
					{
						onServerFailed(0);
					}
					else
					{
						Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(onServerFailed).AddTo(this);
					}
				})
			.AddTo(this);
	}

	protected override void Populate(bool notPlaying = false)
	{
		if (SongData == null)
			return;

		base.Populate(notPlaying);

		if (Task == null)
		{
			Description.text = string.Empty;
			// With no task the description is empty, so its element shrinks to a third; a designer
			// height of 90 becomes 30.
			DescriptionElement.preferredHeight = descriptionHeight / 3f;
		}
		else
		{
			Description.text = Task.Description;
			DescriptionElement.preferredHeight = descriptionHeight;
		}

		// The badge needs a four-star task; while a stage runs, the stage must also require four
		// stars for this task.
		ExtraGoldBadge.SetActive(Task != null && Task.Stars == 4 && (!StageTask.IsStageRunning || StageTask.TaskRepository.GetInfo(Task).MinStars.Value == 4));

		PopulateButtons();

		// Before loading completes, stop here, because the part list and rating both need
		// songAndScore.
		if (songAndScore == null)
			return;

		SongPartList.Initialize(SongData, songAndScore, Locked, Part, ViewOptions == ViewMode.EndScreen);
		RatingDisplay.gameObject.SetActive(IsRatingAllowed);
		if (IsRatingAllowed)
		{
			RatingDisplay.Initialize(SongData);
		}
	}

	/// <summary>
	/// Hides every control first so each branch only turns on what applies. The end screen shows
	/// none, and a locked task outside development mode shows only the unavailable label.
	/// </summary>
	private void PopulateButtons()
	{
		AssignHomeworkButton.gameObject.SetActive(false);
		DetailsButton.gameObject.SetActive(false);
		FavoriteButton.gameObject.SetActive(false);
		PlayNotAvailableLabel.gameObject.SetActive(false);
		PlayButton.gameObject.SetActive(false);
		PracticeButton.gameObject.SetActive(false);
		UnfavoriteButton.gameObject.SetActive(false);
		ChordChartButton.gameObject.SetActive(false);
		if (ViewOptions == ViewMode.EndScreen)
			return;
		bool locked = Locked && !GM.DevelopmentMode;
		if (locked)
		{
			PlayNotAvailableLabel.gameObject.SetActive(true);
			return;
		}

		PlayButton.gameObject.SetActive(true);

		PopulateSmallFavoriteAndHomeworkButtons();

		switch (ViewOptions)
		{
			case ViewMode.NoDetails:
				PracticeButton.gameObject.SetActive(true);
				break;
			case ViewMode.Task:   
				DetailsButton.gameObject.SetActive(true);
				// In task mode, practice is offered only for songs whose Level is above 0.
				PracticeButton.gameObject.SetActive(SongData.Level > 0);
				break;
		}

		if (IsChordChartAvailable())
		{
			ChordChartButton.gameObject.SetActive(true);
			if (ShouldIntroduceChordChart())
			{
				ShowChordChartAnnotation();
			}
		}
	}

    /// <summary>
    /// Checks the cheap conditions first: banner flag, lock, end screen, and guitar or bass. Only
    /// then does it compute the chart data, which stays cached in chordChartData; null data means
    /// no button.
    /// </summary>
    private bool IsChordChartAvailable()
    {
	    if (!Banner.Instance.ChordChart) {
		    return false;
	    }
	    
        if (Locked && !GM.DevelopmentMode) {
            return false;
        }

		if (ViewOptions == ViewMode.EndScreen) {
			return false;
		}

	    if (ProfileManager.CurrentInstrument != Instrument.Guitar && ProfileManager.CurrentInstrument != Instrument.Bass) {
			return false;
		}
	    
	    chordChartData = chordChartData ?? ChordChartMenuPage.GetMusicData(songAndScore);
	    return chordChartData != null;
    }

    /// <summary>
    /// Introduces the chart once. The button must be active in the hierarchy and this overview must
    /// not have annotated it yet. The player's Rhythm level must be at least 1, and the global
    /// introduced flag must still be false.
    /// </summary>
    private bool ShouldIntroduceChordChart()
    {
        if (!ChordChartButton.gameObject.activeInHierarchy) {
            return false;
        }

        if (chordChartButtonAnnotation != null) {
            return false;
        }

        var playerLevel = SingletonBehaviour<ProfileManager>.Instance.Current.Levels[Skill.Rhythm];
        if (playerLevel < ChordChartIntroductionLevel) {
            return false;
        }
        
        return !GM.IsChordChartIntroduced;
    }

	/// <summary>
	/// Registers a group where dismissing one member dismisses all, tags an annotation above the
	/// button into it, and sets the global introduced flag after one second.
	/// </summary>
	private void ShowChordChartAnnotation()
	{
		var buttonRectTransform = (RectTransform) ChordChartButton.transform;
		
		UIAnnotation.RegisterGroup(ChordChartAnnotationTag, AnnotationGroupOptions.SingleMemberDismissesAll);
		chordChartButtonAnnotation = buttonRectTransform.Annotate(text:"Play with chord chart", verticalPlacement: AnnotationPlacement.Top);
		chordChartButtonAnnotation.Tag(ChordChartAnnotationTag);
		
		Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
		{
			GM.IsChordChartIntroduced = true;
		});
	}

	private void PopulateSmallFavoriteAndHomeworkButtons()
	{
		// Favourite and unfavourite are mutually exclusive, chosen by IsFavoriteSong; the homework
		// button is shown only to teachers.
		FavoriteButton.gameObject.SetActive(!SongData.IsFavoriteSong);
		UnfavoriteButton.gameObject.SetActive(SongData.IsFavoriteSong);

		if (AccountManager.IsTeacher)
		{
			AssignHomeworkButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Ends a load by hiding the loading fader and showing either the content, repopulated with
	/// notPlaying as the inverse of wrongSong, or the failure fader. The Unity null check stops it
	/// when the component was destroyed before a late callback.
	/// </summary>
	private void PopulateSong(bool success, bool wrongSong = false)
	{
		if (this == null)
			return;
		
		LoadingIndicator.Hide();
		if (success)
		{
			Content.Show();
			Populate(!wrongSong);
		}
		else
		{
			LoadingFailed.Show();
		}
	}

	/// <summary>
	/// Returns false when the song lacks interval, chord and scale support. Otherwise it stores the
	/// trainer data for Play and reports whether any exists. It reads songAndScore, so it expects a
	/// loaded song.
	/// </summary>
	public bool IsChordTrainerAvailable()
	{
		if (!SongAuxDataUtil.SupportsIntervalsChordsAndScales(songAndScore.Song))
		{
			return false;
		}
		
		chordTrainerData = ChordTrainerHelper.GetMusicData(songAndScore);
		return chordTrainerData != null;
	}

	/// <summary>
	/// When a chord trainer is available, its invitation is shown with PlaySong as the
	/// continuation; otherwise the song plays straight away.
	/// </summary>
	protected override void Play()
	{
		if (IsChordTrainerAvailable())
		{
			ChordTrainerHelper.ShowInvitation(chordTrainerData,PlaySong, ChordTrainerInvitation.EntryPoint.SongOverview);
		}
		else
		{
			PlaySong();
		}
	}

	private void PlaySong()
	{
		// Task songs go through PlaySongTask with OnLicensedPremiumSelected as the result
		// callback; without a task the song plays from the song list.
		if(Task != null)
			SongTaskActions.PlaySongTask(Task, PlayMode.Normal, null, false, OnLicensedPremiumSelected);
		else
			SongActions.PlaySongList(SongData, null, false);
	}

	public void OnDetailsClicked()
	{
		SongInfoActions.ShowSongInfo(SongData, "Song Overview", false);
	}
	
	public void OnFavoriteClicked()
	{
		SongActions.SongFavourite(SongData, "Song Overview");
	}

	public void OnPracticeClicked()
	{
		// Practice passes true where PlaySong passes false, and it rechecks the lock, playing the
		// lock animation instead for a locked task outside development mode.
		if (Task != null)
		{
			if (Task.IsLocked && !GM.DevelopmentMode)
			{
				PlayLockAnimation();
				return;
			}
			SongTaskActions.PlaySongTask(Task, PlayMode.Normal, null, true);
			return;
		}

		SongActions.PlaySongList(SongData, null, true);
	}

	public void OnAssignHomeworkClicked()
	{
		MassAssignmentForm.Show(SongData);
	}

	public void OnChordChartClicked()
	{
		ChordChartMenuPage.Show(chordChartData);
	}

	public void OnRatingClicked()
	{
		RatingMenuPage.Show(SongData, GetSource());
	}

	#region Free trial stuff

	private void OnLicensedPremiumSelected(bool canPlay)
	{
		// The user selected a licensed song in a mission, but is not premium.
		// So the song must be replaced or unlocked by premium.
		if (!canPlay && !SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
		{
			GoToSongSelection();
		}
	}

	private void GoToSongSelection()
	{
		// The decline label depends on the subscription: Upgrade during a free trial, Subscribe
		// after one, and Start free trial otherwise.
		string declineString = string.Empty;
		Subscription subscription = SingletonBehaviour<ProfileManager>.Instance.Current.Subscription;

		if (subscription.IsFreeTrial())
			declineString = "Upgrade";
		else
			declineString = subscription.HadFreeTrial ? "Subscribe" : "Start free trial";

		OnboardingSongMenuPage.Show
		(Task as SongTask, OnSongSelected, declineString);
	}

	private void OnSongSelected(DLCType? selected)
	{
		// Guards against the overview being destroyed while the selection menu was open.
		if (this == null || gameObject == null || Task == null)
			return;

		// A null selection does nothing. A chosen genre is saved as the music preference and task
		// favourite. A non-core choice without licensed content opens the premium page and
		// continues in OnPremiumWindowCloseAfterSongSelection; otherwise the song plays.
		if (selected.HasValue)
		{
			MusicPreferences.Genre = selected.Value;
			(Task as SongTask).SetDLCFavorite(selected.Value);

			if (selected != DLCType.Core)
			{
				if (!SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
				{
					LicensedPremiumMenuPage.Show(OnPremiumWindowCloseAfterSongSelection, null, null, null, "LicensedSongInSongSelection", LicensedPremiumMenuPage.StartMode.UNLOCK_FROM_MISSION);
					return;
				}
			}

			PlaySong();
		}
	}
	private void OnPremiumWindowCloseAfterSongSelection(bool canPlay)
	{
		if (this == null || gameObject == null || Task == null)
		{
			return;
		}
		
		// Licensed song has replaced free song.
		if (canPlay && SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
		{
			PlaySong();
		}
		// The premium window was closed by the x button and not by subscribing, return to the premium mission content selection
		else if (canPlay)
		{
			LicensedPremiumMenuPage.Show(OnLicensedPremiumSelected, null, null, null, "UnlockFromMission", LicensedPremiumMenuPage.StartMode.UNLOCK_FROM_MISSION);
		}
		else
		{
			// canPlay false leads back to song selection.
			GoToSongSelection();
		}
	}

	#endregion

	/// <summary>
	/// Source label for the rating page by view mode; Unknown is returned only for values outside
	/// the enum.
	/// </summary>
	private string GetSource()
	{
		switch (ViewOptions)
		{
			case ViewMode.Task:
				return "SongTask";
			case ViewMode.EndScreen:
				return "SongEnd";
			case ViewMode.NoDetails:
				return "SongList";
		}
		return "Unknown";
	}
}

/*
 * Shows one song's card: its description, part list with stars, rating, and the play, practice,
 * details, favourite and homework buttons, picked by mode and lock state. The other Initialize
 * overloads lead, directly or once a load completes, to Initialize(SongData, mode, part). That
 * method sets the song, part and mode, and draws what it can straight away. It then either draws
 * the parts from cached data or calls Reload to fetch that data. Reload and the property's change
 * callback both end in PopulateSong, which shows the content through Populate or shows the failure
 * fader. exerciseData is the shared state that the part list, the rating and Loaded all wait on.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class SongOverview : TaskUI
{
	private const float RatingUpdateDelay = 0.5f;
	private const float FavouriteButtonsSongPreviewPosition = 290f;
	private const float FavouriteButtonsDefaultPosition = 190f;
	private const float EduButtonOffset = 90f;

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
	public ChallengeColoring ChallengeColoring;
	public RatingDisplay RatingDisplay;

	/// <summary>
	/// Backs SongData and is created in Awake with a callback that redraws the content; OnDestroy
	/// sets it back to null.
	/// </summary>
	private ViewModelProperty<SongData> songDataProperty;

	public SongData SongData
	{
		get
		{
			return this.songDataProperty.Value;
		}
	}
	/// <summary>
	/// Index of the single part shown, or null to list all of the song's parts; it is passed on to
	/// the part list.
	/// </summary>
	public int? Part { get; private set; }
	public SongOverviewMode ViewOptions { get; private set; }

	public bool Locked
	{
		get
		{
			// False when no task is attached, so a card opened from a plain song list is never
			// locked.
			return Task != null && Task.IsLocked;
		}
	}
	public bool Loaded
	{
		get
		{
			// True once the data comes from the cache or from Reload; a failed load sets it back
			// to false.
			return this.exerciseData != null;
		}
	}
	private bool IsRatingAllowed
	{
		get
		{
			return
				MissionManager.CurrentTask == null &&
				ViewOptions != SongOverviewMode.EndScreen &&
				!DailyLesson.IsStageRunning;
		}
	}

	/// <summary>
	/// Scene height of the description, read once in Awake; Populate uses a third of it when there
	/// is no task text.
	/// </summary>
	private float descriptionHeight = 0f;
	/// <summary>
	/// Null until the data is loaded, and again after a failed load; while it is null, Populate
	/// skips the part list and the rating.
	/// </summary>
	private SongData exerciseData = null;

	private bool isBallBouncingBeforeSongDisabled = false;
	private bool isNoteDurationVisualisationEnabled = false;
	/// <summary>
	/// Stars a part needs for the parts after it to stay open; defaults to 1 and only the
	/// five-argument Initialize changes it.
	/// </summary>
	private int minRequiredStarCount = 1;

	protected override void Awake()
	{
		base.Awake();
		// Read before any Populate shrinks the element, so the full scene height is kept.
		descriptionHeight = DescriptionElement.preferredHeight;
		// Whenever the song reports a change the content is redrawn in full: skipAnimation true
		// becomes justProgress false.
		songDataProperty = new ViewModelProperty<SongData>(() => { PopulateSong(true, true); });
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		this.songDataProperty.Value = null;
	}

	public override void Initialize(Task data)
	{
		base.Initialize(data);
		// For a task that is not a SongTask, only the base initialization runs and no song is
		// loaded.
		SongTask task = (object)data as SongTask;
		if (task != null)
		{
			isBallBouncingBeforeSongDisabled = task.CurrentSongTaskData.IsBallBouncingBeforeSongDisabled;
			isNoteDurationVisualisationEnabled = task.CurrentSongTaskData.IsNoteDurationVisualisationEnabled;

			Song song;
			// A song already set on the task is used as is; otherwise it is fetched by id and
			// marked as from the syllabus, which makes Play report the task play start.
			if (task.SongData != null)
			{
				song = task.SongData;
			}
			else
			{
				song = SongDataManager.Instance.GetSong(task.SongId);
				song.IsFromSyllabus = true;
			}
			// The song's data (its score) loads first, as SongDetailsMenuBase's Show(Song) does.
			SongDataCache.Load(song)
				.Subscribe(songData => Initialize(songData, SongOverviewMode.Task), error => LoadingFailed.Show())
				.AddTo(this);
		}
	}

	/// <summary>
	/// The task's song in the given mode; once the song's data has loaded, the observer gets the song's
	/// contextual actions (or the load's error).
	/// </summary>
	public void Initialize(SongTask task, SongOverviewMode viewOptions, IObserver<SongContextualActionResult> onActionsLoaded)
	{
		base.Initialize(task);
		isBallBouncingBeforeSongDisabled = task.CurrentSongTaskData.IsBallBouncingBeforeSongDisabled;
		isNoteDurationVisualisationEnabled = task.CurrentSongTaskData.IsNoteDurationVisualisationEnabled;
		// The observer gets one result and then completion, and only after the overview has been
		// initialized; on a failed load it gets OnError and the song is not initialized here.
		SongDataCache.Load(task.SongData)
			.Subscribe(songData =>
			{
				Initialize(songData, viewOptions);
				onActionsLoaded.OnNext(new SongContextualActionResult(songData));
				onActionsLoaded.OnCompleted();
			}, onActionsLoaded.OnError)
			.AddTo(this);
	}

	/// <summary>
	/// As the three-argument Initialize, but always redone (the mode too), with the stars a part needs for
	/// the parts after it to stay open; onLoaded, when given, gets the song once its data has loaded.
	/// </summary>
	public void Initialize(SongData newData, SongOverviewMode viewOptions, int? part, IObserver<SongData> onLoaded, int minRequiredStarCount)
	{
		// Set before the core Initialize, so its Populate passes the new count to the part list.
		this.minRequiredStarCount = minRequiredStarCount;
		// Shown again in full even for the same song and part, as a play since has changed the stars.
		songDataProperty.Value = null;
		Initialize(newData, viewOptions, part);
		if (onLoaded != null)
		{
			// A separate subscription from any load the core Initialize starts, so onLoaded is
			// handled apart from the overview's own drawing.
			SongDataCache.Load(newData).Subscribe(onLoaded).AddTo(this);
		}
	}

	public void Initialize(SongData newData, SongOverviewMode viewOptions, int? part = null)
	{
		// Same song and part does nothing, even if the mode differs; for example, a second call
		// with the shown song and part null draws nothing.
		if (SongData == newData && Part == part)
		{
			return;
		}

		// Cached data lets the card draw at once; null means Reload must fetch it.
		exerciseData = SongDataCache.GetIfLoaded(newData);
		songDataProperty.Value = newData;
		Part = part;
		ViewOptions = viewOptions;

		// Reads the new SongData, so it has to follow the property assignment.
		ChallengeColoring.Populate(SongData.WeeklyChallenge);

		// Draws the description, badge and buttons now; the part list and the rating wait while
		// exerciseData is still null.
		Populate(false);

		if (exerciseData == null)
		{
			Reload();
		}
		else
		{
			// skipAnimation true reaches Populate as justProgress false, so cached data is drawn
			// in full.
			PopulateSong(true);
		}
	}

	/// <summary>Points a tooltip at the part the filter picks; ClearPartAnnotation removes it.</summary>
	public void InitializePartAnnotation(string annotation, Func<IList<SongPartItem>, SongPartItem> filterFunction)
	{
		SongPartList.Annotate(annotation, filterFunction);
	}

	public void ClearPartAnnotation()
	{
		SongPartList.Deannotate();
	}

	public void Reload()
	{
		// While the load runs, only the loading indicator is visible.
		LoadingIndicator.Show();
		LoadingFailed.Hide();
		Content.Hide();

		// The song captured at request time; if another song is shown before the load answers, the
		// checks below drop the result.
		var requestedSong = SongData;
		SongDataCache.Load(SongData)
			.Subscribe((newData) =>
			{
				if (SongData != requestedSong) return;
				exerciseData = newData;
				PopulateSong(Loaded);
			}, (exception) =>
			{
				if (SongData != requestedSong) return;
				// Clearing the data makes PopulateSong(false) show the failure fader instead of
				// the content.
				exerciseData = null;
				PopulateSong(Loaded);
			})
			.AddTo(this);
	}

	protected override void Populate(bool justProgress)
	{
		if (SongData == null)
		{
			return;
		}
		base.Populate(justProgress);
		if (Task == null)
		{
			Description.text = string.Empty;
			// With no task there is no description, so the area shrinks to a third of its height;
			// for example, 120 becomes 40.
			DescriptionElement.preferredHeight = this.descriptionHeight / 3f;
		}
		else
		{
			Description.text = Task.Description;
			DescriptionElement.preferredHeight = this.descriptionHeight;
		}

		ExtraGoldBadge.SetActive(Task != null && Task.Stars == 4);

		PopulateButtons();

		if (exerciseData == null)
		{
			return;
		}

		SongPartList.Initialize(SongData, exerciseData, Locked, Part, ViewOptions == SongOverviewMode.EndScreen, minRequiredStarCount);

		RatingDisplay.gameObject.SetActive(IsRatingAllowed);
		if (IsRatingAllowed)
		{
			RatingDisplay.Initialize(SongData);
		}
	}

	private void PopulateButtons()
	{
		// Every button starts hidden, so each redraw shows only the set chosen below; the end
		// screen keeps all of them hidden.
		AssignHomeworkButton.gameObject.SetActive(false);
		DetailsButton.gameObject.SetActive(false);
		FavoriteButton.gameObject.SetActive(false);
		PlayNotAvailableLabel.gameObject.SetActive(false);
		PlayButton.gameObject.SetActive(false);
		PracticeButton.gameObject.SetActive(false);
		UnfavoriteButton.gameObject.SetActive(false);

		if (ViewOptions == SongOverviewMode.EndScreen)
		{
			return;
		}

		// Development mode lifts the lock, as it does in OnPracticeClicked.
		bool locked = Locked && !PrivarenSettings.DevelopmentMode;

		if (locked)
		{
			PlayNotAvailableLabel.gameObject.SetActive(true);
		}
		else
		{
			PlayButton.gameObject.SetActive(true);
			PopulateSmallFavoriteAndHomeworkButtons();

			// EndScreen has already returned; any other mode gets only Play and the small buttons.
			switch (ViewOptions)
			{
				case SongOverviewMode.NoDetails:
					PracticeButton.gameObject.SetActive(true);
					break;
				case SongOverviewMode.Task:
					DetailsButton.gameObject.SetActive(true);
					PracticeButton.gameObject.SetActive(SongData.Level > 0);
					break;
			}
		}
	}

	private void PopulateSmallFavoriteAndHomeworkButtons()
	{
		// Exactly one of the two favourite buttons is visible, following the song's current
		// favourite state.
		FavoriteButton.gameObject.SetActive(!SongData.IsFavoriteSong);
		UnfavoriteButton.gameObject.SetActive(SongData.IsFavoriteSong);

		if (FeatureToggles.TeacherDashboard.IsEnabled && TeacherProfileManager.Instance.IsTeacher)
		{
			AssignHomeworkButton.gameObject.SetActive(true);
		}
	}

	private void PopulateSong(bool success, bool skipAnimation = false)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a load
		// that finishes after destruction draws nothing.
		if (this == null)
		{
			return;
		}

		LoadingIndicator.Hide();

		if (success)
		{
			Content.Show();
			// Reload passes no skipAnimation, which gives justProgress true; the property callback
			// passes true, which redraws in full.
			Populate(!skipAnimation);
		}
		else
		{
			LoadingFailed.Show();
		}
	}

	protected override void Play()
	{
		// When the paywall applies it replaces playing, and nothing else in this method runs.
		if (HardPaywallMenuPage.ShouldBeShown())
		{
			HardPaywallMenuPage.Show();
			return;
		}

		PredefinedSongTask.CurrentSong = SongData;
		TuningInformationPopup.IsLocked = false;

		bool isBallBouncingBeforeSongDisabled = this.isBallBouncingBeforeSongDisabled;
		bool isNoteDurationVisualisationEnabled = this.isNoteDurationVisualisationEnabled;

		// The same call as OnPracticeClicked, except that the second argument is false here and
		// true there.
		SongLoader.PlaySong(SongData, false, false, false, null, null, isBallBouncingBeforeSongDisabled, isNoteDurationVisualisationEnabled);

		if (DailyLesson.IsStageRunning || SongData.IsFromSyllabus)
		{
			OnTaskPlayStarted();
		}
	}

	public void OnDetailsClicked()
	{
		SongDetailsMenuPage.Show(SongData, "Song Overview");
	}

	public void OnFavoriteClicked()
	{
		MenuController.ToggleFavorite(SongData);
	}

	public void OnPracticeClicked()
	{
		// Without a task, practice starts directly; a locked task outside development mode plays
		// the lock animation and stops.
		if (Task != null)
		{
			if (Task.IsLocked && !PrivarenSettings.DevelopmentMode)
			{
				PlayLockAnimation();
				return;
			}
			MenuController.OnTaskGoBack(Task);
		}

		PredefinedSongTask.CurrentSong = SongData;
		SongLoader.PlaySong(SongData, true, false, false, null, null, isBallBouncingBeforeSongDisabled, isNoteDurationVisualisationEnabled);
	}

	public void OnAssignHomeworkClicked()
	{
		MassAssignmentForm.Show(SongData);
	}

	public void OnRatingClicked()
	{
		RatingMenuPage.Show(SongData, GetSource(), null);
	}

	private string GetSource()
	{
		// The rating page gets a source string naming the mode the card was opened in.
		switch (ViewOptions)
		{
			case SongOverviewMode.NoDetails:
				return "SongList";
			case SongOverviewMode.Task:
				return "SongTask";
			case SongOverviewMode.EndScreen:
				return "SongEnd";
			default:
				return "Unknown";
		}
	}

	public enum SongOverviewMode
	{
		Task = 0,
		NoDetails = 1,
		EndScreen = 2,
	}
}

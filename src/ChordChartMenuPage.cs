/*
 * Turns a song's score into a scrolling chord chart page, keeps it in step with playback and
 * reports practice statistics. GetMusicData filters a score and splits it into song parts. Show
 * opens the single page instance and calls Populate, which creates the part objects; those parts
 * fill the shared chordItems table, indexed by measure and then by beat. Playback state and
 * position streams then drive the highlight, the automatic scrolling and the chord diagrams.
 * Successful evaluation events flash the matching chord and count it, and the count is reported
 * and reset on each pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MusicScore;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static ChordChart;
using SongAndScore = SongData;

public class ChordChartMenuPage : SimpleMenuPage<ChordChartMenuPage>
{
	private const int MaxMeasuresInRow = 2;
	private const int MaxBeatsInMeasure = 8;
	private const int MaxBeatsForTwoMeasuresInRow = MaxBeatsInMeasure / 2;
	private const float ScrollTimeInSeconds = 0.6f;
	/// <summary>
	/// Charts with fewer chords than this percentage of their beats are rejected unless development
	/// mode is on.
	/// </summary>
	private const int MinFillPercentage = 80;

	public static readonly YLog Log = new YLog("ChordChartMenuPage", YLog.Level.Info);

	[SerializeField]
	private Text heading;

	[SerializeField]
	private Text capo;

	[SerializeField]
	private ChordChartSongPart partPrefab;

	[SerializeField]
	private ScrollRect scrollRect;

	[SerializeField]
	private PlaybackController playbackController;

	[SerializeField]
	private ChordChartChordDiagrams chordDiagrams;

	[SerializeField]
	private Image chordDiagramButtonArrow;

	/// <summary>
	/// Reset on each Populate and set on the first Playing state, so evaluation events are
	/// subscribed at most once per population.
	/// </summary>
	private bool subscribedToEvaluatedEvents;

	/// <summary>
	/// Counts distinct (measure, beat) successes since the last pause. It is reported and zeroed in
	/// PlaybackController_PauseEvent.
	/// </summary>
	private int successfulChords;

	private readonly UniRx.CompositeDisposable subscriptions = new UniRx.CompositeDisposable();

	private List<ChordChartSongPart> songParts = new List<ChordChartSongPart>();

	/// <summary>
	/// Indexed as [measure][beat]. Every repetition of a pattern points at the same beat array, and
	/// measures that no pattern fills stay null.
	/// </summary>
	private ChordChartItem[][] chordItems;

	private ChordChartItem lastHighlighted;

	/// <summary>
	/// Holds the (measure, beat) pairs already counted in successfulChords. It is cleared on every
	/// audio state change, so a replayed beat can count again.
	/// </summary>
	private List<UniRx.Tuple<int, int>> evaluatedBeats = new List<UniRx.Tuple<int, int>>();

	private MusicData pageData;

	private MusicScoreTimeGrid timeGrid;

	private LayoutGroup layoutRoot;

	private Tweener scrollTweener;

	private PlaytimeConsumer playtimeConsumer;

	public ReactiveProperty<PlaybackController.PlaybackState> AudioState => playbackController.AudioState;

	public ReactiveProperty<MusicScorePosition> Position => playbackController.Position;

	public class MusicData
	{
		public SongAndScore SongAndScore { get; private set; }

		public List<MusicScore.Measure> ScoreMeasures { get; private set; }

		public List<SongPartData> SongPartsData { get; private set; }

		public MusicData(SongAndScore songAndScore, List<MusicScore.Measure> scoreMeasures, List<SongPartData> songPartsData)
		{
			SongAndScore = songAndScore;
			ScoreMeasures = scoreMeasures;
			SongPartsData = songPartsData;
		}
	}

	[Inject]
	public void Initialize(PlaytimeConsumer playtimeConsumer)
	{
		this.playtimeConsumer = playtimeConsumer;
	}

	/// <summary>
	/// Returns null for every rejected song, so callers must check the result before calling Show.
	/// </summary>
	public static MusicData GetMusicData(SongAndScore songAndScore)
	{
		if (songAndScore == null || songAndScore.Song == null)
		{
			return null;
		}
		if (songAndScore.Song.Type == Song.SongType.PrivarenUserSong && !PrivarenSettings.DevelopmentMode)
		{
			return null;
		}
		// The exercise track id selects the score part, and the same id is used for time sections,
		// tuning and the time grid.
		MusicScore.Part part = songAndScore.Score.Parts[songAndScore.Song.ExerciseTrackId];
		List<MusicScore.Measure> measures = part.Measures.ToList();
		if (measures.Count == 0)
		{
			Log.Warning("The score has no measures");
			return null;
		}
		// The measure at index 0 is exempt from the eight-beat limit. Every later measure must fit
		// it.
		if (measures.Any(measure => measure.Numerator > MaxBeatsInMeasure && measures.IndexOf(measure) != 0))
		{
			Log.Warning("Cannot display a measure with more than {0} beats", MaxBeatsInMeasure);
			return null;
		}
		if (!MusicScore.Utilities.AnyChordDiagramElementsInPart(part))
		{
			return null;
		}
		// This runs before GetSongParts, so the song parts and their fill percentage are built
		// from the updated measures.
		RepeatedChordHarmonyResolver.AddMissingHarmonies(measures);
		List<MusicScoreTimeSection> musicScoreTimeSections = songAndScore.Score.CreateTimeSections(null, songAndScore.Song.ExerciseTrackId);
		List<SongPartData> songParts = GetSongParts(musicScoreTimeSections, measures, part);
		// For example, 30 chords over 40 beats gives 75%, which is below 80, so the chart is
		// rejected outside development mode.
		if (GetChartFillPercentage(songParts) < MinFillPercentage && !PrivarenSettings.DevelopmentMode)
		{
			return null;
		}
		return new MusicData(songAndScore, measures, songParts);
	}

	public static void Show(MusicData data)
	{
		if (data == null)
		{
			Log.Error("Data should not be null");
			return;
		}
		SimpleMenuPage<ChordChartMenuPage>.Show();
		MenuPage<ChordChartMenuPage>.Instance.Populate(data);
		ChordChartAnalytics.TrackChordChartViewed(data.SongAndScore.Song);
	}

	/// <summary>
	/// A row closes after two measures, or after a single first measure of more than four beats.
	/// Two 4/4 measures share a row, while a 6/4 measure takes a row alone.
	/// </summary>
	public static bool IsRowComplete(List<MeasureData> rowMeasures)
	{
		if (rowMeasures.Count >= MaxMeasuresInRow)
		{
			return true;
		}
		if (rowMeasures.Count > 0 && rowMeasures[0].Numerator > MaxBeatsInMeasure / 2)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The fill is the total chord count divided by the total beat count, times 100. For example,
	/// 36 chords over 48 beats gives 75.
	/// </summary>
	private static float GetChartFillPercentage(List<SongPartData> songPartsData)
	{
		List<MeasureData> source = songPartsData.SelectMany((SongPartData songPart) => songPart.Measures).ToList();
		int chordCount = source.Sum((MeasureData measure) => measure.Chords.Count);
		int beatCount = source.Sum((MeasureData measure) => measure.Numerator);
		return (float)chordCount / (float)beatCount * 100f;
	}

	protected override void Awake()
	{
		base.Awake();
		playbackController.PauseEvent += PlaybackController_PauseEvent;
	}

	/// <summary>
	/// Disposing the subscriptions stops the stream handlers. Playing audio is paused before the
	/// pause handler is detached, so that pause is still reported.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		subscriptions.Dispose();
		if (playbackController.AudioState.Value == PlaybackController.PlaybackState.Playing)
		{
			playbackController.PlayOrPause();
		}
		playbackController.PauseEvent -= PlaybackController_PauseEvent;
	}

	/// <summary>
	/// chordItems is sized before the parts are created because each part writes its measures into
	/// it. InitializePositionIndicator runs last because its subscriptions fire at once with the
	/// current values and need the items, layoutRoot and timeGrid.
	/// </summary>
	private void Populate(MusicData data)
	{
		pageData = data;
		chordItems = new ChordChartItem[data.ScoreMeasures.Count][];
		CreateSongParts(data.SongPartsData);
		heading.text = data.SongAndScore.Song.Title.ToUpper();
		layoutRoot = scrollRect.content.GetComponent<LayoutGroup>();
		int capo = data.SongAndScore.Score.GetStringTuning(data.SongAndScore.Song.ExerciseTrackId).Capo;
		this.capo.text = "Capo on fret " + capo;
		// The capo label is hidden when the capo is on fret zero.
		this.capo.gameObject.SetActive(capo > 0);
		chordDiagrams.Initialize(data.SongAndScore);
		InitializePositionIndicator(data.SongAndScore, data.SongPartsData);
	}

	private void InitializePositionIndicator(SongAndScore songAndScore, List<SongPartData> songPartsData)
	{
		timeGrid = ((MusicRepresentations.IScore)songAndScore.Score).CreateTimeGrid(songAndScore.Song.AlignmentMetaDataInfo, songAndScore.Song.ExerciseTrackId);
		playbackController.Initialize(new ExerciseDataNew(songAndScore.Song, songAndScore.Score), timeGrid, songPartsData, playtimeConsumer);
		// Clear disposes the handlers from an earlier Populate, so repopulating does not stack
		// duplicate subscriptions.
		subscriptions.Clear();
		subscribedToEvaluatedEvents = false;
		playbackController.AudioState.CombineLatest(playbackController.Position, (PlaybackController.PlaybackState state, MusicScorePosition position) => new PlaybackStateAndPosition<PlaybackController.PlaybackState, int, int>(state, position.Beat, position.Measure)).Subscribe(delegate(PlaybackStateAndPosition<PlaybackController.PlaybackState, int, int> current)
		{
			UpdatePositionIndicator(current.State, current.Beat, current.Measure);
		}).AddTo(subscriptions);
		playbackController.AudioState.Subscribe(OnPlaybackControllerStateChanged).AddTo(subscriptions);
		// While the ScrollRect is disabled during loading or playback, the scrollbar does not
		// follow the tweened content. This mirrors it by hand, with 1 at the top: contentY 250
		// over a height of 1000 gives 0.75.
		scrollRect.ObserveEveryValueChanged((ScrollRect scroll) => scroll.content.anchoredPosition.y).Subscribe(delegate(float contentY)
		{
			if (!scrollRect.enabled)
			{
				scrollRect.verticalScrollbar.value = 1f - Mathf.Clamp01(contentY / scrollRect.content.sizeDelta.y);
			}
		}).AddTo(subscriptions);
	}

	private void SubscribeToEvaluatedEvents()
	{
		// Only an EvaluatedPlaybackController provides evaluations. With any other controller,
		// nothing flashes and successfulChords stays zero.
		EvaluatedPlaybackController evaluatedPlaybackController = playbackController as EvaluatedPlaybackController;
		if (evaluatedPlaybackController == null)
		{
			return;
		}
		WelEvaluator welEvaluator = evaluatedPlaybackController.GetWelEvalutor();
		subscriptions.Add(welEvaluator.EventEvaluated.Subscribe(HandleExerciseEventEvaluationsChanged));
	}

	private void HandleExerciseEventEvaluationsChanged(EventSuccessAndTiming evaluation)
	{
		// Nothing happens for failed events, when feedback is suppressed, or in the
		// chords-without-timing mode once timing feedback was already given.
		if (AdLessonController.Instance.NoFeedbackToUser || (UserSettingsManager.Instance.ChordChartEvaluationMode == UserSettingsManager.ChordChartEvaluationModeE.ShowChordsWithoutTimingFeedback && evaluation.TimingFeedbackAlreadyGiven) || !evaluation.Success)
		{
			return;
		}
		ChordChartItem chordChartItem = FindChordItem(evaluation.Event.Time.Start);
		if (chordChartItem != null)
		{
			chordChartItem.StartFlashAnimation();
		}
	}

	private ChordChartItem FindChordItem(TimeSpan audioTime)
	{
		int measure;
		int beat;
		// The lookup is shifted 5 ms later, so an event timed just before a beat boundary is
		// mapped to the following beat.
		TimeSpan tolerance = TimeSpan.FromMilliseconds(5.0);
		if (!timeGrid.GetMusicScoreTimeForAudioTime(audioTime + tolerance, out measure, out beat))
		{
			return null;
		}
		// Each (measure, beat) is counted only once until evaluatedBeats is cleared, although the
		// item still flashes every time.
		if (!evaluatedBeats.Any(evaluatedBeat => evaluatedBeat.Item1 == measure && evaluatedBeat.Item2 == beat))
		{
			evaluatedBeats.Add(new UniRx.Tuple<int, int>(measure, beat));
			successfulChords++;
		}
		return GetItem(beat, measure);
	}

	private void CreateSongParts(List<SongPartData> songPartsData)
	{
		// Destroyed children are removed at the end of the frame, not immediately.
		foreach (Transform item in scrollRect.content)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		songParts.Clear();
		foreach (SongPartData songPartData in songPartsData)
		{
			ChordChartSongPart item2 = CreateSongPart(songPartData);
			songParts.Add(item2);
		}
		// Centering reads the sizes of the parts just created, so it is deferred instead of run
		// here.
		this.SafelyStartDelayedCoroutine(1, CenterSongParts);
	}

	private ChordChartSongPart CreateSongPart(SongPartData songPartData)
	{
		ChordChartSongPart chordChartSongPart = scrollRect.content.InstantiateAndPrepare(partPrefab);
		chordChartSongPart.Populate(songPartData, chordItems, this);
		return chordChartSongPart;
	}

	/// <summary>
	/// The first part's width stands for all parts. The spare space next to the widest pattern
	/// block is halved and applied to every part only if it is at least 200. For example, a width
	/// of 1200 and a widest block of 700 give an offset of 250; a block of 900 gives 150, so
	/// nothing moves.
	/// </summary>
	private void CenterSongParts()
	{
		float widestPatternsWidth = float.MinValue;
		float? partWidth = null;
		foreach (ChordChartSongPart songPart in songParts)
		{
			float patternsWidth = songPart.GetPatternsWidth();
			if (patternsWidth > widestPatternsWidth)
			{
				widestPatternsWidth = patternsWidth;
			}
			if (!partWidth.HasValue)
			{
				Vector2 sizeDelta = ((RectTransform)songPart.transform).sizeDelta;
				partWidth = sizeDelta.x;
			}
		}
		float leftOffset = (partWidth.Value - widestPatternsWidth) / 2f;
		if (!(leftOffset < 200f))
		{
			foreach (ChordChartSongPart songPart in songParts)
			{
				songPart.SetLeftOffset(leftOffset);
			}
		}
	}

	/// <summary>
	/// Measure 0, beat 0 marks the start. When paused there, the view scrolls to the first filled
	/// measure's first item; when playing there, it scrolls to the top. Highlight and diagrams
	/// update in every state except Loading.
	/// </summary>
	private void UpdatePositionIndicator(PlaybackController.PlaybackState state, int beat, int measure)
	{
		if (state == PlaybackController.PlaybackState.Loading)
		{
			return;
		}
		ChordChartItem chordChartItem = GetItem(beat, measure);
		if (beat == 0 && measure == 0)
		{
			if (state == PlaybackController.PlaybackState.Paused)
			{
				chordChartItem = chordItems.First((ChordChartItem[] items) => items != null).First();
				UpdateScrollPosition(chordChartItem);
			}
			else if (state == PlaybackController.PlaybackState.Playing)
			{
				UpdateScrollPosition(0f);
			}
		}
		else
		{
			UpdateScrollPosition(chordChartItem);
		}
		ShowHighlight(chordChartItem, measure);
		UpdateChordDiagrams(chordChartItem, measure);
	}

	/// <summary>
	/// The new item is lit before the old one is turned off. A repeated call with the same item
	/// does nothing.
	/// </summary>
	private void ShowHighlight(ChordChartItem item, int measure)
	{
		if (item == lastHighlighted)
		{
			return;
		}
		if (item != null)
		{
			item.ShowHighlight(true);
		}
		if (lastHighlighted != null)
		{
			lastHighlighted.ShowHighlight(false);
		}
		lastHighlighted = item;
	}

	/// <summary>
	/// Returns null for an out-of-range measure or beat, or for a measure that no pattern filled.
	/// </summary>
	private ChordChartItem GetItem(int beat, int measure)
	{
		if (measure < 0 || measure >= chordItems.Length)
		{
			return null;
		}
		ChordChartItem[] measureItems = chordItems[measure];
		if (measureItems == null)
		{
			return null;
		}
		if (beat < 0 || beat >= measureItems.Length)
		{
			return null;
		}
		return measureItems[beat];
	}

	/// <summary>
	/// Flattens the items from the given measure onward, skipping null rows, and returns the first
	/// later item whose name is non-empty and differs from the current one. The same name also
	/// counts once an empty chord lies between them. From the first C in C, C, empty, C, G, the
	/// result is the second-to-last C.
	/// </summary>
	private ChordChartItem GetNextDistinctItem(ChordChartItem currentItem, int measure)
	{
		List<ChordChartItem> flatItems = chordItems.Skip(measure).Where((ChordChartItem[] items) => items != null).SelectMany((ChordChartItem[] items) => items).ToList();
		// With no current item the search starts at index 1. If the item is not in the list,
		// IndexOf gives -1 and the search starts at 0.
		int currentIndex = currentItem != null ? flatItems.IndexOf(currentItem) : 0;
		ChordChartItem result = null;
		bool passedEmptyChord = false;
		for (int i = currentIndex + 1; i < flatItems.Count; i++)
		{
			if (flatItems[i] != null)
			{
				if (string.IsNullOrEmpty(flatItems[i].ChordName))
				{
					passedEmptyChord = true;
				}
				else if (currentItem == null || passedEmptyChord || currentItem.ChordName != flatItems[i].ChordName)
				{
					result = flatItems[i];
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The space key toggles play and pause, and the R key restarts.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if (Input.GetKeyDown(KeyCode.Space))
		{
			playbackController.PlayOrPause();
		}
		else if (Input.GetKeyDown(KeyCode.R))
		{
			playbackController.Restart();
		}
	}

	private void OnPlaybackControllerStateChanged(PlaybackController.PlaybackState state)
	{
		UpdateScrollRectState(state);
		evaluatedBeats.Clear();
	}

	private void UpdateScrollRectState(PlaybackController.PlaybackState state)
	{
		// During loading and playback, user scrolling is turned off and the page drives the scroll
		// position, jumping first to the last highlight or to the top.
		bool followsPlayback = state == PlaybackController.PlaybackState.Loading || state == PlaybackController.PlaybackState.Playing;
		scrollRect.enabled = !followsPlayback;
		scrollRect.verticalScrollbar.interactable = !followsPlayback;
		if (followsPlayback)
		{
			if (lastHighlighted != null)
			{
				UpdateScrollPosition(lastHighlighted);
			}
			else
			{
				UpdateScrollPosition(0f);
			}
		}
		// Subscribes to evaluations on the first play after each Populate. The flag prevents
		// duplicate handlers.
		if (state == PlaybackController.PlaybackState.Playing && !subscribedToEvaluatedEvents)
		{
			SubscribeToEvaluatedEvents();
			subscribedToEvaluatedEvents = true;
		}
	}

	private void UpdateScrollPosition(ChordChartItem item)
	{
		if (item == null)
		{
			return;
		}
		RectTransform patternTransform = (RectTransform)item.ParentPattern.transform;
		RectTransform partTransform = (RectTransform)item.ParentPattern.ParentPart.transform;
		// Part and pattern anchored y values grow more negative further down, so negating them
		// gives the content offset. For example, a part at -600, a pattern at -150 and a top
		// padding of 20 give 730, which is then clamped between 0 and the content height.
		float scrollPosition = 0f - layoutRoot.padding.top - patternTransform.anchoredPosition.y - partTransform.anchoredPosition.y;
		scrollPosition = Mathf.Clamp(scrollPosition, 0f, scrollRect.content.sizeDelta.y);
		UpdateScrollPosition(scrollPosition);
	}

	private void UpdateScrollPosition(float position)
	{
		// Nothing happens when the content is already at that position, or when the content is
		// shorter than the viewport and cannot scroll.
		if (position == scrollRect.content.anchoredPosition.y || scrollRect.content.rect.height < scrollRect.viewport.rect.height)
		{
			return;
		}
		if (scrollTweener != null)
		{
			// Any running scroll tween is killed and ScrollRect inertia is stopped, so only the
			// new animation moves the content.
			scrollTweener.Kill();
		}
		scrollRect.StopMovement();
		scrollTweener = scrollRect.content.DOAnchorPosY(position, ScrollTimeInSeconds);
	}

	public void SeekToPosition(int measure, int beat, ChordChartItem item)
	{
		// The seek uses the target measure's own time signature denominator.
		int denominator = pageData.ScoreMeasures[measure].Denominator;
		playbackController.Seek(measure, beat, denominator);
		// Outside Playing, the highlight, scroll and diagrams are set here directly from the given
		// item.
		if (playbackController.AudioState.Value != PlaybackController.PlaybackState.Playing)
		{
			ShowHighlight(item, measure);
			UpdateScrollPosition(item);
			UpdateChordDiagrams(item, measure);
		}
	}

	public void ToggleChordDiagrams()
	{
		// The arrow is flipped 180 degrees on each toggle to match the expanded state.
		chordDiagramButtonArrow.transform.SetZRotation(chordDiagramButtonArrow.transform.localEulerAngles.z + 180f);
		chordDiagrams.Expand(!chordDiagrams.Expanded);
	}

	private void UpdateChordDiagrams(ChordChartItem currentItem, int measure)
	{
		ChordChartItem nextDistinctItem = GetNextDistinctItem(currentItem, measure);
		// An empty name is passed when there is no current or no next chord.
		string chordName = ((currentItem != null) ? currentItem.ChordName : string.Empty);
		string nextChordName = ((nextDistinctItem != null) ? nextDistinctItem.ChordName : string.Empty);
		chordDiagrams.ShowChords(chordName, nextChordName);
	}

	private void PlaybackController_PauseEvent(TimeSpan playTime)
	{
		// Playtime is truncated to whole seconds for analytics and local statistics, and the chord
		// count restarts at zero for the next session.
		double totalSeconds = playTime.TotalSeconds;
		ChordChartAnalytics.TrackChordChartPlayed(playbackController.Song, (long)totalSeconds, successfulChords);
		GameStatistics.AddLocalStatistic(GameStatistics.StatisticsLocalCategory.Time, (int)totalSeconds);
		GameStatistics.AddLocalStatistic(GameStatistics.StatisticsLocalCategory.Chords, successfulChords);
		successfulChords = 0;
	}
}

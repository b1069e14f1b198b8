/*
 * Runs an interactive video page. A reused video player streams scenes from the task's scene
 * table, and timed events switch on while playback lies inside their range. String actions from
 * option buttons, video ends and song rows decide what happens next. Show or ShowStandalone
 * creates the page, and ShowInstance wires the player, opens the page, loads the initial scene and
 * starts playtime tracking. Each frame, Update finds the event covering the playback time, clears
 * the old one and executes the new one, unpausing voice evaluation on activation and pausing it on
 * clearing. ProcessAction dispatches by prefix, and Close reports the recorded actions and timing
 * metrics and releases subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Privaren.Models;
using Zenject;

public class InteractiveVideoMenuPage : AnimatedMenuPage<InteractiveVideoMenuPage>
{
	/// <summary>
	/// Holds the three comma-delimited scene-name lists parsed from a five-field song action;
	/// OnExitMGPM picks one list by score and then a random name from it.
	/// </summary>
	private struct UnityEventReactionData
	{
		public string PositiveVideoNames; //comma delimited
		public string EncouragingVideoNames; //comma delimited
		public string CautionVideoNames; //comma delimited
	}

	public struct UnityEventPerformanceData
	{
		public float OverallPerformance;
	}

	/// <summary>
	/// An event is active while playback lies strictly inside ActiveTimeRange: the page calls
	/// ExecuteEvent on entry, Update on every playing frame, ClearEvent on leaving, and
	/// UpdateSeekPosition on activation and after each seek.
	/// </summary>
	public interface IInteractiveEvent
	{
		TimeRange ActiveTimeRange { get; set; }
		TimeSpan LoopStart { get; set; }
		TimeSpan LoopDuration { get; set; }
		bool HasLoop { get; set; }

		void ExecuteEvent(InteractiveVideoMenuPage _page);
		void ClearEvent(InteractiveVideoMenuPage _page);
		void Update(TimeSpan _currentPlaybackTime, InteractiveVideoMenuPage _page);
		void CancelEvent(InteractiveVideoMenuPage _page);
		void UpdateSeekPosition(TimeSpan _currentPlaybackTime);
	}

	public interface IInteractiveWidget
	{
		void Initialize(WelEvaluator _wel);
	}

	public WelEvaluator Wel;  //injected

	private const string InteractiveVideosURL = "https://videos.example/InteractiveVideos/";

	private const string VideoActionPrefix = "[video]:";
	/// <summary>
	/// Group 1 is the scene name up to an optional pipe, and group 2 is a required hh:mm:ss time
	/// with an optional fraction. For example, [video]:clipA|00:01:30 gives clipA and 1 minute 30
	/// seconds, and an action without the time does not match at all.
	/// </summary>
	private const string VideoActionRegexPattern = @"\[video\]:([^|\r\n]*)\|?([0-9]{2}:[0-9]{2}:[0-9]{2}\.?[0-9]*)";
	private const string GotoActionPrefix = "[goto]:";
	private const string CompletionActionPrefix = "[completion]:";
	private const string TrainingPlanAction = "[trainingplan]";
	private const string ContinueAction = "[continue]";
	private const string SongActionPrefix = "[song]:";

	private const string WideVideoFileSuffix = "_W";
	private const string CloseupVideoFileSuffix = "_C";

	[Header("Components")]
	public RectTransform OptionButtonsParent;   //owns the various prefabed buttons below
	public CanvasGroup OptionButtonsCanvasGroup;

	public RectTransform WidgetArea;
	[SerializeField]
	private RectTransform rectTransform;  //the main page's rect

	[Header("Pitch Config")]
	public int MinMidiValue = 29;    //lower bound for vertical indication of candidate pitches
	public int MaxMidiValue = 103;   //upper bound for vertical indication of candidate pitches

	[Header("Prefabs")]
	public UIVideoPlayer UIVideoPlayerPrefab;
	public Button OptionFilledButtonPrefab;
	public Button OptionOutlineButtonPrefab;
	public VoicePitchRangeMinigame pitchMinigamePrefab;
	public InteractiveVideoPitchDrawer PitchDrawerPrefab;
	public ChaseTheNoteMinigame ChaseNoteMinigame;
	public InteractiveVideoSongPooledListView SongPooledListViewPrefab;
	public InteractiveVideoSpectrogram SpectrogramPrefab;

	//for generic previews outside of interactive lessons
	private bool initialRangeSetupComplete;
	public bool PreviewMode { get; set; }
	public Action Callback { get; set; }

	public InteractiveVideoMetaData TaskData { get { return interactiveTask; } }

	private readonly Regex videoActionRegex = new Regex(VideoActionRegexPattern);
	private UIVideoPlayer uiVideoPlayer;
	/// <summary>
	/// Taken at injection and disposed only in OnDestroy, so the recording request spans the page's
	/// whole lifetime, not just one show.
	/// </summary>
	private IDisposable recordingHandle;
	private PlaytimeConsumer playtimeConsumer;
	/// <summary>
	/// Disposed before each restart in ShowInstance and again in Close and OnDestroy, so showing
	/// the page again does not leave an earlier handle running.
	/// </summary>
	private IDisposable playtimeConsumerHandle;
	//If true, it means that this screen was shown outside of a lesson or exercise and it shouldn't
	//cause progress or any other side effects in the app.
	private bool standaloneMode;

	private InteractiveVideoMetaData interactiveTask;
	private IInteractiveEvent[] events;
	/// <summary>
	/// The event whose range held the last playing frame's time, or null; voice evaluation is
	/// unpaused when it is set and paused when it clears.
	/// </summary>
	private IInteractiveEvent activeEvent;
	private SceneData currentVideoData;

	private IDisposable subscription;
	private Task task;
	private SongHelper songHelper;

	/// <summary>
	/// Captured in PlaySong and restored by ResumeVideo the next time the player finishes
	/// preparing.
	/// </summary>
	private TimeSpan videoResumePosition;
	/// <summary>
	/// Null unless the last song action carried all five fields.
	/// </summary>
	private UnityEventReactionData? reactionData;
	private UnityEventPerformanceData? performanceData;
	
	public struct AnalyticsData
	{
		public float videoRunningTime;
		public float eventsTime;
		public string endAction;
		public string songSelectedAction;
		public float videoLength;
	}
	
	private AnalyticsData analyticsData;
	/// <summary>
	/// Every processed action string, appended without separators; it is recreated per show and
	/// reported as endAction on Close.
	/// </summary>
	private StringBuilder actionSequence;

	#region Public methods
	public float PageWidth { get { return rectTransform.rect.width; } }

	[Inject]
	public void Initialize(MicSignalFeeder _micSignalFeeder, WelEvaluator _wel, PlaytimeConsumer _playtimeConsumer)
	{
		recordingHandle = _micSignalFeeder.RequestRecording();
		Wel = _wel;
		playtimeConsumer = _playtimeConsumer;
	}

	#endregion

	private void OnEnable()
	{
	}

	protected void Start()
	{
		// Subscribes through the property, so the player must already exist from ShowInstance;
		// each video end then runs the current scene's end action.
		UIVideoPlayer.OnPlaybackEnd.AddListener(UIVideoPlayerOnPlaybackEnd);
	}

	protected override void OnDestroy() {
		Disposable.SafeDispose(ref recordingHandle);
		UIVideoPlayer.OnPlaybackEnd.RemoveListener(UIVideoPlayerOnPlaybackEnd);

		Disposable.SafeDispose(ref playtimeConsumerHandle);

		base.OnDestroy();
	}

	protected override void Update()
	{
		base.Update();
		// Event switching runs before the metrics, so the eventsTime check sees this frame's
		// active event.
		UpdateEvents(uiVideoPlayer.CurrentPlaybackTime);
		float deltaTime = Time.deltaTime;

		//Metrics
		if (uiVideoPlayer.IsPlaying)
			analyticsData.videoRunningTime += deltaTime;
		if (activeEvent != null)
			analyticsData.eventsTime += deltaTime;
	}

	#region  Static members
	
	//show this menu page
	public static void Show(InteractiveVideoMetaData _interactiveTask, Task _task, bool _previewMode = false)
	{
		// A second Show while the page is visible is ignored; ShowStandalone has no such check.
		if (Visible.Value)
			return;

		//GC Here to prevent unity from doing it randomly when intitlizing new video playback
		GC.Collect();
		
		var instance = CreateInstance();
		instance.PreviewMode = _previewMode;
		instance.ShowInstance(_interactiveTask, _task);
	}

	/// <summary>
	/// Passes no task and forces preview mode, so completion actions never write progress; Callback
	/// runs on a completion action or on back press.
	/// </summary>
	public static void ShowStandalone(InteractiveVideoMetaData _interactiveTask, Action _callback)
	{
		var instance = CreateInstance();
		instance.PreviewMode = true;
		instance.Callback = _callback;
		instance.ShowInstance(_interactiveTask, null, true);
	}

	#endregion

	protected override void Close() {
		// Requires ShowInstance to have run first, because actionSequence is only created there.
		analyticsData.endAction = actionSequence.ToString();
		InteractiveVideoAnalytics.TrackVideoPlayed(task, currentVideoData, analyticsData);

		Disposable.SafeDispose(ref subscription);
		Disposable.SafeDispose(ref playtimeConsumerHandle);
		base.Close();
	}

	public override void OnBackPressed() {
		if (standaloneMode && Callback != null) {
			Callback();
		}

		base.OnBackPressed();
	}

	#region Private methods

	public UIVideoPlayer UIVideoPlayer { get { return uiVideoPlayer; } }

	private void ShowInstance(InteractiveVideoMetaData _interactiveTask, Task _task, bool _standaloneMode = false)
	{
		// The player is created once and reused across shows, so its seek listener is added only
		// once.
		if (uiVideoPlayer == null)
		{
			uiVideoPlayer = Content.InstantiateAndPrepare(UIVideoPlayerPrefab);
			uiVideoPlayer.OnSeekUpdate.AddListener(UpdateSeekPosition);
		}

		// Voice evaluation stays paused until an event becomes active.
		Wel.PauseEvaluation = true;

		standaloneMode = _standaloneMode;
		task = _task;

		actionSequence = new StringBuilder();
		songHelper = new SongHelper();

		Open();
		SetupVideoTask(_interactiveTask);
		// Zeroes the shared transposition values so that a new show starts untransposed.
		ResetTransposingData();

		Disposable.SafeDispose(ref playtimeConsumerHandle);
		playtimeConsumerHandle = playtimeConsumer.StartConsumingPlaytime();

		// Each exit from main gameplay runs OnExitMGPM, which may load a reaction scene.
		subscription = MainGameplayController.MainGameplayExited.Subscribe(_ => OnExitMGPM());
	}

	private void SetupVideoTask(InteractiveVideoMetaData _interactiveTask)
	{
		interactiveTask = _interactiveTask;
		// InitialVideo is expected to be a key in VideoData.
		SceneData initialVideo = interactiveTask.VideoData[interactiveTask.InitialVideo];
		SetupVideoData(initialVideo);
	}

	public void SetupVideoData(SceneData _videoData, TimeSpan? _initialTimeSpan = null)
	{
		if (UIVideoPlayer == null)
			return;
		// Events are replaced even when the scene has no file, so a scene can swap in new events
		// over the current stream.
		events = InteractiveVideoEventActionConverter.Convert(_videoData.Events).ToArray();
		if (_videoData.VideoFilename != null)
		{
			UIVideoPlayer.StreamURL = GetURLForVideo(_videoData);
			// For example, a 1920 by 1080 scene gives about 1.78.
			UIVideoPlayer.AspectRatio = (float)_videoData.VideoWidth / (float)_videoData.VideoHeight;
			// Only a positive start time seeks; null or zero leaves the player's position as it
			// is.
			if (_initialTimeSpan != null && _initialTimeSpan > TimeSpan.Zero)
			{
				UIVideoPlayer.CurrentPlaybackTime = _initialTimeSpan.Value;
			}
		}
		currentVideoData = _videoData;
		analyticsData.videoLength = UIVideoPlayer.VideoDuration.ToSeconds();
	}

	public void SetupVisibleOptions(List<EventActionButtonData> _buttons)
	{
		if (OptionButtonsParent == null)
			return;

		// Old buttons are destroyed first, so a null or empty list just clears the options.
		DiscardVisibleOptions();

		if (_buttons == null || _buttons.Count == 0)
			return;

		//create all the buttons
		for (int i = 0; i < _buttons.Count; ++i) {
			Button buttonPrefab = _buttons[i].IsFilledButton ? OptionFilledButtonPrefab : OptionOutlineButtonPrefab;
			var btn = OptionButtonsParent.InstantiateAndPrepare(buttonPrefab);
			btn.GetComponentInChildren<Text>().text = _buttons[i].ButtonTitle;
			// Copied into a per-iteration local so that each listener keeps its own action string.
			string action = _buttons[i].ButtonAction;
			btn.onClick.AddListener(() => ProcessAction(action));
		}
	}

	private void SetupWidgetArea(float _width)
	{
		WidgetArea.gameObject.SetActive(true);
		// For example, a 1000-wide page and a _width of 0.4 pull the area's right edge in by 400,
		// and a _width of 0 restores it.
		var areaWidth = PageWidth * _width;
		// resizes the area, without touching the rects
		WidgetArea.offsetMax = new Vector2(-areaWidth, WidgetArea.offsetMax.y);
	}

	public void SetupVocalRangeCalibrator(float _width)
	{
		SetupWidgetArea(_width);
		
		var pitchMinigame = WidgetArea.InstantiateAndPrepare(pitchMinigamePrefab);

		if (pitchMinigame)
			pitchMinigame.Initialize(Wel);
	}

	public void DisableWidgetArea()
	{
		// Shrinks and hides the area, destroys only its first child widget, then resumes playback.
		SetupWidgetArea(0);
		WidgetArea.gameObject.SetActive(false);
		if (WidgetArea.transform.childCount > 0)
			Destroy(WidgetArea.transform.GetChild(0).gameObject);
		uiVideoPlayer.OnPlayButtonPressed();
	}

	public void SetupChaseVoiceNote(TrainingPianoRollRangeComputer _voiceRangeData, float _width)
	{
		SetupWidgetArea(_width);

		var chaseTheNoteMiniGame = WidgetArea.InstantiateAndPrepare(ChaseNoteMinigame);
		if (chaseTheNoteMiniGame)
			chaseTheNoteMiniGame.Initialize(_voiceRangeData, Wel);
	}

	/// <summary>
	/// Call this and CancelLoop only while an event is active, because both dereference activeEvent
	/// without a null check.
	/// </summary>
	public void CancelEvent()
	{
		activeEvent.CancelEvent(this);
	}

	public void CancelLoop()
	{
		activeEvent.HasLoop = false;
	}

	public void ProcessAction(string _action)
	{
		// Every action is recorded before dispatch, including ones that match no branch and are
		// otherwise ignored. TrainingPlan and Continue must match exactly, while the other actions
		// are prefixes followed by a payload.
		actionSequence.Append(_action);
		//play a video
		if (_action.StartsWith(VideoActionPrefix, StringComparison.Ordinal))
		{
			ProcessVideoAction(_action);
		}
		//skip to time
		else if (_action.StartsWith(GotoActionPrefix, StringComparison.Ordinal))
		{
			ProcessGotoAction(_action);
		}
		//completion action
		else if (_action.StartsWith(CompletionActionPrefix, StringComparison.Ordinal))
		{
			ProcessCompletionAction(_action);
		}
		//TrainingPlan Action
		else if (_action.Equals(TrainingPlanAction))
		{
			ProcessTrainingPlanAction();
		}
		//continue playback video Action
		else if (_action.Equals(ContinueAction))
		{
			ProcessContinueAction();
		}
		//transposed song - special mode
		else if (_action.StartsWith(SongActionPrefix, StringComparison.Ordinal))
		{
			ProcessSongAction(_action);
		}
	}

	public void SetupPerformanceData(float overallPerformance)
	{
		performanceData = new UnityEventPerformanceData()
		{
			OverallPerformance = overallPerformance
		};
	}

	// Handler for initial/final notes in the calibrator
	public void UpdateMaxMinRange(int minMidi, int maxMidi)
	{
		// The first call takes the bounds as given, and later calls only widen them: for example,
		// 48–72 followed by 45–70 gives 45–72.
		MinMidiValue = initialRangeSetupComplete ? Mathf.Min(MinMidiValue, minMidi) : minMidi;
		MaxMidiValue = initialRangeSetupComplete ? Mathf.Max(MaxMidiValue, maxMidi) : maxMidi;
		initialRangeSetupComplete = true;
	}

	public void PlaySong(string songId, int partId)
	{
		// Store the position to resume the video after postprocessing step is completed
		videoResumePosition = UIVideoPlayer.CurrentPlaybackTime;
		// ResumeVideo removes itself, so this listener fires once per PlaySong.
		uiVideoPlayer.OnPrepareCompleted.AddListener(ResumeVideo);
		analyticsData.songSelectedAction = songId;
		songHelper.StartPlaying(songId, partId);
	}

	#endregion

	#region Unity


	private void OnDisable()
	{
	}

	private void ResetTransposingData()
	{
		VoiceEvaluator.PitchCurveTranspositionSemitones = 0;
		VoiceEvaluator.ExerciseTranspositionSemitones = 0;
	}

	private string GetURLForVideo(SceneData _videoData)
	{
		var videoFile = _videoData.VideoFilename;
		var url = InteractiveVideosURL + videoFile;
		return url;
	}

	#endregion



	#region Private methods
	private void DiscardVisibleOptions()
	{
		//loop backwards to remove all siblings that start at index 1
		for (int i=OptionButtonsParent.childCount-1; i >= 0; --i)
			Destroy(((RectTransform)OptionButtonsParent.GetChild(i)).gameObject);
	}


	#region Video Events handling

	private void UpdateEvents(TimeSpan _currentPlaybackTime)
	{
		// Don't update events if the video is stopped - due to an event or because it ended.
		if (!uiVideoPlayer.IsPlaying)
			return;

		// The local shadows the field: it is compared with the current active event and then
		// becomes it through SetActiveEvent.
		var activeEvent = ActiveEventForPlaybackTime(_currentPlaybackTime);
		if (activeEvent != this.activeEvent)
		{
			// On a change, the old event is cleared, which pauses evaluation, before the new one
			// executes.
			ClearActiveEvent();
			SetActiveEvent(activeEvent);
		}
		if (activeEvent != null)
			activeEvent.Update(_currentPlaybackTime, this);
	}

	private void UpdateSeekPosition()
	{
		if (activeEvent != null) {
			activeEvent.UpdateSeekPosition(uiVideoPlayer.CurrentPlaybackTime);
		}
	}

	private IInteractiveEvent ActiveEventForPlaybackTime(TimeSpan _currentPlaybackTime)
	{
		if (events == null || events.Length == 0)
			return null;

		for (var i =0; i < events.Length; ++i)
		{
			var timeRange = events[i].ActiveTimeRange;
			// The bounds are exclusive, so no event is active exactly at Start or End; when ranges
			// overlap, the first event in array order wins.
			if (_currentPlaybackTime > timeRange.Start && _currentPlaybackTime < timeRange.End)
				return events[i];
		}

		return null;
	}

	private void ClearActiveEvent()
	{
		if (activeEvent == null)
			return;

		Wel.PauseEvaluation = true;
		activeEvent.ClearEvent(this);
		activeEvent = null;
	}

	private void SetActiveEvent(IInteractiveEvent _event)
	{
		activeEvent = _event;

		if (activeEvent == null)
			return;

		Wel.PauseEvaluation = false;
		
		activeEvent.ExecuteEvent(this);
		activeEvent.UpdateSeekPosition(uiVideoPlayer.CurrentPlaybackTime);
	}

	#endregion

	//play the next video when video ends from playback completion
	private void UIVideoPlayerOnPlaybackEnd()
	{
		// With no end action, nothing follows the video's end.
		if (currentVideoData == null || string.IsNullOrEmpty(currentVideoData.OnEndVideoAction))
			return;

		// The end action goes through ProcessAction, so it can be any action kind and is recorded
		// like a button press.
		ProcessAction(currentVideoData.OnEndVideoAction);
	}

	private void ProcessVideoAction(string _action)
	{
		var match = videoActionRegex.Match(_action);
		if (match == null || !match.Success || match.Groups.Count < 2)
			return;

		string videoName = match.Groups[1].Value;
		
		TimeSpan startTime = TimeSpan.Zero;
		if (match.Groups.Count >= 3) {
			// If parsing fails, TryParse sets startTime to zero, so SetupVideoData does not seek.
			TimeSpan.TryParse(match.Groups[2].Value, out startTime);
		}

		SceneData videoData;
		// An unknown scene name is ignored and the current scene stays loaded.
		if (interactiveTask.VideoData.TryGetValue(videoName, out videoData)) {
			SetupVideoData(videoData, startTime);
		}
	}

	private void ProcessGotoAction(string _action)
	{
		TimeSpan time;
		if (TimeSpan.TryParse(_action.Substring(GotoActionPrefix.Length), out time))
		{
			// For example, [goto]:00:00:45 on a 30-second video clamps to 30 seconds; an
			// unparsable time does nothing.
			time = TimeSpan.FromSeconds(Mathf.Clamp(time.ToSeconds(), 0, UIVideoPlayer.VideoDuration.ToSeconds()));
			UIVideoPlayer.CurrentPlaybackTime = time;
			if (!UIVideoPlayer.IsPlaying)
				UIVideoPlayer.OnPlayButtonPressed();
		}
	}

	private void ProcessCompletionAction(string _action)
	{
		var completionString = _action.Substring(CompletionActionPrefix.Length);
		float completion = 0.0f;
		// Parsed with the invariant culture, so a dot is the decimal separator: 0.75 sets 75%, and
		// 1.5 clamps to 1. Preview mode or a missing task skips the write.
		if (!PreviewMode && float.TryParse(completionString, NumberStyles.Float, CultureInfo.InvariantCulture, out completion) && task != null) {
			task.SetCompletion(Mathf.Clamp01(completion));
		}

		if (MenuPage<GuidedMissionMenuPage>.Visible.Value)
			MenuPage<GuidedMissionMenuPage>.Instance.TaskRecentlyCompleted = true;
		// The page closes and Callback runs even when no completion was written.
		Close();
		if (Callback != null) {
			Callback();
		}
	}
	
	private void ProcessTrainingPlanAction()
	{
		// In preview mode the page just closes without showing the plan.
		if (PreviewMode) {
			Close();	
			return;
		}
			
		// Builds a fixed plan model of overview text and skill values for the plan page to show.
		var dummyData = new UITrainingPlanModel()
		{
			TrainingPlanOverview = "For the next months:" +
			"\n1. Learn to warm up before any lesson" +
			"\n2. Increase your vocal range" +
			"\n3. Work in your singing confidence" +
			"\n4. Focus on controling your voice dynamics",
			UserSkills = new List<SkillModel>()
			{
				new SkillModel()
				{
					SkillName = "Confidence",
					NormalizedValue = 0.6f
				},
				new SkillModel()
				{
					SkillName = "Sound production",
					NormalizedValue = 0.4f
				},
				new SkillModel()
				{
					SkillName = "Cognition and memory",
					NormalizedValue = 0.4f
				},
				new SkillModel()
				{
					SkillName = "Pitch accuracy",
					NormalizedValue = 0.3f
				},
				new SkillModel()
				{
					SkillName = "Rythm",
					NormalizedValue = 0.9f
				},
				new SkillModel()
				{
					SkillName = "Expression",
					NormalizedValue = 0.1f
				},
				new SkillModel()
				{
					SkillName = "Harmonics",
					NormalizedValue = 0.4f
				},
				new SkillModel()
				{
					SkillName = "Public performance",
					NormalizedValue = 0.5f
				}
			}
		};
		// Setting completion, raising the guided-mission flag and closing happen only when the
		// plan page calls back.
		TrainingPlanMenuPage.Show(dummyData, () => {
			if (task != null)
			{
				task.SetCompletion(1.0f);
			}
			if (MenuPage<GuidedMissionMenuPage>.Visible.Value)
				MenuPage<GuidedMissionMenuPage>.Instance.TaskRecentlyCompleted = true;
			Close();
		});
	}

	private void ProcessContinueAction()
	{
		uiVideoPlayer.OnPlayButtonPressed();
	}

	private void ProcessSongAction(string _action)
	{
		// For example, [song]:abc:2:p1,p2:e1:c1 gives song abc, part 2, positive scenes p1 and p2,
		// encouraging e1 and caution c1.
		var songInfo = _action.Substring(SongActionPrefix.Length).Split(':');
		if (songInfo.Length == 0) {
			Debug.LogError("No SongId found");
			return;
		}
		string songId = songInfo[0];
		int partId = 0; // preselect the first part as default
		if (songInfo.Length >= 2) {
			// An unparsable part makes TryParse set partId to 0.
			int.TryParse(songInfo[1], out partId);
		}

		if (songInfo.Length >= 5) {
			reactionData = new UnityEventReactionData()
			{
				PositiveVideoNames =  songInfo[2],
				EncouragingVideoNames = songInfo[3],
				CautionVideoNames = songInfo[4]
			};
		} else {
			// With fewer than five fields, any earlier reaction lists are dropped, so no reaction
			// scene follows this song.
			reactionData = null;
		}
		PlaySong(songId, partId);
	}

	private void OnExitMGPM() {
		// performanceData is refreshed from the latest star ratio on every exit.
		SetupPerformanceData(ScoringHandler.Instance.GetLatestStarRatio());
		if (reactionData != null && performanceData != null) {
			UnityEventReactionData reaction = reactionData.Value;
			UnityEventPerformanceData performance = performanceData.Value;
			string[] videoNames;
			// Above 0.5 picks the positive list and above 0.25 the encouraging list (for example,
			// 0.3); anything else, including exactly 0.25, picks the caution list.
			if (performance.OverallPerformance > 0.5f) {
				videoNames = reaction.PositiveVideoNames.Split(',');
			} else if (performance.OverallPerformance > 0.25f) {
				videoNames = reaction.EncouragingVideoNames.Split(',');
			} else {
				videoNames = reaction.CautionVideoNames.Split(',');
			}

			if (videoNames.Length > 0) {
				// The int overload excludes the upper bound, so each listed name has an equal
				// chance.
				string videoName = videoNames[UnityEngine.Random.Range(0, videoNames.Length)];
				SceneData videoData;
				if (interactiveTask.VideoData.TryGetValue(videoName, out videoData)) {
					// No start time is passed, so the reaction scene loads without seeking; an
					// unknown name is ignored.
					SetupVideoData(videoData);
				}
			}
		}
	}

	private void ResumeVideo() {
		// Removes itself first so that later prepares do not seek back again.
		uiVideoPlayer.OnPrepareCompleted.RemoveListener(ResumeVideo);
		uiVideoPlayer.CurrentPlaybackTime = videoResumePosition;
	}
	#endregion

}

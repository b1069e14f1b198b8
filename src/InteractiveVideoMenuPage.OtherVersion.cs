/*
 * Drives an interactive video lesson page. It streams a chain of videos, fires timed events as
 * playback crosses their ranges, and reacts to action strings coming from option buttons, video
 * ends, song rows and events. Show or ShowStandalone creates the page instance, and ShowInstance
 * opens it on the task's initial video. Every frame, Update asks UpdateEvents which event's time
 * range holds the playback position, then switches, executes and updates that event. ProcessAction
 * parses prefixed commands that switch video, seek, post completion, open a training plan, resume
 * playback or start a song. When song gameplay ends, the latest star ratio picks a reaction video.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;

public class InteractiveVideoMenuPage : AnimatedMenuPage<InteractiveVideoMenuPage>
{
    public WelEvaluator Wel;

    private const string InteractiveVideosURL = "https://cdn.example/InteractiveVideos/";
    private const string VideoActionPrefix = "[video]:";
    /// <summary>
    /// Group 1 takes the video name up to a '|' or line break, and group 2 takes an optional start
    /// time in seconds: "[video]:Intro|12.5" gives "Intro" and "12.5".
    /// </summary>
    private const string VideoActionRegexPattern = "\\[video\\]:([^|\\r\\n]*)\\|?([0-9]*\\.?[0-9]*)";
    private const string GotoActionPrefix = "[goto]:";
    private const string CompletionActionPrefix = "[completion]:";
    private const string TrainingPlanAction = "[trainingplan]";
    private const string ContinueAction = "[continue]";
    private const string SongActionPrefix = "[song]:";
    private const string WideVideoFileSuffix = "_W";
    private const string CloseupVideoFileSuffix = "_C";

    [Header("Pitch Config")]
    public int MinMidiValue = 29;
    public int MaxMidiValue = 103;

    [Header("Components")]
    public RectTransform OptionButtonsParent;
    public CanvasGroup OptionButtonsCanvasGroup;
    public RectTransform MinigameArea;

    [Header("Prefabs")]
    public UIVideoPlayer UIVideoPlayerPrefab;
    public Button OptionFilledButtonPrefab;
    public Button OptionOutlineButtonPrefab;
    public VoicePitchRangeMinigame pitchMinigamePrefab;
    public InteractiveVideoPitchDrawer PitchDrawerPrefab;
    public ChaseTheNoteMinigame ChaseNoteMinigame;
    public InteractiveVideoSongPooledListView SongPooledListViewPrefab;
    public InteractiveVideoSpectrogram SpectrogramPrefab;

    /// <summary>
    /// When true, completion values are never posted to the task, and the training plan action just
    /// closes the page.
    /// </summary>
    public bool PreviewMode { get; set; }
    /// <summary>
    /// Invoked after a completion action and, in standalone mode, on back press.
    /// </summary>
    public Action Callback { get; set; }

    public UIVideoPlayer UIVideoPlayer
    {
        get { return uiVideoPlayer; }
    }

    private UIVideoPlayer uiVideoPlayer;
    /// <summary>
    /// Recording handle requested at injection and released only in OnDestroy, so the microphone
    /// stays requested for the page's whole lifetime.
    /// </summary>
    private IDisposable recordingHandle;
    private PlaytimeConsumer playtimeConsumer;
    /// <summary>
    /// Current playtime consumption; it is replaced on each show and disposed on close and destroy.
    /// </summary>
    private IDisposable playtimeConsumerHandle;
    private InteractiveTaskObject interactiveTask;
    /// <summary>
    /// Timed events of the current video, with nulls removed; it is replaced whenever
    /// SetupVideoData runs.
    /// </summary>
    private InteractiveVideoEvent[] events;
    private InteractiveVideoEvent activeEvent;
    private VideoData currentVideoData;
    private CustomTask task;
    private SongHelper songHelper;
    /// <summary>
    /// Playback position saved by PlaySong and restored by ResumeVideo.
    /// </summary>
    private TimeSpan videoResumePosition;
    /// <summary>
    /// Set only when a song action carries all three reaction lists; a null value means no reaction
    /// video follows the song.
    /// </summary>
    private ReactionData? reactionData;
    private PerformanceData? performanceData;
    /// <summary>
    /// False until the first UpdateMaxMinRange call, which lets that call overwrite the inspector
    /// defaults instead of merging with them.
    /// </summary>
    private bool initialRangeSetupComplete;
    private bool standaloneMode;
    private readonly Regex videoActionRegex = new Regex(VideoActionRegexPattern);

    [Inject]
    public void Initialize(MicSignalFeeder micSignalFeeder, WelEvaluator wel, PlaytimeConsumer playtimeConsumer)
    {
        this.recordingHandle = micSignalFeeder.RequestRecording();
        this.Wel = wel;
        this.playtimeConsumer = playtimeConsumer;
    }

    public static void Show(InteractiveTaskObject interactiveTask, CustomTask task, WelEvaluator Wel, bool previewMode = false)
    {
        // Binds the given evaluator as a singleton in the container used to create the page
        // instance.
        CreateInstance(c => c.BindInstance(Wel).AsSingle());
        Instance.PreviewMode = previewMode;
        Instance.ShowInstance(interactiveTask, task);
    }

    public static void ShowStandalone(InteractiveTaskObject interactiveTask, WelEvaluator Wel, Action callback)
    {
        CreateInstance(c => c.BindInstance(Wel).AsSingle());
        // Standalone use always runs in preview mode, so it never posts task completion.
        Instance.PreviewMode = true;
        Instance.Callback = callback;
        Instance.ShowInstance(interactiveTask, null, true);
    }

    protected override void Close()
    {
        MainGameplayController.OnExitMainGameplay -= OnExitMGPM;
        Disposable.SafeDispose(ref this.playtimeConsumerHandle);
        base.Close();
    }

    public override void OnBackPressed()
    {
        // Only standalone mode reports a back press through the callback; a normal show just
        // closes.
        if (standaloneMode && Callback != null)
        {
            Callback();
        }
        base.OnBackPressed();
    }

    private void ShowInstance(InteractiveTaskObject interactiveTask, CustomTask task, bool standaloneMode = false)
    {
        // The video player is created once and reused on later shows.
        if (uiVideoPlayer == null)
        {
            uiVideoPlayer = UGUIUtils.InstantiateUGUI(Content.GetComponent<RectTransform>(), UIVideoPlayerPrefab, false);
        }

        this.standaloneMode = standaloneMode;
        this.task = task;
        // A fresh song helper is used for each show.
        this.songHelper = new SongHelper();

        // The page is opened before the first video is set up.
        Open();
        SetupVideoTask(interactiveTask);
        ResetTransposingData();
        // Any earlier playtime handle is disposed first, so playtime is never consumed twice.
        Disposable.SafeDispose(ref this.playtimeConsumerHandle);
        playtimeConsumerHandle = playtimeConsumer.StartConsumingPlaytime();
        // Close removes this subscription again.
        MainGameplayController.OnExitMainGameplay += OnExitMGPM;
    }

    private void SetupVideoTask(InteractiveTaskObject interactiveTask)
    {
        this.interactiveTask = interactiveTask;
        // The task's InitialVideo key must exist in its VideoData dictionary, because the indexer
        // is used here without a check.
        var initialVideo = this.interactiveTask.VideoData[this.interactiveTask.InitialVideo];
        SetupVideoData(initialVideo);
    }

    public void SetupVideoData(VideoData data, float startTime = 0f)
    {
        // Before ShowInstance has created the player, this call does nothing.
        if (this.UIVideoPlayer == null)
        {
            return;
        }

        events = data.Events.WhereNotNullI().ToArray();

        // With no filename, only the event list changes, and the current stream keeps playing.
        if (data.VideoFilename != null)
        {
            this.UIVideoPlayer.StreamURL = GetURLForVideo(data);
            // The width is cast to float before dividing, so 1920 by 1080 gives about 1.78 rather
            // than 1.
            this.UIVideoPlayer.AspectRatio = (float)data.VideoWidth / data.VideoHeight;
            this.UIVideoPlayer.OnPlayButtonPressed();

            // The seek is applied after play is pressed; a start time of 0 leaves playback at the
            // stream's beginning.
            if (startTime > 0f)
            {
                this.UIVideoPlayer.CurrentPlaybackTime = TimeSpan.FromSeconds(startTime);
            }
        }

        // The flag is flipped after the URL has been built, so successive videos alternate between
        // wide and closeup sources where both exist.
        TryUseWideVideo = !TryUseWideVideo; // switch to other video mode
        currentVideoData = data;
    }

    public void SetupVisibleOptions(List<ButtonInfo> visibleOptions)
    {
        if (OptionButtonsParent == null)
        {
            return;
        }

        // Old buttons are always removed first, so a null or empty list simply clears the options.
        DiscardVisibleOptions();

        if (visibleOptions == null || visibleOptions.Count == 0)
        {
            return;
        }

        for (int i = 0; i < visibleOptions.Count; i++)
        {
            var prefab = visibleOptions[i].IsFilledButton ? OptionFilledButtonPrefab : OptionOutlineButtonPrefab;
            var optionButton = UGUIUtils.InstantiateUGUI(OptionButtonsParent, prefab, false);
            optionButton.GetComponentInChildren<Text>().text = visibleOptions[i].ButtonTitle;
            // Each closure captures its own copy of the action string.
            var action = visibleOptions[i].ButtonAction;
            optionButton.onClick.AddListener(() => ProcessAction(action));
        }
    }

    public void SetupMiniGame()
    {
        // Each minigame is placed inside MinigameArea, which DisableMinigameArea hides and empties
        // again.
        MinigameArea.gameObject.SetActive(true);

        var miniGame = UGUIUtils.InstantiateUGUI(MinigameArea, pitchMinigamePrefab, false);

        if (miniGame)
        {
            miniGame.Initialize(Wel);
        }
    }

    public void DisableMinigameArea()
    {
        MinigameArea.gameObject.SetActive(false);

        // Only the first child is destroyed, which matches the single minigame instantiated per
        // setup call.
        if (MinigameArea.transform.childCount > 0)
        {
            Destroy(MinigameArea.transform.GetChild(0).gameObject);
        }

        // Playback is resumed once the minigame is removed.
        this.UIVideoPlayer.OnPlayButtonPressed();
    }

    public void SetupChaseVoiceNote(VoiceNoteEvaluation voiceNote)
    {
        MinigameArea.gameObject.SetActive(true);

        var game = UGUIUtils.InstantiateUGUI(MinigameArea, ChaseNoteMinigame, false);

        if (game)
        {
            game.Initialize(voiceNote, Wel);
        }
    }

    /// <summary>
    /// Call only while an event is active, since activeEvent is used without a null check.
    /// </summary>
    public void CancelEvent()
    {
        this.activeEvent.CancelEvent(this);
    }

    public void CancelLoop()
    {
        this.activeEvent.HasLoop = false;
    }

    public void ProcessAction(string action)
    {
        // Prefixes are compared ordinally in this order, and training plan and continue must match
        // exactly; any unrecognised string is ignored.
        if (action.StartsWith(VideoActionPrefix, StringComparison.Ordinal))
        {
            ProcessVideoAction(action);
        }
        else if (action.StartsWith(GotoActionPrefix, StringComparison.Ordinal))
        {
            ProcessGotoAction(action);
        }
        else if (action.StartsWith(CompletionActionPrefix, StringComparison.Ordinal))
        {
            ProcessCompletionAction(action);
        }
        else if (action.Equals(TrainingPlanAction))
        {
            ProcessTrainingPlanAction();
        }
        else if (action.Equals(ContinueAction))
        {
            ProcessContinueAction();
        }
        else if (action.StartsWith(SongActionPrefix, StringComparison.Ordinal))
        {
            ProcessSongAction(action);
        }
    }

    public void SetupPerformanceData(float overallPerformance)
    {
        this.performanceData = new PerformanceData
        {
            OverallPerformance = overallPerformance
        };
    }

    public void UpdateMaxMinRange(int min, int max)
    {
        // On the first call the given values are taken as they are; afterwards the range only
        // grows. For example, (40,60) followed by (45,70) yields 40..70.
        this.MinMidiValue = this.initialRangeSetupComplete ? Mathf.Min(this.MinMidiValue, min) : min;
        this.MaxMidiValue = this.initialRangeSetupComplete ? Mathf.Max(this.MaxMidiValue, max) : max;
        this.initialRangeSetupComplete = true;
    }

    public void PlaySong(string songId, int part)
    {
        // The position is saved before the song starts, so ResumeVideo can return the video there.
        this.videoResumePosition = this.UIVideoPlayer.CurrentPlaybackTime;
        // The listener is one-shot: ResumeVideo removes it at the next prepare completion.
        uiVideoPlayer.OnPrepareCompleted.AddListener(ResumeVideo);

        songHelper.PlaySong(songId, part);
    }

    protected void Start()
    {
        this.UIVideoPlayer.OnPlaybackEnd.AddListener(UIVideoPlayerOnPlaybackEnd);
    }

    protected override void OnDestroy()
    {
        Disposable.SafeDispose(ref this.recordingHandle);
        this.UIVideoPlayer.OnPlaybackEnd.RemoveListener(UIVideoPlayerOnPlaybackEnd);
        Disposable.SafeDispose(ref this.playtimeConsumerHandle);
        base.OnDestroy();
    }

    protected override void Update()
    {
        base.Update();
        // Events are re-evaluated against the current playback time on every frame.
        UpdateEvents(this.UIVideoPlayer.CurrentPlaybackTime);
    }

    private void ResetTransposingData()
    {
        // Both static transpositions are zeroed on each show, so an earlier session's shift does
        // not carry over.
        VoiceEvaluator.PitchCurveTranspositionSemitones = 0;
        VoiceEvaluator.ExerciseTranspositionSemitones = 0;
    }

    private string GetURLForVideo(VideoData videoData)
    {
        var filename = videoData.VideoFilename;
        // A "{0}" in the filename marks the spot for the source suffix. For example,
        // "lesson{0}.mp4" becomes "lesson_W.mp4" or "lesson_C.mp4", and becomes "lesson.mp4" if
        // neither flag is set.
        if (filename.Contains("{0}"))
        {
            // we need to fill in the video source for wide/closeup video
            string videoSourceStr = string.Empty;
            // Wide is used only when the static toggle is on and the video has a wide source;
            // otherwise closeup is used if available.
            if (TryUseWideVideo && (videoData.VideoOptions & LessonVideoFlags.HasWideVideo) != 0)
            {
                videoSourceStr = WideVideoFileSuffix;
            }
            else if ((videoData.VideoOptions & LessonVideoFlags.HasCloseupVideo) != 0)
            {
                videoSourceStr = CloseupVideoFileSuffix;
            }
            filename = String.Format(filename, videoSourceStr);
        }

        return InteractiveVideosURL + filename;
    }

    private void DiscardVisibleOptions()
    {
        // Children are destroyed from the last one to the first.
        for (int i = this.OptionButtonsParent.childCount - 1; i >= 0; i--)
        {
            Destroy(this.OptionButtonsParent.GetChild(i).gameObject);
        }
    }

    private void UpdateEvents(TimeSpan playbackTime)
    {
        // While playback is paused, no event is entered, left or updated.
        if (!this.UIVideoPlayer.IsPlaying)
        {
            return;
        }

        var currentEvent = ActiveEventForPlaybackTime(playbackTime);

        // On a change, the old event is cleared before the new one executes, so at most one event
        // is active at any time.
        if (this.activeEvent != currentEvent)
        {
            ClearActiveEvent();
            SetActiveEvent(currentEvent);
        }

        if (currentEvent != null)
        {
            currentEvent.Update(playbackTime, this);
        }
    }

    private InteractiveVideoEvent ActiveEventForPlaybackTime(TimeSpan playbackTime)
    {
        if (this.events == null || this.events.Length == 0)
        {
            return null;
        }

        for (int i = 0; i < this.events.Length; i++)
        {
            var range = this.events[i].ActiveTimeRange;
            // Both bounds are exclusive, so no event is active at exactly its start or end; when
            // ranges overlap, the earliest event in the array wins.
            if (playbackTime > range.Start && playbackTime < range.End)
            {
                return this.events[i];
            }
        }

        return null;
    }

    private void ClearActiveEvent()
    {
        if (this.activeEvent == null)
        {
            return;
        }

        // The event is told to clean up before the reference is dropped.
        this.activeEvent.ClearEvent(this);
        this.activeEvent = null;
    }

    private void SetActiveEvent(InteractiveVideoEvent newEvent)
    {
        this.activeEvent = newEvent;

        if (newEvent == null)
        {
            return;
        }

        // A null event just records that no event is active.
        newEvent.ExecuteEvent(this);
    }

    private void UIVideoPlayerOnPlaybackEnd()
    {
        // A video with no end action simply stops at its end.
        if (currentVideoData == null || string.IsNullOrEmpty(currentVideoData.OnEndVideoAction))
        {
            return;
        }

        ProcessAction(currentVideoData.OnEndVideoAction);
    }

    private void ProcessVideoAction(string action)
    {
        Match match = videoActionRegex.Match(action);
        if (match == null || !match.Success || match.Groups.Count < 2)
        {
            return;
        }

        var videoName = match.Groups[1].Value;
        var startTime = 0f;

        // If group 2 is empty, TryParse fails and sets startTime to 0, so "[video]:Intro" starts
        // from the beginning.
        if (match.Groups.Count >= 3)
        {
            float.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out startTime);
        }

        VideoData data;
        // An unknown video name leaves the current video playing.
        if (interactiveTask.VideoData.TryGetValue(videoName, out data))
        {
            SetupVideoData(data, startTime);
        }
    }

    private void ProcessGotoAction(string action)
    {
        float seconds = 0f;

        // Parsed with the current culture's number format. The value is clamped to the video
        // length, so "[goto]:500" on a 120-second video seeks to 120.
        if (float.TryParse(action.Substring(GotoActionPrefix.Length), out seconds))
        {
            seconds = Mathf.Clamp(seconds, 0f, this.UIVideoPlayer.VideoDuration.ToSeconds());
            this.UIVideoPlayer.CurrentPlaybackTime = TimeSpan.FromSeconds(seconds);
        }
    }

    private void ProcessCompletionAction(string action)
    {
        string completionString = action.Substring(CompletionActionPrefix.Length);
        float completionValue;
        // Completion is posted only outside preview mode, for a parseable value and an existing
        // task. The value is clamped to 0..1, so 1.4 posts 1.
        if (!PreviewMode && float.TryParse(completionString, NumberStyles.Float, CultureInfo.InvariantCulture, out completionValue) && this.task != null)
        {
            this.task.SetCompletion(Mathf.Clamp01(completionValue), postImmediately: true, waitForAnimationsToFinish: true);
        }

        // Resume guided missions page
        if (MenuPage<GuidedMissionMenuPage>.Visible.Value)
        {
            MenuPage<GuidedMissionMenuPage>.Instance.TaskRecentlyCompleted = true;
        }

        // The page closes and the callback runs even when nothing was posted.
        Close();

        if (Callback != null)
        {
            Callback();
        }
    }

    private void ProcessTrainingPlanAction()
    {
        // In preview mode the page closes without showing a training plan.
        if (PreviewMode)
        {
            Close();
            return;
        }

        var testData = new TrainingPlanData
        {
            TrainingPlanOverview = "For the next months:\n1. Learn to warm up before any lesson\n2. Increase your vocal range\n3. Work in your singing confidence\n4. Focus on controling your voice dynamics",
            UserSkills = new List<SkillInfo>
            {
                new SkillInfo{ SkillName = "Confidence", NormalizedValue = 0.6f},
                new SkillInfo{ SkillName = "Sound production", NormalizedValue = 0.4f},
                new SkillInfo{ SkillName = "Cognition and memory", NormalizedValue = 0.4f},
                new SkillInfo{ SkillName = "Pitch accuracy", NormalizedValue = 0.3f},
                new SkillInfo{ SkillName = "Rythm", NormalizedValue = 0.9f},
                new SkillInfo{ SkillName = "Expression", NormalizedValue = 0.1f},
                new SkillInfo{ SkillName = "Harmonics", NormalizedValue = 0.4f},
                new SkillInfo{ SkillName = "Public performance", NormalizedValue = 0.5f}
            }
        };

        // The task is completed fully and the page closes only when the training plan page calls
        // back.
        TrainingPlanMenuPage.Show(testData, () =>
        {
            if (this.task != null)
            {
                this.task.SetCompletion(1f, postImmediately: true, waitForAnimationsToFinish: true);
            }

            // Resume guided missions page
            if (MenuPage<GuidedMissionMenuPage>.Visible.Value)
            {
                MenuPage<GuidedMissionMenuPage>.Instance.TaskRecentlyCompleted = true;
            }

            Close();
        });
    }

    private void ProcessContinueAction()
    {
        this.uiVideoPlayer.OnPlayButtonPressed();
    }

    /// <summary>
    /// Static, so the wide/closeup alternation is shared across page instances and starts on wide.
    /// </summary>
    private static bool TryUseWideVideo = true;

    private void ProcessSongAction(string action)
    {
        // Expected form is "[song]:id:part:positive:encouraging:caution". For example,
        // "[song]:abc:2" gives song "abc", part 2 and no reaction videos.
        var options = action.Substring(SongActionPrefix.Length).Split(':');
        if (options.Length == 0)
        {
            Debug.LogError("No SongId found");
            return;
        }

        var songId = options[0];
        var songPart = 0;

        if (options.Length >= 2)
        {
            // A missing or non-numeric part leaves songPart at 0.
            int.TryParse(options[1], out songPart);
        }

        // Reaction lists are used only when all three are present; otherwise any earlier lists are
        // discarded.
        if (options.Length >= 5)
        {
            reactionData = new ReactionData
            {
                PositiveVideoNames = options[2],
                EncouragingVideoNames = options[3],
                CautionVideoNames = options[4]
            };
        }
        else
        {
            reactionData = null;
        }

        PlaySong(songId, songPart);
    }

    private void OnExitMGPM()
    {
        // The latest star ratio from the scoring handler becomes the performance value that picks
        // the reaction category.
        SetupPerformanceData(SingletonBehaviour<ScoringHandler>.Instance.GetLatestStarRatio());

        if (this.reactionData != null && this.performanceData != null)
        {
            var reactionData = this.reactionData.Value;
            var performanceData = this.performanceData.Value;

            string[] reactionVideos;
            // Above 0.5 is positive, above 0.25 is encouraging, and anything lower is caution; a
            // ratio of exactly 0.5 counts as encouraging.
            if (performanceData.OverallPerformance > 0.5f)
            {
                reactionVideos = reactionData.PositiveVideoNames.Split(',');
            }
            else if (performanceData.OverallPerformance > 0.25f)
            {
                reactionVideos = reactionData.EncouragingVideoNames.Split(',');
            }
            else
            {
                reactionVideos = reactionData.CautionVideoNames.Split(',');
            }

            if (reactionVideos.Length > 0)
            {
                // The integer Random.Range excludes its upper bound, so each listed name can be
                // chosen and the index stays in range.
                var reactionVideoName = reactionVideos[UnityEngine.Random.Range(0, reactionVideos.Length)];

                VideoData data;
                // A name that is not among the task's videos is skipped, and the current video
                // stays.
                if (interactiveTask.VideoData.TryGetValue(reactionVideoName, out data))
                {
                    this.SetupVideoData(data);
                }
            }
        }
    }

    private void ResumeVideo()
    {
        // The listener unsubscribes itself, so later prepares do not seek back again.
        uiVideoPlayer.OnPrepareCompleted.RemoveListener(ResumeVideo);
        uiVideoPlayer.CurrentPlaybackTime = this.videoResumePosition;
    }

    public interface IMinigame
    {
        void Initialize(WelEvaluator wel);
    }

    private struct ReactionData
    {
        public string PositiveVideoNames;
        public string EncouragingVideoNames;
        public string CautionVideoNames;
    }

    public struct PerformanceData
    {
        public float OverallPerformance;
    }

    /// <summary>
    /// The page calls ExecuteEvent when playback enters ActiveTimeRange, Update on each frame while
    /// it stays inside, and ClearEvent when it leaves; CancelEvent goes through the page's
    /// CancelEvent.
    /// </summary>
    public interface InteractiveVideoEvent
    {
        TimeRange ActiveTimeRange { get; set; }
        TimeSpan LoopStart { get; set; }
        TimeSpan LoopDuration { get; set; }
        bool HasLoop { get; set; }
        void ExecuteEvent(InteractiveVideoMenuPage menu);
        void ClearEvent(InteractiveVideoMenuPage menu);
        void Update(TimeSpan playbackTime, InteractiveVideoMenuPage menu);
        void CancelEvent(InteractiveVideoMenuPage menu);
    }
}

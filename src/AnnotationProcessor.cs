using System;
using System.Collections.Generic;
using System.Linq;
using LanleTor;
using UniRx;
using UnityEngine;

/// <summary>
/// Static class that contains all logic that is necessary to parse and handle song annotations.
/// </summary>
public static partial class AnnotationProcessor
{
    /// <summary>
    /// BallVisible starts as true, hands its latest value to each new subscriber and skips repeats
    /// of an equal value. The plain Subjects below do not replay, so a late subscriber misses
    /// earlier values. All Subjects are private so only the processors built in the static
    /// constructor push values.
    /// </summary>
    private static readonly Subject<bool> _ballVisibible = new Subject<bool>();
    /// <summary>
    /// Ball visibility.
    /// </summary>
    /// <example> /showball, /hideball </example>
    public static readonly ReactiveProperty<bool> BallVisible = _ballVisibible.ToReactiveProperty(true);
    
    
    private static readonly Subject<bool> _cameraStopped = new Subject<bool>();
    /// <summary>
    /// Stop screen movement - fake camera parameter (no player position emitted).
    /// </summary>
    /// <example> /noscrolling |, /continuescrolling </example>
    public static readonly IObservable<bool> CameraStopped = _cameraStopped.AsObservable();

    private static readonly Subject<TimeSpan> _cameraOffsetChanged = new Subject<TimeSpan>();
    /// <summary>
    /// Seek current song annotation.
    /// </summary>
    /// <example> /noscrolling 10.0 example_song_1 </example>
    public static readonly IObservable<TimeSpan> CameraOffsetChanged = _cameraOffsetChanged.AsObservable();

    private static readonly Subject<int?> _stringHighlightChanged = new Subject<int?>();
    /// <summary>
    /// Active string change. Null value used to initialize - subscribers should immediately react.
    /// </summary>
    /// <example> /highlightstring 6 </example>
    public static readonly IObservable<int?> StringHighlightChanged = _stringHighlightChanged.AsObservable();

    private static readonly Subject<bool> _timingTextsDisabled = new Subject<bool>();
    /// <summary>
    /// CalibrationText gameobject visibility in gameplay scene.
    /// </summary>
    /// <example> /disabletimingtexts |, /restoretimingtexts </example>
    public static readonly IObservable<bool> TimingTextsDisabled = _timingTextsDisabled.AsObservable();

    private static readonly Subject<KeytimeChangedEventArgs> _currentKeytimeChanged = new Subject<KeytimeChangedEventArgs>();
    /// <summary>
    /// Set song keytime.
    /// Emits KeytimeChangedEventArgs data structure containing keytimes as values and current keytime index.
    /// </summary>
    /// <example> /keytime 10.0 intro </example>
    public static readonly IObservable<KeytimeChangedEventArgs> CurrentKeytimeChanged = _currentKeytimeChanged.AsObservable();

    private static readonly Subject<IEvaluationTask> _receivedEvaluationBuffer = new Subject<IEvaluationTask>();
    /// <summary>
    /// Sample playback for given seconds (time range).
    /// </summary>
    /// <example> /starteval 10.0 example_song_1, /endeval 3.5 | 2.0 example_song_2 </example>
    public static readonly IObservable<IEvaluationTask> ReceivedEvaluationBuffer = _receivedEvaluationBuffer.AsObservable();

    private static readonly Subject<InteractiveVideoPositionData> _interactiveVideoStatusChanged = new Subject<InteractiveVideoPositionData>();
    /// <summary>
    /// Change interactive video position and size.
    /// Values are relative to the parent size.
    /// </summary>
    /// <example> /IVFullscreen, /IVRightCorner </example>
    public static readonly IObservable<InteractiveVideoPositionData> InteractiveVideoStatusChanged = _interactiveVideoStatusChanged.AsObservable();

    static AnnotationProcessor()
    {
        // One CameraControl is shared by the jump and scrolling processors, so both drive the same
        // stop, offset and timing-text streams.
        var cameraControl = new CameraControl(_cameraStopped, _cameraOffsetChanged, _timingTextsDisabled);

        // Array order is the order of parsing, updating and resetting. Within one update, camera
        // calls from SongScrollingAnnotationProcessor come after those from
        // JumperAnnotationProcessor and win when both react.
        _processors = new AnnotationProcessingBase[]
        {
            new BallVisibilityAnnotationProcessor(_ballVisibible),

            new DisableTimingTextAnnotationProcessor(),

            new LetTheGuitarSpeakAnnotationProcessor(),

            new JumperAnnotationProcessor(cameraControl),

            new GuitarNeckAnnotationProcessor(),

            new SongScrollingAnnotationProcessor(cameraControl),

            new StringHighlightAnnotationProcessor(_stringHighlightChanged),

            new UsePracticeSectionProcessor(_currentKeytimeChanged, _receivedEvaluationBuffer, _interactiveVideoStatusChanged),

            new AnnotationChartSource(GPT_Events.AdaptiveMode)
        };
    }

    /// <summary>
    /// Initialization - attaching to events.
    /// </summary>
    public static void Initialize()
    {
        // Removing first keeps repeated Initialize calls from subscribing Reset more than once.
        MainGameplayController.OnExitMainGameplay -= Reset;
        MainGameplayController.OnExitMainGameplay += Reset;
    }

    /// <summary>
    /// Parse annotations from given container.
    /// </summary>
    /// <param name="annotations"> Container with song annotations. </param>
    public static void ParseAnnotations(List<ExerciseAnnotation> annotations)
    {
        // An AnnotationException from one processor leaves this loop, so processors later in the
        // array are not parsed for that call.
        for (var i = 0; i < _processors.Length; i++)
        {
            _processors[i].ParseAnnotations(annotations);
        }
    }

    /// <summary>
    /// Reset.
    /// </summary>
    private static void Reset()
    {
        // Each processor that had a current annotation returns to its default state: ball shown,
        // scrolling resumed, popups hidden.
        for (var i = 0; i < _processors.Length; i++)
        {
            _processors[i].Reset();
        }
    }

    /// <summary>
    /// Update annotation processing.
    /// </summary>
    /// <param name="playbackPosition"> Current song playback position. </param>
    public static void Update(TimeSpan playbackPosition)
    {
        for (var i = 0; i < _processors.Length; i++)
        {
            _processors[i].Update(playbackPosition);
        }
    }

    /// <summary>
    /// Load music practice section resources.
    /// </summary>
    public static IObservable<Unit> LoadPracticeSectionResources(IProgress<float> progress)
    {
        // Deferred so LoadResources runs only when subscribed, and again on every new
        // subscription.
        return Observable.Defer(() =>
        {
            var processorList = new List<AnnotationProcessingBase>(_processors);
            var observes = new List<IObservable<Unit>>();

            var isResourceLoadingProcessorPresent = false;

            foreach (var processor in processorList)
            {
                if (processor is LetTheGuitarSpeakAnnotationProcessor)
                    isResourceLoadingProcessorPresent = true;

                observes.Add(processor.LoadResources(progress));
            }

            if (!isResourceLoadingProcessorPresent)
                progress.Report(1); //NOTE: for Robustness: Invoke progress callback if LetTheGuitarSpeakAnnotationProcessor does not exist

            // Completes once every processor's load completes; an error from any of them ends the
            // whole load.
            return Observable.WhenAll(observes);
        });
    }
    
    /// <summary>
    /// Sets the audio track to be used for seeking the playback position.
    /// </summary>
    /// <param name="audioTrack">Audio track to be used for seeking the playback position.</param>
	public static void SetAudioTrack(ExerciseAudioTrack audioTrack)
	{
		foreach (var processor in _processors) {
			// Exact type match, so a subclass of UsePracticeSectionProcessor would not receive the
			// track.
			if (processor.GetType () == typeof(UsePracticeSectionProcessor)) {
				var usePracticeSectionProcessor = processor as UsePracticeSectionProcessor;
				usePracticeSectionProcessor.SetAudioTrack (audioTrack);
			}
		}
	}

    /// <summary>
    /// CurrentKeytimeChanged event arguments.
    /// </summary>
    public class KeytimeChangedEventArgs
    {
        /// <summary>
        /// -1 when the crossed keytime annotation produced no entry in KeytimeArray.
        /// </summary>
        public readonly int CurrentKeytimeIndex;
        public readonly UsePracticeSectionProcessor.KeytimeData[] KeytimeArray;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="keytimeArray"> Song keytime array. </param>
        /// <param name="currentKeytimeIndex"> Current selected keytime. -1 if none is selected. </param>
        public KeytimeChangedEventArgs(UsePracticeSectionProcessor.KeytimeData[] keytimeArray, int currentKeytimeIndex)
        {
            KeytimeArray = keytimeArray;
            CurrentKeytimeIndex = currentKeytimeIndex;
        }
    }

    private static readonly AnnotationProcessingBase[] _processors;
}

/*
 * Base MonoBehaviour for a 3D note-block view that computes a bouncing ball's path over the
 * exercise timeline and places hint and loop-range visuals. InjectDependencies must run first: it
 * stores the services and subscribes to the exercise data stream, and only that subscription sets
 * ExerciseData, which every ball and hint method reads. PrepareBallPositionInterpolator fills
 * BallPositionInterpolator with time-stamped hit points. GetBallTrajectoryPositionAtTime later
 * turns two neighbouring points into a parabolic arc tilted with the camera. Subclasses supply
 * where each event's hit lands, how blocks are recoloured and which events are currently shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JetBrains.Annotations;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using Zenject;

public abstract class MGPMBlocks : MonoBehaviour
{
    /// <summary>
    /// Holds the exercise data subscription made in InjectDependencies.
    /// </summary>
    protected readonly CompositeDisposable Subscriptions = new CompositeDisposable();
    [SerializeField] public Transform LoopRangeMarkersTransform;
    [SerializeField] public MGP3DCameraRotator CameraTilter;
    [SerializeField] public Transform BlocksParent;
    [SerializeField] public Transform BallTransform;
    [SerializeField] public GameObject loopRangeMarkerProto;
    [SerializeField] public Transform Main3DCameraTransform;
    private const float BallMaxHeight = 5.0f;
    /// <summary>
    /// One day on each side of zero; PrepareBallPositionInterpolator puts its bracketing samples at
    /// minus and plus this span.
    /// </summary>
    [NotNull] public readonly TimeSpan MaxExerciseExtent = TimeSpan.FromDays(1.0);
    public float BallRadius = 0.5f;
    public static readonly Color OutOfLoopRangeColor = new Color(0.4f, 0.4f, 0.4f, 0.5f);
    protected EvaluationInput Args { get; private set; }
    protected ExerciseData ExerciseData { get; private set; }
    protected UniRx.IObservable<ExerciseData> ExerciseDataSource { get; private set; }
    [CanBeNull] protected TempoTrack TempoTrack { get; private set; }
    protected Drasaren.WelEvaluator.WelEvaluator Wel { get; private set; }
    protected IBackingTrackStateProvider BackingTrackState { get; private set; }
    protected IEvaluationLoop ExerciseLoopingState { get; private set; }
    protected IPlaytimeManager PlaytimeManager { get; private set; }
    protected UserGameplayConfiguration GameplayConfiguration { get; private set; }
    private IPracticeModeState practiceModeState;
    protected GameObject LoopRangeMarker { get; private set; }

    protected abstract ReadOnlyCollection<ExerciseEvent> CurrentlyShowingEvents { get; }

    public ExerciseEvent LastBouncedEvent;
    public Vector3Interpolator BallPositionInterpolator;
    public TimeSpan CameraPlaybackPosition;

    public bool NoteFillingEnabled;

    [Inject]
    public void InjectDependencies(
        EvaluationInput args,
        UniRx.IObservable<ExerciseData> exerciseDataSource,
        TempoTrack tempoTrack,
        Drasaren.WelEvaluator.WelEvaluator wel,
        IBackingTrackStateProvider backingTrackState,
        IPlaytimeManager playtimeManager,
        UserGameplayConfiguration gameplayConfiguration,
        IPracticeModeState practiceState,
        IEvaluationLoop exerciseLoopingState)
    {
        Args = args;
        TempoTrack = tempoTrack;
        Wel = wel;
        BackingTrackState = backingTrackState;
        PlaytimeManager = playtimeManager;
        GameplayConfiguration = gameplayConfiguration;
        practiceModeState = practiceState;
        ExerciseLoopingState = exerciseLoopingState;

        ExerciseDataSource = exerciseDataSource;
        // Each emitted value replaces ExerciseData, so the methods below read whichever exercise
        // was published last.
        exerciseDataSource.Subscribe(data => ExerciseData = data).AddTo(Subscriptions);
    }

    public UniRx.IObservable<T> WhileShouldEvaluate<T>(UniRx.IObservable<T> source)
    {
        return source.WhileEnabled(this).WhileTrue(PlaytimeManager.ShowFeedbackToUser);
    }

    public bool ShouldUseNoteFilling()
    {
        // Note filling needs both the global PrivarenSettings flag and the user's gameplay
        // configuration to be on; either one off disables it.
        return PrivarenSettings.NoteDurationVisualization.Value && GameplayConfiguration.NoteDurationVisualisationEnabled;
    }

    public void PrepareBallPositionInterpolator(bool useShortLeadIn, [NotNull] PlaybackTimeTo3DPositionMapper positionMapper)
    {
        // Starts from an empty sample list, so repeated calls rebuild the trajectory instead of
        // stacking samples.
        BallPositionInterpolator.Clear();
        // A zero-position sample one day before time zero bounds the trajectory on the left, so
        // early lookups still find a lower neighbour.
        Vector3Interpolator.Sample startTrajectoryPoint = new Vector3Interpolator.Sample(-MaxExerciseExtent, Vector3.zero);
        BallPositionInterpolator.Add(startTrajectoryPoint);
        // Lead-in beat points are added before the event samples so the samples stay in time
        // order.
        AddBallHitPositionsForTempoBlocksBeforeFirstEvent(useShortLeadIn, positionMapper);
        // One sample per exercise event at its onset, placed where the subclass puts that event's
        // hit.
        BallPositionInterpolator.Assign(ExerciseData.EnumerateEvents().Select(exerciseEvent =>
            new Vector3Interpolator.Sample(exerciseEvent.Onset, GetBallHitPositionForEvent(exerciseEvent))));
        // Mirrors the start sample one day after zero.
        Vector3Interpolator.Sample endTrajectoryPoint = new Vector3Interpolator.Sample(MaxExerciseExtent, Vector3.zero);
        BallPositionInterpolator.Add(endTrajectoryPoint);
    }

    /// <summary>
    /// Adds ball hit positions at each beat before the start of the first event.
    /// </summary>
    private void AddBallHitPositionsForTempoBlocksBeforeFirstEvent(bool useShortLeadIn, [NotNull] PlaybackTimeTo3DPositionMapper positionMapper)
    {
        // With no events there is no first event to measure from, so no lead-in points are added.
        if (ExerciseData.IsEmpty)
        {
            return;
        }

        // Lead-in bounces share the first event's depth and a fixed height, so the ball only
        // travels along x until the first note.
        float ballStartingZ = GetFirstEventZPosition();
        // On drums the ball rests at its own radius above zero; for other instruments it sits on
        // top of the blocks.
        float ballStartingY = ProfileManager.CurrentInstrument == Instrument.Drums
            ? BallRadius
            : BeatGridObjects.BlocksTopYPosition + BallRadius;
        // Beats must fall at least 0.1 s before the first event; e.g. a first event at 4.0 s gives
        // a limit of 3.9 s, so a beat at 3.95 s is left out.
        TimeSpan lastValidBeatTimeSpan = ExerciseData[0].Time.Start - TimeSpan.FromSeconds(0.1);
        ReadonlyArray<TimeSpan> sortedBeats = TempoTrack.BeatPositions;
        if (useShortLeadIn)
        {
            // The short lead-in adds only two points, the first beat and time zero, instead of one
            // per beat.
            AddPointToBallTrajectory(sortedBeats[0], ballStartingY, ballStartingZ, positionMapper);
            AddPointToBallTrajectory(TimeSpan.Zero, ballStartingY, ballStartingZ, positionMapper);
        }
        else
        {
            // Walks the sorted beats and stops at the first beat that is not before the limit.
            for (int i = 0;
                sortedBeats[i] < lastValidBeatTimeSpan;
                i++)
            {
                AddPointToBallTrajectory(sortedBeats[i], ballStartingY, ballStartingZ, positionMapper);
            }
        }
    }

    private void AddPointToBallTrajectory(
        TimeSpan time,
        float y,
        float z,
        PlaybackTimeTo3DPositionMapper positionMapper)
    {
        // x comes from the mapper's time-to-position conversion, so lead-in points line up with
        // the blocks.
        float xPosition = positionMapper.GetPosition(time);
        var startPoint = new Vector3Interpolator.Sample(
            time,
            new Vector3(xPosition, y, z));
        BallPositionInterpolator.Add(startPoint);
    }

    private float GetFirstEventZPosition()
    {
        // Needs at least one event; AddBallHitPositionsForTempoBlocksBeforeFirstEvent checks this
        // before calling.
        return GetBallHitPositionForEvent(ExerciseData[0]).z;
    }

    public abstract Vector3 GetBallHitPositionForEvent(ExerciseEvent exerciseEvent);

    public abstract void SetOriginalBlockColorsForEvent(ExerciseEvent exerciseEvent);

    public virtual void SetLoopRangeMarkerPosition(TimeSpan time)
    {
    }

    public void SetLoopRangeMarkerVisible(bool visible)
    {
        // The marker is created lazily from loopRangeMarkerProto under LoopRangeMarkersTransform
        // on the first request to show it; hiding before that creates nothing.
        if (visible && LoopRangeMarker == null)
        {
            LoopRangeMarker = Instantiate(loopRangeMarkerProto, LoopRangeMarkersTransform);
        }

        if (LoopRangeMarker != null)
        {
            LoopRangeMarker.SetActive(visible);
        }
    }

    protected bool IsEventInLoopRange(ITimed timedEvent)
    {
        // Outside practice mode, and with MasteryMode.Enabled off, every event counts as in range.
        if (!practiceModeState.InPracticeMode && !MasteryMode.Enabled)
        {
            return true;
        }

        // Otherwise the event's start time is checked against ExerciseLoopingState.
        return ExtensionMethods.IsWithinLoopRange(ExerciseLoopingState, timedEvent.Time.Start, true);
    }

    public void NotifyAutoPauseHintManager(AutoPauseArgs args)
    {
        // Only when KBdPfMA.UbJDRWB() returns false are the args forwarded to
        // ZONcTZf.NotifyAutoPause, along with GetScreenPositionForEvent for locating events.
        if (!KBdPfMA.UbJDRWB())
        {
            ZONcTZf.NotifyAutoPause(args, GetScreenPositionForEvent);
        }
    }

    [CanBeNull]
    public Vector2? GetScreenPositionForEvent([NotNull] ExerciseEvent exerciseEvent)
    {
        Vector3? worldPositionForHintBubble = default(Vector3?);
        // An event may carry client data stored under this component; the first non-null kind, in
        // the order chord block, single-note group, voice note, picks the anchor.
        TabChordBlock tabChordBlock = exerciseEvent.ClientData.Get<TabChordBlock>(this);
        SingleNoteGroup singleNoteGroup = exerciseEvent.ClientData.Get<SingleNoteGroup>(this);
        VoiceNote voiceNote = exerciseEvent.ClientData.Get<VoiceNote>(this);

        // Events with none of the three kinds get no position, and null is returned.
        if (tabChordBlock == null && singleNoteGroup == null && voiceNote == null)
        {
            return null;
        }

        if (tabChordBlock != null)
        {
            GameObject gameObject = tabChordBlock.chordBlock;
            const float widthDivisor = 0.3f;
            // Anchors 30% across the chord block's x scale and half its z scale; e.g. a scale of
            // (2, 1, 1) gives an offset of (0.6, 0, 0.5).
            worldPositionForHintBubble = gameObject.transform.position +
                                         new Vector3(gameObject.transform.localScale.x * widthDivisor, 0,
                                             gameObject.transform.localScale.z / 2);
        }
        else if (singleNoteGroup != null)
        {
            // A single-note group is placed by its first block only.
            SingleNote3DBlock singleNote3DBlock = singleNoteGroup.SingleNote3DBlocks[0];
            const float widthDivisor = 0.3f;
            worldPositionForHintBubble = singleNote3DBlock.transform.position +
                                         new Vector3(singleNote3DBlock.NoteWidth * widthDivisor, 0,
                                             singleNote3DBlock.LineWidth / 2);
        }
        else if (voiceNote != null)
        {
            // Voice notes anchor at half their width rather than at 30%.
            VoiceNote3DBlock voiceNoteBlock = voiceNote.VoiceNote3DBlock;
            const float widthDivisor = 2f;
            worldPositionForHintBubble = voiceNoteBlock.transform.position +
                                         new Vector3(voiceNoteBlock.NoteWidth / widthDivisor, 0,
                                             voiceNoteBlock.LineWidth / 2);
        }

        // Converts the world anchor to viewport coordinates of the main 3D camera, where x and y
        // run from 0 to 1 across the view.
        return Main3DCameraTransform.GetComponent<Camera>().WorldToViewportPoint(worldPositionForHintBubble.Value);
    }

    public void SetCurrentlyShowingEventColors(bool showColors)
    {
        // Resets each currently showing event to its original block colours through the subclass.
        for (int i = 0; i < CurrentlyShowingEvents.Count; i++)
        {
            SetOriginalBlockColorsForEvent(CurrentlyShowingEvents[i]);
        }
    }

    [NotNull]
    public Vector3 GetBallTrajectoryPositionAtTime(TimeSpan time)
    {
        int indexBefore;
        // GetUpperBound yields both indices; if either is at or past the end of the sample list,
        // no pair brackets the time and the ball sits at the origin.
        int indexAfter = BallPositionInterpolator.GetUpperBound(time, out indexBefore);
        int count = BallPositionInterpolator.points.Count;
        if (indexBefore >= count || indexAfter >= count)
        {
            return Vector3.zero;
        }

        List<Vector3Interpolator.Sample> sortedBallTrajectoryPoints = BallPositionInterpolator.points;
        // sQuaraticX is the progress between the two samples from the interpolator's InverseLerp;
        // the same value drives both the straight-line position and the arc.
        float sQuaraticX = Vector3Interpolator.InverseLerp(time, sortedBallTrajectoryPoints[indexAfter].time, sortedBallTrajectoryPoints[indexBefore].time);
        Vector3 tLinearResult = Vector3Interpolator.Lerp(sortedBallTrajectoryPoints[indexAfter].position, sortedBallTrajectoryPoints[indexBefore].position, sQuaraticX);
        float aArcHeight = GetTrajectoryHeight(sQuaraticX);

        TimeSpan timeBetweenBallPoints = (sortedBallTrajectoryPoints[indexBefore].time -
                                          sortedBallTrajectoryPoints[indexAfter].time);
        // Arc height scales with the time gap between the two samples, so longer jumps bounce
        // higher.
        float ballHeightMultiplier = GetBallHeightMultiplier(timeBetweenBallPoints);

        aArcHeight *= ballHeightMultiplier;
        const float aDegreesInRadians = 0.01745329251f;
        // The arc tilts by the camera's deviation from 45 degrees: at 45 it stays vertical; at 75
        // the offset is 30 degrees, so a height of 1 becomes y + 0.866 and z + 0.433.
        float angleOffset = aDegreesInRadians * (CameraTilter.TiltAngleDegrees - 45);
        aArcHeight *= Mathf.Cos(angleOffset);
        float zDepthOffset = aArcHeight * Mathf.Sin(angleOffset);
        tLinearResult.y += aArcHeight;
        tLinearResult.z += zDepthOffset;
        return tLinearResult;
    }

    public static float GetTrajectoryHeight(float progress)
    {
        // Parabola 4p(1 − p): 0 at progress 0 and 1, a peak of 1 at 0.5, and 0.75 at 0.25.
        return (4 - 4 * progress) * progress;
    }

    public static float GetBallHeightMultiplier(TimeSpan timeBetweenPoints)
    {
        // Three units per second of gap, capped at BallMaxHeight; 0.5 s gives 1.5, while 2 s would
        // give 6 and is clamped to 5.
        float multiplier = (float)(3.0 * (timeBetweenPoints.TotalSeconds));
        if (multiplier > BallMaxHeight)
        {
            multiplier = BallMaxHeight;
        }

        return multiplier;
    }

    public float GetTimeToEventEnd(ExerciseEvent exerciseEvent)
    {
        TimeSpan eventEnd = exerciseEvent.Time.End;
        // Milliseconds from CameraPlaybackPosition to the event's end, negative once the camera
        // has passed it; e.g. an end at 5 s with the camera at 4.5 s gives 500.
        float timeToEnd = (float)(eventEnd - CameraPlaybackPosition).TotalMilliseconds;
        return timeToEnd;
    }
}

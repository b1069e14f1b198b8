/*
 * Base behaviour for a 3D view of exercise events as blocks. It tracks which events currently have
 * blocks shown and computes a bouncing ball's path over them, while subclasses supply hit
 * positions, block creation, removal and colouring through virtual hooks.
 * PrepareBallPositionInterpolator fills a sample list with a far-past origin sample, beat samples
 * before the first event, one sample per non-meta event onset and a far-future origin sample.
 * GetBallTrajectoryPositionAtTime interpolates between neighbouring samples and adds a parabolic
 * hop. UpdateEventsThatShouldBeShown moves the shown window step by step, removing events that
 * left it and showing new ones.
 */
using System.Collections.Generic;
using System.Linq;
using DSP;
using Evaluation;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;

public class MGPMBlocks : MonoBehaviour
{
    public float BallRadius = 0.5f;
    /// <summary>
    /// Upper limit for the hop height multiplier; see GetBallHeightMultiplier.
    /// </summary>
    private const float BallMaxHeight = 5.0f;
    public EvaluationInput Args;
    public ExerciseData ExerciseData;
    public TempoTrack TempoTrack;

    public WelEvaluator Wel;
    public IBackingTrackStateProvider BackingTrackState;
    public IPlaytimeManager PlaytimeManager;

    public Transform LoopRangeMarkersTransform;
    public MGP3DCameraRotator CameraTilter;
    public Transform BlocksParent;
    public Transform BallTransform;
    public Transform Main3DCameraTransform;
    public GameObject loopRangeMarkerProto;
    public GameObject loopRangeMarker;

    /// <summary>
    /// Grey at half alpha.
    /// </summary>
    public static readonly Color OutOfLoopRangeColor = new Color(0.4f, 0.4f, 0.4f, 0.5f);

    public readonly CompositeDisposable Subscriptions = new CompositeDisposable();

    public readonly List<ExerciseEvent> CurrentlyShowingEvents = new List<ExerciseEvent>();

    /// <summary>
    /// One day, used as the time of the two sentinel samples so every exercise time falls between
    /// them.
    /// </summary>
    public readonly System.TimeSpan MaxExerciseExtent = System.TimeSpan.FromDays(1);

    /// <summary>
    /// This is held statically, so all instances share the last shown event and it can be read
    /// without a reference; the private wrapper below is how this class writes it.
    /// </summary>
    public static ExerciseEvent CurrentLastEvent { get; private set; }

    ExerciseEvent currentLastEvent
    {
        get { return CurrentLastEvent; }
        set { CurrentLastEvent = value; }
    }

    public ExerciseEvent LastBouncedEvent = null;

    public Vector3Interpolator BallPositionInterpolator;

    public System.TimeSpan CameraPlaybackPosition;
    public bool NoteFillingEnabled = false;

    ExerciseEvent CurrentFirstEvent;

    public IObservable<T> WhileShouldEvaluate<T>(IObservable<T> observable)
    {
        // Wraps the stream with this component's enabled state and PlaytimeManager's
        // ShowFeedbackToUser flag, both through extension operators.
        return observable.WhileEnabled(this).WhileTrue(PlaytimeManager.ShowFeedbackToUser);
    }

    public bool ShouldUseNoteFilling()
    {
        return PrivarenSettings.CurrentNoteDurationVisualization && Args.NoteDurationVisualisationEnabled;
    }

    public void PrepareBallPositionInterpolator( bool isPreviewMode, PlaybackTimeTo3DPositionMapper playbackTimeTo3DPositionMapper )
    {
        // Cleared first so samples from an earlier preparation don't remain.
        BallPositionInterpolator.Clear();

        // Add first track position, far away from the exercise, also negative
        Vector3Interpolator.Sample firstPos = new Vector3Interpolator.Sample
            (-MaxExerciseExtent, Vector3.zero);
        BallPositionInterpolator.Add(firstPos);

        // The beat samples share the first hit's height and depth, so before the first event the
        // ball hops from beat to beat in line with it.
        AddBallHitPositionsForTempoBlocksBeforeFirstEvent(isPreviewMode, playbackTimeTo3DPositionMapper);

        // One sample per non-meta event at its onset, positioned by the subclass hook.
        BallPositionInterpolator.Assign
            (ExerciseData.EnumerateEvents()
                .Where(e => !e.Type.IsMetaEvent())
                .Select(e => new Vector3Interpolator.Sample
                            (e.Onset, GetBallHitPositionForEvent(e))));

        Vector3Interpolator.Sample lastPos = new Vector3Interpolator.Sample
            (MaxExerciseExtent, Vector3.zero);
        BallPositionInterpolator.Add(lastPos);
    }

    void AddBallHitPositionsForTempoBlocksBeforeFirstEvent(bool isPreviewMode, PlaybackTimeTo3DPositionMapper playbackTimeTo3DPositionMapper)
    {
        // An empty exercise has no first event to line the beats up with, so no beat samples are
        // added.
        if( ExerciseData.IsEmpty )
        {
            return;
        }

        float firstEventZPosition = GetFirstEventZPosition();
        // The ball centre sits one radius above the top face of the blocks.
        float ballHitYPosition = BeatGridObjects.BlocksTopYPosition + BallRadius;

        TimeRange firstEventTimeRange = ExerciseData[0].Time;
        // Example: with the first event at 2.0 s and beats every 0.5 s from 0, the cutoff is 1.9
        // s, so beats at 0, 0.5, 1.0 and 1.5 s are added and the 2.0 s beat is left to the event
        // sample.
        System.TimeSpan epsilon = System.TimeSpan.FromSeconds(0.1);
        System.TimeSpan startTime = firstEventTimeRange.Start - epsilon;

        var beatPositions = TempoTrack.BeatPositions;

        // Preview mode adds just two samples, at the first beat and at time zero, instead of one
        // per beat.
        if( isPreviewMode )
        {
            AddPointToBallTrajectory(beatPositions[0], ballHitYPosition, firstEventZPosition, playbackTimeTo3DPositionMapper);
            AddPointToBallTrajectory(System.TimeSpan.Zero, ballHitYPosition, firstEventZPosition, playbackTimeTo3DPositionMapper);
        }
        else
        {
            // The loop ends at the first beat not earlier than startTime, so the beat list must
            // contain such a beat.
            for( int beatIndex = 0; beatPositions[beatIndex] < startTime; beatIndex++ ) 
            {
                AddPointToBallTrajectory(beatPositions[beatIndex], ballHitYPosition, firstEventZPosition, playbackTimeTo3DPositionMapper);
            }
        }
    }

    void AddPointToBallTrajectory( System.TimeSpan time, float yPosition, float zPosition, PlaybackTimeTo3DPositionMapper playbackTimeTo3DPositionMapper )
    {
        // Only x comes from the time mapper; the caller fixes y and z.
        float xPosition = playbackTimeTo3DPositionMapper.GetPosition(time);
        Vector3Interpolator.Sample trackPos = new Vector3Interpolator.Sample
            (time, new Vector3(xPosition, yPosition, zPosition));
        BallPositionInterpolator.Add(trackPos);
    }

    float GetFirstEventZPosition()
    {
        ExerciseEvent firstNonMetaEvent = ExerciseData[0].GetNextNonMetaEventOrThis();
        // Falls back to a z of 0 when the subclass gives no hit position, as the base hook does.
        Vector3? ballHitPosition = GetBallHitPositionForEvent(firstNonMetaEvent);
        if( ballHitPosition == null )
        {
            return 0.0f;
        }
        return ballHitPosition.Value.z;
    }

    public virtual void SetLoopRangeMarkerPosition(System.TimeSpan position) {}

    public void SetLoopRangeMarkerVisible(bool visible)
    {
        if(visible && loopRangeMarker == null)
        {
            // The marker is created the first time it is shown; hiding it before then does
            // nothing.
            loopRangeMarker = Instantiate(loopRangeMarkerProto, LoopRangeMarkersTransform);
        }

        if(loopRangeMarker != null)
        {
            loopRangeMarker.SetActive(visible);
        }
    }

    public bool IsEventInLoopRange(ExerciseEvent exerciseEvent)
    {
        // Without a timeline UI, or outside practice mode while mastery mode (which loops parts) is off, every
        // event counts as inside the range.
        if (SongTimeLineUI.Instance == null)
        {
            return true;
        }

        if (!MainGameplayController.Instance.InPracticeMode && !MasteryMode.Enabled)
        {
            return true;
        }

        if( exerciseEvent.Type.IsChordAreaEvent() )
        {
            // Do not gray out chord area events.
            return true;
        }

        // Otherwise the timeline decides whether the event lies in the current loop range.
        return SongTimeLineUI.Instance.IsEventInLoopRange(exerciseEvent);
    }

    public void NotifyAutoPauseHintManager( AutoPauseArgs pauseArguments )
    {
        // Passes GetScreenPositionForEvent as a callback so the hint manager can locate events on
        // screen.
        AutoPauseHintManager.NotifyAutoPause(pauseArguments, GetScreenPositionForEvent);
    }

    public Vector2? GetScreenPositionForEvent(ExerciseEvent exerciseEvent)
    {
        Vector3? worldPosition = null;

        // Block objects are looked up in the event's client data, keyed by this instance. When
        // several kinds are present, the chord block wins, then the single-note group, then the
        // voice note.
        TabChordBlock chordBlock = exerciseEvent.ClientData.Get<TabChordBlock>(this);
        SingleNoteGroup singleNoteGroup = exerciseEvent.ClientData.Get<SingleNoteGroup>(this);
        VoiceNote voiceNote = exerciseEvent.ClientData.Get<VoiceNote>(this);

        if( chordBlock == null && singleNoteGroup == null && voiceNote == null)
        {
            return null;
        }

        if( chordBlock != null )
        {
            GameObject gameObject = chordBlock.chordBlock;
            // Anchors 30% along the block's width and halfway along its depth.
            worldPosition = gameObject.transform.position + new Vector3(gameObject.transform.localScale.x * 0.3f, 0.0f, gameObject.transform.localScale.z / 2.0f);
        }
        else if( singleNoteGroup != null )
        {
            SingleNote3DBlock firstBlock = singleNoteGroup.SingleNote3DBlocks[0];
            // Uses the group's first block, so the group needs at least one block.
            worldPosition = firstBlock.transform.position + new Vector3(firstBlock.NoteWidth * 0.3f, 0.0f, 0.5f);
        }
        else if( voiceNote != null )
        {
            VoiceNote3DBlock block = voiceNote.VoiceNote3DBlock;
            worldPosition = block.transform.position + new Vector3(block.NoteWidth / 2f, 0.0f, 0.5f);
        }

        // Viewport coordinates run from 0 to 1 across the camera view. The Vector3 result is
        // narrowed to Vector2, which drops depth.
        return Main3DCameraTransform.GetComponent<Camera>().WorldToViewportPoint(worldPosition.Value);
    }

    public void SetCurrentlyShowingEventColors(bool pending)
    {
        for( int i = 0; i < CurrentlyShowingEvents.Count; i++ )
        {
            // Resets every shown event to its base colours through the subclass hook.
            SetOriginalBlockColorsForEvent(CurrentlyShowingEvents[i]);
        }
    }

    public Vector3 GetBallTrajectoryPositionAtTime(System.TimeSpan time)
    {
        // The returned index goes into from and the out index into to; they are the two samples
        // that bracket time.
        int to, from = BallPositionInterpolator.GetUpperBound(time, out to);
        int numSamples = BallPositionInterpolator.points.Count;
        // Out-of-range indices, such as with too few samples, give the origin instead of a path
        // position.
        if (to >= numSamples || from >= numSamples)
        {
            return Vector3.zero;
        }

        List<Vector3Interpolator.Sample> points = BallPositionInterpolator.points;
        // t is the fraction of the way from the earlier sample's time to the later one's.
        float t = Vector3Interpolator.InverseLerp(time, points[from].time, points[to].time);
        Vector3 middleTrackpoint = Vector3Interpolator.Lerp(points[from].position, points[to].position, t);

        // Example: for hits 0.5 s apart the multiplier is 3 × 0.5 = 1.5 and the curve peaks at 1
        // when t is 0.5, so the ball rises 1.5 units above the straight line; gaps of about 1.67 s
        // or more reach the cap of 5.
        float v = GetTrajectoryHeight(t);
        System.TimeSpan d = points[to].time - points[from].time;
        float ballHeightMultiplier = GetBallHeightMultiplier(d);
        float h = v * ballHeightMultiplier;

        // At a 45 degree tilt the offset is 0 and the hop is purely vertical. At 90 degrees the
        // offset is 45, so a hop of 1.5 becomes about 1.06 up and 0.75 along z.
        float cameraOffsetRad = Mathf.Deg2Rad * (CameraTilter.TiltAngleDegrees - 45.0f);
        h *= Mathf.Cos(cameraOffsetRad);
        float z = h * Mathf.Sin(cameraOffsetRad);

        middleTrackpoint.y += h;
        middleTrackpoint.z += z;

        return middleTrackpoint;
    }

    public static float GetTrajectoryHeight(float t)
    {
        // Parabola that is 0 at t = 0 and t = 1 and peaks at 1 when t = 0.5.
        return (4f - 4f * t) * t;
    }

    public static float GetBallHeightMultiplier(System.TimeSpan timeFromLastEventToNext)
    {
        float ballHeightMultiplier = (float)(3.0f * timeFromLastEventToNext.TotalSeconds);
        if(ballHeightMultiplier > BallMaxHeight)
        {
            ballHeightMultiplier = BallMaxHeight;
        }
        return ballHeightMultiplier;
    }

    public float GetBlockWidth(ExerciseEvent exerciseEvent, PlaybackTimeTo3DPositionMapper playbackTimeTo3DPositionMapper)
    {
        float start = playbackTimeTo3DPositionMapper.GetPosition(exerciseEvent.Time.Start);
        float end = playbackTimeTo3DPositionMapper.GetPosition(exerciseEvent.Time.End);
        // Both ends go through the mapper, so the width follows its mapping rather than a fixed
        // scale of duration.
        float newWidth = end - start;

        return newWidth;
    }

    public void SetEventXPosition(Transform block, ExerciseEvent exerciseEvent, PlaybackTimeTo3DPositionMapper playbackTimeTo3DPositionMapper)
    {
        float xPosition = GetEventXPosition(exerciseEvent, playbackTimeTo3DPositionMapper);
        block.SetLocalPositionX(xPosition);
    }

    public float GetTimeToEventEnd(ExerciseEvent exerciseEvent)
    {
        // Milliseconds left until the event ends, negative once the camera position has passed it;
        // an end of 5 s at position 4.2 s gives 800.
        var distance = (float)(exerciseEvent.Time.End - CameraPlaybackPosition).TotalMilliseconds;
        return distance;
    }

    public float GetEventXPosition(ExerciseEvent exerciseEvent, PlaybackTimeTo3DPositionMapper playbackTimeTo3DPositionMapper)
    {
        return playbackTimeTo3DPositionMapper.GetPosition(exerciseEvent.Time.Start);;
    }

    public void UpdateEventsThatShouldBeShown(ExerciseEvent firstExerciseEventOnView, ExerciseEvent lastExerciseEventOnView)
    {
        if( firstExerciseEventOnView == null || lastExerciseEventOnView == null )
        {
            return;
        }

        // Rebuilds only when either end of the window has moved.
        if( CurrentFirstEvent != firstExerciseEventOnView ||
            currentLastEvent != lastExerciseEventOnView )
        {
            ShowEventsOnRange(firstExerciseEventOnView, lastExerciseEventOnView);
        }
    }

    void ShowEventsOnRange(ExerciseEvent firstExerciseEventOnView, ExerciseEvent lastExerciseEventOnView)
    {
        // Removes the events shown before the new first event.
        for( ExerciseEvent ev = CurrentFirstEvent; ev != null && ev.Precedes(firstExerciseEventOnView); ev = ev.NextEvent )
        {
            RemoveCurrentlyShownEvent(ev);
        }

        // Removes the events after the new last event, walking back from the old last one.
        for( ExerciseEvent ev = currentLastEvent; ev != null && lastExerciseEventOnView.Precedes(ev); ev = ev.PreviousEvent )
        {
            RemoveCurrentlyShownEvent(ev);
        }

        // Shows each event of the new window that isn't already listed. Example: with events 3 to
        // 7 shown and a new window of 5 to 9, events 3 and 4 are removed, none at the end, and 8
        // and 9 are shown.
        for( ExerciseEvent ev = firstExerciseEventOnView; ev != lastExerciseEventOnView.NextEvent; ev = ev.NextEvent )
        {
            if( !CurrentlyShowingEvents.Contains(ev) )
            {
                ShowEvent(ev);
            }
        }

        // Stored after the passes, because the removal loops start from the old ends.
        CurrentFirstEvent = firstExerciseEventOnView;
        currentLastEvent = lastExerciseEventOnView;
    }

    public void ClearAllCurrentlyShownEvents()
    {
        for( int i = 0; i < CurrentlyShowingEvents.Count; i++ )
        {
            RemoveCurrentlyShownEvent(CurrentlyShowingEvents[i]);
        }
        // Cleared after the loop so the list ends empty whatever the remove hook does to it.
        CurrentlyShowingEvents.Clear();

        CurrentFirstEvent = null;
        currentLastEvent = null;
    }

    /// <summary>
    /// The default hooks do nothing. GetBallHitPositionForEvent returns null, so
    /// GetFirstEventZPosition falls back to 0.
    /// </summary>
    public virtual Vector3? GetBallHitPositionForEvent(ExerciseEvent exerciseEvent) { return null; }
    public virtual void RemoveCurrentlyShownEvent(ExerciseEvent exerciseEvent) { }
    public virtual void ShowEvent(ExerciseEvent exerciseEvent) { }
    public virtual void SetOriginalBlockColorsForEvent(ExerciseEvent exerciseEvent) { }
}

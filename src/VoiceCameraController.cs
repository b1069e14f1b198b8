/*
 * Scrolls the 3D voice camera sideways along a time-to-position mapping so the ball marking
 * playback stays in view, and sets the camera's depth from the exercise's note range. Start needs
 * the injected exercise data to have arrived. It measures the screen in world units, picks how
 * many bars to show, builds the linear mapping and the camera stop positions, then sets the
 * look-ahead and vertical offset. Each Update then either pins the camera to playback or, in page
 * mode, follows playback or steps to a later stop through an eased coroutine. The movingCamera
 * flag allows one such coroutine at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using UniRx;

using Int = System.Int32;

using Zenject;

public class VoiceCameraController : MonoBehaviour
{
    [SerializeField] public MGP3DCameraRotator MGP3DCameraRotator;

    [SerializeField] public Camera Camera;

    /// <summary>
    /// Marker whose x, compared with the screen centre and viewport edges, decides when page mode
    /// moves the camera.
    /// </summary>
    [SerializeField] Transform ball;

    [SerializeField] Transform main3DCameraTransform;

    [SerializeField] PlaybackTimeTo3DVoicePositionMapper timeToPositionMapper;

    [SerializeField] Measure3DBoundaries boundaries;

    /// <summary>
    /// Four half-note steps, added to every note height in GetNoteVerticalPosition.
    /// </summary>
    public static readonly float MinimapOffsetY = 4 * VoiceBlocks.HalfNoteStepInCoordinates;

    /// <summary>
    /// Frame count of a page-step move, also used as the look-ahead step count in
    /// GetHighestVisibleIndex.
    /// </summary>
    const Int NumberOfStepsOnCameraMovement = 30;

    // Parameters for camera movement easing function //
    const Single SigmoidAbsEdge = 4f;

    const Single CameraSpanDistanceMultiplier = 3.1f;

    /// <summary>
    /// Viewport x at or beyond which the ball counts as off screen, so the right 15 percent of the
    /// view triggers a page step.
    /// </summary>
    const Single BallOffScreenViewPortThreshold = 0.85f;

    const float LookAheadCameraOffset = 0.2f;

    /// <summary>
    /// Camera depth offset in world units; GetVerticalOffset may lower it so the lowest note stays
    /// under NoteBlockTopMargin.
    /// </summary>
    Single optimalNoteCenterPosition = 4; // <- As this seems to be the ordinary minimum for notes, it seems the optimal number

    const float EdgeMarginLarge = 1.15f;

    const float EdgeMarginDefault = 1.0645f;

    const float NoteBlockTopMargin = 11.5f; // End of 2 lines of lyrics

    /// <summary>
    /// Z of single-line lyrics; GetVerticalOffset raises it by the new offset whenever it lowers
    /// that offset.
    /// </summary>
    Single lyricsOnOneLineZPos = -14;

    TimeSpan playbackPosition;

    ExerciseData exerciseData;

    readonly CompositeDisposable subscriptions = new CompositeDisposable();

    EvaluationEventsState voiceNoteHelper;

    /// <summary>
    /// While true, Update returns at once and the camera stays where it is.
    /// </summary>
    Boolean cameraStopped;

    Single screenWorldWidth;

    /// <summary>
    /// Horizontal look-ahead in world units, 30 percent of the screen width, set by
    /// SetCameraLookAhead.
    /// </summary>
    Single cameraPositionLookaheadPositionOffset;

    /// <summary>
    /// World x positions where a page step may stop; Array.BinarySearch in GetCameraJumpPosition
    /// needs them in ascending order.
    /// </summary>
    Single[] cameraPositions;

    Single measureWidth;

    /// <summary>
    /// Bars that fit the screen; an odd count shifts every jump target half a measure to the left.
    /// </summary>
    Int32 numDisplayedBars;

    /// <summary>
    /// World x of the next event; Update compares the screen centre with it to choose between
    /// following playback and paging.
    /// </summary>
    Single nextEventPos;

    /// <summary>
    /// False pins the camera to playback every frame; true enables following and paging.
    /// </summary>
    Boolean cameraPageMovement;

    /// <summary>
    /// Set while a CameraMovement coroutine runs, so no second one starts until it finishes.
    /// </summary>
    Boolean movingCamera;

    /// <summary>
    /// MIDI note placed at vertical zero before MinimapOffsetY is added.
    /// </summary>
    Single exerciseCenterNote;

    [Inject]
    public void Initialize(IObservable<ExerciseData> exerciseDataObservable, EvaluationEventsState noteHelper)
    {
        // Keeps only the latest emitted exercise; Start reads exerciseData, so at least one
        // emission must come first.
        subscriptions.Add(exerciseDataObservable.Subscribe(data => { this.exerciseData = data; }));

        voiceNoteHelper = noteHelper;
    }

    void Start()
    {
        exerciseCenterNote = voiceNoteHelper.GetCenterNoteBetweenMinAndMaxNotes();

        // The screen width is needed first, because the bar estimate and the seconds-to-width
        // scale both divide it.
        screenWorldWidth = GetScreenWorldWidth();

        var estimatedOneMeasureDurationInSeconds = GetMeasureMedianDuration();

        numDisplayedBars = timeToPositionMapper.EstimateOptimalNumberOfBars(estimatedOneMeasureDurationInSeconds, screenWorldWidth);

        var oneSecondInWidth = GetOneSecondInWidth(estimatedOneMeasureDurationInSeconds);

        timeToPositionMapper.CreateDefaultLinearMapping(oneSecondInWidth);

        // Uses the linear mapping just created; the measure width taken from these stops drives
        // the half-measure shift for odd bar counts.
        cameraPositions = timeToPositionMapper.CalculateLinearCameraMovementPositions(oneSecondInWidth);

        measureWidth = GetMeasureWidth(cameraPositions);

        var nextEvent = exerciseData.FindFirstEventAtOrAfter(TimeSpan.Zero);

        // Takes the first event's end time here, while UpdateNextEventPosition later uses an
        // event's start time.
        nextEventPos = timeToPositionMapper.GetPosition(nextEvent.Time.End);

        SetCameraLookAhead();

        SetVerticalOffset();
    }

    /// <summary>
    /// Raises the camera offset when the lowest note would reach NoteBlockTopMargin. E.g. a bottom
    /// note at 9 with offset 4 gives 13 ≥ 11.5, so the offset becomes 11.5 − 9 = 2.5 and the lyrics
    /// Z goes from −14 to −11.5. The lowered offset stays in the field for later calls.
    /// </summary>
    Single GetVerticalOffset()
    {
        Int32 bottomNote = 0, 
              topNote = 0;

        voiceNoteHelper.GetMinAndMaxNoteValues(ref bottomNote, ref topNote);

        exerciseCenterNote = voiceNoteHelper.GetCenterNoteBetweenMinAndMaxNotes();

        Single bottomNoteVerticalPosition = GetNoteVerticalPosition(bottomNote);

        Boolean lyricsMovedUpTooMuch = bottomNoteVerticalPosition + optimalNoteCenterPosition >= NoteBlockTopMargin;

        if (lyricsMovedUpTooMuch) 
        { 
            optimalNoteCenterPosition = NoteBlockTopMargin - bottomNoteVerticalPosition; 
            
            lyricsOnOneLineZPos = lyricsOnOneLineZPos + optimalNoteCenterPosition;
        }

        return optimalNoteCenterPosition;
    }

    public Single GetLyricsOnOneLinePosition()
    {
        return lyricsOnOneLineZPos;
    }

    /// <summary>
    /// E.g. MIDI 64 with centre 60 gives (64 − 60) × step + 4 × step = 8 half-note steps above
    /// zero.
    /// </summary>
    public Single GetNoteVerticalPosition(Int32 MidiNote)
    {
        return (MidiNote - exerciseCenterNote) * VoiceBlocks.HalfNoteStepInCoordinates + MinimapOffsetY;
    }

    /// <summary>
    /// The camera's local z becomes the negated offset, e.g. offset 4 gives z −4.
    /// </summary>
    void SetVerticalOffset()
    {
        Single verticalOffset = GetVerticalOffset();

        Vector3 cameraPosition = main3DCameraTransform.localPosition;

        cameraPosition.z = -verticalOffset;

        main3DCameraTransform.localPosition = cameraPosition;
    }

    /// <summary>
    /// Derives the typical measure length from consecutive boundary times and returns their median.
    /// A pair counts only if its start is above zero seconds, some event starts between the two
    /// boundaries, and the difference is positive. E.g. boundaries 0, 2, 4.1 and 6 with events in
    /// each measure give durations 2.1 and 1.9, because the pair starting at 0 is skipped.
    /// </summary>
    Single GetMeasureMedianDuration()
    {
        var measureTimeSpans = boundaries.GetMeasureTimeSpans();
        
        List<Double> measureDurations = new List<Double>();
        
        for (Int32 i = 1; i < measureTimeSpans.Length; i++)
        {
            if (measureTimeSpans[i - 1].TotalSeconds > 0) 
            {
                if (timeToPositionMapper.DoEventsStartBetweenTimeSpans(measureTimeSpans[i - 1], measureTimeSpans[i])) 
                { 
                    double duration = measureTimeSpans[i].TotalSeconds - measureTimeSpans[i - 1].TotalSeconds; 
            
                    if(duration > 0) 
                    {
                        measureDurations.Add(duration);
                    }
                }
            }
        }

        return (Single) ScoreWithAudioAligner.GetMedian(measureDurations.ToArray());
    }

    /// <summary>
    /// The width of the last stop interval; an array with fewer than two entries throws
    /// IndexOutOfRangeException.
    /// </summary>
    public Single GetMeasureWidth(Single[] positions)
    {
        return positions[positions.Length - 1] - positions[positions.Length - 2];
    }

    public void SetPlaybackPosition(TimeSpan position)
    {
        this.playbackPosition = position;
    }

    Single GetCameraDistance()
    {
        return this.MGP3DCameraRotator.VoiceCameraDistance;
    }

    /// <summary>
    /// Projects the viewport's bottom-left and bottom-right corners at the rotator's voice distance
    /// and returns their absolute x gap.
    /// </summary>
    public Single GetScreenWorldWidth()
    {
        Vector3 cameraLowerLeftCorner = Camera.ViewportToWorldPoint(new Vector3(0f, 0f, GetCameraDistance()));

        return Math.Abs(Camera.ViewportToWorldPoint(new Vector3(1f, 0f, GetCameraDistance())).x - cameraLowerLeftCorner.x);
    }

    /// <summary>
    /// E.g. a 20-unit screen, 2-second measures and 4 bars give 20 / (2 × 4) = 2.5 world units per
    /// second.
    /// </summary>
    public Single GetOneSecondInWidth(Single estimatedOneMeasureDurationInSeconds)
    {
        return screenWorldWidth / (estimatedOneMeasureDurationInSeconds * numDisplayedBars);
    }

    public void SetCameraStopped(Boolean stop)
    {
        this.cameraStopped = stop;
    }

    /// <summary>
    /// Fixed mode re-pins the camera to playback plus look-ahead every frame. Page mode follows
    /// playback until the screen centre reaches the next event, then leaves the camera still until
    /// the ball leaves viewport x (0, 0.85).
    /// </summary>
    void Update()
    {
        if (cameraStopped) return;

        // If the camera movement mode is page fixed mode: //
        if (!cameraPageMovement) // Fixed mode
        {
            SetCameraToPlaybackPosition(TimeSpan.Zero);
        }

        else // Page movement mode
        {
            // Calculate x-coordinate for the center of the screen
            Single cameraLeftEdge = Camera.ViewportToWorldPoint(new Vector3(0.5f, 0f, GetCameraDistance())).x;

            // The coordinate of the middle of the screen is at or beyond the estimated position of the next event
            Boolean EventsAreInTheViewport = cameraLeftEdge >= nextEventPos;

            // The screen centre is still left of the next event, so the camera keeps tracking
            // playback.
            if (!EventsAreInTheViewport)
            {
                FollowPlayback();
            }

            else
            {
                Boolean ballIsOnScreen = IsBallOnScreen();

                // The ball reached the right trigger zone or left the view, so the camera steps to
                // a later stop.
                if (!ballIsOnScreen)
                {
                    UpdateCameraPositionStep();
                }
            }
        }
    }

    /// <summary>
    /// While the ball is right of the screen centre, the camera eases over 10 frames towards
    /// playback plus twice the look-ahead. Otherwise it refreshes the next event position and snaps
    /// to playback plus one look-ahead.
    /// </summary>
    void FollowPlayback()
    {
        // If the x-coordinate of the ball is greater than the middle of the screen:
        if (ball.localPosition.x > Camera.ViewportToWorldPoint(new Vector3(0.5f, 0f, GetCameraDistance())).x) // Smooth movement
        {
            Single cameraLookAheadPosition = timeToPositionMapper.GetPosition(playbackPosition) + cameraPositionLookaheadPositionOffset * 2; 

            IEnumerator cameraMovement = CameraMovement(cameraLookAheadPosition, 10);

            // An iterator runs nothing until it is started, so creating it while a move is running
            // has no effect.
            if (!movingCamera) 
            { 
                movingCamera = true; 
                
                StartCoroutine(cameraMovement); 
            }
        }

        else // Sudden camera switch
        {
            // Refreshing nextEventPos before snapping lets Update switch to paging once the centre
            // passes the new event.
            UpdateNextEventPosition();

            SetCameraToPlaybackPosition(TimeSpan.Zero);
        }
    }

    Boolean IsBallOnScreen()
    {
        // Viewport x is 0 at the left edge and 1 at the right edge.
        Single ballX = Camera.WorldToViewportPoint(ball.localPosition).x;

        // True only for x strictly between 0 and 0.85; at 0.85 or above, or at or below 0, the
        // result is false and Update pages.
        Boolean ballFarLeftOfScreen = ballX < BallOffScreenViewPortThreshold && ballX > 0;

        return ballFarLeftOfScreen;
    }

    public void SetCameraInitialPosition()
    {
        // camera follows the ball initially
        SetCameraPositionX(ball.localPosition.x);
    }

    /// <summary>
    /// Eases over 30 frames to the furthest stop that keeps the ball visible. When no stop beyond
    /// the ball's stop qualifies, it eases to playback plus look-ahead instead.
    /// </summary>
    public void UpdateCameraPositionStep()
    {
        Single? cameraJumpPosition = GetCameraJumpPosition();

        if (!cameraJumpPosition.HasValue)
        {
            cameraJumpPosition = timeToPositionMapper.GetPosition(playbackPosition) + cameraPositionLookaheadPositionOffset; // LookAhead margin, makes ball not so close to right margin
        }

        IEnumerator cameraMovement = CameraMovement(cameraJumpPosition.Value, NumberOfStepsOnCameraMovement);

        if (!movingCamera) 
        { 
            movingCamera = true; 
            
            StartCoroutine(cameraMovement); 
        }
    }

    Single? GetCameraJumpPosition()
    {
        Single ballX = ball.localPosition.x;

        // Moves to closest prior element
        Int32 closestIndex = Array.BinarySearch(cameraPositions, ballX);
        // BinarySearch returns the complement of the insertion index on a miss. E.g. stops 0, 10
        // and 20 with ball x 15 give −3, which resolves to index 1, the stop at 10.
        closestIndex = GetNonNegativePriorElementIndex(closestIndex);
        
        Int32 highestVisibleIndex = GetHighestVisibleIndex(closestIndex);

        // New position is not high enough
        if (highestVisibleIndex == closestIndex)
        {
            // Returning null makes UpdateCameraPositionStep fall back to the playback-based
            // target.
            return null;
        }

        Single cameraJumpPosition = cameraPositions[highestVisibleIndex];

        // E.g. 3 bars with a measure width of 6 move the target 3 units left.
        if (numDisplayedBars % 2 != 0) // Half measure position to the left if odd number of bars are displayed
        {
            cameraJumpPosition -= measureWidth / 2;
        }

        return cameraJumpPosition;
    }

    /// <summary>
    /// Keeps an exact match index; otherwise takes the element before the insertion point, clamped
    /// to 0 when the value is below every stop.
    /// </summary>
    static Int32 GetNonNegativePriorElementIndex(Int32 closestIndex)
    {
        if (closestIndex < 0)
        {
            closestIndex = Math.Max(~closestIndex - 1, 0);
        }

        return closestIndex;
    }

    /// <summary>
    /// Walks the stops upward from closestIndex and keeps the last one whose left screen edge is
    /// still at or left of the ball's projected x. The loop stops at the first stop that would
    /// leave the ball beyond the left edge. If that happens on the first index, the result stays 0.
    /// </summary>
    Int32 GetHighestVisibleIndex(Int32 closestIndex)
    {
        Int32 highestVisibleIndex = 0;
        Single currentBallXPos = ball.localPosition.x;
        Single futureBallXPos;
        Single cameraXPos;
        Int32 numExtraTerms = NumberOfStepsOnCameraMovement;
        Single leftEdgePos;

        for (Int32 index = closestIndex; index < cameraPositions.Length; index++)
        {
            cameraXPos = cameraPositions[index];

            if (numDisplayedBars % 2 != 0) // Half measure position to the left if odd number of bars are displayed
            {
                Single currentMeasureWidth = measureWidth;

                Single tempMeasureWidth = currentMeasureWidth / 2;

                cameraXPos = cameraXPos - tempMeasureWidth;
            }

            // E.g. fixedDeltaTime 0.02 and speed 2.5 add 30 × 0.02 × 2.5 = 1.5 to the ball x; the
            // value is the same on every iteration.
            futureBallXPos = currentBallXPos + (float)(numExtraTerms * Time.fixedDeltaTime * timeToPositionMapper.speeds[0]);

            // Left edge of a camera centred on this stop.
            leftEdgePos = cameraXPos - screenWorldWidth / 2;

            if (futureBallXPos < leftEdgePos)
            {
                break;
            }

            highestVisibleIndex = index;
        }

        return highestVisibleIndex;
    }

    /// <summary>
    /// Eases the camera x from its current value to the target over numExtraTerms frames, then
    /// snaps it to the target exactly. Afterwards it refreshes the next event position and clears
    /// movingCamera.
    /// </summary>
    IEnumerator CameraMovement(Single cameraFinalPositionX, Int32 numExtraTerms=30)
    {
        var cameraStartPositionX = main3DCameraTransform.localPosition.x;

        var finalDist = (cameraFinalPositionX - cameraStartPositionX);

        var normConst = 1f / (Time.fixedDeltaTime * numExtraTerms);

        for (var i = 0; i < numExtraTerms; i++)
        {
            // The time argument reduces to i / numExtraTerms, so with 30 steps it runs 0, 1/30, …
            // 29/30 and never reaches 1 inside the loop.
            var normDist = (Single) MathExtensions.GetSigmoid(Time.fixedDeltaTime * normConst * i, SigmoidAbsEdge);
            
            var cameraPositionX = cameraStartPositionX + normDist * finalDist;

            SetCameraPositionX(cameraPositionX);

            // One step per rendered frame, so 30 steps last 30 frames whatever the frame time.
            yield return null;
        }

        // Extra terms solved float arithmetic and or serialization issues that caused ball rushing offscreen at page turn
        SetCameraPositionX(cameraFinalPositionX); 
        
        UpdateNextEventPosition();

        // Cleared only here, so a stopped or destroyed coroutine leaves movingCamera set and
        // blocks later moves.
        movingCamera = false;
    }

    void UpdateNextEventPosition()
    {
        nextEventPos = timeToPositionMapper.GetPosition(exerciseData.FindFirstEventAtOrAfter(playbackPosition).Time.Start);
    }

    /// <summary>
    /// Maps the viewport's left and right x to playback times and reports whether any event starts
    /// between them.
    /// </summary>
    Boolean DoesTheViewportHaveEvents()
    {
        Single cameraLowerLeftCornerX = Camera.ViewportToWorldPoint(new Vector3(0f, 0f, GetCameraDistance())).x;
        Single cameraLowerRightCornerX = Camera.ViewportToWorldPoint(new Vector3(1f, 0f, GetCameraDistance())).x;

        // Calculate the timespan for that
        TimeSpan cameraLeftEdgeTime = timeToPositionMapper.GetPlaybackTimeForPosition(cameraLowerLeftCornerX);
        
        TimeSpan cameraRightEdgeTime = timeToPositionMapper.GetPlaybackTimeForPosition(cameraLowerRightCornerX);

        // did events start during that time span
        Boolean EventsAreInTheViewport = timeToPositionMapper.DoEventsStartBetweenTimeSpans(cameraLeftEdgeTime, cameraRightEdgeTime);

        return EventsAreInTheViewport;
    }

    /// <summary>
    /// E.g. if playback plus timeShift maps to x 40 and the look-ahead is 6, the camera x becomes
    /// 46.
    /// </summary>
    public void SetCameraToPlaybackPosition(TimeSpan timeShift)
    {
        Single playbackSpanEndPosition = timeToPositionMapper.GetPosition(playbackPosition + timeShift);

        SetCameraPositionX(playbackSpanEndPosition + cameraPositionLookaheadPositionOffset);
    }

    void SetCameraPositionX(Single x)
    {
        // Camera is continuously tracking playback position
        main3DCameraTransform.SetLocalPositionX(x);
    }

    /// <summary>
    /// E.g. a 20-unit screen gives a look-ahead of 6 units.
    /// </summary>
    public void SetCameraLookAhead()
    {
        // Camera look ahead margin
        Single cameraLookAheadOffset = 0.3f * GetScreenWorldWidth();

        cameraPositionLookaheadPositionOffset = cameraLookAheadOffset;
    }
}

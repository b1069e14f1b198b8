using DG.Tweening;
using Drasaren;
using System;
using System.Collections.Generic;using UnityEngine;
using UnityEngine.UI;
using Drasaren.WelEvaluator;

/// <summary>
/// Visualizes singing as a bubble bouncing up and down inside the TV's screen.
/// </summary>
public class VoiceRangeVisualizer : MonoBehaviour
{
    /// <summary>
    /// Contains the different indicator smileys.
    /// </summary>
    private enum IndicatorSmiley
    {
        /// <summary>
        /// The indicator with a smile on it.
        /// </summary>
        Smile,

        /// <summary>
        /// The indicator with a real laugh on it.
        /// </summary>
        Laugh,

        /// <summary>
        /// The indicator with a big laugh on it.
        /// </summary>
        BigLaugh
    }

    /// <summary>
    /// Contains the different evaluation options.
    /// </summary>
    private enum RangeEvaluation
    {
        /// <summary>
        /// The checking of the high notes of the voice range.
        /// </summary>
        HighPitch,

        /// <summary>
        /// The checking of the low notes of the voice range.
        /// </summary>
        LowPitch,

        /// <summary>
        /// Before checking starts, say 'Hello' to initiate.
        /// </summary>
        SayHello
    }

    #region Constants

    /// <summary>
    /// The minimum MIDI difference from which the glide value will be calculated.
    /// In this way, small differences (for ex. 1.8) will be bigger and they will be visible on the TV screen.
    /// </summary>
    private const float MinPitchGlideSizeMidi = 3;

    /// <summary>
    /// The time in which to show a glide.
    /// </summary>
    private const float AdjustTime = 0.2f;

    /// <summary>
    /// Minimum time to stay on range limit in order to start shaking the indicator.
    /// </summary>
    private const float TimeOnRangeLimitToStartShaking = 0.5f;

    /// <summary>
    /// Time kid needs to hold the pitch in order to complete the task.
    /// </summary>
    private const float HoldPitchTimeToComplete = 0.8f;

    /// <summary>
    /// Get indicator to the range limit value.
    /// </summary>
    private const float AnimationTime = 0.8f;
    
    /// <summary>
    /// The success message text for 'go lower' evaluation.
    /// </summary>
    private const string SuccessMessageText1 = "Good job!";

    /// <summary>
    /// The success message text for 'go higher' evaluation.
    /// </summary>
    private const string SuccessMessageText2 = "Yesss!";

    /// <summary>
    /// The indicator's percentage that needs to be reached to be considered as 'Range Limit Reached'.
    /// </summary>
    private const int RangeLimitReachedPercentage = 90;

    /// <summary>
    /// How similar the kid needs to it an 'h' in "Hello" sung constantly in a single note.
    /// </summary>
    private const float HelloActivityThreshold = 0.9f;

    #endregion Constants

    #region Serialized Fields

    /// <summary>
    /// The indicator icon rect transform.
    /// </summary>
    [SerializeField]
    private RectTransform indicatorRectTransform;

    /// <summary>
    /// The congrat message rect transform.
    /// </summary>
    [SerializeField]
    private RectTransform successMessageRectTransform;

    /// <summary>
    /// The congrat message label.
    /// </summary>
    [SerializeField]
    private Text successMessageLabel;
    
    /// <summary>
    /// The congrat message label.
    /// </summary>
    [SerializeField]
    private Text indicatorLabel;

    /// <summary>
    /// The indicator icon image.
    /// </summary>
    [SerializeField]
    private Image indicatorImage;

    /// <summary>
    /// Sprites of the indicator in the different sizes for the laughing animation.
    /// By default it's 0 - smile, 1 - laugh, 2 - yell.
    /// </summary>
    [SerializeField]
    private Sprite[] faces;

    /// <summary>
    /// The glow rect transform.
    /// </summary>
    [SerializeField]
    private RectTransform glowRectTransform;

    /// <summary>
    /// The trail icon rect transform.
    /// </summary>
    [SerializeField]
    private RectTransform trailRectTransform;

    /// <summary>
    /// The visualizer's representation of the range limit high.
    /// </summary>
    [SerializeField]
    private VoiceRangeLimit rangeTopLimit;
    
    /// <summary>
    /// The visualizer's representation of the range limit low.
    /// </summary>
    [SerializeField]
    private VoiceRangeLimit rangeBottomLimit;
    
    /// <summary>
    /// Top alignment position to align rangeTopLimit with.
    /// </summary>
    [SerializeField]
    private Transform topAlignmentPosition;

    /// <summary>
    /// Bottom alignment position to align rangeTopLimit with.
    /// </summary>
    [SerializeField]
    private Transform bottomAlignmentPosition;

    #endregion Serialized Fields

    #region Private Fields

    private readonly Vector3 indicatorShrinkScale = new Vector3(1.1f, 1.1f, 1);
    
    private readonly Vector3 indicatorGrowScale = new Vector3(1.25f, 1.25f, 1);
    
    /// <summary>
    /// The indicator's target scale defined by the current animations being performed.
    /// </summary>
    private Vector3 indicatorScaleTarget; 
    
    /// <summary>
    /// The initial y position.
    /// </summary>
    private Vector3 indicatorStartPosition;
    
    /// <summary>
    /// The type of evaluation currently being handled.
    /// </summary>
    private RangeEvaluation currentEvaluation = RangeEvaluation.LowPitch;

    /// <summary>
    /// Whether to include the 'hello' initiation task.
    /// </summary>
    private bool includeHello;

    /// <summary>
    /// The time in which the indicator stayed at the given range limit.
    /// </summary>
    private DateTime startTime; 
    
    /// <summary>
    /// Whether the indicator reached the range limit.
    /// </summary>
    private bool onRangeLimit;

    /// <summary>
    /// Whether the indicator is currently shaking.
    /// </summary>
    private bool shaking;

    /// <summary>
    /// The action to call once the calibration is completed.
    /// </summary>
    private Action<int, int> calibrationCompleted;

    /// <summary>
    /// The action to call once the current task or phase is completed.
    /// </summary>
    private Action taskCompletedCallback;
    
    /// <summary>
    /// Whether the voice currently listening to the kid's voice.
    /// </summary>
    private bool listening = true;

    /// <summary>
    /// The segment in which the note is active and we should evaluate the range.
    /// </summary>
    private VoiceActiveSegment activeSegment = null;

    /// <summary>
    /// Whether the active segment has ended and we need to send an update for that.
    /// </summary>
    private bool needToReportActiveSegmentEnd;
     
    /// <summary>
    /// The range, in pixels, that are available to move in the visual representation.
    /// </summary>
    private float visualRange;

    /// <summary>
    /// Pitch value that represents 0% in the visualizer.
    /// We always start with the initial range from kid's voice, but we can adjust it by checking kid's voices in data feedback.
    /// </summary>
    private int minMidiValue; // which represents the bottom point
    
    /// <summary>
    /// Pitch value that represents 100% in the visualizer.
    /// We always start with the initial range from kid's voice, but we can adjust it by checking kid's voices in data feedback.
    /// </summary>
    private int maxMidiValue; // which represents the top point

    #endregion Private Fields
    
    /// <summary>
    /// Gets or sets a value indicating whether the visualizer is waiting for the calling code to perform a task.
    /// </summary>
    /// <value> Whether the visualizer is waiting for the calling code to perform a task. </value>
    public bool WaitingForTask
    {
        get { return waitingForTask; }
        set
        {
            waitingForTask = value;

            // Whether we hide/show the label
            indicatorLabel.gameObject.SetActive(!value);
        }
    }
    private bool waitingForTask;

    #region Public Methods

    /// <summary>
    /// Resets the UI indicator.
    /// </summary>
    public void ResetUI(Action<int, int> completedCallback)
    {
        // if not a connected callback, connect it
        if (calibrationCompleted != completedCallback)
        {
            // Delegate equality compares target and method, so re-passing the same handler keeps
            // it.
            calibrationCompleted = completedCallback;
        }

        ResetIndicator(string.Empty);
    }

    /// <summary>
    /// Registers to get a notification whenever the range check is succeeded.
    /// </summary>
    public void RegisterTaskCallback(Action onTaskCompleted)
    {
        taskCompletedCallback = onTaskCompleted;
    }

    /// <summary>
    /// Starts the activity with the assumption that we are waiting for the
    /// </summary>
    public void StartWithHello()
    {
        // The glow and both limits stay hidden until the greeting is heard.
        glowRectTransform.gameObject.SetActive(false);
        currentEvaluation = RangeEvaluation.SayHello;
        includeHello = true;

        rangeBottomLimit.Reset(false);
        rangeTopLimit.Reset(false);
    }

    /// <summary>
    /// Sets the starting midi values to calculate the range limit positions.
    /// </summary>
    public void StartingRangePoint(int midiPitch, int maxMidiPitch)
    {
        minMidiValue = midiPitch;
        maxMidiValue = maxMidiPitch;
    }

    private void UpdateRange(VoiceActiveSegment voiceActiveSegment)
    {
        float pitch = voiceActiveSegment.LatestMidi;
        // Math.Round rounds halves to even by default, so 60.5 becomes 60 and 61.5 becomes 62.
        int roundedPitch = (int)Math.Round(pitch); // MIDI is always a whole number, so we don't have to check the midi value minor range

        int octave = MidiUtilities.GetMidiNoteOctave(roundedPitch);
        string pitchName = NoteNames.MidiNoteToCommonNoteName(roundedPitch) + octave;

        bool hasAdjustedRange = false;

        float duration = voiceActiveSegment.TotalDuration;
        // Update the bottom note
        if (currentEvaluation == RangeEvaluation.LowPitch && pitch < minMidiValue && duration > AdjustTime) // if lower than the known range
        {
            minMidiValue = roundedPitch;

            rangeBottomLimit.NoteLabel = pitchName;
            hasAdjustedRange = true;
        }

        // Update the top note
        if (pitch > maxMidiValue && duration > AdjustTime) // if higher than the known range
        {
            // Unlike the bottom, the top can be extended in both phases.
            maxMidiValue = roundedPitch;

            rangeTopLimit.NoteLabel = pitchName;
            hasAdjustedRange = true;
        }

        // If we already adjusted the range we don't need to refit it to the extremities
        if (!hasAdjustedRange && voiceActiveSegment.LatestMidiHoldDuration > TimeOnRangeLimitToStartShaking)
        {
            // Once a note is held past 0.5 s, the limit for the current phase snaps to it if the
            // note is nearer that limit. This can shrink the range. Example: with min 55 and max
            // 67, holding 64 in HighPitch sets max to 64, because 3 < 9.
            float topValueTemp = maxMidiValue - roundedPitch;
            float bottomValueTemp = roundedPitch - minMidiValue;

            switch (currentEvaluation)
            {
                case RangeEvaluation.HighPitch:
                    if (topValueTemp < bottomValueTemp)
                    {
                        maxMidiValue = roundedPitch;

                        rangeTopLimit.NoteLabel = pitchName;
                    }
                    break;
                
                case RangeEvaluation.LowPitch:
                    if (bottomValueTemp < topValueTemp)
                    {
                        minMidiValue = roundedPitch;

                        rangeBottomLimit.NoteLabel = pitchName;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Resets the meter.
    /// </summary>
    public void ResetMeter()
    {
        if (includeHello)
        {
            currentEvaluation = RangeEvaluation.SayHello;
            rangeBottomLimit.Reset(false);
            glowRectTransform.gameObject.SetActive(false);
        }
        else
        {
            currentEvaluation = RangeEvaluation.LowPitch;            
            rangeBottomLimit.Reset(true);
        }

        rangeTopLimit.Reset(false);

        // Reset success message
        successMessageLabel.gameObject.SetActive(false);
        successMessageLabel.text = SuccessMessageText1;
        // The message starts enlarged and scales down to 1 when a limit succeeds.
        successMessageRectTransform.localScale = Vector3.one * 2f;

        shaking = false;
        onRangeLimit = false;

        needToReportActiveSegmentEnd = false;

        listening = true;

        indicatorRectTransform.gameObject.SetActive(true);
        indicatorLabel.gameObject.SetActive(true);

        startTime = DateTime.UtcNow;

        // Placed on the bottom limit even when greeting first, while the glow is hidden.
        glowRectTransform.position = rangeBottomLimit.IndicatorPosition;
    }

    /// <summary>
    /// Resets the UI indicator elements.
    /// </summary>
    /// <param name="noteName">The name of the note to display over indicator visualizer.</param>
    public void ResetIndicator(string noteName)
    {
        indicatorImage.sprite = faces[(int)IndicatorSmiley.Smile];
        // The tween's completion clears onRangeLimit 1.2 s later. The check below still sees the
        // current value.
        indicatorRectTransform.DOAnchorPosY(indicatorStartPosition.y, 1.2f).OnComplete(() => onRangeLimit = false);
        indicatorLabel.rectTransform.DOAnchorPosY(indicatorStartPosition.y, 1.2f);
        trailRectTransform.DOAnchorPosY(indicatorStartPosition.y, 1.2f);
        indicatorLabel.text = noteName;
        startTime = DateTime.UtcNow;  // set the waiting time to now 

        trailRectTransform.DOScaleY(0, 0.3f);
        needToReportActiveSegmentEnd = false;

        if (onRangeLimit)
        {
            indicatorImage.sprite = faces[(int)IndicatorSmiley.Laugh];
        }
        else
        {
            indicatorImage.sprite = faces[(int)IndicatorSmiley.Smile];
        }
    }

    /// <summary>
    /// Updates the midi value.
    /// </summary>
    public void UpdateMidiValue(VoiceActiveSegment voiceActiveSegment, string indicatorNoteName, float activityLevel)
    {
        if (!listening || waitingForTask)
            return;
        
        float pitch = voiceActiveSegment.LatestMidi;

        // The kid needs to sing 'Hello' in order to start the range check
        if (currentEvaluation == RangeEvaluation.SayHello)
        {
            if (activityLevel > HelloActivityThreshold)
            {                
                // The epsilon makes the ceiling exceed the floor even for a whole pitch. Example:
                // 60.0 gives 60 and 61, and 60.4 also gives 60 and 61.
                StartingRangePoint(Mathf.FloorToInt(pitch), Mathf.CeilToInt(pitch + MathConstants.sqrtEpsilon));

                currentEvaluation = RangeEvaluation.LowPitch;

                rangeBottomLimit.Reset(true);
                glowRectTransform.gameObject.SetActive(true);

                // notify that the task has completed
                if (taskCompletedCallback != null)
                {
                    taskCompletedCallback();
                }
            }

            return;
        }

        UpdateRange(voiceActiveSegment);
             
        // Offset from where this segment began, not from an absolute pitch. Each new segment
        // starts the indicator at zero again.
        float fitPitchSigned = pitch - voiceActiveSegment.StartMidi;

        // sing above startPitch[+] or below startPitch[-]
        float visualMaxRange;
        if (fitPitchSigned >= 0)
        {
            visualMaxRange = maxMidiValue - voiceActiveSegment.StartMidi; // calculate the max distance that can be sung (limit is known from the initial range check)
        }
        else
        {
            visualMaxRange = voiceActiveSegment.StartMidi - minMidiValue;
        }

        // Converts semitones from the segment's start note into pixels. The divisor is never below
        // MinPitchGlideSizeMidi, so narrow spans still produce visible movement. Example: start
        // 60, max 64, pitch 62 and visualRange 400 give 2 * 400 / 4 = 200 px.
        float fitPitchSignedToVisual = fitPitchSigned * visualRange / Mathf.Max(visualMaxRange, MinPitchGlideSizeMidi); // convert MIDI value to pixel value
        // visualRange spans both limits, but the result is clamped to each limit's own y. With
        // limits at ±200, the 200 px from the example already sits on the top limit, halfway
        // through the MIDI span.
        fitPitchSignedToVisual = Mathf.Clamp(fitPitchSignedToVisual, rangeBottomLimit.TargetPosition.y, rangeTopLimit.TargetPosition.y); // clamp to the length of the visual trail

        // move the indicator image according to current pitch
        indicatorRectTransform.DOLocalMoveY(fitPitchSignedToVisual, AnimationTime);
        indicatorLabel.rectTransform.DOAnchorPosY(fitPitchSignedToVisual, AnimationTime);
        trailRectTransform.DOAnchorPosY(fitPitchSignedToVisual, AnimationTime);

        indicatorLabel.text = indicatorNoteName;

        // After a greeting or initialization, max is at least min + 1, so this only triggers if
        // the range collapses later.
        if (minMidiValue == maxMidiValue) return; // will not proceed if the kid is evaluated for a single note only

        // check if the indicator touched the limit
        // update indicator's behavior if so (shaking, morphing into laugh, etc.)
        float waitingTime = 0f;
        // Distance measured against half of visualRange, so the limits are taken as roughly
        // symmetric around zero. Example: y = 185 with visualRange 400 gives 92.5%, which is past
        // the 90% threshold.
        float limitPercentage = (Mathf.Abs(fitPitchSignedToVisual) * 100) / (visualRange / 2f);

        // startTime is renewed on every frame below the threshold, so waitingTime counts only time
        // held continuously near a limit.
        if (limitPercentage > RangeLimitReachedPercentage)
        {
            waitingTime = (float) (DateTime.UtcNow - startTime).TotalSeconds;
            onRangeLimit = true;
        }
        else
        {
            startTime = DateTime.UtcNow;
        }

        // The shaking flag allows only one shake tween at a time. Its completion clears
        // onRangeLimit, so the big laugh must build up again after each shake.
        if (onRangeLimit && waitingTime > TimeOnRangeLimitToStartShaking)
        {
            trailRectTransform.DOScaleY(0, 0.3f);
            indicatorImage.sprite = faces[(int)IndicatorSmiley.BigLaugh];
            if (!shaking)
            {
                shaking = true;
                indicatorRectTransform.DOShakeAnchorPos(1f, 20, 30, 90, false, true).OnComplete(() =>
                {
                    onRangeLimit = false;
                    shaking = false;
                }); 
            }
        }
        else
        {
            indicatorImage.sprite = faces[(int)IndicatorSmiley.Laugh];
            // The sign flips the trail downward when the indicator is below the segment's start
            // note.
            trailRectTransform.DOScaleY(Mathf.Sign(fitPitchSignedToVisual) * 5, 0.3f);
        }
        
        // call the kid Success on the UI and update the glow, only once - after a certain amount of time spent at the range limit
        if (limitPercentage > RangeLimitReachedPercentage && waitingTime > AnimationTime / 1)
        {
            // kid can reach the limit with voice or hold it with a pedal/key
            if ((voiceActiveSegment.LatestMidiHoldDuration > HoldPitchTimeToComplete || voiceActiveSegment.SegmentHasEnded))
            {
                // Reaching success needs more than 0.8 s at the limit, plus a held note of over
                // 0.8 s or an ended segment. The direction must also match the phase, so touching
                // the wrong limit never completes it.
                bool upperNote = Mathf.Sign(fitPitchSignedToVisual) > 0; // if true we are in the upper sung note, otherwise - low note

                if (currentEvaluation == RangeEvaluation.HighPitch && upperNote)
                {
                    RangeCheck(pitch, rangeTopLimit);
                }
                else if (currentEvaluation == RangeEvaluation.LowPitch && !upperNote)
                {
                    // we did bottom one, can call completed action 
                    RangeCheck(pitch, rangeBottomLimit);

                    // show the other range limit
                    rangeTopLimit.EnableIndicator();
                }
            }
        }
    }

    /// <summary>
    /// Performs a single shake of the indicator.
    /// </summary>
    public void SingleShakeIndicator() // finish with having the indicator animate a shake
    {
        indicatorRectTransform.DOShakeAnchorPos(1f, 20, 30, 90, false, true);
    }

    /// <summary>
    /// Notifies that the range limit was reached.
    /// </summary>
    /// <param name="midiValue">The MIDI value of the range limit.</param>
    /// <param name="limit">The limit that was reached (top/bottom).</param>
    private void RangeCheck(float midiValue, VoiceRangeLimit limit)
    {
        // disallow further voice input if success is called and voice range calibration is done
        listening = false;
        // listening stays false until the success animation finishes, so voice input is ignored
        // meanwhile.
        indicatorRectTransform.gameObject.SetActive(false);
        indicatorLabel.gameObject.SetActive(false);

        // Sends the indicator back to its start position. The callback is passed in unchanged.
        ResetUI(calibrationCompleted);

        // notify that the task has completed
        if (taskCompletedCallback != null)
        {
            // Also called after the greeting, so the caller is notified once per phase.
            taskCompletedCallback();
        }

        Action callback = () =>
        {
            successMessageLabel.gameObject.SetActive(true);
            successMessageRectTransform.DOScale(Vector3.one, 1.5f).OnComplete(() =>
            {
                // If ResetMeter runs before the scale-in ends, it sets listening to true, and
                // neither branch runs.
                if (currentEvaluation == RangeEvaluation.LowPitch && !listening)
                {
                    // Call congrat message #2
                    currentEvaluation = RangeEvaluation.HighPitch;
                    successMessageLabel.gameObject.SetActive(false);
                    // Prepared while hidden and at scale 2, so the next success shrinks into view
                    // like the first.
                    successMessageLabel.text = SuccessMessageText2;
                    successMessageRectTransform.localScale = Vector3.one * 2f;

                    limit.DisableIndicator();

                    shaking = false;
                    onRangeLimit = false;
                    listening = true;
                    indicatorRectTransform.gameObject.SetActive(true);
                    // Respects a pending task rather than always showing the label.
                    indicatorLabel.gameObject.SetActive(!waitingForTask);

                    startTime = DateTime.UtcNow;

                    glowRectTransform.position = rangeTopLimit.IndicatorPosition;
                }
                else if (!listening)
                {
                    if (calibrationCompleted != null)
                    {
                        // Reported only after the high limit succeeds, with the range as refitted
                        // during both phases.
                        calibrationCompleted(minMidiValue, maxMidiValue);
                    }
                }
            });
        };

        float pitch = midiValue;
        // The label shows the pitch at the moment of success, which may differ from the stored min
        // or max.
        int roundedPitch = (int)Math.Round(pitch); // MIDI is always a whole number, so we don't have to check the midi value minor range

        int octave = MidiUtilities.GetMidiNoteOctave(roundedPitch);
        string pitchName = NoteNames.MidiNoteToCommonNoteName(roundedPitch) + octave;

        limit.NoteLabel = pitchName;
        limit.Succeeded(callback);
    }

    #endregion Public Methods

    #region Unity Methods

    /// <summary>
    /// Unity Method Start
    /// </summary>
    private void Start()
    {    
        // Captured before any tween moves the indicator. Every reset returns to this y.
        indicatorStartPosition = indicatorRectTransform.anchoredPosition;
        UpdateVisualRangeProperties(); // preserve visual range after initiation is complete

        ResetUI(calibrationCompleted);

        // Breath and Glow both read and write indicatorScaleTarget, so one loop's completion can
        // choose the other's next target.
        indicatorScaleTarget = indicatorGrowScale;
        Breath();
        Glow();

        rangeTopLimit.Reset(false);
        rangeBottomLimit.Reset(true);
    }

    /// <summary>
    /// Starts the breathing (scaling) animation of the indicator.
    /// </summary>
    private void Breath()
    {
        indicatorRectTransform.DOScale(indicatorScaleTarget, 1.1f).OnComplete(() =>
        {
            // Exact float comparison. It holds because a completed DOScale leaves the scale at its
            // end value.
            if (indicatorRectTransform.localScale.x == indicatorGrowScale.x)
            {
                indicatorScaleTarget = indicatorShrinkScale;
            }
            else
            {
                indicatorScaleTarget = indicatorGrowScale;
            }
            // Starts a new tween from OnComplete, not a nested call, so the loop runs for the
            // object's lifetime.
            Breath();
        }); 
    }

    private void Glow()
    {
        glowRectTransform.DOScale(indicatorScaleTarget, 0.8f).OnComplete(() =>
        {
            if (glowRectTransform.localScale.x == indicatorGrowScale.x)
            {
                indicatorScaleTarget = indicatorShrinkScale;
            }
            else
            {
                indicatorScaleTarget = indicatorGrowScale;
            }
            Glow();
        });
    }

    private void OnRectTransformDimensionsChange()
    {
        UpdateVisualRangeProperties();
    }

    /// <summary>
    /// Updates the visual range properties dynamically, according to the new anchor positions.
    /// </summary>
    private void UpdateVisualRangeProperties()
    {
        rangeTopLimit.SetPosition(topAlignmentPosition.position);
        rangeBottomLimit.SetPosition(bottomAlignmentPosition.position);

        // Assumes the top limit is above zero and the bottom below it. Example: top 180 and bottom
        // -220 give 400.
        visualRange = rangeTopLimit.TargetPosition.y + Mathf.Abs(rangeBottomLimit.TargetPosition.y);
        // During SayHello and HighPitch the glow sits on the top limit.
        glowRectTransform.position = currentEvaluation == RangeEvaluation.LowPitch ? rangeBottomLimit.IndicatorPosition : rangeTopLimit.IndicatorPosition;
    }
    
    #endregion Unity Methods

    #region Hacks

    /// <summary>
    /// Animates the indicator sliding to the top range limit.
    /// </summary>
    /// <param name="replayTime">The animation duration.</param>
    public void SlideToTop(float replayTime)
    {
        float targetY = rangeTopLimit.TargetPosition.y;
        // The big laugh appears only once the slide ends. Until then the laugh sprite set below is
        // shown.
        indicatorRectTransform.DOLocalMoveY(targetY, replayTime).OnComplete(() => indicatorImage.sprite = faces[(int)IndicatorSmiley.BigLaugh]);
        trailRectTransform.DOAnchorPosY(targetY, replayTime);
        indicatorLabel.text = string.Empty;

        // The sign of the target y decides whether the trail points up or down.
        trailRectTransform.DOScaleY(Mathf.Sign(targetY) * 5, 0.3f);

        indicatorImage.sprite = faces[(int)IndicatorSmiley.Laugh];
    }

    /// <summary>
    /// Animates the indicator sliding to the bottom range limit.
    /// </summary>
    /// <param name="replayTime">The animation duration.</param>
    public void SlideToBottom(float replayTime)
    {
        float targetY = rangeBottomLimit.TargetPosition.y;

        indicatorRectTransform.DOLocalMoveY(targetY, replayTime).OnComplete(() => indicatorImage.sprite = faces[(int)IndicatorSmiley.BigLaugh]);
        trailRectTransform.DOAnchorPosY(targetY, replayTime);
        indicatorLabel.text = string.Empty;

        trailRectTransform.DOScaleY(Mathf.Sign(targetY) * 5, 0.3f);

        indicatorImage.sprite = faces[(int)IndicatorSmiley.Laugh];
    }

    /// <summary>
    /// Handles the voice evaluation update.
    /// </summary>
    public void HandleVoiceEvaluationUpdate(VoiceEvaluationState newEvaluationState, ref bool needsInitialization, bool calibrating = false)
    {
        // Skipped frames leave all state untouched, including any pending segment-end report.
        if (newEvaluationState.IsInvalid() || calibrating) return;

        if (!listening || waitingForTask)
        {
            // Drops the pending report so a segment that ended during a pause is not reported
            // afterwards.
            needToReportActiveSegmentEnd = false;
            return;
        }

        if (activeSegment == null)
        {
            // Created already ended, the same state it is in after any silent frame.
            activeSegment = new VoiceActiveSegment(0f);
            activeSegment.EndActiveSegment();
        }

        float activityLevel = newEvaluationState.ActivityLevel;
        // Only frames above 0.7 count as voice. The greeting needs above 0.9, so it can only
        // complete on a voiced frame, never on the end report.
        bool hasActiveVoice = activityLevel > 0.7f;

        float pitch = newEvaluationState.AccurateMidiValue;
        int roundedPitch = (int)Math.Round(pitch); // MIDI is always a whole number, so we don't have to check the midi value minor range

        int octave = MidiUtilities.GetMidiNoteOctave(roundedPitch);
        string pitchName = NoteNames.MidiNoteToCommonNoteName(roundedPitch) + octave;

        if (needsInitialization)
        {
            if (hasActiveVoice)
            {
                // The caller's flag is cleared on the first voiced frame, which seeds a
                // one-semitone starting range.
                needsInitialization = false;

                StartingRangePoint(Mathf.FloorToInt(pitch), Mathf.CeilToInt(pitch + MathConstants.sqrtEpsilon));
            }
        }

        if (hasActiveVoice)
        {
            activeSegment.ActiveFrameUpdate(pitch, true);
            needToReportActiveSegmentEnd = true;
            UpdateMidiValue(activeSegment, pitchName, activityLevel);
        }
        else
        {
            activeSegment.EndActiveSegment();

            if (needToReportActiveSegmentEnd)
            {
                // One final update after the voice stops, which lets SegmentHasEnded complete a
                // limit when the child stops singing at it.
                UpdateMidiValue(activeSegment, pitchName, activityLevel);
                needToReportActiveSegmentEnd = false;
            }

            // Runs on every silent frame. It restarts the return tweens and renews startTime each
            // time.
            ResetIndicator(string.Empty);
        }
    }

    #endregion Hacks
}

/*
 * Drives the voice range calibration screen, where a pitch indicator moves between a bottom and a
 * top range limit while the user sings. The flow runs through an optional SayHello stage, then
 * LowPitch, then HighPitch. UpdateValue feeds smoothed pitch into UpdateRange, which moves the
 * limits, and holding the pitch at the matching limit long enough calls RangeCheck. RangeCheck
 * plays the success animation and either advances to HighPitch or reports the final minimum and
 * maximum through the callback given to ResetUI. Breath and Glow loop scale tweens for the
 * object's lifetime.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class VoiceRangeVisualizer : MonoBehaviour
{
    [SerializeField]
    private RectTransform indicatorRectTransform;

    [SerializeField]
    private RectTransform successMessageRectTransform;

    [SerializeField]
    private Text successMessageLabel;

    [SerializeField]
    private Text indicatorLabel; // Pitch guessed by the evaluator

    [SerializeField]
    private Image indicatorImage;

    [SerializeField]
    private Sprite[] faces;

    [SerializeField]
    private RectTransform glowRectTransform;

    [SerializeField]
    private RectTransform trailRectTransform;

    [SerializeField]
    private VoiceRangeLimit rangeTopLimit;

    [SerializeField]
    private VoiceRangeLimit rangeBottomLimit;

    private const float AnimationTime = .8f;
    private const string SuccessMessageText1 = "Good job!";
    private const string SuccessMessageText2 = "Yesss!";
    private const float AdjustTime = .2f;
    /// <summary>
    /// Distance thresholds in percent of half the visual range, checked in UpdateValue.
    /// </summary>
    private const int TopLimitReached = 90;
    private const int BottomLimitReached = 10;
    private const float HelloActivityThreshold = .8f;
    private readonly Vector3 indicatorShrinkScale = new Vector3(1.1f, 1.1f, 1);
    private readonly Vector3 indicatorGrowScale = new Vector3(1.25f, 1.25f, 1);
    /// <summary>
    /// Shared by Breath and Glow; each loop flips it when its tween finishes.
    /// </summary>
    private Vector3 indicatorScaleTarget;
    private Vector3 indicatorStartPosition;
    private bool includeHello;
    private System.DateTime startTime;
    private bool onRangeLimit;
    private bool shaking;
    private System.Action<int, int> calibrationCompleted;
    private System.Action taskCompletedCallback;
    /// <summary>
    /// Pixel span between the limits, set in Start: a top at 200 and a bottom at -200 give 400.
    /// </summary>
    private float visualRange;
    private float midRangePitchPoint, rangeProportion;
    /// <summary>
    /// sampleIndex is the next write slot of the pitch ring buffer, and lastValue is the note
    /// currently being held.
    /// </summary>
    private int sampleIndex, lastValue;
    private float elapsedAdjustTime;
    private int minMidiValue, maxMidiValue;
    private enum Evaluation
    {
        HighPitch,
        LowPitch,
        SayHello
    }
    private Evaluation currentEvaluation = Evaluation.LowPitch;
    private float[] pitchSample;
    private bool listening = true;

    [SerializeField]
    private float holdPitchTime = HelloActivityThreshold;

    public bool WaitingForTask { get; set; }

    public void ResetUI(System.Action<int, int> calibrationCompleted)
    {
        if (this.calibrationCompleted != calibrationCompleted)
        {
            this.calibrationCompleted = calibrationCompleted;
        }

        ResetIndicator(string.Empty);
    }

    public void RegisterTaskCallback(System.Action callback)
    {
        taskCompletedCallback = callback;
    }

    /// <summary>
    /// Adds the hello stage before low pitch, and ResetMeter then restarts from it as well.
    /// </summary>
    public void StartWithHello()
    {
        glowRectTransform.gameObject.SetActive(false);
        currentEvaluation = Evaluation.SayHello;
        includeHello = true;
        rangeBottomLimit.Reset(false);
        rangeTopLimit.Reset(false);
    }

    /// <summary>
    /// Seeds the limits that UpdateRange later widens or narrows.
    /// </summary>
    public void StartingRangePoint(int minMidiValue, int maxMidiValue)
    {
        this.minMidiValue = minMidiValue;
        this.maxMidiValue = maxMidiValue;

    }

    private void UpdateRange(float pitchHz)
    {
        // The incoming value is treated as a note number and rounded, so 60.4 and 59.6 both count
        // as 60.
        int midiNumber = Mathf.RoundToInt(pitchHz);
        int octave = MidiUtilities.GetMidiNoteOctave(midiNumber);

        string noteName = NoteNames.MidiNoteToCommonNoteName(midiNumber) + octave.ToString();
        // elapsedAdjustTime measures how long the same rounded note has been held, and any change
        // restarts it.
        if (midiNumber == lastValue)
        {
            elapsedAdjustTime += Time.deltaTime;
        }
        else
        {
            elapsedAdjustTime = 0;
            lastValue = midiNumber;
        }

        bool boundriesAdjusted = false;
        // The bottom limit drops only during LowPitch, but the top limit rises in any stage, after
        // 0.2 seconds on one note.
        if (currentEvaluation == Evaluation.LowPitch && (pitchHz < minMidiValue) && (elapsedAdjustTime > AdjustTime))
        {
            minMidiValue = midiNumber;
            rangeBottomLimit.NoteLabel = noteName;
            boundriesAdjusted = true;
        }
        if ((pitchHz > maxMidiValue) && (elapsedAdjustTime > AdjustTime))
        {
            maxMidiValue = midiNumber;
            rangeTopLimit.NoteLabel = noteName;
            boundriesAdjusted = true;
        }

        // If the note is held for 0.4 seconds without widening, the current stage's limit is
        // pulled in to the note when the note is nearer that limit. For example, with min 48, max
        // 72 and note 66 in HighPitch, 6 is below 18, so max becomes 66.
        if ((boundriesAdjusted == false) && (elapsedAdjustTime > .4f))
        {
            float centDifTop = (maxMidiValue - midiNumber);
            float centDifBot = (midiNumber - minMidiValue);
            switch (currentEvaluation)
            {
                case Evaluation.HighPitch:
                    if (centDifTop < centDifBot)
                    {
                        maxMidiValue = midiNumber;
                        rangeTopLimit.NoteLabel = noteName;
                    }

                    break;
                case Evaluation.LowPitch:
                    if (centDifBot < centDifTop)
                    {
                        minMidiValue = midiNumber;
                        rangeBottomLimit.NoteLabel = noteName;
                    }

                    break;
            }
        }

        // Midpoint and pixels per note for placing the indicator: min 48, max 72 and a range of
        // 400 give 60 and about 16.7. Equal limits keep the previous proportion.
        midRangePitchPoint = (minMidiValue + maxMidiValue) / 2f;
        if (maxMidiValue != minMidiValue)
        {
            rangeProportion = visualRange / (maxMidiValue - minMidiValue);
        }
    }

    public void ResetMeter()
    {
        // Restarts the calibration from SayHello if StartWithHello was called, otherwise from
        // LowPitch.
        if (includeHello)
        {
            currentEvaluation = Evaluation.SayHello;
            rangeBottomLimit.Reset(false);
            glowRectTransform.gameObject.SetActive(false);
        }
        else
        {
            currentEvaluation = Evaluation.LowPitch;
            rangeBottomLimit.Reset(true);
        }

        rangeTopLimit.Reset(false);

        successMessageLabel.gameObject.SetActive(false);
        successMessageLabel.text = SuccessMessageText1;
        successMessageRectTransform.localScale = Vector3.one * 2f;

        shaking = false;
        onRangeLimit = false;
        listening = true;
        indicatorRectTransform.gameObject.SetActive(true);
        indicatorLabel.gameObject.SetActive(true);
        startTime = System.DateTime.UtcNow;
        glowRectTransform.position = rangeBottomLimit.IndicatorPosition;
    }

    public void ResetIndicator(string newNoteName)
    {
        indicatorImage.sprite = faces[0];
        // onRangeLimit is cleared only when this 1.2 second tween ends, so the face chosen below
        // still follows the old value.
        indicatorRectTransform.DOAnchorPosY(indicatorStartPosition.y, 1.2f).OnComplete(() =>
        {
            onRangeLimit = false;
        });
        indicatorLabel.rectTransform.DOAnchorPosY(indicatorStartPosition.y, 1.2f);
        trailRectTransform.DOAnchorPosY(indicatorStartPosition.y, 1.2f);
        indicatorLabel.text = newNoteName;
        startTime = System.DateTime.UtcNow;

        trailRectTransform.DOScaleY(0, .3f);
        if (onRangeLimit)
        {
            indicatorImage.sprite = faces[1];
        }
        else
        {
            indicatorImage.sprite = faces[0];
        }
    }

    public void UpdateValue(float value, string noteName, float recordingActivity = 0)
    {
        if (!listening)
        {
            return;
        }

        // In the hello stage only loudness matters: activity above 0.8 moves on to LowPitch, and
        // no pitch is processed that frame.
        if (currentEvaluation == Evaluation.SayHello && !WaitingForTask)
        {
            if (recordingActivity > HelloActivityThreshold)
            {
                currentEvaluation = Evaluation.LowPitch;
                rangeBottomLimit.Reset(true);
                glowRectTransform.gameObject.SetActive(true);
                if (taskCompletedCallback != null)
                {
                    taskCompletedCallback();
                }
            }

            return;
        }

        // Five-sample moving average. The buffer starts at zero, so the first samples are pulled
        // down; for example, a single reading of 60 averages to 12.
        pitchSample[sampleIndex] = value;
        sampleIndex = (sampleIndex + 1) % pitchSample.Length;
        float normalizedPitch = pitchSample.Sum() / pitchSample.Length;

        UpdateRange(normalizedPitch);

        // Offset from the midpoint in pixels, clamped to the limits: note 66 with midpoint 60 and
        // 16.7 pixels per note gives about 100.
        float yPos = Mathf.Clamp((normalizedPitch - midRangePitchPoint) * rangeProportion, rangeBottomLimit.TargetPosition.y, rangeTopLimit.TargetPosition.y);
        indicatorRectTransform.DOLocalMoveY(yPos, AnimationTime);
        indicatorLabel.rectTransform.DOAnchorPosY(yPos, AnimationTime);
        trailRectTransform.DOAnchorPosY(yPos, AnimationTime);
        indicatorLabel.text = noteName;

        // Without a span between the limits, the limit checks below are skipped.
        if (minMidiValue == maxMidiValue)
        {
            return;
        }

        float timeOnLimit = 0;
        // Percent of half the visual range: a y of 190 with a range of 400 gives 95, past the top
        // threshold of 90.
        float distance = Mathf.Abs(yPos) * 100 / (visualRange / 2f);
        if (distance > TopLimitReached || distance < BottomLimitReached)
        {
            timeOnLimit = (float)(System.DateTime.UtcNow - startTime).TotalSeconds;
            onRangeLimit = true;
        }
        else
        {
            // Leaving the limit zone restarts the timer, so timeOnLimit counts only continuous
            // time at a limit.
            startTime = System.DateTime.UtcNow;
        }

        // After half a second at a limit the face changes and a single shake plays; shaking blocks
        // overlapping shakes until it ends.
        if (onRangeLimit && (timeOnLimit > .5f))
        {
            trailRectTransform.DOScaleY(0, .3f);
            indicatorImage.sprite = faces[2];
            if (shaking == false)
            {
                shaking = true;
                indicatorRectTransform.DOShakeAnchorPos(1, 20, 30).OnComplete(() =>
                {
                    onRangeLimit = false;
                    shaking = false;
                });
            }
        }
        else
        {
            indicatorImage.sprite = faces[1];
            trailRectTransform.DOScaleY(5 * Mathf.Sign(yPos), .3f);
        }

        // The stage completes only when the pitch stays past the outer threshold longer than
        // holdPitchTime on the side the stage asks for: above the midpoint for HighPitch, below it
        // for LowPitch.
        if (!WaitingForTask && distance > TopLimitReached && timeOnLimit > holdPitchTime)
        {
            bool topLimit = Mathf.Sign(yPos) > 0;
            switch (currentEvaluation)
            {
                case Evaluation.HighPitch:
                    if (topLimit)
                    {
                        RangeCheck(rangeTopLimit);
                    }

                    break;
                case Evaluation.LowPitch:
                    if (!topLimit)
                    {
                        RangeCheck(rangeBottomLimit);
                        rangeTopLimit.EnableIndicator();
                    }

                    break;
            }
        }
    }

    private void RangeCheck(VoiceRangeLimit currentRange)
    {
        // Input is ignored until the success animation decides the next step.
        listening = false;
        indicatorRectTransform.gameObject.SetActive(false);
        indicatorLabel.gameObject.SetActive(false);
        ResetUI(calibrationCompleted);
        if (taskCompletedCallback != null)
        {
            taskCompletedCallback();
        }

        currentRange.Succeeded(() =>
        {
            successMessageLabel.gameObject.SetActive(true);

            successMessageRectTransform.DOScale(Vector3.one, 1.5f).OnComplete(() =>
            {
                // After the low limit, the screen switches to HighPitch and resumes listening with
                // the glow at the top limit. After the high limit, the collected minimum and
                // maximum are reported.
                if (currentEvaluation == Evaluation.LowPitch && !listening)
                {
                    currentEvaluation = Evaluation.HighPitch;
                    successMessageLabel.gameObject.SetActive(false);
                    successMessageLabel.text = SuccessMessageText2;
                    successMessageRectTransform.localScale = Vector3.one * 2f;
                    currentRange.DisableIndicator();
                    shaking = false;
                    onRangeLimit = false;
                    listening = true;
                    indicatorRectTransform.gameObject.SetActive(true);
                    indicatorLabel.gameObject.SetActive(true);
                    startTime = System.DateTime.UtcNow;
                    glowRectTransform.position = rangeTopLimit.IndicatorPosition;
                }
                else if (!listening && calibrationCompleted != null)
                {
                    calibrationCompleted(minMidiValue, maxMidiValue);
                }
            });
        });
    }

    private void Start()
    {
        // UpdateValue needs Start to have run first, since the pitch buffer is created here.
        pitchSample = new float[5];
        indicatorStartPosition = indicatorRectTransform.anchoredPosition;
        visualRange = rangeTopLimit.TargetPosition.y + Mathf.Abs(rangeBottomLimit.TargetPosition.y);
        ResetUI(calibrationCompleted);
        glowRectTransform.position = rangeBottomLimit.IndicatorPosition;
        indicatorScaleTarget = indicatorGrowScale;
        Breath();
        Glow();
        rangeTopLimit.Reset(false);
        rangeBottomLimit.Reset(true);
    }

    private void Breath()
    {
        indicatorRectTransform.DOScale(indicatorScaleTarget, 1.1f)
            .OnComplete(() =>
            {
                // Switches between the grow and shrink targets by checking the scale reached, then
                // restarts itself, looping indefinitely.
                if (indicatorRectTransform.localScale.x == indicatorGrowScale.x)
                {
                    indicatorScaleTarget = indicatorShrinkScale;
                }
                else
                {
                    indicatorScaleTarget = indicatorGrowScale;
                }

                Breath();
            });
    }

    private void Glow()
    {
        glowRectTransform.DOScale(indicatorScaleTarget, AnimationTime)
            .OnComplete(() =>
            {
                // Same switch as Breath on the shared target, so the two loops can change each
                // other's next scale.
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
}

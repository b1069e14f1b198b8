/*
 * Runs the loud-strumming step of input calibration. Each frame it reads the input level and, when
 * the level is above 35% of the shared MaxInputLevel, raises that maximum and advances a progress
 * value. Progress drives the growing circle's scale, its colour and the encouraging message. When
 * playing stops, progress decays slowly down to its 0.15 floor, where the inherited wobble
 * coroutine starts. OnEnable resets progress, the colour band and the wobble before the first
 * Update. Once progress leaves the last band, the bling plays, the object hides itself and the
 * panel moves to the next stage.
 */
using UnityEngine;
using UnityEngine.UI;
using DSP;

public class CalibrationMaximumMeasurement : InputCalibration
{
    /// <summary>
    /// HugeGo jitters for at most 3 seconds after the phase starts, and only while progress stays
    /// below the second band boundary. Otherwise it is hidden for the rest of this activation.
    /// </summary>
    private const float HugeGoDisplayTime = 3f;
    /// <summary>
    /// Growth per loud frame. Going from 0.15 to 1.0 takes ceil(0.85 / 0.007) = 122 loud frames.
    /// </summary>
    private const float InputMaximumMeasurementStep = 0.007f;
    /// <summary>
    /// A frame counts as loud when the level is above this fraction of MaxInputLevel. For example,
    /// a maximum of 0.5 needs a level above 0.175. While the maximum is 0, any positive level
    /// counts.
    /// </summary>
    private const float InputMaxLevelFractionThreshold = 0.35f;

    public GameObject HugeGo;
    public GameObject CenterCircle;
    public GameObject GrayCircle;
    public GameObject HardLabel;

    private Vector2 hugeGoOrigo;
    /// <summary>
    /// The Vector3 is narrowed to a Vector2 on assignment. OnEnable sets the same value again.
    /// </summary>
    private Vector2 textOrigo = new Vector3(0f, -100f);
    /// <summary>
    /// The progress interval of the current colour band, which ScaleBetween maps to 0..1 for the
    /// colour lerp. It stays (0,0) while progress is in the first band.
    /// </summary>
    private Vector2 scaleRange;

    private Color targetColor;
    private float colorFade = 0f;
    private string message = string.Empty;
    private Color currentColor = Colors.Green;

    private float inputMaximumMeasurementProgress = 0f;
    private float lastWiggleTime;
    private float wigglePositionDelta;

    /// <summary>
    /// Band boundaries for progress, which is also the circle's scale. Progress starts at 0.15 and
    /// decays no lower. The bands at 0.3, 0.5 and 0.8 change the message and colour, and reaching
    /// 1.0 ends the stage.
    /// </summary>
    private float[] measurementProgressRanges =
    {
        0.15f,
        0.3f,
        0.5f,
        0.8f,
        1.0f
    };

    void Awake()
    {
        BlingSoundClip = AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.TunerBlink);
    }

    void OnEnable()
    {
        message = string.Empty;
        SetInstructionText(InstructionMessage, message, Color.white);

        ShowGameObject(HugeGo);
        ShowGameObject(CenterCircle);
        ShowGameObject(GrayCircle);
        ShowGameObject(GrowingCircle);
        ShowGameObject(HardLabel);

        // Wiggle offsets are applied around this captured rest position, so the jitter does not
        // drift from frame to frame.
        hugeGoOrigo = HugeGo.transform.localPosition;
        textOrigo = new Vector3(0f, -100f);
        scaleRange = new Vector2(0f, 0f);

        // The progress and the circle scale both start at the first boundary, 0.15.
        inputMaximumMeasurementProgress = measurementProgressRanges[0];
        SetObjectLocalScaleXY(GrowingCircle, inputMaximumMeasurementProgress);

        // Quiet frames subtract 0.007 × 0.1 = 0.0007, a tenth of the growth per loud frame.
        ShrinkSpeed = 0.1f;
        wigglePositionDelta = 5f;
        // The enumerator is created here but does not run yet. Its scale limits come from the
        // circle's scale when the coroutine first runs, between 0.99 and 1.12 times that value.
        DoWobble = Wobble(GrowingCircle, 0.03f, 0.99f, 1.12f);
        Wobbling = false;
        // The start time for the HugeGo display window.
        PhaseStartTime = Time.realtimeSinceStartup;
    }

    void OnDisable()
    {
        HideGameObject(HugeGo);
        HideGameObject(CenterCircle);
        HideGameObject(GrayCircle);
        HideGameObject(GrowingCircle);
        HideGameObject(HardLabel);
    }

    void Update()
    {
        float level = AudioEngine.Instance.InputLevel();

        if (HugeGo.activeSelf)
        {
            float currentTime = Time.realtimeSinceStartup;
            // Both conditions must hold for HugeGo to keep jittering; once either fails, it is
            // hidden.
            if (currentTime - PhaseStartTime < HugeGoDisplayTime && inputMaximumMeasurementProgress < measurementProgressRanges[1])
            {
                WiggleGameObjectPosition(HugeGo, hugeGoOrigo);
            }
            else
            {
                HideGameObject(HugeGo);
            }
        }

        if (level > InputMaxLevelFractionThreshold * MaxInputLevel)
        {
            // MaxInputLevel only ever rises here, keeping the largest level seen so far.
            MaxInputLevel = (MaxInputLevel > level) ? MaxInputLevel : level;
            inputMaximumMeasurementProgress += InputMaximumMeasurementStep;

            // Clearing the flag stops a running wobble loop on its next iteration, so the circle
            // follows progress again.
            Wobbling = false;
        }
        else if (inputMaximumMeasurementProgress > measurementProgressRanges[0])
        {
            // Decay applies only above the floor, so progress never goes much below 0.15.
            inputMaximumMeasurementProgress -= InputMaximumMeasurementStep * ShrinkSpeed;
        }
        else
        {
            // At the floor the wobble starts, but only when it is not already running.
            if (!Wobbling)
            {
                StartCoroutine(DoWobble);
            }
        }

        // Picks the band: message, start colour and end colour. In the first band both colours are
        // green, so the fade has no visible effect there.
        if (inputMaximumMeasurementProgress < measurementProgressRanges[1])
        {
            message = "Strum!";
            targetColor = currentColor = Colors.Green;
        }
        else if (inputMaximumMeasurementProgress >= measurementProgressRanges[1] &&
                 inputMaximumMeasurementProgress < measurementProgressRanges[2])
        {
            message = "Keep going!";
            scaleRange = new Vector2(measurementProgressRanges[1], measurementProgressRanges[2]);
            currentColor = Colors.Green;
            targetColor = Colors.Orange;
        }
        else if (inputMaximumMeasurementProgress >= measurementProgressRanges[2] &&
                 inputMaximumMeasurementProgress <= measurementProgressRanges[3])
        {
            message = "Yeah!";
            scaleRange = new Vector2(measurementProgressRanges[2], measurementProgressRanges[3]);
            currentColor = Colors.Orange;
            targetColor = Colors.Red;
            // The text jitter gets wider in the higher bands, from 5 to 10 to 15.
            wigglePositionDelta = 10f;
        }
        else if (inputMaximumMeasurementProgress > measurementProgressRanges[3] &&
                 inputMaximumMeasurementProgress < measurementProgressRanges[4])
        {
            message = "Perfect!";
            scaleRange = new Vector2(measurementProgressRanges[3], measurementProgressRanges[4]);
            targetColor = currentColor = Colors.Red;
            wigglePositionDelta = 15f;
        }
        else
        {
            // Reached once progress is 1.0 or more. The rest of Update still runs for this frame
            // after the stage hides itself.
            BlingSoundClip.Play();

            HideGameObject(this.gameObject);
            CalibrationPanel.GoToNoNextStage();
        }

        // The text is placed 100 units below its centre, the same origin the wiggle uses.
        float positionOffset = textOrigo.y;
        SetInstructionText(InstructionMessage, message, Color.white, 0f, positionOffset);
        WiggleGameObjectPosition(InstructionMessage.gameObject, textOrigo, wigglePositionDelta);

        // Maps progress within the current band to a fade fraction. For example, 0.4 in band (0.3,
        // 0.5) gives (0.4 − 0.3) / 0.2 = 0.5, which is halfway from green to orange.
        colorFade = ScaleBetween(inputMaximumMeasurementProgress,
                                 0f, 1f,
                                 scaleRange[0], scaleRange[1]);

        // Below the floor the circle is left untouched, so the wobble coroutine's scale is not
        // overwritten.
        if (inputMaximumMeasurementProgress >= measurementProgressRanges[0])
        {
            GrowingCircle.GetComponent<Image>().color = Color.Lerp(currentColor, targetColor, colorFade);
            SetObjectLocalScaleXY(GrowingCircle, inputMaximumMeasurementProgress);
        }
    }

    /// <summary>
    /// Linear remap from [min, max] to [minAllowed, maxAllowed]. For example, 0.65 in [0.5, 0.8]
    /// maps to 0.5 in [0, 1]. Values outside the input range extrapolate beyond the output range.
    /// </summary>
    float ScaleBetween(float unscaledNum, float minAllowed, float maxAllowed, float min, float max)
    {
        return (maxAllowed - minAllowed)*(unscaledNum - min)/(max - min) + minAllowed;
    }

    /// <summary>
    /// Rate-limited by the single lastWiggleTime field. When HugeGo wiggles in a frame, the text
    /// wiggle call later in the same frame returns early, so the text holds still while HugeGo
    /// jitters.
    /// </summary>
    private void WiggleGameObjectPosition(GameObject go, Vector2 origo, float WIGGLE_DELTA = 5f, float WIGGLE_DURATION = 0.08f)
    {
        float t = Time.realtimeSinceStartup;
        if (t - lastWiggleTime < WIGGLE_DURATION) return;

        Transform trans = go.transform;

        // Each axis gets an independent offset in [−delta, delta] around the origin.
        float randomOffsetX = UnityEngine.Random.Range(-1f, 1f) * WIGGLE_DELTA;
        float randomOffsetY = UnityEngine.Random.Range(-1f, 1f) * WIGGLE_DELTA;

        trans.SetLocalPositionX(origo.x + randomOffsetX);
        trans.SetLocalPositionY(origo.y + randomOffsetY);

        lastWiggleTime = t;
    }
}

/*
 * Draws the singer's live pitch as a line over the video's timeline. The x position is taken from
 * the time indicator's horizontal anchor and the y position from the MIDI value, within the voice
 * range set at Initialize. Silence inserts a break, and a rewind erases the line from the new
 * position onward.
 */
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveVideoPitchDrawer : VoicePitchBase
{
    public CanvasGroup MainCanvasGroup;
    public RectTransform TimeIndicatorRectTransform;
    public Image BackgroundImage;

    public GameObject MicrophoneIndicator;
    public Image MicrophoneIconImage;
    public Text MicrophoneTimerLabel;

    [SerializeField]
    private UILineRenderer lineRenderer;

    private void Awake()
    {
        // The drawable height is read from this object's rect when it wakes.
        this.visualRange = GetComponent<RectTransform>().rect.height;
    }

    protected override void UpdateUI(float timeFromStartMs, float midiValue, bool voiceActive)
    {
        if (!voiceActive)
        {
            // A break keeps silent stretches from being joined by a line.
            this.lineRenderer.AddBreakpoint();
            return;
        }

        var normalizedTime = this.TimeIndicatorRectTransform.anchorMax.x;

        // Points are added only while the indicator is strictly inside the timeline.
        if (normalizedTime > 0.0f && normalizedTime < 1.0f)
        {
            this.lineRenderer.AddPoint(normalizedTime, midiValue);
        }
    }

    public override void Initialize(WelEvaluator wel)
    {
        // The voice range limits are set before the base initialization runs.
        this.LowestMidiValue = VoiceConstants.VoiceLowestMidiValue;
        this.HighestMidiValue = VoiceConstants.VoiceHighestMidiValue;
        base.Initialize(wel);
        this.lineRenderer.SetXRange(0f, 1f);
        this.lineRenderer.SetYRange(VoiceConstants.VoiceLowestMidiValue, VoiceConstants.VoiceHighestMidiValue);
    }

    public void VideoRewinded(float newTime)
    {
        this.lineRenderer.ClearFrom(newTime);
    }
}

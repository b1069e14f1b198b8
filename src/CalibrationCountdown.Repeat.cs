/*
 * Counts down 3, 2, 1 from real time elapsed since the phase started, playing a tick, enlarging
 * the number and restarting a wobble on each new value, then hides itself and advances the
 * calibration panel.
 */
using UnityEngine;

#pragma warning disable 1591
public class CalibrationCountdown : InputCalibration
{
    private const int CountdownStartPoint = 3;

    private int prevCount = 0;
    private NativeAudioClip tickSoundClip;

    private void OnEnable()
    {
        PhaseStartTime = Time.realtimeSinceStartup;
        Wobbling = false;
    }

    private void Awake()
    {
        tickSoundClip = SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.ButtonClick);
    }

    private void OnDestroy()
    {
        // Releases the clip loaded in Awake.
        tickSoundClip.Dispose();
    }

    private void Update ()
    {
        // Determine current count
        int count = CountdownStartPoint - (int) (Time.realtimeSinceStartup - PhaseStartTime);

        // Update text if we have a new number
        if (count > 0)
        {
            // Runs once per new number: 0–0.99 s elapsed shows 3, 1–1.99 s shows 2, and at 3 s
            // count reaches 0 and the else branch runs.
            if (count != prevCount)
            {
                // Text grows 10 points per step: 3 at 100, 2 at 110, 1 at 120.
                int size = 100 + (CountdownStartPoint - count) * 10;
                int messageSize = size;
                SetInstructionText(InstructionMessage, count.ToString(), Color.yellow, 0, 0, messageSize);

                tickSoundClip.Play(1f, false, false);
                prevCount = count;

                // Do the wobble
                DoWobble = Wobble(InstructionMessage.gameObject, 0.5f, 0.9f, 1.1f);
            }

            if (!Wobbling)
                StartCoroutine(DoWobble);

        }
        // Done
        else
        {
            HideGameObject(gameObject);
            CalibrationPanel.GoToNoNextStage();
        }
    }
}

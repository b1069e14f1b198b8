/*
 * Base for amplifier presets: each maps slider fractions onto gain, volume and optional highpass
 * and lowpass ranges and pushes the results into AudioEffectsManager. Two range pairs are held for
 * gain and volume, and SetCalibration points the live gain and volume at either the nominal or the
 * calibrated pair. Gain is applied at once. Volume changes run on a worker thread that ramps rises
 * over TimeSteps short sleeps and applies drops directly. The volatile isRunning flag keeps a
 * second worker from starting while one is active. Subclasses supply the ranges through the
 * constructor and may override SetPreset, AdjustVolume, SetGain and SetVolume.
 */
using UnityEngine;
using System.Threading;

public abstract class AmpPreset
{
    /// <summary>
    /// Number of increments a rising volume is split into; each waits Thread.Sleep(1), so a ramp
    /// lasts at least about 40 ms.
    /// </summary>
    private const int TimeSteps = 40;

    private CrossScaledValue gain, volume;
    private CrossScaledValue nominalGain, calibratedGain;
    private CrossScaledValue nominalVolume, calibratedVolume;
    private CrossScaledValue highpass, lowpass;
    private volatile bool isRunning;
    private Thread workerThread;

    protected AmpPreset(string presetName,
        CrossScaledValue nominalGain, CrossScaledValue nominalVolume,
        CrossScaledValue calibratedGain, CrossScaledValue calibratedVolume,
        CrossScaledValue highpass = null, CrossScaledValue lowpass = null)
    {

        PresetName = presetName;
        // Until SetCalibration runs, the live gain and volume use the nominal ranges.
        gain = nominalGain;
        volume = nominalVolume;
        this.nominalGain = nominalGain;
        this.nominalVolume = nominalVolume;
        this.calibratedGain = calibratedGain;
        this.calibratedVolume = calibratedVolume;
        this.highpass = highpass;
        this.lowpass = lowpass;
    }

    public float RelativeGain { get; private set; }
    public float RelativeVolume { get; protected set; }
    public string PresetName { get; private set; }

    protected virtual void SetGain(float value) { AudioEffectsManager.Gain = value; }
    protected virtual void SetVolume(float value) { AudioEffectsManager.Volume = value; }

    public void SetCalibration(Calibration status)
    {
        // Any other Calibration value leaves the ranges unchanged; relative values are not applied
        // again, so the new range only takes effect on the next AdjustGain or AdjustVolume.
        switch (status)
        {
            case Calibration.Default:
                gain = nominalGain;
                volume = nominalVolume;
                break;
            case Calibration.Calibrated:
                gain = calibratedGain;
                volume = calibratedVolume;
                break;
        }
    }

    public virtual void AdjustVolume(float newVolume)
    {
        RelativeVolume = newVolume;

        // The slider fraction is squared before scaling: 0.5 becomes 0.25, which on a 0 to 0.05
        // volume range gives 0.0125.
        volume.SetRelativeValue(newVolume * newVolume);
        // Values are compared after formatting to four decimals, so smaller differences start no
        // worker; 0.12344 and 0.12341 both format as .1234.
        if (ValueToString(volume.CurrentValue) != ValueToString(AudioEffectsManager.Volume) && !isRunning)
        {
            // prevent multiple simultaneous worker threads
            workerThread = new Thread(VolumeWorker);
            workerThread.Start();
        }
    }

    static string ValueToString(float aValue)
    {
        return aValue.ToString("#.####");
    }

    public void AdjustGain(float newGain)
    {
        RelativeGain = newGain;

        // Same squaring as volume: 0.5 on a 1 to 2 gain range gives 1.25, applied through SetGain
        // without a ramp.
        this.gain.SetRelativeValue(newGain * newGain);
        SetGain(gain.CurrentValue);
    }

    private void ChangeValue(float targetValue)
    {
        isRunning = true;
        // Rises are ramped in equal steps: going from 0.2 to 0.6 adds 0.01 forty times.
        if (targetValue > AudioEffectsManager.Volume)
        {
            // smooth scale up, but not down
            float steps = Mathf.Abs(AudioEffectsManager.Volume - targetValue) / (float) TimeSteps;
            for (int i = 0; i < TimeSteps; ++i)
            {
                Thread.Sleep(1);
                AudioEffectsManager.Volume += steps;
            }
        }
        else
        {
            AudioEffectsManager.Volume = targetValue;
        }
        isRunning = false;
    }

    public virtual void SetPreset()
    {
        // Gain and volume drop to 0.001 until AdjustGain or AdjustVolume set them again. Both
        // filter values are read here, so presets built without them override this method.
        AudioEffectsManager.Volume = 0.001f;
        AudioEffectsManager.Gain = 0.001f;
        AudioEffectsManager.TubeAmplifierLPFreq = lowpass.CurrentValue;
        AudioEffectsManager.TubeAmplifierHPFreq = highpass.CurrentValue;
        AudioEffectsManager.EnableTubeAmp(false);
    }

    public void AdjustHighpass(float amount)
    {
        if (highpass == null)
            return;

        highpass.SetRelativeValue(amount);
        AudioEffectsManager.TubeAmplifierHPFreq = highpass.CurrentValue;
    }

    public void AdjustLowpass(float amount)
    {
        if (lowpass == null)
            return;

        lowpass.SetRelativeValue(amount);
        AudioEffectsManager.TubeAmplifierLPFreq = lowpass.CurrentValue;
    }

    private void VolumeWorker()
    {
        float target;
        // Loops until the target read before a ramp still matches the volume after it, so an
        // AdjustVolume call made mid-ramp, which starts no new thread, is still carried out.
        do
        {
            target = volume.CurrentValue;
            ChangeValue(target);
        } while (target != volume.CurrentValue);
    }

    /// <summary>
    /// Linear map from a fraction onto MinValue to MaxValue, with no clamping: 1.5 on a 0 to 10
    /// range gives 15. CurrentValue starts at the given start, 0 by default.
    /// </summary>
    protected class CrossScaledValue
    {
        public readonly float MinValue;
        public readonly float MaxValue;
        public CrossScaledValue(float aMin, float aMax, float start=0)
        {
            MinValue = aMin;
            MaxValue = aMax;
            CurrentValue = start;
        }

        public float CurrentValue { get; set; }

        public void SetRelativeValue(float fraction)
        {
            CurrentValue = MinValue + fraction * (MaxValue - MinValue);
        }
    }
}

/*
 * Holds one audio preset's gain, volume and filter ranges and pushes their values to the static
 * AudioEffectsManager. Slider positions from 0 to 1 are squared and mapped into the active range,
 * so low positions change the output less. Gain is applied at once. A volume rise runs on a
 * background thread in 40 small steps, and the volatile isFading flag keeps a second fade thread
 * from starting. ApplyCalibrationState only picks which pair of ranges later adjustments write
 * into.
 */
using UnityEngine;
using System.Threading;

public abstract class AudioPreset
{
	#region MemberVariables

	/// <summary>
	/// The active range is the default or calibrated object itself, not a copy, so SetNormalized
	/// here also changes the value kept in that object.
	/// </summary>
	private ParameterRange gainRange;
	private ParameterRange volumeRange;
	private ParameterRange defaultGain;
	private ParameterRange defaultVolume;
	private ParameterRange calibratedGain;
	private ParameterRange calibratedVolume;
	private ParameterRange highPassFrequency;
	private ParameterRange lowPassFrequency;
	private Thread fadeThread;			// Separate thread to raise volume gradually
	private volatile bool isFading;			// Set while a fade is running

	#endregion

	protected AudioPreset (string presetName, ParameterRange defaultGain, ParameterRange defaultVolume,
		ParameterRange calibratedGain, ParameterRange calibratedVolume,
		ParameterRange highPassFrequency=null, ParameterRange lowPassFrequency=null)
	{
		this.PresetName = presetName;

		gainRange = defaultGain;
		volumeRange = defaultVolume;
		this.defaultGain = defaultGain;
		this.defaultVolume = defaultVolume;
		this.calibratedGain = calibratedGain;
		this.calibratedVolume = calibratedVolume;
		this.highPassFrequency = highPassFrequency;
		this.lowPassFrequency = lowPassFrequency;

		// Both start as the default ranges' raw CurrentValue, not as a normalized 0 to 1 position.
		this.RelativeVolume = volumeRange.CurrentValue;
		this.RelativeGain = gainRange.CurrentValue;
	}

	public float RelativeGain { get; private set; }
	public float RelativeVolume { get; protected set; }
	public string PresetName { get; private set; }

	protected virtual void SetGain(float value)
	{
		AudioEffectsManager.Gain = value;
	}

	protected virtual void SetVolume(float value)
	{
		AudioEffectsManager.Volume = value;
	}

	/// <summary>
	/// Only swaps the ranges; nothing reaches AudioEffectsManager until the next AdjustGain or
	/// AdjustVolume. Other enum values leave the current ranges in place.
	/// </summary>
	public void ApplyCalibrationState(Calibration state)
	{
		switch(state)
		{
		case Calibration.Default:
			gainRange = defaultGain;
			volumeRange = defaultVolume;
			break;
		case Calibration.Calibrated:
			gainRange = calibratedGain;
			volumeRange = calibratedVolume;
			break;
		}
	}

	public virtual void AdjustVolume(float relativeVolume)
	{
		RelativeVolume = relativeVolume;

		// Squaring the slider value gives, for example, 0.5 → 0.25, which is 0.5 in a 0 to 2
		// range.
		volumeRange.SetNormalized(relativeVolume*relativeVolume);
		// Comparing at four decimals skips a thread for differences too small to matter. While a
		// fade runs, only the range value changes here, and the running fade picks it up.
		if (FormatValue(volumeRange.CurrentValue) != FormatValue(AudioEffectsManager.Volume) && !isFading)
		{
			fadeThread = new Thread(FadeToTargetVolume);
			fadeThread.Start();
		}
	}

	static string FormatValue(float value)
	{
		return value.ToString("#.####");
	}

	public void AdjustGain(float relativeGain)
	{
		RelativeGain = relativeGain;

		gainRange.SetNormalized(relativeGain*relativeGain);

		SetGain(gainRange.CurrentValue);
	}

	void FadeVolume(float targetVolume)
	{
		isFading = true;
		
		// Only increases are faded; a lower or equal target is set in one jump. Each step sleeps
		// at least 1 ms, so a full fade lasts at least about 40 ms.
		if(targetVolume > AudioEffectsManager.Volume) 
		{
			// step size over 40 steps
			float step = Mathf.Abs(AudioEffectsManager.Volume - targetVolume)/40;
			
			for (int i = 0; i < 40; i++)
			{				
				Thread.Sleep (1);

				AudioEffectsManager.Volume += step;
			}

		}else {
			
			AudioEffectsManager.Volume = targetVolume;
		}
		
		isFading = false;
	}

	public virtual void SetPreset()
	{		
		AudioEffectsManager.Volume = 0.001f;
		AudioEffectsManager.Gain = 0.001f;

		AudioEffectsManager.TubeAmplifierLPFreq = lowPassFrequency.CurrentValue;
		AudioEffectsManager.TubeAmplifierHPFreq = highPassFrequency.CurrentValue;		
		
		AudioEffectsManager.EnableTubeAmp(false);
	}

	public void SetHighPassFrequency(float normalizedValue)
	{
		if (highPassFrequency == null) {
			return;
		}

		highPassFrequency.SetNormalized(normalizedValue);

		AudioEffectsManager.TubeAmplifierHPFreq = highPassFrequency.CurrentValue;
	}

	public void SetLowPassFrequency(float normalizedValue)
	{
		if (lowPassFrequency == null) {
			return;
		}
			
		lowPassFrequency.SetNormalized(normalizedValue);

		AudioEffectsManager.TubeAmplifierLPFreq = lowPassFrequency.CurrentValue;
	}

	/// <summary>
	/// Repeats the fade until the range value stops changing during a pass, so volume changes made
	/// while fading still take effect.
	/// </summary>
	void FadeToTargetVolume()
	{
		float target;
		do
		{
			target = volumeRange.CurrentValue;
			FadeVolume(target);
		} while (target != volumeRange.CurrentValue);
	}

	protected class ParameterRange
	{
		public readonly float MinValue;
		public readonly float MaxValue;

		public ParameterRange(float minValue, float maxValue, float currentValue=0f)
		{
			this.MinValue = minValue;
			this.MaxValue = maxValue;
			this.CurrentValue = currentValue;
		}

		public float CurrentValue { get; set; }

		public void SetNormalized(float normalized)
		{
			// The result is not clamped. For example, 0.5 in 20–20000 gives 20 + 0.5 × 19980 =
			// 10010.
			CurrentValue = MinValue + normalized*(MaxValue-MinValue);
		}
	}
}

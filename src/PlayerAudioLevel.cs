using System;
using UniRx;
using UnityEngine;

/// <summary>
/// How the player is heard during gameplay, from the microphone level the exercise's evaluator
/// reports every frame (the level left after the playback's crosstalk is taken out): when the level
/// was last above the low mark (something heard), above the high mark (clearly playing), above the
/// mark of really hearing the player, or at clipping, and when it was last low while the tuner was
/// open. Times are Time.realtimeSinceStartup; 0 means never. AmpSimulatorVolume is the volume of the
/// amp simulator (the guitar effects), 0 while no effect runs.
/// </summary>
public class PlayerAudioLevel : IDisposable
{
    private const float LowLevel = 0.005f;
    private const float HighLevel = 0.05f;
    private const float ReallyHeardLevel = 0.02f;
    private const float ClippingLevel = 0.7f;

    private readonly UniRx.CompositeDisposable subscriptions = new UniRx.CompositeDisposable();
    private bool tunerOpen;
    private float lastTimeLow;
    private float lastTimeHigh;
    private float lastTimeClipped;
    private float lastTunedInputLowTime;

    public PlayerAudioLevel(IGameplayServices gameplay)
    {
        gameplay.MainGameplayEvaluator.SelectAndSwitchWhereNotNull(evaluator => evaluator.RmsMicMinusCrosstalk)
            .Subscribe(OnLevel).AddTo(subscriptions);
        gameplay.ActiveTuner.Subscribe(tuner => tunerOpen = tuner != null).AddTo(subscriptions);
    }

    public float LastTimeReallyHeardSomething { get; private set; }

    /// <summary>The level last reported (0 before any).</summary>
    public float playerAudioLevel { get; private set; }

    public float LastTimeLow()
    {
        return lastTimeLow;
    }

    public float LastTimeHigh()
    {
        return lastTimeHigh;
    }

    public float LastTimeReallySignalClipped()
    {
        return lastTimeClipped;
    }

    public float LastTunedInputMicLowLevelTime()
    {
        return lastTunedInputLowTime;
    }

    public float AmpSimulatorVolume()
    {
        return AudioEffectsManager.Initialized ? AudioEffectsManager.Volume : 0f;
    }

    private void OnLevel(float level)
    {
        float now = Time.realtimeSinceStartup;
        playerAudioLevel = level;
        if (level > LowLevel)
        {
            lastTimeLow = now;
        }
        else if (tunerOpen)
        {
            lastTunedInputLowTime = now;
        }
        if (level > HighLevel)
        {
            lastTimeHigh = now;
        }
        if (level > ReallyHeardLevel)
        {
            LastTimeReallyHeardSomething = now;
        }
        if (level >= ClippingLevel)
        {
            lastTimeClipped = now;
        }
    }

    public void Dispose()
    {
        subscriptions.Dispose();
    }
}

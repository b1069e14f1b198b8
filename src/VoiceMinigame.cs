using System;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using UnityEngine;
using Zenject;

/// <summary>
/// This is a self-referencing generic base for microphone minigames. Recording starts at injection,
/// and playtime consumption runs from Initialize(MinigameTask) until OnDestroy.
/// </summary>
public class VoiceMinigame<T> : AnimatedMenuPage<T> where T : VoiceMinigame<T>
{
    protected ISynth synth;
    protected IDisposable recordingHandle;
    protected WelEvaluator wel;
    protected MinigameTask task;
    protected PlaytimeConsumer playtimeConsumer;
    protected IDisposable playtimeConsumerHandle;

    [Inject]
    public void Initialize(MicSignalFeeder micRouter, WelEvaluator evaluator, PlaytimeConsumer ptConsumer)
    {
        wel = evaluator;
        recordingHandle = micRouter.RequestRecording();
        playtimeConsumer = ptConsumer;
    }

    protected virtual void Initialize(MinigameTask task)
    {
        this.task = task;
        // The handle is disposed in OnDestroy.
        playtimeConsumerHandle = playtimeConsumer.StartConsumingPlaytime();
    }

    protected override void OnDestroy()
    {
        Disposable.SafeDispose(ref playtimeConsumerHandle);
        Disposable.SafeDispose(ref recordingHandle);

        base.OnDestroy();
    }
}

/*
 * Base for voice minigame pages, sharing microphone recording, evaluator, playtime, mixer and
 * synth handling, plus timing metrics. Injection requests recording. The per-task Initialize
 * resets metrics, starts playtime consumption, unpauses evaluation and enables the mixer, and
 * OnDestroy reverses these steps. PauseTimer and ResumeTimer accumulate paused time. FinishGame
 * computes total and play durations and reports them for the task.
 */
using System;
using static MidiUtilities;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using Privaren.Models;
using UnityEngine;

public abstract class VoiceMinigame<T> : AnimatedMenuPage<T> where T : VoiceMinigame<T>
{
    private IDisposable recordingHandle;
    protected ISynth synth;
    protected ISynth sustainedSynth;
    protected WelEvaluator wel;
    protected MinigameTask task;
    protected PlaytimeConsumer playtimeConsumer;
    protected IDisposable playtimeConsumerHandle;
    protected VoiceMinigameMetrics data;
    protected MixerController mixerController;
    protected ContentTest.IInputManager inputBroker;

    private float startTime;
    private float startPauseTime;
    private float pauseDuration;
    private MidiInstrument midiInstrument;

    [Zenject.Inject]
    public void Initialize(MicSignalFeeder microphoneListener, WelEvaluator eval, PlaytimeConsumer playtimeConsumer, MixerController mixerController, [Zenject.InjectOptional] ContentTest.IInputManager inputBroker)
    {
        this.wel = eval;
        recordingHandle = microphoneListener.RequestRecording();
        this.playtimeConsumer = playtimeConsumer;
        this.mixerController = mixerController;
        this.inputBroker = inputBroker;
    }

    protected virtual void Initialize(MinigameTask task)
    {
        this.task = task;
        // Metrics start from defaults for each task, and the timer restarts from the current time.
        data = default(VoiceMinigameMetrics);
        playtimeConsumerHandle = playtimeConsumer.StartConsumingPlaytime();
        wel.PauseEvaluation = false;
        startTime = Time.time;
        mixerController.enabled = true;
    }

    protected override void OnDestroy()
    {
        playtimeConsumerHandle.SafeDispose();
        recordingHandle.SafeDispose();
        wel.PauseEvaluation = false;
        mixerController.enabled = false;
        base.OnDestroy();
    }

    protected void PauseTimer()
    {
        startPauseTime = Time.time;
        // Durations are captured at pause time. For example, starting at 10 s and pausing at 40 s
        // with 5 s already paused gives total 30 and play 25.
        data.TotalDuration = Time.time - startTime;
        data.PlayDuration = data.TotalDuration - pauseDuration;
    }

    protected void ResumeTimer()
    {
        // Must follow PauseTimer, because it adds the time elapsed since that pause to
        // pauseDuration.
        var duration = Time.time - startPauseTime;
        pauseDuration += duration;
        startPauseTime = -1;
    }

    protected void InitializeSynth(int[] intervals = null, MidiInstrument? instrument = null, bool initSustainedSynth = false)
    {
        // Uses the explicit instrument if given, otherwise one derived from the intervals,
        // otherwise VoiceOohs.
        var instrumentToPlay = instrument ?? (intervals != null ? SynthFactory.MidiInstrumentForVoice(intervals) : MidiInstrument.VoiceOohs);
        // The existing synth is kept when the instrument matches, and the sustained synth is then
        // left exactly as it was.
        if (synth != null && midiInstrument == instrumentToPlay)
        {
            return;
        }
        DisposeSynth();
        synth = SynthFactory.SynthForInstrument(instrumentToPlay);
        sustainedSynth = initSustainedSynth ? SynthFactory.SynthForInstrument(instrumentToPlay) : null;
        this.midiInstrument = instrumentToPlay;
    }

    /// <summary>
    /// Disposes both synths but leaves the fields set; InitializeSynth overwrites them right after.
    /// </summary>
    protected void DisposeSynth()
    {
        if (synth != null)
        {
            synth.SafeDispose();
        }
        if (sustainedSynth != null)
        {
            sustainedSynth.SafeDispose();
        }
    }

    protected virtual void FinishGame()
    {
        data.TotalDuration = Time.time - startTime;
        data.PlayDuration = data.TotalDuration - pauseDuration;
        if (task != null)
        {
            // Reports "failed" when the task has zero stars and "succeeded" otherwise. Nothing is
            // reported without a task.
            SessionMetrics.AddCurrentVoiceMinigame(task, data, task.Stars == 0 ? "failed" : "succeeded");
        }
    }

    /// <summary>
    /// Empty hooks that subclasses can override.
    /// </summary>
    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }
}

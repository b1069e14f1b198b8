/*
 * Tracks how loud and how clean the player's microphone signal is during gameplay and tuning, and
 * records the times when signal, clipping and clean signal were last seen. The constructor
 * subscribes to the evaluator and tuner streams, and their handlers only write shared fields such
 * as the last event, RMS values, playback dominance and string levels. Tick lazily creates the
 * clipping detector and RMS monitor once the audio engine exists, then runs UpdateAudioState and
 * stamps the timestamps from those fields. Getters expose the timestamps and a tuner-to-gameplay
 * level ratio, and Dispose releases the subscriptions and both monitors.
 */
using UniRx;

namespace Drasaren
{
public class ActiveInstrument : Zenject.ITickable, System.IDisposable
{
    /// <summary>
    /// Samples the RMS monitor's peak on every frame, and yields 0 until Tick has created the
    /// monitor.
    /// </summary>
    public readonly UniRx.IObservable<float> PlayerRmsPeak;
    RmsMonitor rmsMonitor;
    ClippingDetector clippingDetector;
    public float playerAudioLevel;
    /// <summary>
    /// The mic RMS is multiplied by this and clamped to [0,1], so an RMS of 0.3 gives 0.75 and any
    /// RMS of 0.4 or more gives 1.
    /// </summary>
    const float AudioLevelGain = 2.5f;
    bool isClipping;
    bool playbackDominatesMic;
    bool isTuning;
    float lastTimeHeardSignal;
    float lastClippingTime;
    float lastCleanSignalTime;
    bool noEventEvaluated;
    bool lastEventSuccess;
    int ? lastEventId;
    int evaluatedEventCount;
    /// <summary>
    /// Here -1 means not yet known, and GetTunerToGameplayLevelRatio returns -1 while either level
    /// is not positive.
    /// </summary>
    float lastTunerUpdateTime = -1;
    float secondLowestStringLevel = -1;
    float averageGameplayRms = -1;
    /// <summary>
    /// This value only ever decreases, because OnStringTuned lowers it to any tuned string level
    /// below it.
    /// </summary>
    float silenceThreshold = 0.01f;
    float[] stringAudioLevels;
    float micRms;
    Drasaren.WelEvaluator.WelEvaluator evaluator;
    readonly UniRx.CompositeDisposable disposables = new UniRx.CompositeDisposable();
    public ActiveInstrument(IGameplayServices gameplay)
    {
        lastTimeHeardSignal = UnityEngine.Time.realtimeSinceStartup;
        lastClippingTime = -1;
        gameplay.MainGameplayEvaluator.SelectAndSwitchWhereNotNull(SelectAllEventsReset).Subscribe(OnAllEventsReset).AddTo(disposables);
        gameplay.MainGameplayEvaluator.SelectAndSwitchWhereNotNull(SelectEventEvaluated).Subscribe(OnEventEvaluated).AddTo(disposables);
        gameplay.MainGameplayEvaluator.SelectAndSwitchWhereNotNull(SelectAverageRms).Subscribe(OnAverageRms).AddTo(disposables);
        gameplay.MainGameplayEvaluator.SelectAndSwitchWhereNotNull(SelectRmsMinusCrosstalk).Subscribe(OnRmsMinusCrosstalk).AddTo(disposables);
        gameplay.MainGameplayEvaluator.SelectAndSwitchWhereNotNull(SelectPlaybackDominates).Subscribe(OnPlaybackDominates).AddTo(disposables);
        gameplay.MainGameplayEvaluator.Subscribe(OnEvaluatorChanged).AddTo(disposables);
        gameplay.ActiveTuner.SelectAndSwitchWhereNotNull(SelectStringTuned).Subscribe(OnStringTuned).AddTo(disposables);
        gameplay.ActiveTuner.Subscribe(OnTunerChanged).AddTo(disposables);
        // Built on EveryUpdate, so it does nothing until something subscribes.
        PlayerRmsPeak = UniRx.Observable.EveryUpdate().Select(ReadRmsPeak);
    }
    public void Dispose()
    {
        disposables.Dispose();

        Disposable.SafeDispose(ref clippingDetector);
        Disposable.SafeDispose(ref rmsMonitor);
    }
    
    float GetSilenceThreshold()
    {
        var song = LanleTor.Instance.GetExerciseSong();
        float multiplier = 1f;
        // KEEP events double the threshold, so 0.01 becomes 0.02 and a held note must be twice as
        // loud to count as heard.
        if (lastEventId != null && song[lastEventId.Value].Type == Drasaren.WelEvaluator.ExerciseEventType.KEEP)
        {
            multiplier = 2f;
        }
        return multiplier * silenceThreshold;
    }
    void OnStringTuned(StringTunedArgs tunedString)
    {
        if (stringAudioLevels == null)
        {
            // Six slots, one per string. An index of 6 or more is ignored after the timestamp
            // below is still updated.
            stringAudioLevels = new float[6];
        }
        lastTunerUpdateTime = UnityEngine.Time.realtimeSinceStartup;
        if (tunedString.StringIndex >= stringAudioLevels.Length)
        {
            return;
        }
        stringAudioLevels[tunedString.StringIndex] = tunedString.AudioLevel;
        if (silenceThreshold > tunedString.AudioLevel)
        {
            silenceThreshold = tunedString.AudioLevel;
        }
        // Recomputed after every update, and slots that are zero or not yet set are skipped.
        secondLowestStringLevel = SecondLowestPositive(stringAudioLevels);
    }
    /// <summary>
    /// In a single pass, a holds the lowest positive level and b the second lowest, with -1 meaning
    /// empty. For [0, 0.4, 0.2, 0.3], a becomes 0.4, then 0.2 shifts 0.4 into b, then 0.3 replaces
    /// b, so the result is 0.3. Duplicates count twice, so [0.2, 0.2] gives 0.2. With fewer than
    /// two positive levels the result is -1.
    /// </summary>
    static float SecondLowestPositive(float[] levels) {
        if (levels == null || levels.Length < 2) {
            return -1;
        }
        float a = -1;
        float b = -1;
        for (int i = 0; i < levels.Length; i++) {
            if (levels[i] > 0) {
                if (a == -1 || a > levels[i]) {
                    b = a;
                    a = levels[i];
                } else if (b == -1 || b > levels[i]) {
                    b = levels[i];
                }
            }
        }
        return b;
    }
    public float GetTunerToGameplayLevelRatio()
    {
        if (secondLowestStringLevel <= 0 || averageGameplayRms <= 0)
        {
            return -1;
        }
        // For example, a second-lowest string level of 0.2 over a gameplay average of 0.1 gives 2.
        return secondLowestStringLevel / averageGameplayRms;
    }
    public float GetLastTimeHeardSignal() {
        return lastTimeHeardSignal;
    }
    public float GetLastClippingTime() {
        return lastClippingTime;
    }
    public float GetLastCleanSignalTime() {
        return lastCleanSignalTime;
    }
    public float GetLastTunerUpdateTime() {
        return lastTunerUpdateTime;
    }
    /// <summary>
    /// Unlike lastTimeHeardSignal, this is set only when the level is above the threshold, never
    /// because an event succeeded.
    /// </summary>
    public float LastTimeReallyHeardSomething { get; private set; }
    public void Tick()
    {
        // lazy init cause we aren't sure ab the audio engine state during constructor.
        var engine = AudioEngine.Instance;
        if (engine != null)
        {
            // If either monitor is missing, both are created again together.
            if (clippingDetector == null || rmsMonitor == null)
            {
                Disposable.SafeAssign(ref clippingDetector, new ClippingDetector(engine, 0.99f, 0.1, System.TimeSpan.FromMilliseconds(50), System.TimeSpan.FromSeconds(0.5), System.TimeSpan.FromSeconds(5)));
                Disposable.SafeAssign(ref rmsMonitor, new RmsMonitor(engine, 0.09, 0.5));
            }
        }

        // Until the audio engine exists, no state or timestamp is updated.
        if (clippingDetector == null || rmsMonitor == null)
        {
            return;
        }

        UpdateAudioState();

        // Clipping is recorded only during evaluated gameplay outside tuning, and only after a
        // failed event.
        if (isClipping && !isTuning && lastEventId != null && !lastEventSuccess)
        {
            lastClippingTime = UnityEngine.Time.realtimeSinceStartup;
        }

        // Signal counts as heard when the level is above the threshold, when the last event
        // succeeded outside tuning, or when no event has been evaluated yet. UpdateAudioState
        // clears that last case while the evaluator is absent or paused.
        if (playerAudioLevel > GetSilenceThreshold() || 
            ((!isTuning && lastEventId != null && lastEventSuccess) || noEventEvaluated))
        {
            lastTimeHeardSignal = UnityEngine.Time.realtimeSinceStartup;
        }

        if (playerAudioLevel > GetSilenceThreshold()) {
            LastTimeReallyHeardSomething = UnityEngine.Time.realtimeSinceStartup;
        }

        // Clean means playback does not dominate the mic, or the last event succeeded outside
        // tuning.
        if (!playbackDominatesMic || (!isTuning && lastEventId != null && lastEventSuccess))
        {
            lastCleanSignalTime = UnityEngine.Time.realtimeSinceStartup;
        }
    }

    void UpdateAudioState()
    {
        noEventEvaluated = lastEventId == null;

        // With no running evaluator, micRms comes from the local monitor instead of the
        // evaluator's crosstalk-corrected stream, and both flags are cleared.
        if (evaluator == null || evaluator.PauseEvaluation)
        {
            micRms = rmsMonitor.Peak;
            noEventEvaluated = false;
            playbackDominatesMic = false;
        }
        playerAudioLevel = UnityEngine.Mathf.Clamp(AudioLevelGain * micRms, 0f, 1f);

        isClipping = clippingDetector.IsClipping;
        // Playback dominance only counts from the seventh evaluated event on. With fewer, the
        // field is cleared here and stays false until the stream emits again.
        playbackDominatesMic &= evaluatedEventCount >= 7;
    }

    static UniRx.IObservable<UniRx.Unit> SelectAllEventsReset(Drasaren.WelEvaluator.WelEvaluator source)
    {
        return source.AllEventsReset;
    }

    void OnAllEventsReset(UniRx.Unit unit)
    {
        // Resetting the count also restarts the seven-event wait used by UpdateAudioState.
        lastEventId = null;
        evaluatedEventCount = 0;
    }

    static UniRx.IObservable<Drasaren.WelEvaluator.EventSuccessAndTiming> SelectEventEvaluated(Drasaren.WelEvaluator.WelEvaluator source)
    {
        return source.EventEvaluated;
    }

    void OnEventEvaluated(Drasaren.WelEvaluator.EventSuccessAndTiming result)
    {
        lastEventSuccess = result.Success;
        lastEventId = result.EventId;
        evaluatedEventCount++;
    }

    static UniRx.IObservable<float> SelectAverageRms(Drasaren.WelEvaluator.WelEvaluator source)
    {
        return source.GameplayAverageRmsMicTotal;
    }

    void OnAverageRms(float value)
    {
        averageGameplayRms = value;
    }

    static UniRx.IObservable<float> SelectRmsMinusCrosstalk(Drasaren.WelEvaluator.WelEvaluator source)
    {
        return source.RmsMicMinusCrosstalk;
    }

    void OnRmsMinusCrosstalk(float value)
    {
        micRms = value;
    }

    static UniRx.IObservable<bool> SelectPlaybackDominates(Drasaren.WelEvaluator.WelEvaluator source)
    {
        return source.GamePlaybackDominatesMicSignal;
    }

    void OnPlaybackDominates(bool value)
    {
        playbackDominatesMic = value;
    }

    void OnEvaluatorChanged(Drasaren.WelEvaluator.WelEvaluator source)
    {
        // Only the event id is cleared here, while the event count and the last success are kept.
        lastEventId = null;
        evaluator = source;
    }

    static UniRx.IObservable<StringTunedArgs> SelectStringTuned(XZbKZRe tuner)
    {
        return tuner.StringTuned;
    }

    void OnTunerChanged(XZbKZRe tuner)
    {
        // Tuning is active exactly while a tuner instance is present.
        isTuning = tuner != null;
    }

    float ReadRmsPeak(long frame)
    {
        return rmsMonitor != null ? rmsMonitor.Peak : 0f;
    }
}
}

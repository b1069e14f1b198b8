/*
 * Tracks how loud the player is at the microphone and records when they were last heard, when
 * input clipped, when game playback drowned the mic, and when a string was last tuned. Reactive
 * subscriptions to the current gameplay evaluator and the active tuner keep cached state (last
 * event, success, mic RMS, playback dominance, tuner levels) up to date. Tick runs every frame: it
 * creates the RMS and clipping monitors once an audio engine exists, turns the cached values into
 * a level, and stamps the time fields with realtimeSinceStartup. Callers read those timestamps to
 * judge how long a condition has held.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Drasaren.WelEvaluator;
using Zenject;

public class PlayerAudioLevelMonitor : ITickable, IDisposable
{
  private readonly CompositeDisposable disposables = new CompositeDisposable();
  private RmsMonitor rmsMonitor;
  private ClippingDetector clippingDetector;
  public float playerAudioLevel;
  private const float AudioLevelGain = 2.5f;
  private bool isClipping;
  private bool playbackDominatesMic;
  private bool isTunerActive;
  /// <summary>
  /// Tuning-derived values start at -1 to mean "not measured yet"; the getters and the ratio check
  /// against this.
  /// </summary>
  private float lastStringTunedTime = -1f;
  private float lastHeardTime;
  private float lastClippingTime;
  private float tuningAudioLevel = -1f;
  private float gameplayAverageRms = -1f;
  private float lastPlaybackDominatedTime;
  private bool noCurrentEvent;
  private bool lastEventSucceeded;
  private ExerciseEvent lastEvent;
  private int evaluatedEventCount;
  private float[] stringAudioLevels;
  private float micRms;
  /// <summary>
  /// Starts at 0.01 and only ever falls, to the quietest level reported while tuning, and
  /// GetHearingThreshold is built on it.
  /// </summary>
  private float minimumAudioLevel = 0.01f;
  private Drasaren.WelEvaluator.WelEvaluator evaluator;

  public float LastTimeReallyHeardSomething { get; private set; }

  /// <summary>
  /// Returns -1 until both the tuning level and the gameplay average are positive. For example, a
  /// tuning level of 0.2 against a gameplay average of 0.1 gives 2.
  /// </summary>
  public float GetTuningToGameplayLevelRatio()
  {
    if ((double) this.tuningAudioLevel <= 0.0 || (double) this.gameplayAverageRms <= 0.0)
      return -1f;
    return this.tuningAudioLevel / this.gameplayAverageRms;
  }

  public float GetLastHeardTime()
  {
    return this.lastHeardTime;
  }

  public float GetLastClippingTime()
  {
    return this.lastClippingTime;
  }

  public float GetLastPlaybackDominatedTime()
  {
    return this.lastPlaybackDominatedTime;
  }

  public float GetLastStringTunedTime()
  {
    return this.lastStringTunedTime;
  }

  /// <summary>
  /// Emits the raw RMS monitor peak on every frame update, and emits 0 until Tick has created the
  /// monitor.
  /// </summary>
  public readonly UniRx.IObservable<float> PlayerRmsPeak;

  public PlayerAudioLevelMonitor(GameplayContext context)
  {
    // Starting the heard time at creation stops a new monitor from reporting a long silence before
    // anything has been measured.
    this.lastHeardTime = Time.realtimeSinceStartup;
    this.lastClippingTime = -1f;
    // Each stream is taken through SelectAndSwitchWhereNotNull from the evaluator or tuner, and
    // every subscription is added to disposables so Dispose ends them all at once.
    context.MainGameplayEvaluator.SelectAndSwitchWhereNotNull<Drasaren.WelEvaluator.WelEvaluator, EvaluationResetArgs>(new Func<Drasaren.WelEvaluator.WelEvaluator, UniRx.IObservable<EvaluationResetArgs>>(SelectEventsReset)).Subscribe<EvaluationResetArgs>(new Action<EvaluationResetArgs>(this.OnEventsReset)).AddTo((ICollection<IDisposable>) this.disposables);
    context.MainGameplayEvaluator.SelectAndSwitchWhereNotNull<Drasaren.WelEvaluator.WelEvaluator, EventSuccessAndTiming>(new Func<Drasaren.WelEvaluator.WelEvaluator, UniRx.IObservable<EventSuccessAndTiming>>(SelectEventEvaluated)).Subscribe<EventSuccessAndTiming>(new Action<EventSuccessAndTiming>(this.OnEventEvaluated)).AddTo((ICollection<IDisposable>) this.disposables);
    context.MainGameplayEvaluator.SelectAndSwitchWhereNotNull<Drasaren.WelEvaluator.WelEvaluator, float>(new Func<Drasaren.WelEvaluator.WelEvaluator, UniRx.IObservable<float>>(SelectGameplayAverageRms)).Subscribe<float>(new Action<float>(this.OnGameplayAverageRms)).AddTo((ICollection<IDisposable>) this.disposables);
    context.MainGameplayEvaluator.SelectAndSwitchWhereNotNull<Drasaren.WelEvaluator.WelEvaluator, float>(new Func<Drasaren.WelEvaluator.WelEvaluator, UniRx.IObservable<float>>(SelectRmsMicMinusCrosstalk)).Subscribe<float>(new Action<float>(this.OnRmsMicMinusCrosstalk)).AddTo((ICollection<IDisposable>) this.disposables);
    context.MainGameplayEvaluator.SelectAndSwitchWhereNotNull<Drasaren.WelEvaluator.WelEvaluator, bool>(new Func<Drasaren.WelEvaluator.WelEvaluator, UniRx.IObservable<bool>>(SelectPlaybackDominatesMic)).Subscribe<bool>(new Action<bool>(this.OnPlaybackDominatesMic)).AddTo((ICollection<IDisposable>) this.disposables);
    context.MainGameplayEvaluator.Subscribe<Drasaren.WelEvaluator.WelEvaluator>(new Action<Drasaren.WelEvaluator.WelEvaluator>(this.OnEvaluatorChanged)).AddTo((ICollection<IDisposable>) this.disposables);
    context.ActiveTuner.SelectAndSwitchWhereNotNull<Tuner, StringTunedArgs>(new Func<Tuner, UniRx.IObservable<StringTunedArgs>>(SelectStringTuned)).Subscribe<StringTunedArgs>(new Action<StringTunedArgs>(this.OnStringTuned)).AddTo((ICollection<IDisposable>) this.disposables);
    context.ActiveTuner.Subscribe<Tuner>(new Action<Tuner>(this.OnTunerChanged)).AddTo((ICollection<IDisposable>) this.disposables);
    this.PlayerRmsPeak = Observable.EveryUpdate().Select<long, float>(new Func<long, float>(this.GetRmsPeak));
  }

  public void Dispose()
  {
    // Subscriptions are ended before the monitors are released, so a late callback cannot act on a
    // disposed monitor.
    this.disposables.Dispose();
    Disposable.SafeDispose<ClippingDetector>(ref this.clippingDetector);
    Disposable.SafeDispose<RmsMonitor>(ref this.rmsMonitor);
  }

  private float GetHearingThreshold()
  {
    float num = 1f;
    // Hammer-on/pull-off events tend to be quieter, so the threshold doubles for them: a 0.01
    // minimum becomes 0.02.
    if (this.lastEvent != null && this.lastEvent.Type == ExerciseEventType.HMPulloff)
      num = 2f;
    return num * this.minimumAudioLevel;
  }

  private void OnStringTuned(StringTunedArgs args)
  {
    this.lastStringTunedTime = UnityEngine.Time.realtimeSinceStartup;
    // Levels are kept for six strings; a tuned string with a higher index updates the tuned time
    // but stores no level.
    if (this.stringAudioLevels == null)
      this.stringAudioLevels = new float[6];
    if (args.StringIndex >= this.stringAudioLevels.Length)
      return;
    this.stringAudioLevels[args.StringIndex] = args.AudioLevel;
    if ((double) this.minimumAudioLevel > (double) args.AudioLevel)
      this.minimumAudioLevel = args.AudioLevel;
    // Using the second-lowest level instead of the lowest keeps one unusually quiet string from
    // setting the tuning reference on its own.
    this.tuningAudioLevel = PlayerAudioLevelMonitor.GetSecondLowestPositive(this.stringAudioLevels);
  }

  /// <summary>
  /// Returns -1 when fewer than two levels are positive, and zero entries (strings not yet tuned)
  /// are skipped. For [0.3, 0, 0.1, 0.2], 0.3 first becomes the lowest, 0.1 then takes its place
  /// and pushes 0.3 to second, and 0.2 replaces 0.3 as second, so 0.2 is returned. Equal values
  /// count twice, so [0.1, 0.1] returns 0.1.
  /// </summary>
  private static float GetSecondLowestPositive(float[] levels)
  {
    if (levels == null || levels.Length < 2)
      return -1f;
    float valA = -1f;
    float valB = -1f;
    for (int index = 0; index < levels.Length; ++index)
    {
      if ((double) levels[index] > 0.0)
      {
        if ((double) valA == -1.0 || (double) valA > (double) levels[index])
        {
          valB = valA;
          valA = levels[index];
        }
        else if ((double) valB == -1.0 || (double) valB > (double) levels[index])
        {
          valB = levels[index];
        }
      }
    }
    return valB;
  }

  public void Tick()
  {
    AudioEngine instance = AudioEngine.Instance;
    // The monitors need a live AudioEngine, so they are built on the first frame one exists, and
    // rebuilt as a pair if either is missing.
    if (instance != null && (this.clippingDetector == null || this.rmsMonitor == null))
    {
      Disposable.SafeDispose<ClippingDetector>(ref this.clippingDetector);
      this.clippingDetector = new ClippingDetector(instance, 0.99f, 0.1, TimeSpan.FromMilliseconds(50.0), TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(5.0));
      Disposable.SafeDispose<RmsMonitor>(ref this.rmsMonitor);
      this.rmsMonitor = new RmsMonitor(instance, 0.09, 0.5);
    }
    // Until both monitors exist, no level or timestamp is updated.
    if (this.clippingDetector == null || this.rmsMonitor == null)
      return;
    this.UpdateLevels();
    // Clipping is only recorded during gameplay, outside the tuner, while the last evaluated event
    // failed.
    if (this.isClipping && !this.isTunerActive && this.lastEvent != null && !this.lastEventSucceeded)
      this.lastClippingTime = Time.realtimeSinceStartup;
    // The heard time also refreshes when the last event succeeded outside the tuner or there is no
    // current event, so silence only builds up while an event is pending or failing.
    // LastTimeReallyHeardSomething, below, depends on the level alone.
    if ((double) this.playerAudioLevel > (double) this.GetHearingThreshold() || !this.isTunerActive && this.lastEvent != null && this.lastEventSucceeded || this.noCurrentEvent)
      this.lastHeardTime = Time.realtimeSinceStartup;
    if ((double) this.playerAudioLevel > (double) this.GetHearingThreshold())
      this.LastTimeReallyHeardSomething = Time.realtimeSinceStartup;
    // Playback dominance is not recorded while the last event succeeded outside the tuner.
    if (!this.playbackDominatesMic || !this.isTunerActive && this.lastEvent != null && this.lastEventSucceeded)
      return;
    this.lastPlaybackDominatedTime = Time.realtimeSinceStartup;
  }

  private void UpdateLevels()
  {
    // With no evaluator or with evaluation paused, the level falls back to the raw RMS peak, and
    // the event and playback flags are cleared; otherwise micRms holds the evaluator's
    // crosstalk-reduced value.
    this.noCurrentEvent = this.lastEvent == null;
    if (this.evaluator == null || this.evaluator.PauseEvaluation)
    {
      this.micRms = this.rmsMonitor.Peak;
      this.noCurrentEvent = false;
      this.playbackDominatesMic = false;
    }
    // The 2.5 gain and clamp map RMS to 0..1, so RMS 0.2 gives 0.4 and anything from 0.4 up gives
    // 1.
    this.playerAudioLevel = Mathf.Clamp(2.5f * this.micRms, 0.0f, 1f);
    this.isClipping = this.clippingDetector.IsClipping;
    // Playback dominance is ignored until at least 7 events have been evaluated. Clearing the
    // field here lasts until the evaluator reports a new value.
    this.playbackDominatesMic &= this.evaluatedEventCount >= 7;
  }

    private static UniRx.IObservable<EvaluationResetArgs> SelectEventsReset(Drasaren.WelEvaluator.WelEvaluator evaluator)
    {
        return evaluator.EventsReset;
    }

  /// <summary>
  /// Only a reset that names no specific event clears the last event and the evaluated-event count.
  /// </summary>
  private void OnEventsReset(EvaluationResetArgs args)
  {
    if (args.Event != null)
      return;
    this.lastEvent = (ExerciseEvent) null;
    this.evaluatedEventCount = 0;
  }

    private static UniRx.IObservable<EventSuccessAndTiming> SelectEventEvaluated(Drasaren.WelEvaluator.WelEvaluator evaluator)
    {
        return evaluator.EventEvaluated;
    }

  private void OnEventEvaluated(EventSuccessAndTiming args)
  {
    this.lastEventSucceeded = args.Success;
    this.lastEvent = args.Event;
    ++this.evaluatedEventCount;
  }

    private static UniRx.IObservable<float> SelectGameplayAverageRms(Drasaren.WelEvaluator.WelEvaluator evaluator)
    {
        return evaluator.GameplayAverageRmsMicTotal;
    }

    private void OnGameplayAverageRms(float value)
  {
    this.gameplayAverageRms = value;
  }

    private static UniRx.IObservable<float> SelectRmsMicMinusCrosstalk(Drasaren.WelEvaluator.WelEvaluator evaluator)
    {
        return evaluator.RmsMicMinusCrosstalk;
    }

    private void OnRmsMicMinusCrosstalk(float value)
  {
    this.micRms = value;
  }

    private static UniRx.IObservable<bool> SelectPlaybackDominatesMic(Drasaren.WelEvaluator.WelEvaluator evaluator)
    {
        return evaluator.GamePlaybackDominatesMicSignal;
    }

    private void OnPlaybackDominatesMic(bool value)
  {
    this.playbackDominatesMic = value;
  }

  /// <summary>
  /// Switching evaluators forgets the last event but keeps the evaluated-event count.
  /// </summary>
  private void OnEvaluatorChanged(Drasaren.WelEvaluator.WelEvaluator evaluator)
  {
    this.lastEvent = (ExerciseEvent) null;
    this.evaluator = evaluator;
  }

    private static UniRx.IObservable<StringTunedArgs> SelectStringTuned(Tuner tuner)
    {
        return tuner.StringTuned;
    }

    private void OnTunerChanged(Tuner tuner)
  {
    this.isTunerActive = tuner != null;
  }

  private float GetRmsPeak(long frame)
  {
    if (this.rmsMonitor == null)
      return 0.0f;
    return this.rmsMonitor.Peak;
  }
}

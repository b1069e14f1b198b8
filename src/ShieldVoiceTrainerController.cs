/*
 * Runs a microphone-driven shield trainer: each frame the controller reads an RMS input level,
 * scales it between calibrated quiet and loud levels, drives the shield strength with it, and
 * forwards it to whichever phase object is held in GameStatus. The phases chain through their
 * completion callbacks: a countdown, loud calibration, a countdown, quiet calibration, a final
 * countdown, then gameplay, which reports back through HandleGameplayUpdate and HandleGameplayEnd.
 * Enemies, powerups and rhythm indicators come from three pools and are tracked in a shared active
 * list. The parent transform an element was created under decides which pool it returns to.
 */
using DG.Tweening;
using MusicRepresentations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UniRx;
using UnityEngine;

public class ShieldVoiceTrainerController : MonoBehaviour
{
    private const float AnimationTime = 0.1f;
    /// <summary>
    /// Used as the duration of both the loud and the quiet calibration phase.
    /// </summary>
    private const float MinimumCalibrationTime = 2f;
    private const float MaximumCalibrationTime = 3f;

    [Header("Prefabs")]
    public ShieldVoiceTrainerIncomingElement EnemyPrefab;
    public ShieldVoiceTrainerIncomingElement PowerupPrefab;
    public ShieldVoiceTrainerIncomingElement IndicatorPrefab;

    [SerializeField]
    [Header("Linked components")]
    private ShieldVoiceTrainerNexus nexus = null;

    [SerializeField]
    private ShieldVoiceTrainerShield shield = null;

    public Transform EnemiesParent;
    public Transform PowerupsParent;
    public Transform RhythmIndicatorsParent;

    /// <summary>
    /// Stays 0 until quiet calibration reports a value, so normalization counts up from silence
    /// before then.
    /// </summary>
    private float minimumInputLevel;
 
    /// <summary>
    /// Cleared at the start of every Update, so PlayBeat sounds at most one click between two
    /// clears, however many indicators are disposed.
    /// </summary>
    private bool beatPlayed;

    private ShieldVoiceTrainerGameResult statistics;
    private RmsMonitor rmsMonitor;
    private ISynth synth;

    private Pool<ShieldVoiceTrainerIncomingElement> enemyPool;
    private Pool<ShieldVoiceTrainerIncomingElement> powerupPool;
    private Pool<ShieldVoiceTrainerIncomingElement> rhythmIndicatorPool;
    /// <summary>
    /// Backing list for Elements; entries are added by the Setup methods and removed by
    /// DisposeIncomingElement.
    /// </summary>
    private List<ShieldVoiceTrainerIncomingElement> activeElements;

    public ShieldVoiceTrainerGameData Data { get; private set; }

    public ShieldVoiceTrainerNexus Nexus => nexus;
    public ShieldVoiceTrainerShield Shield => shield;
    public ReadOnlyCollection<ShieldVoiceTrainerIncomingElement> Elements { get; private set; }

    /// <summary>
    /// Holds the current phase; each phase's completion callback replaces Value with the next
    /// phase.
    /// </summary>
    public ReactiveProperty<IGameStatus> GameStatus = new ReactiveProperty<IGameStatus>();

    /// <summary>
    /// Reads 0 when no monitor exists, for example after OnDestroy has disposed it.
    /// </summary>
    private float InputLevel => rmsMonitor != null ? rmsMonitor.Level : 0f;

    /// <summary>
    /// Starts at 1 and is overwritten live by loud calibration with the highest level heard.
    /// </summary>
    private float maximumInputLevel = 1f;

    /// <summary>
    /// Maps the raw level into 0..1 between the calibrated bounds: with minimum 0.02 and maximum
    /// 0.22, a level of 0.12 gives 0.5 and anything above 0.22 clamps to 1. A zero or negative
    /// range yields 0.
    /// </summary>
    private float NormalizedInputLevel
    {
        get
        {
            float inputRange = maximumInputLevel - minimumInputLevel;
            return inputRange > 0f ? Mathf.Clamp01((InputLevel - minimumInputLevel) / inputRange) : 0f;
        }
    }
    
    /// <summary>
    /// Each pool gets its factory and a count; Elements wraps the live list, so readers see later
    /// additions and removals.
    /// </summary>
    private void Awake()
    {
        enemyPool = new Pool<ShieldVoiceTrainerIncomingElement>(InstantiateEnemyPrefab, 5, 0);
        powerupPool = new Pool<ShieldVoiceTrainerIncomingElement>(InstantiatePowerupPrefab, 5, 0);
        rhythmIndicatorPool = new Pool<ShieldVoiceTrainerIncomingElement>(InstantiateRhythmIndicatorPrefab, 10, 0);
        activeElements = new List<ShieldVoiceTrainerIncomingElement>();
        Elements = activeElements.AsReadOnly();
    }

    private void Start()
    {        
        StartRMSMonitor();
        InitializeSynth();
    }

    /// <summary>
    /// The flag is cleared before the phase update so that indicators disposed during that update
    /// can still click; the shield follows the voice in every phase, countdowns included.
    /// </summary>
    private void Update()
    {
        float normalizedInputLevel = NormalizedInputLevel;
        float inputLevel = InputLevel;

        Shield.Strength = normalizedInputLevel;
        beatPlayed = false;

        if (GameStatus.HasValue)
            GameStatus.Value.Update(Time.deltaTime, normalizedInputLevel, inputLevel);
    }

    private void OnDestroy()
    {
        StopRMSMonitor();
        DisposeSynth();
    }

    #region Game Setup
    /// <summary>
    /// Entry point that resets statistics, fills the nexus, sizes the shield and starts the phase
    /// chain; it relies on Awake having built the pools.
    /// </summary>
    public void SetupTrainer(ShieldVoiceTrainerGameData data) {
        Data = data;
        statistics = new ShieldVoiceTrainerGameResult();
        
        InitializeNexus();
        InitializeShield();

        StartShoutCountdown();
    }

    /// <summary>
    /// Scale is reset because an enemy returned by DisposeEnemy was tweened to zero scale; health
    /// and maximum health start equal.
    /// </summary>
    public void SetupIncomingEnemy(float distance, float angle, float strength, string text, float length, float health) {
        var instance = enemyPool.Get();

        instance.transform.localScale = Vector3.one;
        instance.Distance = distance;
        instance.Angle = angle;
        instance.Strength = strength;
        instance.Text = text;
        instance.Health = health;
        instance.MaximumHealth = health;
        instance.Length = length;
        instance.gameObject.SetActive(true);

        activeElements.Add(instance);
    }

    /// <summary>
    /// Powerups carry text and strength but no health or length.
    /// </summary>
    public void SetupIncomingPowerup(float distance, float angle, float strength, string text) {
        var instance = powerupPool.Get();
        
        instance.transform.localScale = Vector3.one;
        instance.Distance = distance;
        instance.Angle = angle;        
        instance.Strength = strength;        
        instance.Text = text;
        instance.Health = 0f;
        instance.MaximumHealth = 0f;
        instance.Length = 0f;
        instance.gameObject.SetActive(true);

        activeElements.Add(instance);
    }

    /// <summary>
    /// Indicators always get strength 0.25 and no text.
    /// </summary>
    public void SetupIncomingRhythmIndicator(float distance, float angle) {
        var instance = rhythmIndicatorPool.Get();

        instance.transform.localScale = Vector3.one;
        instance.Distance = distance;
        instance.Angle = angle;        
        instance.Strength = 0.25f;        
        instance.Text = null;
        instance.Health = 0f;
        instance.MaximumHealth = 0f;
        instance.Length = 0f;
        instance.gameObject.SetActive(true);

        activeElements.Add(instance);
    }

    /// <summary>
    /// The element leaves the active list first, then its parent transform picks the disposal:
    /// enemies shrink and call back after the tween, while powerups and indicators are returned and
    /// call back at once. An element under none of the three parents is only removed from the list
    /// and the callback is not invoked.
    /// </summary>
    public void DisposeIncomingElement(ShieldVoiceTrainerIncomingElement element, Action callback) {
        activeElements.Remove(element);

        if (element.transform.parent == EnemiesParent)
        {
            DisposeEnemy(element, callback);
        }
        else if (element.transform.parent == PowerupsParent)
        {
            DisposePowerup(element, callback);
        }

        if (element.transform.parent == RhythmIndicatorsParent)
        {
            DisposeRhythmIndicator(element, callback);
        }
    }

    /// <summary>
    /// The callback runs only after the shrink tween finishes and the nexus is deactivated.
    /// </summary>
    public void DisposeNexus(ShieldVoiceTrainerNexus nexus, Action callback) {
        nexus.transform.DOScale(Vector3.zero, AnimationTime).OnComplete(() => {
            nexus.gameObject.SetActive(false);
            if (callback != null) callback();
        });        
    }

    /// <summary>
    /// The nexus starts full, at 10 of 10 energy.
    /// </summary>
    private void InitializeNexus() {
        var maximumEnergy = 10f;

        Nexus.MaximumEnergy = maximumEnergy;
        Nexus.Energy = maximumEnergy;
    }
    
    private void InitializeShield() {
        Shield.Radius = 2.5f;
    }
    #endregion

    /// <summary>
    /// Each new count pops the label to triple size and shrinks it back over 0.9 s, just inside one
    /// second per tick.
    /// </summary>
    private void CountdownUpdated(int countdown) {
        MenuPage<ShieldVoiceTrainerMenuPage>.Instance.CountdownLabel.text = countdown.ToString();
        MenuPage<ShieldVoiceTrainerMenuPage>.Instance.CountdownLabel.transform.localScale = new Vector3(3f, 3f, 3f);
        MenuPage<ShieldVoiceTrainerMenuPage>.Instance.CountdownLabel.transform.DOScale(new Vector3(1f, 1f, 1f), 0.9f);
    }

    #region Game Status
    private void StartShoutCountdown() {        
        MenuPage<ShieldVoiceTrainerMenuPage>.Instance.ReadyMessageLabel.text = "Get ready to shout in:";
        
        GameStatus.Value = new CountdownStatus(3f, 
            CountdownUpdated, 
            StartCalibratingMaximum);
    }

    /// <summary>
    /// The running highest level is written to maximumInputLevel on every counted frame, and the
    /// fill amount is remaining time over total, so the bar drains from 1 toward 0.
    /// </summary>
    private void StartCalibratingMaximum() {        
        GameStatus.Value = new CalibratingMaximumStatus(MinimumCalibrationTime, 
            (value, progress) => {
                maximumInputLevel = value;
                MenuPage<ShieldVoiceTrainerMenuPage>.Instance.ProgressImage.fillAmount = progress;
            }, 
            StartSilenceCountdown);
    }

    private void StartSilenceCountdown() {
        MenuPage<ShieldVoiceTrainerMenuPage>.Instance.ReadyMessageLabel.text = "Be quiet in:";

        GameStatus.Value = new CountdownStatus(3f, 
            CountdownUpdated,
            StartCalibratingMinimum);
    }

    /// <summary>
    /// The calibrated maximum is passed in so the quiet phase can set its threshold relative to the
    /// loud level.
    /// </summary>
    private void StartCalibratingMinimum() {
        GameStatus.Value = new CalibratingMinimumStatus(MinimumCalibrationTime,
            maximumInputLevel,
            (value) => {
                minimumInputLevel = value;
            },
            StartGameCountdown);
    }

    private void StartGameCountdown() {
        MenuPage<ShieldVoiceTrainerMenuPage>.Instance.ReadyMessageLabel.text = "Game begins in:";

        GameStatus.Value = new CountdownStatus(3f, 
            CountdownUpdated, 
            StartGame);
    }

    /// <summary>
    /// Gameplay receives this controller so it can spawn and dispose elements through the Setup and
    /// Dispose methods.
    /// </summary>
    private void StartGame() {        
        GameStatus.Value = new ShieldVoiceTrainer(this, HandleGameplayUpdate, HandleGameplayEnd);        
    }

    /// <summary>
    /// The energy bar width is Energy over MaximumEnergy: 7 of 10 sets anchorMax.x to 0.7.
    /// </summary>
    private void HandleGameplayUpdate(ShieldVoiceTrainer.FrameResult gameStats) {
        var offset = MenuPage<ShieldVoiceTrainerMenuPage>.Instance.ShieldEnergyBarRectTransform.anchorMax;
        offset.x = Nexus.Energy / Nexus.MaximumEnergy;
        MenuPage<ShieldVoiceTrainerMenuPage>.Instance.ShieldEnergyBarRectTransform.anchorMax = offset;

        // Shown immediately; a later DisplayResult in the same call can follow it.
        if (gameStats.BeatsToMoveBack > 0)
            MenuPage<ShieldVoiceTrainerMenuPage>.Instance.DisplayResult("Too loud!!", Color.red, "X(", Color.white);

        string sideMessage = null;
        Color sideMessageColor = Color.white;

        // Only a positive gain from shield kills is graded by accuracy: below 0.1 is Meh, below
        // 0.5 OK, below 0.75 Good, else Great, so 0.6 counts as Good and is added to the accuracy
        // totals.
        if (gameStats.EnergyIncrementFromElementsDestroyedByShield > 0f) {
            var perfection = gameStats.DestroyedWaveAccuracy;

            sideMessageColor = perfection < 0.1 ? Color.red : Color.green;

            if (perfection < 0.1f) {
                sideMessage = "Meh...";
                statistics.NumberOfBadResults++;
            } else if (perfection < 0.5f) {
                sideMessage = "OK!";
                statistics.NumberOfOkResults++;
            } else if (perfection < 0.75f) {
                sideMessage = "Good!";
                statistics.NumberOfGoodResults++;
            } else {
                sideMessage = "Great!";
                statistics.NumberOfGreatResults++;
            }

            statistics.AccuracySum += gameStats.DestroyedWaveAccuracy;
            statistics.NumberOfAccuracyResults++;
        } else if (gameStats.EnergyIncrementFromElementsDestroyedByShield < 0f) {
            sideMessage = "NO!! D:";
            sideMessageColor = Color.red;
        }

        // Later checks overwrite the message, so absorption beats nexus damage, which beats the
        // shield-kill grade.
        if (gameStats.EnergyIncrementFromElementsReachingNexus < 0f) {
            sideMessage = "OUCH!";
            sideMessageColor = Color.red;
        }
            
        if (gameStats.EnergyIncrementFromElementsAbsorbedByShield > 0f) {
            sideMessage = "Nice!! :)";
            sideMessageColor = Color.green;
        }
            
        if (sideMessage != null) {
            // The total change is shown as a share of maximum energy: +1.5 of 10 gives 0.15,
            // formatted as "+15.0%", and a loss uses the minus section.
            var sideMessageIncrement = gameStats.EnergyIncrementTotal / Nexus.MaximumEnergy;
            var sideMessageIncrementText = sideMessageIncrement.ToString("+##0.0%;-##0.0%");

            MenuPage<ShieldVoiceTrainerMenuPage>.Instance.DisplayResult(sideMessage, sideMessageColor, sideMessageIncrementText, Color.white);
        }
    }

    /// <summary>
    /// Completed records the win flag before the accumulated statistics are handed to the menu
    /// page.
    /// </summary>
    private void HandleGameplayEnd(bool won) {
        statistics.Completed = won;
        MenuPage<ShieldVoiceTrainerMenuPage>.Instance.EndTrainer(statistics);        
    }
    #endregion

    #region Calibration
    /// <summary>
    /// Created only if absent, so repeated calls keep the existing monitor.
    /// </summary>
    private void StartRMSMonitor() {
        if (rmsMonitor == null) {
            rmsMonitor = new RmsMonitor(AudioEngine.Instance, 0.01, 0.5);
        }
    }

    private void StopRMSMonitor() {
        Disposable.SafeDispose(ref rmsMonitor);
    }
    #endregion

    #region Prefab Instantiation
    /// <summary>
    /// Instances are created inactive under their category parent, which DisposeIncomingElement
    /// later uses to find the right pool.
    /// </summary>
    private ShieldVoiceTrainerIncomingElement InstantiateEnemyPrefab() {
        var instance = EnemiesParent.InstantiateAndPrepare<ShieldVoiceTrainerIncomingElement>(EnemyPrefab, false, null);
        instance.gameObject.SetActive(false);
        return instance;
    }

    private ShieldVoiceTrainerIncomingElement InstantiatePowerupPrefab() {
        var instance = PowerupsParent.InstantiateAndPrepare<ShieldVoiceTrainerIncomingElement>(PowerupPrefab, false, null);
        instance.gameObject.SetActive(false);
        return instance;
    }

    private ShieldVoiceTrainerIncomingElement InstantiateRhythmIndicatorPrefab() {
        var instance = RhythmIndicatorsParent.InstantiateAndPrepare<ShieldVoiceTrainerIncomingElement>(IndicatorPrefab, false, null);
        instance.gameObject.SetActive(false);
        return instance;
    }
    #endregion
    #region Synth Helpers
    /// <summary>
    /// Repeated calls keep the existing synth.
    /// </summary>
    private void InitializeSynth()
    {
        if (synth != null)
        {
            return;
        }

        synth = SynthFactory.SynthForClick();
    }

    private void DisposeSynth()
    {
        if (synth == null)
        {
            return;
        }

        Disposable.SafeDispose(ref synth);
    }

    /// <summary>
    /// Plays a fixed MIDI note 76 for one second at full velocity, skipped if a beat already
    /// sounded since the last Update or no synth exists.
    /// </summary>
    private void PlayBeat()
    {
        if (beatPlayed)
        {
            return;
        }

        if (synth == null)
        {
            return;
        }

        synth.PlayMidiNote(76, TimeSpan.Zero, TimeSpan.FromSeconds(1), 1f);
        beatPlayed = true;
    }
    #endregion

    #region Pool Disposal
    /// <summary>
    /// The element stays visible for AnimationTime after leaving Elements, and it returns to the
    /// pool at zero scale, which the Setup methods undo.
    /// </summary>
    private void DisposeEnemy(ShieldVoiceTrainerIncomingElement element, Action callback)
    {
        element.transform.DOScale(Vector3.zero, AnimationTime).OnComplete(() => {
            element.gameObject.SetActive(false);
            enemyPool.Return(element);
            if (callback != null) callback();
        });
    }

    private void DisposePowerup(ShieldVoiceTrainerIncomingElement element, Action callback)
    {
        element.gameObject.SetActive(false);
        powerupPool.Return(element);
        if (callback != null) callback();
    }

    /// <summary>
    /// Returning an indicator is what triggers the click, so the beat sounds when an indicator is
    /// disposed.
    /// </summary>
    private void DisposeRhythmIndicator(ShieldVoiceTrainerIncomingElement element, Action callback)
    {
        element.gameObject.SetActive(false);
        rhythmIndicatorPool.Return(element);
        PlayBeat();
        if (callback != null) callback();
    }
    #endregion
}

/// <summary>
/// Measures the loud level. Time only runs down on frames whose input exceeds 35% of the highest
/// level so far. The highest starts at 0, so the first nonzero frame counts, and a silent input
/// waits without progress. With a highest of 0.4, a frame at 0.1 (below 0.14) neither updates the
/// value nor advances the clock. Completion fires once, on the first frame after the remaining time
/// has reached zero.
/// </summary>
public class CalibratingMaximumStatus : IGameStatus
{
    private readonly Action<float, float> callback;
    private readonly Action completion;

    private const float ActivityThreshold = 0f;
    private const float ActivitySignificanceThreshold = 0.35f;

    private readonly float maximumCalibrationTime;
    private float highestValue;
    private float remainingTime;

    private bool finished;

    public CalibratingMaximumStatus(float maximumCalibrationTime, Action<float, float> progressCallback, Action completionCallback)
    {
        callback = progressCallback;
        completion = completionCallback;
        this.maximumCalibrationTime = maximumCalibrationTime;
        remainingTime = maximumCalibrationTime;
    }

    public void Update(float deltaTime, float normalizedInputLevel, float inputLevel)
    {
        if (finished)
        {
            return;
        }

        if (remainingTime > 0f && inputLevel > highestValue * ActivitySignificanceThreshold)
        {
            highestValue = Mathf.Max(inputLevel, highestValue);
            remainingTime -= deltaTime;

            if (callback != null)
            {
                // With a total of 2 s and 1.5 s left, progress is 0.75.
                var progress = remainingTime / maximumCalibrationTime;
                callback(highestValue, progress);
            }

            return;
        }
        else if (remainingTime <= 0f)
        {
            finished = true;

            if (completion != null)
            {
                completion();
            }
        }
    }
}

/// <summary>
/// Measures the quiet level: only frames below 10% of the loud maximum advance the clock, and the
/// lowest value starts at that maximum. With a maximum of 0.5 the threshold is 0.05, so a frame at
/// 0.03 counts and sets the minimum to 0.03. If the input never drops below the threshold, the
/// phase never completes.
/// </summary>
public class CalibratingMinimumStatus : IGameStatus
{
    private readonly Action<float> callback;
    private readonly Action completion;

    private const float MaximumActivityThreshold = 0.1f;

    private readonly float minimumActivityThreshold;

    private float lowestValue;
    private float remainingTime;

    private bool finished;

    public CalibratingMinimumStatus(float totalTime, float highestValue, Action<float> progressCallback, Action completionCallback)
    {
        callback = progressCallback;
        completion = completionCallback;
        minimumActivityThreshold = highestValue * MaximumActivityThreshold;

        remainingTime = totalTime;
        lowestValue = highestValue;
    }

    public void Update(float deltaTime, float normalizedInputLevel, float inputLevel)
    {
        if (finished)
        {
            return;
        }

        if (remainingTime > 0f && inputLevel < minimumActivityThreshold)
        {
            lowestValue = Mathf.Min(lowestValue, inputLevel);
            remainingTime -= deltaTime;

            if (callback != null)
            {
                callback(lowestValue);
            }

            return;
        }
        else if (remainingTime <= 0f)
        {
            finished = true;

            if (completion != null)
            {
                completion();
            }
        }
    }
}

/// <summary>
/// Counts down whole seconds, reporting the ceiling of the remaining time only when it changes. The
/// constructor reports the first count at once, so a 3-second countdown shows 3 as soon as it is
/// created. At 2.5 s left the display stays 3, and at 2.0 s it shows 2. When time reaches zero or
/// below, completion runs instead of showing 0, and the finished flag keeps it from running twice.
/// </summary>
public class CountdownStatus : IGameStatus
{
    private readonly Action<int> callback;
    private readonly Action completion;
    
    private float remainingTime;
    private int lastCount;

    private bool finished;

    public CountdownStatus(float duration, Action<int> callback, Action completion)
    {
        remainingTime = duration;

        this.callback = callback;
        this.completion = completion;

        UpdateCount(Mathf.CeilToInt(duration));
    }

    private void UpdateCount(int count)
    {
        if (callback != null)
        {
            callback(count);
        }

        lastCount = count;
    }

    public void Update(float deltaTime, float normalizedInputLevel, float inputLevel)
    {
        if (finished)
        {
            return;
        }

        remainingTime -= deltaTime;
        var countToDisplay = Mathf.CeilToInt(remainingTime);
        
        if (remainingTime <= 0f)
        {
            finished = true;

            if (completion != null)
            {
                completion();
            }
        }
        else if (countToDisplay != lastCount)
        {
            UpdateCount(countToDisplay);
        }
    }
}

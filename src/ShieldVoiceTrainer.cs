/*
 * Runs a beat-driven shield minigame one frame at a time. Each Update resets a shared FrameResult
 * and moves every incoming element toward the nexus. It then decides whether each element reached
 * the nexus, was worn down by the shield or was absorbed, and advances a beat clock that spawns
 * rhythm indicators and waves. The energy changes are summed into a total, clamped into the nexus
 * energy and reported through onUpdated, and only then are the marked elements handed to the
 * controller for disposal. The game succeeds once all waves have spawned and no elements remain,
 * and fails when the nexus sits at zero energy while still losing it, once the controller reports
 * the nexus disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Zenject;
using UniRx;

public class ShieldVoiceTrainer : IGameStatus
{
  /// <summary>
  /// Per-frame accumulator: the trainer reuses one instance every frame, so the list and values
  /// passed to onUpdated are cleared by the next Update and must not be kept.
  /// </summary>
  public class FrameResult
  {
    public readonly List<ShieldVoiceTrainerIncomingElement> ElementsToDispose;
    public float EnergySpentOnShield;
    public float EnergyIncrementFromElementsDestroyedByShield;
    public float EnergyIncrementFromElementsAbsorbedByShield;
    public float EnergyIncrementFromElementsReachingNexus;
    public float EnergyIncrementTotal;
    public float DestroyedWaveAccuracy;
    public int BeatsToMoveBack;

    public FrameResult()
    {
      ElementsToDispose = new List<ShieldVoiceTrainerIncomingElement>();
      Reset();
    }

    public void Reset()
    {
      ElementsToDispose.Clear();
      EnergySpentOnShield = 0;
      EnergyIncrementFromElementsDestroyedByShield = 0;
      EnergyIncrementFromElementsAbsorbedByShield = 0;
      EnergyIncrementFromElementsReachingNexus = 0;
      EnergyIncrementTotal = 0;
      DestroyedWaveAccuracy = 0;
      BeatsToMoveBack = 0;
    }

    /// <summary>
    /// Energy from destroyed elements is weighted by the best accuracy this frame, the others are
    /// added unweighted, and shield upkeep is subtracted. Example: destroyed 5 at accuracy 0.6,
    /// absorbed 2, nexus -3, spent 0.5 gives 3 + 2 - 3 - 0.5 = 1.5.
    /// </summary>
    public void CalculateTotal()
    {
      EnergyIncrementTotal = EnergyIncrementFromElementsDestroyedByShield * DestroyedWaveAccuracy +
                             EnergyIncrementFromElementsAbsorbedByShield + EnergyIncrementFromElementsReachingNexus -
                             EnergySpentOnShield;
    }
  }

  private const float SpawnDistance = 10f;
  /// <summary>
  /// Sets elementSpeed together with SecondsPerBeat: an element spawned at 10 reaches
  /// NexusReachDistance after (10 - 0.5) / 2 = 4.75 beats when nothing slows it.
  /// </summary>
  private const float DistancePerBeat = 2f;
  private const float NexusReachDistance = 0.5f;
  private const float TargetingTolerance = 0.5f;
  private const float StrengthMatchTolerance = 0.2f;
  private const float ShakeAmplitude = 0.1f;
  /// <summary>
  /// tan(PI/4) is 1, so a strength difference clamped to [-1, 1] gives a speed factor in [-1, 1].
  /// </summary>
  private const float MaxDeflectionAngle = Mathf.PI * 0.25f;

  private readonly ShieldVoiceTrainerController controller;
  private readonly float secondsPerBeat;
  private readonly float elementSpeed;
  private readonly Action<FrameResult> onUpdated;
  private readonly Action<bool> onFinished;
  private readonly FrameResult result;
  private bool isFinished;
  private bool allWavesSpawned;
  private float timeToNextBeat;
  private int beatsToNextWave;
  private int waveIndex;

  /// <summary>
  /// SecondsPerBeat is read directly from controller.Data and must be positive for elementSpeed to
  /// be a finite speed.
  /// </summary>
  public ShieldVoiceTrainer(ShieldVoiceTrainerController controller, Action<FrameResult> onUpdated, Action<bool> onFinished)
  {
    this.controller = controller;
    secondsPerBeat = controller.Data.SecondsPerBeat;
    elementSpeed = DistancePerBeat / controller.Data.SecondsPerBeat;

    this.onUpdated = onUpdated;
    this.onFinished = onFinished;
    result = new FrameResult();

    // The first wave spawns after its BeatDelay beats. With an empty wave list the counter stays
    // 0, and the first beat marks all waves as spawned.
    if (this.controller != null && this.controller.Data != null && this.controller.Data.Waves != null && this.controller.Data.Waves.Count > 0) {
      waveIndex = 0;
      beatsToNextWave = this.controller.Data.Waves[0].BeatDelay;
    }
  }

  /// <summary>
  /// Reset runs before the isFinished check, so a finished game still clears its result but changes
  /// nothing else. Elements move before waves spawn, so new elements are not moved on the frame
  /// they appear. Shield upkeep is strength per second, so strength 0.8 over 0.5 s costs 0.4. End
  /// conditions are checked last, against the clamped energy, after disposal has been requested.
  /// </summary>
  public void Update(float deltaTime, float elapsedTime, float inputValue)
  {
    var frameResult = result;
    frameResult.Reset();

    if (isFinished) {
      return;
    }

    var nexus = controller.Nexus;
    var shield = controller.Shield;
    var elements = controller.Elements;

    UpdateElements(deltaTime, elements, frameResult);
    UpdateWaves(deltaTime);

    frameResult.EnergySpentOnShield = deltaTime * shield.Strength;
    frameResult.CalculateTotal();

    // Energy stays in [0, MaximumEnergy], so gains past the maximum are lost.
    nexus.Energy = Mathf.Clamp(nexus.Energy + frameResult.EnergyIncrementTotal, 0f, nexus.MaximumEnergy);

    if (onUpdated != null) {
      onUpdated(frameResult);
    }

    DisposeElements(frameResult.ElementsToDispose);
    CheckEndConditions(frameResult);
  }

  private void UpdateElements(float deltaTime, ReadOnlyCollection<ShieldVoiceTrainerIncomingElement> elements, FrameResult frameResult)
  {
    for (int i = 0; i < elements.Count; ++i) {
      UpdateElement(deltaTime, elements[i], frameResult);
    }
  }

  /// <summary>
  /// Checks run in order: nexus, then shield hit, then absorption. An element is targeted within
  /// 0.5 of the shield radius on either side: with radius 3, distances 2.5 to 3.5 count. An
  /// absorbable element inside the radius is absorbed only when the shield does not hit it first.
  /// Elements matching none of the cases move at full speed. The offset is reset each frame, so the
  /// shake shows only while the strengths match.
  /// </summary>
  private void UpdateElement(float deltaTime, ShieldVoiceTrainerIncomingElement element, FrameResult frameResult)
  {
    var shield = controller.Shield;
    float distanceToShield = Mathf.Abs(element.Distance - shield.Radius);
    element.IsTargeted = distanceToShield <= TargetingTolerance;
    element.LocalPositionOffset = Vector3.zero;

    bool reachesNexus = element.Distance <= NexusReachDistance;
    bool hitByShield = shield.Strength > 0f && element.DestroyableByShield && element.IsTargeted;
    bool absorbed = element.AbsorbableByShield && element.Distance < shield.Radius;

    bool clampToShield = false;
    float speedFactor = 1f;

    if (reachesNexus) {
      speedFactor = 0f;
      HandleElementReachingNexus(element, frameResult);
    } else if (hitByShield) {
      clampToShield = true;
      speedFactor = HandleElementTargetedByShield(deltaTime, element, shield, frameResult);
    } else if (absorbed) { 
      speedFactor = 0f;
      HandleElementAbsorbed(element, frameResult);
    }

    float movementTime = deltaTime * speedFactor;
    MoveElement(movementTime, clampToShield, element, shield);
  }

  private void HandleElementReachingNexus(ShieldVoiceTrainerIncomingElement element, FrameResult frameResult)
  {
    frameResult.EnergyIncrementFromElementsReachingNexus +=
      element.IncrementWhenReachingNexus.Constant + element.Strength * element.IncrementWhenReachingNexus.StrengthFactor;
    frameResult.ElementsToDispose.Add(element);
  }

  /// <summary>
  /// Strengths within 0.2 hold the element in place, shake it and drain Health by the elapsed
  /// seconds. At zero health the element is destroyed, with accuracy 1 - 2 * distance to the
  /// shield: 1 on the radius, 0 at the 0.5 edge. Otherwise the element moves at speed factor
  /// tan(clamped difference * PI/4). An element stronger by 0.5 moves inward at about 0.41 speed,
  /// one weaker by 0.5 is pushed outward at the same rate, and a difference of 1 or more gives full
  /// speed.
  /// </summary>
  private float HandleElementTargetedByShield(float deltaTime, ShieldVoiceTrainerIncomingElement element, ShieldVoiceTrainerShield shield, FrameResult frameResult)
  {
    float speedFactor = 1f;
    float distanceToShield = Mathf.Abs(element.Distance - shield.Radius);
    float strengthDifference = element.Strength - shield.Strength;

    if (Mathf.Abs(strengthDifference) < StrengthMatchTolerance) {
      speedFactor = 0f;
      element.LocalPositionOffset = UnityEngine.Random.insideUnitCircle * ShakeAmplitude;
      element.Health -= deltaTime;

      if (element.Health <= 0f) {
        float accuracy = 1f - distanceToShield * 2f;
        frameResult.ElementsToDispose.Add(element);
        // Only the best accuracy among elements destroyed this frame is kept.
        frameResult.DestroyedWaveAccuracy = Mathf.Max(frameResult.DestroyedWaveAccuracy, accuracy);

        frameResult.EnergyIncrementFromElementsDestroyedByShield +=
          element.IncrementWhenDestroyed.Constant + element.Strength * element.IncrementWhenDestroyed.StrengthFactor;
      }
    } else {
      speedFactor = Mathf.Tan(Mathf.Clamp(strengthDifference, -1f, 1f) * MaxDeflectionAngle);
    }

    return speedFactor;
  }

  private void HandleElementAbsorbed(ShieldVoiceTrainerIncomingElement element, FrameResult frameResult)
  {
    frameResult.EnergyIncrementFromElementsAbsorbedByShield +=
      element.IncrementWhenAbsorbed.Constant + element.Strength * element.IncrementWhenAbsorbed.StrengthFactor;
    frameResult.ElementsToDispose.Add(element);
  }

  /// <summary>
  /// A negative movementTime increases the distance. When clamped, the distance stays within [0,
  /// radius + 0.5], so an element pushed outward stops at the edge of the targeting band and is
  /// still targeted.
  /// </summary>
  private void MoveElement(float movementTime, bool clampToShield, ShieldVoiceTrainerIncomingElement element, ShieldVoiceTrainerShield shield)
  {
    float distance;
    element.Distance = distance = element.Distance - movementTime * elementSpeed;

    if (clampToShield) {
      distance = Mathf.Clamp(distance, 0f, shield.Radius + TargetingTolerance);
    }

    element.Distance = distance;
  }

  /// <summary>
  /// The beat clock starts at 0, so the first call fires a beat at once, and each call fires at
  /// most one beat however large deltaTime is. Every beat spawns indicators and counts down toward
  /// the next wave. When the counter runs out, the current wave spawns and the next wave's
  /// BeatDelay is loaded.
  /// </summary>
  private void UpdateWaves(float deltaTime)
  {
    if (allWavesSpawned || controller == null || controller.Data == null || controller.Data.Waves == null) {
      return;
    }

    var data = controller.Data;

    timeToNextBeat -= deltaTime;

    if (timeToNextBeat > 0) {
      return;
    }

    // timeToNextBeat is zero or negative here, so spawns are placed where they would be had they
    // appeared exactly on the beat: an overshoot of 0.1 s at speed 4 gives 10 - 0.4 = 9.6.
    float spawnDistance = SpawnDistance + timeToNextBeat * elementSpeed;
    timeToNextBeat += data.SecondsPerBeat;
    SpawnRhythmIndicators(spawnDistance);
    beatsToNextWave--;

    if (beatsToNextWave > 0) {
      return;
    }

    // Reached only when the counter runs out while waveIndex already points past the list, as with
    // an empty list.
    if (waveIndex >= data.Waves.Count) {
      allWavesSpawned = true;
      return;
    }

    var wave = data.Waves[waveIndex];
    SpawnWave(wave, spawnDistance);
    int nextIndex = waveIndex + 1;

    if (nextIndex < data.Waves.Count)
    {
      waveIndex = nextIndex;
      beatsToNextWave = data.Waves[nextIndex].BeatDelay;
    }
    else
    {
      allWavesSpawned = true;
    }
  }

  private void DisposeElements(List<ShieldVoiceTrainerIncomingElement> elements)
  {
    if (elements == null || elements.Count == 0) {
      return;
    }

    for (int i = 0; i < elements.Count; ++i) {
      controller.DisposeIncomingElement(elements[i], null);
    }
  }

  /// <summary>
  /// Failure needs zero energy and a negative total this frame, so a nexus at zero that holds
  /// steady or gains energy does not fail. The failure finishes through the controller's disposal
  /// callback. Success sits in the else branch, so it cannot trigger while energy is zero.
  /// </summary>
  private void CheckEndConditions(FrameResult frameResult)
  {
    var nexus = controller.Nexus;
    var elements = controller.Elements;

    if (nexus != null && nexus.Energy <= 0) {
      if (frameResult.EnergyIncrementTotal < 0) {
        controller.DisposeNexus(nexus, HandleNexusDisposed);
      }
    } else if (allWavesSpawned && elements != null && elements.Count == 0) {
      Finish(true);
    }
  }

  private void Finish(bool success)
  {
    isFinished = true;

    if (onFinished != null) {
      onFinished(success);
    }
  }

  private void SpawnWave(ShieldVoiceTrainerWave wave, float distance)
  {
    if (wave == null) {
      return;
    }

    SpawnEnemies(wave, distance);
    SpawnPowerups(wave, distance);
  }

  private void SpawnEnemies(ShieldVoiceTrainerWave wave, float distance)
  {
    if (wave == null || wave.Enemies == null) {
      return;
    }

    for (int i = 0; i < wave.Enemies.Count; ++i) {
      var enemy = wave.Enemies[i];
      // Length uses 2 units per beat, matching DistancePerBeat: a 3-beat enemy is 6 units long and
      // lasts 1.5 s at 0.5 s per beat.
      float duration = secondsPerBeat * enemy.BeatDuration;
      float length = 2f * enemy.BeatDuration;

      controller.SetupIncomingEnemy(distance, enemy.Angle, enemy.Strength, wave.Text, length, duration);
    }
  }

  private void SpawnPowerups(ShieldVoiceTrainerWave wave, float distance)
  {
    if (wave == null || wave.Powerups == null) {
      return;
    }

    for (int i = 0; i < wave.Powerups.Count; ++i) {
      var powerup = wave.Powerups[i];
      controller.SetupIncomingPowerup(distance, powerup.Angle, powerup.Strength, wave.Text);
    }
  }

  private void SpawnRhythmIndicators(float distance)
  {
    // Four indicators, at 0, 90, 180 and 270 degrees.
    for (int angle = 0; angle < 360; angle += 90) {
      controller.SetupIncomingRhythmIndicator(distance, angle);
    }
  }

  private void HandleNexusDisposed()
  {
    Finish(false);
  }
}

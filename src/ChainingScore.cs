/*
 * Keeps a chain-based score for a singing task. Each landed note adds a rounded, accuracy-weighted
 * amount to BufferedScore, and a note within the allowed offset lengthens Chains. When a chain
 * concludes, the buffer is multiplied by the chain count, added to Score, and cleared. Update
 * should run every frame so that idle time can end a chain. The constructor's chaining type
 * decides whether idle time is silence or time since the last landed note.
 */
using UnityEngine;
using UniRx;

public class ChainingScore
{
  private const float _chainCooldown = 2f;
  private const float _laneChainCooldown = 5f;

  private readonly ChainingType _chainingType;
  private readonly float _scorePerNote;
  private readonly float _acceptableChainingOffset;

  /// <summary>
  /// Counts only time without voice activity and is reset while the voice is active.
  /// </summary>
  private float _timeSinceLastApplicableNote;
  private float _timeSinceLastLandedNote;

  public ChainingScore(ChainingType chainingType, float acceptableChainingOffset, float scorePerNote)
  {
    this._chainingType = chainingType;
    this._scorePerNote = scorePerNote;
    this._acceptableChainingOffset = acceptableChainingOffset;
  }

  public IntReactiveProperty Score { get; private set; } = new IntReactiveProperty(0);
  public IntReactiveProperty BufferedScore { get; private set; } = new IntReactiveProperty(0);
  public IntReactiveProperty Chains { get; private set; } = new IntReactiveProperty(0);
  public FloatReactiveProperty ChainCooldownPercent { get; private set; } = new FloatReactiveProperty(0f);

  public void Reset()
  {
    Score.Value = 0;
    BufferedScore.Value = 0;
    Chains.Value = 0;
    ChainCooldownPercent.Value = 0f;
    _timeSinceLastApplicableNote = 0f;
    _timeSinceLastLandedNote = 0f;
  }

  public void Update(float deltaTime, bool isVoiceActive)
  {
    switch (_chainingType)
    {
      case ChainingType.BasedOnVoiceActivity:
        UpdateBasedOnVoiceActivity(deltaTime, isVoiceActive);
        break;
      case ChainingType.BasedOnLandingAndTiming:
        UpdateBasedOnLandingAndTiming(deltaTime);
        break;
    }
  }

  private void UpdateBasedOnVoiceActivity(float deltaTime, bool isVoiceActive)
  {
    if (isVoiceActive)
    {
      _timeSinceLastApplicableNote = 0f;
    }
    else
    {
      _timeSinceLastApplicableNote += deltaTime;
      // Concluding only when Chains is above zero stops an idle stretch from clearing the buffer
      // over and over.
      if (Chains.Value > 0 && _timeSinceLastApplicableNote > _chainCooldown)
      {
        ConcludeChain();
      }
    }
    // Goes from 1 right after activity to 0 once the cooldown has passed, for example 1 - 0.5/2 =
    // 0.75.
    ChainCooldownPercent.Value = 1f - Mathf.Clamp01(_timeSinceLastApplicableNote / _chainCooldown);
  }

  private void UpdateBasedOnLandingAndTiming(float deltaTime)
  {
    _timeSinceLastLandedNote += deltaTime;
    if (Chains.Value > 0 && _timeSinceLastLandedNote > _laneChainCooldown)
    {
      ConcludeChain();
    }
    // Same scale as the voice mode, measured against the longer lane cooldown.
    ChainCooldownPercent.Value = 1f - Mathf.Clamp01(_timeSinceLastLandedNote / _laneChainCooldown);
  }

  // returns the accuracy in range [0, 1]
  public float OnLandedNote(float midiDifference, float baseMidi)
  {
    float absoluteDifference = Mathf.Abs(midiDifference - baseMidi);
    // With an offset of 2 and a difference of 0.5, accuracy is 1 - 0.25 = 0.75, so 100 points per
    // note gives 75. A difference past the offset clamps to 0, and an offset of zero or less
    // always gives 0.
    float acccuracy = Mathf.Clamp01(_acceptableChainingOffset > 0f ? 1f - absoluteDifference / _acceptableChainingOffset : 0f);
    int noteScore = Mathf.RoundToInt(_scorePerNote * acccuracy);
    BufferedScore.Value += noteScore;
    _timeSinceLastLandedNote = 0f;
    if (absoluteDifference <= _acceptableChainingOffset)
    {
      Chains.Value++;
    }
    else
    {
      // A miss ends the chain without counting itself, so a buffer of 200 over 3 chains adds 600
      // to Score.
      ConcludeChain();
    }
    return acccuracy;
  }

  public void ConcludeChain()
  {
    // If Chains is zero, the buffered points are lost and nothing is added.
    Score.Value = Score.Value + (BufferedScore.Value * Chains.Value);
    BufferedScore.Value = 0;
    Chains.Value = 0;
    ChainCooldownPercent.Value = 0f;
  }
}

/*
 * Scores pitch hits and multiplies them by the length of the chain they belong to. Each
 * RegisterTimingHit adds points to BufferedScore and either extends Chains or ends the chain, and
 * RegisterChainEnd moves BufferedScore times Chains into Score. Tick, called with the elapsed
 * time, ends a chain after a cooldown for the chosen chaining type. ChainCooldownPercent is
 * published through reactive properties.
 */
using System.Xml.Serialization;
using UniRx;
using UnityEngine;
using MelodyChaining = ChainingType;

public class TrainingScorekeeper
{
    const float ChainCooldownTimeForVoiceActivityChaining = 2f;
    const float ChainCooldownTimeForLandingPointAndTimingChaining = 5f;
    
    readonly MelodyChaining chainingType;
    readonly float maxDeviationPointWhenSingingToScore;
	readonly float hitRadiusForZeroScore;

	float timeSinceLastVoiceActivity;
    float timeSinceLastTimingHit;

    public TrainingScorekeeper(MelodyChaining chainingType, float hitRadiusForZeroScore, float maxDeviationPointWhenSingingToScore)
    {
        Score = new IntReactiveProperty(0);
        BufferedScore = new IntReactiveProperty(0);
        Chains = new IntReactiveProperty(0);
        ChainCooldownPercent = new FloatReactiveProperty(0f);

        this.chainingType = chainingType;
        this.maxDeviationPointWhenSingingToScore = maxDeviationPointWhenSingingToScore;
	    this.hitRadiusForZeroScore = hitRadiusForZeroScore;
    }

	public IntReactiveProperty Score { get; private set; }
	public IntReactiveProperty BufferedScore { get; private set; }
	public IntReactiveProperty Chains { get; private set; }
	public FloatReactiveProperty ChainCooldownPercent { get; private set; }

    public void Reset()
    {
        Score.Value = 0;
        BufferedScore.Value = 0;
        Chains.Value = 0;
        ChainCooldownPercent.Value = 0f;

        timeSinceLastVoiceActivity = 0f;
        timeSinceLastTimingHit = 0f;
    }

    /// <summary>
    /// Chaining types other than the two handled here do nothing, so for them a chain ends only on
    /// a miss or an explicit RegisterChainEnd.
    /// </summary>
    public void Tick(float deltaTime, bool voiceWasActive)
    {
        switch (chainingType)
        {
            case MelodyChaining.BasedOnVoiceActivity:
                TickForVoiceActivity(deltaTime, voiceWasActive);
                break;
            case MelodyChaining.BasedOnLandingAndTiming:
                TickForLandingAndTiming(deltaTime);
                break;
        }
    }

    private void TickForVoiceActivity(float deltaTime, bool voiceWasActive)
    {
        if (voiceWasActive)
        {
            timeSinceLastVoiceActivity = 0f;
        }
        else
        {
            timeSinceLastVoiceActivity += deltaTime;

            if (Chains.Value > 0 && timeSinceLastVoiceActivity > ChainCooldownTimeForVoiceActivityChaining)
            {
                RegisterChainEnd();
            }
        }

        // Reads 1 right after voice activity and falls to 0 at the cooldown; 0.5 s of silence
        // gives 1 - 0.25 = 0.75.
        ChainCooldownPercent.Value = 1f - (Mathf.Clamp01(timeSinceLastVoiceActivity / ChainCooldownTimeForVoiceActivityChaining));
    }

    private void TickForLandingAndTiming(float deltaTime)
    {
        // Only RegisterTimingHit resets this timer, so in this mode a chain ends 5 s after the
        // last hit whether or not the voice is heard.
        timeSinceLastTimingHit += deltaTime;

        if(Chains.Value > 0 && timeSinceLastTimingHit > ChainCooldownTimeForLandingPointAndTimingChaining)
        {
            RegisterChainEnd();
        }

        ChainCooldownPercent.Value = 1f - (Mathf.Clamp01(timeSinceLastTimingHit / ChainCooldownTimeForLandingPointAndTimingChaining));
    }

    public float RegisterTimingHit(float estimatedFrequency, float targetFrequency)
    {
        // we got a voice hit so let's see how close we were.
        // amount = 0.0 means we entirely missed
        // amount = 1.0 means we were right on target
        var error = Mathf.Abs(estimatedFrequency - targetFrequency);
        // With a radius of 50 and an error of 20, 1 - 0.4 = 0.6, worth 60 points at a maximum of
        // 100; an error of 60 clamps to 0 and ends the chain. A radius of 0 always yields 0.
        var hitTargetWithRadius = Mathf.Clamp01(hitRadiusForZeroScore > 0 ? 1f - error / hitRadiusForZeroScore : 0f);
        var pointsForHit = Mathf.RoundToInt(maxDeviationPointWhenSingingToScore * hitTargetWithRadius);

        BufferedScore.Value += pointsForHit;
        
        // now update the hit timers for the next timing adjustment!
        timeSinceLastTimingHit = 0f;

        if (error <= hitRadiusForZeroScore)
	    {
		    // this is a chain hit!
            Chains.Value++;
	    }
	    else
	    {
	        RegisterChainEnd();
	    }

        return hitTargetWithRadius;
    }

    public void RegisterChainEnd()
    {
        // Buffered points pay out only multiplied by the chain count, so 180 buffered over 3 hits
        // adds 540, while points buffered with no chain add nothing.
        Score.Value += BufferedScore.Value * Chains.Value;
        BufferedScore.Value = 0;
        Chains.Value = 0;
        ChainCooldownPercent.Value = 0;
    }
}

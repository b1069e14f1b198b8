/*
 * Holds the shield trainer level description: a tempo, plus waves of enemies and powerups
 * positioned by angle. It also defines the result record that the game reports at the end. Level
 * length in beats is the largest wave duration, and each wave's duration is its longest enemy
 * BeatDuration. Both levels use 1 as a floor, so an empty or null list never gives zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShieldVoiceTrainerGameData : MinigameTaskBase
{
    public int BeatsPerMinute { get; set; }

    public List<ShieldVoiceTrainerWave> Waves { get; set; }

    /// <summary>
    /// Converts tempo to seconds per beat, so 120 BPM gives 0.5 s. Because this is float division,
    /// a tempo of 0 gives infinity and does not throw.
    /// </summary>
    public float SecondsPerBeat { get { return 60.0f / BeatsPerMinute; } }

    /// <summary>
    /// Returns the maximum of GetDurationInBeats over all waves, never less than 1. For waves of 4
    /// and 8 beats the result is 8.
    /// </summary>
    public int GetDurationInBeats()
    {
        if (Waves == null)
            return 1;

        var duration = 1;
        for (var i = 0; i < Waves.Count; i++)
            duration = Mathf.Max(duration, Waves[i].GetDurationInBeats());
        return duration;
    }
}

public class ShieldVoiceTrainerEnemy
{
    public int BeatDuration { get; set; }

    public float Strength { get; set; }

    public float Angle { get; set; }
}

public class ShieldVoiceTrainerPowerup
{
    public float Strength { get; set; }

    public float Angle { get; set; }
}

public class ShieldVoiceTrainerWave
{
    public List<ShieldVoiceTrainerEnemy> Enemies { get; set; }

    public List<ShieldVoiceTrainerPowerup> Powerups { get; set; }

    public string Text { get; set; }

    public int BeatDelay { get; set; }

    /// <summary>
    /// Returns the longest enemy BeatDuration in this wave, never less than 1. BeatDelay is not
    /// part of this value.
    /// </summary>
    public int GetDurationInBeats()
    {
        if (Enemies == null)
            return 1;

        var duration = 1;
        for (var i = 0; i < Enemies.Count; i++)
            duration = Mathf.Max(duration, Enemies[i].BeatDuration);
        return duration;
    }
}

public class ShieldVoiceTrainerGameResult
{
    public bool Completed;
    public float AccuracySum;
    public int NumberOfAccuracyResults;
    public int NumberOfGreatResults;
    public int NumberOfGoodResults;
    public int NumberOfOkResults;
    public int NumberOfBadResults;
}

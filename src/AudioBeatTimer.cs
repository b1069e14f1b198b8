/*
 * Keeps a looping beat position that moves forward with elapsed DSP time while doPlay is set. Each
 * Update turns the seconds since the last stored DSPTime into beats, using the tempo fields that
 * SetTempoBPM keeps in step, and wraps the position into the loop length. Awake sets 120 BPM, and
 * OnEnable restarts the timer.
 */
using UnityEngine;

public class AudioBeatTimer : MonoBehaviour
{
    public bool doPlay;

    private double beatsPerSecond;
    private double beatsPerMinute;
    private double secondsPerBeat;
    private double currentBeat;

    private DSPTime previousDSPTime;
    private double loopLengthInBeats = 4;

    public AudioBeatTimer()
    {
    }

    public void SetTempoBPM(double value)
    {
        beatsPerMinute = value;
        beatsPerSecond = beatsPerMinute / 60;
        // At 120 BPM this gives 2 beats per second and 0.5 seconds per beat.
        secondsPerBeat = 1 / beatsPerSecond;
    }

    public double GetTempoBPM()
    {
        return beatsPerMinute;
    }

    public double GetCurrentBeat()
    {
        return currentBeat;
    }

    public double LoopLengthInBeats
    {
        get { return loopLengthInBeats; }
        set { loopLengthInBeats = value; }
    }

    void Awake()
    {
        SetTempoBPM(120d);
    }

    void OnEnable()
    {
        ResetDSPTimer();
    }

    public void ResetDSPTimer()
    {
        previousDSPTime = DSPTime.Now;
    }

    public DSPTime GetLatestDSPTime()
    {
        return previousDSPTime;
    }

    public void SetCurrentBeat(double beat)
    {
        currentBeat = beat;
        // The wrap uses >, so 9 in a 4-beat loop becomes 1, a value equal to the loop length stays
        // as it is, and negative values are left unchanged.
        while (currentBeat > loopLengthInBeats)
        {
            currentBeat -= loopLengthInBeats;
        }
    }

    void Update()
    {
        DSPTime now = DSPTime.Now;
        double deltaSeconds = (now - previousDSPTime).TotalSeconds;
        // The stored time moves on even when not playing, so resuming does not jump ahead by the
        // paused time.
        previousDSPTime = now;

        if (doPlay)
        {
            double beatsToAdvance = deltaSeconds * beatsPerSecond;
            AdvanceLoopPositionByBeats(beatsToAdvance);
        }
    }

    void AdvanceLoopPositionByBeats(double beatsToAdvance)
    {
        currentBeat += beatsToAdvance;
        while (currentBeat > loopLengthInBeats)
        {
            currentBeat -= loopLengthInBeats;
        }
    }

    public double BeatsToSeconds(double beats)
    {
        return beats * secondsPerBeat;
    }

    public double SecondsToBeats(double seconds)
    {
        return seconds * beatsPerSecond;
    }

    public double GetBeatsUntilPosition(double positionInBeats)
    {
        double difference = positionInBeats - currentBeat;
        // Wraps forward across the loop end: with the current beat at 3, a target of 1 and a loop
        // of 4, the result is -2 + 4 = 2.
        if (difference < 0)
        {
            difference += loopLengthInBeats;
        }
        return difference;
    }
}

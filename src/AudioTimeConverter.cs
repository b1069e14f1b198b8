using System;
using MusicScore;
using UnityEngine;
using Zenject;

/// <summary>
/// Converts between audio time, rolled-out beats and horizontal position, at widthPerQuarter units
/// per beat. Both delegates are invoked on each call, so exercise or zoom changes apply at once.
/// </summary>
public class AudioTimeConverter
{
    private System.Func<float> widthPerQuarter;
    private Func<EditableSong> getExercise;

    public AudioTimeConverter(Func<EditableSong> getExercise, System.Func<float> widthPerQuarter)
    {
        this.widthPerQuarter = widthPerQuarter;
        this.getExercise = getExercise;
    }

    public float GetPositionForAudioTime(TimeSpan audioTime)
    {
        float position = CalculatePosition(audioTime);

        return position;
    }

    public TimeSpan GetAudioTimeForPosition(float position)
    {
        // the mid position of the tickable (the bit that is displayed and can be dragged) should be subtracted from its position before this point, to show as an accurate audio time

        float beat = position / widthPerQuarter.Invoke();
        TimeSpan audioTime = getExercise.Invoke().TimeGrid.GetAudioTimeForRolledOutBeatTime(beat);

        return audioTime;
    }

    public double GetBeatForAudioTime(TimeSpan audioTime)
    {
        return getExercise.Invoke().TimeGrid.GetRolledOutBeatForAudioTime(audioTime);
    }

    public TimeSpan GetAudioTimeForBeat(double beat)
    {
        return getExercise.Invoke().TimeGrid.GetAudioTimeForRolledOutBeatTime(beat);
    }

    private float CalculatePosition(TimeSpan audioTime)
    {
        double beat = getExercise.Invoke().TimeGrid.GetRolledOutBeatForAudioTime(audioTime);
        // Example: beat 2.5 at 100 units per quarter gives position 250.
        float position = (float) (beat * widthPerQuarter.Invoke());
        return position;
    }
}

using System;
using System.Collections.Generic;
using Drasaren.WelEvaluator;
using UniRx;

/// <summary>
/// Note heights of the voice view: the MIDI note an event's block and lyric are drawn at (its top
/// line, the highest pitched string) and the centre note of the current exercise, midway between
/// its lowest and highest note, which the camera and the lyrics are placed around.
/// </summary>
public class VoiceNoteHelper
{
    private readonly sbyte[] openStringNotes;
    private ExerciseData exerciseData;

    public VoiceNoteHelper(IObservable<ExerciseData> exerciseDataSource, WelEvaluator evaluator)
    {
        openStringNotes = evaluator.GetOpenStringMidiNotes();
        exerciseDataSource.Subscribe(data => exerciseData = data);
    }

    /// <summary>
    /// The score notes that start with the event (their lyrics are the event's lyrics); null when
    /// the event has none.
    /// </summary>
    public static List<MusicScore.Note> GetEventNotes(ExerciseEvent exerciseEvent)
    {
        return exerciseEvent.Notes == null ? null : new List<MusicScore.Note>(exerciseEvent.Notes);
    }

    /// <summary>
    /// The highest MIDI note among the event's pitched strings; -1 when no string has a pitch.
    /// </summary>
    public int GetFirstMatchingExerciseEventOfTopLine(ExerciseEvent exerciseEvent)
    {
        int topNote = -1;
        for (int i = 0; i < exerciseEvent.StringCount && i < openStringNotes.Length; i++)
        {
            if (exerciseEvent.StringHasPitch(i))
            {
                topNote = Math.Max(topNote, openStringNotes[i] + exerciseEvent.Frets[i]);
            }
        }
        return topNote;
    }

    /// <summary>
    /// The exercise's first top-line note (tonic) and its lowest one (bottomNote); both are left
    /// as they are while there is no exercise or it has no pitched event.
    /// </summary>
    public void GetTonicAndBottomNote(ref int tonic, ref int bottomNote)
    {
        if (exerciseData == null)
        {
            return;
        }
        bool first = true;
        foreach (ExerciseEvent exerciseEvent in exerciseData.EnumerateEvents())
        {
            if (exerciseEvent.Type.IsMetaEvent())
            {
                continue;
            }
            int note = GetFirstMatchingExerciseEventOfTopLine(exerciseEvent);
            if (note < 0)
            {
                continue;
            }
            if (first)
            {
                tonic = note;
                bottomNote = note;
                first = false;
            }
            bottomNote = Math.Min(bottomNote, note);
        }
    }

    /// <summary>
    /// Midway between the lowest and the highest top-line note of the exercise's note events,
    /// e.g. 60 and 67 give 63.5; 0 while there is no exercise or it has no pitched event.
    /// </summary>
    public float GetExerciseCenterNote()
    {
        if (exerciseData == null)
        {
            return 0f;
        }
        int lowest = int.MaxValue;
        int highest = int.MinValue;
        foreach (ExerciseEvent exerciseEvent in exerciseData.EnumerateEvents())
        {
            if (exerciseEvent.Type.IsMetaEvent())
            {
                continue;
            }
            int note = GetFirstMatchingExerciseEventOfTopLine(exerciseEvent);
            if (note < 0)
            {
                continue;
            }
            lowest = Math.Min(lowest, note);
            highest = Math.Max(highest, note);
        }
        return lowest > highest ? 0f : (lowest + highest) / 2f;
    }
}

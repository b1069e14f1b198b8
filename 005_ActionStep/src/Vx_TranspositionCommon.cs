using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Note ranges for transposing a vocal exercise into the singer's range: the middle of a range,
/// and the sung notes of the exercise being played (its lowest, highest and medial note).
/// </summary>
public class Vx_TranspositionCommon
{
    private readonly EvaluationInput input;

    public Vx_TranspositionCommon(EvaluationInput input)
    {
        this.input = input;
    }

    /// <summary>The middle of a note range, e.g. 48 and 72 give 60.</summary>
    public float GetMiddleNote(int minNote, int maxNote)
    {
        return (minNote + maxNote) / 2f;
    }

    /// <summary>
    /// The medial (median) sung note of the exercise; 0 when it has no pitched notes.
    /// </summary>
    public float GetDeviceMedialVoiceNote()
    {
        var notes = ExerciseMidiNotes().OrderBy(note => note).ToList();
        if (notes.Count == 0)
        {
            return 0f;
        }
        int middle = notes.Count / 2;
        return notes.Count % 2 == 1 ? notes[middle] : (notes[middle - 1] + notes[middle]) / 2f;
    }

    /// <summary>
    /// The lowest and highest sung note of the exercise; left as they are when it has no pitched
    /// notes.
    /// </summary>
    public void GetExerciseNoteRange(ref int minNote, ref int maxNote)
    {
        var notes = ExerciseMidiNotes().ToList();
        if (notes.Count == 0)
        {
            return;
        }
        minNote = notes.Min();
        maxNote = notes.Max();
    }

    private IEnumerable<int> ExerciseMidiNotes()
    {
        var exercise = input != null && input.LoadedSongData != null ? input.LoadedSongData.ExerciseEvents : null;
        if (exercise == null)
        {
            return Enumerable.Empty<int>();
        }
        return exercise.ReadOnlyEvents
            .SelectMany(exerciseEvent => exerciseEvent.Notes)
            .Where(note => note.NotePitch != null)
            .Select(note => note.NotePitch.GetRoundedMidiPitch());
    }
}

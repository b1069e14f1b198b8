using System.Collections.Generic;
using MusicScore;
using Beat = PhoneGuitarTab.Tablature.GuitarPro.Beat;

/// <summary>
/// Loads an exercise's score data into the exercise song: the score (a Guitar Pro file converted to
/// a score) is turned into exercise events for the chosen time sections and staff of the
/// exercise's track, for the instrument played, and handed to the song. The caller's lists get what
/// was loaded: the score notes of each event (MusicXML exercises), the beats of the Guitar Pro
/// track in play order (Guitar Pro exercises) and the annotations. A tempo track, when given,
/// replaces the exercise's own.
/// </summary>
public static class ExerciseSongScoreLoading
{
    public static void LoadExercise(this ExerciseSong song, ExerciseScoreData exerciseData, TempoTrack tempo, int[] timeSectionIndices, int? staffIndex,
        GuitarProNotes guitarProNotes, List<List<Note>> loadedMusicXmlNotes, List<ExerciseAnnotation> loadedAnnotations)
    {
        var gpExercise = exerciseData as GpExerciseData;
        Score score = gpExercise != null
            ? GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(gpExercise.GuitarProFile)
            : ((XmlExerciseData)exerciseData).MusicXmlScore;
        var args = new ExerciseLoader.Args(score, exerciseData.AlignmentMetaDataInfo, exerciseData.ExerciseTrackId, ProfileManager.CurrentInstrument, exerciseData.StrummingDisplayMode)
            .SelectParts(timeSectionIndices)
            .OverrideStaff(staffIndex);
        ExerciseData events = ExerciseLoader.ScoreToExerciseEvents(args);
        song.LoadExercise(events);
        if (tempo != null)
        {
            song.TempoTrack = tempo;
        }

        if (loadedMusicXmlNotes != null)
        {
            foreach (ExerciseEvent exerciseEvent in events.ReadOnlyEvents)
            {
                loadedMusicXmlNotes.Add(exerciseEvent.Notes != null ? new List<Note>(exerciseEvent.Notes) : new List<Note>());
            }
        }
        if (guitarProNotes != null && gpExercise != null)
        {
            foreach (Beat beat in GuitarProFileTool.GetAllBeatsFromTrack(gpExercise.GuitarProFile, exerciseData.ExerciseTrackId))
            {
                guitarProNotes.Add(beat);
            }
        }
        if (loadedAnnotations != null && events.Annotations != null)
        {
            loadedAnnotations.AddRange(events.Annotations);
        }
    }
}

/*
 * Collects the distinct chord shapes of an exercise track and turns them into chord-diagram data.
 * For a GpFile score it reads unique note groups across the incomplete time sections and keeps the
 * beats whose diagram has a name. For a Score it rebuilds tab events from the track's part, keeps
 * one event per fret pattern and converts each into a GuitarPro Beat. GetExerciseChordDiagrams
 * takes a separate route through the exercise loader, and CreateChordGameSettings turns its output
 * into a settings dictionary for a chord game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using MusicRepresentations;
using MusicScore;

public static class GuitarFreaksDiagramsHelper
{
    /// <summary>
    /// The result is whatever the handler that runs assigns: null when a Score track has no tuning
    /// notes or the GpFile path yields null, and an exception for any other IScore type.
    /// </summary>
    public static List<Beat> GetChordDiagramBeatsList(AnalysisContext context)
    {
        List<Beat> chordDiagramBeats = new List<Beat>();

        TypeHelpers.Match(
            context.OriginalScore,
            (Score prepScore) => {
                if (null == prepScore.GetTuningNotes(context.ExerciseTrackId))
                {
                    chordDiagramBeats = null;
                    return;
                }

                // Tab events are read from context.Score, not from the OriginalScore checked
                // above.
                var uniqueTabEvents = GetUniqueChordDiagramTabEvents(context);

                chordDiagramBeats = ConvertTabEventChordDiagramListToBeatList(uniqueTabEvents);
            },
            (GpFile pgpScore) => {
                var gpBeatList = GetUniqueChordDiagramGpBeats(context);

                chordDiagramBeats = GetValidChordDiagramBeatList(gpBeatList);
            },
            (IScore scoreType) => {
                throw new NotImplementedException("unrecognised score format");
            }
        );

        return chordDiagramBeats;
    }

    public static sbyte[] GetTuningNotes(AnalysisContext context)
    {
        // A null context gives null instead of throwing.
        if (context == null)
        {
            return null;
        }
        return context.OriginalScore.GetTuningNotes(context.ExerciseTrackId);
    }

    public static List<ChordDiagramInfo> GetExerciseChordDiagrams(AnalysisContext context)
    {
        // Loads the exercise with native fingering for the song's instrument and level, so the
        // chord events reflect the fingering the loader assigns.
        ExerciseLoader.Args args = new ExerciseLoader.Args(context.OriginalScore, context.AlignmentMetaDataInfo, context.ExerciseTrackId, context.Song.Instrument, context.StrummingDisplayMode)
            .ForNativeFingering(context.Song.Instrument, context.Song.Level, context.Song.SongMeta.IsMelodyTranscribed, context.Song.IsUserSong);
        ExerciseData exerciseData = ExerciseLoader.ScoreToExerciseEvents(args, false);

        // Keeps only events ChordDiagramShower accepts, then drops any event that
        // ExerciseEventFretsEqualityComparer finds equal to an earlier one, so first occurrences
        // survive in order.
        var chordEvents = exerciseData.EnumerateEvents()
            .Where(ChordDiagramShower.IsEventValidForChordDiagram)
            .Distinct(new ExerciseEventFretsEqualityComparer());

        var chordDiagrams = chordEvents.Select(exerciseEvent => new ChordDiagramInfo(exerciseEvent));
        return chordDiagrams.ToList();
    }

    /// <summary>
    /// Builds a one-shot, untimed game setup: fixed gamemode, gametype and time entries, then one
    /// entry per playable chord holding its name, a base fret and per-string frets relative to that
    /// base.
    /// </summary>
    public static Dictionary<string, object> CreateChordGameSettings(List<ChordDiagramInfo> chordDiagrams)
    {
        Dictionary<string, object> settings = new Dictionary<string, object>();
        settings.Add("gamemode", "once");
        settings.Add("gametype", "4");
        settings.Add("time", new List<object> { new Dictionary<string, object> { { "unlimited", "true" } } });

        List<object> chords = new List<object>();
        foreach (ChordDiagramInfo chordDiagram in chordDiagrams)
        {
            sbyte[] frets = chordDiagram.Frets.ToArray();
            Dictionary<string, object> chord = new Dictionary<string, object>();
            chord.Add("name", chordDiagram.ChordName);

            // Example: frets -1,3,2,0,1,0 give pressed 3,2,1, span 2 and max 3, so the base stays
            // 0 and frets are sent unchanged; an all-open or all-muted chord also keeps base 0.
            int baseFret = 0;
            List<sbyte> pressedFrets = frets.Where(fret => fret > 0).ToList();
            if (pressedFrets.Count > 0)
            {
                sbyte minFret = pressedFrets.Min();
                sbyte maxFret = pressedFrets.Max();
                // A chord whose pressed frets span more than four frets, such as 1 and 5, is left
                // out of the chord list without notice.
                if (maxFret - minFret > 3)
                {
                    continue;
                }
                // Only chords reaching above fret 4 are shifted, using the lowest pressed fret as
                // base.
                baseFret = maxFret > 4 ? minFret : 0;
            }

            // Example: base 7 with frets -1,7,9,9,8,7 gives -1,1,3,3,2,1; open and muted strings
            // keep 0 and -1, and the int cast keeps both branches boxed as int.
            List<object> relativeFrets = frets
                .Select(fret => baseFret > 0 && fret > 0 ? fret - baseFret + 1 : (int)fret)
                .Cast<object>()
                .ToList();

            chord.Add("fret", baseFret);
            chord.Add("frets", relativeFrets);
            chords.Add(chord);
        }
        settings.Add("chords", chords);

        return settings;
    }

    private static List<TabEvent> GetUniqueChordDiagramTabEvents(AnalysisContext context)
    {
        Part part = context.Score.Parts[context.ExerciseTrackId];
        MusicScoreTab tabPrep = MusicScoreTab.ConvertFromPart(part);
        var tabEvents = tabPrep.GetTabEventsInMeasureRange(tabPrep.TabMeasures);

        var chordDiagramTabEvents = GetUniqueChordDiagramTabEvents(tabEvents);

        return chordDiagramTabEvents;
    }

    /// <summary>
    /// Groups by the fret-pattern key and keeps each group's first event; GroupBy yields groups in
    /// the order their first member appears, so the original order of first occurrences is kept.
    /// </summary>
    private static List<TabEvent> GetUniqueChordDiagramTabEvents(List<TabEvent> tabEvents)
    {
        List<TabEvent> outTabEvents = tabEvents
            .GroupBy(tabEvent => GetTabStringIndexString(tabEvent))
            .Select(group => group.First()).ToList();

        return outTabEvents;
    }

    private static string GetTabStringIndexString(TabEvent tabEvent)
    {
        // The key is the StringAndFret text of every note joined with no separator.
        var fretString = string.Join("", tabEvent.Frets.Notes.Select(n => n.StringAndFret.ToString()).ToArray());
        return fretString;
    }

    /// <summary>
    /// Without a section index the range runs from the first section's first measure to the last
    /// section's last measure; with one, it covers just that section. The list must hold at least
    /// one section.
    /// </summary>
    private static List<Beat> GetUniqueChordDiagramGpBeats(AnalysisContext context, int? sectionIndex = null)
    {
        if (context == null || !(context.OriginalScore is GpFile))
        {
            return null;
        }
        List<MusicScoreTimeSection> incompleteTimeSections = context.IncompleteTimeSections;
        var min = incompleteTimeSections[sectionIndex.HasValue ? sectionIndex.Value : 0].FirstMeasureIndex;
        var max = incompleteTimeSections[sectionIndex.HasValue ? sectionIndex.Value : incompleteTimeSections.Count - 1].LastMeasureIndex;
        var beats = GuitarProFileTool.GetUniqueNoteGroups(context.OriginalScore as GpFile, context.ExerciseTrackId, min, max);

        return beats;
    }

    private static List<Beat> GetValidChordDiagramBeatList(List<Beat> beats)
    {
        if (beats == null)
        {
            return null;
        }
        // A beat is kept only if GuitarProFileTool yields a non-empty chord name for its diagram.
        var chordDiagramBeats = beats.Where(b => !string.IsNullOrEmpty(GuitarProFileTool.GetChordNameFromDiagram(b.ChordDiagram))).ToList();

        return chordDiagramBeats;
    }

    private static List<Beat> ConvertTabEventChordDiagramListToBeatList(List<TabEvent> chordDiagramEvents)
    {
        var chordDiagramBeats = chordDiagramEvents.Select(x => ConvertTabEventToBeat(x)).ToList();
        return chordDiagramBeats;
    }

    private static Beat ConvertTabEventToBeat(TabEvent tabEvent)
    {
        Beat beat = new Beat();
        List<PhoneGuitarTab.Tablature.GuitarPro.Note> notes = new List<PhoneGuitarTab.Tablature.GuitarPro.Note>(tabEvent.Frets.Notes.Count);
        foreach (var note in tabEvent.Frets.Notes)
        {
            PhoneGuitarTab.Tablature.GuitarPro.Note newNote = new PhoneGuitarTab.Tablature.GuitarPro.Note();
            // Muted strings are stored as fret -1, and a missing finger becomes fingering 0.
            newNote.FretNumber = note.StringAndFret.IsMuted ? -1 : note.StringAndFret.Fret;
            newNote.StringIndex = note.StringAndFret.StringIndex;
            newNote.FingeringLeftHand = (Fingering)(note.Finger.HasValue ? note.Finger.Value : 0);

            notes.Add(newNote);
        }
        beat.Notes = notes.ToArray();

        // Chord fingerings are generated on the beat before fingerings are read back below.
        TabFingers.CreateChordFingerings(beat);

        sbyte[] frets = new sbyte[6];
        sbyte[] fingers = new sbyte[6];
        // Slots follow the order of Notes, not each note's StringIndex: the first Notes.Length of
        // six slots are marked as sounding, and notes beyond six are ignored.
        for (int i = 0; i < 6; i++)
        {
            if (i < beat.Notes.Length)
            {
                frets[i] = (sbyte)beat.Notes[i].FretNumber;
                fingers[i] = (sbyte)beat.Notes[i].FingeringLeftHand;
                beat.Strings[i] = true;
            }
            else
            {
                frets[i] = -1;
                fingers[i] = -1;
                beat.Strings[i] = false;
            }
        }

        // A diagram with a name is attached only when the tab event carries harmony, which is what
        // GetValidChordDiagramBeatList later filters on for GuitarPro beats.
        if (tabEvent.Frets != null && tabEvent.Frets.Harmony != null)
        {
            beat.ChordDiagram = new ChordDiagram();
            beat.ChordDiagram.Name = tabEvent.Frets.Harmony.GetDisplayString();
        }

        return beat;
    }
}

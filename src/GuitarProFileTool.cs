// The game's helpers over Guitar Pro documents: reading them, collecting beats, tunings and chord names.
using System;
using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;

public static class GuitarProFileTool
{
    /// <summary>How a string of a beat connects to the next beat on the same string.</summary>
    public enum Tie
    {
        None,
        Open,
        Close,
        HammerOrPull
    }

    private static readonly string[] PitchClassNames = { "C", "C#", "D", "Eb", "E", "F", "F#", "G", "Ab", "A", "Bb", "B" };

    /// <summary>Reads a .gp3/.gp4/.gp5 document; a bad header or version throws with the reader's error text.</summary>
    public static GpFile ImportGuitarProData(byte[] data)
    {
        return GpReader.Read(data);
    }

    /// <summary>The length of a beat in quarter notes (dots and tuplets included).</summary>
    public static float BeatDurationTo4thNotes(this Beat beat)
    {
        const int ticksPerQuarter = 3360;
        return (float)MusicScore.GuitarProToMusicScoreConverter.ToNotationDuration(beat).ToTicks(ticksPerQuarter) / ticksPerQuarter;
    }

    /// <summary>The beats of a track in one stored measure.</summary>
    public static List<Beat> GetBeatsFromMeasure(Body body, int trackIndex, int measureIndex)
    {
        return body.MeasureTrackPairs[measureIndex * body.Tracks.Length + trackIndex].Beats;
    }

    /// <summary>The beats of a track over all measures in play order (repeats unrolled).</summary>
    public static List<Beat> GetAllBeatsFromTrack(GpFile file, int trackIndex)
    {
        return file.RolledOutMeasureIndices()
            .SelectMany(measureIndex => GetBeatsFromMeasure(file.Body, trackIndex, measureIndex))
            .ToList();
    }

    /// <summary>Open-string MIDI notes (capo included) for six string slots, string 1 first; -1 for strings the track lacks.</summary>
    public static sbyte[] GetTuningNotes(Track track)
    {
        var notes = new sbyte[6];
        for (int i = 0; i < notes.Length; i++)
        {
            notes[i] = i < track.StringNumber ? (sbyte)(track.StringTuning[i] + track.CapoHeight) : (sbyte)-1;
        }
        return notes;
    }

    public static sbyte[] GetTuningNotes(GpFile file, int trackIndex)
    {
        return GetTuningNotes(file.Body.Tracks[trackIndex]);
    }

    /// <summary>
    /// True when the open-string notes (string 1 first, -1 for missing strings) differ from the
    /// standard tuning of a tunable instrument; false for other instruments or no notes.
    /// </summary>
    public static bool IsNotesInAlternativeTuning(this sbyte[] tuningNotes, Instrument instrument)
    {
        if (tuningNotes == null || !instrument.IsTunable())
        {
            return false;
        }
        var standard = Tuning.GetStandardTuning(instrument).MidiNotes.Where(note => note >= 0);
        return !tuningNotes.Where(note => note >= 0).SequenceEqual(standard);
    }

    /// <summary>The chord name of a diagram without trailing padding, or null without a diagram.</summary>
    public static string GetChordNameFromDiagram(this ChordDiagram diagram)
    {
        if (diagram == null || diagram.Name == null)
        {
            return null;
        }
        return diagram.Name.TrimEnd('\0', ' ');
    }

    /// <summary>
    /// The beats of a track between two stored measures (inclusive) that carry a chord diagram,
    /// one per chord name, in the order they first appear.
    /// </summary>
    public static List<Beat> GetUniqueNoteGroups(GpFile file, int trackIndex, int firstMeasureIndex, int lastMeasureIndex)
    {
        if (file == null)
        {
            return null;
        }
        var seen = new HashSet<string>();
        var result = new List<Beat>();
        int last = Math.Min(lastMeasureIndex, file.Body.Measures.Length - 1);
        for (int measureIndex = Math.Max(firstMeasureIndex, 0); measureIndex <= last; measureIndex++)
        {
            foreach (Beat beat in GetBeatsFromMeasure(file.Body, trackIndex, measureIndex))
            {
                string name = beat.ChordDiagram.GetChordNameFromDiagram();
                if (!string.IsNullOrEmpty(name) && seen.Add(name))
                {
                    result.Add(beat);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Gives every beat of a six-string, non-drum track that strikes three or more strings and has
    /// no chord diagram a diagram named after the chord shape it matches in the chord library;
    /// shapes the library doesn't know stay without a diagram.
    /// </summary>
    public static void DetectChordsAndAddDiagrams(GpFile file)
    {
        var prototypes = ChordLibrary.CreateDefaultGuitarChordPrototypes();
        for (int trackIndex = 0; trackIndex < file.Body.Tracks.Length; trackIndex++)
        {
            Track track = file.Body.Tracks[trackIndex];
            if (track.IsDrumsTrack || track.StringNumber != 6)
            {
                continue;
            }
            for (int measureIndex = 0; measureIndex < file.Body.Measures.Length; measureIndex++)
            {
                foreach (Beat beat in GetBeatsFromMeasure(file.Body, trackIndex, measureIndex))
                {
                    if (!string.IsNullOrEmpty(beat.ChordDiagram.GetChordNameFromDiagram()) || beat.Notes.Length < 3)
                    {
                        continue;
                    }
                    int[] frets = Enumerable.Repeat(-1, 6).ToArray();
                    foreach (var note in beat.Notes.Where(n => !n.IsDeadNote && n.StringIndex < 6))
                    {
                        frets[note.StringIndex] = note.FretNumber;
                    }
                    var chord = ChordLibrary.FindFretboardChordForFrets(frets, prototypes);
                    if (chord != null)
                    {
                        beat.ChordDiagram = new ChordDiagram
                        {
                            Name = PitchClassNames[(int)chord.RootPitchClass] + chord.Type.DisplayString(),
                            BaseFret = Math.Max(1, frets.Where(f => f > 0).DefaultIfEmpty(1).Min()),
                            Frets = frets
                        };
                    }
                }
            }
        }
    }

    /// <summary>
    /// The strings a beat plays (one slot a string, from the highest): its frets (-1 where no
    /// note), actions (M for a dead note, S otherwise), ties (Close on a note tied to the one
    /// before; a beat does not know what the next beat ties) and left-hand fingers (-1 where none).
    /// Any array may be null.
    /// </summary>
    public static void GetFretsAndActions(this Beat beat, sbyte[] frets, ActionType[] actions, Tie[] ties, sbyte[] fingers)
    {
        if (frets != null) for (int i = 0; i < frets.Length; i++) frets[i] = -1;
        if (ties != null) for (int i = 0; i < ties.Length; i++) ties[i] = Tie.None;
        if (fingers != null) for (int i = 0; i < fingers.Length; i++) fingers[i] = -1;
        foreach (var note in beat.Notes)
        {
            int s = note.StringIndex;
            if (frets != null && s < frets.Length) frets[s] = (sbyte)note.FretNumber;
            if (actions != null && s < actions.Length) actions[s] = note.IsDeadNote ? ActionType.M : ActionType.S;
            if (ties != null && s < ties.Length) ties[s] = note.IsTieNote ? Tie.Close : Tie.None;
            if (fingers != null && s < fingers.Length && note.FingeringLeftHand >= Fingering.Thumb && note.FingeringLeftHand <= Fingering.LittleFinger)
                fingers[s] = (sbyte)note.FingeringLeftHand;
        }
    }
}

/*
 * Reads the Guitar Pro exercise in ExerciseData to get note groups for a measure range, split them
 * into chord and non-chord beats, and report the track's tuning and string count. The beat and
 * tuning queries return null when ExerciseData is unset.
 */
using UnityEngine;
using System.Collections.Generic;
using PhoneGuitarTab.Tablature;
using PhoneGuitarTab.Tablature.GuitarPro;

public class SongPreviewDataAnalyser : MonoBehaviour {
    public GpExerciseData ExerciseData {
        get;
        set;
    }

    public List<Beat> GetUniqueNoteGroups(int TimeSectionIndex=-1) {
        if (ExerciseData == null)
            return null;

        // By default the range spans every time section, from the first section's first measure to
        // the last section's last measure.
        int FirstMeasureIndex = ExerciseData.TimeSections[0].FirstMeasureIndex;
        int LastMeasureIndex = ExerciseData.TimeSections[ExerciseData.TimeSections.Count - 1].LastMeasureIndex;

        // Any value other than -1 narrows the range to that one section's measures.
        if (TimeSectionIndex != -1)
        {
            FirstMeasureIndex = ExerciseData.TimeSections[TimeSectionIndex].FirstMeasureIndex;
            LastMeasureIndex = ExerciseData.TimeSections[TimeSectionIndex].LastMeasureIndex;
        }

        return GuitarProFileTool.GetUniqueNoteGroups(ExerciseData.GuitarProFile, ExerciseData.ExerciseTrackId, FirstMeasureIndex, LastMeasureIndex);
    }

    public static List<Beat> SelectChordsOnly(List<Beat> beats) {
        if (beats == null)
            return null;

        List<Beat> result = new List<Beat>();

        for (int i=0; i<beats.Count; i++)
        {
            string ChordName = GuitarProFileTool.GetChordNameFromDiagram(beats[i].ChordDiagram);

            // A beat counts as a chord when its diagram yields a non-empty name, and
            // SelectNonChordsOnly keeps the rest, so together the two filters split the input.
            if (!string.IsNullOrEmpty(ChordName))
            {
                result.Add(beats[i]);
            }
        }

        return result;
    }

    public static List<Beat> SelectNonChordsOnly(List<Beat> beats) {
        if (beats == null)
            return null;

        List<Beat> result = new List<Beat>();

        for (int i=0; i<beats.Count; i++)
        {
            string ChordName = GuitarProFileTool.GetChordNameFromDiagram(beats[i].ChordDiagram);

            if (string.IsNullOrEmpty(ChordName))
            {
                result.Add(beats[i]);
            }
        }

        return result;
    }

    public sbyte[] GetTuningNotes() {
        return ExerciseData == null ? null : GuitarProFileTool.GetTuningNotes(ExerciseData.GuitarProFile, ExerciseData.ExerciseTrackId);
    }

    public int GetAmountOfStrings() {
        int amountOfStrings = 0;
        sbyte[] tuningNotes = GetTuningNotes();

        // Scans from the end for the last entry that is not -1 and returns its 1-based position,
        // so tuning [64,59,55,50,45,40,-1] gives 6. If every entry is -1, the result stays 0.
        for (int i = tuningNotes.Length; i > 0; i--)
        {
            if (tuningNotes[i - 1] != -1)
            {
                amountOfStrings = i;
                break;
            }
        }

        return amountOfStrings;
    }
}

/*
 * Computes pitch statistics for the exercise most recently published by the observable. The
 * open-string MIDI notes come from the evaluator once, at construction. Each statistic re-walks
 * the exercise events and converts every event to a MIDI value. exerciseData stays null until the
 * observable first emits.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MusicScore;
using Nanomino;
using UniRx;
using UnityEngine;

public class ExerciseNoteStatistics
{
        private readonly CompositeDisposable compositeDisposable = new CompositeDisposable();
        private ExerciseData exerciseData;
        private sbyte[] openStringMidiNotes;

        public ExerciseNoteStatistics(IObservable<ExerciseData> exerciseDataObservable, Drasaren.WelEvaluator.WelEvaluator welEvaluator)
        {
            openStringMidiNotes = welEvaluator.GetOpenStringMidiNotes();
            compositeDisposable.Add(exerciseDataObservable.Subscribe(LoadExerciseData));
        }

        public void GetMinAndMaxMidiNoteInExercise(ref int minMidiValue, ref int maxMidiValue)
        {
                // The starting values are the top and bottom of the MIDI range. With no events,
                // min stays 127 and max stays 0. Example: notes 40, 52 and 45 give min 40 and max
                // 52.
                sbyte minValue = 127;
                sbyte maxValue = 0;
                foreach (ExerciseEvent eventItem in exerciseData.EnumerateEvents())
                {
                        // The int result is narrowed to sbyte, so this assumes values within
                        // 0..127.
                        var currentMidiValue = (sbyte)GetMidiValueForFretEvent(eventItem);
                        minValue = minValue < currentMidiValue
                                ? minValue
                                : currentMidiValue;
                        maxValue = maxValue > currentMidiValue
                                ? maxValue
                                : currentMidiValue;
                }

                minMidiValue = minValue;
                maxMidiValue = maxValue;
        }

        public float GetAverageMidiNoteInExercise()
        {
                var minNote = 0;
                var maxNote = 0;
                GetMinAndMaxMidiNoteInExercise(ref minNote, ref maxNote);
                // This is the midpoint of the lowest and highest notes, not the mean of all notes:
                // 40 and 52 give 46 however many notes lie between.
                return GetAverageMidiNoteValue(minNote, maxNote);
        }

        public float GetAverageMidiNoteValue(int minValue, int maxValue)
        {
                return (minValue + maxValue) / 2f;
        }

        public int GetMedianMidiNoteInExercise()
        {
                // Every event contributes, so repeated notes weigh more in the median.
                List<float> midiNotes = new List<float>();

                foreach (ExerciseEvent eventItem in exerciseData.EnumerateEvents())
                {
                        var currentMidiValue = GetMidiValueForFretEvent(eventItem);
                        midiNotes.Add(currentMidiValue);
                }

                // The median is cast to int, which truncates: 45.5 becomes 45.
                return (int)ScoreWithAudioAligner.GetMedian(midiNotes.ToArray());
        }

        [PublicAPI]
        public int GetMidiValueForFretEvent(ExerciseEvent fretEvent)
        {
                return fretEvent.GetSingleNoteMidiValue(openStringMidiNotes).Value;
        }

        public void GetTuningRange(out Range<int> tuningRange)
        {
                // This uses the exercise's own TuningNotes, not the evaluator's open-string notes
                // used by the other methods.
                sbyte[] stringMidiNotes = exerciseData.TuningNotes;
                tuningRange = new Range<int>(128, 0);

                foreach (ExerciseEvent eventItem in exerciseData.EnumerateEvents())
                {
                        var midiNote = eventItem.GetSingleNoteMidiValue(stringMidiNotes).Value;
                        // Negative values are skipped and do not widen the range.
                        if (midiNote >= 0)
                        {
                                tuningRange.AddToRange(midiNote);
                        }
                }

                // The caller gets null when the loop leaves UpperBound below LowerBound.
                if (tuningRange.UpperBound < tuningRange.LowerBound)
                {
                        tuningRange = null;
                }
        }

        public static List<Note> GetScoreNotes(ExerciseEvent fretEvent)
        {
                var musicScoreSection = fretEvent.ScoreReference as ExerciseEvent.MusicScoreData;

                // Returns null when the event's ScoreReference is not MusicScoreData.
                return musicScoreSection != null ? musicScoreSection.AllNotes : null;
        }

        private void LoadExerciseData(ExerciseData exerciseData)
        {
                // Each emission replaces the data that all the statistics methods read.
                this.exerciseData = exerciseData;
        }
}

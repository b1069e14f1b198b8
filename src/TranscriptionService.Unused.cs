/*
 * Turns audio analysis results (chord estimates, onsets, melody or bass note estimates and chroma
 * frames) into tab events on a MusicScoreTab, and keeps the paired HelperEditorScoreData score and
 * audio alignment in step with that tab. TranscribeToMusicData checks the mode against the data
 * present and dispatches to a chord, chord-based melody or note transcriber. Each transcriber maps
 * audio times to score ticks through the editor's time grid, rounds them to an eighth-note grid
 * and adds events to the tab in place. Each transcriber then ends in DetectSongStructure, which
 * labels repeated parts with rehearsal marks, thins them and renumbers them. The alignment helpers
 * rebuild the editor score from the tab and recompute its alignment metadata in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analysis;
using Exceptions;
using MusicScore;
using MusicXMLUtils.Structure;
using ChromaSources;
using UniRx;
using Utilities;
using Privaren.Analysis;
using Pitch = MusicXMLUtils.Structure.Pitch;
using Harmony = MusicScore.Harmony;
using UnityEngine;

public static partial class TranscriptionService
{
    /// <summary>
    /// Chooses how SegmentTabEventsByLength decides that the next event starts a new section; the
    /// only caller passes RestBetweenNotes.
    /// </summary>
    private enum ChordSectionSegmentationStrategy
    {
        /// <summary>
        /// Split on the silent gap between the previous event's end tick and the next event's
        /// onset.
        /// </summary>
        RestBetweenNotes = 0,
        /// <summary>
        /// Split on the distance between consecutive onsets, ignoring how long the earlier event
        /// lasts.
        /// </summary>
        NoteOnsetDifference = 1
    }
    
    /// <summary>
    /// Outcome stored in ChordTranscribeProcessResult; every result built in this class uses Ready,
    /// and Queued and Error are only set by the two factory methods.
    /// </summary>
    public enum Status
    {
        Ready = 0
    ,   Queued = 1
    ,   Error = 2
    }

    /// <summary>
    /// Immutable snapshot returned by the transcription entry points; it holds references to the
    /// tab and editor data that were changed in place, so reading it after later edits shows those
    /// edits.
    /// </summary>
    public struct ChordTranscribeProcessResult
    {
        public readonly MusicScoreTab MusicScoreTab;
        public readonly HelperEditorScoreData EditorScoreData;
        public readonly Status Status;
        /// <summary>
        /// For the Chords and ChordBasedMelody modes this is the number of chord estimates in the
        /// input, including skipped ones, while the note modes count only the events actually
        /// created.
        /// </summary>
        public readonly int TranscribedEventCount;
        /// <summary>
        /// False only from TranscribeChordEventsWithAudioAlignment and from callers that pass
        /// false; the alignment and rebuild paths report true.
        /// </summary>
        public readonly bool IsAlignCompleted;
        public readonly TranscriptionMode TranscriptionMode;

        public ChordTranscribeProcessResult(MusicScoreTab musicScoreTab, HelperEditorScoreData editorScoreData, Status status, int transcribedEventCount, bool isAlignCompleted, TranscriptionMode transcriptionMode = TranscriptionMode.Undefined)
        {
            MusicScoreTab = musicScoreTab;
            EditorScoreData = editorScoreData;
            Status = status;
            TranscribedEventCount = transcribedEventCount;
            IsAlignCompleted = isAlignCompleted;
            TranscriptionMode = transcriptionMode;
        }

        /// <summary>
        /// Copies the tab and editor data out of the input; the input's AudioAnalysisData is not
        /// kept in the result.
        /// </summary>
        public ChordTranscribeProcessResult(TranscriptionInput input, Status status, int transcribedEventCount, bool isAlignCompleted, TranscriptionMode transcriptionMode = TranscriptionMode.Undefined)
        {
            MusicScoreTab = input.MusicScoreTab;
            EditorScoreData = input.EditorScoreData;
            Status = status;
            TranscribedEventCount = transcribedEventCount;
            IsAlignCompleted = isAlignCompleted;
            TranscriptionMode = transcriptionMode;
        }

        /// <summary>
        /// Shorthand for a result with Status.Queued; the alignment flag defaults to false unless
        /// given.
        /// </summary>
        public static ChordTranscribeProcessResult CreateQueuedResult(
            MusicScoreTab musicScoreTab, 
            HelperEditorScoreData editorScoreData, 
            int transcribedEventCount,
            bool isAlignCompleted = false,
            TranscriptionMode transcriptionMode = TranscriptionMode.Undefined)
        {
            return new ChordTranscribeProcessResult(musicScoreTab, editorScoreData, Status.Queued, transcribedEventCount, isAlignCompleted, transcriptionMode);
        }

        public static ChordTranscribeProcessResult CreateErrorResult(
            MusicScoreTab musicScoreTab, 
            HelperEditorScoreData editorScoreData, 
            int transcribedEventCount,
            bool isAlignCompleted = false,
            TranscriptionMode transcriptionMode = TranscriptionMode.Undefined)
        {
            return new ChordTranscribeProcessResult(musicScoreTab, editorScoreData, Status.Error, transcribedEventCount, isAlignCompleted, transcriptionMode);
        }
    }

    /// <summary>
    /// Bundles the three objects every transcription step reads; the tab and editor data inside are
    /// changed in place by those steps, so one input should not be shared between concurrent runs.
    /// </summary>
    public class TranscriptionInput
    {
        public readonly MusicScoreTab MusicScoreTab;
        public readonly HelperEditorScoreData EditorScoreData;
        public readonly AudioAnalysisResult AudioAnalysisData;

        public TranscriptionInput(MusicScoreTab musicScoreTab, HelperEditorScoreData editorScoreData, AudioAnalysisResult audioAnalysisData)
        {
            MusicScoreTab = musicScoreTab;
            EditorScoreData = editorScoreData;
            AudioAnalysisData = audioAnalysisData;
        }
    }

    /// <summary>
    /// Upper bound on how many rehearsal marks RemoveSubsequentAndSameMeasureLabels leaves; above
    /// it, every second mark is dropped until the count fits.
    /// </summary>
    private static readonly int MaximumRepeatPartIndex = 10;
    /// <summary>
    /// Lower MIDI note bound used by TransposeUkuleleEvaluationPitchUp when moving bass notes by
    /// octaves.
    /// </summary>
    private static readonly int MinimumFretForTransposedBass = 64;
    /// <summary>
    /// Upper bound is fourteen semitones above the lower one, wider than an octave, so
    /// TransposeIntoRange can always land a note inside the two bounds.
    /// </summary>
    private static readonly int MaximumFretForTransposedBass = MinimumFretForTransposedBass + 14;
        
    /// <summary>
    /// Defer means the alignment runs on subscription, not on this call, and runs again on every
    /// new subscription; the emitted result reports Ready, zero events and a completed alignment.
    /// </summary>
    public static IObservable<ChordTranscribeProcessResult> TranscribeChordEvents(TranscriptionInput transcriptionInput, bool align = false)
    {
        return Observable.Defer(() => 
        {
            AlignPositionMeasureStartTicks(transcriptionInput, align);
            return Observable.Return(new ChordTranscribeProcessResult(transcriptionInput.MusicScoreTab, transcriptionInput.EditorScoreData, Status.Ready, 0, true));
        });
    }

    public static IObservable<ChordTranscribeProcessResult> TranscribeChordEventsWithAudioAlignment(MusicScoreTab musicScoreTab)
    {
        if (musicScoreTab == null)
        {
            // A null tab fails the stream at once instead of inside the deferred block, so
            // subscribers get the error through OnError.
            return Observable.Throw<ChordTranscribeProcessResult>(new NullReferenceException("No Data"));
        }
        return Observable.Defer(() =>
        {
            DetectSongStructure(musicScoreTab);
            return Observable.Return(new ChordTranscribeProcessResult(musicScoreTab, null, Status.Ready, 0, false));
        });
    }
    
    /// <summary>
    /// Rebuilds the measures from the audio first, then transcribes into them; the rebuilt editor
    /// data is passed on, and the result is marked aligned because the measures came straight from
    /// the audio.
    /// </summary>
    public static ChordTranscribeProcessResult TranscribeSegmentAsTabMeasureStartPositions(TranscriptionInput transcriptionInput, TranscriptionMode transcriptionMode)
    {
        var result = CreateTabMeasureStartPositions(transcriptionInput);
        return TranscribeToMusicData(transcriptionMode, new TranscriptionInput(result.MusicScoreTab, result.EditorScoreData, transcriptionInput.AudioAnalysisData), true);
    }
    
    /// <summary>
    /// Replaces the tab's measures, tempo and events with a grid estimated from onsets and chord
    /// start times, and gives the editor data matching alignment metadata.
    /// </summary>
    private static ChordTranscribeProcessResult CreateTabMeasureStartPositions(TranscriptionInput transcriptionInput)
    {
        if (transcriptionInput == null || transcriptionInput.AudioAnalysisData == null)
        {
            throw new ArgumentException("No proper audio analysis data");
        }
        
        
        // At least one chord is required because the chord start times are a second input to the
        // measure estimate.
        if (transcriptionInput.AudioAnalysisData.Chords == null || transcriptionInput.AudioAnalysisData.Chords.Count < 1)
        {
            throw new ArgumentException("Not enough chords to estimate alignment");
        }

        if (transcriptionInput.AudioAnalysisData.Onsets == null)
        {
            throw new ArgumentException("No onsets data available.");
        }

        // Only chord start times are used; chord ends and harmonies play no part in the measure
        // estimate.
        var chordTimes = transcriptionInput.AudioAnalysisData.Chords.Select(e => e.Position.Start).ToList();
        ConversionsToExercise.AudioAlignedMeasures alignedMeasures = ConversionsToExercise.EstimateMeasureAlignment(transcriptionInput.AudioAnalysisData.Onsets, chordTimes);

        var musicScore = transcriptionInput.MusicScoreTab;
        // Existing events and alignment are discarded first so that no old notes or alignment
        // refer to the measures replaced below.
        musicScore.TabEvents.Clear();
        transcriptionInput.EditorScoreData.SetAudioAlignedData(null); 

        // One new measure per estimated start position, all with the single time signature from
        // the estimate.
        musicScore.TabMeasures = Enumerable.Range(0, alignedMeasures.MeasureStartPositions.Count)
            .Select(_ => new TabMeasure(new TimeSignature(alignedMeasures.TimeSignature))).ToList();

        // Measure start ticks must be recomputed after replacing the measure list, before anything
        // looks up measures by tick.
        musicScore.UpdateMeasureStartTicks();

        // set a structure label to the first measure to indicate this is a full song interval
        musicScore.TabMeasures.First().RehearsalMark = "Full song";
            
        // The whole song gets one tempo change at tick zero, so tick positions follow the average
        // tempo even where the audio drifts.
        float averageTempo = (float)alignedMeasures.AverageTempoBpm;
        musicScore.TempoChanges.Clear();
        musicScore.TempoChanges.Add(Tempo.CreateTempoChange(averageTempo, 0));

        // Builds one alignment entry per measure: measure index, audio start time in seconds and a
        // tempo factor of 1; for starts at 0.5 s, 2.5 s and 4.5 s this gives indexes 0,1,2, times
        // 0.5,2.5,4.5 and factors 1,1,1.
        int[] indexes = Enumerable.Range(0, alignedMeasures.MeasureStartPositions.Count).ToArray();
        float[] times = alignedMeasures.MeasureStartPositions.Select(t => t.ToSeconds()).ToArray();
        float[] tempos = Enumerable.Repeat(1f, alignedMeasures.MeasureStartPositions.Count).ToArray();
        var meta = new AlignmentMetaData(indexes, times, tempos);

        // The editor score is replaced from the rebuilt tab before the metadata is attached, so
        // the metadata belongs to the new score object.
        var newEditorScoreData = transcriptionInput.EditorScoreData.ReplaceScore(musicScore.ConvertToScore());
        newEditorScoreData.SetAudioAlignedData(meta);

        return new ChordTranscribeProcessResult(musicScore, newEditorScoreData, Status.Ready, 0, true);
    }
    
    /// <summary>
    /// Validates the mode against the analysis data, runs the matching transcriber on the tab in
    /// place, merges events that share timing and returns a result with a rebuilt editor score.
    /// </summary>
    private static ChordTranscribeProcessResult TranscribeToMusicData(TranscriptionMode transcriptionMode, TranscriptionInput transcriptionInput, bool isAlignCompleted)
    {
        if (transcriptionMode == TranscriptionMode.Undefined)
        {
            throw new ArgumentException("Unknown transcription mode " + transcriptionMode);
        }
        
        if (transcriptionInput == null || transcriptionInput.AudioAnalysisData == null || transcriptionInput.MusicScoreTab == null)
        {
            throw new ArgumentException("No data");
        }
        
        // One message serves every missing-data case, worded from the mode so it names the kind of
        // data that was missing.
        string noDataSuppliedErrorMessage = $"No {transcriptionMode.AsAudioDataString()} detected in backing track.";
        // Chord-driven modes need chord data; other modes pass this check even without it.
        if (!transcriptionInput.AudioAnalysisData.IsChordDataPresent)
        {
            if (transcriptionMode == TranscriptionMode.Chords || transcriptionMode == TranscriptionMode.ChordBasedMelody)
            {
                throw new InputException(noDataSuppliedErrorMessage);
            }
        }
     
        // Both bass modes read BassData, so they are refused when bass data is absent.
        if (!transcriptionInput.AudioAnalysisData.IsBassDataPresent)
        {
            if (transcriptionMode == TranscriptionMode.Bass || transcriptionMode == TranscriptionMode.TransposedBass)
            {
                throw new InputException(noDataSuppliedErrorMessage);
            }
        }

        
        int transcribedTabEventCount;
        if (transcriptionMode == TranscriptionMode.Chords)
        {
            transcribedTabEventCount = TranscribeChords(transcriptionInput);
        }
        else if (transcriptionMode == TranscriptionMode.ChordBasedMelody)
        {
            transcribedTabEventCount = TranscribeChordBasedMelody(transcriptionInput);
        }
        else if (transcriptionMode == TranscriptionMode.Melody)
        {
            // Melody data is checked only here because the Melody mode is the only reader of
            // MelodyData.
            if (!transcriptionInput.AudioAnalysisData.IsMelodyDataPresent)
            {
                throw new InputException(noDataSuppliedErrorMessage);
            }
            transcribedTabEventCount = TranscribeFromData(transcriptionInput.MusicScoreTab, transcriptionInput.AudioAnalysisData.MelodyData, transcriptionInput.EditorScoreData.TimeGrid);
        }
        else if (transcriptionMode == TranscriptionMode.Bass)
        {
            transcribedTabEventCount = TranscribeFromData(transcriptionInput.MusicScoreTab, transcriptionInput.AudioAnalysisData.BassData, transcriptionInput.EditorScoreData.TimeGrid);
        }
        else if (transcriptionMode == TranscriptionMode.TransposedBass)
        {
            // On ukulele, bass notes are moved by octaves into a fixed note window; on other
            // instruments they are raised one octave.
            var bassTranspositionFunction = ProfileManager.CurrentInstrument == Instrument.Ukulele
                ? (Func<int, int>)TransposeUkuleleEvaluationPitchUp
                : TranspositionOctaveUp;
            // Position tightening is turned off for ukulele and left on for other instruments.
            transcribedTabEventCount = TranscribeFromData(transcriptionInput.MusicScoreTab, transcriptionInput.AudioAnalysisData.BassData, transcriptionInput.EditorScoreData.TimeGrid, bassTranspositionFunction, ProfileManager.CurrentInstrument != Instrument.Ukulele);
        }
        else
        {
            throw new ArgumentException("Unknown transcription mode " + transcriptionMode);
        }

        // Events with equal timing are merged before the score is converted, so the editor score
        // shows them as one event.
        transcriptionInput.MusicScoreTab.JoinTabEventsWithEqualTiming();
        var score = transcriptionInput.MusicScoreTab.ConvertToScore();
        var editorScoreData = transcriptionInput.EditorScoreData.ReplaceScore(score);

        // A fresh input carries the replaced editor data so the result points at the score built
        // from the finished tab.
        var transcriptionInputFinal = new TranscriptionInput(transcriptionInput.MusicScoreTab, editorScoreData, transcriptionInput.AudioAnalysisData);
        return new ChordTranscribeProcessResult(transcriptionInputFinal, Status.Ready, transcribedTabEventCount, isAlignCompleted, transcriptionMode);
    }

    /// <summary>
    /// Aligns the score to the audio in a fixed order: rebuild editor alignment from the tab, align
    /// to audio, refresh the optimized data and rebuild again; with align set, measure durations
    /// are quantized before and after. Returns the score position for audio time zero.
    /// </summary>
    private static float AlignPositionMeasureStartTicks(TranscriptionInput transcriptionInput, bool align = false)
    {
        // With align set, the tab is first synced and its measure durations rounded to the time
        // grid so the audio alignment starts from quantized measures.
        if (align)
        {
            AlignTabMeasuresToTempoAndAudioAnalysisData(transcriptionInput.MusicScoreTab, transcriptionInput.EditorScoreData);
            NeighborQuantize.RoundTabMeasureDurationsToQuantizationGrid(
                transcriptionInput.MusicScoreTab, 
                transcriptionInput.AudioAnalysisData.AnalysisLength, 
                transcriptionInput.EditorScoreData.TimeGrid);
        }

        // The editor score has to reflect the current tab before AlignScoreToAudio reads
        // editorScoreData.Score.
        AlignEditorScoreDataToTabMeasures(transcriptionInput.MusicScoreTab, transcriptionInput.EditorScoreData);
        AlignScoreToAudio(transcriptionInput.AudioAnalysisData, transcriptionInput.EditorScoreData);
        // Run again after the audio alignment so the optimized data and the tab-based alignment
        // reflect the new audio alignment.
        AlignTabMeasuresToTempoAndAudioAnalysisData(transcriptionInput.MusicScoreTab, transcriptionInput.EditorScoreData);
        
        // Read before the second quantization pass, so it reflects the alignment as it stood after
        // the first three steps.
        float scaling = ScoreUpdaterDuringTimeGridEditing.GetScorePositionForAudioTime(TimeSpan.Zero, transcriptionInput.EditorScoreData.TimeGrid);
        // A second rounding pass catches measures the audio alignment pushed off the grid.
        if (align)
        {
            // How many measures are clamped.
            int clampedCount = NeighborQuantize.RoundTabMeasureDurationsToQuantizationGrid(
                transcriptionInput.MusicScoreTab,
                transcriptionInput.AudioAnalysisData.AnalysisLength,
                transcriptionInput.EditorScoreData.TimeGrid);

            // If any measure was clamped, the measure lengths changed, so the full three-step
            // alignment is repeated against the new lengths; otherwise only a re-clamp is applied.
            if (clampedCount > 0)
            {
                AlignEditorScoreDataToTabMeasures(transcriptionInput.MusicScoreTab, transcriptionInput.EditorScoreData);
                AlignScoreToAudio(transcriptionInput.AudioAnalysisData, transcriptionInput.EditorScoreData);
                AlignTabMeasuresToTempoAndAudioAnalysisData(transcriptionInput.MusicScoreTab, transcriptionInput.EditorScoreData);
            }
            else
            {
                NeighborQuantize.ReClampTabMeasureDurationsToQuantizationGrid(
                    transcriptionInput.MusicScoreTab,
                    transcriptionInput.AudioAnalysisData.AnalysisLength,
                    transcriptionInput.EditorScoreData.TimeGrid);
            }
        }

        // Tempo changes are sorted by onset tick before measure start ticks are recomputed from
        // them.
        MusicScore.Utilities.SortByOnsetTick(transcriptionInput.MusicScoreTab.TempoChanges);
        transcriptionInput.MusicScoreTab.UpdateMeasureStartTicks();

        return scaling;
    }
    
    /// <summary>
    /// Rebuilds a score from the tab, replaces the editor score with it and attaches alignment
    /// metadata computed from that score and the time grid.
    /// </summary>
    private static void AlignEditorScoreDataToTabMeasures(MusicScoreTab musicScoreTab, HelperEditorScoreData editorScoreData, bool joinTabEventsWithEqualTiming = false)
    {
        if (joinTabEventsWithEqualTiming)
        {
            musicScoreTab.JoinTabEventsWithEqualTiming();
        }
        
        var score = musicScoreTab.ConvertToScore();
        // The parameter is reassigned to the object ReplaceScore returns, and the metadata below
        // is attached to that object.
        editorScoreData = editorScoreData.ReplaceScore(score);

        // Alignment is computed from the new score and the unchanged time grid.
        var meta = ScoreUpdaterDuringTimeGridEditing.ComputeAlignment(editorScoreData.Score, editorScoreData.TimeGrid);
        editorScoreData.SetAudioAlignedData(meta);
    }
    
    /// <summary>
    /// Refreshes the optimized data for the original song before rebuilding the editor alignment
    /// from the tab; callers rely on this order after each audio alignment.
    /// </summary>
    private static void AlignTabMeasuresToTempoAndAudioAnalysisData(MusicScoreTab musicScoreTab, HelperEditorScoreData editorScoreData, bool joinTabEventsWithEqualTiming = false)
    {
        OptimizedDataMediator.UpdateOptimizedData(editorScoreData.OriginalSong);
        
        AlignEditorScoreDataToTabMeasures(musicScoreTab, editorScoreData, joinTabEventsWithEqualTiming);
    }

    /// <summary>
    /// Aligns the editor's current score against the audio onsets and chroma frames and stores the
    /// resulting metadata in the editor data.
    /// </summary>
    private static void AlignScoreToAudio(AudioAnalysisResult audioAnalysisData, HelperEditorScoreData editorScoreData)
    {
        // With no analysis data, the editor data is left unchanged.
        if (audioAnalysisData == null)
        {
            return;
        }

        var score = editorScoreData.Score;

        var scoreMetaData = new ScoreWithAudioAligner.ScoreMetaData(score, 2);

        // No separate audio tempo data is passed; the audio side is given null for it alongside
        // the score's own tempo data.
        string tempoData = null;
        var audioMetaData = new ScoreWithAudioAligner.AudioMetaData(
            audioAnalysisData.Onsets,
            (int)audioAnalysisData.ChromaData.Parameters.sampleRate,
            audioAnalysisData.AnalysisLength,
            audioAnalysisData.ChromaData.ChromaFrames,
            audioAnalysisData.ChromaData.Parameters.frameHop,
            scoreMetaData.tempoData,
            tempoData);
        
        int numberOfSegments;
        int lastFixableSegment;
        
        // The segment count and last fixable segment come back as out values and are not read
        // afterwards.
        var audioAlignedMeta = ScoreWithAudioAligner.Align(scoreMetaData, audioMetaData, 
            SortOrderOfAlignedSegments.order, true, out numberOfSegments, out lastFixableSegment, 0, 0, null);
        editorScoreData.SetAudioAlignedData(audioAlignedMeta);
    }
    
    /// <summary>
    /// Moves every tab event onto one fretboard position per section, where sections are runs of
    /// events separated by at least an eighth note of rest.
    /// </summary>
    private static void TightenTabMeasuresPartRepetitionStartPositions(MusicScoreTab tab)
    {
        // An eighth note is half a quarter; with 480 ticks per quarter, a rest of 240 ticks or
        // more starts a new section.
        int eightNoteLength = tab.TicksPerQuarter / 2;
        List<List<TabEvent>> chordSectionSegments = SegmentTabEventsByLength(tab, eightNoteLength, ChordSectionSegmentationStrategy.RestBetweenNotes);

        // Returns one position per section, in section order, so the two lists are read by the
        // same index below.
        List<int> segmentPositions = GetStringPositions(chordSectionSegments, tab);

        for (int chordSegment = 0; chordSegment < chordSectionSegments.Count; chordSegment++)
        {
            var currentSegment = chordSectionSegments[chordSegment];
            int currentSegmentPosition = segmentPositions[chordSegment];
            for (int tabEventIndex = 0; tabEventIndex < currentSegment.Count; tabEventIndex++)
            {
                TabEvent tabEvent = currentSegment[tabEventIndex];
                // All events of a section are moved to the same position, which keeps the hand in
                // place within a phrase.
                tab.MoveStringAndFretToPosition(tabEvent, currentSegmentPosition);
            }            
        }
           
        // Logs the section count and each section's size and chosen position at debug level.
        YLog.UnityLogger(YLog.Level.Debug, "sectionCount: " + chordSectionSegments.Count()); 
        for (int i = 0; i < chordSectionSegments.Count; i++)
        {
            YLog.UnityLogger(YLog.Level.Debug, "section[" + i + "] eventCount: " + chordSectionSegments[i].Count() + " positionOfSection: " + segmentPositions[i]);
        }
    }

    /// <summary>
    /// Chooses a fretboard position for each section in order, carrying the previous section's
    /// choice forward so the hand only moves when a section does not fit.
    /// </summary>
    private static List<int> GetStringPositions(
        List<List<TabEvent>> chordSectionSegments,
        MusicScoreTab tab)
    {
        var segmentPositions = new List<int>();
        
        // Starts at open position; each section begins from the previous section's result.
        int segmentCurrentPosition = 0;
        // Candidate positions tried when the current one does not fit, listed from low to high.
        int[] possiblePositionList = new[] {0,5,8,12};
        foreach (var section in chordSectionSegments)
        {
            // Despite its name, this holds true when the section's highest note fits under the top
            // of the current position's reach of four frets, with one semitone of margin.
            bool exceedsRangeAtHighestCurrentPosition = DoEndPositionFit(section, segmentCurrentPosition, tab, 4, 1); 
            // Despite its name, this holds true when the section's lowest note, with one semitone
            // of margin, is at or above the current position's lowest string.
            bool atHighLimitPosition = DoStartPositionFit(section, segmentCurrentPosition, tab, 1);

            if (DoPositionFit(section, segmentCurrentPosition, tab, 4, 1))
            {
                // everything OK, no change to current position, keep current position
                YLog.UnityLogger(YLog.Level.Debug, "Position fit found with current position " + segmentCurrentPosition);
            }
            else if (!exceedsRangeAtHighestCurrentPosition && atHighLimitPosition)
            {
                // High notes are out of reach while low notes fit, so candidates are tried upward;
                // with lowest open string 40, highest 64, a section spanning 50 to 70 fails at 0
                // (71 > 68) and fits at 5 (71 ≤ 73, 49 ≥ 45).
                for (int i = 0; i < possiblePositionList.Length; i++)
                {
                    segmentCurrentPosition = possiblePositionList[i];
                    if(DoPositionFit(section, segmentCurrentPosition, tab, 4, 1))
                    {
                        YLog.UnityLogger(YLog.Level.Debug, "Position fit found by traversing up to position " + segmentCurrentPosition);
                        break;
                    }

                    // When no candidate fits on the way up, the loop ends at the highest
                    // candidate, 12, which is kept.
                    if (i == possiblePositionList.Length - 1)
                    {
                        YLog.UnityLogger(YLog.Level.Debug, "Position fit found by traversing up to highest possible position " + segmentCurrentPosition);
                        break;
                    }
                }
            }
            else if (!atHighLimitPosition && exceedsRangeAtHighestCurrentPosition)
            {
                // Low notes are out of reach while high notes fit, so candidates are tried
                // downward from 12; if none fits, the loop ends on the last candidate tried, 0.
                for (int i = possiblePositionList.Length - 1; i >= 0; i--)
                {
                    segmentCurrentPosition = possiblePositionList[i];
                    if(DoPositionFit(section, segmentCurrentPosition, tab, 4, 1))
                    {
                        YLog.UnityLogger(YLog.Level.Debug, "Position fit found by traversing down to position " + segmentCurrentPosition);
                        break;
                    }
                }
            }
            else
            {
                // Neither end fits at the current position, so the section falls back to position
                // 0 without searching.
                YLog.UnityLogger(YLog.Level.Debug, "Exceeds range on both directions: falling back to open position");
                segmentCurrentPosition = 0;
            }

            segmentPositions.Add(segmentCurrentPosition);
        }

        return segmentPositions;
    }

    /// <summary>
    /// True only when both the highest and lowest notes of the section fit the given position with
    /// the given margin.
    /// </summary>
    private static bool DoPositionFit(List<TabEvent> section, int currentPosition, MusicScoreTab tab, int fretsUpOrDown, int toleranceInSemitones = 0)
    {
        return DoEndPositionFit(section, currentPosition, tab, fretsUpOrDown, toleranceInSemitones)
            && DoStartPositionFit(section, currentPosition, tab, toleranceInSemitones);
    }
    
    /// <summary>
    /// Compares the section's highest note plus the margin with the highest open string raised by
    /// the position and the reach in frets.
    /// </summary>
    private static bool DoEndPositionFit(List<TabEvent> section, int currentPosition, MusicScoreTab tab, int fretsUpOrDown, int toleranceInSemitones = 0)
    {
        // Only the first note of each event is read, so other notes in a chord do not affect the
        // fit; a section is never empty here because SegmentTabEventsByLength only creates
        // sections when it adds an event.
        int highestMidiPitchInSection = section.Max(eventInSection => eventInSection.Frets.Notes.First().NotePitch.GetRoundedMidiPitch());
        // With highest open string 64, position 5 and a reach of 4, the top reachable note is 73.
        int highestCurrentPositionMidiPitch =
            tab.Tuning.MaxOpenString + currentPosition + fretsUpOrDown;
        YLog.UnityLogger(YLog.Level.Debug, "highestMidiPitchInSection " + highestMidiPitchInSection + " highestCurrentPositionMidiPitch " +
                  highestCurrentPositionMidiPitch);

        // The margin is added to the note, so a tolerance of 1 needs one semitone of room below
        // the top.
        bool didFit = (highestMidiPitchInSection + toleranceInSemitones) <= highestCurrentPositionMidiPitch;
        
        return didFit;
    }
    
    /// <summary>
    /// Compares the section's lowest note minus the margin with the lowest open string raised by
    /// the position.
    /// </summary>
    private static bool DoStartPositionFit(List<TabEvent> section, int currentPosition, MusicScoreTab tab, int toleranceInSemitones = 0)
    {
        // As with the end check, only each event's first note is considered.
        int lowestMidiPitchInSection = section.Min(eventInSection => eventInSection.Frets.Notes.First().NotePitch.GetRoundedMidiPitch());
        int lowestCurrentPositionMidiPitch = tab.Tuning.MinOpenString + currentPosition;
        YLog.UnityLogger(YLog.Level.Debug, "lowestMidiPitchInSection " + lowestMidiPitchInSection + " lowestCurrentPositionMidiPitch " +
                  lowestCurrentPositionMidiPitch);
        // With lowest open string 40 and position 5, a lowest note of 45 fails with tolerance 1
        // because 44 is below 45.
        bool didFit = (lowestMidiPitchInSection - toleranceInSemitones) >= lowestCurrentPositionMidiPitch;
        
        return didFit;
    }

    /// <summary>
    /// Splits the tab's events, in tab order, into consecutive sections; an empty tab gives an
    /// empty list and every section holds at least one event.
    /// </summary>
    private static List<List<TabEvent>> SegmentTabEventsByLength(
        MusicScoreTab tab, int segmentLengthTicks, ChordSectionSegmentationStrategy chordSectionSegmentationStrategy)
    {
        var notesInSections = new List<List<TabEvent>>();
        var currentSectionOfNotes = new List<TabEvent>();
        TabEvent previousChordEvent = null;
        foreach (var note in tab.TabEvents)
        {
            // The first event opens the first section; the list is added before the event so the
            // same object keeps filling.
            if (previousChordEvent == null)
            {
                notesInSections.Add(currentSectionOfNotes);
            }
            else if (IsNewSegmentByTickDistance(segmentLengthTicks, note, previousChordEvent, chordSectionSegmentationStrategy))
            {
                // A gap large enough starts a new section that later events are appended to.
                currentSectionOfNotes = new List<TabEvent>();
                notesInSections.Add(currentSectionOfNotes);
            }
            
            // Each event joins whichever section is current, so order within a section follows tab
            // order.
            currentSectionOfNotes.Add(note);
            previousChordEvent = note;
        }

        return notesInSections;
    }

    /// <summary>
    /// Decides whether the gap between two consecutive events is at least the given tick length,
    /// measured per the strategy.
    /// </summary>
    private static bool IsNewSegmentByTickDistance(int segmentLengthTicks, TabEvent currentTabEvent, TabEvent previousTabEvent, ChordSectionSegmentationStrategy chordSectionSegmentationStrategy)
    {
        bool isterval;  
        switch(chordSectionSegmentationStrategy)
        {
            case ChordSectionSegmentationStrategy.NoteOnsetDifference:
                // Onset-to-onset distance; with 240 ticks, onsets at 960 and 1200 start a new
                // section even if the first event lasts until 1200.
                isterval = currentTabEvent.OnsetTick - previousTabEvent.OnsetTick >= segmentLengthTicks;
                break;

            case ChordSectionSegmentationStrategy.RestBetweenNotes:
            default:
            {
                // Rest length from the previous end to the next onset; overlapping events give a
                // negative gap and stay in the same section.
                isterval = currentTabEvent.OnsetTick - previousTabEvent.EndTick >= segmentLengthTicks; // Minimum restLength
            }
                break;
        }
        return isterval;
    }

    /// <summary>
    /// Writes one tab event per chord estimate through TranscribeChord_Cowboy, then labels song
    /// structure; the returned count is the number of estimates, not of created events.
    /// </summary>
    private static int TranscribeChords(TranscriptionInput transcriptionInput)
    {
        var instrument = transcriptionInput.MusicScoreTab.MidiInstrument.AsInstrumentEnum();
        foreach (var chord in transcriptionInput.AudioAnalysisData.Chords)
        {
            // The last chord is found by comparing with Chords.Last(), and only that chord is left
            // unsplit across measures.
            bool isLastChord = chord == transcriptionInput.AudioAnalysisData.Chords.Last();
            var root = chord.Harmony.GetSingleRoot().ToPitch();
            var kind = chord.Harmony.GetSingleKindValue();
            // The instrument decides between a single root note for bass and a full chord shape
            // for other instruments inside the called method.
            TranscribeChord_Cowboy(transcriptionInput.MusicScoreTab, transcriptionInput.EditorScoreData.TimeGrid, instrument, chord.Position.Start, chord.Position.End,
                root, kind, !isLastChord);
        }
        // Structure detection runs on the finished tab so rehearsal marks reflect all chords
        // written.
        DetectSongStructure(transcriptionInput.MusicScoreTab);
        return transcriptionInput.AudioAnalysisData.Chords.Count;
    }

    /// <summary>
    /// Reduces a chord's candidate pitches to the single one with the most chroma energy over the
    /// chord's time span; without chroma data, all candidates are returned unchanged.
    /// </summary>
    private static List<Pitch> FilterToEstimatedPitchClass(
        List<Pitch> rootedAndKindPredictedPitches, 
        ChromaData chromaData, 
        TimeRange chordPosition)
    {
        if (chromaData == null)
        {
            return rootedAndKindPredictedPitches;
        }

        // Averages the chroma frames over the chord's start and duration, giving one energy per
        // pitch class that is then indexed by each pitch's class.
        var averageChordEnergyFromAnalysis = 
            Drasaren.WelEvaluator.Chroma.AverageChromaForPeriod(chromaData.ChromaFrames, chromaData.Parameters, chordPosition.Start, chordPosition.Duration);

        var currentPitchChromaEnergies =
            rootedAndKindPredictedPitches.Select(pitch => averageChordEnergyFromAnalysis[pitch.GetPitchClass()])
                .ToList();

        // The result always holds exactly one pitch when chroma is present, so the later fret
        // search picks among that pitch's positions only.
        var highestEnergyPitch = rootedAndKindPredictedPitches[currentPitchChromaEnergies.MaxElementIndex()];
        return new List<Pitch>(){highestEnergyPitch};
    }

    /// <summary>
    /// Builds a single-note line from chord estimates: for each chord, the strongest chord tone by
    /// chroma is placed on the fretboard and one fret position is chosen for the whole sequence.
    /// </summary>
    private static int TranscribeChordBasedMelody(TranscriptionInput transcriptionInput)
    {
        // Audio times map to ticks on an eighth-note grid; times outside the tab map to null.
        var midiTimeStampToTimeSpan = GetMidiTimeStampToTimeSpanMapping(transcriptionInput.MusicScoreTab, transcriptionInput.EditorScoreData.TimeGrid, 2);
        
        var datasForNoteArrangement = new List<IntRange>();
        var datasForNoteSelection = new List<List<StringAndFret>>();
        foreach (var chordEstimate in transcriptionInput.AudioAnalysisData.Chords)
        {
            var startOnGrid = midiTimeStampToTimeSpan(chordEstimate.Position.Start);
            var endOnGrid = midiTimeStampToTimeSpan(chordEstimate.Position.End);
            // Chords that start or end outside the tab, or round to zero or negative length, are
            // skipped so the timing and fret lists stay paired.
            if (startOnGrid == null || endOnGrid == null || endOnGrid.Value - startOnGrid.Value <= 0)
            {
                YLog.UnityLogger(YLog.Level.Debug, "Not creating a note with ticks outside tab, or negative duration, original estimate position " + chordEstimate.Position);
                continue;
            }
            
            var root = chordEstimate.Harmony.GetSingleRoot().ToPitch();
            var kind = chordEstimate.Harmony.GetSingleKindValue();
            var goodPitchesForChord = CreatePitchesForChordKind(root, kind);
            
            // Narrows the three chord tones to the one with the highest chroma energy during this
            // chord.
            goodPitchesForChord = FilterToEstimatedPitchClass(goodPitchesForChord, transcriptionInput.AudioAnalysisData.ChromaData, chordEstimate.Position);
            
            // Candidate positions for the kept pitch class are listed by the fretboard lookup,
            // then only string indexes 0 to 2 are kept.
            var positionsOnFretBoard = goodPitchesForChord
                .SelectMany(pitch => PitchToFrets.GetPossiblePositionsOnFretboard(pitch.GetPitchClass(), transcriptionInput.MusicScoreTab.Tuning, 4))
                .Where(stringAndFret => stringAndFret.StringIndex < 3);
            
            var viterbiOutputFretNumbers = positionsOnFretBoard.ToList();
            datasForNoteSelection.Add(viterbiOutputFretNumbers);
            datasForNoteArrangement.Add(new IntRange(startOnGrid.Value, endOnGrid.Value));
        }

        // Chooses one position per chord across the whole sequence using the distance function, so
        // consecutive notes favour nearby positions.
        var fretChoices = PitchToFrets.SelectFrets(datasForNoteSelection, PitchToFrets.GetDistance);
        
        // Pairs each timing with its chosen position by index and builds a one-note event spanning
        // that timing.
        var strummedTabEvents = datasForNoteArrangement.ZipWith(fretChoices, (timing, pitch) =>
        {
            var frets = new TabFrets(null);
            frets.AddNote(pitch);
            return new TabEvent(timing.Start, timing.End-timing.Start, frets);
        });

        foreach (var strummedTabEvent in strummedTabEvents)
        {
            transcriptionInput.MusicScoreTab.InsertAndOverride(strummedTabEvent);
            // The event's measure is found from its onset; an event longer than that measure is
            // split at measure boundaries on an eighth-note grid.
            int measureIndex = transcriptionInput.MusicScoreTab.FindMeasureIndexForTick(strummedTabEvent.OnsetTick);
            TabMeasure measure = transcriptionInput.MusicScoreTab.TabMeasures[measureIndex];
            int measureDurationTicks = measure.GetMeasureDurationInTicks(transcriptionInput.MusicScoreTab.TicksPerQuarter);
            if (strummedTabEvent.Duration > measureDurationTicks)
            {
                transcriptionInput.MusicScoreTab.SplitTabEventByMeasures(strummedTabEvent, transcriptionInput.MusicScoreTab.TicksPerQuarter / 2);
            }
        }

        DetectSongStructure(transcriptionInput.MusicScoreTab);
        return transcriptionInput.AudioAnalysisData.Chords.Count;
    }

    /// <summary>
    /// Returns the root, third and fifth as pitches built upward from the root's rounded MIDI
    /// number.
    /// </summary>
    private static List<Pitch> CreatePitchesForChordKind(Pitch rootPitch, KindValue chordKind)
    {
        var rootMidiPitch = rootPitch.GetRoundedMidiPitch();
        var rootedAndKindPredictedPitches = new List<Pitch>();
        Action<int> addPitchSemitonesUpFromRootPitch = semitonesUpFromRootPitch =>
            rootedAndKindPredictedPitches.Add((rootMidiPitch + semitonesUpFromRootPitch).GetPitchForMidiNote(true));
        addPitchSemitonesUpFromRootPitch(0);
        // Minor chords get a minor third, every other kind a major third; root 60 gives 60, 64, 67
        // for major and 60, 63, 67 for minor.
        addPitchSemitonesUpFromRootPitch(chordKind == KindValue.minor ? 3 : 4);
        addPitchSemitonesUpFromRootPitch(7);
        return rootedAndKindPredictedPitches;
    }

    /// <summary>
    /// Builds a function from audio time to a tick on a grid of ticks per quarter divided by the
    /// divisor, returning null when the tick falls outside the tab.
    /// </summary>
    private static Func<TimeSpan, int?> GetMidiTimeStampToTimeSpanMapping(
        MusicScoreTab tab,
        MusicScoreTimeGrid timeGrid, 
        int tabEventDivisor = 2)
    {
        int quarterNoteTickLength = tab.TicksPerQuarter;
        // With 480 ticks per quarter and divisor 2, ticks snap to multiples of 240.
        int quantizedTabEventTickLength = quarterNoteTickLength / tabEventDivisor;
        // The end tick of the last measure is the exclusive upper limit for mapped ticks.
        int tabEndPositionInTicks = tab.TabMeasures.Last().GetMeasureEndTick(quarterNoteTickLength);
        
        Func<TimeSpan, int> ticksPerQuarter = estimatedEventTime => 
            timeGrid.GetScoreTicksForAudioTime(estimatedEventTime, quarterNoteTickLength);
        Func<int, int> roundToQuantizedTabEventTickLength = scoreTicks => RoundToTicks(scoreTicks, quantizedTabEventTickLength);
        // A tick equal to the tab's end is rejected; in four 4/4 measures at 480 ticks per
        // quarter, 7690 rounds to 7680 and maps to null.
        Func<int, int?> clampToTabEventDuration = quantizedTicks => 
            quantizedTicks < tabEndPositionInTicks && quantizedTicks >= 0 ? quantizedTicks : (int?)null;
        
        // Composes the three steps in order: audio time to ticks, rounding to the grid, then the
        // range check.
        return Functional.Then(Functional.Then(ticksPerQuarter, roundToQuantizedTabEventTickLength), clampToTabEventDuration);
    }
    
    /// <summary>
    /// Adds one tab event per estimated note that lands inside the tab with positive rounded
    /// length, then optionally tightens positions and labels structure; returns how many events
    /// were created.
    /// </summary>
    private static int TranscribeFromData(
        MusicScoreTab tab, 
        EstimatedNotes data, 
        MusicScoreTimeGrid timeGrid, 
        Func<int, int> transposeFunction = null,
        bool tightenPositions = true)
    {
        int notes = 0;
        // A negative key marks a missing key; the flag is passed to pitch spelling for each note.
        bool keyIsAvailable = data.Key >= 0;
        var midiTimeStampToTimeSpan = GetMidiTimeStampToTimeSpanMapping(tab, timeGrid, 2);
        
        // Create notes
        foreach (var note in data.Notes)
        {
            // The optional transposition is applied to the MIDI number before spelling, so the
            // bass modes shift notes here.
            var midiPitch = transposeFunction != null ? transposeFunction(note.MidiPitch) : note.MidiPitch;
            // Spelling depends on whether a key is known.
            Pitch pitch = midiPitch.GetPitchForMidiNote(keyIsAvailable);
            var startOnGrid = midiTimeStampToTimeSpan(note.Position.Start);
            var endOnGrid = midiTimeStampToTimeSpan(note.Position.End);
            
            if (startOnGrid == null || endOnGrid == null)
            {
                YLog.UnityLogger(YLog.Level.Debug, "Not creating a note with ticks outside tab.");
                continue;
            }

            var durationInTicksForTabEvent = endOnGrid.Value - startOnGrid.Value; 
            if (durationInTicksForTabEvent <= 0)
            {
                YLog.UnityLogger(YLog.Level.Debug,
                    "Not creating a note with no quantized duration, original " + note.Position.Duration);
                continue;
            }
            
            // ExactPitch matching is requested, so only positions with that exact pitch are taken;
            // a null result means the note was not placed and is not counted.
            TabEvent createdEvent = AddNote(tab, startOnGrid.Value, durationInTicksForTabEvent, pitch, MusicScoreTab.LowestNoteMatchingParameter.ExactPitch); 
            if (createdEvent != null)
            {
                var createdNote = createdEvent.Frets.Notes.First();
                // After the string and fret are chosen, the note's pitch is recomputed from them
                // and the tuning, using the data's key.
                createdNote.UpdatePitchFromStringAndFret(tab.Tuning, data.Key);
                notes++;
            }
        }
        
        // Tightening runs before structure detection, and only when the caller asks for it; the
        // ukulele bass path turns it off.
        if (tightenPositions)
        {
            TightenTabMeasuresPartRepetitionStartPositions(tab);
        }
        DetectSongStructure(tab);
        return notes;
    }

    /// <summary>
    /// Places one chord or bass root for an audio time span: both ends snap to an eighth-note grid,
    /// spans starting outside the tab or with no length are dropped, and long events may be split
    /// at measure boundaries.
    /// </summary>
    private static void TranscribeChord_Cowboy(MusicScoreTab tab, MusicScoreTimeGrid timeGrid, Instrument instrument, TimeSpan startTimeInSeconds, TimeSpan endTimeInSeconds, Pitch rootPitch, KindValue chordKind, bool shouldSplitEvent = true)
    {
        int tickTreshold = tab.TicksPerQuarter;
        // Half of ticks per quarter is the eighth-note step used for rounding and for splitting.
        int dividingTreshold = tickTreshold / 2;

        int startInTicks = timeGrid.GetScoreTicksForAudioTime(startTimeInSeconds, tickTreshold);
        // Holds the measure count, so subtracting one below addresses the last measure.
        int lastMeasureEnd = tab.TabMeasures.Count;
        // With 480 ticks per quarter, a start mapping to 350 ticks rounds to 240 and one mapping
        // to 360 rounds to 480.
        startInTicks = RoundToTicks(startInTicks, dividingTreshold);

        // Only the start is range-checked; the end is not clamped to the tab here.
        if (startInTicks < 0 || startInTicks >= tab.TabMeasures[lastMeasureEnd - 1].GetMeasureEndTick(tickTreshold))
        {
            return;
        }

        // The end is rounded on the same grid; a chord whose rounded ends coincide gets zero
        // length and is dropped below.
        int endInTicks = RoundToTicks(timeGrid.GetScoreTicksForAudioTime(endTimeInSeconds, tickTreshold), dividingTreshold);
        int durationInTicks = endInTicks - startInTicks;

        if (durationInTicks <= 0)
        {
            YLog.UnityLogger(YLog.Level.Debug, "Not creating a chord with no duration");
            return;
        }

        // The measure length is taken from the measure holding the onset and used to decide
        // whether the event needs splitting.
        int measureIndex = tab.FindMeasureIndexForTick(startInTicks);
        TabMeasure measure = tab.TabMeasures[measureIndex];
        int measureDurationTicks = measure.GetMeasureDurationInTicks(tickTreshold);

        // For bass the chord is reduced to its root note; for other instruments a full chord shape
        // is added.
        TabEvent createdEvent = instrument == Instrument.Bass ? 
            AddNote(tab, startInTicks, durationInTicks, rootPitch) : 
            AddChordEvent_CowboyOrCrosspick(tab, startInTicks, durationInTicks, rootPitch, chordKind);

        if (createdEvent == null)
        {
            YLog.UnityLogger(YLog.Level.Debug, "Did not create a tab event for " + rootPitch + " with chord kind " + chordKind);
        }

        // Tab event splitting based on measures. Handles ties.
        if (createdEvent != null && shouldSplitEvent && createdEvent.Duration > measureDurationTicks)
        {
            // Splits at measure boundaries on an eighth-note grid; the last chord of a song
            // reaches here with shouldSplitEvent false.
            tab.SplitTabEventByMeasures(createdEvent, dividingTreshold);
        }
    } 

    /// <summary>
    /// Raises a MIDI note number by one octave.
    /// </summary>
    private static int TranspositionOctaveUp(int inputNote)
    {
        // Octave up transpose; Especially meant for bass guitar
        return inputNote + 12;
    }
    /// <summary>
    /// Moves a MIDI note by whole octaves into the window set by the two bound fields.
    /// </summary>
    private static int TransposeUkuleleEvaluationPitchUp(int inputNote)
    {
        // Move the note by octaves into the transposed bass range
        return TransposeIntoRange(inputNote, MinimumFretForTransposedBass, MaximumFretForTransposedBass);
    }

    /// <summary>
    /// Adds octaves while below the minimum, then removes octaves while above the maximum; with 64
    /// and 78, 40 becomes 64 and 90 becomes 78.
    /// </summary>
    private static int TransposeIntoRange(int inputNote, int minimumNote, int maximumNote)
    {
        // The upward loop runs first, so a note below the window is lifted until it reaches the
        // lower bound.
        while (inputNote < minimumNote)
        {
            inputNote += 12;
        }
        while (inputNote > maximumNote)
        {
            inputNote -= 12;
        }
        return inputNote;
    }

    /// <summary>
    /// Rounds a tick count to the nearest multiple of the step, with zero or negative input giving
    /// 0.
    /// </summary>
    private static int RoundToTicks(int inTicks, int tickTreshold)
    {
        // Negative ticks clamp to 0 here, so the mapping above never produces a negative tick.
        if (inTicks <= 0) {
            return 0;
        }
        // Mathf.Round returns the even integer on exact halves; with step 240, 600 gives 2.5 and
        // rounds to 2, so the result is 480.
        return (int)Mathf.Round((float)inTicks / (float)tickTreshold) * tickTreshold;
    }
    
    /// <summary>
    /// Returns the new tab event, or null if nothing was created
    /// </summary>
    private static TabEvent AddNote(MusicScoreTab tab, int onsetTick, int durationInTicks, Pitch pitch, MusicScoreTab.LowestNoteMatchingParameter strategy = MusicScoreTab.LowestNoteMatchingParameter.LowestPitch)
    {
        // The strategy decides how the tab picks a string and fret for the pitch; the default
        // prefers the lowest pitch.
        return tab.AddLowestPossibleNote(onsetTick, durationInTicks, pitch, strategy);
    }

    /// <summary>
    /// Returns the new tab event, or null if nothing was created
    /// </summary>
    private static TabEvent AddChordEvent_CowboyOrCrosspick(MusicScoreTab tab, int onsetTick, int durationInTicks, Pitch rootPitch, KindValue chordKind)
    {
        // Root and bass are both the root pitch, so the chord is built in root position.
        Harmony harmony = new Harmony(chordKind, rootPitch, rootPitch, null);
        return tab.AddCowboyChordEvent(onsetTick, durationInTicks, harmony);
    }
    
    /// <summary>
    /// Labels the start measures of repeating parts as rehearsal marks, then merges repeats, thins
    /// them to at most ten and renumbers them in measure order.
    /// </summary>
    private static void DetectSongStructure(MusicScoreTab tab)
    {
        // Repeating parts are found on a score converted from the current tab.
        var structureEvents = ScoreStructureAnalyzer.FindRepeatingParts(tab.ConvertToScore());
        // With no structure found, only measure 0 gets a label and the reduction steps below are
        // skipped.
        if (structureEvents == null)
        {
            ApplyStructureLabelInMeasure(tab, "Part 1", 0);
            return;
        }
        
        int part = 1;
        // Parts are ordered by their earliest start measure so part numbers rise through the song.
        structureEvents.Sort((a, b) => a.RepetitionStartMeasures.Min().CompareTo(b.RepetitionStartMeasures.Min()));
        for (int structureIndex = 0; structureIndex < structureEvents.Count; structureIndex++)
        {
            var structure = structureEvents[structureIndex];
            // Labels here have no space; RenumberStructureParts later rewrites every surviving
            // mark as "Part N".
            var label = "Part" + part;

            foreach (var startMeasure in structure.RepetitionStartMeasures)
            {
                // A part starting where an earlier part started overwrites that measure's label.
                ApplyStructureLabelInMeasure(tab, label, startMeasure);
            }
            part++;
        }

        // reduce multiple labels into one
        RemoveSubsequentAndSameMeasureLabels(tab);
    }

    /// <summary>
    /// Sets the rehearsal mark on the measure at that index, replacing any existing mark.
    /// </summary>
    private static void ApplyStructureLabelInMeasure(MusicScoreTab tab, string label, int measureStartIndex)
    {
        tab.TabMeasures[measureStartIndex].RehearsalMark = label;
    }

    /// <summary>
    /// Clears marks that are empty or repeat the last kept mark, thins the rest while there are
    /// more than ten, then renumbers them.
    /// </summary>
    private static void RemoveSubsequentAndSameMeasureLabels(MusicScoreTab tab)
    {
        // Holds the last kept mark; empty measures do not reset it, so a mark equal to it is
        // dropped even after a gap.
        string previousLabel = null;
        for (int measureIndex = 0; measureIndex < tab.TabMeasures.Count; measureIndex++)
        {
            if (!string.IsNullOrEmpty(tab.TabMeasures[measureIndex].RehearsalMark))
            {
                // A new non-empty mark that differs from the last kept one is kept; for Part1, -,
                // Part1, Part2, Part1 the third measure is cleared and the fifth is kept.
                if (previousLabel == null || previousLabel != tab.TabMeasures[measureIndex].RehearsalMark)
                {
                    previousLabel = tab.TabMeasures[measureIndex].RehearsalMark;
                    continue;
                }
            }
            
            // Measures with an empty mark or a repeated one reach here and are cleared.
            tab.TabMeasures[measureIndex].RehearsalMark = null;
        }
        
        // if there are too many rehearsal marks, remove every other and look again
        int rehearsalMarkCount = tab.TabMeasures.Count(tabMeasure => !string.IsNullOrEmpty(tabMeasure.RehearsalMark));
        // Each pass keeps the first, third, fifth and later marks, so 15 marks become 8; the count
        // falls every pass and the loop ends.
        while (rehearsalMarkCount > MaximumRepeatPartIndex)
        {
            bool keepNextLabel = true;
            // The list holds the measure objects, so clearing a mark through it changes the tab.
            var labelMeasures = tab.TabMeasures.Where(tabMeasure => 
                !string.IsNullOrEmpty(tabMeasure.RehearsalMark)).ToList();
            // The flag starts true, so the first mark survives every pass.
            for (int i = 0; i < labelMeasures.Count; i++)
            {
                if (!keepNextLabel)
                {
                    labelMeasures[i].RehearsalMark = null;
                }

                keepNextLabel = !keepNextLabel;
            }
            // Recounted on the same list after clearing, which gives the number still carrying a
            // mark.
            rehearsalMarkCount = labelMeasures.Count(tabMeasure => !string.IsNullOrEmpty(tabMeasure.RehearsalMark)); 
        }

        // Renumbering runs last so the surviving marks read Part 1, Part 2 and so on with no gaps.
        RenumberStructureParts(tab);
    }
    
    /// <summary>
    /// Rewrites each remaining rehearsal mark, in measure order, as "Part " followed by a counter
    /// starting at 1, so labels from structure detection are replaced.
    /// </summary>
    private static void RenumberStructureParts(MusicScoreTab tab)
    {
        int part = 1;
        for (int measureIndex = 0; measureIndex < tab.TabMeasures.Count; measureIndex++)
        {
            // Measures without a mark are skipped and do not advance the counter.
            if (string.IsNullOrEmpty(tab.TabMeasures[measureIndex].RehearsalMark) || tab.TabMeasures[measureIndex].RehearsalMark == null)
            {
                continue;
            }
            
            // The counter rises only for marked measures, so the numbering follows measure order,
            // not the part order from structure detection.
            tab.TabMeasures[measureIndex].RehearsalMark = "Part " + part;
            part++;
        }
    }
}

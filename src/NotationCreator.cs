/*
 * Turns audio analysis results (chords, melody, bass, onsets and chroma) into tablature events
 * inside a MusicScoreTab, and keeps the editor score and its measure-to-audio alignment in step
 * with the tab. ConvertHarmony first rebuilds the measure grid from chord onsets. It then inserts
 * events for the chosen mode, joins equally timed events, converts the tab to a Score and rebuilds
 * the editor data from it. Audio times become score ticks through the editor time grid, are
 * rounded to half-quarter tatums, and are dropped when they fall outside the tab. After insertion,
 * rehearsal marks are recomputed from repeating structure, deduplicated, thinned and renumbered.
 * The tab and editor objects passed in are changed in place rather than copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Privaren.Analysis;
using JetBrains.Annotations;
using MusicScore;
using MusicXMLUtils.Structure;
using Drasaren.WelEvaluator;

public static class NotationCreator
{
	/// <summary>
	/// Upper limit on rehearsal marks. RemoveDuplicateRehearsalMarks keeps clearing every second
	/// marked measure until the count is at or below this.
	/// </summary>
	private static readonly int MAX_REHEARSAL_MARKS = 10;

	/// <summary>
	/// Lower bound of the window that transposed bass notes are moved into on guitar. The window
	/// spans 14 semitones, more than an octave, so octave shifting can always land inside it.
	/// </summary>
	const int TRANSPOSED_BASS_MIN_PITCH = 64;
	const int TRANSPOSED_BASS_MAX_PITCH = 78;

	/// <summary>
	/// Selects which analysis data ConvertHarmony turns into tab events. Undefined is rejected with
	/// an ArgumentException.
	/// </summary>
	public enum HarmonyConversion
	{
		Chords,
		ChordBasedMelody,
		Melody,
		Bass,
		TransposedBass,
		Undefined
	}

	/// <summary>
	/// Immutable outcome of a conversion. TranscribedEventCount is the input chord count for the
	/// chord modes, the number of notes actually created for the monophonic modes, and 0 for the
	/// alignment-only paths.
	/// </summary>
	public struct TranscriptionResult
	{
		public readonly MusicScoreTab MusicScoreTab;
		public readonly HeavyEditorScoreData EditorScoreData;
		public readonly Status Status;
		public readonly int TranscribedEventCount;
		public readonly bool IsAlignCompleted;
		public readonly HarmonyConversion TranscriptionMode;

		/// <summary>
		/// Despite its name, the queued parameter carries whatever status the caller passes, Ready
		/// included.
		/// </summary>
		public TranscriptionResult(
			MusicScoreTab tab,
			HeavyEditorScoreData editorScoreData,
			Status queued, 
			int inputHarmonyEvents,
			bool alignCompleted,
			HarmonyConversion transcriptionMode = HarmonyConversion.Undefined)
		{
			MusicScoreTab = tab;
			EditorScoreData = editorScoreData;
			Status = queued;
			TranscribedEventCount = inputHarmonyEvents;
			IsAlignCompleted = alignCompleted;
			TranscriptionMode = transcriptionMode;
		}

		/// <summary>
		/// Takes the tab and editor data from a TranscriptionData; its audio analysis is not kept
		/// in the result.
		/// </summary>
		public TranscriptionResult(
			TranscriptionData data,
			Status queued,
			int inputHarmonyEvents,
			bool alignCompleted,
			HarmonyConversion transcriptionMode = HarmonyConversion.Undefined)
		{
			MusicScoreTab = data.MusicScoreTab;
			EditorScoreData = data.EditorScoreData;
			Status = queued;
			TranscribedEventCount = inputHarmonyEvents;
			IsAlignCompleted = alignCompleted;
			TranscriptionMode = transcriptionMode;
		}

		public static TranscriptionResult Queued(
			MusicScoreTab tab,
			HeavyEditorScoreData editorScoreData,
			int inputHarmonyEvents,
			bool alignCompleted = false,
			HarmonyConversion transcriptionMode = HarmonyConversion.Undefined)
			=> new TranscriptionResult(tab, editorScoreData, Status.Queued, inputHarmonyEvents, alignCompleted, transcriptionMode);

		public static TranscriptionResult Error(
			MusicScoreTab tab,
			HeavyEditorScoreData editorScoreData,
			int inputHarmonyEvents,
			bool alignCompleted = false,
			HarmonyConversion transcriptionMode = HarmonyConversion.Undefined)
			=> new TranscriptionResult(tab, editorScoreData, Status.Error, inputHarmonyEvents, alignCompleted, transcriptionMode);
	}

	public enum Status
	{
		Ready,
		Queued,
		Error
	}

	/// <summary>
	/// Chooses how SectionListFromTabEvents measures the gap that starts a new section: from the
	/// previous event's end (a rest), or from the previous event's onset.
	/// </summary>
	private enum SectionBreakMode
	{
		RestBetweenNotes,
		NoteOnsetDifference
	}

	/// <summary>
	/// Bundles the tab, editor data and analysis for one song. The fields are readonly references,
	/// but the objects they point to are mutated by the conversion methods.
	/// </summary>
	public class TranscriptionData
	{
		public readonly MusicScoreTab MusicScoreTab;
		public readonly HeavyEditorScoreData EditorScoreData;
		public readonly AudioAnalysisData AudioAnalysisData;

		public TranscriptionData(MusicScoreTab tab, HeavyEditorScoreData editorScoreData, AudioAnalysisData audioAnalysisData)
		{
			MusicScoreTab = tab;
			EditorScoreData = editorScoreData;
			AudioAnalysisData = audioAnalysisData;
		}
	}

	/// <summary>
	/// The alignment runs only when the observable is subscribed, and again for each subscription.
	/// It then emits one Ready result with a count of 0 and alignment marked complete.
	/// </summary>
	public static UniRx.IObservable<TranscriptionResult> ApplyChordsForTranscribedSong([NotNull]TranscriptionData data, bool forceRebuild = false)
	{
		return Observable.Defer(() =>
		{
			AlignScoreToSongAndTransposeChords(data, forceRebuild);
			return Observable.Return(new TranscriptionResult(data.MusicScoreTab, data.EditorScoreData, Status.Ready, 0, true));
		});
	}

	/// <summary>
	/// A null tab produces an error observable at once instead of a thrown exception. Otherwise
	/// only the rehearsal marks are recomputed, on subscription, and the result carries no editor
	/// data.
	/// </summary>
	public static UniRx.IObservable<TranscriptionResult> CreateChordsNotationFromMusicScoreTab([CanBeNull]MusicScoreTab tab)
	{
		if (tab == null)
		{
			return Observable.Throw<TranscriptionResult>(new NullReferenceException("No Data"));
		}
			
		return Observable.Defer(() =>
		{
			RecalculateMeasureNumbers(tab);
			return Observable.Return(new TranscriptionResult(tab, null, Status.Ready, 0, false));
		});
	}

	/// <summary>
	/// The measure grid is rebuilt from chord onsets before any events are inserted. Existing tab
	/// events are therefore discarded, and the result always reports alignment as completed.
	/// </summary>
	public static TranscriptionResult ConvertHarmony(
		TranscriptionData inputData,
		HarmonyConversion transcriptionMode)
	{
		TranscriptionResult alignedResult = EstimateMeasureAlignmentFromChords(inputData);

		var alignedData = new TranscriptionData(alignedResult.MusicScoreTab, alignedResult.EditorScoreData, inputData.AudioAnalysisData);
		return ConvertHarmony(transcriptionMode, alignedData, alignCompleted: true);
	}

	/// <summary>
	/// Replaces the tab's measures with a grid estimated from onset data and chord start times. It
	/// needs at least one chord and non-null onsets. EditorScoreData is not checked and must be
	/// non-null. The new grid gets one tempo at tick 0, and an alignment that maps measure i to its
	/// estimated start time in seconds with weight 1.
	/// </summary>
	static TranscriptionResult EstimateMeasureAlignmentFromChords(TranscriptionData data)
	{
		if (data == null || data.AudioAnalysisData == null)
		{
			throw new ArgumentException("No proper audio analysis data");
		}

		if (data.AudioAnalysisData.Chords == null || data.AudioAnalysisData.Chords.Count < 1)
		{
			throw new ArgumentException("Not enough chords to estimate alignment");
		}

		if (data.AudioAnalysisData.Onsets == null)
		{
			throw new ArgumentException("No onsets data available.");
		}

		var chordOnsets = data.AudioAnalysisData.Chords.Select(chord => chord.Position.Start).ToList();
		var alignedMeasures = ConversionsToExercise.EstimateMeasureAlignment(data.AudioAnalysisData.Onsets, chordOnsets);
		int measureCount = alignedMeasures.MeasureStartPositions.Count;

		MusicScoreTab tab = data.MusicScoreTab;
		// All events are removed and the editor data's measure alignment is cleared before the
		// measure list is replaced.
		tab.TabEvents.Clear();
		data.EditorScoreData.AttachMeasures(null);
		// Creates one measure per estimated start position, all with the single estimated time
		// signature.
		tab.TabMeasures = Enumerable.Range(0, measureCount)
			.Select(index => new TabMeasure(new MusicScore.TimeSignature(alignedMeasures.TimeSignature)))
			.ToList();
		// Start ticks must be recomputed for the new measure list before any tick lookup or score
		// conversion.
		tab.UpdateMeasureStartTicks();
		// Throws if the estimate returned no measure starts, since First() needs at least one
		// measure.
		tab.TabMeasures.First().RehearsalMark = "Full song";

		float tempoBpm = (float)alignedMeasures.AverageTempoBpm;
		tab.TempoChanges.Clear();
		tab.TempoChanges.Add(MusicScore.Tempo.CreateTempoChange(tempoBpm, 0));

		// Three parallel arrays of length measureCount: measure indices, start times in seconds,
		// and a weight of 1 for every measure.
		var alignment = new AlignmentMetaData(
			Enumerable.Range(0, measureCount).ToArray(),
			alignedMeasures.MeasureStartPositions.Select(position => TimeExtensions.ToSeconds(position)).ToArray(),
			Enumerable.Repeat(1f, measureCount).ToArray());

		// The alignment is attached to the object returned by RebuildEditorScore, and that object
		// is the one placed in the result.
		HeavyEditorScoreData editorScoreData = data.EditorScoreData.RebuildEditorScore(tab.ConvertToScore());
		editorScoreData.AttachMeasures(alignment);

		return new TranscriptionResult(tab, editorScoreData, Status.Ready, 0, true);
	}

	/// <summary>
	/// Validates the mode and the data, then checks the presence flag each mode needs before
	/// dispatching to an inserter. The failure message is built up front so every missing-data case
	/// reports the same text. Melody presence is checked inside its own branch. Bass and Melody
	/// keep the default hand-position adjustment.
	/// </summary>
	static TranscriptionResult ConvertHarmony(
		HarmonyConversion transcriptionMode,
		TranscriptionData inputData,
		bool alignCompleted)
	{
		if (transcriptionMode == HarmonyConversion.Undefined)
		{
			throw new ArgumentException("Unknown transcription mode " + transcriptionMode);
		}

		if (inputData == null || inputData.AudioAnalysisData == null || inputData.MusicScoreTab == null)
		{
			throw new ArgumentException("No data");
		}

		// Assigned in every branch; the final else throws, so it is always set before use.
		int inputHarmonyEvents;

		string harmonyType = string.Format("No {0} detected in backing track.",
			HarmonyConversionModeBehaviors.GetDescriptionOfMode(transcriptionMode));

		if (!inputData.AudioAnalysisData.IsChordDataPresent
			&& (transcriptionMode == HarmonyConversion.Chords || transcriptionMode == HarmonyConversion.ChordBasedMelody))
		{
			throw new ScoreNotationConverter.ConversionFailedException(harmonyType);
		}

		if (!inputData.AudioAnalysisData.IsBassDataPresent
			&& (transcriptionMode == HarmonyConversion.Bass || transcriptionMode == HarmonyConversion.TransposedBass))
		{
			throw new ScoreNotationConverter.ConversionFailedException(harmonyType);
		}

		if (transcriptionMode == HarmonyConversion.Chords)
		{
			inputHarmonyEvents = InsertChordsToTab(inputData);
		}
		else if (transcriptionMode == HarmonyConversion.ChordBasedMelody)
		{
			inputHarmonyEvents = InsertChordOnsetBasedScaleNotesForChords(inputData);
		}
		else if (transcriptionMode == HarmonyConversion.Melody)
		{
			if (!inputData.AudioAnalysisData.IsMelodyDataPresent)
			{
				throw new ScoreNotationConverter.ConversionFailedException(harmonyType);
			}

			inputHarmonyEvents = InsertEstimatedMonophonicNotesToTab(
				inputData.MusicScoreTab,
				inputData.AudioAnalysisData.MelodyData,
				inputData.EditorScoreData.TimeGrid);
		}
		else if (transcriptionMode == HarmonyConversion.Bass)
		{
			inputHarmonyEvents = InsertEstimatedMonophonicNotesToTab(
				inputData.MusicScoreTab,
				inputData.AudioAnalysisData.BassData,
				inputData.EditorScoreData.TimeGrid);
		}
		else if (transcriptionMode == HarmonyConversion.TransposedBass)
		{
			// On guitar, bass pitches are folded into 64..78 and hand positions are left as
			// inserted. On other instruments they are raised one octave and section positions are
			// re-estimated. Example: MIDI 40 becomes 64 on guitar and 52 otherwise.
			System.Func<int, int> modifier = SongStateService.LegacyCurrentInstrument == Instrument.Guitar ? (System.Func<int, int>)TransposeToHigherOctaveBringIntoValidMidiRange : ToOctaveHigher;
			var adjustHandPositions = SongStateService.LegacyCurrentInstrument != Instrument.Guitar;

			inputHarmonyEvents = InsertEstimatedMonophonicNotesToTab(
				inputData.MusicScoreTab,
				inputData.AudioAnalysisData.BassData,
				inputData.EditorScoreData.TimeGrid,
				modifier,
				adjustHandPositions);
		}
		else
		{
			throw new ArgumentException("Unknown transcription mode " + transcriptionMode);
		}
			
		// Events with equal timing are merged before conversion, so the Score and the rebuilt
		// editor data see the merged events.
		inputData.MusicScoreTab.JoinTabEventsWithEqualTiming();
		MusicScore.Score score = inputData.MusicScoreTab.ConvertToScore();
		HeavyEditorScoreData editorScoreData = inputData.EditorScoreData.RebuildEditorScore(score);
		var data = new TranscriptionData(inputData.MusicScoreTab, editorScoreData, inputData.AudioAnalysisData);
		return new TranscriptionResult(data, Status.Ready, inputHarmonyEvents, alignCompleted, transcriptionMode);
	}

	/// <summary>
	/// Realigns the existing score to the audio without inserting new events. With forceRebuild,
	/// the song is first rebuilt from its original and its measures are fitted to the analysis
	/// length. Each pass then aligns measures from the time grid, refines them against the audio,
	/// and rebuilds from the original song. The returned value is the score position of audio time
	/// zero.
	/// </summary>
	static float AlignScoreToSongAndTransposeChords(
		[NotNull]TranscriptionData data,
		bool forceRebuild = false)
	{
		if (forceRebuild)
		{
			// Make sure that possible melody/bass data is completely removed
			// from the current song and that the song is realigned correctly
			RebuildSongFromOriginalSong(data.MusicScoreTab, data.EditorScoreData, joinEqualTabEvents: false);

			data.MusicScoreTab.RecalculateMeasureStartTicksForTabMeasureLength(
				data.AudioAnalysisData.AnalysisLength,
				data.EditorScoreData.TimeGrid);
		}

		ProcessCurrentSongSegment(
			data.MusicScoreTab,
			data.EditorScoreData,
			joinEqualTabEvents: false);

		FinishAlignment(data.AudioAnalysisData, data.EditorScoreData);

		RebuildSongFromOriginalSong(data.MusicScoreTab, data.EditorScoreData, joinEqualTabEvents: false);

		// Read after the rebuild, so it reflects the refined alignment.
		float startPosition = TimeGridAlignment.GetScorePositionForAudioTime(TimeSpan.Zero, data.EditorScoreData.TimeGrid);

		// Adjust song ending if needed
		if (forceRebuild)
		{
			// Second fit to the analysis length. If measures had to be copied, the whole
			// align-and-rebuild cycle is repeated so the new measures are aligned too; otherwise
			// measures past the analysis length are trimmed.
			int copiedMeasures = data.MusicScoreTab.RecalculateMeasureStartTicksForTabMeasureLength(
				data.AudioAnalysisData.AnalysisLength,
				data.EditorScoreData.TimeGrid);

			if (copiedMeasures > 0)
			{
				ProcessCurrentSongSegment(
					data.MusicScoreTab,
					data.EditorScoreData,
					joinEqualTabEvents: false);

				FinishAlignment(data.AudioAnalysisData, data.EditorScoreData);

				RebuildSongFromOriginalSong(data.MusicScoreTab, data.EditorScoreData, joinEqualTabEvents: false);
			}
			else
			{
				data.MusicScoreTab.CleanupMeasuresPastAudioAnalysisLength(
					data.AudioAnalysisData.AnalysisLength,
					data.EditorScoreData.TimeGrid);
			}
		}

		// Tempo changes are sorted by onset tick and measure start ticks refreshed last, after all
		// the rebuilding.
		MusicScore.Utilities.SortByOnsetTick(data.MusicScoreTab.TempoChanges);
		data.MusicScoreTab.UpdateMeasureStartTicks();

		return startPosition;
	}

	/// <summary>
	/// Converts the tab to a Score, rebuilds the editor data from it and attaches an alignment
	/// derived from the time grid. The reassignment of editorScoreData changes only this method's
	/// local reference; the measures are attached to the object RebuildEditorScore returns.
	/// </summary>
	static void ProcessCurrentSongSegment([NotNull] MusicScoreTab tab,
		[NotNull]HeavyEditorScoreData editorScoreData,
		bool joinEqualTabEvents = false)
	{
		if (joinEqualTabEvents)
		{
			tab.JoinTabEventsWithEqualTiming();
		}

		var score = tab.ConvertToScore();

		// Data update + attaching measure data
		editorScoreData = editorScoreData.RebuildEditorScore(score);
		var alignedMeasures = TimeGridAlignment.CreateAlignmentMetaData(editorScoreData.Score, editorScoreData.TimeGrid);
		editorScoreData.AttachMeasures(alignedMeasures);
	}

	/// <summary>
	/// Clears the original song's segmentation before reprocessing the tab against it.
	/// </summary>
	static void RebuildSongFromOriginalSong([NotNull] MusicScoreTab tab, [NotNull]HeavyEditorScoreData editorScoreData, bool joinEqualTabEvents = false)
	{
		editorScoreData.OriginalSong.CleanupSegmentation();

		ProcessCurrentSongSegment(tab, editorScoreData, joinEqualTabEvents);
	}

	/// <summary>
	/// Refines the measure alignment against the audio, using onsets and chroma frames together
	/// with the score's tempo data. Null analysis data leaves the current alignment untouched. When
	/// analysis data is present, editorScoreData is dereferenced and must be non-null.
	/// </summary>
	static void FinishAlignment([CanBeNull] AudioAnalysisData audioAnalysisData, [CanBeNull] HeavyEditorScoreData editorScoreData)
	{
		if (audioAnalysisData == null)
		{
			return;
		}

		// 1) Score data
		var scoreMetaData = new ScoreWithAudioAligner.ScoreMetaData(editorScoreData.Score, 2);

		// 2) Audio data
		var audioMetaData = new ScoreWithAudioAligner.AudioMetaData(
			audioAnalysisData.Onsets,
			(int)audioAnalysisData.ChromaData.Parameters.sampleRate,
			audioAnalysisData.AnalysisLength,
			audioAnalysisData.ChromaData.ChromaFrames,
			audioAnalysisData.ChromaData.Parameters.frameHop,
			scoreMetaData.tempoData,
			null);

		// Filled by Align but not read afterwards.
		int correctStartCount;
		int correctStopCount;
		var alignedMeasures = ScoreWithAudioAligner.Align(
			scoreMetaData,
			audioMetaData,
			SortOrderOfAlignedSegments.ByScorePosition,
			true,
			out correctStartCount,
			out correctStopCount,
			0,
			0,
			null);
		// The audio-based result replaces whatever alignment was attached before.
		editorScoreData.AttachMeasures(alignedMeasures);
	}

	/// <summary>
	/// Groups events into sections separated by rests of at least an eighth note and picks one fret
	/// position per section. Each event is then moved to that position. Example: with
	/// TicksPerQuarter 480, a rest of 240 ticks or more starts a new section.
	/// </summary>
	static void EstimateLowerTabRowDensity([NotNull] MusicScoreTab tab)
	{
        int EXTRA_DURATION_FOR_NEW_NOTE = tab.TicksPerQuarter / 2; // 8th tick length rest
        var sectionList = SectionListFromTabEvents(tab, EXTRA_DURATION_FOR_NEW_NOTE, SectionBreakMode.RestBetweenNotes);
        var listOfEstimatedSectionPositions = EstimatedSectionPositions(sectionList, tab);

        for (int i = 0; i < sectionList.Count; i++)
        {
			var section = sectionList[i];
            var estimatedPosition = listOfEstimatedSectionPositions[i];
            for (int eventIndex = 0; eventIndex < section.Count; eventIndex++)
            {
                var currentEvent = section[eventIndex];
                tab.MoveStringAndFretToPosition(currentEvent, estimatedPosition);
            }
        }

        // Logging only; it reports the section count and each section's chosen position.
        YLog.UnityLogger(YLog.Level.Debug, "sectionCount: " + sectionList.Count);

        for (int i = 0; i < sectionList.Count; i++)
        {
            YLog.UnityLogger(YLog.Level.Debug, "section[" + i + "] eventCount: " + sectionList[i].Count + " positionOfSection: " + listOfEstimatedSectionPositions[i]);
        }
	}

	/// <summary>
	/// Chooses a fret position for each section, carrying the current position forward from one
	/// section to the next. The position is kept if the section fits there. If only the top is out
	/// of reach, candidates 0, 5, 8, 12 are scanned upward, ending at 12 if none fits. If only the
	/// bottom is too low, they are scanned downward, ending at 0. If both bounds fail, it falls
	/// back to 0.
	/// </summary>
	static List<int> EstimatedSectionPositions(List<List<TabEvent>> sectionList, MusicScoreTab tab)
	{
		var retList = new List<int>();
		var currentPosition = 0;
		var positionRange = new int[] {0, 5, 8, 12};

		const int UPWARD_REACH = 4;
		const int PITCH_MARGIN = 1;

		foreach (var section in sectionList)
		{
			// Both flags are computed against the position carried in from the previous section,
			// before any scanning. When both are true, SectionFitsInPosition is also true, so the
			// final else is reached only when both are false.
			var fitsUpwards = SectionFitsRangeUpwards(section, currentPosition, tab, UPWARD_REACH, PITCH_MARGIN);
			var fitsDownwards = SectionFitsRangeDownwards(section, currentPosition, tab, PITCH_MARGIN);

			if(SectionFitsInPosition(section, currentPosition, tab, UPWARD_REACH, PITCH_MARGIN))
			{
				YLog.UnityLogger(YLog.Level.Debug, "Position fit found with current position " + currentPosition);
			}
			else if (!fitsUpwards && fitsDownwards)
			{
				for (int idx = 0; idx < positionRange.Length; idx ++)
				{
					currentPosition = positionRange[idx];
					if(SectionFitsInPosition(section, currentPosition, tab, UPWARD_REACH, PITCH_MARGIN))
					{
						YLog.UnityLogger(YLog.Level.Debug, "Position fit found by traversing up to position " + currentPosition);
						break;
					}
					if(idx == positionRange.Length - 1)
					{
						YLog.UnityLogger(YLog.Level.Debug, "Position fit found by traversing up to highest possible position " + currentPosition);
						break;
					}
				}
			}
			else if(!fitsDownwards && fitsUpwards)
			{
				for (int idx = positionRange.Length - 1; idx >=0; idx --)
				{
					currentPosition = positionRange[idx];
					if(SectionFitsInPosition(section, currentPosition, tab, UPWARD_REACH, PITCH_MARGIN))
					{
						YLog.UnityLogger(YLog.Level.Debug, "Position fit found by traversing down to position " + currentPosition);
						break;
					}
				}
			}
			else
			{
				YLog.UnityLogger(YLog.Level.Debug, "Exceeds range on both directions: falling back to open position");
				currentPosition = 0;
			}

			retList.Add(currentPosition);
		}

		return retList;
	}

	/// <summary>
	/// A section fits when its highest and lowest notes both lie inside the window at this
	/// position.
	/// </summary>
	static bool SectionFitsInPosition(List<TabEvent> section, int position, MusicScoreTab tab, int upwardReach, int pitchMargin = 0)
	{
		return SectionFitsRangeUpwards(section, position, tab, upwardReach, pitchMargin) &&
			SectionFitsRangeDownwards(section, position, tab, pitchMargin);
	}

	static bool SectionFitsRangeUpwards([NotNull]List<TabEvent> section, int position, MusicScoreTab tab, int upwardReach, int pitchMargin = 0)
	{
		// Uses only the first note of each event. Sections built by SectionListFromTabEvents are
		// never empty, so Max does not throw on them.
		int highestMidiPitchInSection = section.Max((arg) => arg.Frets.Notes.First().StringAndFret.ToMidi(tab.Tuning));
		int highestCurrentPositionMidiPitch = tab.Tuning.MaxOpenString + position + upwardReach;

		YLog.UnityLogger(YLog.Level.Debug, "highestMidiPitchInSection " + highestMidiPitchInSection + " highestCurrentPositionMidiPitch " + highestCurrentPositionMidiPitch);

		// Example: if MaxOpenString were 64, at position 5 with reach 4 and margin 1, the highest
		// note may be at most 72.
		bool fitsRange = highestMidiPitchInSection + pitchMargin <= highestCurrentPositionMidiPitch;

		return fitsRange;
	}

	static bool SectionFitsRangeDownwards([NotNull]List<TabEvent> section, int position, MusicScoreTab tab, int pitchMargin = 0)
	{
        int lowestMidiPitchInSection = section.Min((arg) => arg.Frets.Notes.First().StringAndFret.ToMidi(tab.Tuning));
        int lowestCurrentPositionMidiPitch = tab.Tuning.MinOpenString + position;

        YLog.UnityLogger(YLog.Level.Debug, "lowestMidiPitchInSection " + lowestMidiPitchInSection + " lowestCurrentPositionMidiPitch " + lowestCurrentPositionMidiPitch);

        // Example: at position 5 with margin 1, the lowest note must be at least MinOpenString +
        // 6.
        return lowestMidiPitchInSection - pitchMargin >= lowestCurrentPositionMidiPitch;
	}

	/// <summary>
	/// Walks the events in TabEvents order and starts a new section whenever the break test fires.
	/// Every section gets at least one event, and an empty tab yields an empty list.
	/// </summary>
	static List<List<TabEvent>> SectionListFromTabEvents([NotNull] MusicScoreTab tab, int extraDurationForNewNote, SectionBreakMode mode)
	{
        var sectionList = new List<List<TabEvent>>();
        var currentSection = new List<TabEvent>(); // added to section list at first iteration
        TabEvent lastCheckedEvent = null;

        foreach (var currentEvent in tab.TabEvents)
        {
            if (lastCheckedEvent == null)
            {
            	// first iteration
            	sectionList.Add(currentSection);
            }
            else if (IsTabEventSectionBreaker(extraDurationForNewNote, currentEvent, lastCheckedEvent, mode))
            {
                currentSection = new List<TabEvent>();
                sectionList.Add(currentSection);
            }

            currentSection.Add(currentEvent);
            lastCheckedEvent = currentEvent;
        }

		return sectionList;
	}

	/// <summary>
	/// Example with extraDurationForNewNote 240 in rest mode: the previous event ends at 960 and
	/// the next starts at 1200, giving a gap of 240, so a new section starts. Overlapping events
	/// give a negative gap and never break.
	/// </summary>
	static bool IsTabEventSectionBreaker(int extraDurationForNewNote, TabEvent currentEvent, TabEvent lastEvent, SectionBreakMode mode)
	{
		switch(mode)
		{
		    case SectionBreakMode.NoteOnsetDifference:
			return currentEvent.OnsetTick - lastEvent.OnsetTick >= extraDurationForNewNote;
		    case SectionBreakMode.RestBetweenNotes:
		    default:
			return currentEvent.OnsetTick - lastEvent.EndTick >= extraDurationForNewNote;
		}
	}

	/// <summary>
	/// Adds one chord or bass-root event per analysed chord. The last chord is never split at
	/// measure boundaries. The return value is the number of input chords, including any that
	/// AddChordToTab skipped.
	/// </summary>
	private static int InsertChordsToTab(TranscriptionData data)
	{
		Instrument instrument = HarmonyConversionModeBehaviors.CurrentInstrumentByMidiMode(data.MusicScoreTab.MidiInstrument);
		foreach (var chord in data.AudioAnalysisData.Chords)
		{
			bool isLastChord = chord == data.AudioAnalysisData.Chords.Last();
			var root = chord.Harmony.GetSingleRoot();
			var kind = chord.Harmony.GetSingleKindValue();

			AddChordToTab(
				data.MusicScoreTab,
				data.EditorScoreData.TimeGrid,
				instrument,
				chord.Position.Start,
				chord.Position.End,
				root,
				kind,
				!isLastChord);
		}

		RecalculateMeasureNumbers(data.MusicScoreTab);

		return data.AudioAnalysisData.Chords.Count;
	}

	/// <summary>
	/// Reduces the triad to the single scale note whose pitch class has the highest average chroma
	/// over the chord's time range. Without chroma data, all notes are returned unchanged. Example:
	/// for C, E, G where E is strongest, the result is [E].
	/// </summary>
	private static List<Pitch> LimitPitchesToValidScaleNote([NotNull] List<Pitch> scaleNotes, ChromaData chromaData, TimeRange boundaries)
	{
		if (chromaData == null)
		{
			return scaleNotes;
		}

		var averageChromaForPeriod = Chroma.AverageChromaForPeriod(chromaData.ChromaFrames, chromaData.Parameters,
			boundaries.Start, boundaries.Duration);

		var chromaValues = scaleNotes.Select(el => averageChromaForPeriod[el.GetPitchClass()]).ToList();
		var maxValueIndex = chromaValues.MaxElementIndex();
		var mainPitchClass = scaleNotes[maxValueIndex];
		return new List<Pitch> { mainPitchClass };
	}

	/// <summary>
	/// Builds one single-note event per chord. Chord times are converted to tatum ticks, and chords
	/// outside the tab or with non-positive length are skipped. The triad is narrowed by chroma,
	/// and fretboard candidates are kept only when StringIndex is below 3. SelectFrets then picks
	/// one fret per chord using PitchToFrets.GetDistance. The return value is the input chord
	/// count, skipped chords included.
	/// </summary>
	static int InsertChordOnsetBasedScaleNotesForChords(TranscriptionData data)
	{
		var tab = data.MusicScoreTab;
		var timeConverter = TimeToScoreTickConverter(tab, data.EditorScoreData.TimeGrid);
		var boundariesList = new List<IntRange>();
		var guitarPositionMicePitches = new List<List<StringAndFret>>();

		foreach (var chord in data.AudioAnalysisData.Chords)
		{
			var startTick = timeConverter(chord.Position.Start);
			var endTick = timeConverter(chord.Position.End);

			if (startTick == null || endTick == null || (endTick.Value - startTick.Value) <= 0)
			{
				YLog.UnityLogger(YLog.Level.Debug, "Not creating a note with ticks outside tab, or negative duration, original estimate position " + chord.Position);
				continue;
			}

			var root = chord.Harmony.GetSingleRoot().ToPitch();
			var kind = chord.Harmony.GetSingleKindValue();
			var scaleNotes = GetChordScalePitches(root, kind);

			scaleNotes = LimitPitchesToValidScaleNote(scaleNotes, data.AudioAnalysisData.ChromaData, chord.Position);

			var stringAndFretsReverseOrdered = scaleNotes.SelectMany((Pitch arg) => PitchToFrets.GetPossiblePositionsOnFretboard(
				arg.GetPitchClass(), tab.Tuning, 4))
				.Where(position => position.StringIndex < 3) // We don't want super low positions, as they are not typically played for modern pop&rock music.
				.ToList();

			// Candidate lists and boundaries are appended together, so both lists keep one entry
			// per chord that was not skipped.
			guitarPositionMicePitches.Add(stringAndFretsReverseOrdered);
			boundariesList.Add(new IntRange(startTick.Value, endTick.Value));
		}

		// Finally convert the list by taking into account how each change affects the whole sequence
		var properGuitarFrets = PitchToFrets.SelectFrets(guitarPositionMicePitches, PitchToFrets.GetDistance);
		// Pairs each tick range with the fret chosen for it to build the events.
		var generatedChordNotes = boundariesList.ZipWith(properGuitarFrets, (Func<IntRange, StringAndFret, TabEvent>)CreateSingleNoteTabEvent);

        foreach (var note in generatedChordNotes)
        {
            // InsertAndOverride is used, so the new note takes precedence over events already at
            // that time.
            tab.InsertAndOverride(note);

            // A small hack to split measures that happen to overflow tatum boundaries
            var measureIndexForNote = tab.FindMeasureIndexForTick(note.OnsetTick);
            var measure = tab.TabMeasures[measureIndexForNote];
            var measureDurationInTicks = measure.GetMeasureDurationInTicks(tab.TicksPerQuarter);

            // Notes longer than their starting measure are split at measure boundaries on an
            // eighth-note tatum.
            if (note.Duration > measureDurationInTicks)
            {
                tab.SplitTabEventByMeasures(note, tab.TicksPerQuarter / 2);
            }
        }

        RecalculateMeasureNumbers(tab);

        return data.AudioAnalysisData.Chords.Count;
	}

	/// <summary>
	/// Returns the root, the third and the fifth. Only minor gets a 3-semitone third; every other
	/// kind gets 4. Example: root 60 minor gives 60, 63, 67.
	/// </summary>
	static List<Pitch> GetChordScalePitches(Pitch root, KindValue kind)
	{
		int rootMidiPitch = root.GetRoundedMidiPitch();
		var scalePitches = new List<Pitch>();
		Action<int> addInterval = interval => scalePitches.Add(MusicScore.Utilities.GetPitchForMidiNote(rootMidiPitch + interval, true));

		addInterval(0);
		addInterval(kind == KindValue.minor ? 3 : 4);
		addInterval(7);

		return scalePitches;
	}

	/// <summary>
	/// Builds a converter from audio time to score ticks. The time grid gives ticks, which are
	/// rounded to the nearest tatum and then set to null when outside [0, end of last measure).
	/// Example: with 480 ticks per quarter and 2 tatums, the tatum is 240, so 1130 ticks becomes
	/// 1200. The tab needs at least one measure.
	/// </summary>
	static Func<TimeSpan, int?> TimeToScoreTickConverter(MusicScoreTab tab, MusicScoreTimeGrid timeGrid, int tatumsPerQuarter = 2)
	{
		int ticksPerQuarter = tab.TicksPerQuarter;
		int tatumInTicks = ticksPerQuarter / tatumsPerQuarter;
		int tabEndTick = tab.TabMeasures.Last().GetMeasureEndTick(ticksPerQuarter);

		Func<TimeSpan, int> toScoreTicks = time => timeGrid.GetScoreTicksForAudioTime(time, ticksPerQuarter);
		Func<int, int> roundToTatum = ticks => RoundToTatumTicks(ticks, tatumInTicks);
		Func<int, int?> limitToTab = ticks => ticks >= 0 && ticks < tabEndTick ? ticks : (int?)null;

		return Functional.Then(Functional.Then(toScoreTicks, roundToTatum), limitToTab);
	}

	static int ToOctaveHigher(int midiPitch)
	{
		return midiPitch + 12;
	}

	static int TransposeToHigherOctaveBringIntoValidMidiRange(int midiPitch)
	{
		return BringIntoMidiRange(midiPitch, TRANSPOSED_BASS_MIN_PITCH, TRANSPOSED_BASS_MAX_PITCH);
	}

	/// <summary>
	/// Raises by octaves while below the range, then lowers while above it. With 64..78, MIDI 35
	/// steps to 47, then 59, then 71.
	/// </summary>
	static int BringIntoMidiRange(int midiPitch, int minPitch, int maxPitch)
	{
		while (midiPitch < minPitch)
		{
			midiPitch += 12;
		}

		while (midiPitch > maxPitch)
		{
			midiPitch -= 12;
		}

		return midiPitch;
	}

	/// <summary>
	/// Inserts one note per estimated note, after the optional pitch modifier. Notes whose start or
	/// end falls outside the tab, or whose quantized duration is not positive, are skipped. Notes
	/// are placed on the lowest possible fret. Only events actually created are counted. Section
	/// hand positions may then be re-estimated, and rehearsal marks are recomputed afterwards.
	/// </summary>
	static int InsertEstimatedMonophonicNotesToTab(
		[NotNull] MusicScoreTab tab,
		[NotNull] Analysis.EstimatedNotes estimatedData,
		MusicScoreTimeGrid timeGrid,
		[CanBeNull] Func<int, int> pitchModifier = null,
		bool adjustHandPositions = true
	)
	{
			int createdNoteCount = 0;

			// A non-negative key makes GetPitchForMidiNote use the predefined key when spelling
			// pitches.
			bool shouldUsePredefinedKey = estimatedData.Key >= 0;
			var timeConverter = TimeToScoreTickConverter(tab, timeGrid);
			foreach (var note in estimatedData.Notes)
			{
				int modifiedMidiPitch = pitchModifier != null ? pitchModifier(note.MidiPitch) : note.MidiPitch;
				var pitch = MusicScore.Utilities.GetPitchForMidiNote(modifiedMidiPitch, shouldUsePredefinedKey);

				int? startTick = timeConverter(note.Position.Start);
				int? endTick = timeConverter(note.Position.End);

				if (startTick == null || endTick == null)
				{
					YLog.UnityLogger(YLog.Level.Debug, "Not creating a note with ticks outside tab.");
					continue;
				}

				int duration = endTick.Value - startTick.Value;
				if (duration <= 0)
				{
					YLog.UnityLogger(YLog.Level.Debug, "Not creating a note with no quantized duration, original " + note.Position.Duration);
					continue;
				}

				var tabEvent = AddNote(tab, startTick.Value, duration, pitch, MusicScoreTab.LowestNoteMatchingParameter.LOWEST_POSSIBLE_FRET);

				if (tabEvent != null)
				{
					createdNoteCount++;
				}
			}

			if (adjustHandPositions)
			{
				EstimateLowerTabRowDensity(tab);
			}

			RecalculateMeasureNumbers(tab);
			return createdNoteCount;
	}

	/// <summary>
	/// Places one chord event, or, for a bass instrument, its root as a single note. The start is
	/// rounded to a tatum and must fall inside the tab, while the end is rounded but not clamped.
	/// The split threshold comes from the measure that contains the start tick.
	/// </summary>
	static void AddChordToTab(MusicScoreTab tab, MusicScoreTimeGrid timeGrid, Instrument chordType, TimeSpan onset, TimeSpan offset, Root root, KindValue kind, bool adjustPositions = true)
	{
		var divisions = tab.TicksPerQuarter;
		var tatumInTicks = divisions / 2;

		var startTickForChord = timeGrid.GetScoreTicksForAudioTime(onset, divisions);

		var numTabMeasures = tab.TabMeasures.Count;

		// Round both start and end ticks
		startTickForChord = RoundToTatumTicks(startTickForChord, tatumInTicks);
		if (startTickForChord < 0 || startTickForChord >= tab.TabMeasures[numTabMeasures - 1].GetMeasureEndTick(divisions))
		{
			return;
		}

		// Determine the duration and tabMeasureIndex based on the rounded start tick.
		// The end tick does not affect the placement of the chord in the score.
		var endTickForChord = RoundToTatumTicks(timeGrid.GetScoreTicksForAudioTime(offset, divisions), tatumInTicks);
		var chordDurationInTicks = endTickForChord - startTickForChord;
		if (chordDurationInTicks <= 0)
		{
			YLog.UnityLogger(YLog.Level.Debug, "Not creating a chord with no duration");
			return;
		}

		var tabMeasureIndexForChord = tab.FindMeasureIndexForTick(startTickForChord);
		var tabMeasureForChord = tab.TabMeasures[tabMeasureIndexForChord];
		var tabMeasureDurationInTicks = tabMeasureForChord.GetMeasureDurationInTicks(divisions);

		var tabEvent = chordType == Instrument.Bass
			? AddNote(tab, startTickForChord, chordDurationInTicks, root.ToPitch())
			: AddChord(tab, startTickForChord, chordDurationInTicks, root, kind);

		if (tabEvent == null)
		{
			YLog.UnityLogger(YLog.Level.Debug, "Did not create a tab event for " + root + " with chord kind " + kind);
		}

		// A small hack to split measures that happen to overflow tatum boundaries happens here.

		if (tabEvent != null && adjustPositions && tabEvent.Duration > tabMeasureDurationInTicks)
		{
			tab.SplitTabEventByMeasures(tabEvent, tatumInTicks);
		}
	}

    /// <summary>
    /// Rounds to the nearest tatum multiple, mapping zero and negatives to 0. Mathf.Round sends
    /// halves to even. With a 240-tick tatum, 360 (1.5) becomes 480, and 600 (2.5) also becomes
    /// 480.
    /// </summary>
    static int RoundToTatumTicks(int scoreTicks, int tatumInTicks)
    {
        if (scoreTicks <= 0)
        {
            return 0;
        }

        return (int)Mathf.Round(scoreTicks / (float)tatumInTicks) * tatumInTicks;
    }

	/// <summary>
	/// By default the tab places the note on the lowest possible string; callers can request the
	/// lowest possible fret instead.
	/// </summary>
	static TabEvent AddNote(MusicScoreTab tab, int atTick, int duration, Pitch pitch,
		MusicScoreTab.LowestNoteMatchingParameter mode = MusicScoreTab.LowestNoteMatchingParameter.LOWEST_POSSIBLE_STRING)
	{
		return tab.AddLowestPossibleNote(atTick, duration, pitch, mode);
	}

	static TabEvent AddChord(MusicScoreTab tab, int atTick, int duration, Root root, KindValue kind)
	{
		// The harmony is built without a bass note.
		var harmony = new MusicScore.Harmony(kind, root, (Bass)null);
		return tab.AddCowboyChordEvent(atTick, duration, harmony);
	}

	/// <summary>
	/// Labels each start measure of every repeating part found in the converted score. If no parts
	/// are found, only measure 0 is labelled and deduplication is skipped. Existing marks are not
	/// cleared first, so they take part in deduplication and renumbering.
	/// </summary>
	static void RecalculateMeasureNumbers([CanBeNull] MusicScoreTab tab)
	{
		var tabSegments = ScoreStructureAnalyzer.FindRepeatingParts(tab.ConvertToScore());

		if (tabSegments == null)
		{
			AddRehearsalMarkAndSetIt(tab, "Part 1", 0);
			return;
		}

		int structuralPartNumber = 1;
		// Sorting by earliest start measure numbers the parts in order of first appearance. A part
		// with no start measures would make Min() throw.
		tabSegments.Sort(SortByRepetitionStartMinimumTickNumber);
		for (int i = 0; i < tabSegments.Count; i++)
		{
			var part = tabSegments[i];
			var label = "Part" + structuralPartNumber;
			foreach (var index in part.RepetitionStartMeasures)
			{
				// A later part labelled at the same measure overwrites the earlier label.
				AddRehearsalMarkAndSetIt(tab, label, index);
			}

			structuralPartNumber++;
		}

		RemoveDuplicateRehearsalMarks(tab);
	}

	static void AddRehearsalMarkAndSetIt([NotNull] MusicScoreTab tab, string message, int measureNumber)
	{
		tab.TabMeasures[measureNumber].RehearsalMark = message;
	}

	/// <summary>
	/// A mark is kept only if it differs from the last mark kept, so a label that returns after a
	/// different one survives: A, A, B, A becomes A, none, B, A. While more than
	/// MAX_REHEARSAL_MARKS remain, every second marked measure is cleared, so 13 marks become 7.
	/// Finally the survivors are renumbered.
	/// </summary>
	static void RemoveDuplicateRehearsalMarks([NotNull] MusicScoreTab tab)
	{
		string lastNonNullRehearsalMark = null;

		for (int i = 0; i < tab.TabMeasures.Count; i++)
		{
			if (!string.IsNullOrEmpty(tab.TabMeasures[i].RehearsalMark))
			{
				if (lastNonNullRehearsalMark == null || lastNonNullRehearsalMark != tab.TabMeasures[i].RehearsalMark)
				{
					lastNonNullRehearsalMark = tab.TabMeasures[i].RehearsalMark;
					continue;
				}
			}

			tab.TabMeasures[i].RehearsalMark = null;
		}

		int nonNullRehearsalMarks = tab.TabMeasures.Count(HasRehearsalMark);

		while (nonNullRehearsalMarks > MAX_REHEARSAL_MARKS)
		{
			bool shouldRemoveMark = true;
			var filteredMeasures = tab.TabMeasures.Where(HasRehearsalMark).ToList();

			for (int i = 0; i < filteredMeasures.Count; i ++)
			{
				if(!shouldRemoveMark)
				{
					filteredMeasures[i].RehearsalMark = null;
				}

				shouldRemoveMark = !shouldRemoveMark;
			}

			nonNullRehearsalMarks = filteredMeasures.Count(HasRehearsalMark);
		}

		IndexRehearsalMarksByNumber(tab);
	}

	/// <summary>
	/// Replaces every remaining mark with "Part n" in measure order, so the same original label at
	/// two places gets two different numbers.
	/// </summary>
	private static void IndexRehearsalMarksByNumber([NotNull] MusicScoreTab tab)
	{
		int index = 1;
		for (int i = 0; i < tab.TabMeasures.Count; i++)
		{
			if (!string.IsNullOrEmpty(tab.TabMeasures[i].RehearsalMark) && tab.TabMeasures[i].RehearsalMark != null)
			{
				tab.TabMeasures[i].RehearsalMark = "Part " + index;
				index++;
			}
		}
	}

	/// <summary>
	/// Builds an event with no harmony and exactly one note, spanning the range's start to its end.
	/// </summary>
	static TabEvent CreateSingleNoteTabEvent(IntRange boundaries, StringAndFret position)
	{
		var frets = new TabFrets((MusicScore.Harmony)null);
		frets.AddNote(position);
		return new TabEvent(boundaries.Start, boundaries.End - boundaries.Start, frets);
	}

	/// <summary>
	/// Orders parts by the smallest measure index at which they start.
	/// </summary>
	static int SortByRepetitionStartMinimumTickNumber(StructuralPart first, StructuralPart second)
	{
		return first.RepetitionStartMeasures.Min().CompareTo(second.RepetitionStartMeasures.Min());
	}

	/// <summary>
	/// A null or empty string counts as no mark.
	/// </summary>
	static bool HasRehearsalMark(TabMeasure measure)
	{
		return !string.IsNullOrEmpty(measure.RehearsalMark);
	}
}

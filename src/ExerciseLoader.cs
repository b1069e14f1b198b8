/*
 * Builds ExerciseData for one part of a score. Callers configure an Args chain, then call
 * ScoreToExerciseEvents. It builds a time grid and time sections, and picks which sections to
 * load. It walks each chosen section measure by measure through a preprocessing pipeline,
 * optionally adds native fingering, and links every event to the one before it. It also records
 * one time range per loaded section, and those ranges decide which score regions are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using Evaluation;

// Factory class for loading a set of MusicScore Events as an Exercise.
public static partial class ExerciseLoader
{
	public class Args
	{
		internal readonly MusicScore.Score Score;
		internal readonly AlignmentMetaData AlignmentMetaData;
		internal readonly int PartIndex;
		internal readonly Instrument Instrument;
		internal readonly StrummingDisplayMode StrummingMode;
		internal int? StaffOverride;
		internal IGpLyrics GpLyrics;
		internal bool IncludeNativeFingeringPreprocessing;
		internal int CapoFret;
		internal bool OmitMutedDecorators;

		/// <summary>
		/// Indices into the time-section list, not into score parts; null means every section is
		/// loaded unless skill-test mode is on.
		/// </summary>
		private IList<int> _partsToLoad;
		/// <summary>
		/// When set, replaces both the section list and the section selection.
		/// </summary>
		private bool _skillTest;

		public Args(
			MusicScore.Score score,
			AlignmentMetaData alignmentMetaData,
			int partIndex,
			Instrument instrument,
			StrummingDisplayMode strummingMode)
		{
			Score              = score;
			AlignmentMetaData  = alignmentMetaData;
			PartIndex          = partIndex;
			Instrument         = instrument;
			StrummingMode      = strummingMode;
		}

		/// <summary>
		/// Stores the list reference as given and returns the same instance so calls can be
		/// chained.
		/// </summary>
		public Args SelectParts(IList<int> partsToLoad)
		{
			_partsToLoad = partsToLoad;
			return this;
		}

		public Args ForSkillTest(bool enabled = true)
		{
			_skillTest = enabled;
			return this;
		}

		public Args WithGpLyrics(IGpLyrics gpLyrics)
		{
			GpLyrics = gpLyrics;
			return this;
		}

		/// <summary>
		/// The instrument argument only gates the flag below; the transformation later uses the
		/// Instrument passed to the constructor. Capo and muted-decorator settings are stored even
		/// when the flag stays false.
		/// </summary>
		public Args ForNativeFingering(
			Instrument instrument, 
			int capoFret,
			bool omitMutedDecorators = false, 
			bool experimentalFingeringEnabled = false)
		{
			IncludeNativeFingeringPreprocessing = experimentalFingeringEnabled && 
				(
					instrument == Instrument.AcousticGuitar || 
					instrument == Instrument.AcousticBass || 
					instrument == Instrument.Guitar || 
					instrument == Instrument.ElectricBass
				);

			CapoFret = capoFret;
			OmitMutedDecorators = omitMutedDecorators;
			return this;
		}

		public Args OverrideStaff(int? value)
		{
			StaffOverride = value;
			return this;
		}

		internal List<MusicScoreTimeSection> GetTimeSections()
		{
			// In skill-test mode all sections merge into one spanning the first section's first
			// measure to the last section's last measure. For example, 0–3 and 4–9 become 0–9. An
			// empty section list makes the indexing throw.
			var fullTimeSections = Score.CreateTimeSections(AlignmentMetaData, PartIndex);
			if (_skillTest)
			{
				return new List<MusicScoreTimeSection>
				{
					new MusicScoreTimeSection("Skill test", fullTimeSections[0].FirstMeasureIndex,
						fullTimeSections[fullTimeSections.Count - 1].LastMeasureIndex)
				};
			}

			return fullTimeSections;
		}

		internal IEnumerable<int> GetPartIndicesToLoad(List<MusicScoreTimeSection> timeSections)
		{
			if (_skillTest)
			{
				// Only index 0 is valid here, because GetTimeSections returned the single merged
				// section.
				return 0.ToEnumerable();
			}
			if (_partsToLoad != null)
			{
				return _partsToLoad;
			}

			// With three sections and no selection, this yields 0, 1, 2.
			return Enumerable.Range(0, timeSections.Count);
		}
	}

	public static ExerciseData ScoreToExerciseEvents(Args args,
		bool useNonFrettedContext = false)
	{
		var annotations = new List<ExerciseAnnotation>();
		var partWithStringTuning = args.Score.GetStringTuning(args.PartIndex);
		sbyte[] stringTuning = partWithStringTuning?.GetOldFormat();
		var grid = args.Score.CreateTimeGrid(args.AlignmentMetaData, args.PartIndex, true);

		var timeSections = args.GetTimeSections();
		var partIndicesToLoad = args.GetPartIndicesToLoad(timeSections);


		// A missing string tuning selects the non-fretted path below, which uses a default tuning
		// and a NonFrettedContext.
		var segmentSoundFile = stringTuning != null;

		if (stringTuning == null)
		{
		       // NOTE 6 is arbitrary number for guitars and basses. 
		       // Should be well above works even with university music scores.
		       stringTuning = Enumerable.Repeat((sbyte) 36, 6).ToArray();
		}
		
		var part              = args.Score.Parts[args.PartIndex];
		var measures          = part.Measures;
		// Tickable times for every measure are computed on the grid before any measure's events
		// are read.
		part.CalculateMeasureTickableTimesInSeconds(0, measures.Count - 1, grid);

		// Reads the first measure's start clefs, so the part needs at least one measure.
		var startHands = MusicScore.Utilities.DetermineHandsForStavesBasedOnClefs(measures[0].StartClefs);

		var nonFrettedContext = !segmentSoundFile ? new StandardHarmonyMusicScoreExerciseEvent.NonFrettedContext(stringTuning, startHands) : null;
		var eventFixer           = CreateEventPreprocessing(segmentSoundFile, args.Instrument);
		// Measures are read only when the loader calls this function. The annotations list is
		// shared, so it fills as measures are loaded.
		Func<int, IEnumerable<ExerciseEventBase>> sourceEvents = (measureIndex) => 
			GetScoreEvent(measures, grid, eventFixer, args.StrummingMode, annotations, nonFrettedContext, args.StaffOverride, measureIndex);

		// Filled by ScoreEventToExerciseEvents, which must run before GetScoreRegions reads it
		// below.
		var playableRegionTimeRanges = new List<TimeRange>();
		// Exercise events
		var exerciseEvents = ScoreEventToExerciseEvents(args, sourceEvents, eventFixer, timeSections, grid,
			partIndicesToLoad, playableRegionTimeRanges);


		// GetPartIndicesToLoad is called again here; it gives the same selection as before because
		// the Args state has not changed.
		return new ExerciseData(
			args.Score,
			args.PartIndex,
			args.GetPartIndicesToLoad(timeSections),
			args.Instrument, 
			stringTuning,
			exerciseEvents,
			annotations,
			grid,
			timeSections,
			playableRegionTimeRanges,
			GetScoreRegions(part, playableRegionTimeRanges),
			args.StaffOverride,
			args.GpLyrics
			);
	}

	/// <summary>
	/// Keeps a region when its start time falls inside any loaded section's range.
	/// </summary>
	static List<MusicScore.ScoreRegion> GetScoreRegions(MusicScore.Part part, IEnumerable<TimeRange> playableRegionTimeRanges)
	{
		return
			part
			.ScoreRegions
			.Where(scoreRegion => playableRegionTimeRanges.Any(timeRange => Privaren.Utilities.Range.Contains(timeRange, scoreRegion.Time.Start)))
			.ToList();
	}

	static List<ExerciseEvent> ScoreEventToExerciseEvents(Args args, 
		Func<int, IEnumerable<ExerciseEventBase>> sourceEvents, 
		EventPreprocessing.NoteEventPreprocessor eventFixer,
		List<MusicScoreTimeSection> timeSections,
		ScoreTimeGrid grid,
		IEnumerable<int> sectionsToLoad,
		List<TimeRange> playableRegionTimeRanges)
	{
		// Load part-by-part
		var rawEvents = new List<ExerciseEventBase>();

		foreach (var partIndex in sectionsToLoad)
		{
			var section = timeSections[partIndex];
			// Measure bounds are inclusive.
			for (int measureIndex = section.FirstMeasureIndex; measureIndex <= section.LastMeasureIndex; measureIndex++)
			{
				rawEvents.AddRange(sourceEvents(measureIndex));
			}

			var startTime = grid.FromScorePosition(section.FirstMeasureIndex, 0, 0);
			// The end is the start of the measure after the section. For example, measures 4–7
			// span from measure 4's start to measure 8's start.
			var endTime   = grid.FromScorePosition(section.LastMeasureIndex + 1, 0, 0);
			playableRegionTimeRanges.Add(TimeRange.FromStartAndEnd(startTime, endTime));
		}

		// Flushing after every section appends whatever events the preprocessors still hold, so
		// those come last.
		rawEvents.AddRange(eventFixer.Flush());

		if (args.IncludeNativeFingeringPreprocessing)
		{
			var nativeFingeringTransformation = new NativeFingeringTransformation(args.Instrument, args.CapoFret, args.OmitMutedDecorators);
			// Operates on rawEvents before naming, so the named events reflect the fingering
			// result.
			nativeFingeringTransformation.Calculate(rawEvents);
			nativeFingeringTransformation.Dispose();
		}

		ExerciseEvent previousEvent = null;
		// Each WithName call receives the previous result, and the first receives null. ToList
		// runs the chain in list order, which the captured previousEvent depends on.
		var exerciseAnnotations = rawEvents.Select(scoreEvent => previousEvent = scoreEvent.WithName(previousEvent)).ToList();

		return exerciseAnnotations;
	}

	static EventPreprocessing.NoteEventPreprocessor CreateEventPreprocessing(bool soundAnnotationsCalculated, Instrument instrument)
	{
		// Stage order is fret-hand sharing fix, then chord validation.
		return new EventPreprocessing.PreprocessorPipeline( new EventPreprocessing.NoteEventPreprocessor[]
		{
 			new EventPreprocessing.FretHandSharingFix(instrument),
 			new EventPreprocessing.ValidateAndFixChords(),
		});
	}
}

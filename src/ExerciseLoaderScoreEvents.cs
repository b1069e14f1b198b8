using System.Collections.Generic;
using System.Linq;
using EventPreprocessing;
using MusicScore;

// The half of ExerciseLoader that reads one measure of a score into events.
public static partial class ExerciseLoader
{
	/// <summary>
	/// The events of one rolled-out measure: its notes (of the given staff only, when set) grouped by onset,
	/// each group one event, passed through the preprocessing (which may hold events back until Flush).
	/// Annotations of the events are collected into the list; events left without notes are dropped.
	/// A rolled-out measure with no score measure gives no events.
	/// </summary>
	static IEnumerable<ExerciseEventBase> GetScoreEvent(IList<Measure> measures, ScoreTimeGrid grid,
		NoteEventPreprocessor eventFixer, StrummingDisplayMode strummingMode, List<ExerciseAnnotation> annotations,
		StandardHarmonyMusicScoreExerciseEvent.NonFrettedContext nonFrettedContext, int? staff, int measureIndex)
	{
		var result = new List<ExerciseEventBase>();
		int scoreMeasureId = grid.GetScoreMeasureIdForRolloutMeasureId(measureIndex);
		if (scoreMeasureId < 0)
			return result;

		Measure measure = measures[scoreMeasureId];
		List<Note> notes = measure.Notes.ToList();
		if (staff != null)
			notes = MusicScore.Utilities.SelectBelongingToStaff(notes, staff.Value);

		var harmonies = new List<HarmonyEvent>();
		measure.GetElements(harmonies);
		var frettedContext = new StandardHarmonyMusicScoreExerciseEvent.FrettedContext(harmonies,
			StrummingDirectionLoader.GetDetectionModeFromMeasureNotes(notes), strummingMode);

		var events = MusicScore.Utilities.GroupWithSameOnsetTicks(notes).Select(group => nonFrettedContext != null
			? new StandardHarmonyMusicScoreExerciseEvent(group, nonFrettedContext)
			: new StandardHarmonyMusicScoreExerciseEvent(group, frettedContext));

		foreach (ExerciseEventBase scoreEvent in events.SelectMany(eventFixer.Process))
		{
			if (scoreEvent == null)
				continue;
			if (annotations != null && scoreEvent.Annotations != null)
				annotations.AddRange(scoreEvent.Annotations);
			var harmonyEvent = scoreEvent as StandardHarmonyMusicScoreExerciseEvent;
			if (harmonyEvent != null && harmonyEvent.Notes.Count == 0)
				continue;
			result.Add(scoreEvent);
		}

		return result;
	}
}

/*
 * Finds a single semitone shift that turns each string of a score tuning into the target tuning,
 * skipping negative score notes. A score of [40,45,50] and a target of [38,43,48] gives -2.
 * Differing shifts, or no nonnegative score notes, give null.
 */
using System;
using System.Collections.Generic;

public static class TuningChanger
{
	public static int? GetSingleTuningTransposeSemitones<T>(IList<T> aScoreTuning, IList<T> aTargetTuning) where T : IConvertible
	{
		var count = aScoreTuning.Count;
		int? transpose = null;
		for (var i = 0; i < count; i++)
		{
			var scoreNote = Convert.ToInt32(aScoreTuning[i]);
			var targetNote = Convert.ToInt32(aTargetTuning[i]);
			if (scoreNote < 0)
			{
				continue;
			}
			var difference = targetNote - scoreNote;
			if (!transpose.HasValue)
			{
				transpose = difference;
			}
			else if (difference != transpose.GetValueOrDefault() || !transpose.HasValue)
			{
				return null;
			}
		}
		return transpose;
	}
}

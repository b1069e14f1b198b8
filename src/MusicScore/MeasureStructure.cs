using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MusicScore;

namespace MusicScore
{
	/// <summary>
	/// Data structure to hold measure time signature info and ability to
	/// convert beats to ScorePosition i.e. bar, beat and bar tick structures.
	/// </summary>
	public class MeasureStructure
	{
		#region Constants

		/// <summary>
		/// Ticks per quarter used for the measure start ticks, which are converted here to beats.
		/// </summary>
		const int TicksPerQuarter = 256;
		
		#endregion

		/// <summary>
		/// The time signatures.
		/// </summary>
		public readonly System.Collections.ObjectModel.ReadOnlyCollection<ITimeSignature> TimeSignatures;
		/// <summary>
		/// The measure indices i.o. the first element in a measure. The last one is the ending barline.
		/// </summary>
		public readonly ReadonlyArray<int> MeasureIndices;
		/// <summary>
		/// Start ticks of all measures. This list is of equal length as TimeSignatures.
		/// It is hidden within the implementation, as we don't want to encourage using this as return value
		/// compared to the number of quarter notes in the split point lists.
		/// </summary>
		readonly ReadonlyArray<int> measureStarts;

		/// <summary>
		/// Bar indices outside the measured range are clamped to this last measure.
		/// </summary>
		readonly int indexOfLastMeasureStart;
		readonly int numberOfMeasures;

		public MeasureStructure(IEnumerable<int> measureIndices, IEnumerable<ITimeSignature> timeSignatures)
		{
			MeasureIndices = measureIndices.ToReadonlyArray();

			// Each non-null signature is copied so later changes to the caller's objects do not
			// alter this structure.
			var clonedTimeSignatures = timeSignatures.Select(t => t == null ? null : (ITimeSignature)new TimeSignature(t)).ToList();
			// At least one signature is required; measureStarts[0] and TimeSignatures[0] are used
			// unguarded below.
			if (clonedTimeSignatures.Count == 0) {
				throw new ArgumentException("Empty list of time signatures.");
			}

			// Replace all null values with the previous item in the list - i.e. TimeSignatures are common for all measures.
			ReplaceWithPreviousItem(clonedTimeSignatures, ts => ts == null, ts => ts == null ? null : new TimeSignature(ts));

			TimeSignatures = clonedTimeSignatures.AsReadOnly();

			List<int> starts = new List<int>();
			int start = 0;
			// Starts accumulate measure lengths, e.g. 4/4 then 3/4 gives starts 0 and 1024 at 256
			// ticks per quarter.
			foreach (var t in TimeSignatures) {
				starts.Add(start);
				start += t.GetMeasureDurationInTicks(TicksPerQuarter);
			}
			measureStarts = starts.ToReadonlyArray();
			numberOfMeasures = measureStarts.Length;
			indexOfLastMeasureStart = measureStarts.Length - 1;
		}

		/// <summary>
		/// Gets the ITimeSignature of the measure holding index i.
		/// </summary>
		/// <returns>The time signature at index.</returns>
		/// <param name="barIndex">Index.</param>
		public ITimeSignature GetTimeSignature(int barIndex)
		{
			// Negative bars use the first signature and bars past the end use the last, so
			// positions outside the score still convert.
			barIndex = Math.Max(barIndex, 0);
			barIndex = Math.Min(barIndex, indexOfLastMeasureStart);
			return TimeSignatures[barIndex];
		}

		/// <summary>
		/// Convert our Bar, Beat and BeatTicks structure to one number for beats.
		/// </summary>
		/// <returns>The score position in beats.</returns>
		/// <param name="position">Position.</param>
		public double ScorePositionToBeats(ScorePosition position)
		{
			var t = GetTimeSignature(position.Bar);
			int timeSigTicks = t.NumeratorInTicks(TicksPerQuarter);
			int beatTicksInTicks = position.Beat * timeSigTicks;
			// TicksFraction is scaled by the beat length to give the part of a beat in ticks.
			double beatRemainderInTicks = position.TicksFraction() * timeSigTicks;
			double barTicks = GetBarTicks(position);
			double totalTicks = barTicks + beatTicksInTicks + beatRemainderInTicks;
			return GetBeats(totalTicks);
		}

		static double GetBeats(double totalTicks)
		{
			return totalTicks / TicksPerQuarter;
		}

		int GetBarTicks(ScorePosition position)
		{
			var t = GetTimeSignature(position.Bar);
			int measureTicksInTicks = t.GetMeasureDurationInTicks(TicksPerQuarter);
			// Bars before the start are assumed to have the first signature's length, e.g. bar -1
			// in 4/4 gives -1024.
			if (position.Bar < 0) {
				return position.Bar * measureTicksInTicks;
			}
			// Bars past the end are extended by repeating the last signature's length from the
			// last start.
			if (position.Bar >= numberOfMeasures) {
				return measureStarts[indexOfLastMeasureStart] + (position.Bar - numberOfMeasures + 1) * measureTicksInTicks;
			}
			return measureStarts[position.Bar];
		}

		/// <summary>
		/// Convert number of beats to ScorePosition.
		/// </summary>
		/// <returns>The score position.</returns>
		/// <param name="beats">Beats.</param>
		public ScorePosition BeatsToScorePosition(double beats)
		{
			// Positions before the first measure are split into whole negative measures of the
			// first signature; Ceiling makes the remaining beat non-negative.
			if (beats < GetBeats(measureStarts[0])) {
				double measureBeatDurationInQuarterNotes = TimeSignatures[0].MeasureDurationInQuarterNotes();
				double diff = GetBeats(measureStarts[0]) - beats;
				// For 4/4, beats = -1 gives diff 1, one negative measure and beat offset 4 - 1 = 3
				// quarters in bar -1.
				int numberOfNegativeMeasuresInBefore = (int)Math.Ceiling(diff / measureBeatDurationInQuarterNotes);

				double measureBeat = numberOfNegativeMeasuresInBefore * measureBeatDurationInQuarterNotes - diff;
				// Quarter notes are turned into ticks at 3360 per quarter, matching the base used
				// for the beat remainder.
				return TimeSignatures[0].TicksInBarToScorePosition(-numberOfNegativeMeasuresInBefore, (int)(measureBeat * 3360), 3360);
			}
			// When no exact match is found, the complement minus one gives the measure that starts
			// before the position.
			int i = measureStarts.BinarySearch((int)Math.Floor(beats * TicksPerQuarter));
			if (i < 0) {
				i = ~i - 1;
			}
			double remaining = beats - GetBeats(measureStarts[i]);
			if (remaining < 0) {
				throw new InvalidOperationException("Remaining " + remaining + " should not be negative.");
			}

			// The last measure start also covers every later bar, so whole measures of the last
			// signature are counted off first.
			if (i == indexOfLastMeasureStart) { // Consider the possibility that last measure has more than one measure.
				double lastMeasureBeatDurationInQuarterNotes = TimeSignatures[indexOfLastMeasureStart].MeasureDurationInQuarterNotes();
				// Floor keeps remaining inside one measure, e.g. 10 quarters past a final 4/4
				// start gives two extra bars and 2 quarters left.
				int numberOfRestMeasures = (int)Math.Floor(remaining / lastMeasureBeatDurationInQuarterNotes);
				i += numberOfRestMeasures;
				remaining -= numberOfRestMeasures * lastMeasureBeatDurationInQuarterNotes;
			}

			return GetTimeSignature(i).TicksInBarToScorePosition(i, (int)(remaining * 3360), 3360);
		}

		public override string ToString()
		{
			var compact = new StringBuilder();
			for (int i = 0; i < Math.Min(MeasureIndices.Length, measureStarts.Length); i++) {
				compact.AppendLine(string.Format("Measure index: {0}, measure start: {1}, time: {2}", MeasureIndices[i], measureStarts[i], TimeSignatures[i].ToDisplayString()));
			}
			return compact.ToString();
		}

		/// <summary>
		/// The first item must be present because each replacement copies its predecessor, which
		/// was already filled in this forward pass.
		/// </summary>
		static void ReplaceWithPreviousItem<T>(IList<T> items, Func<T, bool> shouldReplace, Func<T, T> copy)
		{
			if (shouldReplace(items[0])) {
				throw new ArgumentException("Can't replace first item.");
			}
			for (int i = 1; i < items.Count; i++) {
				if (shouldReplace(items[i])) {
					items[i] = copy(items[i - 1]);
				}
			}
		}
	}
}

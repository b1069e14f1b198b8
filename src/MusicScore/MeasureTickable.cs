using System;

namespace MusicScore
{
	/// <summary>
	/// This class is a common partial implementation for all notational data structures
	/// that simplifies the conversion and managing of both timing domains in notation and audio.
	/// 
	/// Note – A score is modeled as a series of measures/bars and forming a linear time-line using ticks.
	/// 
	/// Apart from that kind of a timeline there is the need to reference onset, end, duration
	/// and other handles to them. So we need another timeline that is also linear e.g. audio milliseconds.
	/// </summary>
	public class MeasureTickable
	{
		public MeasureTickable(int onset, int duration)
		{
			OnsetTick = onset;
			Duration = duration;
		}

		/// <summary>
		/// Note onset in ticks of the current ParentMeasure and not the absolute tick in the Score i.e. absolute
		/// tick is OnsetTick + ParentMeasure.Onset.
		/// </summary>
		public int OnsetTick { get; set; }

		/// <summary>
		/// Gets the duration in ticks.
		/// </summary>
		public int Duration { get; set; }

		/// <summary>
		/// Gets the end tick of this measure tickable.
		/// </summary>
		public int EndTick { get { return OnsetTick + Duration; } }

		/// <summary>
		/// Onset ticks are relative to this measure; the absolute tick also needs the measure's
		/// onset.
		/// </summary>
		public Measure ParentMeasure { get; set; }

		/// <summary>
		/// True if this MeasureTickable contains tick, which is in ticks of the current ParentMeasure.
		/// </summary>
		/// <param name="tick">Tick.</param>
		public bool ContainsTick(int tick)
		{
			// An item of zero duration still contains its own onset tick, where the half-open
			// range below would be empty.
			if (Duration >= 0 && tick == OnsetTick) {
				return true;
			}
			return OnsetTick <= tick && tick < EndTick;
		}

		// temporal relations:
		public bool IsOverlappingInTime(MeasureTickable other)
		{
			// Ranges are half-open, so items that merely touch do not overlap, and zero or
			// negative durations never overlap anything.
			return OnsetTick < other.EndTick && other.OnsetTick < EndTick && Duration > 0 && other.Duration > 0;
		}

		public bool IsStartingBefore(MeasureTickable other)
		{
			return OnsetTick < other.OnsetTick;
		}

		public bool IsStartingAfter(MeasureTickable other)
		{
			return OnsetTick > other.OnsetTick;
		}

		public bool IsEndingBefore(MeasureTickable other)
		{
			return EndTick < other.EndTick;
		}

		public bool IsEndingAfter(MeasureTickable other)
		{
			return EndTick > other.EndTick;
		}

		public bool IsStartingSameTime(MeasureTickable other)
		{
			return OnsetTick == other.OnsetTick;
		}

		public bool IsEndingSameTime(MeasureTickable other)
		{
			return EndTick == other.EndTick;
		}

		/// <summary>
		/// Audio reference.
		/// </summary>
		/// <value>The audio onset.</value>
		public TimeSpan AudioOnset { get; set; }

		public TimeSpan AudioDuration { get; set; }

		public TimeSpan AudioEnd { get { return AudioOnset + AudioDuration; } }

		public override string ToString()
		{
			return string.Format("[MeasureTickable: Duration={0}, OnsetTick={1}, DurationSeconds={2}, AudioOnsetTimeSeconds={3}]", 
												  Duration, OnsetTick, AudioDuration, AudioOnset);
		}
	}

	public static class MeasureTickableExtensions {
		/// <summary>
		/// Updates the onset ticks in the Score of each MeasureATickable content.
		/// This can be called when the Score has been read in dynamically as opposed
		/// to the normal creating of a score where no one has changed the rounding
		/// of music sizes on every measure.
		/// </summary>
		public static void UpdateOnsetTicks(this System.Collections.Generic.IEnumerable<MeasureTickable> items)
		{
			int measureTicks = 0;
			int lastTickableDuration = 0;
			foreach (var o in items) {
				var note = o as Note;
				if (note != null) {
					// A chord note shares the onset of the note before it, so that note's duration
					// is taken back before placement. Only notes update the last duration, so a
					// non-note item between chord notes is not subtracted.
					if (note.Chord) {
						// Substract back the earlier duration due to chord i.e. specification.
						measureTicks -= lastTickableDuration;
					}
					lastTickableDuration = note.Duration;
				}
				o.OnsetTick = measureTicks;
				measureTicks += o.Duration;
			}
		}
	}
}

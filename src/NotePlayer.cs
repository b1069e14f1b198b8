/*
 * Schedules notes on synths a short look-ahead before they sound. Each SetPlaybackPosition call
 * finds the window of song time that has newly entered the noteDistance look-ahead since the
 * previous call, plays the notes starting in it with a tempo-scaled offset from the current
 * position, and sets each voice's pitch bend. currentIndex and previousPosition carry state
 * between calls; a jump back restarts the note scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

using Privaren.Utilities;

public class NotePlayer : INotesTrackSynthesizer
{
	public class SynthNote
	{
		public SynthNote(TimeRange range, int midiNote, int voice = 0, float gain = 1f)
		{
			Position = range;
			MidiNote = midiNote;
			Voice = voice;
			Gain = gain;
		}

		public TimeRange Position { get; set; }

		public int MidiNote { get; set; }

		public int Voice { get; set; }

		public float Gain { get; set; }
	}

	public class PitchBend
	{
		public readonly float StartSemitones;
		public readonly float EndSemitones;

		public PitchBend(TimeRange position, float startSemitones, float endSemitones)
		{
			Position = position;
			StartSemitones = startSemitones;
			EndSemitones = endSemitones;
		}

		public TimeRange Position { get; set; }

		public float GetBendSemitones(TimeSpan playbackPosition)
		{
			// Linear interpolation across Position: StartSemitones 0, EndSemitones 2 and fraction
			// 0.25 give 0.5.
			var fraction = (float)Position.PositionToFractionOfRange(playbackPosition);
			return StartSemitones + (EndSemitones - StartSemitones) * fraction;
		}
	}

	/// <summary>
	/// Fractions of a note's range and bend amounts in units of the bend range, consumed in pairs
	/// by CreatePitchBends.
	/// </summary>
	public static readonly float[] DefaultBendPointPositions = { 0f, .25f, 1f };
	public static readonly float[] DefaultBendAmounts = { 0f, 1f, 1f };
	public static readonly float[] DefaultReleaseBendAmounts = { 1f, 0f, 0f };

	readonly List<SynthNote> synthNotes;
	readonly Func<int, ISynth> getSynth;
	readonly List<List<PitchBend>> pitchBends;

	/// <summary>
	/// Index of the next note the scan will consider; the scan only finds the right notes if
	/// synthNotes is sorted by start.
	/// </summary>
	int currentIndex;
	TimeSpan? previousPosition;
	readonly TimeSpan noteDistance;

	public float TrackVolume { get; set; }

	public bool DoPlay { get; set; }

	public int MidiTransposeSemitones { get; set; }

	public NotePlayer(List<SynthNote> synthNotes, Func<int,ISynth> getSynth, List<List<PitchBend>> pitchBends = null, float volume = 1.0f, TimeSpan? noteDistance = null)
	{
		this.synthNotes = synthNotes;
		this.pitchBends = pitchBends;
		this.getSynth = getSynth;
		TrackVolume = volume;
		DoPlay = true;
		this.noteDistance = noteDistance == null ? TimeSpan.FromMilliseconds(100.0) : noteDistance.Value;
	}

	public void SetPlaybackPosition(TimeSpan playbackPosition, double tempoMultiplier, TimeRange? playbackRangeOpt, TimeRange? loopingRangeOpt)
	{
		if (!DoPlay || previousPosition == playbackPosition)
		{
			return;
		}

		if (pitchBends != null)
		{
			ApplyPitchBendsAt(playbackPosition);
		}
		var loopingRange = loopingRangeOpt;
		if(loopingRange != null)
		{
			// Near the loop end the position moves back by one loop length so notes at the loop
			// start enter the look-ahead: with loop 0–4 s and a 100 ms look-ahead, 3.95 s becomes
			// −0.05 s and a note at 0 s gets a 50 ms offset.
			if (playbackPosition + noteDistance >= loopingRange.Value.End)
			{
				playbackPosition -= loopingRange.Value.Duration;
			}
		}

		// Checked again because the shift can land on the previous position.
		if (previousPosition == playbackPosition)
		{
			return;
		}

		var playbackRange = TimeRange.FromStartAndDuration(playbackPosition, noteDistance);

		if (previousPosition != null)
		{
			playbackRange = ComputePlaybackRange(playbackPosition, previousPosition.Value);
		}
		// The rate is the inverse of the tempo multiplier: at tempo 2 a note 200 ms ahead is
		// scheduled 100 ms ahead.
		PlayNotesForRange(playbackPosition, playbackRange, 1 / tempoMultiplier, playbackRangeOpt);
		previousPosition = playbackPosition;
	}

	TimeRange ComputePlaybackRange(TimeSpan playbackPosition, TimeSpan previousPosition)
	{
		// Moving back plays from the new position to the earlier one or the look-ahead end,
		// whichever comes first: previous 2.0 s and current 1.0 s give 1.0–1.1 s.
		if (playbackPosition == previousPosition) {
			// Should be caught already in SetPlaybackPosition()
			throw new ArgumentException("previous and current positions can't be the same");
		}
		else if (playbackPosition > previousPosition) {
			// Only the part of the look-ahead not covered last time: previous 1.00 s, current 1.03
			// s and look-ahead 0.1 s give 1.10–1.13 s.
			return TimeRange.FromStartAndEnd(
				TimeExtensions.Max(previousPosition + noteDistance, playbackPosition),
				playbackPosition + noteDistance);
		}
		// Jumped back, when did we play things last compared to just now?
		return TimeRange.FromStartAndEnd(playbackPosition,
			TimeExtensions.Min(previousPosition,
				playbackPosition + noteDistance));
	}

	void PlayNotesForRange(TimeSpan playbackPosition, TimeRange playbackRange, double rate, TimeRange? loopRangeOpt)
	{
		var count = synthNotes.Count;
		if (currentIndex > 0)
		{
			// A position before the last passed note means a jump back, so the scan restarts from
			// the first note.
			if (playbackPosition < synthNotes[currentIndex - 1].Position.Start)
			{
				currentIndex = 0;
			}
		}
		//Seek in the array until we come somewhere near begin.
		while (currentIndex < count && synthNotes[currentIndex].Position.Start < playbackRange.Start)
			currentIndex++;

		//Play all the notes that are in the range. Notice that in first loop round the current index might already be on a note.
		for (; currentIndex < count; currentIndex++)
		{
			var note = synthNotes[currentIndex];

			if (note.Position.Start >= playbackRange.End)
				break;

			// loopRangeOpt receives the playback range from SetPlaybackPosition; notes starting
			// outside it are skipped.
			var loopRange = loopRangeOpt;
			if (loopRange != null && !loopRange.Value.Contains(note.Position.Start))
			{
				continue;
			}
			PlayNote(note, playbackPosition, rate);
		}
	}

	void PlayNote(SynthNote synthNote, TimeSpan playbackPosition, double tempoMultiplier)
	{
		var offset = TimeExtensions.ScaleBy(synthNote.Position.Start - playbackPosition, tempoMultiplier);
		// The window never starts before playbackPosition, so for sorted notes the offset is zero
		// or more.
		if (offset < TimeSpan.Zero)
		{
			throw new ArgumentException(string.Format("Can't schedule note with negative time to event {0}, playback position {1}, note start {2}", offset, playbackPosition, synthNote.Position.Start));
		}
		var synth = getSynth(synthNote.Voice);
		var duration = TimeExtensions.ScaleBy(synthNote.Position.Duration, tempoMultiplier);
		synth.PlayMidiNote(synthNote.MidiNote + MidiTransposeSemitones, offset, duration, synthNote.Gain * TrackVolume);
	}

	static PitchBend FindPitchBend(IList<PitchBend> bends, TimeSpan playbackPosition)
	{
		for (int bendCount = bends.Count, i = 0; i < bendCount; ++i)
		{
			var bend = bends[i];
			if (bend.Position.Contains(playbackPosition))
			{
				return bend;
			}
		}
		return null;
	}

	void ApplyPitchBendsAt(TimeSpan playbackPosition)
	{
		for (int pitchBendCount = pitchBends.Count, i = 0; i < pitchBendCount; ++i)
		{
			// List index i is the voice passed to getSynth; a null list leaves that voice's bend
			// untouched, while a position outside every bend resets it to 0.
			if (pitchBends[i] == null)
				continue;
			var pitchBend = FindPitchBend(pitchBends[i], playbackPosition);
			float bendSemitones = pitchBend == null ? 0 : pitchBend.GetBendSemitones(playbackPosition);
			getSynth(i).PitchBend(bendSemitones);
		}
	}

	public static List<PitchBend> CreatePitchBends(IList<float> positions, IList<float> values, float bendRange, TimeRange playbackRange)
	{
		var pitchBends = new List<PitchBend>();
		// Each pair of neighbouring points becomes one linear segment: the defaults with bend
		// range 2 over 0–4 s give 0 to 2 semitones over 0–1 s, then 2 to 2 over 1–4 s.
		for (int i = 1; i < positions.Count; i++)
		{
			var startTime = playbackRange.Start + playbackRange.Duration.ScaleBy(positions[i - 1]);
			var endTime = playbackRange.Start + playbackRange.Duration.ScaleBy(positions[i]);
			pitchBends.Add(new PitchBend(TimeRange.FromStartAndEnd(startTime, endTime), bendRange * values[i-1], bendRange * values[i]));
		}
		return pitchBends;
	}

	public const int ClickMidiNormalNote = 76;
	public const int ClickMidiFirstNote = 83;
	public static List<SynthNote> CreateStartingNotes(IList<TimeSpan> beats, int midiNote = ClickMidiNormalNote)
	{
		//Turn starts into ends.
		var ends = beats.Skip(1).ToList();
		// beats must not be empty, since Last() throws on an empty list; the last note lasts 0.2
		// s.
		ends.Add(beats.Last().Add(TimeSpan.FromSeconds(0.2)));
		return beats.ZipWith(ends, (p, q) => new SynthNote(TimeRange.FromStartAndEnd(p, q), midiNote)).ToList();
	}
}

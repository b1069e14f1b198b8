/*
 * Builds and drives the synthesizers that play back one exercise: one for the exercise track,
 * optional accompaniment for the other tracks, and click players for the metronome and count-in.
 * Load must run first; it disposes whatever an earlier Load built, then picks the build path by
 * score type (Score or GpFile) and derives a tempo track from the exercise part's measures to lay
 * out the clicks. After that, the playing, position and transpose setters forward to each
 * synthesizer that exists, skipping null ones. DisposeSynthesizers empties the accompaniment list
 * and nulls the exercise, metronome and count-in references, so the object can be loaded again.
 */
using MusicRepresentations;
using MusicScore;
using PhoneGuitarTab.Tablature.GuitarPro;
using System;
using System.Collections.Generic;
using System.Linq;

public class ExerciseSynthesizers : IDisposable
{
	/// <summary>
	/// Tracks other than the exercise track. This list is filled only when Load is called with
	/// accompaniment enabled, and it is cleared on each reload.
	/// </summary>
	private readonly List<INotesTrackSynthesizer> accompanimentSynthesizers = new List<INotesTrackSynthesizer>();

	private INotesTrackSynthesizer exerciseSynthesizer;

	private NotePlayer countInPlayer;

	private NotePlayer metronomePlayer;

	private ISynth clickSynth;

	public INotesTrackSynthesizer ExerciseTrackSynthesizer => exerciseSynthesizer;

	/// <summary>
	/// Exposed through the synthesizer interface, so NotePlayer has to implement
	/// INotesTrackSynthesizer.
	/// </summary>
	public INotesTrackSynthesizer MetronomeTrackSynthesizer => metronomePlayer;

	~ExerciseSynthesizers()
	{
		Dispose();
	}

	public void Dispose()
	{
		DisposeSynthesizers();
	}

	public void SetAccompanimentPlaying(bool play)
	{
		foreach (INotesTrackSynthesizer item in accompanimentSynthesizers)
		{
			item.DoPlay = play;
		}
	}

	/// <summary>
	/// The count-in and metronome players can be null here, for example when no count-in was
	/// requested. SetPosition skips null entries, so no null checks are needed in this method.
	/// </summary>
	public void SetPlaybackPosition(TimeSpan position, double playbackRate)
	{
		foreach (INotesTrackSynthesizer item in accompanimentSynthesizers)
		{
			SetPosition(item, position, playbackRate);
		}
		SetPosition(countInPlayer, position, playbackRate);
		SetPosition(metronomePlayer, position, playbackRate);
		SetPosition(exerciseSynthesizer, position, playbackRate);
	}

	private static void SetPosition(INotesTrackSynthesizer synthesizer, TimeSpan position, double playbackRate)
	{
		if (synthesizer != null)
		{
			synthesizer.SetPlaybackPosition(position, playbackRate);
		}
	}

	private static void DisposeIfDisposable<T>(T item) where T : class
	{
		IDisposable disposable = item as IDisposable;
		if (disposable != null)
		{
			disposable.Dispose();
		}
	}

	/// <summary>
	/// If timeGrid is null, one is built from the score and the song's alignment metadata. Any
	/// other score type than Score or GpFile throws ArgumentException, once at the build step and
	/// once at the tempo step.
	/// </summary>
	public void Load(ExerciseDataNew exercise, MusicScoreTimeGrid timeGrid, bool withAccompaniment, bool withCountIn)
	{
		if (timeGrid == null)
		{
			timeGrid = exercise.OriginalScore.CreateTimeGrid(exercise.Song.AlignmentMetaDataInfo);
		}
		DisposeSynthesizers();
		TypeHelpers.Match<IScore, Score, GpFile>(exercise.OriginalScore, delegate(Score score)
		{
			CreateScoreSynthesizers(score, exercise.ExerciseTrackId, timeGrid, withAccompaniment);
		}, delegate(GpFile gpFile)
		{
			CreateGpSynthesizers(gpFile, exercise.ExerciseTrackId, timeGrid, withAccompaniment);
		}, ThrowUnknownScore);
		// The exercise synthesizer stays null when ExerciseTrackId is outside the track range. In
		// that case only the volume step is skipped.
		if (exerciseSynthesizer != null)
		{
			exerciseSynthesizer.TrackVolume = 1f;
		}
		TempoTrack tempoTrack = null;
		TypeHelpers.Match<IScore, Score, GpFile>(exercise.OriginalScore, delegate(Score score)
		{
			tempoTrack = TempoTrack.CreateTempoTrack(new List<IMusicMeasure>(score.Parts[exercise.ExerciseTrackId].GetIMusicMeasureView()), timeGrid);
		}, delegate(GpFile gpFile)
		{
			tempoTrack = TempoTrack.CreateTempoTrack(gpFile.Body.Measures, timeGrid);
		}, ThrowUnknownTempoScore);
		if (tempoTrack != null)
		{
			CreateMetronome(tempoTrack, withCountIn);
		}
	}

	private void CreateScoreSynthesizers(Score score, int exerciseTrackId, MusicScoreTimeGrid timeGrid, bool withAccompaniment)
	{
		if (score == null)
		{
			return;
		}
		// Measure times in seconds are computed before any part synthesizer is created from the
		// score.
		MusicScore.Utilities.CalculateMeasureTickableTimesInSeconds(score, timeGrid);
		for (int i = 0; i < score.Parts.Count; i++)
		{
			if (i == exerciseTrackId)
			{
				// The factory is called with false for the exercise part and true for
				// accompaniment parts.
				exerciseSynthesizer = NotesTrackSynthesizerFactory.Create(score.Parts[i], false);
			}
			else if (withAccompaniment)
			{
				accompanimentSynthesizers.Add(NotesTrackSynthesizerFactory.Create(score.Parts[i], true));
			}
		}
	}

	private void CreateGpSynthesizers(GpFile gpFile, int exerciseTrackId, MusicScoreTimeGrid timeGrid, bool withAccompaniment)
	{
		if (gpFile == null)
		{
			return;
		}
		for (int i = 0; i < gpFile.Body.Tracks.Length; i++)
		{
			if (i == exerciseTrackId)
			{
				exerciseSynthesizer = NotesTrackSynthesizerFactory.CreateGpTrackSynthesizer(gpFile, timeGrid, i, false);
			}
			else if (withAccompaniment)
			{
				accompanimentSynthesizers.Add(NotesTrackSynthesizerFactory.CreateGpTrackSynthesizer(gpFile, timeGrid, i, true));
			}
		}
	}

	/// <summary>
	/// Every beat becomes a click with note 76, and each beat at a bar start becomes note 83. The
	/// notes are then split at time zero: beats with a negative start go to the count-in player and
	/// the rest go to the metronome player. For example, beats at -1s, -0.5s, 0s and 0.5s give a
	/// count-in of two clicks and a metronome of two clicks.
	/// </summary>
	private void CreateMetronome(TempoTrack tempoTrack, bool withCountIn)
	{
		List<NotePlayer.SynthNote> startingNotes = NotePlayer.CreateStartingNotes(tempoTrack.BeatPositions.ToArray(), 76);
		for (int i = 0; i < tempoTrack.BarStartIndices.Length; i++)
		{
			startingNotes[tempoTrack.BarStartIndices[i]].MidiNote = 83;
		}
		if (clickSynth == null)
		{
			clickSynth = SynthFactory.SynthForClick();
		}
		Func<NotePlayer.SynthNote, bool> pre = IsBeforeStart;
		// Every click, on any channel, uses the one shared click synth.
		Func<int, ISynth> synthSupplier = (int channel) => clickSynth;
		if (withCountIn)
		{
			countInPlayer = new NotePlayer(startingNotes.Where(pre).ToList(), synthSupplier);
			countInPlayer.DoPlay = true;
		}
		metronomePlayer = new NotePlayer(startingNotes.Where((NotePlayer.SynthNote note) => !pre(note)).ToList(), synthSupplier);
		// The count-in is enabled to play from the start. The metronome stays silent until
		// something sets DoPlay through MetronomeTrackSynthesizer.
		metronomePlayer.DoPlay = false;
	}

	public void DisposeSynthesizers()
	{
		foreach (INotesTrackSynthesizer item in accompanimentSynthesizers)
		{
			DisposeIfDisposable(item);
		}
		accompanimentSynthesizers.Clear();
		countInPlayer = null;
		metronomePlayer = null;
		// clickSynth is disposed here. CreateMetronome creates a new one when the field is null.
		Disposable.SafeDispose(ref clickSynth);
		DisposeIfDisposable(exerciseSynthesizer);
		exerciseSynthesizer = null;
	}

	public void SetTranspose(int semitones)
	{
		foreach (INotesTrackSynthesizer item in accompanimentSynthesizers)
		{
			item.MidiTransposeSemitones = semitones;
		}
		if (exerciseSynthesizer != null)
		{
			exerciseSynthesizer.MidiTransposeSemitones = semitones;
		}
	}

	private static void ThrowUnknownScore(IScore score)
	{
		throw new ArgumentException("data");
	}

	private static void ThrowUnknownTempoScore(IScore score)
	{
		throw new ArgumentException("data");
	}

	private static bool IsBeforeStart(NotePlayer.SynthNote note)
	{
		return note.Position.Start < TimeSpan.Zero;
	}
}

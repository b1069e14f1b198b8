/*
 * Builds and drives the audio preview of an exercise session. Setup clears earlier state and
 * creates a synthesizer for the exercise part, plus one for each other score part when
 * accompaniment is wanted. It then derives a tempo track from the exercise part's measures and
 * splits the resulting beat clicks between a count-in player and a metronome player.
 * SetPlaybackPosition, SetAccompanimentPlaying and SetTransposeSemitones act on the fields Setup
 * filled. Clear, which Dispose also runs, releases the synthesizers and the click synth and drops
 * their references, so Setup can be called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static MidiUtilities;
using MusicScore;
using UnityEngine;

public class SongPreview : IDisposable
{
    private INotesTrackSynthesizer exerciseSynthesizer;
    private NotePlayer countInPlayer;
    private NotePlayer metronomePlayer;
    private readonly List<INotesTrackSynthesizer> accompanimentSynthesizers = new List<INotesTrackSynthesizer>();
    private ISynth clickSynth;

    public INotesTrackSynthesizer ExerciseTrackSynthesizer => exerciseSynthesizer;
    /// <summary>
    /// Exposes the metronome NotePlayer through the synthesizer interface; it is null before Setup
    /// and after Clear.
    /// </summary>
    public INotesTrackSynthesizer MetronomeTrackSynthesizer => metronomePlayer;

    public void Dispose()
    {
        Clear();
    }

    public void SetAccompanimentPlaying(bool play)
    {
        foreach (var synthesizer in accompanimentSynthesizers)
        {
            synthesizer.DoPlay = play;
        }
    }

    /// <summary>
    /// Moves every player to the backing track's position and speed. Accompaniment and metronome
    /// follow the playback loop range. Only the exercise synthesizer also gets the evaluation loop
    /// range, which is null when no evaluation loop is passed. The count-in player gets neither
    /// range.
    /// </summary>
    public void SetPlaybackPosition(IBackingTrackStateProvider playback, IEvaluationLoop evaluation)
    {
        var position = playback.CurrentPlaybackPosition;
        foreach (var synthesizer in accompanimentSynthesizers)
        {
            synthesizer.SafeSetPlaybackPosition(position, playback.PlaybackSpeed, null, playback.PlaybackLoopRange);
        }

        metronomePlayer.SafeSetPlaybackPosition(position, playback.PlaybackSpeed, null, playback.PlaybackLoopRange);

        var range = evaluation?.EvaluationLoopRange;
        exerciseSynthesizer.SafeSetPlaybackPosition(position, playback.PlaybackSpeed, range, playback.PlaybackLoopRange);

        countInPlayer.SafeSetPlaybackPosition(position, playback.PlaybackSpeed, null, null);
    }

    private static void DisposeIfDisposable<T>(T item) where T : class
    {
        if (item is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }

    public void Setup(ExerciseDataNew session, MusicScoreTimeGrid timeGrid, bool withAccompaniment, bool withCountIn)
    {
        // A missing grid is built from the score and the song's alignment data, before anything is
        // cleared.
        if (timeGrid == null)
        {
            timeGrid = session.Score.CreateTimeGrid(session.Song.AlignmentMetaDataInfo, 0);
        }

        // Clear must run first, or the accompaniment list would keep synthesizers from an earlier
        // session alongside the new ones.
        Clear();

        CreateTrackSynthesizers(session, timeGrid, withAccompaniment);

        if (exerciseSynthesizer != null)
        {
            exerciseSynthesizer.TrackVolume = 1f;
        }

        // Metronome beats follow the exercise part's measures and time signatures, not those of
        // other parts.
        var tempoTrack = TempoTrack.CreateTempoTrack(new List<ITimeSignature>(session.Score.Parts[session.ExerciseTrackId].GetIMusicMeasureView()), timeGrid);
        CreateMetronome(tempoTrack, withCountIn);
    }

    private void CreateTrackSynthesizers(ExerciseDataNew session, MusicScoreTimeGrid timeGrid, bool withAccompaniment)
    {
        var Score = session.Score;
        var exerciseTrackId = session.ExerciseTrackId;
        // The synth option comes from the first note value of the exercise events and is computed
        // before Score is checked for null.
        var synthOption = EvaluationEventsState.GetFirstNoteValue(session.ToExerciseEvents(null, null, false, null));

        if (Score == null)
        {
            return;
        }

        // Measure times in seconds are computed on the score with this grid before any part is
        // handed to the factory.
        MusicScore.Utilities.CalculateMeasureTickableTimesInSeconds(Score, timeGrid);

        for (var i = 0; i < Score.Parts.Count; i++)
        {
            if (i == exerciseTrackId)
            {
                var instrument = session.Song.Instrument;
                exerciseSynthesizer = NotesTrackSynthesizerFactory.Create(Score.Parts[i], false, synthOption, InstrumentEx.DefaultMidiInstrument(instrument));
            }
            else if (withAccompaniment)
            {
                // Accompaniment parts are created with the true flag and no MIDI instrument,
                // unlike the exercise part.
                accompanimentSynthesizers.Add(NotesTrackSynthesizerFactory.Create(Score.Parts[i], true, synthOption, null));
            }
        }
    }

    private void CreateMetronome(TempoTrack tempoTrack, bool withCountIn)
    {
        // Every beat becomes a starting note with MIDI note 76. Each bar start index then
        // overwrites its note to 83, so bar starts click on a different note from other beats.
        var notes = NotePlayer.CreateStartingNotes(tempoTrack.BeatPositions.ToArray(), 76);
        for (var i = 0; i < tempoTrack.BarStartIndices.Length; i++)
        {
            notes[tempoTrack.BarStartIndices[i]].MidiNote = 83;
        }

        if (clickSynth == null)
        {
            clickSynth = SynthFactory.SynthForClick();
        }

        Func<NotePlayer.SynthNote, bool> isCountIn = IsCountInNote;
        Func<int, ISynth> synthForChannel = (channel) => clickSynth;
        // Without a count-in, notes before zero are dropped entirely. The metronome keeps the rest
        // but starts muted. Both players use clickSynth for every channel.
        if (withCountIn)
        {
            countInPlayer = new NotePlayer(notes.Where(isCountIn).ToList(), synthForChannel, null, 1f, null);
            countInPlayer.DoPlay = true;
        }

        metronomePlayer = new NotePlayer(notes.Where(note => !isCountIn(note)).ToList(), synthForChannel, null, 1f, null);
        metronomePlayer.DoPlay = false;
    }

    /// <summary>
    /// Accompaniment and exercise synthesizers are disposed only if they implement IDisposable. The
    /// count-in and metronome players are just dereferenced.
    /// </summary>
    public void Clear()
    {
        foreach (var synthesizer in accompanimentSynthesizers)
        {
            DisposeIfDisposable(synthesizer);
        }

        accompanimentSynthesizers.Clear();
        countInPlayer = null;
        metronomePlayer = null;
        Disposable.SafeDispose(ref clickSynth);
        DisposeIfDisposable(exerciseSynthesizer);
        exerciseSynthesizer = null;
    }

    public void SetTransposeSemitones(int semitones)
    {
        foreach (var synthesizer in accompanimentSynthesizers)
        {
            synthesizer.MidiTransposeSemitones = semitones;
        }

        exerciseSynthesizer.MidiTransposeSemitones = semitones;
    }

    /// <summary>
    /// A beat starting at, for example, -0.5 s counts as count-in; one at exactly zero does not.
    /// </summary>
    private static bool IsCountInNote(NotePlayer.SynthNote note)
    {
        return note.Position.Start < TimeSpan.Zero;
    }
}

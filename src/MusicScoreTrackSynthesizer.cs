/*
 * Schedules MIDI notes from a score part against a playback cursor that the caller pushes in,
 * typically once per frame. Initialize builds a polyphonic synth and SetPart turns the part into a
 * list of notes sorted by onset. SetPlaybackPosition moves a shared index forward through that
 * list. It first skips notes the cursor has already passed, then queues notes starting within the
 * next tenth of a second, with bends run as coroutines. Notes are only played after SetPart has
 * run and DoPlay is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analysis;
using LanleTor;
using UnityEngine;

public class MusicScoreTrackSynthesizer : MonoBehaviour, ITrackSynthesizer
{
    public MusicScoreTrackSynthesizer()
    {
        // Starts below zero so a first position of zero is not mistaken for an unchanged position.
        _prevPlaybackPos = System.TimeSpan.FromSeconds(-1);
    }
    void OnDestroy()
    {
        Disposable.SafeDispose(ref midiPlayer);
    }

    public void Initialize(int program,
                           bool isDrumKit,
                           bool IsPercussion,
                           int polyphony)
    {
        if (midiPlayer != null)
            midiPlayer.Dispose();

        int bank = isDrumKit ? 1 : 10;
        // For percussion, program and bank are ignored in favour of the Percussion instrument with
        // 16.
        Func<ISynth> synthFactory =
          IsPercussion ?
            new Func<ISynth>(() => SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Percussion, 16))
          : new Func<ISynth>(() =>
                    SynthFactory.SynthForInstrument((MidiUtilities.MidiInstrument)program,
                                                    bank));
        midiPlayer = new PolyphonicBendSynth(polyphony, IsPercussion, synthFactory);
    }

    public void SetPart(MusicScore.Part part)
    {
        _notes = GetNotesFromPart(part);
        _nextNoteIndex = 0;
        TrackVolume = 1f;
    }

    class TriggerableNote
    {
        public TimeSpan Onset;
        public TimeSpan Duration;
        public float MidiNote;
        public float Gain;
        public PhoneGuitarTab.Tablature.GuitarPro.Bend PitchBend;
    }

    static List<TriggerableNote> GetNotesFromPart(MusicScore.Part part)
    {
        var hasDeadFret = new Predicate<MusicScore.Note>(
          note => note.StringAndFret != null
              && (note.StringAndFret.IsMuted || note.Head != null && note.Head.Value == MusicXMLUtils.Structure.NoteheadValue.X));
        // Keeps pitched notes that begin a tie chain and are neither muted nor X-headed. Duration
        // covers the whole tie chain. Sorting by onset lets TraverseNotes stop at the first note
        // that is too late.
        return part.Measures.SelectMany(m => m.Notes)
            .Where(note => note.NotePitch != null
                && note.IsOnsettingNoteByTies() && (!hasDeadFret(note)))
            .Select(note => new TriggerableNote
            {
                Onset = note.AudioOnset,
                Duration = note.TiedAudioEndTimeSeconds() - note.AudioOnset,
                MidiNote = note.NotePitch.GetMidiPitch(),
                Gain = 1,
                PitchBend = note.Bend
            })
            .OrderBy(note => note.Onset).ToList();
    }

    public float TrackVolume { get; set; }
    public bool DoPlay { get; set; }

    TimeSpan _prevPlaybackPos;
    List<TriggerableNote> _notes;
    int _nextNoteIndex;
    PolyphonicBendSynth midiPlayer;

    /// <summary>
    /// Sets the playback position directly.
    /// You will set this repeatedly in order to follow the cursor. Typically once per frame.
    /// </summary>
    /// <param name="position">Position.</param>
    public void SetPlaybackPosition(TimeSpan position)
    {
        if (!DoPlay || _notes == null)
            return;
        if (position == _prevPlaybackPos)
            return;
        // After a backward seek the scan restarts from the first note, and the skip pass below
        // catches it up.
        if (position < _prevPlaybackPos)
            _nextNoteIndex = 0;
        // The empty handler only advances the index past notes before the cursor, so they are
        // never played late.
        TraverseNotes(note => { }, position);
        var playbackSpeed = LanleTor.Instance.GetExerciseAudioTrack().PlaybackSpeedInverse;
        // Notes with onsets before position plus 0.1 s are queued with a relative delay. For
        // example, at 5 s a note at 5.05 s gets a delay of 0.05 s, which becomes 0.1 s if the
        // speed factor is 2.
        TraverseNotes(note => {
            var relPlaybackStart = TimeExtensions.ScaleBy(note.Onset - position, playbackSpeed);
            var playbackDuration = TimeExtensions.ScaleBy(note.Duration, playbackSpeed);
            var midiGain = note.Gain * TrackVolume;
            var midiPart = 0;
            midiPlayer.PlayMidiNote(midiPart, (int)note.MidiNote, relPlaybackStart, playbackDuration, midiGain);
            if (note.PitchBend != null) {
                var gpBend = note.PitchBend;
                StartCoroutine(PhoneGuitarTab.Tablature.GuitarPro.GuitarProTrackSynthesizer.ChangeBendPitchWhilePlaying(
                  midiPlayer, midiPart, gpBend,
                  (float)relPlaybackStart.TotalSeconds, (float)playbackDuration.TotalSeconds));
            }
        }, position + TimeSpan.FromSeconds(.1));
        // Kept so the next call can spot repeated or rewound positions.
        _prevPlaybackPos = position;
    }

    void TraverseNotes(Action<TriggerableNote> doHandle, TimeSpan untilNext)
    {
        // The index persists between calls, so each note is handled once per forward pass.
        while (_nextNoteIndex < _notes.Count && _notes[_nextNoteIndex].Onset < untilNext) {
            doHandle(_notes[_nextNoteIndex]);
            ++_nextNoteIndex;
        }
    }
}

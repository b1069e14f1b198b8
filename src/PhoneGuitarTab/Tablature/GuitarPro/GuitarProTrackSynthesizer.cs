using System;
using System.Collections;
using System.Collections.Generic;
using LanleTor;
using MusicScore;
using UnityEngine;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>
    /// Plays one Guitar Pro track of the song in the background, following the playback position.
    /// The track's notes are laid on the song's time grid (each beat at its place in its measure,
    /// measures in play order as the grid rolls out the repeats) and handed to the synth a tenth of
    /// a second before they sound, at the track volume and transposed by MidiTransposeSemitones.
    /// Each string has a voice of its own, so a bend bends that string only. Tied notes lengthen the
    /// note before them on the string; dead and ghost notes and rests do not sound.
    /// </summary>
    public class GuitarProTrackSynthesizer : MonoBehaviour, ITrackSynthesizer
    {
        private static readonly TimeSpan LookAhead = TimeSpan.FromSeconds(0.1);

        private class TriggerableNote
        {
            public TimeSpan Onset;
            public TimeSpan Duration;
            public int MidiNote;
            public int Voice;
            public Bend Bend;
        }

        private PolyphonicBendSynth midiPlayer;
        private List<TriggerableNote> notes;
        private int nextNoteIndex;
        private TimeSpan prevPlaybackPos = TimeSpan.FromSeconds(-1);

        public float TrackVolume { get; set; }
        public bool DoPlay { get; set; }
        public int MidiTransposeSemitones { get; set; }

        public void Initialize(int program, bool instrumentIsGuitar, bool isDrumsTrack, int polyphony)
        {
            // Re-initializing replaces the previous synth.
            if (midiPlayer != null)
            {
                midiPlayer.Dispose();
            }
            Func<ISynth> synthFactory = isDrumsTrack
                ? new Func<ISynth>(() => SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Percussion, 16))
                : new Func<ISynth>(() => SynthFactory.SynthForInstrument((MidiUtilities.MidiInstrument)program, 2));
            midiPlayer = new PolyphonicBendSynth(polyphony, isDrumsTrack, synthFactory);
        }

        public void SetGuitarProFileAndTrack(GpFile file, int trackIndex, MusicScoreTimeGrid timeGrid)
        {
            notes = new List<TriggerableNote>();
            nextNoteIndex = 0;
            prevPlaybackPos = TimeSpan.FromSeconds(-1);
            Track track = file.Body.Tracks[trackIndex];
            var lastNoteOnString = new Dictionary<int, TriggerableNote>();
            for (int rolledOut = 0; rolledOut < timeGrid.RolledOutMeasureIds.Length; rolledOut++)
            {
                int measure = timeGrid.GetScoreMeasureIdForRolloutMeasureId(rolledOut);
                // Each voice of the measure runs from the measure's start.
                var voiceOnsets = new Dictionary<int, float>();
                foreach (Beat beat in GuitarProFileTool.GetBeatsFromMeasure(file.Body, trackIndex, measure))
                {
                    float onset;
                    voiceOnsets.TryGetValue(beat.Voice, out onset);
                    float length = beat.BeatDurationTo4thNotes();
                    voiceOnsets[beat.Voice] = onset + length;
                    if (beat.RestBit || beat.EmptyBit || beat.Notes == null)
                    {
                        continue;
                    }
                    TimeSpan start = timeGrid.GetAudioTimeForMusicScoreTime(rolledOut, onset);
                    TimeSpan end = timeGrid.GetAudioTimeForMusicScoreTime(rolledOut, onset + length);
                    foreach (Note note in beat.Notes)
                    {
                        if (note.IsDeadNote || note.IsGhostNote)
                        {
                            continue;
                        }
                        TriggerableNote tied;
                        if (note.IsTieNote && lastNoteOnString.TryGetValue(note.StringIndex, out tied))
                        {
                            tied.Duration = end - tied.Onset;
                            continue;
                        }
                        int openString = track.StringTuning != null && note.StringIndex < track.StringTuning.Length ? track.StringTuning[note.StringIndex] : 0;
                        var triggerable = new TriggerableNote
                        {
                            Onset = start,
                            Duration = end - start,
                            MidiNote = openString + track.CapoHeight + note.FretNumber,
                            Voice = note.StringIndex,
                            Bend = note.Effects != null ? note.Effects.Bend : null
                        };
                        notes.Add(triggerable);
                        lastNoteOnString[note.StringIndex] = triggerable;
                    }
                }
            }
            notes.Sort((a, b) => a.Onset.CompareTo(b.Onset));
        }

        /// <summary>Follows the playback cursor; set once a frame.</summary>
        public void SetPlaybackPosition(TimeSpan position)
        {
            if (!DoPlay || notes == null || midiPlayer == null)
            {
                return;
            }
            if (position == prevPlaybackPos)
            {
                return;
            }
            // Going back restarts the scan; notes already behind the cursor are skipped, not played.
            if (position < prevPlaybackPos)
            {
                nextNoteIndex = 0;
            }
            while (nextNoteIndex < notes.Count && notes[nextNoteIndex].Onset < position)
            {
                nextNoteIndex++;
            }
            double speedInverse = Instance.GetExerciseAudioTrack().PlaybackSpeedInverse;
            while (nextNoteIndex < notes.Count && notes[nextNoteIndex].Onset < position + LookAhead)
            {
                TriggerableNote note = notes[nextNoteIndex];
                TimeSpan relativeStart = (note.Onset - position).ScaleBy(speedInverse);
                TimeSpan duration = note.Duration.ScaleBy(speedInverse);
                midiPlayer.PlayMidiNote(note.Voice, note.MidiNote + MidiTransposeSemitones, relativeStart, duration, TrackVolume);
                if (note.Bend != null)
                {
                    StartCoroutine(ChangeBendPitchWhilePlaying(midiPlayer, note.Voice, note.Bend, (float)relativeStart.TotalSeconds, (float)duration.TotalSeconds));
                }
                nextNoteIndex++;
            }
            prevPlaybackPos = position;
        }

        /// <summary>
        /// Bends a voice while its note sounds: waits for the note's start, then follows the bend's
        /// points (positions 0 to 60 over the note's length, values in 1/50 semitone), easing
        /// linearly between them, and returns the voice to its pitch at the end.
        /// </summary>
        public static IEnumerator ChangeBendPitchWhilePlaying(PolyphonicBendSynth synth, int voice, Bend bend, float startSeconds, float durationSeconds)
        {
            if (startSeconds > 0f)
            {
                yield return new WaitForSeconds(startSeconds);
            }
            BendPoint[] points = bend.Points;
            if (points == null || points.Length == 0 || durationSeconds <= 0f)
            {
                yield break;
            }
            float elapsed = 0f;
            while (elapsed < durationSeconds)
            {
                float position = elapsed / durationSeconds * 60f;
                synth.PitchBend(voice, SemitonesAt(points, position));
                yield return null;
                elapsed += Time.deltaTime;
            }
            synth.PitchBend(voice, 0f);
        }

        /// <summary>The bend in semitones at a position (0 to 60) of the note.</summary>
        private static float SemitonesAt(BendPoint[] points, float position)
        {
            if (position <= points[0].Position)
            {
                return points[0].Value.ConvertGpBendValueToSemitones();
            }
            for (int i = 1; i < points.Length; i++)
            {
                if (position <= points[i].Position)
                {
                    float span = points[i].Position - points[i - 1].Position;
                    float t = span > 0f ? (position - points[i - 1].Position) / span : 1f;
                    return Mathf.Lerp(points[i - 1].Value.ConvertGpBendValueToSemitones(), points[i].Value.ConvertGpBendValueToSemitones(), t);
                }
            }
            return points[points.Length - 1].Value.ConvertGpBendValueToSemitones();
        }

        private void OnDestroy()
        {
            if (midiPlayer != null)
            {
                midiPlayer.Dispose();
                midiPlayer = null;
            }
        }
    }
}

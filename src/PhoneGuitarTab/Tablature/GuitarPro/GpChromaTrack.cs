// Part of the game's Guitar Pro model: a track seen by the chroma analysis (ChromaSources.ITrack).
using System.Collections.Generic;
using ChromaSources;
using MusicScore;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    public class GpChromaTrack : ITrack
    {
        /// <summary>
        /// Durations are converted to these ticks and divided back into quarters, so an eighth note
        /// gives 1680 / 3360 = 0.5.
        /// </summary>
        private const int TicksPerQuarter = 3360;

        private readonly GpFile _file;
        private readonly int _trackIndex;

        public GpChromaTrack(GpFile file, int trackIndex)
        {
            _file = file;
            _trackIndex = trackIndex;
        }

        public bool HasChroma()
        {
            // Drum tracks report no chroma; NotesForMeasure itself does not check this flag.
            return !_file.Body.Tracks[_trackIndex].IsDrumsTrack;
        }

        /// <summary>The notes of the first voice; onsets and durations in quarter notes, a rest beat gives one silent note.</summary>
        public IEnumerable<INote> NotesForMeasure(int measure)
        {
            Track track = _file.Body.Tracks[_trackIndex];
            float onset = 0f;
            foreach (Beat beat in GuitarProFileTool.GetBeatsFromMeasure(_file.Body, _trackIndex, measure))
            {
                // Only voice 0 counts, and only its beats advance the onset; second-voice beats
                // are skipped without moving time.
                if (beat.Voice != 0)
                {
                    continue;
                }
                float duration = (float)GuitarProToMusicScoreConverter.ToNotationDuration(beat).ToTicks(TicksPerQuarter) / TicksPerQuarter;
                if (beat.RestBit || beat.EmptyBit || beat.Notes.Length == 0)
                {
                    // A rest, an empty beat or a beat with no notes still keeps time, with
                    // amplitude 0.
                    yield return new ChromaNote(onset, duration, 0f, PitchClass.C);
                }
                else
                {
                    foreach (Note note in beat.Notes)
                    {
                        // String tuning plus capo plus fret: tuning 40, capo 2 and fret 3 give
                        // note 45. All notes of a beat share its onset and duration.
                        int midi = track.StringTuning[note.StringIndex] + track.CapoHeight + note.FretNumber;
                        yield return new ChromaNote(onset, duration, 1f, MusicScore.Utilities.MidiNoteToPitchClass(midi));
                    }
                }
                // Onsets restart at 0 for each measure, so they are relative to the start of the
                // measure.
                onset += duration;
            }
        }

        private class ChromaNote : INote
        {
            public ChromaNote(float onset, float duration, float amplitude, PitchClass pitchClass)
            {
                Onset = onset;
                Duration = duration;
                Amplitude = amplitude;
                PitchClass = pitchClass;
            }

            public float Onset { get; private set; }
            public float Duration { get; private set; }
            public float Amplitude { get; private set; }
            public PitchClass PitchClass { get; private set; }
        }
    }
}

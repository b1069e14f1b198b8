using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace Analysis
{
    /// <summary>
    /// Transcription result for one target: notes with the estimated key signature.
    /// </summary>
    public class EstimatedNotes
    {
        /// <summary>
        /// Which type of notes was being looked for.
        /// </summary>
        public enum TranscriptionTarget
        {
            Melody,
            Bass
        }

        public class Note
        {
            public readonly TimeRange Position;

            /// <summary>
            /// Note's pitch in MIDI (semitone) scale.
            /// Accident information is not included, so for example, C# and Db are both 61 but enharmonic notes A and B# would be 69 and 72.
            /// http://newt.phys.unsw.edu.au/jw/notes.html
            /// </summary>
            public readonly int MidiPitch;

            public Note(int midiPitch, TimeSpan start, TimeSpan end)
            {
                Position = TimeRange.FromStartAndEnd(start, end);
                MidiPitch = midiPitch;
            }
        }

        public readonly TranscriptionTarget Target;

        /// <summary>
        /// Parsed estimated key in circle of fifths: Ranges from -7 to 7, negative values being flat and positive sharp.
        /// For MIDI transducers there's no key estimation so the value will always be 0.
        /// </summary>
        public readonly int Key;

        /// <summary>
        /// Estimated notes: A lists containing the estimated notes.
        /// </summary>
        public readonly List<Note> Notes;

        /// <summary>
        /// A null note list counts as having no notes.
        /// </summary>
        public bool HasNotes(int minimumCount = 1)
        {
            if (Notes != null)
            {
                return Notes.Count >= minimumCount;
            }
            return false;
        }

        public EstimatedNotes(TranscriptionTarget target, int key, List<Note> notes)
        {
            Target = target;
            Key = key;
            Notes = notes;
        }
    }
}

namespace MusicScore
{
    using MusicXMLUtils.Structure;
    using MusicXMLUtils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Versioning;
    using System.Xml.Schema;
    using UnityEngine;

    [Serializable]
    public class Note : MeasureTickable, IStaffIndexable
    {
        public new readonly MusicXMLUtils.Structure.Note XmlNote;

        public readonly Pitch NotePitch;

        public readonly bool Rest;

        public readonly bool FullMeasureRest;

        public readonly Connection HammerOn;

        public readonly Connection PullOff;

        public readonly Connection Slide;

        [NonSerialized]
        public object EvaluatorData;

        /// <summary>Which hand plays the note on a piano (set by the exercise preprocessing).</summary>
        public enum PianoHand { Left, Right }

        public PianoHand PianoHandInUsed { get; set; }

        /// <summary>Whether the hand has to move to a new position for this note (shown with the note).</summary>
        public bool ShowNoteHandChange { get; set; }

        public readonly Grace Grace;

        public readonly bool Chord;

        public readonly int Voice;

        public readonly NotationDuration GraphicDuration;

        public readonly StringAndFret StringAndFret;

        public readonly List<string> Directions;

        public Note(MusicXMLUtils.Structure.Note mocked, int? divisionsPerQuarter = null, List<string> directions = null)
            : base(0, mocked.Duration())
        {
            this.XmlNote = mocked;
            this.NotePitch = mocked.Pitch();
            var rest = mocked.Rest();
            if (rest != null)
            {
                this.Rest = true;
                // A rest counts as full-measure only when the measure attribute is both present
                // and set to yes.
                this.FullMeasureRest = rest.MeasureSpecified && rest.Measure == YesNo.Yes;
            }
            this.Chord = mocked.InChord();
            this.HammerOn = mocked.HammerOn();
            this.PullOff = mocked.PullOff();
            this.Slide = mocked.Slide();
            this.Grace = mocked.Grace();
            this.Staff = mocked.StaffIndex();
            this.Voice = mocked.Voice();
            // With no notated type, the displayed duration can only be worked out from ticks, and
            // only when divisions per quarter is known; otherwise GraphicDuration stays null
            // unless the full-measure rest case below sets it.
            if (mocked.Type == null)
            {
                if (divisionsPerQuarter.HasValue)
                {
                    this.GraphicDuration = NotationDuration.FromTicks(this.Duration, divisionsPerQuarter.Value);
                }
            }
            else
            {
                this.GraphicDuration = new NotationDuration(mocked.Type.Value, mocked.DotCount(), mocked.TimeModification);
            }

            // A whole-measure rest with no type and no usable tick conversion is still drawn with
            // a whole-rest symbol, whatever the measure's real length.
            if (this.GraphicDuration == null && this.FullMeasureRest)
            {
                this.GraphicDuration = new NotationDuration(NoteTypeValue.Whole);
            }

            this.Ties = mocked.Ties().ToList();
            this.StringAndFret = mocked.GetStringAndFret();
            var tempFinger = mocked.GetFingerings().FirstOrDefault();
            // Only the first fingering is kept; any others on the note are ignored.
            this.Finger = tempFinger == null ? (Fingering?)null : tempFinger.GetFingering();
            this.Bend = BendFactory.Create(mocked.GetBends().ToList());
            this.Directions = directions;
        }

        public Accidental NoteAccidental { get { return this.XmlNote.Accidental; } }

        public Lyric[] Lyrics { get { return this.XmlNote.Lyric; } }

        public StemValue? NoteStem { get { return this.XmlNote.Stem == null ? (StemValue?)null : this.XmlNote.Stem.Value; } }

        public Notehead Head { get { return this.XmlNote.Notehead; } }

        /// <summary>
        /// A list of all the Ties that this note is a part of (ties can have two elements, although the num of elements should never be more than 2).
        /// </summary>
        public List<Tie> Ties { get; set; }

        public PhoneGuitarTab.Tablature.GuitarPro.Bend Bend { get; internal set; }

        public Beam[] Beams { get { return this.XmlNote.Beam; } }

        public int Staff { get; }

        public Fingering? Finger { get; set; }

        public ScoreRegion ScoreRegion { get; set; }

        /// <summary>
        /// checks if the note is part of a beam, if it is a part of the beam type, if it isn't will return false.
        /// </summary>
        /// <param name="beamLevel">is the index in the beam array, starting from 1. For more information about beam index see <see cref="Beams"/></param>
        /// <param name="beam_type">the beam value to check</param>
        /// <returns></returns>
        public bool DoesContainBeamType(int beamLevel, BeamValue beam_type)
        {
            // beamLevel counts from 1; zero or less gives an index below the array's start.
            int beam_i = beamLevel - 1;
            if (this.Beams == null || beam_i >= this.Beams.Length || this.Beams[beam_i] == null)
            {
                return false;
            }
            else
            {
                return this.Beams[beam_i].Value == beam_type;
            }
        }

        /// <summary>
        /// gets the first note tied to this note from the start or end.
        /// </summary>
        /// <param name="fromStart"></param>
        /// <returns></returns>
        public Note GetAdjacentTiedNote(bool fromStart)
        {
            if (this.Ties == null)
            {
                return null;
            }
            // Only the first tie of the requested type is followed.
            var edge = fromStart ? StartStop.Start : StartStop.Stop;
            foreach (var tie in this.Ties)
            {
                if (tie.Type == edge)
                {
                    return tie.TiedNote;
                }
            }
            return null;
        }

        /// <summary>
        /// returns the chain of notes tied to this note, following the ties in one direction
        /// </summary>
        /// <param name="fromStart">this parameter is important when working with notes with multiple ties</param>
        /// <returns>the tied notes following this note</returns>
        public IEnumerable<Note> GetAdjacentTiedNotes(bool fromStart)
        {
            // Each note reached is asked for its next tie in the same direction, so the chain
            // stops at the first note with no matching tie. The sequence is lazy and is walked
            // again on each enumeration.
            for (var cur = this.GetAdjacentTiedNote(fromStart); cur != null; cur = cur.GetAdjacentTiedNote(fromStart))
            {
                yield return cur;
            }
        }

        /// <summary>
        /// get the steps from staff center line, based on note pitch and shifts
        /// </summary>
        /// <returns></returns>
        public int? GetPitchStepsFromStaffCenterLine()
        {
            // Null is returned when the note has no measure or no pitch, which includes rests.
            if (this.ParentMeasure == null || this.NotePitch == null)
            {
                return null;
            }

            //clef steps
            var clef = this.ParentMeasure.GetActiveClefAtTick(this.OnsetTick, this.Staff);
            var centerPitch = clef.GetStaffCenterLinePitch();
            if (centerPitch == null)
            {
                return null;
            }

            // The result is the pitch's step distance from the clef's center-line pitch, plus the
            // octave shift's steps when a shift is active.
            int steps = this.NotePitch.StepDifferenceTo(centerPitch);

            //octave shift steps
            var octaveShift = this.ParentMeasure.GetActiveOctaveShiftAtTick(this.OnsetTick, this.Staff);
            if (octaveShift != null)
            {
                steps += octaveShift.ShiftInSteps();
            }

            return steps;
        }

        public int GetDotStepsFromStaffCenterLine()
        {
            // Rests always put their dot one step above the center line, whatever their position.
            if (this.Rest)
            {
                return 1;
            }

            // When no pitch position can be found, the dot falls back to one step above the center
            // line.
            int dos = 1;
            var steps = this.GetPitchStepsFromStaffCenterLine();
            if (steps.HasValue)
            {
                dos = steps.Value;
                // Staff positions with an even step count fall on a line, so the dot is moved up
                // one step into the space above; for example, 2 steps from the center line gives a
                // dot at 3, while 3 stays at 3.
                if (dos % 2 == 0)
                {
                    dos++;
                }
            }

            return dos;
        }

        public bool IsOnsettingNoteByTies()
        {
            if (this.Ties == null)
            {
                return true;
            }

            // A note that ends a tie continues an earlier sound, so only notes with no stop tie
            // begin a new onset; a note with no tie list counts as an onset.
            bool isTieToken = this.Ties.Any(m => m.Type == StartStop.Stop);
            return !isTieToken;
        }

        public TimeSpan TiedAudioEndTimeSeconds()
        {
            var lastTiedNote = Utilities.FindLastTiedNote(this, true);
            // The sound lasts until the end of the last tied note, or this note's own end when
            // there is none.
            return lastTiedNote != null ? lastTiedNote.AudioEnd : this.AudioEnd;
        }

        public bool IsLyricsLineEndNote()
        {
            // A breath mark among the articulations marks the end of a lyric line.
            return MusicXmlExtensions.GetNotationItems(this.XmlNote)
                .OfType<Articulations>().SelectMany(m => m.Items).OfType<BreathMark>().Any();
        }

        public class RoundedMidiPitchComparer : IEqualityComparer<Note>
        {
            public static readonly RoundedMidiPitchComparer Instance = new RoundedMidiPitchComparer();

            /// <summary>
            /// Notes are equal when their rounded MIDI pitches match, so enharmonic spellings
            /// collapse into one. Both notes need a pitch, so rests cannot be compared.
            /// </summary>
            public bool Equals(Note x, Note y)
            {
                return x.NotePitch.GetRoundedMidiPitch() == y.NotePitch.GetRoundedMidiPitch();
            }

            public int GetHashCode(Note obj)
            {
                return obj.NotePitch.GetRoundedMidiPitch();
            }
        }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Linq;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;clef&gt; element, with the clefs the game creates.</summary>
    public class Clef
    {
        /// <summary>Open strings below this MIDI note (C2) are read as a bass instrument.</summary>
        private const int LowestTrebleInstrumentNote = 36;

        /// <summary>Open strings from this MIDI note (G3) up sound as written on a treble staff.</summary>
        private const int LowestUntransposedTrebleNote = 55;

        [XmlElement("sign")]
        public ClefSign Sign { get; set; }

        [XmlElement("line")]
        public int Line { get; set; }

        [XmlIgnore]
        public bool LineSpecified
        {
            get { return Line != 0; }
            set { }
        }

        [XmlElement("clef-octave-change")]
        public int OctaveChange { get; set; }

        [XmlIgnore]
        public bool OctaveChangeSpecified
        {
            get { return OctaveChange != 0; }
            set { }
        }

        [XmlAttribute("number")]
        public string Number { get; set; }

        public static Clef CreateTrebleClef()
        {
            return new Clef { Sign = ClefSign.G, Line = 2 };
        }

        public static Clef CreateBassClef()
        {
            return new Clef { Sign = ClefSign.F, Line = 4 };
        }

        /// <summary>The guitar's treble clef: sounds an octave lower than written.</summary>
        public static Clef CreateGuitarTrebleClef()
        {
            return new Clef { Sign = ClefSign.G, Line = 2, OctaveChange = -1 };
        }

        /// <summary>The bass guitar's bass clef: sounds an octave lower than written.</summary>
        public static Clef CreateBassGuitarClef()
        {
            return new Clef { Sign = ClefSign.F, Line = 4, OctaveChange = -1 };
        }

        public static Clef CreateTabClef()
        {
            return new Clef { Sign = ClefSign.TAB, Line = 5 };
        }

        public static Clef CreatePercussionClef()
        {
            return new Clef { Sign = ClefSign.Percussion, Line = 3 };
        }

        /// <summary>
        /// The standard-notation clef for a fretted instrument: bass clef for bass tunings, and a
        /// treble clef otherwise; both sound an octave lower than written unless the lowest open
        /// string is high (ukulele).
        /// </summary>
        public static Clef GuessClefBasedOnTuning(MusicScore.StringTuning tuning)
        {
            int lowest = tuning.OpenStringMidiNotes.Min();
            Clef clef = lowest < LowestTrebleInstrumentNote ? CreateBassClef() : CreateTrebleClef();
            if (lowest < LowestUntransposedTrebleNote)
            {
                clef.OctaveChange = -1;
            }
            return clef;
        }
    }
}

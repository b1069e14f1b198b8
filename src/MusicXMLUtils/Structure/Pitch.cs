// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;pitch&gt; element: step, alteration in semitones and octave (C4 is middle C).</summary>
    public class Pitch
    {
        public Pitch()
        {
        }

        public Pitch(Step step, int octave, decimal alter = 0m)
        {
            Step = step;
            Octave = octave;
            Alter = alter;
        }

        [XmlElement("step")]
        public Step Step { get; set; }

        [XmlElement("alter")]
        public decimal Alter { get; set; }

        /// <summary>An alteration of 0 is left out of the document.</summary>
        [XmlIgnore]
        public bool AlterSpecified
        {
            get { return Alter != 0m; }
            set { }
        }

        [XmlElement("octave")]
        public int Octave { get; set; }

        [XmlIgnore]
        public string OctaveStr
        {
            get { return Octave.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>A &lt;staff-tuning&gt; line: the open pitch of one string, line 1 being the lowest.</summary>
    public class StaffTuning
    {
        [XmlElement("tuning-step")]
        public Step TuningStep { get; set; }

        [XmlElement("tuning-alter")]
        public decimal TuningAlter { get; set; }

        [XmlIgnore]
        public bool TuningAlterSpecified { get; set; }

        [XmlElement("tuning-octave")]
        public string TuningOctave { get; set; }

        [XmlAttribute("line")]
        public string Line { get; set; }
    }
}

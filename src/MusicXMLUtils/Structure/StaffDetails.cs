// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>&lt;staff-details&gt;: staff lines, string tunings and capo of a tablature staff.</summary>
    public class StaffDetails
    {
        [XmlElement("staff-lines")]
        public string StaffLines { get; set; }

        [XmlElement("staff-tuning")]
        public StaffTuning[] StaffTuning { get; set; }

        [XmlElement("capo")]
        public string Capo { get; set; }

        [XmlAttribute("number")]
        public string Number { get; set; }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;attributes&gt; element of a measure.</summary>
    public class Attributes
    {
        [XmlElement("divisions")]
        public decimal Divisions { get; set; }

        [XmlIgnore]
        public bool DivisionsSpecified { get; set; }

        [XmlElement("key")]
        public Key[] Key { get; set; }

        [XmlElement("time")]
        public Time[] Time { get; set; }

        [XmlElement("staves")]
        public string Staves { get; set; }

        [XmlElement("clef")]
        public Clef[] Clef { get; set; }

        [XmlElement("staff-details")]
        public StaffDetails[] StaffDetails { get; set; }
    }
}

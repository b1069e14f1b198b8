// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;bend&gt; technical: bend-alter in semitones, optionally a pre-bend or release, and where in the note it happens (first-beat/last-beat in percent).</summary>
    public class Bend
    {
        [XmlElement("bend-alter")]
        public decimal BendAlter { get; set; }

        [XmlElement("pre-bend", typeof(Empty))]
        [XmlElement("release", typeof(Empty))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType1 ItemElementName { get; set; }

        [XmlAttribute("first-beat")]
        public decimal FirstBeat { get; set; }

        [XmlIgnore]
        public bool FirstBeatSpecified { get; set; }

        [XmlAttribute("last-beat")]
        public decimal LastBeat { get; set; }

        [XmlIgnore]
        public bool LastBeatSpecified { get; set; }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>A &lt;score-instrument&gt; of a part.</summary>
    public class ScoreInstrument
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("instrument-name")]
        public string InstrumentName { get; set; }
    }
}

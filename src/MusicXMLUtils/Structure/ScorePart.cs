// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>A &lt;score-part&gt; of the part list.</summary>
    public class ScorePart
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("part-name")]
        public PartName PartName { get; set; }

        [XmlElement("score-instrument")]
        public ScoreInstrument[] ScoreInstrument { get; set; }

        [XmlElement("midi-instrument")]
        public MidiInstrument[] MidiInstrument { get; set; }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>A &lt;midi-instrument&gt; of a part: channel, program (1-128), unpitched note, volume and pan.</summary>
    public class MidiInstrument
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("midi-channel")]
        public string MidiChannel { get; set; }

        [XmlElement("midi-program")]
        public string MidiProgram { get; set; }

        [XmlElement("midi-unpitched")]
        public string MidiUnpitched { get; set; }

        [XmlElement("volume")]
        public decimal Volume { get; set; }

        [XmlIgnore]
        public bool VolumeSpecified { get; set; }

        [XmlElement("pan")]
        public decimal Pan { get; set; }

        [XmlIgnore]
        public bool PanSpecified { get; set; }
    }
}

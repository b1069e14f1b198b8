// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;metronome&gt; mark: beat unit, its dots and the per-minute value.</summary>
    public class Metronome
    {
        [XmlElement("beat-unit", typeof(NoteTypeValue))]
        [XmlElement("beat-unit-dot", typeof(Empty))]
        [XmlElement("per-minute", typeof(PerMinute))]
        public object[] Items { get; set; }
    }
}

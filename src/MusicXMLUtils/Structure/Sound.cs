// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;sound&gt; element; tempo is in quarter notes per minute.</summary>
    public class Sound
    {
        [XmlAttribute("tempo")]
        public decimal Tempo { get; set; }

        [XmlIgnore]
        public bool TempoSpecified { get; set; }
    }
}

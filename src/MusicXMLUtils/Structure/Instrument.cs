// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;instrument&gt; element of a note: the id of a score instrument of its part.</summary>
    public class Instrument
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
    }
}

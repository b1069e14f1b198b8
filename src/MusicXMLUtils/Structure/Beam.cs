// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;beam&gt; element; number counts beam levels from 1.</summary>
    public class Beam
    {
        [XmlAttribute("number")]
        public string Number { get; set; }

        [XmlText]
        public BeamValue Value { get; set; }
    }
}

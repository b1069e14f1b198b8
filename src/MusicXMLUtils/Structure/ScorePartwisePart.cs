// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>A &lt;part&gt; of a partwise score: its measures.</summary>
    public class ScorePartwisePart
    {
        [XmlElement("measure")]
        public List<ScorePartwisePartMeasure> Measure { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }
    }
}

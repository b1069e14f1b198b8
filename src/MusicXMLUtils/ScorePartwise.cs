// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;
using MusicXMLUtils.Structure;

namespace MusicXMLUtils
{
    /// <summary>The &lt;score-partwise&gt; document: title, part list and parts.</summary>
    [XmlRoot("score-partwise", Namespace = "")]
    public class ScorePartwise
    {
        [XmlElement("movement-title")]
        public string MovementTitle { get; set; }

        [XmlElement("part-list")]
        public PartList PartList { get; set; }

        [XmlElement("part")]
        public ScorePartwisePart[] Part { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;part-list&gt; of a score.</summary>
    public class PartList
    {
        [XmlElement("score-part", typeof(ScorePart))]
        public object[] Items { get; set; }
    }
}

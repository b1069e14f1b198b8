// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;articulations&gt; notation; a breath mark ends a lyric line.</summary>
    public class Articulations
    {
        [XmlElement("breath-mark", typeof(BreathMark))]
        public object[] Items { get; set; }
    }
}

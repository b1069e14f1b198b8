// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;slide&gt; notation.</summary>
    public class Slide
    {
        [XmlAttribute("type")]
        public StartStop Type { get; set; }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;tied&gt; notation (display).</summary>
    public class Tied
    {
        [XmlAttribute("type")]
        public StartStopContinue Type { get; set; }
    }
}

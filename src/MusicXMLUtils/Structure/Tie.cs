// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;tie&gt; element of a note (sound).</summary>
    public class Tie
    {
        [XmlAttribute("type")]
        public StartStop Type { get; set; }
    }
}

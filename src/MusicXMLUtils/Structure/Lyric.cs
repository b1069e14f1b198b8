// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;lyric&gt; element of a note.</summary>
    public class Lyric
    {
        [XmlAttribute("number")]
        public string Number { get; set; }

        [XmlElement("syllabic")]
        public string Syllabic { get; set; }

        [XmlElement("text")]
        public string Text { get; set; }
    }
}

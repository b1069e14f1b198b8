// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;hammer-on&gt; and &lt;pull-off&gt; technicals; the text is the letter shown (H or P).</summary>
    public class HammerOnPullOff
    {
        [XmlAttribute("type")]
        public StartStop Type { get; set; }

        [XmlAttribute("number")]
        public string Number { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}

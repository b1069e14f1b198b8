// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;octave-shift&gt; direction: up/down/stop and its size (8 or 15).</summary>
    public class OctaveShift
    {
        public OctaveShift()
        {
            Size = "8";
        }

        [XmlAttribute("type")]
        public UpDownStopContinue Type { get; set; }

        [XmlAttribute("number")]
        public string Number { get; set; }

        [XmlAttribute("size")]
        public string Size { get; set; }
    }
}

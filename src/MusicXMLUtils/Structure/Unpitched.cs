// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;unpitched&gt; element of a percussion note: where it sits on the staff.</summary>
    public class Unpitched
    {
        [XmlElement("display-step")]
        public Step DisplayStep { get; set; }

        [XmlElement("display-octave")]
        public string DisplayOctave { get; set; }
    }
}

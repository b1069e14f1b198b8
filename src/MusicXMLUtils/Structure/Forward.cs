// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;forward&gt; element: moves the measure cursor on by duration divisions.</summary>
    public class Forward
    {
        [XmlElement("duration")]
        public decimal Duration { get; set; }

        [XmlElement("voice")]
        public string Voice { get; set; }

        [XmlElement("staff")]
        public string Staff { get; set; }
    }
}

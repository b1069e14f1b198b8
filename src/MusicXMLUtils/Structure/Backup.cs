// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;backup&gt; element: moves the measure cursor back by duration divisions.</summary>
    public class Backup
    {
        [XmlElement("duration")]
        public decimal Duration { get; set; }
    }
}

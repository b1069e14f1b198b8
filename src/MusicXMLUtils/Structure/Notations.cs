// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>A &lt;notations&gt; element of a note.</summary>
    public class Notations
    {
        [XmlElement("tied", typeof(Tied))]
        [XmlElement("slide", typeof(Slide))]
        [XmlElement("technical", typeof(Technical))]
        [XmlElement("articulations", typeof(Articulations))]
        public List<object> Items { get; set; }
    }
}

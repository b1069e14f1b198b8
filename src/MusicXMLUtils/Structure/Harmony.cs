// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;harmony&gt; element: a chord symbol.</summary>
    public class Harmony
    {
        /// <summary>The root (or function) of the chord.</summary>
        [XmlElement("root", typeof(Root))]
        public object[] Items { get; set; }

        [XmlElement("kind")]
        public Kind[] Kind { get; set; }

        [XmlElement("bass")]
        public Bass[] Bass { get; set; }

        [XmlElement("degree")]
        public Degree[] Degree { get; set; }

        [XmlElement("staff")]
        public string Staff { get; set; }
    }
}

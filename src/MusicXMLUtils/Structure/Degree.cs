// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>A &lt;degree&gt; added to, altered in or taken from a harmony.</summary>
    public class Degree
    {
        [XmlElement("degree-value")]
        public DegreeValue DegreeValue { get; set; }

        [XmlElement("degree-alter")]
        public DegreeAlter DegreeAlter { get; set; }

        [XmlElement("degree-type")]
        public DegreeType DegreeType { get; set; }
    }
}

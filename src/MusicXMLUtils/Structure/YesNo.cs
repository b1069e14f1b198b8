// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>MusicXML yes/no attribute values.</summary>
    public enum YesNo
    {
        [XmlEnum("yes")]
        Yes,
        [XmlEnum("no")]
        No,
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>How a harmony degree changes the chord.</summary>
    public enum DegreeTypeValue
    {
        [XmlEnum("add")]
        Add,
        [XmlEnum("alter")]
        Alter,
        [XmlEnum("subtract")]
        Subtract,
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Stem directions.</summary>
    public enum StemValue
    {
        [XmlEnum("down")]
        Down,
        [XmlEnum("up")]
        Up,
        [XmlEnum("double")]
        Double,
        [XmlEnum("none")]
        None,
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Clef signs.</summary>
    public enum ClefSign
    {
        [XmlEnum("G")]
        G,
        [XmlEnum("F")]
        F,
        [XmlEnum("C")]
        C,
        [XmlEnum("percussion")]
        Percussion,
        [XmlEnum("TAB")]
        TAB,
        [XmlEnum("jianpu")]
        Jianpu,
        [XmlEnum("none")]
        None,
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Time signature symbols.</summary>
    public enum TimeSymbol
    {
        [XmlEnum("common")]
        Common,
        [XmlEnum("cut")]
        Cut,
        [XmlEnum("single-number")]
        SingleNumber,
        [XmlEnum("note")]
        Note,
        [XmlEnum("dotted-note")]
        DottedNote,
        [XmlEnum("normal")]
        Normal,
    }
}

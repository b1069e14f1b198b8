// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Accidental signs.</summary>
    public enum AccidentalValue
    {
        [XmlEnum("sharp")]
        Sharp,
        [XmlEnum("natural")]
        Natural,
        [XmlEnum("flat")]
        Flat,
        [XmlEnum("double-sharp")]
        DoubleSharp,
        [XmlEnum("sharp-sharp")]
        SharpSharp,
        [XmlEnum("flat-flat")]
        FlatFlat,
        [XmlEnum("natural-sharp")]
        NaturalSharp,
        [XmlEnum("natural-flat")]
        NaturalFlat,
        [XmlEnum("quarter-flat")]
        QuarterFlat,
        [XmlEnum("quarter-sharp")]
        QuarterSharp,
        [XmlEnum("three-quarters-flat")]
        ThreeQuartersFlat,
        [XmlEnum("three-quarters-sharp")]
        ThreeQuartersSharp,
    }
}

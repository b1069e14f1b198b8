// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Graphic note values, ordered from shorter to longer with consecutive numbers (beam counts and fractions rely on that).</summary>
    public enum NoteTypeValue
    {
        [XmlEnum("1024th")]
        Item1024th,
        [XmlEnum("512th")]
        Item512th,
        [XmlEnum("256th")]
        Item256th,
        [XmlEnum("128th")]
        Item128th,
        [XmlEnum("64th")]
        Item64th,
        [XmlEnum("32nd")]
        Item32nd,
        [XmlEnum("16th")]
        Item16th,
        [XmlEnum("eighth")]
        Eighth,
        [XmlEnum("quarter")]
        Quarter,
        [XmlEnum("half")]
        Half,
        [XmlEnum("whole")]
        Whole,
        [XmlEnum("breve")]
        Breve,
        [XmlEnum("long")]
        Long,
        [XmlEnum("maxima")]
        Maxima,
    }
}

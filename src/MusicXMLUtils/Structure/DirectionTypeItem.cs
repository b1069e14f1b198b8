// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Names of the elements a direction-type holds in its Items.</summary>
    public enum DirectionTypeItem
    {
        [XmlEnum("rehearsal")]
        Rehearsal,
        [XmlEnum("segno")]
        Segno,
        [XmlEnum("words")]
        Words,
        [XmlEnum("coda")]
        Coda,
        [XmlEnum("metronome")]
        Metronome,
        [XmlEnum("octave-shift")]
        OctaveShift,
    }
}

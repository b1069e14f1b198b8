// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Names of the elements a time holds in its Items.</summary>
    public enum TimeItem
    {
        [XmlEnum("beats")]
        Beats,
        [XmlEnum("beat-type")]
        BeatType,
        [XmlEnum("senza-misura")]
        SenzaMisura,
    }
}

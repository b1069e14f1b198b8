// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Names of the elements a technical notation holds in its Items.</summary>
    public enum TechnicalItem
    {
        [XmlEnum("up-bow")]
        UpBow,
        [XmlEnum("down-bow")]
        DownBow,
        [XmlEnum("open-string")]
        OpenString,
        [XmlEnum("fingering")]
        Fingering,
        [XmlEnum("pluck")]
        Pluck,
        [XmlEnum("fret")]
        Fret,
        [XmlEnum("string")]
        String,
        [XmlEnum("hammer-on")]
        HammerOn,
        [XmlEnum("pull-off")]
        PullOff,
        [XmlEnum("bend")]
        Bend,
        [XmlEnum("tap")]
        Tap,
    }
}

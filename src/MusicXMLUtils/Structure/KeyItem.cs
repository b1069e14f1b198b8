// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Names of the elements a key holds in its Items.</summary>
    public enum KeyItem
    {
        [XmlEnum("cancel")]
        Cancel,
        [XmlEnum("fifths")]
        Fifths,
        [XmlEnum("mode")]
        Mode,
    }
}

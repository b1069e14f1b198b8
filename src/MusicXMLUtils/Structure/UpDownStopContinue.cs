// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The type of an octave shift.</summary>
    public enum UpDownStopContinue
    {
        [XmlEnum("up")]
        Up,
        [XmlEnum("down")]
        Down,
        [XmlEnum("stop")]
        Stop,
        [XmlEnum("continue")]
        Continue,
    }
}

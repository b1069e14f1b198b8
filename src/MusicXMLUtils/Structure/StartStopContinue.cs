// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>start/stop/continue values of tied notations.</summary>
    public enum StartStopContinue
    {
        [XmlEnum("start")]
        Start,
        [XmlEnum("stop")]
        Stop,
        [XmlEnum("continue")]
        Continue,
    }
}

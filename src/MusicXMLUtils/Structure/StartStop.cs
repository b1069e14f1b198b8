// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>start/stop values of ties, slides and hammer-ons.</summary>
    public enum StartStop
    {
        [XmlEnum("start")]
        Start,
        [XmlEnum("stop")]
        Stop,
    }
}

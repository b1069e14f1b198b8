// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The diatonic step of a pitch, in scale order from C so that step arithmetic follows the staff.</summary>
    public enum Step
    {
        [XmlEnum("C")]
        C,
        [XmlEnum("D")]
        D,
        [XmlEnum("E")]
        E,
        [XmlEnum("F")]
        F,
        [XmlEnum("G")]
        G,
        [XmlEnum("A")]
        A,
        [XmlEnum("B")]
        B,
    }
}

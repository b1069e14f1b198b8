// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Which of pre-bend/release a bend carries in Item.</summary>
    public enum ItemChoiceType1
    {
        [XmlEnum("pre-bend")]
        PreBend,
        [XmlEnum("release")]
        Release,
    }
}

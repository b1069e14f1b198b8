// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Names of the choice elements a note holds in its Items.</summary>
    public enum NoteItem
    {
        [XmlEnum("chord")]
        Chord,
        [XmlEnum("cue")]
        Cue,
        [XmlEnum("grace")]
        Grace,
        [XmlEnum("pitch")]
        Pitch,
        [XmlEnum("unpitched")]
        Unpitched,
        [XmlEnum("rest")]
        Rest,
        [XmlEnum("duration")]
        Duration,
        [XmlEnum("tie")]
        Tie,
    }
}

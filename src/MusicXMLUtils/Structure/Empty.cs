// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>An element with no content (chord, cue, pre-bend, release, beat-unit-dot).</summary>
    public class Empty
    {
    }
}

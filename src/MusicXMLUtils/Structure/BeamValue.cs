// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Beam values.</summary>
    public enum BeamValue
    {
        [XmlEnum("begin")]
        Begin,
        [XmlEnum("continue")]
        Continue,
        [XmlEnum("end")]
        End,
        [XmlEnum("forward hook")]
        ForwardHook,
        [XmlEnum("backward hook")]
        BackwardHook,
        /// <summary>No beam (never read from a file; the renderer skips it).</summary>
        NONE,
    }
}

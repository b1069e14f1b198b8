// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Notehead shapes.</summary>
    public enum NoteheadValue
    {
        /// <summary>
        /// The XML text is matched exactly. Several values contain a space, such as "inverted
        /// triangle", and the member name drops it.
        /// </summary>
        [XmlEnum("slash")]
        Slash,
        [XmlEnum("triangle")]
        Triangle,
        [XmlEnum("diamond")]
        Diamond,
        [XmlEnum("square")]
        Square,
        [XmlEnum("cross")]
        Cross,
        [XmlEnum("x")]
        X,
        [XmlEnum("circle-x")]
        CircleX,
        [XmlEnum("inverted triangle")]
        InvertedTriangle,
        [XmlEnum("arrow down")]
        ArrowDown,
        [XmlEnum("arrow up")]
        ArrowUp,
        [XmlEnum("slashed")]
        Slashed,
        [XmlEnum("back slashed")]
        BackSlashed,
        [XmlEnum("normal")]
        Normal,
        [XmlEnum("cluster")]
        Cluster,
        [XmlEnum("circle dot")]
        CircleDot,
        [XmlEnum("left triangle")]
        LeftTriangle,
        [XmlEnum("rectangle")]
        Rectangle,
        /// <summary>
        /// None is a notehead value of its own, read from the text none.
        /// </summary>
        [XmlEnum("none")]
        None,
        /// <summary>
        /// Do through Ti, together with FaUp, are the shape-note heads; like the others they match
        /// only these exact strings.
        /// </summary>
        [XmlEnum("do")]
        Do,
        [XmlEnum("re")]
        Re,
        [XmlEnum("mi")]
        Mi,
        [XmlEnum("fa")]
        Fa,
        [XmlEnum("fa up")]
        FaUp,
        [XmlEnum("so")]
        So,
        [XmlEnum("la")]
        La,
        [XmlEnum("ti")]
        Ti,
    }
}

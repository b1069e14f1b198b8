// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>Chord kinds in MusicXML order; Major comes first and Other/None last, so a loop from Major to Other covers every named kind.</summary>
    public enum KindValue
    {
        /// <summary>
        /// XmlSerializer reads and writes exactly these strings, not the member names. A kind text
        /// that isn't listed here makes deserialization fail.
        /// </summary>
        [XmlEnum("major")]
        Major,
        [XmlEnum("minor")]
        Minor,
        [XmlEnum("augmented")]
        Augmented,
        [XmlEnum("diminished")]
        Diminished,
        [XmlEnum("dominant")]
        Dominant,
        [XmlEnum("major-seventh")]
        MajorSeventh,
        [XmlEnum("minor-seventh")]
        MinorSeventh,
        [XmlEnum("diminished-seventh")]
        DiminishedSeventh,
        [XmlEnum("augmented-seventh")]
        AugmentedSeventh,
        [XmlEnum("half-diminished")]
        HalfDiminished,
        [XmlEnum("major-minor")]
        MajorMinor,
        [XmlEnum("major-sixth")]
        MajorSixth,
        [XmlEnum("minor-sixth")]
        MinorSixth,
        [XmlEnum("dominant-ninth")]
        DominantNinth,
        [XmlEnum("major-ninth")]
        MajorNinth,
        [XmlEnum("minor-ninth")]
        MinorNinth,
        /// <summary>
        /// These six members start in lowercase, so code must name them dominant11th, major11th and
        /// so on.
        /// </summary>
        [XmlEnum("dominant-11th")]
        dominant11th,
        [XmlEnum("major-11th")]
        major11th,
        [XmlEnum("minor-11th")]
        minor11th,
        [XmlEnum("dominant-13th")]
        dominant13th,
        [XmlEnum("major-13th")]
        major13th,
        [XmlEnum("minor-13th")]
        minor13th,
        [XmlEnum("suspended-second")]
        SuspendedSecond,
        [XmlEnum("suspended-fourth")]
        SuspendedFourth,
        /// <summary>
        /// The five chord names here are capitalized in the XML text as well, so a lowercase
        /// spelling in a file does not match.
        /// </summary>
        [XmlEnum("Neapolitan")]
        Neapolitan,
        [XmlEnum("Italian")]
        Italian,
        [XmlEnum("French")]
        French,
        [XmlEnum("German")]
        German,
        [XmlEnum("pedal")]
        Pedal,
        [XmlEnum("power")]
        Power,
        [XmlEnum("Tristan")]
        Tristan,
        [XmlEnum("other")]
        Other,
        [XmlEnum("none")]
        None,
    }
}

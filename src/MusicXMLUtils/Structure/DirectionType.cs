// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>A &lt;direction-type&gt;: words, rehearsal marks, metronome marks, octave shifts.</summary>
    public class DirectionType : ItemHolder<DirectionTypeItem>
    {
        [XmlElement("rehearsal", typeof(FormattedText))]
        [XmlElement("segno", typeof(Empty))]
        [XmlElement("words", typeof(FormattedText))]
        [XmlElement("coda", typeof(Empty))]
        [XmlElement("metronome", typeof(Metronome))]
        [XmlElement("octave-shift", typeof(OctaveShift))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public override object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public override DirectionTypeItem[] ItemsElementName { get; set; }
    }
}

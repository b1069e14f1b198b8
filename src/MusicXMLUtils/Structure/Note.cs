// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;note&gt; element. Chord, pitch/unpitched/rest, duration and tie are choice items in Items.</summary>
    public class Note : ItemHolder<NoteItem>
    {
        /// <summary>
        /// The element name of each Items entry is recorded in the matching ItemsElementName entry.
        /// Chord and cue both map to Empty, so only that name tells them apart. When writing, the
        /// two arrays must have the same length and the same order.
        /// </summary>
        [XmlElement("grace", typeof(Grace))]
        [XmlElement("chord", typeof(Empty))]
        [XmlElement("cue", typeof(Empty))]
        [XmlElement("pitch", typeof(Pitch))]
        [XmlElement("unpitched", typeof(Unpitched))]
        [XmlElement("rest", typeof(Rest))]
        [XmlElement("duration", typeof(decimal))]
        [XmlElement("tie", typeof(Tie))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public override object[] Items { get; set; }

        /// <summary>
        /// XmlIgnore keeps this array out of the XML; the serializer fills it while reading Items.
        /// </summary>
        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public override NoteItem[] ItemsElementName { get; set; }

        [XmlElement("instrument")]
        public Instrument Instrument { get; set; }

        [XmlElement("voice")]
        public string Voice { get; set; }

        [XmlElement("type")]
        public NoteType Type { get; set; }

        [XmlElement("dot")]
        public EmptyPlacement[] Dot { get; set; }

        [XmlElement("accidental")]
        public Accidental Accidental { get; set; }

        [XmlElement("time-modification")]
        public TimeModification TimeModification { get; set; }

        [XmlElement("stem")]
        public Stem Stem { get; set; }

        [XmlElement("notehead")]
        public Notehead Notehead { get; set; }

        [XmlElement("staff")]
        public string Staff { get; set; }

        [XmlElement("beam")]
        public Beam[] Beam { get; set; }

        /// <summary>
        /// Notations is a List while the other repeated elements are arrays; either way it takes
        /// every matching child element.
        /// </summary>
        [XmlElement("notations")]
        public List<Notations> Notations { get; set; }

        [XmlElement("lyric")]
        public Lyric[] Lyric { get; set; }
    }
}

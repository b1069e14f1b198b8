// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;time-modification&gt; element of a tuplet: actual notes in the time of normal notes.</summary>
    public class TimeModification
    {
        public TimeModification()
        {
        }

        public TimeModification(int actualNotes, int normalNotes)
        {
            ActualNotes = actualNotes;
            NormalNotes = normalNotes;
        }

        [XmlElement("actual-notes")]
        public int ActualNotes { get; set; }

        [XmlElement("normal-notes")]
        public int NormalNotes { get; set; }
    }
}

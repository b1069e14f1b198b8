// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;accidental&gt; element shown before a note.</summary>
    public class Accidental
    {
        public Accidental()
        {
        }

        public Accidental(AccidentalValue value)
        {
            Value = value;
        }

        [XmlText]
        public AccidentalValue Value { get; set; }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;kind&gt; of a harmony; text, when set, is how the kind is written.</summary>
    public class Kind
    {
        public Kind()
        {
        }

        public Kind(KindValue value)
        {
            Value = value;
        }

        [XmlAttribute("text")]
        public string Text { get; set; }

        [XmlText]
        public KindValue Value { get; set; }
    }
}

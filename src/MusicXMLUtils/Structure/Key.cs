// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;key&gt; element: fifths and mode as choice items.</summary>
    public class Key : ItemHolder<KeyItem>
    {
        [XmlElement("cancel", typeof(string))]
        [XmlElement("fifths", typeof(string))]
        [XmlElement("mode", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public override object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public override KeyItem[] ItemsElementName { get; set; }

        [XmlAttribute("number")]
        public string Number { get; set; }
    }
}

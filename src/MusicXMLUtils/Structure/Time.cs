// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;time&gt; element: beats and beat-type as choice items.</summary>
    public class Time : ItemHolder<TimeItem>
    {
        [XmlElement("beats", typeof(string))]
        [XmlElement("beat-type", typeof(string))]
        [XmlElement("senza-misura", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public override object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public override TimeItem[] ItemsElementName { get; set; }

        [XmlAttribute("number")]
        public string Number { get; set; }

        [XmlAttribute("symbol")]
        public TimeSymbol Symbol { get; set; }

        [XmlIgnore]
        public bool SymbolSpecified { get; set; }
    }
}

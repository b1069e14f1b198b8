// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;technical&gt; notation: string, fret, fingering, bends, hammer-ons, bowing marks.</summary>
    public class Technical : ItemHolder<TechnicalItem>
    {
        [XmlElement("up-bow", typeof(EmptyPlacement))]
        [XmlElement("down-bow", typeof(EmptyPlacement))]
        [XmlElement("open-string", typeof(EmptyPlacement))]
        [XmlElement("fingering", typeof(Fingering))]
        [XmlElement("pluck", typeof(PlacementText))]
        [XmlElement("fret", typeof(Fret))]
        [XmlElement("string", typeof(String))]
        [XmlElement("hammer-on", typeof(HammerOnPullOff))]
        [XmlElement("pull-off", typeof(HammerOnPullOff))]
        [XmlElement("bend", typeof(Bend))]
        [XmlElement("tap", typeof(PlacementText))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public override object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public override TechnicalItem[] ItemsElementName { get; set; }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;grace&gt; element of a grace note.</summary>
    public class Grace
    {
        [XmlAttribute("slash")]
        public YesNo Slash { get; set; }

        [XmlIgnore]
        public bool SlashSpecified { get; set; }
    }
}

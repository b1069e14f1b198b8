// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;rest&gt; element; measure="yes" marks a whole-measure rest.</summary>
    public class Rest
    {
        [XmlAttribute("measure")]
        public YesNo Measure { get; set; }

        [XmlIgnore]
        public bool MeasureSpecified { get; set; }
    }
}

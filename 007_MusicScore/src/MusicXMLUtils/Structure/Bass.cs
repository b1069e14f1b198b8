// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;bass&gt; of a slash chord.</summary>
    public class Bass
    {
        public Bass()
        {
        }

        public Bass(Step step, decimal alter)
        {
            BassStep = new BassStep { Value = step };
            BassAlter = new BassAlter { Value = alter };
        }

        public Bass(Bass reference) : this(reference.BassStep.Value, reference.BassAlter != null ? reference.BassAlter.Value : 0m)
        {
        }

        [XmlElement("bass-step")]
        public BassStep BassStep { get; set; }

        [XmlElement("bass-alter")]
        public BassAlter BassAlter { get; set; }
    }
}

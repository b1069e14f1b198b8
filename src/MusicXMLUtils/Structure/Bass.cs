// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;bass&gt; of a slash chord.</summary>
    public class Bass
    {
        /// <summary>An element without an alteration reads as alteration 0.</summary>
        public Bass()
        {
            BassAlter = new BassAlter();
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

        /// <summary>An alteration of 0 is left out of the document.</summary>
        [XmlIgnore]
        public bool BassAlterSpecified
        {
            get { return BassAlter != null && BassAlter.Value != 0m; }
            set { }
        }
    }
}

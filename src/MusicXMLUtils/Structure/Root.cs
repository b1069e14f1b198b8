// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;root&gt; of a harmony.</summary>
    public class Root
    {
        /// <summary>An element without an alteration reads as alteration 0.</summary>
        public Root()
        {
            RootAlter = new RootAlter();
        }

        public Root(Step step, decimal alter)
        {
            RootStep = new RootStep { Value = step };
            RootAlter = new RootAlter { Value = alter };
        }

        public Root(Root reference) : this(reference.RootStep.Value, reference.RootAlter != null ? reference.RootAlter.Value : 0m)
        {
        }

        [XmlElement("root-step")]
        public RootStep RootStep { get; set; }

        [XmlElement("root-alter")]
        public RootAlter RootAlter { get; set; }

        /// <summary>An alteration of 0 is left out of the document.</summary>
        [XmlIgnore]
        public bool RootAlterSpecified
        {
            get { return RootAlter != null && RootAlter.Value != 0m; }
            set { }
        }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The &lt;direction&gt; element of a measure.</summary>
    public class Direction
    {
        public Direction()
        {
        }

        public Direction(DirectionType directionType)
        {
            DirectionType = new[] { directionType };
        }

        [XmlElement("direction-type")]
        public DirectionType[] DirectionType { get; set; }

        /// <summary>Where the direction sounds, in divisions from the current position.</summary>
        [XmlElement("offset")]
        public decimal Offset { get; set; }

        [XmlIgnore]
        public bool OffsetSpecified { get; set; }

        [XmlElement("staff")]
        public string Staff { get; set; }

        [XmlElement("sound")]
        public Sound Sound { get; set; }

        /// <summary>The offset in ticks; 0 leaves the offset out.</summary>
        [XmlIgnore]
        public int OffsetTicks
        {
            get { return (int)Offset; }
            set
            {
                Offset = value;
                OffsetSpecified = value != 0;
            }
        }
    }
}

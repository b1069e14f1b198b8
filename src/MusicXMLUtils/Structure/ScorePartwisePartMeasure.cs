// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>A &lt;measure&gt; of a part: its elements in document order.</summary>
    public class ScorePartwisePartMeasure
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor; Items starts empty so Add works at
        /// once.
        /// </summary>
        public ScorePartwisePartMeasure()
        {
            Items = new List<object>();
        }

        public ScorePartwisePartMeasure(int number, List<object> items)
        {
            // Invariant culture keeps the attribute culture-neutral, so 12 is written as "12" on
            // any locale.
            Number = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The caller's list is kept as the measure's content, so a null list makes Add throw.
            Items = items;
        }

        /// <summary>
        /// Each entry is written under the element name that matches its runtime type, in list
        /// order.
        /// </summary>
        [XmlElement("note", typeof(Note))]
        [XmlElement("backup", typeof(Backup))]
        [XmlElement("forward", typeof(Forward))]
        [XmlElement("direction", typeof(Direction))]
        [XmlElement("attributes", typeof(Attributes))]
        [XmlElement("harmony", typeof(Harmony))]
        [XmlElement("sound", typeof(Sound))]
        public List<object> Items { get; set; }

        [XmlAttribute("number")]
        public string Number { get; set; }

        /// <summary>
        /// Appending keeps call order as document order.
        /// </summary>
        public void Add(object item)
        {
            Items.Add(item);
        }
    }
}

// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>The MusicXML &lt;bass-alter&gt; element: its text content.</summary>
    public class BassAlter
    {
        [XmlText]
        public decimal Value { get; set; }
    }
}

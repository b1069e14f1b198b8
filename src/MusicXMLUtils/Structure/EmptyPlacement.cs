// Part of the game's MusicXML class library (MusicXML 3.0 elements mapped for System.Xml.Serialization.XmlSerializer).
using System;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    /// <summary>An empty element that may carry a placement (dot, up-bow, down-bow, open-string).</summary>
    public class EmptyPlacement
    {
    }
}

/*
 * Wraps a MusicXML forward as a measure element, its duration kept as given.
 */
namespace MusicScore
{
    /// <summary>
    /// Forward
    /// </summary>
    public class Forward : MeasureTickable
    {
        public Forward(MusicXMLUtils.Structure.Forward forwardElt) : base(0, (int)forwardElt.Duration) { }
    }
}

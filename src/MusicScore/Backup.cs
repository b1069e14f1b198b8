/*
 * Wraps a MusicXML backup as a measure element, duration negated.
 */
namespace MusicScore
{
    /// <summary>
    /// Backup
    /// </summary>
    public class Backup : MeasureTickable
    {
        public Backup(MusicXMLUtils.Structure.Backup bu) : base(0, -(int)bu.Duration) { }
    }
}

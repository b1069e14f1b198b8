// The game's conversion of a tempo into a MusicXML metronome mark.
using System.Globalization;
using MusicXMLUtils.Structure;

namespace MusicScore
{
    public static class TempoExtensions
    {
        /// <summary>A direction-type holding a metronome mark: quarter note = quarter notes per minute.</summary>
        public static DirectionType ToDirectionType(this Tempo tempo)
        {
            var metronome = new Metronome
            {
                Items = new object[]
                {
                    NoteTypeValue.Quarter,
                    new PerMinute { Value = tempo.QuarterNotesPerMinute.ToString(CultureInfo.InvariantCulture) }
                }
            };
            var directionType = new DirectionType();
            directionType.AddItem(DirectionTypeItem.Metronome, metronome);
            return directionType;
        }
    }
}

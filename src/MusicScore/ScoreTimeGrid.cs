using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Privaren.Utilities;

namespace MusicScore
{
    /// <summary>
    /// Provides a mapping from score positions to international time points and vice versa. Sometimes referred to
    /// here as the time grid for short. The mapping is always piecewice linear which means that a constant global
    /// tempo is assumed between any two tempo changes.
    /// An invariant is that the international time points corresponding to the score position are monotonic, that is
    /// the time always increases with score position.
    /// </summary>
    public class ScoreTimeGrid
    {
        public readonly MeasureStructure MeasureStructure;
        private readonly TimePositionMap _timePositionMap;

        /// <summary>
        /// Create a time grid based on the given measure structure and sequence of tempo changes.
        /// </summary>
        /// <param name="measureStructure">
        /// The local mapping between ScorePositions and tick/beat positions.
        /// </param>
        /// <param name="tempos">
        /// The time points where the tempo changes together with the respective TempoInfo.
        /// It is assumed that the positions are ordered so that the time points of the positions
        /// always increase. Note that no new tempo change is needed just because the measure
        /// structure changes.
        /// It is required that there is at least two entries in this list, since there must
        /// always be at least one tempo change. The first tempo change must have score
        /// position 0|0.
        /// </param>
        public ScoreTimeGrid(MeasureStructure measureStructure, IList<ScorePositioned<Tempo>> tempos)
            : this(measureStructure, tempos, new ScorePositioned<TimeSpan>(new ScorePosition(0, 0, 0), TimeSpan.Zero)) { }

        /// <summary>
        /// Create a time grid based on the given measure structure and sequence of tempo changes.
        /// </summary>
        /// <param name="measureStructure">
        /// The local mapping between ScorePositions and tick/beat positions.
        /// </param>
        /// <param name="tempos">
        /// The time points where the tempo changes together with the respective TempoInfo.
        /// It is assumed that the positions are ordered so that the time points of the positions
        /// always increase. Note that no new tempo change is needed just because the measure
        /// structure changes.
        /// It is required that there is at least two entries in this list, since there must
        /// always be at least one tempo change.
        /// </param>
        /// <param name="timeToMatch">
        /// The returned time grid will be cut off or expanded (i.e. changing the start tempo) in
        /// such a way that <code>time</code> is mapped to <code>(position, time)</code>.
        /// </param>
        public ScoreTimeGrid(MeasureStructure measureStructure, IList<ScorePositioned<Tempo>> tempos, ScorePositioned<TimeSpan> timeToMatch)
        {
            MeasureStructure = measureStructure;
            // Tempo positions become absolute quarter-beat counts, so the map works independently
            // of how long each bar is.
            var beatPositions = tempos.Select(sp => MeasureStructure.ScorePositionToBeats(sp.Position)).ToArray();
            var qspsChanges = tempos.Select(t => t.Item.QuarterNotesPerSecond).ToArray();
            // This first map uses a zero offset only to find where timeToMatch.Position falls
            // before any shift.
            var map = TimePositionMap.CreateFrom(beatPositions, qspsChanges, TimeSpan.Zero);

            // The offset is the desired time minus the unshifted time. Example: the position maps
            // to 4 s and should be 10 s, so the offset is 6 s. The map is then rebuilt from the
            // same tempos and speeds with this offset. The two-argument constructor matches 0|0 to
            // zero, which gives a zero offset.
            var timeOffset = timeToMatch.Item - map.GetTime(MeasureStructure.ScorePositionToBeats(timeToMatch.Position));
            _timePositionMap = TimePositionMap.CreateFrom(beatPositions, qspsChanges, timeOffset);
        }

        /// <summary>
        /// Create a time grid based on the given measure structure and time mappings of the actual time changes.
        /// </summary>
        /// <param name="measureStructure">
        /// The local mapping between score positions and tick/beat positions.
        /// </param>
        /// <param name="timePositions">
        /// The time points where the tempo changes together with the respective score positions.
        /// It is assumed that the positions are ordered by score position, so that the the time points
        /// always increase.
        /// It is required that there is at least two entries in this list, since there must
        /// always be at least one tempo change.
        /// </param>
        public ScoreTimeGrid(MeasureStructure measureStructure, IList<ScorePositioned<TimeSpan>> timePositions)
        {
            MeasureStructure = measureStructure;
            // Times and beat positions are taken from the same list in the same order, so their
            // entries pair up by index.
            _timePositionMap = new TimePositionMap(
                timePositions.Select(tp => tp.Item),
                timePositions.Select(tp => MeasureStructure.ScorePositionToBeats(tp.Position)));
        }

        /// <summary>
        /// The time in the "international timeline" for the given score position.
        /// </summary>
        public TimeSpan FromScorePosition(int bar, int beat, int ticks = 0)
        {
            return FromScorePosition(new ScorePosition(bar, beat, ticks));
        }

        /// <summary>
        /// The time in the "international timeline" for the given score position.
        /// </summary>
        public TimeSpan FromScorePosition(ScorePosition position)
        {
            return FromBeats(MeasureStructure.ScorePositionToBeats(position));
        }

        /// <summary>
        /// The time in the "international timeline" for a given position in quarter beats in absolute score time.
        /// </summary>
        /// <remarks>
        /// Note that this has nothing to do with the measure structure and BeatsInBar. Score positions are
        /// ignored here and only the beat positions (in absolute score time) are used for the mapping.
        /// </remarks>
        public TimeSpan FromBeats(double beat)
        {
            return _timePositionMap.GetTime(beat);
        }

        /// <summary>
        /// The position in quarter beats (in absolute score time) for the given time in the "international timeline".
        /// </summary>
        public double ToBeats(TimeSpan time)
        {
            return _timePositionMap.GetPosition(time);
        }

        /// <summary>
        /// The score position for the given play position.
        /// </summary>
        /// <param name="time">The play position.</param>
        public ScorePosition ToScorePosition(TimeSpan time)
        {
            // Score position now comes from the beat position
            return MeasureStructure.BeatsToScorePosition(ToBeats(time));
        }

        /// <summary>
        /// For the given time position, measured *in the "international timeline"*, calculate the tick-based
        /// position in absolute score time.
        /// </summary>
        /// <param name="time">Position measured in an international timeline.</param>
        /// <param name="ticksPerQuartersPerSecond">Tick resolution per quarter beat.</param>
        /// <returns>The position in quarter beats multiplied by the tick resolution, rounded to the nearest tick.</returns>
        public int ToTicks(TimeSpan time, int ticksPerQuartersPerSecond)
        {
            // The parameter acts as ticks per quarter beat. Example: 2.5 beats × 480 = 1200 ticks.
            var ticks = ToBeats(time) * ticksPerQuartersPerSecond;
            // Math.Round rounds to the nearest tick, where a plain cast would truncate. Midpoints
            // go to the even neighbour by default, so 2.5 ticks becomes 2.
            return (int)Math.Round(ticks);
        }

        /// <summary>
        /// Converts the measure (bar) index used by for example rollouts to a score measure (bar) index.
        /// Reason for existence of this method is that rolloutmeasure ids can be different from score measure ids due
        /// to adding or dropping anacruses which changes the indexing.
        /// </summary>
        /// <param name="rolloutBarIndex">Bar index used by eg. rollouts.</param>
        /// <returns>Measure index of measure (bar) in score timeline.</returns>
        public int GetScoreMeasureIdForRolloutMeasureId(int rolloutBarIndex)
        {
            // The rollout index selects an entry of MeasureIndices, and the stored value is the
            // score bar index.
            return this.MeasureStructure.MeasureIndices[rolloutBarIndex];
        }
        /// <summary>
        /// Returns an enumerator that goes trough all tempo-changes, starting from the beginning of the song, providing pairs
        /// of ScorePosition and Tempo.
        /// </summary>
        public IEnumerable<ScorePositioned<Tempo>> TempoChanges()
        {
            foreach (var speed in _timePositionMap.Speeds())
            {
                // X is a time on the playback timeline, so each change is reported at the score
                // position that time maps to. Y is the speed in quarter notes per second.
                var position = ToScorePosition(speed.X);
                var tempo = SpeedToTempo(speed.Y);
                yield return new ScorePositioned<Tempo>(position, tempo);
            }
        }

        /// <summary>
        /// Enumerates the tempos occuring in the timegrid in chronological order.
        /// </summary>
        public IEnumerable<Tempo> Tempos()
        {
            // One tempo is yielded per speed entry, in order. Repeated tempos are not merged.
            return Speeds().Select(SpeedToTempo);
        }

        private static Tempo SpeedToTempo(double speed)
        {
            // Speeds are stored as quarter notes per second, and Tempo expects beats per minute.
            return new Tempo(Tempo.ToBeatsPerMinute(speed));
        }

        private IEnumerable<double> Speeds()
        {
            return _timePositionMap.Speeds().Select(s => s.Y);
        }

        /// <summary>
        /// Returns the tempo that is used at a certain play position.
        /// </summary>
        /// <param name="position">The play position (eg the relative time from the start of the song).</param>
        public Tempo TempoAt(TimeSpan position)
        {
            return SpeedToTempo(_timePositionMap.SpeedAt(position));
        }

        /// <summary>
        /// Returns the tempo used at a specific score position
        /// </summary>
        /// <param name="position">The score position (within the music piece)</param>
        public Tempo TempoAt(ScorePosition position)
        {
            return TempoAt(FromScorePosition(position));
        }

        private Tempo _tempoSpeedBounds()
        {
            // The speeds are materialised once, so Min and Max do not enumerate the map twice.
            var speeds = Speeds().ToList();
            // On an empty sequence, Enumerable.Min throws InvalidOperationException.
            var min = speeds.Min();
            var max = speeds.Max();
            // The spread between the fastest and slowest speed is passed through the same
            // conversion, so it can be compared against a threshold in beats per minute.
            var tempo = max - min;
            return SpeedToTempo(tempo);
        }

        public bool HasSignificantTempoChanges(double significantChange = 0.01)
        {
            // The comparison is strict. A constant tempo gives a spread of 0 and returns false,
            // and a spread exactly equal to the threshold also returns false.
            return _tempoSpeedBounds().BeatsPerMinute > significantChange;
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            result.AppendLine("Measure structure:");
            result.Append(MeasureStructure);
            result.AppendLine("Tempo changes:");
            // This converts every tempo change to a score position, so the cost grows with the
            // number of changes.
            foreach (var change in TempoChanges())
            {
                result.AppendLine(change.ToString());
            }
            return result.ToString();
        }
    }
}

/*
 * Maps times to positions and positions back to times. It builds a pair of piecewise-linear maps
 * from matched point lists. Lookups in either direction, and the per-segment slopes reported as
 * speeds, are delegated to those maps. CreateFrom builds the time points by adding up segment
 * durations from a start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privaren.Utilities
{
    /// A mapping from timestamps to (floating point) positions, using slope-intercept compression. Key times must increase
    /// linearly, while corresponding position values can increase or decrease arbitrarily.
    public class TimePositionMap : LinearBiMap<TimeSpan, double>, ITimeToPosition<double>
    {
        public TimePositionMap(IEnumerable<TimeSpan> xPoints, IEnumerable<double> yPoints)
            : this(xPoints.ToReadonlyArray(), yPoints.ToReadonlyArray())
        {
        }

        public TimePositionMap(ReadonlyArray<TimeSpan> xPoints, ReadonlyArray<double> yPoints)
            : base(xPoints, yPoints, TimeToDoubleMap.Create, DoubleToTimeMap.Create)
        {
        }

        public TimeSpan GetTime(double position)
        {
            return MapFromYtoX.Map(position);
        }

        public double GetPosition(TimeSpan time)
        {
            return MapFromXtoY.Map(time);
        }

        /// <summary>
        /// Speeds are the slopes of the time-to-position map, in position units per unit of the
        /// map's time scale.
        /// </summary>
        public IEnumerable<LinearMap<TimeSpan, double>.XAndY> Speeds()
        {
            return MapFromXtoY.Slopes();
        }

        public double SpeedAt(TimeSpan time)
        {
            return MapFromXtoY.SlopeAt(time);
        }
        
        /// <summary>
        /// The positions are beat indices, with one extra index appended after the last one to
        /// close the final segment. For each segment, the index span divided by its beat count
        /// becomes a duration in seconds. For example, indices [0, 4] with counts [2, 1] give
        /// positions [0, 4, 5], durations of 2 s and 1 s, and times start, start+2s and start+3s.
        /// </summary>
        public static TimePositionMap CreateFrom(IList<double> bpmsInBeatIndex, IEnumerable<double> beatCounts, TimeSpan startTime)
        {
            var beatIndices = bpmsInBeatIndex.Append(bpmsInBeatIndex.Last() + 1).ToList();
            var segmentSpans = beatIndices.ZipWith(beatIndices.Skip(1), (index1, index2) => index2 - index1)
                .ZipWith(beatCounts, (indexSpan, beatCount) => indexSpan / beatCount)
                .Select(TimeExtensions.SecondsToTimeSpan);
            // The start time pairs with the first index; each later time is the running sum of the
            // segment durations.
            var pointTimes = new List<TimeSpan> { startTime };
            var currentTime = startTime;
            foreach (var segmentSpan in segmentSpans)
            {
                currentTime += segmentSpan;
                pointTimes.Add(currentTime);
            }
            return new TimePositionMap(pointTimes.ToReadonlyArray(), beatIndices.ToReadonlyArray());
        }
    }
}

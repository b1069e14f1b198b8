/*
 * Supplies the TimeSpan-to-double arithmetic that LinearMap calls for each segment, so Map
 * interpolates numbers between time points.
 */
using System;

namespace Privaren.Utilities {
    public sealed class TimeToDoubleMap : LinearMap<TimeSpan, Double> {
        public TimeToDoubleMap(ReadonlyArray<TimeSpan> xs, ReadonlyArray<double> ys) : base(xs, ys) {
        }

        protected override double GetFraction(TimeSpan start, TimeSpan end, TimeSpan position) {
            return TimeRange.FromStartAndEnd(start, end).PositionToFractionOfRange(position);
        }

        protected override double Interpolate(double first, double second, double fraction) {
            // Values 2 and 6 at fraction 0.25 give 2 + 0.25 * 4 = 3.
            return (first + (fraction * (second - first)));
        }

        protected override double Slope(TimeSpan start, TimeSpan end, double first, double second) {
            // The slope is per second: going from 2 to 6 across four seconds gives 1.0.
            return (second - first) / (end - start).TotalSeconds;
        }

        public static TimeToDoubleMap Create(ReadonlyArray<TimeSpan> xs, ReadonlyArray<double> ys) {
            return new TimeToDoubleMap(xs, ys);
        }
    }
}

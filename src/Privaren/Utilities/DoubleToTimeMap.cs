/*
 * Supplies the double-to-TimeSpan arithmetic that LinearMap calls for each segment, so Map returns
 * times for numeric positions.
 */
using System;

namespace Privaren.Utilities {
    public sealed class DoubleToTimeMap : LinearMap<double, TimeSpan> {
        public DoubleToTimeMap(ReadonlyArray<double> xs, ReadonlyArray<TimeSpan> ys) : base(xs, ys) {
        }

        protected override double GetFraction(double start, double end, double position) {
            // A position of 5 in segment 0 to 10 gives 0.5; positions outside the outermost
            // segments give fractions below 0 or above 1, so LinearMap extrapolates.
            return (position - start) / (end - start);
        }

        protected override TimeSpan Interpolate(TimeSpan first, TimeSpan second, double fraction) {
            return TimeRange.FromStartAndEnd(first, second).FractionOfRangeToPosition(fraction);
        }

        protected override TimeSpan Slope(double start, double end, TimeSpan first, TimeSpan second) {
            return (second - first).ScaleBy(1.0/(end - start));
        }

        public static DoubleToTimeMap Create(ReadonlyArray<double> xs, ReadonlyArray<TimeSpan> ys) {
            return new DoubleToTimeMap(xs, ys);
        }
    }
}

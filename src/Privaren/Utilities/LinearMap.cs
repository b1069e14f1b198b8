using System;
using System.Collections.Generic;

namespace Privaren.Utilities {
    /// <summary>
    /// A piecewise linear map from TX to TY. Note that each TX value must appear in monotonously increasing order.
    /// </summary>
    /// <typeparam name="TX">The type of the X values.</typeparam>
    /// <typeparam name="TY">The type of the Y values.</typeparam>
    public abstract class LinearMap<TX, TY> where TX : struct, IComparable<TX> where TY : struct {
        private readonly ReadonlyArray<TX> xs;
        private readonly ReadonlyArray<TY> ys;

        /// <summary>
        /// Fraction of position between start and end; 0 at start and 1 at end.
        /// </summary>
        protected abstract double GetFraction(TX start, TX end, TX position);
        protected abstract TY Interpolate(TY first, TY second, double fraction);
        /// <summary>
        /// Change in Y per unit of X across one segment.
        /// </summary>
        protected abstract TY Slope(TX start, TX end, TY first, TY second);

        /// <summary>
        /// Construct a piecewise linear map from TX to TY. One point is needed on at least each end of a segment.
        /// </summary>
        /// <param name="xs">A sequence of X values.</param>
        /// <param name="ys">The corresponding Y values.</param>
        protected LinearMap(ReadonlyArray<TX> xs, ReadonlyArray<TY> ys) {
            // Fields are assigned before validation; a failing check still throws, so no object
            // escapes.
            this.xs = xs;
            this.ys = ys;

            if (xs.Length != ys.Length) throw new ArgumentException("xs and ys must be of equal length.");
            if (xs.Length < 2) throw new ArgumentException("At least two points are required.");
            if (!IsMonotonouslyIncreasing(xs)) throw new ArgumentException("xs values must be in monotonously increasing order.");
        }

        /// <summary>
        /// Get the Y value for an X position.
        /// </summary>
        /// <param name="position">An X position.</param>
        /// <returns>The corresponding Y position on the piecewise linear map.</returns>
        public TY Map(TX position) {
            int index = GetIndex(xs, position);
            // Outside the points the fraction falls below 0 or above 1, giving linear
            // extrapolation.
            double fraction = GetFraction(xs[index], xs[index + 1], position);
            return Interpolate(ys[index], ys[index + 1], fraction);
        }

        /// <summary>
        /// Gets the slope at the segment where position resides.
        /// </summary>
        /// <param name="position">The X value of the segment.</param>
        /// <returns>The slope of the segment at the X value.</returns>
        public TY SlopeAt(TX position) {
            int index = GetIndex(xs, position);
            return SlopeFor(index);
        }

        /// <summary>
        /// Yields one entry per segment, keyed by its left X, so n points give n - 1 slopes.
        /// </summary>
        public IEnumerable<XAndY> Slopes() {
            for (int i = 0; i < xs.Length - 1; i++) {
                yield return new XAndY(xs[i], SlopeFor(i));
            }
        }

        /// <summary>
        /// Gets the slope at a segment index.
        /// </summary>
        /// <param name="index">The index of the segment's left end point.</param>
        /// <returns>The slope of the segment at the index.</returns>
        private TY SlopeFor(int index) {
            return Slope(xs[index], xs[index + 1], ys[index], ys[index + 1]);
        }

        /// <summary>
        /// Check that values in the array are in a monotonously increasing order.
        /// </summary>
        /// <param name="array">An array of values which should be monotonously increasing.</param>
        /// <returns>True if the values in the array are monotonously increasing, false otherwise.</returns>
        private static bool IsMonotonouslyIncreasing(ReadonlyArray<TX> array) {
            TX value = array[0];
            for (int i = 1; i < array.Length; i++) {
                TX newValue = array[i];
                // Equal neighbours are rejected, which keeps every segment width non-zero for the
                // fraction and slope.
                if (value.CompareTo(newValue) >= 0) return false;
                value = newValue;
            }
            return true;
        }

        /// <summary>
        /// Find the index of a point and handle edge cases where no index is found.
        /// </summary>
        /// <param name="array">An array of values which should be monotonously increasing.</param>
        /// <param name="position">The position to find point for.</param>
        /// <returns>An index such that points at index 0 and index + 1 has or extrapolates position.</returns>
        private static int GetIndex(ReadonlyArray<TX> array, TX position) {
            // A miss yields the complement of the next larger element, so ~index - 1 is the point
            // at or left of position.
            int index = array.BinarySearch(position);
            if (index < 0) index = ~index - 1;

            // Positions left of the first point use the first segment and extrapolate from it.
            if (index < 0) {
                return 0;
            } else if (index == array.Length - 1) {
                return array.Length - 2;
            } else return index;
        }

        /// <summary>
        /// Pairs a segment's left X with its slope as returned by Slopes.
        /// </summary>
        public struct XAndY {
            public readonly TX X;
            public readonly TY Y;

            public XAndY(TX x, TY y) {
                X = x;
                Y = y;
            }
        }
    }
}

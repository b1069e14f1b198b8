/*
 * Helpers over IFrets fret arrays, where -1 marks a string that is not played. They find the first
 * and last played string, compare two fret sets, take the lowest played fret and pack the frets
 * into a single long.
 */
using System;

namespace MusicRepresentations {
    public static class Frets {
        public static int? GetFirstActiveStringIndex(this IFrets frets) {
            for (var i = 0; i < frets.Length; i++) {
                if (frets[i] != -1) {
                    return i;
                }
            }

            return null;
        }

        public static int? GetLastActiveStringIndex(this IFrets frets) {
            for (var i = frets.Length - 1; i >= 0; i--) {
                if (frets[i] != -1) {
                    return i;
                }
            }

            return null;
        }

        public static bool FretsAreEqual(this IFrets a, IFrets b) {
            if (a == null) {
                return b == null;
            }

            if (a.Length != b.Length) {
                return false;
            }

            for (var i = 0; i < a.Length; i++) {
                if (a[i] != b[i]) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Skips every negative value, not only -1, and returns null when no string has a fret of
        /// zero or more.
        /// </summary>
        public static sbyte? SmallestDefinedFret(this IFrets frets) {
            sbyte? smallest = null;
            for (var i = 0; i < frets.Length; i++) {
                var fret = frets[i];
                if (fret < 0) {
                    continue;
                }

                if (smallest == null || fret < smallest) {
                    smallest = fret;
                }
            }

            return smallest;
        }

        /// <summary>
        /// Each fret becomes one byte, with the first string in the highest byte, so eight strings
        /// fill the 64 bits; -1 casts to 255. Example: {0, 2, -1} gives 0x0002FF, which is 767.
        /// </summary>
        public static long UniqueIdForFrets(this IFrets frets) {
            if (frets.Length > 8) {
                throw new ArgumentOutOfRangeException(
                    "frets",
                    "Frets.UniqueId supports string count up to 8"
                );
            }

            var id = 0L;
            for (var i = 0; i < frets.Length; i++) {
                id <<= 8;
                id |= (byte)frets[i];
            }
            return id;
        }
    }
}

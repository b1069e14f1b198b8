/*
 * Classifies chord annotation strings by the bracket characters that open or close score regions,
 * and maps them to a ScoreRegionType. A start is recognised only when its bracket is the first
 * character, while an end is recognised when its closing bracket appears anywhere, so a string
 * such as "{Am}" is both a start and an end. Null or empty strings match nothing.
 */
using System;
using MusicScore;

namespace ChordRegionAnnotations {
    public static class AnnotationParser {
        /// <summary>
        /// Opening and closing bracket of each region kind, in pairs; in the shown code they serve
        /// only as the set of characters trimmed from both ends of an annotation.
        /// </summary>
        private static readonly char[] RegionAnnotations = {
            '<',                            //Arpeggio
            '>',
            '{',                            //Strumming pattern
            '}',
            '[',                            //Arpeggio with diagram
            ']',
            '(',                            //Clear arpeggio area w/o bg
            ')'
        };

        /// <summary>
        /// The null-or-empty guard lets every predicate below accept null. The inner str.StartsWith
        /// call binds to the string instance method, because instance members take precedence over
        /// extension methods, so it does not recurse.
        /// </summary>
        private static bool StartsWith(this string str, string startString) {
            return !string.IsNullOrEmpty(str) && str.StartsWith(startString);
        }

        private static bool Contains(this string str, string startString) {
            return !string.IsNullOrEmpty(str) && str.Contains(startString);
        }

        /// <summary>
        /// End checks use Contains, so "C&gt;" and "Am&gt;G" both close an arpeggio region.
        /// </summary>
        public static bool IsArpeggioRegionEnd(this string annotationStr) {
            return Contains(annotationStr, ">");
        }

        public static bool IsStrummingRegionStart(this string annotationStr) {
            return StartsWith(annotationStr, "{");
        }

        public static bool IsStrummingRegionEnd(this string annotationStr) {
            return Contains(annotationStr, "}");
        }

        public static bool IsArpeggioRegionStart(this string annotationStr) {
            return StartsWith(annotationStr, "<");
        }

        public static bool IsArpeggioRegionWithDiagramStart(this string annotationStr) {
            return StartsWith(annotationStr, "[");
        }

        public static bool IsArpeggioRegionWithDiagramEnd(this string annotationStr) {
            return Contains(annotationStr, "]");
        }

        public static bool IsClearArpeggioRegionStart(this string annotationStr) {
            return StartsWith(annotationStr, "(");
        }

        public static bool IsClearArpeggioRegionEnd(this string annotationStr) {
            return Contains(annotationStr, ")");
        }

        /// <summary>
        /// Strips any run of the eight bracket characters from both ends, not only strumming
        /// braces: "{Am}" gives "Am" and "&lt;[G" gives "G", while a bracket in the middle stays. A
        /// null argument throws, unlike the predicates.
        /// </summary>
        public static string RemoveStrummingRegionAnnotations(this string annotationStr) {
            return annotationStr.Trim(RegionAnnotations);
        }

        public static bool IsRegionStart(this string annotationStr) {
            return annotationStr.IsArpeggioRegionStart() ||
                   annotationStr.IsArpeggioRegionWithDiagramStart() ||
                   annotationStr.IsClearArpeggioRegionStart() ||
                   annotationStr.IsStrummingRegionStart();
        }

        public static bool IsRegionEnd(this string annotationStr) {
            return annotationStr.IsArpeggioRegionEnd() ||
                   annotationStr.IsArpeggioRegionWithDiagramEnd() ||
                   annotationStr.IsClearArpeggioRegionEnd() ||
                   annotationStr.IsStrummingRegionEnd();
        }

        /// <summary>
        /// Checks run in a fixed order, so a string carrying brackets of two kinds takes the first
        /// match: "&lt;G}" yields ArpeggioArea. Returns null when no bracket is recognised,
        /// including for null or empty input.
        /// </summary>
        public static ScoreRegionType? GetRegionType(this string annotationStr) {
            if (annotationStr.IsArpeggioRegionStart() || annotationStr.IsArpeggioRegionEnd()) {
                return ScoreRegionType.ArpeggioArea;
            }
            if (annotationStr.IsArpeggioRegionWithDiagramStart() || annotationStr.IsArpeggioRegionWithDiagramEnd()) {
                return ScoreRegionType.ArpeggioAreaWithDiagram;
            }
            if (annotationStr.IsClearArpeggioRegionStart() || annotationStr.IsClearArpeggioRegionEnd()) {
                return ScoreRegionType.ClearArpeggioArea;
            }
            if (annotationStr.IsStrummingRegionStart() || annotationStr.IsStrummingRegionEnd()) {
                return ScoreRegionType.StrummingArea;
            }

            return null;
        }
    }
}

/*
 * Classifies annotation tokens by their first character and strips position delimiters from them;
 * each check returns false for a null or empty string instead of throwing.
 */
namespace ChordRegionAnnotations
{
    internal static class Extensions
    {
        private const string LessThan    = "<";
        private const string GreaterThan = ">";
        private const string LeftBrace   = "{";
        private const string RightBrace  = "}";
        /// <summary>
        /// All four delimiters are trimmed together, so "&lt;12&gt;" and "{12}" both become "12".
        /// </summary>
        private static readonly char[] MusicXmlPositionDelims = {'<', '>', '{', '}'};


        internal static bool StartsWithNullSafe(this string str, string item)
        {
            return !string.IsNullOrEmpty(str) && str.StartsWith(item);
        }

        internal static bool StartsWithParameter(this string str)
        {
            return StartsWithNullSafe(str, GreaterThan);
        }

        internal static bool StartsWithModifier(this string str)
        {
            return StartsWithNullSafe(str, LeftBrace);
        }

        internal static bool StartsWithAnnotatorChord(this string str)
        {
            return StartsWithNullSafe(str, RightBrace);
        }

        internal static bool StartsWithMusicXmlPosition(this string str)
        {
            return StartsWithNullSafe(str, LessThan);
        }

        internal static string TrimMusicXmlPositionDelimiters(this string str)
        {
            // Unlike the checks, this needs a non-null string, and it removes delimiters only at
            // the ends, never inside.
            return str.Trim(MusicXmlPositionDelims);
        }
    }
}

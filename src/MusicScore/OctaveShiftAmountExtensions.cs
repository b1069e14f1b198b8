using System;

namespace MusicScore
{
    /// <summary>
    /// Extension methods for <see cref="OctaveShiftAmount"/>.
    /// </summary>
    public static class OctaveShiftAmountExtensions
    {
        /// <summary>
        /// Get MusicXML string of <paramref name="amount" />.
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static string GetXmlString(this OctaveShiftAmount amount)
        {
            // MusicXML sizes the shift in staff steps including both ends: 8 for one octave and 15
            // for two.
            switch (amount)
            {
                case OctaveShiftAmount.One:
                    return "8";
                case OctaveShiftAmount.Two:
                    return "15";
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Get the number of octaves of <paramref name="amount"/>.
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static int GetOctaveCount(this OctaveShiftAmount amount)
        {
            switch (amount)
            {
                case OctaveShiftAmount.One:
                    return 1;
                case OctaveShiftAmount.Two:
                    return 2;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}

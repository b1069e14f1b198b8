namespace MusicScore
{
    /// <summary>
    /// Extension methods for <see cref="OctaveShiftType"/>.
    /// </summary>
    public static class OctaveShiftTypeExtensions
    {
        /// <summary>
        /// Get MusicXML string of <paramref name="type"/>.
        /// </summary>
        /// <returns></returns>
        public static string GetXmlString(this OctaveShiftType type)
        {
            switch (type)
            {
                case OctaveShiftType.Up:
                    return "up";
                case OctaveShiftType.Down:
                    return "down";
                case OctaveShiftType.Stop:
                    return "stop";
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Get shiftment direction of <paramref name="type"/>: +1, -1 or 0.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int GetShiftDirection(this OctaveShiftType type)
        {
            // Stop gives 0, so a stopped shift contributes no octaves or steps.
            switch (type)
            {
                case OctaveShiftType.Up:
                    return 1;
                case OctaveShiftType.Down:
                    return -1;
                case OctaveShiftType.Stop:
                    return 0;
                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}

namespace MusicScore
{
    /// <summary>
    /// Static class containing log for GPII to Internal Format conversion
    /// Logger is defined here in runtime.
    /// </summary>
    public static class MusicScoreLogger
    {
        /// <summary>
        /// The log level is fixed at Information by this field's initializer.
        /// </summary>
        public static readonly YLog Log = new YLog("MusicScore", YLog.Level.Information);
    }
}

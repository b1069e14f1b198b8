using System;

namespace MusicScore
{
    /// <summary>
    /// Used when we the music score JSON from server is invalid beyond repair.
    /// </summary>
    public class InvalidMusicScoreException : Exception
    {
        /// <summary>
        /// The message is passed to Exception unchanged and carries the reason for rejection.
        /// </summary>
        public InvalidMusicScoreException(string message) : base(message)
        {
        }
    }
}

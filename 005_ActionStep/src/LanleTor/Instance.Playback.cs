namespace LanleTor
{
    /// <summary>
    /// The playback side of the DSP instance: the audio track of its one song.
    /// </summary>
    public static partial class Instance
    {
        public static ExerciseAudioTrack GetExerciseAudioTrack()
        {
            return GetExerciseSong().GetExerciseAudioTrack();
        }

        /// <summary>Whether the song's audio track is playing now.</summary>
        public static bool IsPlaying()
        {
            return GetExerciseAudioTrack().PlaybackState == PlaybackState.Playing;
        }
    }
}

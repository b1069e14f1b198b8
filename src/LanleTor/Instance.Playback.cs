namespace LanleTor
{
    /// <summary>
    /// The playback side of the DSP instance: the audio track of its one song.
    /// </summary>
    public static partial class Instance
    {
        /// <summary>The song's audio track; null when there is no song (before Initialize, after Shutdown).</summary>
        public static ExerciseAudioTrack GetExerciseAudioTrack()
        {
            ExerciseSong song = GetExerciseSong();
            return song == null ? null : song.GetExerciseAudioTrack();
        }

        /// <summary>Whether the song's audio track is playing now.</summary>
        public static bool IsPlaying()
        {
            ExerciseAudioTrack track = GetExerciseAudioTrack();
            return track != null && track.PlaybackState == PlaybackState.Playing;
        }
    }
}

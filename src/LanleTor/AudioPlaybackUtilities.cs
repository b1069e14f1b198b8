using UnityEngine;
using DSP;

/// Static utility to access singletons without having to worry about instances
namespace LanleTor
{
    public static class AudioPlaybackUtilities
    {
        private static ExerciseSong ExerciseSongObjectInstance;
        private static ExerciseAudioTrack AudioTrackInstance;
        private static bool teInstanceCreated;

        public static void InitServiceInstances(Zenject.DiContainer dc)
        {
            // Later calls do nothing until OnLoadHomeScreen clears the flag.
            if (teInstanceCreated) return;
            ExerciseSongObjectInstance = dc.InstantiateComponentOnNewGameObject<ExerciseSong>("ExerciseSongObject");
            audioTrackObj = ExerciseSongObjectInstance.gameObject;
            // The track shares the song's GameObject, so destroying audioTrackObj removes both.
            AudioTrackInstance = audioTrackObj.AddComponent<ExerciseAudioTrack>();
            AudioTrackInstance.SetExerciseSongForMetaData(ExerciseSongObjectInstance);
            // The song and the track are linked both ways.
            ExerciseSongObjectInstance.backingTrackPlayer = AudioTrackInstance;
            if (AudioTrackInstance == null)
            {
                Debug.LogError("Could not initialize ExerciseAudioTrack reference");
            }
            teInstanceCreated = true;
        }

        /// cleanup to allow the Init to get called again at the start of the next mix
        public static void OnLoadHomeScreen()
        {
            // The static song and track fields keep their references after this.
            GameObject.Destroy(audioTrackObj);
            audioTrackObj = null;
            teInstanceCreated = false;
        }

        public static bool IsReady()
        {
            return teInstanceCreated;
        }
/// Accessor for the Exercise based song playback
        public static ExerciseSong GetExerciseSongInstance()
        {
            return ExerciseSongObjectInstance;
        }
/// Accessor for the Exercise based Audio track player
        public static ExerciseAudioTrack GetAudioTrackInstance()
        {
            return AudioTrackInstance;
        }
/// Accessor to determine if the current track is in a playing state or not
        public static bool CurrentPlayStateIsPlaying()
        {
            // This returns false only when no track was ever assigned.
            if (object.ReferenceEquals(AudioTrackInstance, null)) return false;
            return AudioTrackInstance.PlaybackState == PlaybackState.Playing;
        }
        public static bool CurrentPlayStateIsPaused()
        {
            if (object.ReferenceEquals(AudioTrackInstance, null)) return false;
            return AudioTrackInstance.PlaybackState == PlaybackState.Paused;
        }
        private static GameObject audioTrackObj = null;
    }
}

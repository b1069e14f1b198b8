using Zenject;
using UnityEngine;

namespace ContentTest {
    // This is a tempporary workaround to stop exercise playback when content tester locks exercise end (in content test we are cutting mp3 end)
    public class PlaybackPositionGuard : ITickable {
        private readonly ExerciseAudioTrack exerciseAudioTrack;
        private readonly ExerciseSong exerciseSong;

        public PlaybackPositionGuard(ExerciseAudioTrack exerciseAudioTrack, ExerciseSong exerciseSong) {
            this.exerciseSong = exerciseSong;
            this.exerciseAudioTrack = exerciseAudioTrack;
        }

        public void Tick() {
            if(exerciseAudioTrack.PlaybackState == PlaybackState.Playing) {
                // Checked every tick only while playing; a paused track is left alone, so resuming
                // past the end pauses again on the next tick.
                if (exerciseAudioTrack.CurrentPlaybackPosition > exerciseSong.PlaybackRange.End) {
                    exerciseAudioTrack.Pause(); //temp hack to block song end in content test and stop exercise playback when reaching end. Ideally should be prevented from within exercise logic        
                }
            }
        }
    }
}

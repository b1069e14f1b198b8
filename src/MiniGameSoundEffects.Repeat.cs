/*
 * Loads the success and fail clips once, and plays one after the requested delay at the
 * sound-effect volume whenever OnEffectsPlay is raised. The clips are disposed when the component
 * is destroyed.
 */
using System;
using UnityEngine;

public class MiniGameSoundEffects : MonoBehaviour {
    NativeAudioClip[] clips;

    void Awake() {
        var audioEngine = AudioEngine.Instance;
        // Play picks a clip by casting the AudioFile value to an int index, so this array's order
        // must match those enum values.
        clips = new [] {
            audioEngine.GetAudioClip(AudioEngineExtensions.AudioName.GenericSuccess),
            audioEngine.GetAudioClip(AudioEngineExtensions.AudioName.GenericFail)
        };

        MiniGameGeneralLogic.OnEffectsPlay += Play;
    }

    void OnDestroy () {
        MiniGameGeneralLogic.OnEffectsPlay -= Play;

        foreach (var clip in clips) {
            clip.Dispose();
        }
        clips = null;
    }

    public void Play(MiniGameCommon.SoundFXData data) {
        switch (data.audioFile) {
        case MiniGameCommon.AudioFile.CorrectAnswer:
            clips[(int)data.audioFile].PlayDelayed(TimeSpan.FromSeconds(data.delay), Globals.SoundEffectVolume, false, false);
            break;
        case MiniGameCommon.AudioFile.WrongAnswer:
            clips[(int)data.audioFile].PlayDelayed(TimeSpan.FromSeconds(data.delay), Globals.SoundEffectVolume, false, false);
            break;

        default:
            break;
        }
    }
}

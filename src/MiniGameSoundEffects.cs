/*
 * Loads the success and fail clips once, plays them with a delay when OnEffectsPlay fires, and
 * disposes them when the object is destroyed.
 */
using UnityEngine;

public class MiniGameSoundEffects : MonoBehaviour 
{
	private NativeAudioClip[] clips;

	private void Awake () 
	{
		AudioEngine audioEngine = AudioEngine.Instance;

		clips = new NativeAudioClip[]
		{
			audioEngine.LoadSoundClip(SoundClips.ClipId.GenericSuccess),
			audioEngine.LoadSoundClip(SoundClips.ClipId.GenericFail),
		};
		MiniGameGeneralLogic.OnEffectsPlay += Play;
	}

	private void OnDestroy()
	{
		MiniGameGeneralLogic.OnEffectsPlay -= Play;

		// Destroy all players
		foreach (NativeAudioClip clip in clips) 
		{
			clip.Dispose();
		}

		clips = null;
	}

	public void Play (MiniGame.AudioCue sound)
	{
		// Validation
		if(sound.audioFile == MiniGame.AudioFile.CorrectAnswer || sound.audioFile == MiniGame.AudioFile.WrongAnswer)
		{
			// The AudioFile value is the array index, so CorrectAnswer and WrongAnswer have to
			// equal 0 and 1 in the order the clips were loaded.
			clips[(int)sound.audioFile].PlayDelayed(System.TimeSpan.FromSeconds(sound.delay), 1f, false, false);
		}
	}
}

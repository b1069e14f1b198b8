/*
 * Fades a clip out on the shared CoroutineRunner by lowering its volume by a fixed step each
 * frame, then pauses it.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Fade Out용 class 입니다.
/// </summary>
public class BackgroundMusicFader
{
	public const float FadeSpeedFast = 0.1f;
    
    public static void BackgroundMusicFadeOut(NativeAudioClip audioClip, float fadeSpeed)
    {
        if (audioClip == null)
        {
            return;
        }

        // Without a runner, no fade starts.
        if (SingletonBehaviour<CoroutineRunner>.Instance == null)
        {
            return;
        }

        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(BackgroundMusicFadeCoroutine(audioClip, fadeSpeed));
    }

    static IEnumerator BackgroundMusicFadeCoroutine(NativeAudioClip audioClip, float fadeSpeed)
    {
		float volume = audioClip.GetVolume();
		while (true)
		{
			// Stops once the remaining volume is below one step. For example, from 1.0 with
			// FadeSpeedFast 0.1, it takes about ten frames, then pauses; the volume is not
			// restored.
			if(fadeSpeed > volume)
			{
				audioClip.Pause();
				break;
			}

			volume = volume - fadeSpeed;
			
			audioClip.SetVolume(volume);

			yield return null;
		}
    }

}

/*
 * Loads four native audio clips when the component wakes, plays them at the sound-effect volume
 * from the game settings, and disposes them when it is destroyed. The evaluation page calls
 * PlayEndSound once, then PlayLevelSound after each level display settles.
 */
using UnityEngine;

public class EvaluationMenuSounds : MonoBehaviour
{
    public enum LevelType { Lead, Rhythm, Privaren }

    private NativeAudioClip leadSound;
    private NativeAudioClip rhythmSound;
    private NativeAudioClip privarenSound;
    private NativeAudioClip endSound;

    /// <summary>
    /// Each level clip is loaded from the Star resource and the end clip from the success sound.
    /// Every clip loaded here is released in OnDestroy.
    /// </summary>
    private void Awake()
    {
        leadSound = AudioEngine.Instance.LoadClipFromResources(Const.Sounds.Star);
        rhythmSound = AudioEngine.Instance.LoadClipFromResources(Const.Sounds.Star);
        privarenSound = AudioEngine.Instance.LoadClipFromResources(Const.Sounds.Star);
        endSound = AudioEngine.Instance.LoadClipFromResources(Const.Sounds.SES_SuccessSound);
    }

    private void OnDestroy()
    {
        leadSound.Dispose();
        rhythmSound.Dispose();
        privarenSound.Dispose();
        endSound.Dispose();
    }

    public void PlayEndSound()
    {
        PlaySound(endSound);
    }

    public void PlayLevelSound(LevelType section)
    {
        switch (section)
        {
            case LevelType.Lead:
                PlaySound(leadSound);
                break;
            case LevelType.Rhythm:
                PlaySound(rhythmSound);
                break;
            case LevelType.Privaren:
                PlaySound(privarenSound);
                break;
            default:
                break;
        }
    }

    private void PlaySound(NativeAudioClip sound)
    {
        sound.Play(GameSettings.SoundEffectVolume);
    }
}

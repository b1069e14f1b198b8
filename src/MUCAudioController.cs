/// <summary>
/// The audio the menus share: the clips loaded through NativeAudioClipManager (song previews).
/// PauseAudio pauses every one of them that is playing, so no other preview goes on under a new one.
/// </summary>
public static class MUCAudioController
{
    public static void PauseAudio()
    {
        foreach (NativeAudioClip clip in NativeAudioClipManager.GetAllLoaded())
        {
            if (clip != null && clip.IsPlaying)
            {
                clip.Pause();
            }
        }
    }
}

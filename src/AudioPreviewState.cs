/// <summary>
/// The state of song previews. Reset leaves no preview playing: every loaded clip still playing
/// is stopped, so the next preview starts from the beginning.
/// </summary>
public static class AudioPreviewState
{
    public static void Reset()
    {
        foreach (NativeAudioClip clip in NativeAudioClipManager.GetAllLoaded())
        {
            if (clip != null && clip.IsPlaying)
            {
                clip.Stop();
            }
        }
    }
}

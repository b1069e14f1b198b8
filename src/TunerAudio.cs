/// <summary>
/// The tuner's own sounds. While a tutorial video plays over the tuner (TuningTutorial, for the
/// plucked string instruments) they are swapped out, so that only the video is heard; RestoreTuningSounds
/// brings them back. The tuner (TunerHistory) plays its in-tune sound only while they are in.
/// </summary>
public static class TunerAudio
{
    public static bool TuningSoundsSwapped { get; private set; }

    public static void SwapTuningSounds()
    {
        TuningSoundsSwapped = true;
    }

    public static void RestoreTuningSounds()
    {
        TuningSoundsSwapped = false;
    }
}

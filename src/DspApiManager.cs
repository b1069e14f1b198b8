/// <summary>
/// What the audio side tells the player about streamed audio: on Linux desktop YouTube audio
/// cannot be streamed (SongDataManager.IsUnsupportedYouTubeSong), so choosing a YouTube backing
/// track or song there shows this dialog instead.
/// </summary>
public static class DspApiManager
{
    public static void ShowStreamingNotAvailableOnLinuxDialog()
    {
        GenericErrorPopup.Show("YouTube streaming is not available on Linux.");
    }
}

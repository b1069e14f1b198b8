/// <summary>
/// The song creator's transcriptions of a video's audio (YouTubeController.ProcessYoutubeUtility).
/// </summary>
public static class Transcription
{
    /// <summary>What a video's transcription gives: the song to edit and how many notes were transcribed.</summary>
    public class TranscribeVideoOutput
    {
        public TranscribeVideoOutput(SongUpload editorScoreData, int transcribedEventCount)
        {
            EditorScoreData = editorScoreData;
            TranscribedEventCount = transcribedEventCount;
        }

        public SongUpload EditorScoreData { get; private set; }

        public int TranscribedEventCount { get; private set; }
    }
}

using System;
using System.Linq;
using MusicScore;
using UniRx;

/// <summary>
/// Transcribes a YouTube video for the song creator. The transcription is the server's: the
/// request (the kept ApiRequest) names the source file, the transcription mode and the
/// instrument, and the server answers with the transcribed MusicXML, which becomes a new user song
/// for the instrument. Without a server, or when the request fails, the stream ends in an error; an
/// error the server explains is an AudioAnalysisException carrying its message.
/// </summary>
public static class YouTubeController
{
    private const string TranscriptionResource = "/transcriptions";

    public class AudioAnalysisException : Exception
    {
        public AudioAnalysisException(string message) : base(message)
        {
        }
    }

    public static UniRx.IObservable<Transcription.TranscribeVideoOutput> ProcessYoutubeUtility(string fileName,
        TranscriptionService.TranscriptionMode mode, Instrument instrument, IProgress<string> progress)
    {
        var result = new AsyncSubject<Transcription.TranscribeVideoOutput>();
        if (progress != null)
        {
            progress.Report("Transcribing...");
        }
        var request = new ApiRequest(TranscriptionResource, BestHTTP.HTTPMethods.Post);
        request.AddParameter("source", fileName);
        request.AddParameter("mode", mode.ToString());
        request.AddParameter("instrument", instrument.ApiString());
        request.Execute(response =>
        {
            if (!response.IsSuccess)
            {
                // Status 0: no answer at all (no server).
                result.OnError(response.Status == 0
                    ? new Exception("Transcription request failed: no answer from the server")
                    : new AudioAnalysisException(response.Message));
                return;
            }
            Transcription.TranscribeVideoOutput output;
            try
            {
                Score score = PrivarenMusicXmlParser.GetScoreFromXmlDocument(
                    PrivarenMusicXmlParser.GetXmlDocumentFromXmlBytes(response.RawResponse));
                var upload = SongUpload.CreateFromScoreMaintainingTrackIndex(score, 0, 0f);
                upload.Song.Instrument = instrument;
                int noteCount = score.Parts.Count == 0 ? 0
                    : score.Parts[0].Measures.Sum(measure => measure.Notes.Count(note => !note.Rest));
                output = new Transcription.TranscribeVideoOutput(upload, noteCount);
            }
            catch (Exception e)
            {
                result.OnError(new AudioAnalysisException("The transcription could not be read: " + e.Message));
                return;
            }
            result.OnNext(output);
            result.OnCompleted();
        });
        return result;
    }
}

using System;
using System.Collections.Generic;
using Drasaren.MeterTracker;
using Privaren.Analysis;
using UniRx;

/// <summary>
/// The server's analysis of a song creator backing track: its length, rough waveform, onsets,
/// chroma and chord estimates. AnalyzeAsync asks the server for the analysis of an audio link
/// (through the kept ApiRequest): a 202 answer means the server has queued it (the result comes
/// later, as a notification), any other success means it was found. The waveform, onset, chroma
/// and chord files are the server's; this answer names none, so a found analysis carries only its
/// id and the editor's automatic tools stay off. No server, or a failed request, ends the stream
/// in an error (the editor says the analysis failed).
/// </summary>
public class BackingTrackAnalysisData
{
    private const string AnalysisResource = "/audio-analysis";

    public enum AnalysisStatus
    {
        Found,
        Queued
    }

    /// <summary>The server's id of an analysis (the audio link keeps it as ExtractedAudioDataId).</summary>
    public class AnalysisMetaData
    {
        public string Id;
    }

    public class AnalysisResponse
    {
        public BackingTrackAnalysisData AnalysisData;
        public AnalysisMetaData MetaData;
        public AnalysisStatus Status;
    }

    public TimeSpan AnalysisLength { get; private set; }
    public RoughWaveform RoughWaveform { get; private set; }
    public Onsets.Result Onsets { get; private set; }
    public ChromaData ChromaData { get; private set; }
    public List<CMJChordEstimator.ChordEstimate> Chords { get; private set; }

    public static UniRx.IObservable<AnalysisResponse> AnalyzeAsync(SongAudioLink link)
    {
        if (link == null)
        {
            return Observable.Throw<AnalysisResponse>(new ArgumentNullException("link"));
        }
        if (link.AudioUrlType == SongAudioLink.AudioLinkType.Unsupported)
        {
            return Observable.Throw<AnalysisResponse>(new InvalidOperationException("The audio link's type is not supported"));
        }

        var result = new AsyncSubject<AnalysisResponse>();
        var request = new ApiRequest(AnalysisResource, BestHTTP.HTTPMethods.Post);
        request.AddParameter("url", link.AudioURL);
        if (!string.IsNullOrEmpty(link.ExtractedAudioDataId))
        {
            request.AddParameter("extracted_audio_data_id", link.ExtractedAudioDataId);
        }
        request.Execute(response =>
        {
            if (!response.IsSuccess)
            {
                result.OnError(new Exception("Audio analysis request failed: " + response.Status + " " + response.Message));
                return;
            }
            var json = response.DataAsDictionary();
            object id;
            var metaData = new AnalysisMetaData();
            if (json != null && json.TryGetValue("id", out id) && id != null)
            {
                metaData.Id = id.ToString();
            }
            result.OnNext(new AnalysisResponse
            {
                AnalysisData = null,
                MetaData = metaData,
                Status = response.Status == 202 ? AnalysisStatus.Queued : AnalysisStatus.Found
            });
            result.OnCompleted();
        });
        return result;
    }
}

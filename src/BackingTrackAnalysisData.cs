using System;
using System.Collections.Generic;
using Drasaren.MeterTracker;
using Privaren.Analysis;
using UniRx;

/// <summary>
/// The analysis of a song creator backing track: its length, rough waveform, onsets, chroma and
/// chord estimates. AnalyzeAsync asks the server for the analysis of a YouTube link (through the
/// kept ApiRequest): a 202 answer means the server has queued it (the result comes later, as a
/// notification), any other success means it was found; that answer names only the analysis id.
/// Any other link is the audio that the backing track loader holds: it is analysed on the device
/// in one pass and found, with no metadata. A failed request or load ends the stream in an error
/// (the editor says the analysis failed).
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
        if (link.AudioUrlType != SongAudioLink.AudioLinkType.YouTube)
        {
            // The loader hands out another reference to the track it already holds; it is held
            // only while the analysis runs.
            return BackingTrackLoader.Load(link, null, null, null).Select(loaded =>
            {
                using (loaded)
                {
                    var song = loaded.Target as Mp3Song;
                    return new AnalysisResponse
                    {
                        AnalysisData = song == null ? null : AnalyzeAudioFile(song.AudioFile),
                        Status = AnalysisStatus.Found
                    };
                }
            });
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

    /// <summary>
    /// Analyses the whole file in one pass with all processors together, on a copy of the file
    /// opened again, so the track's own play position stays. The length comes from the file.
    /// </summary>
    private static BackingTrackAnalysisData AnalyzeAudioFile(NativeAudioFile playedFile)
    {
        using (var audioFile = (NativeAudioFile)playedFile.Clone())
        {
            // The sampler's frame is the waveform's frame: one peak a block of 256.
            var peaks = new List<float>();
            var roughWaveformSampler = new RoughWaveformSampler(256, peak => peaks.Add(peak));
            var chromaParameters = ChromaData.CreateParameters(audioFile.SampleRate, TimeSpan.FromSeconds(0.1));
            var chromaData = new ChromaData(chromaParameters);
            var chromaProcessor = new ChromaProcessor(new Drasaren.WelEvaluator.Chroma.Buffers(chromaParameters),
                frame => chromaData.ChromaFrames.Add(frame));
            var meterParameters = new MeterParameters(audioFile.SampleRate);
            var onsets = new Onsets(audioFile.SampleRate, meterParameters.TFbandCount, meterParameters.TFframeSz, 2);
            var chordEstimator = new CMJChordEstimator(new CMJChordEstimator.Parameters(audioFile.SampleRate));
            ProcessWith(audioFile, new List<IProcessor>
            {
                roughWaveformSampler,
                chromaProcessor,
                new OnsetsProcessor(onsets),
                new CMJChordEstimateProcessor(chordEstimator)
            }, 256);
            // Onsets work across the whole recording, so they are read after the last block.
            return new BackingTrackAnalysisData
            {
                AnalysisLength = audioFile.Duration,
                RoughWaveform = new RoughWaveform(audioFile.SampleRate, 256, peaks.ToArray()),
                Onsets = onsets.ProcessAcrossTime(),
                ChromaData = chromaData,
                Chords = chordEstimator.GetChordEstimates()
            };
        }
    }

    /// <summary>
    /// The file read from its start in blocks of blockSize; each block, its two channels mixed,
    /// is handed to every processor.
    /// </summary>
    private static void ProcessWith(NativeAudioFile audioFile, List<IProcessor> processors, int blockSize)
    {
        var left = new float[blockSize];
        var right = new float[blockSize];
        int count;
        while ((count = audioFile.Read(left, 0, right, 0, blockSize)) > 0)
        {
            for (int i = 0; i < count; i++)
            {
                left[i] = (left[i] + right[i]) * 0.5f;
            }
            foreach (var processor in processors)
            {
                processor.Process(left, 0, count);
            }
        }
    }
}

/*
 * Builds analysis data for a backing track (waveform, chroma, onsets, and optional chords, melody
 * and bass notes) from an AudioLink and returns it as an observable FetchResult. YouTube links go
 * to the web backend, which either answers with metadata whose data files are downloaded and
 * combined, or reports the song as queued. Other supported links are loaded as user files and
 * analysed on the device in one pass over the raw audio. The two-argument Fetch wraps the
 * one-argument one: on a queued result it waits for a backend notification for that video, then
 * fetches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Analysis;
using BestHTTP;
using MiniJSON;
using MusicXMLUtils.Structure;
using Newtonsoft.Json;
using Drasaren.MeterTracker;
using UniRx;
using UnityEngine;
using Privaren.Analysis;
using Privaren.Networking;

public class BackingTrack
{
    /// <summary>
    /// Optional analysis parts default to null, and the presence properties below treat null as
    /// absent; locally analysed tracks pass chords only, so melody and bass stay null.
    /// </summary>
    public BackingTrack(TimeSpan length, RoughWaveform waveform, Onsets.Result onsets, ChromaData chromaData,
        List<CMJChordEstimator.ChordEstimate> chords = null, EstimatedNotes melodyData = null, EstimatedNotes bassData = null)
    {
        AnalysisLength = length;
        RoughWaveform = waveform;
        Onsets = onsets;
        ChromaData = chromaData;
        Chords = chords;
        MelodyData = melodyData;
        BassData = bassData;
    }

    public TimeSpan AnalysisLength { get; private set; }
    public RoughWaveform RoughWaveform { get; private set; }
    public Onsets.Result Onsets { get; private set; }
    public ChromaData ChromaData { get; private set; }
    public List<CMJChordEstimator.ChordEstimate> Chords { get; private set; }
    public EstimatedNotes MelodyData { get; private set; }
    public EstimatedNotes BassData { get; private set; }

    public bool IsChordDataPresent
    {
        // Null and an empty list both count as no chord data; LoadEstimatedChords yields an empty
        // list when the JSON holds no usable chords.
        get { return Chords != null && Chords.Count > 0; }
    }

    public bool IsMelodyDataPresent
    {
        // A null melody, as produced when no melody files are listed or the note JSON fails to
        // parse, reads as absent.
        get { return MelodyData != null && MelodyData.HasNotes(1); }
    }

    public bool IsBassDataPresent
    {
        get { return BassData != null && BassData.HasNotes(1); }
    }

    /// <summary>
    /// Queued means the backend accepted the request but has not finished analysing; the result
    /// then carries only metadata and a null AnalysisData.
    /// </summary>
    public enum FetchStatus
    {
        Ready,
        Queued
    }

    public struct FetchResult
    {
        public readonly BackingTrack AnalysisData;
        public readonly SongMetaData MetaData;
        public readonly FetchStatus Status;

        public FetchResult(BackingTrack data, SongMetaData meta, FetchStatus status)
        {
            AnalysisData = data;
            MetaData = meta;
            Status = status;
        }

        public static FetchResult CreateQueuedResult(SongMetaData meta)
        {
            return new FetchResult(null, meta, FetchStatus.Queued);
        }
    }

    /// <summary>
    /// On Ready the result passes straight through. On Queued it listens on the channel for the
    /// first SongAnalyzedData of type youtube whose external id matches the id taken from the link,
    /// then fetches again and keeps the refetch only if its status is Ready.
    /// </summary>
    public static IObservable<FetchResult> Fetch(AudioLink link, WelBackendChannel channel)
    {
        return Fetch(link).ContinueWith(result =>
        {
            if (result.Status == FetchStatus.Ready)
                return Observable.Return(result);
            if (result.Status == FetchStatus.Queued)
            {
                return
                    Observable.Single(
                        channel.IncomingNotifications.OfType<BackendMessage, BackendNotification<SongAnalyzedData>>().Select(message => message.Data)
                        /* filtering for YouTubeId */
                        .Where(
                            (SongAnalyzedData it) =>
                                it.Type == "youtube" &&
                                it.ExternalId == UrlHelpers.ExtractYouTubeIdFromUrl(link.AudioURL)).Take(1)
                        /* continuing with a new fetch */
                        .ContinueWith(updatedSongInformation => BackingTrack.Fetch(link)),
                        fetchResult => fetchResult.Status == FetchStatus.Ready);
            }
            // Any status other than Ready or Queued ends the sequence with an error.
            throw new InvalidOperationException("Unknown status value " + result.Status);
        });
    }

    public static IObservable<FetchResult> Fetch(AudioLink link)
    {
        // Failures are returned as failing observables rather than thrown, so callers receive them
        // through OnError.
        if (link == null)
        {
            return Observable.Throw<FetchResult>(new NullReferenceException("AudioLink is null"));
        }

        // YouTube links are analysed by the backend and Unsupported is rejected; every other type
        // is loaded as a file and analysed locally.
        if (link.AudioUrlType == AudioLink.AudioUrlTypes.YouTube)
        {
            return FetchThroughBackend(link);
        }
        if (link.AudioUrlType == AudioLink.AudioUrlTypes.Unsupported)
        {
            return Observable.Throw<FetchResult>(
                new InvalidOperationException("BackingTrack type is not supported"));
        }
        return UGCFileLoader.Load(link)
            .Select(
                (ReferenceCounted<UGCAudioLink> loadedLink) =>
                {
                    // An extra reference keeps the loaded link alive while it is analysed, and the
                    // finally block releases it even if analysis throws. The result has no
                    // metadata, and AnalysisData is null when the link is not native audio or
                    // reading it failed.
                    ReferenceCounted<UGCAudioLink> referenceCounted =
                        loadedLink.Reference();
                    FetchResult result;
                    try
                    {
                        result =
                            new FetchResult(BackingTrack.CreateFromAudioFile(referenceCounted.Target), null,
                                FetchStatus.Ready);
                    }
                    finally
                    {
                        if (referenceCounted != null)
                        {
                            ((IDisposable) referenceCounted).Dispose();
                        }
                    }

                    return result;
                });
    }

    private static IObservable<FetchResult> FetchThroughBackend(AudioLink link)
    {
        string text = UrlHelpers.ExtractYouTubeIdFromUrl(link.AudioURL);
        return Observable.SelectMany<ObjectResponse<SongMetaData>, FetchResult>(WebBackend.GetAudioData(text),
            (Func<ObjectResponse<SongMetaData>, IObservable<FetchResult>>) (response =>
            {
                IObservable<FetchResult> result;
                // HTTP 202 Accepted means the backend has queued the analysis, so the result
                // carries only the metadata; any other status is treated as ready and the listed
                // data files are downloaded.
                if (response.Status != 202)
                {
                    result = BackingTrack.LoadSongAndMidiData(response.Data);
                }
                else
                {
                    result = Observable.Return<FetchResult>(FetchResult.CreateQueuedResult(response.Data));
                }

                return result;
            }));
    }

    private static IObservable<FetchResult> LoadSongAndMidiData(SongMetaData metaData)
    {
        // CombineLatest emits only after all six loaders have produced a value, so the optional
        // loaders emit null rather than nothing; an error from any loader fails the whole result.
        IObservable<FetchResult> iObservable = Observable.CombineLatest<RoughWaveform, ChromaData, Onsets.Result,
                List<CMJChordEstimator.ChordEstimate>, EstimatedNotes, EstimatedNotes, FetchResult>(
            BackingTrack.LoadPeakData(metaData), BackingTrack.LoadChromaData(metaData),
            BackingTrack.LoadOnsetData(metaData), BackingTrack.LoadEstimatedChords(metaData),
            BackingTrack.LoadEstimatedMelody(metaData), BackingTrack.LoadEstimatedBass(metaData),
            (RoughWaveform peakData, ChromaData chromaData, Onsets.Result onsetData, List<CMJChordEstimator.ChordEstimate> chords,
            EstimatedNotes melodydata, EstimatedNotes bassdata) =>
            {
                // Track length comes from the chroma data's duration, not from the metadata.
                var length = chromaData.Duration;
                BackingTrack backingTrack = new BackingTrack(length, peakData,
                    onsetData, chromaData, chords, melodydata, bassdata);
                return new FetchResult(backingTrack, metaData, FetchStatus.Ready);
            });
        return iObservable;
    }

    private static IObservable<RoughWaveform> LoadPeakData(SongMetaData meta)
    {
        // Peak, chroma and onset files are treated as required, unlike melody, bass and chords,
        // which are checked for absence first.
        var listData = FileLinkSorter.SelectBestFile(meta.DataURLs.PeakFiles);
        // Each downloaded file is parsed by the ReadFromFile of the matching data type.
        return 
            Observable.Select<Download, RoughWaveform>(HTTP.DownloadFile(new Uri(listData.Url)), 
            (Func<Download, RoughWaveform>) (download => RoughWaveform.ReadFromFile(download)));
    }

    private static IObservable<ChromaData> LoadChromaData(SongMetaData meta)
    {
        var listData = FileLinkSorter.SelectBestFile(meta.DataURLs.ChromaFiles);
        return 
            Observable.Select<Download, ChromaData>(HTTP.DownloadFile(new Uri(listData.Url)), 
            (Func<Download, ChromaData>) (download => ChromaData.ReadFromFile(download)));
    }

    private static IObservable<Onsets.Result> LoadOnsetData(SongMetaData meta)
    {
        var listData = FileLinkSorter.SelectBestFile(meta.DataURLs.OnsetsFiles);
        return Observable.Select<Download, Onsets.Result>(HTTP.DownloadFile(new Uri(listData.Url)), 
            (Func<Download, Onsets.Result>) (download => Drasaren.MeterTracker.Onsets.Result.ReadFromFile(download)));
    }

    private static IObservable<EstimatedNotes> LoadEstimatedMelody(SongMetaData meta)
    {
        // With no melody files listed, null is emitted at once so the combined load can still
        // complete.
        if (meta.DataURLs.MelodyFiles == null || !meta.DataURLs.MelodyFiles.Any())
        {
            return Observable.Return<EstimatedNotes>(null);
        }

        var listData = FileLinkSorter.SelectBestFile(meta.DataURLs.MelodyFiles);
        return BackingTrack.LoadEstimatedNotes(listData.Url);
    }

    private static IObservable<EstimatedNotes> LoadEstimatedBass(SongMetaData meta)
    {
        if (meta.DataURLs.BassFiles == null || !meta.DataURLs.BassFiles.Any())
        {
            return Observable.Return<EstimatedNotes>(null);
        }

        var listData = FileLinkSorter.SelectBestFile(meta.DataURLs.BassFiles);
        return BackingTrack.LoadEstimatedNotes(listData.Url);
    }
    
    private static IObservable<EstimatedNotes> LoadEstimatedNotes(string url)
    {
        // The JSON must be an object holding target, key and notes; otherwise a warning is logged
        // and null is emitted. Notes lacking pitch, start or end are skipped, and times parse as
        // TimeSpan strings, so pitch 60, start 00:00:01.5 and end 00:00:02 become one note lasting
        // half a second.
        return ObservableWWW.Get(url).Select((string json) =>
        {
            var data = Json.Deserialize(json) as Dictionary<string, object>;
            if (data != null && data.ContainsKey("target") && data.ContainsKey("key") &&
                data.ContainsKey("notes"))
            {
                var notes = data["notes"] as List<object>;
                List<EstimatedNotes.Note> list = new List<EstimatedNotes.Note>();
                if (notes != null)
                {
                    foreach (var item in notes)
                    {
                        var noteData = item as Dictionary<string, object>;
                        if (noteData.ContainsKey("pitch") && noteData.ContainsKey("start") && noteData.ContainsKey("end"))
                        {
                            var note = new EstimatedNotes.Note(Int32.Parse(noteData["pitch"].ToString()),
                                TimeSpan.Parse(noteData["start"] as string), TimeSpan.Parse(noteData["end"] as string));
                            list.Add(note);
                        }
                    }
                }

                // Key goes through ToString before parsing, so it works whether the JSON holds it
                // as a number or as a string.
                EstimatedNotes.TranscriptionTarget target = EnumHelpers.ParseEnum<EstimatedNotes.TranscriptionTarget>(data["target"] as string, true);
                return new EstimatedNotes(target, int.Parse(data["key"].ToString()), list);
            }
            YLog.UnityLogger(YLog.Level.Warn, "Note file JSON parsing failed, URL: " + url);
            return null;
        });
    }
    
    static IObservable<List<CMJChordEstimator.ChordEstimate>> LoadEstimatedChords(SongMetaData metaData)
    {
        if (metaData.DataURLs.ChordEstimateFiles == null || !metaData.DataURLs.ChordEstimateFiles.Any())
            return Observable.Return<List<CMJChordEstimator.ChordEstimate>>(null);
        var fileLink = FileLinkSorter.SelectBestFile(metaData.DataURLs.ChordEstimateFiles);
        // A body that is not a JSON object, or a chords value that is not a list, yields an empty
        // list rather than null. Each entry's root is parsed by ParseRoot and its type by the XML
        // attribute name of KindValue, and the chord is converted to the estimator's own chord
        // type.
        return ObservableWWW.Get(fileLink.Url).Select(json =>
        {
            var chords = new List<CMJChordEstimator.ChordEstimate>();
            var data = Json.Deserialize(json) as Dictionary<string, object>;
            if (data == null)
                return chords;
            var list = data["chords"] as List<object>;
            if (list == null)
                return chords;
            foreach (var current in list)
            {
                var dictionary = current as Dictionary<string, object>;
                var chordEstimate = new ChordEstimatesJson.ChordEstimate(ParseRoot(dictionary["root"] as string),
                    EnumHelpers.ParseXmlAttributeEnum<KindValue>(dictionary["type"] as string),
                    TimeSpan.Parse(dictionary["start"] as string), TimeSpan.Parse(dictionary["end"] as string));
                chords.Add(chordEstimate.ToCmjChordEstimate());
            }

            return chords;
        });
    }
    
    private static BackingTrack CreateFromAudioFile(UGCAudioLink audioLink)
    {
        // Only native audio links are analysed. A null link, any other UGCAudioLink subtype, or an
        // exception while reading the file gives null; the exception is only logged.
        if (audioLink == null)
        {
            return null;
        }
        BackingTrack backingTrack = null;
        if (audioLink is UGCNativeAudioLink nativeLink)
        {
            try
            {
                // The raw file is disposed once analysis ends, whether or not it succeeded.
                using (RawAudioFile rawaudiofile = new RawAudioFile(nativeLink.AudioFile.File))
                {
                    RawAudioFile audioFile = rawaudiofile;
                    backingTrack = BackingTrack.AnalyzeAudioFile(audioFile);
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning((object) ("UGC: Failed to load raw audio file, exception: " + ex.ToString()));
            }
        }
        return backingTrack;
    }
    
    private static BackingTrack AnalyzeAudioFile(RawAudioFile audioFile)
    {
        // All four processors are fed in a single pass over the file. The value 256 is passed
        // alike to the sampler, the RoughWaveform constructor and the block processor.
        var samples = new List<float>();
        var roughWaveformSampler = new RoughWaveformSampler(256, (Action<float>) (sample => samples.Add(sample)));
        Drasaren.WelEvaluator.Chroma.Parameters chromaDataParameters =
            ChromaData.CreateParameters(audioFile.SampleRate, TimeSpan.FromSeconds(0.1));
        var chromaData = new ChromaData(chromaDataParameters);
        // Chroma frames and waveform samples are collected through callbacks into local
        // collections while processing runs.
        var chromaProcessor = new ChromaProcessor(
            new Drasaren.WelEvaluator.Chroma.Buffers(chromaDataParameters),
            (Action<Drasaren.WelEvaluator.Chroma>) (frame => chromaData.ChromaFrames.Add(frame)));
        var meterParameters = new Drasaren.MeterTracker.MeterParameters(audioFile.SampleRate);
        var onsets = new Onsets(audioFile.SampleRate, meterParameters.TFbandCount, meterParameters.TFframeSz, 2);
        var onsetsProcessor = new OnsetsProcessor(onsets);
        var parameters = new CMJChordEstimator.Parameters((double) audioFile.SampleRate);
        var chordEstimator = new CMJChordEstimator(parameters);
        var chordEstimates = new CMJChordEstimateProcessor(chordEstimator);
        var list = new List<IProcessor>
        {
            roughWaveformSampler,
            chromaProcessor,
            onsetsProcessor,
            chordEstimates
        };
        RawAudioFileProcessor.ProcessWith(audioFile, list, 256);
        // Onsets and chords are read only after ProcessWith has consumed the whole file.
        Onsets.Result result = onsets.ProcessAcrossTime();
        var roughWaveform = new RoughWaveform(audioFile.SampleRate, 256, samples.ToArray());
        var backingTrackList = chordEstimator.GetChordEstimates();
        return new BackingTrack(audioFile.Length, roughWaveform, result, chromaData, backingTrackList);
    }
    
    /// <summary>
    /// The first character gives the step, and an optional second character b or # lowers or raises
    /// it by one. Bb gives B with alter -1 and F# gives F with alter 1; C, or any other second
    /// character, keeps alter 0.
    /// </summary>
    private static MusicXMLUtils.Structure.Root ParseRoot(string rootName)
    {
        MusicXMLUtils.Structure.Step step =
            EnumHelpers.ParseEnum<MusicXMLUtils.Structure.Step>(rootName.Substring(0, 1), false);
        int alter = 0;
        if (rootName.Length > 1)
        {
            switch (rootName[1])
            {
                case 'b':
                    alter = -1;
                    break;
                case '#':
                    alter = 1;
                    break;
            }
        }
        return MusicXMLUtilsExtensions.CreateRoot(step, alter);
    }
}

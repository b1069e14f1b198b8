/*
 * Holds the results of analysing a song's audio (its length, a coarse waveform, onsets, chroma
 * frames and optional chord estimates) and builds them along one of two paths. ReadFromAudioLink
 * picks the path by link type. YouTube links ask a remote analysis service for metadata, then
 * download each precomputed result file and combine them once all have arrived. Other supported
 * links load the audio locally and run every analyser over the samples in a single pass. Results
 * arrive as an observable of AnalysisResult, which also says whether the remote analysis is still
 * queued.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Newtonsoft.Json;
using Privaren.Analysis;
using Privaren.Networking;
using MusicXMLUtils;
using MusicXMLUtils.Structure;
using Drasaren.WelEvaluator.Chroma;
using MusicRepresentations.Utils;
using Result = Drasaren.MeterTracker.Onsets.Result;

public class AnalyzedSong
{
    /// <summary>
    /// Chords defaults to null, which is what callers see when no chord estimates exist.
    /// </summary>
    public AnalyzedSong(TimeSpan analysisLength, RoughWaveform roughWaveform, Result onsets,
                             ChromaData chromaData, List<CMJChordEstimator.ChordEstimate> chords = null) {
        AnalysisLength = analysisLength;
        RoughWaveform = roughWaveform;
        Onsets = onsets;
        ChromaData = chromaData;
        Chords = chords;
    }

    public TimeSpan AnalysisLength
    {
        get;
        private set;
    }
    public RoughWaveform RoughWaveform
    {
        get;
        private set;
    }
    public Result Onsets
    {
        get;
        private set;
    }
    public ChromaData ChromaData
    {
        get;
        private set;
    }

    public List< CMJChordEstimator.ChordEstimate > Chords{
        get;
        private set;
    }

    public enum AnalysisStatus
    {
        Ready,
        Queued
    }

    /// <summary>
    /// Queued results carry only metadata, with null analysis data. Locally built results carry
    /// null metadata, and their analysis data is null when the audio could not be analysed.
    /// </summary>
    public struct AnalysisResult
    {
        public readonly AnalyzedSong AnalysisData;
        public readonly AnalyzedSongMetaData MetaData;
        public readonly AnalysisStatus Status;

        public AnalysisResult(AnalyzedSong analysisData, AnalyzedSongMetaData metaData, AnalysisStatus status) {
            AnalysisData = analysisData;
            MetaData = metaData;
            Status = status;
        }

        public static AnalysisResult CreateQueued(AnalyzedSongMetaData metaData) {
            return new AnalysisResult(null, metaData, AnalysisStatus.Queued);
        }
    }

    /// <summary>
    /// A null link is reported through the observable's error channel rather than thrown. YouTube
    /// is checked first, a None type errors, and every other type goes to local loading.
    /// </summary>
    public static IObservable<AnalysisResult> ReadFromAudioLink(AudioLink audioLink) {
        if(audioLink == null)
            return Observable.Throw<AnalysisResult>( new NullReferenceException("AudioLink is null") );
        if(audioLink.AudioUrlType == AudioLink.AudioUrlTypeEnum.YouTube)
            return FromYouTube(audioLink);
        switch(audioLink.AudioUrlType){
            case AudioLink.AudioUrlTypeEnum.None:
                return Observable.Throw<AnalysisResult>( new InvalidOperationException("BackingTrack type is not supported"));
            default:
                return FromAudioAsset(audioLink);
        }
    }

    private static IObservable<AnalysisResult> FromYouTube(AudioLink audioLink) {
        String videoId = YouTubeLinks.GetVideoId(audioLink.AudioURL);
        IObservable<ObjectResponse<AnalyzedSongMetaData>> observable = SongAnalysisService.GetAnalysis(videoId);

        return observable.SelectMany(response =>  {

            // Status 202 means the service accepted the request but has not finished, so a queued
            // result is emitted instead of downloading files.
            if(response.Status == 202) {
                var value = Observable.Return( AnalysisResult.CreateQueued(response.Data));
                return value;
            } else {
                return FromMetaData(response.Data);
            }

        });
    }

    private static IObservable<AnalysisResult> FromMetaData(AnalyzedSongMetaData metaData) {

        // CombineLatest emits only once all four sources have produced a value, so a result
        // appears only after every download completes; the analysis length is taken from the
        // chroma data's duration.
        IObservable<AnalysisResult> combined = Observable.CombineLatest(GetRoughWaveformObservable(metaData), GetChromaObservable(metaData), GetOnsetsObservable(metaData), GetChordsObservable(metaData),
                                                                      (roughWaveform, chromaData, onsetsResult, chordsResult) => {
            TimeSpan analysisLength = chromaData.Duration;
            AnalyzedSong analysisData = new AnalyzedSong(analysisLength, roughWaveform, onsetsResult, chromaData, chordsResult);
            return new AnalysisResult(analysisData, metaData, AnalysisStatus.Ready);
        });

        return combined;
    }

    private static IObservable<RoughWaveform> GetRoughWaveformObservable(AnalyzedSongMetaData metaData) {
        // First throws if the service lists no peak files; the chroma and onset lookups below
        // behave the same way.
        var roughWaveformLink = metaData.DataURLs.PeakFiles.First();
        var roughWaveformRequest = Privaren.Networking.HTTP.DownloadFile(new Uri(roughWaveformLink.Url));
        return roughWaveformRequest.Select(obj => RoughWaveform.ReadFromFile( obj ) );
    }

    private static IObservable<ChromaData> GetChromaObservable(AnalyzedSongMetaData metaData) {
        var chromasLink = metaData.DataURLs.ChromaFiles.First();
        var chromasRequest = Privaren.Networking.HTTP.DownloadFile(new Uri(chromasLink.Url));
        return chromasRequest.Select( obj => ChromaData.ReadFromFile( obj ) );
    }

    private static IObservable<Result> GetOnsetsObservable(AnalyzedSongMetaData metaData) {
        var onsetsLink = metaData.DataURLs.OnsetsFiles.First();
        var onsetsRequest = Privaren.Networking.HTTP.DownloadFile(new Uri(onsetsLink.Url));
        return onsetsRequest.Select( obj => Result.ReadFromFile( obj) );

    }

    private static IObservable<List<CMJChordEstimator.ChordEstimate>> GetChordsObservable(AnalyzedSongMetaData metaData) {
        // Chord files are optional, so a single null is emitted instead, which lets the combine
        // above still fire.
        if( metaData.DataURLs.ChordEstimateFiles == null || !metaData.DataURLs.ChordEstimateFiles.Any() ) {
            return Observable.Return( (List<CMJChordEstimator.ChordEstimate>)null );
        }

        var chordEstimateLink = metaData.DataURLs.ChordEstimateFiles.First();
        var observable = ObservableWWW.Get(chordEstimateLink.Url);

        return observable.Select( json => {

            // Expects a JSON object whose "chords" array holds objects with string root, type,
            // start and end fields.
            var dictionary = MiniJSON.Json.Deserialize( json ) as Dictionary<string, object>;
            var chords = dictionary["chords"] as List<object>;
            var chordEstimates = new List<CMJChordEstimator.ChordEstimate>();
            foreach( var chord in chords ) {
                var chordDict = chord as Dictionary<string, object>;
                // Splits a root name into step and alteration using its first two characters. "Bb"
                // gives B with -1, "F#" gives F with +1, and "C" or any other second character
                // gives alteration 0.
                Func<string, Root> toRoot = (name) => {
                    Step step = EnumHelpers.ParseEnum<Step>( name.Substring( 0 , 1), false);
                    int alter = 0;
                    if( name.Length > 1 ) {
                        switch( name[1] ) {
                            case 'b':
                                alter = -1;
                                break;
                            case '#':
                                alter = 1;
                                break;
                            default:
                                break;
                        }
                    }
                    return MusicXMLUtilsExtensions.CreateRoot(step, alter);
                };
                // Start and end are parsed as TimeSpan strings, and the kind is matched against
                // its XML attribute names before conversion to the estimator's own type.
                var chordEstimate = new Privaren.Analysis.ChordEstimatesJson.ChordEstimate (
                    toRoot(chordDict["root"] as string),
                    EnumHelpers.ParseXmlAttributeEnum<KindValue>( chordDict["type"] as string),
                    TimeSpan.Parse(chordDict["start"] as string),
                    TimeSpan.Parse(chordDict["end"] as string) );
                chordEstimates.Add( chordEstimate.ToCmjChordEstimate() );
            }
            return chordEstimates;
        });
    }

    private static AnalyzedSong CreateFromSourceAudio(LoadedAudio audio) {

        if(audio == null)
            return null;
    
        AnalyzedSong analyzedSong = null;

        // Only native audio is analysed; any other loaded audio, or an exception while reading the
        // file, yields null.
        if( audio is NativeLoadedAudio ) {
            var track = audio as NativeLoadedAudio;
            try {
                // The raw file is disposed as soon as analysis returns, since all results are
                // built inside this block.
                using (RawAudioFile rawAudioFile = new RawAudioFile(track.AudioFile.File)) {
                    analyzedSong = ReadFromAudioFile(rawAudioFile);
                }
            }
            catch(Exception ex) {
                Debug.LogWarning("UGC: Failed to load raw audio file, exception: " + ex.ToString());
            }  
        }
        return analyzedSong;
    }

    private static AnalyzedSong ReadFromAudioFile(RawAudioFile rawAudioFile) {
        // Shared by the waveform sampler, the processing pass and the RoughWaveform constructor,
        // so each peak is described with the same block length it was measured over.
        int sampleBlockSize = 256;
        // Rough waveform.
        var peaks = new List<float>();
        var roughWaveformSampler = new RoughWaveformSampler(sampleBlockSize, ( float peak ) => {
            peaks.Add( peak );
        });

        // Chroma data.
        var chromaDataParameters = ChromaData.CreateParameters( rawAudioFile.SampleRate, System.TimeSpan.FromSeconds( 0.1 ) );
        var chromaData = new ChromaData( chromaDataParameters );

        var chromaProcessor = new ChromaProcessor( new Buffers( chromaDataParameters ), ( chromaFrame ) => {
            chromaData.ChromaFrames.Add( chromaFrame );
        });

        // Beats.
        var meterParameters = new Drasaren.MeterTracker.MeterParameters( rawAudioFile.SampleRate );
        var onsets =
            new Drasaren.MeterTracker.Onsets( rawAudioFile.SampleRate, meterParameters.TFbandCount, meterParameters.TFframeSz, 2 );

        var onsetsProcessor = new OnsetsProcessor( onsets );


        var chordParameters = new CMJChordEstimator.Parameters( (double)rawAudioFile.SampleRate );
        var chordEstimate = new CMJChordEstimator( chordParameters );
        var chordProcessor = new CMJChordEstimateProcessor(chordEstimate);

        // All four analysers receive the same sample blocks from a single ProcessWith call.
        var processors = new List< IProcessor > { roughWaveformSampler, chromaProcessor, onsetsProcessor, chordProcessor };

        rawAudioFile.ProcessWith( processors, sampleBlockSize );

        // Onsets and chords are finalised only after the pass completes, so these calls must
        // follow ProcessWith.
        Result onsetsResult = onsets.ProcessAcrossTime();
        RoughWaveform roughWaveform = new RoughWaveform( rawAudioFile.SampleRate, sampleBlockSize, peaks.ToArray() );
        var chordsResult = chordEstimate.GetChordEstimates();

        AnalyzedSong analysisData = new AnalyzedSong(rawAudioFile.Length, roughWaveform, onsetsResult, chromaData, chordsResult);
        return analysisData;
    }

    private static IObservable<AnalysisResult> FromAudioAsset(AudioLink audioLink) {
        IObservable<ReferenceCounted<LoadedAudio>> audio =
            Either.SelectRight<AudioLink.AudioInfo, ReferenceCounted<LoadedAudio>>(AudioLoader.Load(audioLink, null));
        // Analysis runs synchronously inside Select while a reference to the loaded audio is held,
        // and that reference is released when the using block ends.
        return audio.Select( loadedAudio => {
            using(var audioReference = loadedAudio.Reference()) {
                return new AnalysisResult( CreateFromSourceAudio(audioReference.Target), null, AnalysisStatus.Ready );
            }
        });
    }
}

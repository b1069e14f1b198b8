/*
 * Loads, parses and caches exercise data for songs. A song's id, or its parent song's id when it
 * has none, is both the cache key and part of the download URL. On a cache miss, LoadAndParse
 * downloads the song's editable-format bytes and parses them as MusicXML or Guitar Pro on the
 * thread pool. It then syncs the part count back to the server and delivers the result on the main
 * thread. The public methods read, remove or clear cache entries.
 */
using System.Collections.Generic;
using System;
using BestHTTP;
using UnityEngine;
using Privaren.Networking;

using PhoneGuitarTab.Tablature.GuitarPro;
using UniRx;

using MusicScore;
using MusicRepresentations;

public static class ExerciseDataLoader
{
    /// <summary>
    /// Loads exercise data from URL.
    /// </summary>
    public static IObservable<ExerciseDataNew> LoadExerciseData(Song song, IProgress<float> progress = null)
    {
        // The throwaway subscription, with errors ignored, starts the load right away even if the
        // caller never subscribes; the returned observable comes from a second Get for the same
        // song.
        Observable.CatchIgnore(cache.Get(song, progress)).Subscribe();
        return cache.Get(song, progress);
    }

    /// <summary>
    /// Return previously loaded exercise data or null if not yet loaded.
    /// </summary>
    public static ExerciseDataNew GetLoadedExerciseData(Song song)
    {
        // Only the song's own SongId is checked here, so a song known only by ParentSongId returns
        // null.
        if (song.SongId == null)
        {
            return null;
        }
        
        ExerciseDataNew value;
        cache.GetValueIfLoaded(song, out value);
        return value;
    }

    /// <summary>
    /// Releases cache for all but given song.
    /// </summary>
    public static void ReleaseCacheExcept(Song song)
    {
        cache.ClearExcept(song);
    }

    /// <summary>
    /// Releases cache for given song.
    /// </summary>
    public static bool ReleaseCacheForSong(Song song)
    {
        if (song == null || SongId(song) == null)
        {
            return false;
        }
        return cache.Remove(song);
    }

    /// <summary>
    /// Clears whole exercise data cache.
    /// </summary>
    public static void ClearExerciseCache()
    {
        cache.Clear();
    }

    public static ExerciseDataNew ParseBytesEfToExerciseData(Song song, byte[] bytes)
    {
        GpFile file = GuitarProFileTool.ImportGuitarProData(bytes);

        // Finger processing runs on every track of non-user songs; user songs skip it.
        if (!song.IsUserSong)
        {
            for (int trackIndex = 0; trackIndex < file.TrackCount; ++trackIndex)
            {
                List<Beat> beats = GuitarProFileTool.GetAllBeatsFromTrack(file, trackIndex);
                TabFingers.ProcessFingers(beats);
            }
        }

        ExerciseDataNew exerciseData = ExerciseDataNew.FromGpFile(song, file);

        return exerciseData;
    }

    public static ExerciseDataNew ParseBytesMxlToExerciseData(Song song, byte[] bytes)
    {
        byte[] musicXmlBytes = Utilities.ExtractMusicXmlFromCompressedMxl(bytes);
        var musicXmlContent = PrivarenMusicXmlParser.GetXmlDocumentFromXmlBytes(musicXmlBytes);
        Score score = PrivarenMusicXmlParser.GetScoreFromXmlDocument(musicXmlContent);
        // Each part gets tied-note links and finger info copied onto its notes before wrapping;
        // the same score serves as both original and working score.
        foreach (Part part in score.Parts)
        {
            part.CreateTiedNoteReferences();
            Utilities.CopyFingerInfoForNotesInPart(part);
        }
        return new ExerciseDataNew(song, score);
    }

    private static IObservable<ExerciseDataNew> LoadAndParse(Song song, IProgress<float> progress)
    {
        // Any format other than MXL goes through the Guitar Pro parser.
        var parser = song.EFType == Song.EditableFormatType.MXL ? (Func<Song, byte[], ExerciseDataNew>)ParseBytesMxlToExerciseData : ParseBytesEfToExerciseData;
        Uri songEfUri = GetSongEfUri(song);

        // Parsing and the aux-data update run on the thread pool; only the final result moves to
        // the main thread, and failures are logged as they pass through.
        return HTTP
            .RequestBytes(new BasicRequest(songEfUri), progress)
            .ObserveOn(Scheduler.ThreadPool)
            .Select(r => parser(song, r.Data))
            .Do(a => UpdateSongsAuxData(a))
            .ObserveOnMainThread()
            .DoOnError(e => LogErrorCount(e));
    }

    private static Uri GetSongEfUri(Song song)
    {
        // Yields /songs/gp/{id} or /songs/mxl/{id} from the lower-cased format name.
        var uri = UrlBuilder.FromFormatWithBaseUrl(ApiAddresses.ApiAddress, "/songs/{0}/{1}", song.EFType.ToString().ToLower(), SongId(song));
        SyllabusManager.AddSyllabusVersionParameters(uri);
        return (Uri)uri;
    }

    private static string SongId(Song song)
    {
        return song != null ? (song.SongId ?? song.ParentSongId) : null;
    }

    private static void UpdateSongsAuxData(ExerciseDataNew exerciseData)
    {
        Song song = exerciseData.Song;
        // When the stored part count differs from the number of time sections, the new count is
        // posted and the local copy updated. For example, PartCount 0 with 4 sections posts
        // part_count=4 and sets 4, so a later load with 4 sections posts nothing.
        if (song.SongId != null && song.AuxData.PartCount != exerciseData.IncompleteTimeSections.Count)
        {
            ApiRequest queue = new ApiRequest("/songs/{songId}/auxdata", HTTPMethods.Post, null, false);
            queue.AddUrlSegment("songId", song.SongId);
            queue.AddParameter("part_count", exerciseData.IncompleteTimeSections.Count);
            queue.Execute(null);

            song.AuxData.PartCount = exerciseData.IncompleteTimeSections.Count;
        }
    }

    private static AsyncCache<Song, string, ExerciseDataNew> cache = new AsyncCache<Song, string, ExerciseDataNew>(SongId, LoadAndParse, true);
    
    private static void LogErrorCount(Exception err)
    {
        Debug.LogError("Failed to load Exercise Data: " + err);
    }

}

/*
 * Downloads, parses and caches exercise scores per song, keyed by the song's SongId or, when that
 * is null, its ParentSongId. Load fetches the file from the API, parses it on the thread pool as
 * MusicXML or Guitar Pro depending on the song's editable format, and delivers the result on the
 * main thread. The AsyncCache wraps that loader, and the public methods read from it, evict
 * entries or clear it.
 */
using System;
using ChromaSources;
using MusicScore;
using UnityEngine;
using UniRx;
using Privaren.Networking;


public static class ExerciseDataFetcher {
    private static AsyncCache<Song, string, ExerciseScoreData> cache =
            new AsyncCache<Song, string, ExerciseScoreData>(GetSongId, Load, true);

    public static IObservable<ExerciseScoreData> Fetch(Song exercise) {
        // Always make sure we have Exercise loaded even if the caller doesn't subscribe.
        cache.Get(exercise)
            .CatchIgnore()
            .Subscribe();

        // The caller gets its own observable, and load errors reach it here. The priming
        // subscription above swallows them with CatchIgnore.
        return cache.Get(exercise);
    }

    /// <summary>
    /// Only SongId is checked, so an exercise keyed solely by ParentSongId returns null without
    /// consulting the cache.
    /// </summary>
    public static ExerciseScoreData GetIfLoaded(Song exercise) {
        if (exercise.SongId == null) {
            return null;
        }
        ExerciseScoreData result;
        cache.GetValueIfLoaded(exercise, out result);
        return result;
    }

    public static void ClearAllExcept(Song exercise) {
        cache.ClearExcept(exercise);
    }

    /// <summary>
    /// Returns false without touching the cache when there is no exercise or no usable key.
    /// Otherwise it returns whatever the cache reports.
    /// </summary>
    public static bool Remove(Song exercise) {
        if (exercise == null || GetSongId(exercise) == null) {
            return false;
        }
        return cache.Remove(exercise);
    }

    public static void ClearAll() {
        cache.Clear();
    }

    private static ExerciseScoreData CreateGpExerciseData(Song exercise, byte[] data) {
        PhoneGuitarTab.Tablature.GuitarPro.GpFile   guitarProFile = GuitarProFileTool.ImportGuitarProData(data);
        return new GpExerciseData(exercise, guitarProFile);
    }

    /// <summary>
    /// The compressed .mxl payload is unpacked to raw MusicXML bytes, then parsed into a document
    /// and a Score. Tied-note references are built in every part before the score is wrapped.
    /// </summary>
    private static ExerciseScoreData CreateXmlExerciseData(Song exercise, byte[] data) {
        byte[] musicXmlBytes = Utilities.ExtractMusicXmlFromCompressedMxl(data);
        var xmlDocument = PrivarenMusicXmlParser.GetXmlDocumentFromXmlBytes(musicXmlBytes);
        var score = PrivarenMusicXmlParser.GetScoreFromXmlDocument(xmlDocument);
        using (var enumerator = score.Parts.GetEnumerator()) {
            while (enumerator.MoveNext()) {
                var part = enumerator.Current;
                part.CreateTiedNoteReferences();
            }
        }
        return new XmlExerciseData(exercise, score);
    }

    private static IObservable<ExerciseScoreData> Load(Song exercise) {
        // Only MXL selects the MusicXML parser; every other editable format is parsed as Guitar
        // Pro.
        Func<Song, byte[], ExerciseScoreData> createExerciseData = (exercise.EFType == Song.EditableFormatType.MXL) ? new Func<Song, byte[], ExerciseScoreData>(CreateXmlExerciseData) : CreateGpExerciseData;

        // Parsing runs through Observable.Start on the thread pool, and ObserveOnMainThread moves
        // the result back to Unity's main thread. DoOnError logs failures but still passes them on
        // to subscribers.
        return HTTP.RequestBytes(new BasicRequest(GetExerciseUrl(exercise)))
            .ContinueWith(response =>
                          Observable.Start(() => createExerciseData(exercise, response.Data),
                                           Scheduler.ThreadPool))
            .ObserveOnMainThread()
            .DoOnError(exception => Debug.LogError("Failed to load Exercise Data: " + exception));
    }

    private static Uri GetExerciseUrl(Song exercise) {
        Uri result;
        // The path is built from the lowercased format and the cache key. For example, format MXL
        // with id "abc" gives "/songs/mxl/abc" on the API address, after which the syllabus
        // version parameters are appended.
        var url = Privaren.Networking.UrlBuilder.FromFormatWithBaseUrl(PrivarenSettings.ApiAddress,
                                               "/songs/{0}/{1}",
                                               exercise.EFType.ToString().ToLower(),
                                               GetSongId(exercise));
        SyllabusManager.AddSyllabusVersionParameters(url);
        result = (Uri)url;
        return result;
    }

    /// <summary>
    /// Serves as the cache key function and as the id in download URLs. SongId wins, ParentSongId
    /// is the fallback, and a null exercise yields null.
    /// </summary>
    private static string GetSongId(Song exercise) {
        string result;
        if (exercise != null) {
            result = exercise.SongId ?? exercise.ParentSongId;
        }
        else {
            result = null;
        }
        return result;
    }
}

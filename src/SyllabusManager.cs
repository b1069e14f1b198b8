/*
 * Singleton component that fetches the current instrument's syllabus from the server and builds a
 * Syllabus from the reply. AssertLoaded chooses the licensed or main version and posts a request
 * when nothing is loaded or loading, while LoadSpecificVersion lets development builds request a
 * named version. Each request goes through ExecuteSyllabusRequest, which tags it with requestId so
 * that a newer request or an instrument switch makes older replies ignored. A successful reply
 * builds the Syllabus, records its version, parses the song list and loads the profile through
 * Syllabi.LoadForProfile before setting Loaded and raising OnSyllabusLoadFinished(true); the
 * failure paths raise it with false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Zenject;
using System.Linq;
using BestHTTP;
using Privaren.Networking;
using Random = UnityEngine.Random;

public class SyllabusManager : SingletonBehaviour<SyllabusManager>
{
    public const string MainSyllabusVersion = "main";
    public const string MainSyllabusVersionDraft = "draft";
    public const string LicensedSyllabusVersion = "licensed_syllabus";

    public class V1Versions
    {
        public List<string> Versions { get; set; }
    }

    public Syllabus Syllabus { get; private set; }
    public string SyllabusVersion { get; private set; }

    public bool Loaded { get; private set; }
    private bool loading;
    private int requestId;
    private string defaultSyllabusVersion = MainSyllabusVersion;

    public delegate void OnSyllabusLoadFinishedHandler<T>(T result);
    public static event OnSyllabusLoadFinishedHandler<bool> OnSyllabusLoadFinished;

    public static void AddSyllabusVersionParameters(UrlBuilder urlBuilder)
    {
        // The ver parameter is added only when a manager exists and its loaded version is not
        // main.
        if (SingletonBehaviour<SyllabusManager>.Instance != null && SingletonBehaviour<SyllabusManager>.Instance.SyllabusVersion != MainSyllabusVersion)
        {
            urlBuilder.AddParameter("ver", SingletonBehaviour<SyllabusManager>.Instance.SyllabusVersion);
        }
    }

    private void Awake()
    {
        // Starting at main keeps AddSyllabusVersionParameters from adding anything before a
        // syllabus is loaded.
        SyllabusVersion = MainSyllabusVersion;
        RegisterSingleton();
        ProfileManager.InstrumentSwitched += HandleInstrumentSwitched;
    }

    void OnDestroy()
    {
        UnregisterSingleton();
        ProfileManager.InstrumentSwitched -= HandleInstrumentSwitched;
    }

    void HandleInstrumentSwitched()
    {
        // Bumping requestId makes the pending reply for the old instrument be dropped, and
        // clearing both flags lets the next AssertLoaded request anew.
        requestId++;
        loading = false;
        Loaded = false;
        ResetLoadedData();
    }

    public bool CurrentInstrumentNeedsRefreshing()
    {
        // True when a licensed syllabus is loaded but licensed content plans are not supported.
        if (SyllabusVersion == LicensedSyllabusVersion && !LicensedPremiumMenuPage.LicensedContentPlansSupported())
            return true;

        return false;
    }

    public void AssertLoaded()
    {
        if (ProfileManager.CurrentInstrument == Instrument.None)
            return;

        if (!Loaded && !loading)
        {
            // The default version is chosen again on each load, licensed when that song feature is
            // available.
            if (SongDataManager.IsLicensedSongFeatureAvailable())
                defaultSyllabusVersion = LicensedSyllabusVersion;
            else
                defaultSyllabusVersion = MainSyllabusVersion;

            LoadDefaultSyllabus();
        }
    }

    public void LoadSpecificVersion(string version = "main", bool forceLoad = false)
    {
        // Only development builds can choose a version, and never while a request is in flight.
        if (loading || !PrivarenSettings.DevelopmentMode)
            return;

        if (Loaded && SyllabusVersion == version && !forceLoad)
            return;

        Loaded = false;
        loading = true;

        var request = new ApiRequest("/syllabus/{instrument}", HTTPMethods.Post, null, true);
        request.AddUrlSegment("instrument", ProfileManager.CurrentInstrument.ApiString());

        if (version != MainSyllabusVersion)
            request.AddParameter("version", version);

        // Cached audio and exercise data are cleared before the new version is requested.
        ResetLoadedData();
        ExecuteSyllabusRequest(request);
    }

    public void ReloadCurrentVersion()
    {
        if (loading)
            return;

        // Clearing Loaded lets AssertLoaded request again. It picks the licensed or main default
        // rather than SyllabusVersion, and does nothing when no instrument is set.
        Loaded = false;
        AssertLoaded();
    }

    private void LoadDefaultSyllabus()
    {
        loading = true;

        var request = new ApiRequest("/syllabus/{instrument}", HTTPMethods.Post, null, true);
        request.AddUrlSegment("instrument", ProfileManager.CurrentInstrument.ApiString());

        if (defaultSyllabusVersion != MainSyllabusVersion)
        {
            request.AddParameter("version", defaultSyllabusVersion);
            request.AddParameter("default_to_main", true);
        }

        ExecuteSyllabusRequest(request);
    }

    /// <summary>
    /// A reply to an earlier request (one that a newer request or an instrument switch replaced)
    /// is dropped.
    /// </summary>
    private void ExecuteSyllabusRequest(ApiRequest request)
    {
        // Example: requests get ids 1 and 2; when reply 1 arrives requestId is 2, so it is ignored
        // and loading stays true until reply 2 clears it.
        var id = ++requestId;
        request.Execute(r => { if (id == requestId) OnGetSyllabusFinished(r); });
    }

    private void ResetLoadedData()
    {
        AudioLoader.EmptyCache();
        ExerciseDataLoader.ClearExerciseCache();
    }

    private void OnGetSyllabusFinished(ApiResponse response)
    {
        // Cleared before any outcome, so the failure paths below also allow a new request.
        loading = false;

        if (!response.IsSuccess)
        {
            response.LogIfNoOcurred("Syllabus load failed");

            if (OnSyllabusLoadFinished != null)
                OnSyllabusLoadFinished(false);

            return;
        }

        LoadSyllabus(response.DataAsDictionary());
    }

    private void LoadSyllabus(Dictionary<string, object> syllabusDict)
    {
        // Any failure below returns with Loaded still false.
        Loaded = false;
        Syllabus = null;

        try
        {
            Syllabus = new Syllabus(ProfileManager.CurrentInstrument, syllabusDict);

            // The version named in the reply is recorded, main when it is absent.
            SyllabusVersion = ConversionHelper.Get(syllabusDict, "version", true, MainSyllabusVersion);

            var songs = ConversionHelper.Get<List<object>>(syllabusDict, "songs");

            if (songs == null)
            {
                Debug.LogError("Invalid syllabus songs list from the server");

                if (OnSyllabusLoadFinished != null)
                    OnSyllabusLoadFinished(false);

                return;
            }

            SongDataManager.Instance.ParseAndUpdateSyllabusSongs(songs);

        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());

            if (OnSyllabusLoadFinished != null)
                OnSyllabusLoadFinished(false);

            return;
        }

        Syllabi.LoadForProfile(ProfileManager.Instance.Current);

        // Loaded is set only after the profile's progress is read in, and listeners are told of
        // success after that.
        Loaded = true;
        loading = false;

        if (OnSyllabusLoadFinished != null)
            OnSyllabusLoadFinished(true);
    }

    private List<string> GetDefaultSyllabusVersions()
    {
        return new List<string>{MainSyllabusVersion, MainSyllabusVersionDraft};
    }
}

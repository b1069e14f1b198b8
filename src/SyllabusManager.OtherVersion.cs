/*
 * Fetches the syllabus for the current instrument from the server, builds an FXQSCCf from the
 * reply and reports the outcome through the static OnSyllabusLoadFinished event. AssertLoaded
 * waits for the variable-synchronization stream and then picks a version. For voice, the choice
 * follows a remote variable limited to a fixed list of alternatives; for other instruments it is
 * adaptive, licensed or main. Every request goes through ExecuteSyllabusRequest, whose counter
 * lets only the newest reply reach OnGetSyllabusFinished. The loading, Loaded,
 * currentlyLoadedSyllabus and manuallyLoadedSyllabus fields are shared by all of these paths and
 * reset on an instrument switch.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UniRx;
using UnityEngine;
using Privaren.Networking;
using Zenject;

public class SyllabusManager : SingletonBehaviour<SyllabusManager>
{
    public const string MainSyllabusVersion = "main";

    public const string MainSyllabusVersionDraft = "draft";

    public const string LicensedSyllabusVersion = "licensed_syllabus";

    public const string AdaptiveSyllabusVersion = "experiment_firstLesson";

    private IUserProfileManager profileManager;

    /// <summary>
    /// True while a request is in flight; manual loads, ReloadCurrentVersion and the non-voice
    /// default load all skip while it is set.
    /// </summary>
    private bool loading;

    private int requestId;

    /// <summary>
    /// Version name of the last load; the voice path compares it with the remote value to decide
    /// whether to fetch.
    /// </summary>
    private string currentlyLoadedSyllabus;

    /// <summary>
    /// Set by a development-mode manual load; while true, the voice path does not switch versions
    /// on its own.
    /// </summary>
    private bool manuallyLoadedSyllabus;

    /// <summary>
    /// Only these remote voice values load as alternatives; any other non-main value falls back to
    /// main with a warning.
    /// </summary>
    public List<string> VoiceAlternativeSyllabi = new List<string>
    {
        "voice_exp_01",
        "voice_exp_02",
        "voice_exp_03"
    };

    private string defaultSyllabusVersion = MainSyllabusVersion;

    public static event SyllabusManager.OnSyllabusLoadFinishedHandler<bool> OnSyllabusLoadFinished;

    public FXQSCCf Syllabus { get; private set; }

    public string SyllabusVersion { get; private set; }

    public bool Loaded { get; private set; }

    [Inject]
    public void Initialize(IUserProfileManager manager)
    {
        profileManager = manager;
    }

    public static void AddSyllabusVersionParameters(UrlBuilder urlBuilder)
    {
        // The "ver" parameter is added only for a non-main version, and nothing is added when no
        // instance exists.
        if (SyllabusManager.Instance != null && SyllabusManager.Instance.SyllabusVersion != MainSyllabusVersion)
        {
            urlBuilder.AddParameter("ver", SyllabusManager.Instance.SyllabusVersion);
        }
    }

    private void Awake()
    {
        // Starts as main so URL building and comparisons have a version before the first load.
        SyllabusVersion = MainSyllabusVersion;
        RegisterSingleton();
    }

    private void Start()
    {
        ProfileManager.InstrumentSwitched += HandleInstrumentSwitched;
    }

    private void OnDestroy()
    {
        UnregisterSingleton();
        ProfileManager.InstrumentSwitched -= HandleInstrumentSwitched;
    }

    private void HandleInstrumentSwitched()
    {
        // Clearing the loaded name and the manual flag makes the next LoadSyllabus fetch again for
        // the new instrument; a reply still in flight is dropped.
        requestId++;
        loading = false;
        Loaded = false;
        currentlyLoadedSyllabus = null;
        manuallyLoadedSyllabus = false;
        ResetLoadedData();
    }

    public bool CurrentInstrumentNeedsRefreshing()
    {
        // True only when the licensed version is active and licensed plans are not supported.
        if (SyllabusVersion == LicensedSyllabusVersion && !LicensedPremiumMenuPage.LicensedContentPlansSupported())
        {
            return true;
        }
        return false;
    }

    public void AssertLoaded()
    {
        // LoadSyllabus runs on each emission of the stream.
        LeanplumVariableSynchronizer.VariablesSynchronized.Subscribe(delegate (Unit unit)
        {
            this.LoadSyllabus();
        });
    }

    /// <summary>
    /// Voice example: the remote value is "voice_exp_02", the loaded name is "main" and no manual
    /// load happened, so that version is requested. If the names already match, or a manual load
    /// happened, the flow falls through to the general check below. Voice requests do not check
    /// loading.
    /// </summary>
    private void LoadSyllabus()
    {
        if (profileManager.CurrentInstrument == Instrument.NONE)
        {
            return;
        }
        if (profileManager.CurrentInstrument == Instrument.VOICE)
        {
            string value = VariableDeclarations.Voice.SyllabusVersion.Value;
            bool flag = false;
            bool flag2 = (string.IsNullOrEmpty(this.currentlyLoadedSyllabus) || this.currentlyLoadedSyllabus != value) && !this.manuallyLoadedSyllabus;
            if (value == MainSyllabusVersion && flag2)
            {
                flag = true;
            }
            else if (value != MainSyllabusVersion && flag2)
            {
                if (this.VoiceAlternativeSyllabi.Contains(value))
                {
                    this.LoadSyllabusVersion(value);
                    return;
                }
                flag = true;
                Debug.LogWarning("Alternative syllabus not found. Loading default syllabus");
            }
            if (flag)
            {
                this.defaultSyllabusVersion = MainSyllabusVersion;
                this.LoadDefaultSyllabus();
                return;
            }
        }
        // The first matching choice wins, in this order: adaptive mode, then licensed songs, then
        // main.
        if (!this.Loaded && !this.loading)
        {
            if ((bool)VariableDeclarations.Retention.AdaptiveMode)
            {
                this.defaultSyllabusVersion = AdaptiveSyllabusVersion;
            }
            else if (LegacySingleton<HHDGaDf>.Instance.IsLicensedSongFeatureAvailable())
            {
                this.defaultSyllabusVersion = LicensedSyllabusVersion;
            }
            else
            {
                this.defaultSyllabusVersion = MainSyllabusVersion;
            }
            this.LoadDefaultSyllabus();
        }
    }

    public void LoadManuallySyllabusVersion(string version = "main", bool force = false)
    {
        // Works only in development mode, and never while a request is in flight.
        if (this.loading || !PrivarenSettings.DevelopmentMode)
        {
            return;
        }
        // The same loaded version is fetched again only when force is set.
        if (this.Loaded && this.SyllabusVersion == version && !force)
        {
            return;
        }
        this.Loaded = false;
        this.currentlyLoadedSyllabus = null;
        this.loading = true;
        this.manuallyLoadedSyllabus = true;
        ApiRequest request = new ApiRequest("/syllabus/{instrument}", HTTPMethods.Post, null, true);
        request.AddUrlSegment("instrument", InstrumentEx.ApiString(this.profileManager.CurrentInstrument));
        if (version != SyllabusManager.MainSyllabusVersion)
        {
            request.AddParameter("version", version);
        }
        this.ResetLoadedData();
        // Set before the reply arrives; a successful reply overwrites both from its "version"
        // field.
        this.SyllabusVersion = version;
        this.currentlyLoadedSyllabus = version;
        this.ExecuteSyllabusRequest(request);
    }


    private void LoadSyllabusVersion(string version = MainSyllabusVersion)
    {
        this.loading = true;
        this.manuallyLoadedSyllabus = false;
        this.ResetLoadedData();
        ApiRequest request = new ApiRequest("/syllabus/{instrument}", HTTPMethods.Post, null, true);
        request.AddUrlSegment("instrument", InstrumentEx.ApiString(this.profileManager.CurrentInstrument));
        // The version is always sent, without default_to_main.
        request.AddParameter("version", version);
        this.ExecuteSyllabusRequest(request);
    }

    public void ReloadCurrentVersion()
    {
        if (this.loading)
        {
            return;
        }
        // The next LoadSyllabus run, through AssertLoaded, picks the version again instead of
        // reusing SyllabusVersion.
        this.Loaded = false;
        this.currentlyLoadedSyllabus = null;
        this.AssertLoaded();
    }

    private void LoadDefaultSyllabus()
    {
        this.loading = true;
        this.manuallyLoadedSyllabus = false;
        ApiRequest request = new ApiRequest("/syllabus/{instrument}", HTTPMethods.Post, null, true);
        request.AddUrlSegment("instrument", InstrumentEx.ApiString(this.profileManager.CurrentInstrument));
        // A non-main default also asks the server to fall back to main.
        if (this.defaultSyllabusVersion != SyllabusManager.MainSyllabusVersion)
        {
            request.AddParameter("version", this.defaultSyllabusVersion);
            request.AddParameter("default_to_main", true);
        }
        this.ExecuteSyllabusRequest(request);
    }

    // A reply to an earlier request (one that a newer request or an instrument switch replaced)
    // is dropped.
    private void ExecuteSyllabusRequest(ApiRequest request)
    {
        int id = ++this.requestId;
        request.Execute(r => { if (id == this.requestId) this.OnGetSyllabusFinished(r); });
    }

    private void ResetLoadedData()
    {
        BackingTrackLoader.ClearAllCachedData();
        ExerciseDataLoader.ClearExerciseCache();
    }

    private void OnGetSyllabusFinished(ApiResponse response)
    {
        // Cleared first, so a failed request can be retried. Listeners get false on a failed
        // request, and Syllabus keeps its previous value.
        this.loading = false;
        if (!response.IsSuccess)
        {
            response.LogIfNoOcurred("Syllabus load failed");
            if (SyllabusManager.OnSyllabusLoadFinished != null)
            {
                SyllabusManager.OnSyllabusLoadFinished(false);
            }
        }
        else
        {
            this.LoadSyllabus(response.DataAsDictionary());
        }
    }

    private void LoadSyllabus(Dictionary<string, object> data)
    {
        // These are cleared before parsing, so if parsing throws, Syllabus is left null or half
        // set and Loaded stays false.
        this.Loaded = false;
        this.currentlyLoadedSyllabus = null;
        this.Syllabus = null;
        try
        {
            this.Syllabus = new FXQSCCf(this.profileManager.CurrentInstrument, data);
            // A reply without "version" counts as main.
            this.SyllabusVersion = ConversionHelper.Get<string>(data, "version", true, MainSyllabusVersion);
            this.currentlyLoadedSyllabus = this.SyllabusVersion;
            List<object> songs = ConversionHelper.Get<List<object>>(data, "songs", false, null);
            // Without a songs list the new syllabus object is kept, Loaded stays false and
            // listeners get false.
            if (songs == null)
            {
                Debug.LogError("Invalid syllabus songs list from the server");
                if (SyllabusManager.OnSyllabusLoadFinished != null)
                {
                    SyllabusManager.OnSyllabusLoadFinished(false);
                }
                return;
            }
            SingletonBehaviour<SongDataManager>.Instance.ParseAndUpdateSyllabusSongs(songs);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.ToString());
            if (SyllabusManager.OnSyllabusLoadFinished != null)
            {
                SyllabusManager.OnSyllabusLoadFinished(false);
            }
            return;
        }
        // The new syllabus and the current profile go to CurrentState before Loaded is set and
        // listeners are told.
        CurrentState.SetSyllabus(this.Syllabus, this.profileManager.Current);
        this.Loaded = true;
        this.loading = false;
        if (SyllabusManager.OnSyllabusLoadFinished != null)
        {
            SyllabusManager.OnSyllabusLoadFinished(true);
        }
    }

    private List<string> GetDefaultSyllabusVersions()
    {
        return new List<string>
        {
            MainSyllabusVersion,
            MainSyllabusVersionDraft
        };
    }

    public delegate void OnSyllabusLoadFinishedHandler<T>(T value);

    public class V1Versions
    {
        public List<string> Versions { get; set; }
    }
}

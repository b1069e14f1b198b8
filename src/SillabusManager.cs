/*
 * Keeps one syllabus for the current instrument, fetched from the server by POST and dropped when
 * the instrument switches. AssertLoaded and LoadSpecificVersion start the request, and the
 * _loading flag allows only one request at a time. OnGetSillabusFinished hands the reply to
 * LoadSillabus, which builds the Syllabus, passes its songs to SongDataManager and applies the
 * current profile's progress. Every outcome raises OnSillabusLoadFinished with true or false, and
 * a change of instrument or version clears cached backing track and exercise data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SillabusManager : SingletonBehaviour<SillabusManager>
{
	public delegate void OnSyllabusLoadFinishedHandler<T>(T value);

	public const string MainSyllabusVersion = "main";

	public const string MainSyllabusVersionDraft = "draft";

	private Syllabus _sillabus;

	private bool _loaded;

	private bool _loading;

	private string _syllabusVersion = "main";

	public Syllabus Sillabus => _sillabus;

	public string SyllabusVersion => _syllabusVersion;

	public bool Loaded => _loaded;

	public static event OnSyllabusLoadFinishedHandler<bool> OnSillabusLoadFinished;

	/// <summary>
	/// The "ver" parameter is added only when a non-main version is selected; with no instance or
	/// the main version the URL is left unchanged.
	/// </summary>
	public static void AddSyllabusVersionParameters(Privaren.Networking.UrlBuilder urlBuilder)
	{
		if (SingletonBehaviour<SillabusManager>.Instance != null && SingletonBehaviour<SillabusManager>.Instance._syllabusVersion != "main")
		{
			urlBuilder.AddParameter("ver", SingletonBehaviour<SillabusManager>.Instance._syllabusVersion);
		}
	}

	private void Awake()
	{
		RegisterSingleton();
		ProfileManager.InstrumentSwitched += HandleInstrumentSwitched;
	}

	private void OnDestroy()
	{
		UnregisterSingleton();
		ProfileManager.InstrumentSwitched -= HandleInstrumentSwitched;
	}

	private void HandleInstrumentSwitched()
	{
		// Marking the data unloaded makes the next AssertLoaded call request the syllabus for the
		// new instrument.
		_loaded = false;
		ResetLoadedData();
	}

	public void AssertLoaded()
	{
		// With no instrument chosen there is nothing to fetch, so the call does nothing.
		if (ProfileManager.CurrentInstrument == Instrument.Unknown)
		{
			return;
		}
		if (!Loaded && !_loading)
		{
			_loading = true;
			// A load through this path always asks for the main version, replacing any version
			// chosen earlier.
			_syllabusVersion = "main";
			ApiRequest request = new ApiRequest("/syllabus/{instrument}", BestHTTP.HTTPMethods.Post, null);
			request.AddUrlSegment("instrument", ProfileManager.CurrentInstrument.ApiString());
			request.Execute(OnGetSillabusFinished);
		}
	}

	public void LoadSpecificVersion(string version = "main")
	{
		if (_loading || !PrivarenSettings.DevelopmentMode)
		{
			return;
		}
		// Example: with "draft" loaded, a call with "draft" returns at once, while a call with
		// "main" reloads.
		if (_loaded && _syllabusVersion == version)
		{
			return;
		}
		_loaded = false;
		_loading = true;
		ApiRequest request = new ApiRequest("/syllabus/{instrument}", BestHTTP.HTTPMethods.Post, null);
		request.AddUrlSegment("instrument", ProfileManager.CurrentInstrument.ApiString());
		// The main version is requested without a version parameter, as in AssertLoaded.
		if (version != "main")
		{
			request.AddParameter("version", version);
		}
		_syllabusVersion = version;
		// Cached backing tracks and exercises may belong to the previous version, so they are
		// cleared before the new data arrives.
		ResetLoadedData();
		request.Execute(OnGetSillabusFinished);
	}

	private void ResetLoadedData()
	{
		BackingTrackLoader.ClearAllCachedData();
		ExerciseDataLoader.ClearExerciseCache();
	}

	private void OnGetSillabusFinished(ApiResponse response)
	{
		// The loading flag is cleared whatever the outcome, so after a failure later AssertLoaded
		// calls can issue a new request.
		_loading = false;
		if (!response.IsSuccess)
		{
			if (SillabusManager.OnSillabusLoadFinished != null)
			{
				SillabusManager.OnSillabusLoadFinished(false);
			}
		}
		else
		{
			LoadSillabus(response.DataAsDictionary());
		}
	}

	private void LoadSillabus(Dictionary<string, object> data)
	{
		// Clearing first means that after any failure below, Sillabus is null and Loaded is false.
		_loaded = false;
		_sillabus = null;
		try
		{
			_sillabus = new Syllabus(ProfileManager.CurrentInstrument, data);
			List<object> songs = ConversionHelper.Get<List<object>>(data, "songs", false);
			if (songs == null)
			{
				UnityEngine.Debug.LogError("Invalid syllabus songs list from the server");
				// When songs are missing, the method reports failure and returns,
				// and the loaded flag stays false.
				if (SillabusManager.OnSillabusLoadFinished != null)
				{
					SillabusManager.OnSillabusLoadFinished(false);
				}
				return;
			}
			SingletonBehaviour<SongDataManager>.Instance.ParseAndUpdateSyllabusSongs(songs);
		}
		catch (System.Exception ex)
		{
			UnityEngine.Debug.LogError(ex.ToString());
			if (SillabusManager.OnSillabusLoadFinished != null)
			{
				SillabusManager.OnSillabusLoadFinished(false);
			}
			return;
		}
		// Progress is applied only after the songs parse, and Loaded is set before listeners
		// receive true, so handlers can read Loaded and Sillabus.
		_sillabus.LoadProgress(SingletonBehaviour<ProfileManager>.Instance.Current);
		_loaded = true;
		if (SillabusManager.OnSillabusLoadFinished != null)
		{
			SillabusManager.OnSillabusLoadFinished(true);
		}
	}
}

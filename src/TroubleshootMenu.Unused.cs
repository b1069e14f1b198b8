/*
 * Generic base for the troubleshooting pages, closed over the concrete page type T, with a static
 * helper that logs each user action to analytics. Show creates the instance, turns tuning mode on,
 * logs the opening and records the entry time. OnCloseButtonClicked turns tuning mode off and logs
 * the time since entry, the last page and whether ProblemResolved was called. UpdateCurrentPage
 * logs forward or backward moves by comparing with the stored page. The instrument type buttons
 * store the choice and log it with the instrument read in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TroubleshootMenu<T> : AnimatedMenuPage<T> where T : TroubleshootMenu<T> {
	/// <summary>
	/// General help page plus per-OS input-level help pages; the Windows and Linux constants point
	/// to the same article.
	/// </summary>
	const string SupportPageLink = "https://helpcenter.example/";
    const string SupportPageLinkInputOSX = "https://helpcenter.example/hc/en-us/articles/208069069-Change-input-level-Mac-";
    const string SupportPageLinkInputWindows = "https://helpcenter.example/hc/en-us/articles/208076149";
    const string SupportPageLinkInputLinux = "https://helpcenter.example/hc/en-us/articles/208076149";
	
	public MenuType menuType;
    public InstrumentType instrumentType;
    public Instrument instrument;
	
	/// <summary>
	/// Set only by ProblemResolved and never cleared here, so it stays true for later closes of
	/// this instance.
	/// </summary>
	bool problemResolved = false;
	
	/// <summary>
	/// Stays 0 until PopulateAndShow runs; if the page is closed before that, time spent equals
	/// time since startup.
	/// </summary>
	private float enterMenuTimeStamp;
	/// <summary>
	/// Last page reported through UpdateCurrentPage; starts at 0 and is also what CloseMenu logs.
	/// </summary>
	private int currentPage;
	
    void Start() {
        //get the current MenuPage type trough a generic type
		if (typeof(T) == typeof(TroubleshootInputMenu)) {
			menuType = MenuType.InputTroubleshoot;
		}
		else {
			menuType = MenuType.Clipping;
		}
		
		// Read once in Start; a later profile change is not seen by the instrument-type analytics.
		instrument = ProfileManager.CurrentInstrument;
    }

    public void SetAcoustic() {
        instrumentType = InstrumentType.Acoustic;
		AnalyticsInstrumentTypeSelected();
    }

    public void SetElectric() {
        instrumentType = InstrumentType.Electric;
		AnalyticsInstrumentTypeSelected();
    }

    public void SetMidi() {
        instrumentType = InstrumentType.MIDI;
		AnalyticsInstrumentTypeSelected();
    }
	
	private void AnalyticsInstrumentTypeSelected() {
		TroubleshootMenuAnalytics.InstrumentTypeSelected(instrument.ToString(), instrumentType.ToString(), menuType.ToString());
	}
	
    public void ProblemResolved() {
		//Log time spent on troubleshooting this issue
		float timeSpent = Time.realtimeSinceStartup - enterMenuTimeStamp;
		problemResolved = true;
		
        TroubleshootMenuAnalytics.ProblemResolved(timeSpent, menuType.ToString());
    }

    private void PopulateAndShow() {
        // Tuning mode goes on before logging and opening; OnCloseButtonClicked turns it off again.
        SetTuningMode(true);
		
        TroubleshootMenuAnalytics.TroubleshootMenu(menuType.ToString());
		// The entry time is recorded after the open event is logged; both time-spent figures
		// subtract it.
		enterMenuTimeStamp = Time.realtimeSinceStartup;

        Open();
    }

    private static void ShowInstance() {
        CreateInstance();
        Instance.PopulateAndShow();
    }

    protected override void Awake() {
        base.Awake();
        // Opens as soon as the component wakes, separately from the Open call in PopulateAndShow.
        Open();
    }
	
	/// <summary>
	/// Show this MenuPage and log in analytics
	/// </summary>
    public static void Show() {
        ShowInstance();
    }
	
	/// <summary>
	/// Closes current MenuPage, and logs in analytics the time spent and whether the problem was resolved
	/// </summary>
    public void OnCloseButtonClicked() {
        SetTuningMode(false);

        // Log whether the problem is resolved
        //Log amount of time spent on this troubleshooting menu
        float timeSpent = Time.realtimeSinceStartup - enterMenuTimeStamp;
        TroubleshootMenuAnalytics.CloseMenu(currentPage, timeSpent, problemResolved, menuType.ToString());
		
        Close();
    }

    private void SetTuningMode(bool on) {
        var exercise = LanleTor.ExerciseProvider.GetCurrentExercise();
        // GetType gives the concrete subclass name, which tells the exercise which page changed
        // tuning mode.
        exercise.SetTuningMode(on, GetType().ToString(), false);
    }
	
    public void ShowInputSupportPage() {
        // Only the three standalone platforms are handled; anywhere else, nothing is logged or
        // opened.
        if (PlatformDefines.StandaloneOSX) {
			TroubleshootMenuAnalytics.InputLevelSupportPage("OSX", menuType.ToString(), SupportPageLinkInputOSX);
            Application.OpenURL(SupportPageLinkInputOSX);
        } else if (PlatformDefines.StandaloneWin) {
			TroubleshootMenuAnalytics.InputLevelSupportPage("Windows", menuType.ToString(), SupportPageLinkInputWindows);
            Application.OpenURL(SupportPageLinkInputWindows);
        } else if (PlatformDefines.StandaloneLinux) {
			TroubleshootMenuAnalytics.InputLevelSupportPage("Linux", menuType.ToString(), SupportPageLinkInputLinux);
            Application.OpenURL(SupportPageLinkInputLinux);
        }
    }

    public void ShowAudioSetup() {
		TroubleshootMenuAnalytics.AudioSetup(menuType.ToString());
        AudioSetupMenuPage.Show();				
    }

    public void ShowSupportPage() {
		TroubleshootMenuAnalytics.HelpCenter(menuType.ToString(), SupportPageLink);
        Application.OpenURL(SupportPageLink);
    }

    public void UpdateCurrentPage(int page) {		
		// Logs the page being left. For example, stored page 1 with page 2 logs forward with 1,
		// and page 1 again logs nothing but still stores it.
		if(currentPage < page) {
			TroubleshootMenuAnalytics.TransitionForward(currentPage, menuType.ToString());
		}
		else if (currentPage > page) {
			TroubleshootMenuAnalytics.TransitionBackward(currentPage, menuType.ToString());	
		}
		
        currentPage = page;
    }
	
	public int GetCurrentPage() {
		return currentPage;
	}
	
	public void OnNextPageClicked() {
		// Logs the stored page, which is the one shown when the button is pressed.
		TroubleshootMenuAnalytics.NextPage(currentPage, menuType.ToString());	
	}
	
	public void OnPreviousPageClicked() {
		TroubleshootMenuAnalytics.PreviousPage(currentPage, menuType.ToString());	
	}
}

/// <summary>
/// Wraps AnalyticsTracker: each method builds an optional string dictionary of extra fields and
/// logs an event, screen, URL or UI event. The URL, screen and UI-event methods take menuType but
/// do not pass it on.
/// </summary>
public static class TroubleshootMenuAnalytics {
	
	/// <summary>Fired when entering troubleshoot menu</summary>
	public static void TroubleshootMenu(string menuType) {
		AnalyticsTracker.LogEvent("Troubleshoot Menu Opened", menuType, string.Empty, null, false, true);
		AnalyticsTracker.LogScreen ("Troubleshoot Menu", null);
	}
	
	/// <summary>When instrument type selection is changed when troubleshooting</summary>
	public static void InstrumentTypeSelected(string instrument, string instrumentType, string menuType) {
		var customData = new Dictionary<string, string>();
		customData.Add ("Instrument", instrument);
		customData.Add ("InstrumentType", instrumentType);
		AnalyticsTracker.LogEvent ("Instrument Type Selected", menuType, string.Empty, customData, true, true);
	}
	
	/// <summary>Fired when the user wants to get more info about gtr adapters</summary>
	public static void ShowGuitarAdapterHelpCenter(string menuType, string URL) {
		string value = URL;
		
		AnalyticsTracker.LogUrlOpened("Guitar Adapter Support URL", null, value);
	}
	
	/// <summary>Fired when the Input Level support page is open</summary>
	public static void InputLevelSupportPage(string operatingSystem, string menuType, string url) {
		var customData = new Dictionary<string, string>();
		customData.Add ("OperatingSystem", operatingSystem);
		
		AnalyticsTracker.LogUrlOpened ("Input Level Support URL", customData, url);
	}
	
	/// <summary>Fired when Help Center is clicked from menu</summary>
	public static void HelpCenter(string menuType, string URL) {
		AnalyticsTracker.LogUrlOpened ("Help Center Support URL", null, URL);
	}
	
	/// <summary>Fired when the menu is closed. It measures the amount of time spent and if problem is resolved or not</summary>
	public static void CloseMenu(int page, float timeSpent, bool problemResolved, string menuType) {
		var customData = new Dictionary<string, string>();
		customData.Add ("PageNumber", page.ToString());
		// float.ToString uses the current culture, so the decimal separator in TimeSpent can
		// differ between devices.
		customData.Add ("TimeSpent", timeSpent.ToString());
		customData.Add ("ProblemResolved", problemResolved.ToString());
		
		AnalyticsTracker.LogEvent ("Menu Closed", menuType, string.Empty, customData, false, true);
		// The same dictionary goes to both the event and the screen-closed log.
		AnalyticsTracker.LogScreenClosed ("Troubleshoot Menu", customData);
	}
	
	/// <summary>Fired when MIDI notes are received</summary>
	public static void MidiNotesReceived(string menuType) {
		AnalyticsTracker.LogEvent ("Received MIDI notes", menuType, string.Empty, null, true, false);
	}
	
	/// <summary>Fired when user claims that the problem is resolved</summary>
	public static void ProblemResolved(float timeSpent, string menuType) {
		var customData = new Dictionary<string, string>();
		customData.Add ("TimeSpent", timeSpent.ToString());
		
		AnalyticsTracker.LogEvent ("Problem resolved", menuType, string.Empty, customData, true, true);
	}
	
	public static void AudioSetup(string menuType) {
		AnalyticsTracker.LogScreen ("Audio Setup", null);
	}
	
	public static void InputDeviceChanged(string menuType) {
		AnalyticsTracker.LogEvent ("Input Device Changed", menuType, string.Empty, null, true, false);
	}
	
	public static void InputDriverChanged(string menuType) {
		AnalyticsTracker.LogEvent ("Input Driver Changed", menuType, string.Empty, null, true, false);
	}
	
	public static void InputChannelChanged(string menuType) {
		AnalyticsTracker.LogEvent ("Input Channel Changed", menuType, string.Empty, null, true, false);
	}
	
	public static void NextPage(int page, string menuType) {
		var customData = new Dictionary<string, string>();
		customData.Add("Page Number", page.ToString());
		
		AnalyticsTracker.LogUiEvent ("Next Page", customData, true, false);
	}
	
	public static void PreviousPage(int page, string menuType) {
		var customData = new Dictionary<string, string>();
		customData.Add("Page Number", page.ToString());
		
		AnalyticsTracker.LogUiEvent ("Previous Page", customData, true, false);
	}
	
	public static void TransitionForward(int page, string menuType) {
		var customData = new Dictionary<string, string>();
		customData.Add("Page Number", page.ToString());
		
		AnalyticsTracker.LogUiEvent ("Troubleshoot Transition Forward", customData, true, false);
	}
	
	public static void TransitionBackward(int page, string menuType) {
		var customData = new Dictionary<string, string>();
		customData.Add("Page Number", page.ToString());
		
		AnalyticsTracker.LogUiEvent ("Transition Backward", customData, true, false);
	}
}

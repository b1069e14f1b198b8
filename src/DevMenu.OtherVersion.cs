/*
 * Drives a developer-only menu that starts collapsed behind a launch button; opening it syncs the
 * instrument combo box with the profile and refills the syllabus version list. Choosing a
 * different instrument in the combo box is detected by polling in Update, which reloads the
 * version list from the server. Closing applies the choices: a changed instrument is posted to the
 * server first, and the chosen version is loaded only after the profile and syllabus reload
 * finish. The menu also toggles recording of performances, uploads recorded performances or
 * impulse-response measurements, sets a strumming display override, and signs in as another user.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanleTor;

/// <summary>
/// Handles the development menu and its buttons.
/// </summary>
public class DevMenu : SimpleMenuPage<DevMenu>
{
	public GameObject contents;
	public GameObject showMenuButton;
	public GameObject SendRecordedPerformanceButton;
	public GameObject loginAsUser;
	public ComboBox syllabusVersion;
	public ComboBox instrument;
	public Instrument currentInstrument;
	public DevMonitor monitor;
	
	/// <summary>
	/// Set while a recorded-performance upload is in flight; it blocks a second upload and tells
	/// the shared completion handler to clear the stash.
	/// </summary>
	bool sendingRecordedPerformanceToServer;
	Text sendButtonText;
	/// <summary>
	/// Label captured in Start so the send button can be reset after "Sending..." or "Failed."
	/// messages.
	/// </summary>
	string defaultSendButtonTextContent;
	LatencyMeasurement.Result responseMeasurement;
	
	void Start()
	{
		currentInstrument = ProfileManager.CurrentInstrument;
		ShowLaunchButton();
		// The sign-in-as-user control is shown only when a profile is loaded and it is an admin.
		loginAsUser.SetActive( SingletonBehaviour<ProfileManager>.Instance != null && SingletonBehaviour<ProfileManager>.Instance.Current != null && SingletonBehaviour<ProfileManager>.Instance.Current.IsAdmin );
		sendButtonText = SendRecordedPerformanceButton.GetComponentInChildren<Text>();
		defaultSendButtonTextContent = sendButtonText.text;
	}
	
	protected override void Update()
	{
		base.Update();
		// Polls every frame, so picking another instrument refetches the version list once, after
		// which currentInstrument matches the selection again.
		if( currentInstrument != InstrumentEx.Parse(instrument.SelectedItem) )
		{
			InitVersionComboBox();
			currentInstrument = InstrumentEx.Parse(instrument.SelectedItem);
		}
			
		// Runs every frame and so overrides the SetActive(true) in ShowLaunchButton whenever
		// perfect-score cheat mode is on.
		showMenuButton.SetActive(!CheatMode.CheatModeWithPerfectScores);
	}
	
	public void CloseMenu()
	{
		ApplyChanges();
		// Releases the waiting screen started in ShowMenu for this same gameObject.
		GenericWaitingScreen.StopWaiting(gameObject);
		ShowLaunchButton();
	}
	
	public void ShowMenu()
	{
		if( MenuPage<GenericWaitingScreen>.Instance != null )
		{
			GenericWaitingScreen.StartWaiting(gameObject,"In dev menu...");
		}
		contents.SetActive(true);
		ShowOrHideSendRecordedPerformanceButton();
		InitInstrumentComboBox();
		InitVersionComboBox();
	}
	
	protected override void Open()
	{
	}
	
	protected override void Close()
	{
		Destroy(gameObject);
	}
	
	void ApplyChanges()
	{
		// A true result means a switch request was sent, so the version is applied later from the
		// syllabus-load event instead of now, which would load it for the old instrument.
		if( ApplyInstrumentSelection() == false )
		{
			ApplySyllabusVersionSelection();
		}
	}
	
	void ShowLaunchButton()
	{
		showMenuButton.SetActive(true);
		contents.SetActive(false);
	}
	
	void ShowOrHideSendRecordedPerformanceButton()
	{
		Drasaren.WelEvaluator.WelEvaluator welEvaluator = DavenPortAudioIOSSwiftWrapper.GetAudioEngine().GetWelEvaluator();
		SendRecordedPerformanceButton.SetActive(welEvaluator.HasRecordedPerformanceData());
		sendButtonText.text = defaultSendButtonTextContent;
	}

	void InitInstrumentComboBox()
	{
		instrument.SetItemAsSelected(ProfileManager.CurrentInstrument.DisplayString());
	}

	void ApplySyllabusVersionSelection()
	{
		SingletonBehaviour<SyllabusManager>.Instance.LoadSpecificVersion(syllabusVersion.SelectedItem);
	}

	public bool ApplyInstrumentSelection()
	{
		if (InstrumentEx.Parse(instrument.SelectedItem) == ProfileManager.CurrentInstrument)
		{
			return false;
		}

		// The server receives the lowercased display string, so a selection like "Guitar" is
		// posted as "guitar".
		var request = new ApiRequest("/profile/syllabus/switch", BestHTTP.HTTPMethods.Post);
		request.AddParameter("syllabus", instrument.SelectedItem.ToLower());
		request.Execute(OnSyllabusSwitchCompleted);
		// True only means the request was sent; success is handled in OnSyllabusSwitchCompleted.
		return true;
	}

	/// <summary>
	/// Handles completion of the syllabus switch request.
	/// </summary>
	void OnSyllabusSwitchCompleted(ApiResponse response)
	{
		if (!response.IsSuccess)
		{
			GenericErrorPopup.Show("Could not change the instrument.");
			return;
		}

		GenericChoicePopup.Show(string.Empty, "Instrument was changed successfully!", "OK");
		// Subscribes before ReloadProfile so the load-finished event that follows the reload is
		// not missed.
		SyllabusManager.OnSyllabusLoadFinished += SillabusManager_OnSillabusLoadFinished;
		SingletonBehaviour<ProfileManager>.Instance.ReloadProfile();
	}

	/// <summary>
	/// Applies the syllabus version to initialize after make sure the current profile is reloaded
	/// </summary>
	/// <param name="succeeded"></param>
	void SillabusManager_OnSillabusLoadFinished(bool succeeded)
	{
		// Unsubscribes first so the handler runs once per instrument switch; the succeeded flag is
		// ignored and the version is applied either way.
		SyllabusManager.OnSyllabusLoadFinished -= SillabusManager_OnSillabusLoadFinished;
		ApplySyllabusVersionSelection();
	}

	public void ThrowException()
	{
		throw new UnityException("This is a manual exception for testing!");
	}

	public void CrashApp()
	{
		Drasaren.VectorToolsAPI.VectorAPI.FillWithValue(null, 1, 0, 10000, 10000);
	}

	public void StartToRecordPerformances()
	{
		Drasaren.WelEvaluator.WelEvaluator welEvaluator = DavenPortAudioIOSSwiftWrapper.GetAudioEngine().GetWelEvaluator();
		welEvaluator.SetRecordPerformances(true);
	}

	public void StopRecordingPerformances()
	{
		Drasaren.WelEvaluator.WelEvaluator welEvaluator = DavenPortAudioIOSSwiftWrapper.GetAudioEngine().GetWelEvaluator();
		welEvaluator.SetRecordPerformances(false);
		// Clearing the flag here means a send still in flight will not clear the stash when it
		// completes.
		sendingRecordedPerformanceToServer = false;
		ShowOrHideSendRecordedPerformanceButton();
	}

	/// <summary>
	/// Sends recorded performance data to server if any
	/// </summary>
	public void SendRecordedPerformanceToServer()
	{
		if (sendingRecordedPerformanceToServer)
		{
			return; // Sending process is on-going
		}
		sendingRecordedPerformanceToServer = true;
		sendButtonText.text = "Sending...";
		Drasaren.WelEvaluator.WelEvaluator welEvaluator = DavenPortAudioIOSSwiftWrapper.GetAudioEngine().GetWelEvaluator();

		Dictionary<string, object> wels;
		Dictionary<string, object>[] data_files;
		welEvaluator.GetRecordedPerformanceData(out wels, out data_files);
		if (wels == null || data_files == null)
		{
			sendingRecordedPerformanceToServer = false;
			// The flag is reset so the user can press the button again.
			sendButtonText.text = "Failed.\nTry again";
			Debug.Log("Failed to get recorded performance data or performance data files");
			return;
		}

		// Holds the LatencyManager keys and, when a profile is loaded, its user name and email.
		var session = GetSessionInfoForMeasurementData();	// These are universal regardless of the type
		var request = new ApiRequest("/session/measurement/dsp", BestHTTP.HTTPMethods.Post);
		request.AddParameter("type", "RecordedPerformance");
		request.AddParameter("data", wels);
		request.AddParameter("data_files", data_files);
		request.AddParameter("session", session);
		request.Execute(OnSendMeasurementDataFinished);
	}

	/// <summary>
	/// Gets the session information for measurement data.
	/// </summary>
	/// <returns>The session info.</returns>
	RequestDictionary GetSessionInfoForMeasurementData()
	{
		var session = new RequestDictionary(false);
		LatencyManager.GetAllKeys(session);
		ProfileManager profileManager = SingletonBehaviour<ProfileManager>.Instance;
		if (profileManager != null && profileManager.Current != null)
		{
			session["userName"] = profileManager.Current.Username;
			session["userEmail"] = profileManager.Current.Email;
		}
		return session;
	}
	
	public void MeasureMicPlusLoudspeakerImpulseResponse()
	{
		responseMeasurement = LatencyMeasurement.MeasureLatency(AudioEngine.Instance);
		StartCoroutine(ImpulseResponseCollector());
	}

	IEnumerator ImpulseResponseCollector()
	{
		var delay = new WaitForSeconds(0.05f);
		// Polls every 0.05 seconds until the measurement reports Done, then uploads it once.
		while (!responseMeasurement.Done)
		{
			yield return delay;
		}

		// Result was ready.
		ResponseData.SendResponseDataToServer( responseMeasurement, OnSendMeasurementDataFinished );
		responseMeasurement = null;
	}
	
	void OnSendMeasurementDataFinished(ApiResponse response)
	{
		if(!response.IsSuccess)
		{
			Debug.LogWarning("Sending impulse response data to back-end server reported error: "+response);
		}

		// This handler is shared with the impulse-response upload; only the recorded-performance
		// path sets the flag, so only it clears the stash, and it does so even if the request
		// failed.
		if (sendingRecordedPerformanceToServer)
		{
			Drasaren.WelEvaluator.WelEvaluator welEvaluator = DavenPortAudioIOSSwiftWrapper.GetAudioEngine().GetWelEvaluator();
			welEvaluator.ClearRecordedPerformanceDataStash();
			ShowOrHideSendRecordedPerformanceButton();
			sendingRecordedPerformanceToServer = false;
		}
	}
	
	public void StrummingDirectionOverrideChanged(int index)
	{
		// Index 0 removes the override; other indices are shifted by one onto the enum, so index 2
		// selects enum value 1.
		if( index == 0 )
		{
			StrummingDirectionLoader.Override = null;
		}
		else
		{
			StrummingDirectionLoader.Override = (StrummingDisplayMode)(index-1);
		}
	}
	
	public void SignInAsUser(string username)
	{
		SingletonBehaviour<ProfileManager>.Instance.AdminLoginAsUser(username);
	}

	/// <summary>
	/// Initainlize the syllabus version of combo box.
	/// </summary>
	void InitVersionComboBox()
	{
		Instrument instrumentType = InstrumentEx.Parse(instrument.SelectedItem);

		// Instrument.All gets only the two default versions at once, with no server request.
		if (instrumentType == Instrument.All)
		{
			List<string> versions = GetDefaultSyllabusVersions();
			syllabusVersion.Items = versions;
			FillCurrentSyllabusVersionToUI();
			return;
		}

		ApiRequest request;
		request = new ApiRequest("/syllabus/{syllabus_name}/versions", BestHTTP.HTTPMethods.Get);
		request.SetPathParameter("syllabus_name", instrumentType.ApiString());
		request.Execute(OnGetSillabusVersionsFinished);
	}

	/// <summary>
	/// Handles completion of the syllabus version list request.
	/// </summary>
	void OnGetSillabusVersionsFinished(ApiResponse response)
	{
		// On failure the combo box keeps its previous items.
		if (!response.IsSuccess)
		{
			return;
		}
		
		var syllabusVersions = Json.Get<List<object>>(response.GetData()["versions"], false);
		// Defaults come first and server versions follow, so a reply of ["v1"] gives main, draft,
		// v1.
		List<string> versions = GetDefaultSyllabusVersions();
		foreach (var versionObject in syllabusVersions)
		{
			string version = Json.Get<string>(versionObject);
			versions.Add(version);
		}
		
		syllabusVersion.Items = versions;
		FillCurrentSyllabusVersionToUI();
	}
	
	/// <summary>
	/// Fills the current syllabus version to UI.
	/// </summary>
	void FillCurrentSyllabusVersionToUI()
	{
		syllabusVersion.SetItemAsSelected(SingletonBehaviour<SyllabusManager>.Instance.SyllabusVersion);
	}
	
	/// <summary>
	/// Gets the default syllabus versions.
	/// </summary>
	/// <returns>The default syllabus versions.</returns>
	List<string> GetDefaultSyllabusVersions()
	{
		return new List<string> { "main", "draft" };
	}
}

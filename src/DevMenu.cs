/*
 * Drives a developer panel for switching instrument and syllabus version, sending test
 * notifications, raising test exceptions, and recording, measuring and uploading audio performance
 * data. ShowMenu opens the panel and fills the instrument box from the profile, then the version
 * box. CloseMenu applies the selections when the panel closes. Version lists come from the backend
 * per instrument and arrive asynchronously. An instrument switch posts to the backend, reloads the
 * profile and applies the version only after that. Recorded-performance uploads and latency
 * measurements share one completion handler, told apart by the sendingRecordedPerformanceToServer
 * flag.
 */
using System;
using System.Collections.Generic;

using Analysis;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

using BestHTTP;
using Drasaren.WelEvaluator;
using Zenject;

	/// Controller for the Dev menu.
	public class DevMenu : SimpleMenuPage<DevMenu>
	{
		public GameObject contents;
		public GameObject showMenuButton;
		public GameObject variablesButton;
		public GameObject SendRecordedPerformanceButton;
		/// <summary>
		/// Visible only for an admin profile, decided once in Start.
		/// </summary>
		public GameObject loginAsUser;
		
		public ComboBox  syllabusVersion;
		public ComboBox  instrument;

		public DevMonitor monitor;

		/// <summary>
		/// Set while a recorded-performance upload is in flight. It blocks a second send and tells
		/// OnSendMeasurementDataFinished to clear the recorded stash.
		/// </summary>
		private bool sendingRecordedPerformanceToServer = false;
		private Text sendButtonText;
		/// <summary>
		/// Button label captured in Start so ShowOrHideSendRecordedPerformanceButton can restore it
		/// after the "Sending..." or failure text.
		/// </summary>
		private string defaultSendButtonTextContent;
		
		/// <summary>
		/// Last instrument Update saw; when the combo box selection differs from it, the version
		/// list is reloaded.
		/// </summary>
		Instrument currentInstrument;

		void Start ()
		{
			currentInstrument = ProfileManager.CurrentInstrument;
			ToggleContent(false);
			// Each link is checked so the button stays hidden when there is no profile manager or
			// no current profile.
			loginAsUser.SetActive(ProfileManager.Instance != null && ProfileManager.Instance.Current != null && ProfileManager.Instance.Current.IsAdmin);
            sendButtonText = SendRecordedPerformanceButton.GetComponentInChildren<Text>();
            defaultSendButtonTextContent = sendButtonText.text;
		}

		protected override void Update() {
			base.Update();

			// Polled every frame: when the instrument box changes, the version box is refilled for
			// the new instrument before the cache is updated.
			if (currentInstrument != instrument.SelectedItem.Parse()) {
				InitVersionComboBox();
				currentInstrument = instrument.SelectedItem.Parse();
			}

			// This runs every frame, so these two buttons' visibility follows the cheat-mode
			// setting regardless of what ToggleContent last set.
			showMenuButton.SetActive(!PrivarenSettings.CheatModeWithPerfectScores);
			variablesButton.SetActive(!PrivarenSettings.CheatModeWithPerfectScores);
		}
		
		public void CloseMenu() {
			// Disposes any running latency measurement subscription first, so its result is no
			// longer sent once the menu closes.
			Disposable.SafeDispose(ref measurementDone);
			// Selections take effect only on close, not while the combo boxes change.
			ApplyChanges();
            GenericWaitingScreen.StopWaiting(gameObject);
			ToggleContent(false);
		}

		public void ShowMenu() {
			// The waiting screen is started only when its page exists, while CloseMenu stops it
			// unconditionally.
			if (MenuPage<GenericWaitingScreen>.Instance != null)
            {
                GenericWaitingScreen.StartWaiting(gameObject, "In dev menu...", false, null);
            }
			
			ToggleContent(true);
			ShowOrHideSendRecordedPerformanceButton();
			// The instrument is selected before the version box is filled, because
			// InitVersionComboBox reads the instrument box's selection.
			InitInstrumentComboBox();
			InitVersionComboBox();
		}

		public void ShowVideoContentCreator()
		{
			// Opens only when voice access is allowed and the current profile is an admin;
			// otherwise nothing happens.
			if ((bool)VariableDeclarations.Voice.AllowAccess)
            {
                if (ProfileManager.Instance.Current == null || !ProfileManager.Instance.Current.IsAdmin)
                {
                    return;
                }
				InteractiveVideoEditorMenuPage.Show(false);
            }
		}
		
		void ApplyChanges() {
			// After an instrument switch, the version change waits until the reloaded syllabus
			// finishes loading (see SyllabusManager_OnSyllabusLoadFinished). With no switch, the
			// version is loaded at once.
			if (ApplyInstrumentSelection() == false) {
				ApplySyllabusVersionSelection();
			}
		}

		void ToggleContent(bool value) {
			showMenuButton.SetActive(!value);
			variablesButton.SetActive(!value);
			contents.SetActive(value);
		}
		private void ShowOrHideSendRecordedPerformanceButton() {
            // The button appears only when the exercise song's evaluator holds recorded data, and
            // its label is reset to the cached default.
            WelEvaluator welEvaluator = LanleTor.Instance.GetExerciseSong().GetWelEvaluator();
            SendRecordedPerformanceButton.SetActive(welEvaluator.HasRecordedPerformanceData());
            sendButtonText.text = defaultSendButtonTextContent;
		}

		void InitInstrumentComboBox() {
			instrument.SetItemAsSelected(ProfileManager.CurrentInstrument.DisplayString());
		}
		
		void ApplySyllabusVersionSelection() {
			SyllabusManager.Instance.LoadSpecificVersion(syllabusVersion.SelectedItem, false);
		}

		public bool ApplyInstrumentSelection() {
			// Returns false when nothing changed, so ApplyChanges loads the version directly. True
			// means the version waits for the switch to finish.
			if (instrument.SelectedItem.Parse() == ProfileManager.CurrentInstrument) {
				return false;
			}

			ApiRequest api = new ApiRequest("/profile/syllabus/switch", HTTPMethods.Post, null, true);

			// The backend receives the combo box text in lower case as the syllabus name.
			api.AddParameter("syllabus", instrument.SelectedItem.ToLower());

			api.Execute(OnSyllabusSwitchCompleted);

			return true;
		}

		void OnSyllabusSwitchCompleted(ApiResponse response) {
			// On failure only an error popup shows, and the version selection is never applied.
			if (response.IsSuccess == false) {
				GenericErrorPopup.Show("Could not change the instrument.", null);
				return;
			}

			GenericChoicePopup.Show(String.Empty, "Instrument was changed successfully!", new[] { "OK" }, null, false);
			// Subscribing before the reload starts means a load that finishes during the reload is
			// still seen.
			SyllabusManager.OnSyllabusLoadFinished += SyllabusManager_OnSyllabusLoadFinished;
			ProfileManager.Instance.ReloadProfile();
		}

		void SyllabusManager_OnSyllabusLoadFinished(bool obj) {
			// Unsubscribes first so the handler runs once per switch, whatever load result obj
			// carries.
			SyllabusManager.OnSyllabusLoadFinished -= SyllabusManager_OnSyllabusLoadFinished;

			ApplySyllabusVersionSelection();
		}

		public void TestNotifications() {
			Debug.LogWarning("Testing notifications!");

			// Posts a test push with empty tags and push id; the response is only logged, and only
			// on failure.
			ApiRequest api = new ApiRequest("/notifications/test", HTTPMethods.Post, null, true);

			api.AddParameter("tags", string.Empty);
			api.AddParameter("push_id", string.Empty);
			api.AddParameter("headline", "This is a test notification.");
			api.Execute(OnSendTestNotificationsFinished);
		}

		void OnSendTestNotificationsFinished(ApiResponse response) {
			if (response.IsSuccess == false) {
				Debug.LogWarning("Test notification call failed! " + response);
				return;
			}
		}

		public void ThrowException() {
			throw new UnityException("This is a manual exception for testing!");
		}
		
		public void CrashApp() {
			float[] missingArray = null;
			Drasaren.VectorToolsAPI.VectorAPI.FillWithValue(new ArraySlice(missingArray, 0, int.MaxValue).Take(10000), 1, 0f);
		}

		public void StartToRecordPerformances() {
			// Turns on recording in the current exercise song's evaluator; nothing is sent until
			// SendRecordedPerformanceToServer.
			WelEvaluator welEvaluator = LanleTor.Instance.GetExerciseSong().GetWelEvaluator();
		    welEvaluator.SetRecordPerformances(true);
		}
		
		public void StopRecordingPerformances()
        {
			WelEvaluator welEvaluator = LanleTor.Instance.GetExerciseSong().GetWelEvaluator();
            welEvaluator.SetRecordPerformances(false);
			// Clears the in-flight flag so a new send can start, then shows or hides the send
			// button depending on whether data was recorded.
			sendingRecordedPerformanceToServer = false;
			ShowOrHideSendRecordedPerformanceButton();
        }

		public void SendRecordedPerformanceToServer()
		{
			// Repeated presses while an upload is pending are ignored.
			if (sendingRecordedPerformanceToServer) return;

			sendingRecordedPerformanceToServer = true;
			sendButtonText.text = "Sending...";

            WelEvaluator welEvaluator = LanleTor.Instance.GetExerciseSong().GetWelEvaluator();
            welEvaluator.GetRecordedPerformanceData(out Dictionary<string, object> recordedData,
				                                        out Dictionary<string, object>[] expectedNotesAudioData);
            // If either output is missing, the upload is abandoned, the flag is cleared so a retry
            // is possible and a failure label is shown. The stash is left as it is.
            if (recordedData == null || expectedNotesAudioData == null)
            {
				sendingRecordedPerformanceToServer = false;
	            sendButtonText.text = "Failed.\nTry again";
				Debug.Log("Failed to get recorded performance data or performance data files");
                return;
            }

			// The request bundles the recorded data, the expected-note audio data and session info
			// under type RecordedPerformance.
			Dictionary<string, object> midasSessionInformation = DspMeasurementData.GetSessionInfoForMeasurementData();
			ApiRequest api = new ApiRequest("/session/measurement/dsp", HTTPMethods.Post, null, true);
			api.AddParameter("type", "RecordedPerformance");
			api.AddParameter("data", recordedData);
			api.AddParameter("data_files", expectedNotesAudioData);
			api.AddParameter("session", midasSessionInformation);
			api.Execute(OnSendMeasurementDataFinished);
		}

		/// <summary>
		/// Live latency measurement subscription; it is disposed in CloseMenu.
		/// </summary>
		private IDisposable measurementDone;
		
		public void MeasureMicPlusLoudspeakerImpulseResponse() {
			// Latency
			measurementDone = LatencyMeasurement.MeasureLatency(AudioEngine.Instance)
				.Subscribe(result => {
					DspMeasurementData.SendResponseDataToServer(result, OnSendMeasurementDataFinished);
				});
		}
		
		void OnSendMeasurementDataFinished(ApiResponse response) {
			// Failures are only logged; they do not keep the recorded stash.
			if (response.IsSuccess == false) {
				Debug.LogWarning("Sending impulse response data to back-end server reported error: " + response);
			}

			// Only a recorded-performance upload clears the evaluator's stash, whether it
			// succeeded or not. The handler then refreshes the button and frees the flag.
			if (sendingRecordedPerformanceToServer)
			{
				WelEvaluator welEvaluator = LanleTor.Instance.GetExerciseSong().GetWelEvaluator();
				welEvaluator.ClearRecordedPerformanceDataStash();
				ShowOrHideSendRecordedPerformanceButton();
				sendingRecordedPerformanceToServer = false;
			}
		}

		public void StrummingDirectionOverrideChanged(int selectedIndex) {
			// Dropdown index 0 means no override; index n selects display mode n-1, so index 2
			// gives (StrummingDisplayMode)1.
			if (selectedIndex == 0)
			{
				StrummingDirectionLoader.Override = null;
			} else {
				StrummingDirectionLoader.Override = (StrummingDisplayMode)(selectedIndex - 1);
			}
		}
		
		public void SignInAsUser(string user) {
			// The button that calls this is shown only to admins (see Start).
			ProfileManager.Instance.AdminLoginAsUser(user);
		}

		/// <summary>
		/// Any (no one instrument) uses only the fixed main and draft list. Other instruments ask the backend for
		/// their versions, which are appended to main and draft.
		/// </summary>
		void InitVersionComboBox() {
			
			Instrument currentInstrument = instrument.SelectedItem.Parse();
			if (currentInstrument == Instrument.Any) {
				
				// the default version set doesn't depend on the backend
				List<string> versionSet = GetDefaultSyllabusVersions();
				syllabusVersion.Items = versionSet;
				
				FillCurrentSyllabusVersionToUI();
				
			} else {
				// For other instruments the box keeps its old items until the response arrives;
				// the instrument's API string fills the URL segment.
				ApiRequest api = new ApiRequest("/syllabus/{syllabus_name}/versions", HTTPMethods.Get, null, true);

				api.AddUrlSegment("syllabus_name", currentInstrument.ApiString());

				api.Execute(OnGetSyllabusVersionsFinished);
			}
		}

		void OnGetSyllabusVersionsFinished(ApiResponse response) {
			// A failed request leaves the box's previous items and selection untouched.
			if (response.IsSuccess == false) {
				return;
			}
			
			object versionsListObj = response.DataAsDictionary()["versions"];
			List<object> versionsList = versionsListObj.Get<List<object>>();
			
			List<string> versionSet = GetDefaultSyllabusVersions();
			// Backend versions follow main and draft with no de-duplication, so for versions v1
			// and v2 the items become main, draft, v1, v2.
			foreach (object versionsObj in versionsList) {
				string version = versionsObj.Get<string>();
				versionSet.Add(version);
			}

			syllabusVersion.Items = versionSet;
			
			FillCurrentSyllabusVersionToUI();
		}

		private void FillCurrentSyllabusVersionToUI()
		{			
			// Selects the version SyllabusManager currently has loaded, after the items have been
			// replaced.
			syllabusVersion.SetItemAsSelected(SyllabusManager.Instance.SyllabusVersion);
		}
		
		private List<string> GetDefaultSyllabusVersions() {
			return new List<string> {
				"main", "draft"
			};
		}
		
		public void OnVariablesClicked() {
			// VariablesMenuPage hides this menu when it opens and shows it again when it closes.
			VariablesMenuPage.Show();
		}
	}

using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Evaluation;
using System.Diagnostics;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using BestHTTP;
using System.Collections.Generic;
using System.Globalization;
using Facebook.Unity;
using MusicRepresentations;
using Zenject;
using UniRx;
using UnityEngine.Networking;
using Privaren.Models;
using System.Linq;
using System.Diagnostics.CodeAnalysis;


public class ProfileManager : LegacySingleton<ProfileManager>, IUserProfileManager
{
	private static readonly BehaviorSubject<Instrument> profileInstrumentSubject =
		new BehaviorSubject<Instrument>(default(Instrument));
	private static readonly BehaviorSubject<string> profileIdSubject = new BehaviorSubject<string>(string.Empty);
	public static readonly UniRx.IObservable<Instrument> ProfileInstrument = profileInstrumentSubject.AsObservable();
	public static readonly UniRx.IObservable<string> ProfileId = profileIdSubject;
	public bool ShouldShowFailedPaymentPopUp;
	private ApiRequestQueue requestQueue = new ApiRequestQueue();
	[System.NonSerialized]
	private bool isSaving;
	private bool isSaveQueued;
	private ZenjectSceneLoader sceneLoader;

	public static event ProfileEventHandler<Profile> OnProfileLoadedFirstTime;

	public static event ProfileEventHandler<Profile> OnProfileUpdated;

	public static event ProfileEventHandler<Profile> OnProfileImageUpdated;

	public static event Action LoggedOutEvent;

	public static event Action InstrumentSwitched;

	public bool Pay2Play
	{
		get
		{
			// These flags are false while no instrument is chosen, whatever the remote setting
			// says.
			return CurrentInstrument != Instrument.Unknown && (bool)VariableDeclarations.Revenue.Pay2Play;
		}
	}

	public bool OneLessonPay2Play
	{
		get
		{
			return CurrentInstrument != Instrument.Unknown && (bool)VariableDeclarations.Revenue.OneLessonPay2Play;
		}
	}

	public bool NoAdsPay2Play
	{
		get
		{
			return CurrentInstrument != Instrument.Unknown && (bool)VariableDeclarations.Revenue.NoAdsPay2Play;
		}
	}

	[Inject]
	public ProfileManager(ZenjectSceneLoader sceneLoader)
	{
		this.sceneLoader = sceneLoader;
		FirstTimeLoading = new AsyncSubject<Profile>();
		KochavaTracker.Instance.Init();
	}

	/// <summary>
	/// Returns the developer_mode current_request_for_signup_group.
	/// </summary>
	/// <value>
	/// Returns the developer_mode current_request_for_signup_group.
	/// </value>
	public static string DeveloperModeRequestForSignupGroup { get; set; }

	/// <summary>
	/// Returns the Profile's active syllabus.
	/// To make the instrument as Legacy, since another one with same name exists in Profile object.
	/// </summary>
	/// <value>
	/// The current instrument the user is playing.
	/// </value>
	public static Instrument LegacyCurrentInstrument { get; private set; }

	public Instrument CurrentInstrument
	{
		get
		{
			return LegacyCurrentInstrument;
		}
	}

	/// <summary>
	/// Returns the Profile Id if user is logged.
	/// </summary>
	/// <value>
	/// A string corresponding to the Profile ID.
	/// </value>
	public static string CurrentProfileId
	{
		get
		{
			return LegacySingleton<ProfileManager>.Instance != null && LegacySingleton<ProfileManager>.Instance.Current != null ? LegacySingleton<ProfileManager>.Instance.Current.Id : null;
		}
	}

	/// <summary>
	/// Returns true if the Profile is empty.
	/// </summary>
	/// <value>
	/// A bool corresponding to whether or not the player has logged in.
	/// </value>
	public bool IsDummyProfile
	{
		get
		{
			return HasProfile() && Current.IsDummyUser;
		}
	}

	public bool IsFirstTimeLoaded { get; private set; }

	public AsyncSubject<Profile> FirstTimeLoading { get; private set; }

	public Profile Current { get; private set; }

	public ProfileStatsFetcher StatsManager { get; private set; }

	private void ReloadScene()
	{
		UnityEngine.SceneManagement.Scene scene = SceneManager.GetActiveScene();
		sceneLoader.LoadScene(scene.name);
	}

	/// <summary>
	/// Determines if a Profile has been loaded.
	/// </summary>
	/// <returns>
	/// A bool corresponding to whether or not a Profile has been loaded.
	/// </returns>
	public bool HasProfile()
	{
		return !(Current == null);
	}

	/// <summary>
	/// Log in without sending username and password.
	/// </summary>
	/// <param name="callback">
	/// Action to be performed upon server response.
	/// </param>
	public void LogInExistingUser(Action<bool, int> callback)
	{
		OAuthManager.TrySilentLogin(delegate(bool success, int status)
		{
			OnLoginResponse(success, status, null, callback);
		});
	}

	public void CancelLogin()
	{
		GenericWaitingScreen.StopWaiting(this);
		OAuthManager.CancelLogin();
		requestQueue.Clear();
	}

	/// <summary>
	/// Call log in method.
	/// </summary>
	/// <param name="email">
	/// User email.
	/// </param>
	/// <param name="password">
	/// User password.
	/// </param>
	/// <param name="callback">
	/// Action to be performed upon server response.
	/// </param>
	public void LogIn(string email, string password, Action<ApiResponse> callback)
	{
		LoadProfile(email, password, callback);
	}

	/// <summary>
	/// Logs the in to cloud.
	/// </summary>
	/// <param name="provider">
	/// Cloud (provider) used to log in.
	/// </param>
	/// <param name="callback">
	/// Method to call back when login success or not.
	/// </param>
	public void LoginWithProvider(OAuthManager.AccessProvider provider, Action<bool, int> callback)
	{
		string providerName = OAuthManager.GetName(provider);
		GenericWaitingScreen.StartWaiting(null, string.Format("Connecting with {0}...", providerName), true, CancelLogin);
		OAuthManager.Login(provider, delegate(bool success, int status)
		{
			OnLoginResponse(success, status, providerName, callback);
		});
	}

	/// <summary>
	/// Link a cloud provider to a profile ID (account).
	/// </summary>
	/// <param name="provider">
	/// Cloud (provider).
	/// </param>
	/// <param name="callback">
	/// Method to call back when completing linking.
	/// </param>
	public void LinkProvider(OAuthManager.AccessProvider provider, Action<bool, int> callback)
	{
		string providerName = OAuthManager.GetName(provider);

		System.Action cancel = OAuthManager.GetLink(provider).CancelLogin;
		GenericWaitingScreen.StartWaiting(null, string.Format("Linking to {0}...", providerName), true, cancel);

		OAuthManager.Link(provider, delegate(bool success, int status)
		{
			OnLinkResponse(success, status, providerName, callback);
		});
	}

	public void UnlinkProvider(OAuthManager.AccessProvider provider, Action<bool, int> callback)
	{
		string providerName = OAuthManager.GetName(provider);
		GenericWaitingScreen.StartWaiting(null, string.Format("Unlinking {0} profile...", providerName), false);

		OAuthManager.UnLink(provider, delegate(bool success, int status)
		{
			OnUnlinkResponse(success, status, providerName, callback);
		});
	}

	/// <summary>
	/// Logs in as the user with the given email.
	/// </summary>
	/// <param name="email">
	/// Email used to login as.
	/// </param>
	public void LogInAs(string email)
	{
		OAuthManager.AdminLoginAsUser(email, OnLoginAsResponse);
	}

	/// <summary>
	/// Resets the password and logs in on success.
	/// </summary>
	/// <param name="email">
	/// Email to be used for recovery.
	/// </param>
	/// <param name="code">
	/// Recovery code.
	/// </param>
	/// <param name="password">
	/// New password.
	/// </param>
	/// <param name="callback">
	/// Action to be performed upon server response.
	/// </param>
	public void ResetPassword(string email, string code, string password, Action<ApiResponse> callback)
	{
		OAuthManager.ResetPassword(email, code, password, delegate(ApiResponse response)
		{
			if (response.IsSuccess)
			{
				// On a successful reset the new password is used at once for a normal login, and
				// the callback then gets that login's response instead of the reset response.
				LogIn(email, password, callback);
				return;
			}
			if (callback != null)
			{
				callback(response);
			}
		});
	}

	/// <summary>
	/// Logs out and clears data pertaining to the user.
	/// </summary>
	/// <param name="reloadScene">
	/// Should the menu data be cleared.
	/// </param>
	public void Logout(bool reloadScene = true)
	{
		// With no profile loaded, the server logout, the LoggedOutEvent and the scene reload are
		// skipped, but the instrument and the remaining state below are still reset.
		if (Current != null)
		{
			GenericWaitingScreen.StartWaiting(this, "Loading...");
			// Current is cleared before LoggedOutEvent fires so handlers see the logged-out state.
			Current = null;
			profileIdSubject.OnNext(string.Empty);
			if (LoggedOutEvent != null)
			{
				LoggedOutEvent();
			}

			OAuthManager.Logout(delegate(bool success)
			{
				OnLoggedOut(reloadScene);
			});
		}
		SetInstrument(default(Instrument), false);
		AnalyticsTracker.Stop();
		AppseeUnity.Appsee.EndSession(false, true);
	}

	private void OnLoginResponse(bool success, int status, string providerName, Action<bool, int> callback)
	{
		if (success)
		{
			LoadProfile(null, null, delegate(ApiResponse response)
			{
				if (callback != null)
				{
					callback(response.IsSuccess, response.Status);
				}
			});
		}
		else
		{
			GenericWaitingScreen.StopWaiting();
			// A status of 0 shows no popup, and neither does a missing provider name, as for
			// LogInExistingUser.
			if (!string.IsNullOrEmpty(providerName) && status != 0)
			{
				GenericErrorPopup.Show(string.Format("Failed to sign in via {0}", providerName));
			}
			if (callback != null)
			{
				callback(false, status);
			}
		}
	}

	private void OnUnlinkResponse(bool success, int status, string providerName, Action<bool, int> callback)
	{
		if (!success)
		{
			GenericWaitingScreen.StopWaiting();
			if (!string.IsNullOrEmpty(providerName) && status != 0)
			{
				GenericErrorPopup.Show(string.Format("Failed to unlink your {0} profile. Please try again.", providerName));
			}
			// Unlike the login path, the callback is invoked without a null check here and in
			// OnLinkResponse.
			callback(false, status);
		}
		else
		{
			// The callback runs before the reload, so it sees the profile from before the unlink.
			callback(true, status);
			ReloadProfile();
		}
	}

	private void OnLinkResponse(bool success, int status, string providerName, Action<bool, int> callback)
	{
		if (!success)
		{
			GenericWaitingScreen.StopWaiting();
			if (!string.IsNullOrEmpty(providerName) && status != 0)
			{
				// Status 409 or 403 is reported as the provider account already being in use; any
				// other failure asks the user to retry.
				string text = ((status != 409) && (status != 403)) ? "Please try again" : "Profile already in use";

				GenericErrorPopup.Show(string.Format("Failed to link your {0} profile. {1}", providerName, text));
			}
			callback(false, status);
		}
		else
		{
			ReloadProfile(callback);
		}
	}

	private void OnLoginAsResponse(ApiResponse response)
	{
		if (MenuPage<DevMenu>.Instance != null)
		{
			MenuPage<DevMenu>.Instance.CloseMenu();
		}
		if (response.IsSuccess)
		{
			LoadProfile();
		}
		else
		{
			GenericWaitingScreen.StopWaiting();
			string text = "Login as user failed: " + response;
			UnityEngine.Debug.LogWarning(text);
			GenericErrorPopup.Show(text);
		}
	}

	private void OnLoggedOut(bool reloadScene)
	{
		GenericWaitingScreen.StopWaiting();

		ApiRequest.ResendBufferedRequests();

		if (reloadScene)
		{
			ReloadScene();
		}
	}

	private void LoadProfile(string email = null, string password = null, System.Action<ApiResponse> callback = null)
	{
		ApiRequest request = new ApiRequest("/profile", HTTPMethods.Post, null, true);
		// Basic credentials are attached only when both email and password are non-empty;
		// otherwise the request relies on the existing session.
		if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
		{
			request.Credentials = new BestHTTP.Authentication.Credentials(BestHTTP.Authentication.AuthenticationTypes.Basic, email, password);
		}

		TimeZone currentTimeZone = TimeZone.CurrentTimeZone;
		// Login tracking is requested only when no profile is loaded yet, so reloads of the same
		// session do not count as logins.
		request.AddParameter("track_login", (object)!HasProfile());
		// The offset is sent in TimeSpan text form, for example "-05:00:00"; "n/a" when no time
		// zone is available.
		request.AddParameter("utc_offset", (object)((currentTimeZone != null) ? currentTimeZone.GetUtcOffset(DateTime.Now).ToString() : "n/a"));

		OAuthManager.SignRequest(request);
		requestQueue.Execute(request, delegate(ApiResponse response)
		{
			OnProfileLoaded(response, callback);
		});
	}

	public void SaveProfileWithTasks(List<Task> tasks)
	{
		SaveProgress(SaveMode.UpdateProgress, tasks);
	}

	/// <summary>
	/// Calls server to update Profile progress.
	/// </summary>
	/// <param name="mode">
	/// If the call will overwrite progress of the user or just save it.
	/// Values accepted: UpdateProgress or JustSave.
	/// </param>
	public void SaveProfile(SaveMode mode = SaveMode.UpdateProgress)
	{
		SaveProgress(mode, null);
	}

	private void AddTaskProgress(DictionaryData data, Task task)
	{
		// Tasks with zero or negative completion are left out, so untouched tasks add nothing to
		// the request. Completion uses the invariant culture so 0.5 is never sent as "0,5".
		if (task.Completion > 0.0)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["completion"] = task.Completion.ToString(CultureInfo.InvariantCulture);
			dictionary["stars"] = task.Stars.ToString();
			data[task.Id] = dictionary;
		}
	}

	private void SaveProgress(SaveMode mode = SaveMode.UpdateProgress, List<Task> extraTasks = null)
	{
		FXQSCCf currentSyllabus = CurrentState.CurrentSyllabus;
		if (currentSyllabus == null)
		{
			UnityEngine.Debug.LogWarning("Cannot save profile - no syllabus selected");
			return;
		}
		// Current is dereferenced here, so this must only run with a loaded profile; a null
		// Current throws instead of queuing.
		if (isSaving || !Current.ReadyForSaving)
		{
			// A save requested while one is in flight, or before the profile is ready for saving,
			// is not dropped: the flag makes OnProgressSaved run one more full save afterwards.
			// Several requests in that window collapse into that single extra save.
			isSaveQueued = true;
			return;
		}
		isSaving = true;
		// This is the profile's own syllabus data, so the keys assigned below replace the stored
		// tasks and songs as well as filling the request.
		DictionaryData syllabusData = Current.CurrentSyllabusData;
		if (mode == SaveMode.UpdateProgress)
		{
			DictionaryData tasksData = new DictionaryData();
			foreach (KeyValuePair<string, DBWBAAA> mission in currentSyllabus.Missions)
			{
				foreach (Task task in mission.Value.Tasks)
				{
					AddTaskProgress(tasksData, task);
				}
			}
			if (extraTasks != null)
			{
				foreach (Task extraTask in extraTasks)
				{
					// Extra tasks are written after the syllabus tasks; one with the same Id
					// overwrites that entry.
					AddTaskProgress(tasksData, extraTask);
				}
			}
			DictionaryData songsData = new DictionaryData();
			List<string> list = SongProgress.GetChangedPlayables();
			foreach (string item in list)
			{
				DictionaryData songData = new DictionaryData();
				int[] array = SongProgress.GetStars(item);
				for (int i = 0; i < array.Length; i++)
				{
					DictionaryData partData = new DictionaryData();
					partData["stars"] = array[i];
					// Parts are keyed by their index as text, so a song with three parts gives
					// keys "0", "1" and "2", each holding a stars value.
					songData[i.ToString()] = partData;
				}
				songsData[item] = songData;
			}
			syllabusData["tasks"] = tasksData;
			syllabusData["songs"] = songsData;
		}
		else
		{
			// JustSave sends the tasks and songs already stored on the profile instead of
			// rebuilding them from the syllabus.
			syllabusData["tasks"] = Current.CurrentSyllabusData.GetChild("tasks");
			syllabusData["songs"] = Current.CurrentSyllabusData.GetChild("songs");
		}
		syllabusData["levels"] = Current.CurrentSyllabusData.GetChild("levels");
		ApiRequest request = new ApiRequest("/profile/update/progress", HTTPMethods.Post, null, true);
		foreach (KeyValuePair<string, object> item2 in syllabusData)
		{
			request.AddParameter(item2.Key, item2.Value);
		}
		request.Execute(OnProgressSaved);
	}

	/// <summary>
	/// Saves the dummy profile to the server.
	/// </summary>
	/// <param name="email">
	/// Email to be saved for a dummy profile.
	/// </param>
	/// <param name="username">
	/// Username to be saved for a dummy profile.
	/// </param>
	/// <param name="password">
	/// Password to be saved for a dummy profile.
	/// </param>
	/// <param name="callback">
	/// Action to be performed upon server response.
	/// </param>
	public void SaveDummyProfile(string email, string username, string password, System.Action<ApiResponse> callback)
	{
		ApiRequest request = new ApiRequest("/profile/updatedummy", HTTPMethods.Post, null, true);
		request.AddParameter("password", password);
		request.AddParameter("username", username);
		request.AddParameter("email", email);
		request.Execute(delegate(ApiResponse response)
		{
			OnDummyProfileSaved(response, callback);
		});
	}

	private void OnDummyProfileSaved(ApiResponse response, System.Action<ApiResponse> callback)
	{
		if (!response.IsSuccess)
		{
			if (callback != null)
			{
				callback(response);
			}
		}
		else
		{
			ReloadProfile(delegate
			{
				if (callback != null)
				{
					callback(response);
				}
			});
		}
	}

	private void SetProfile(Profile profile)
	{
		GenericWaitingScreen.StopWaiting();
		// True only on the transition from no profile to a profile; reloads of an existing profile
		// leave it false, so first-time events fire once per login.
		IsFirstTimeLoaded = (Current == null && profile != null);
		Current = profile;
		// ParseProfile returns null when parsing throws; the id then falls back to empty.
		profileIdSubject.OnNext((profile == null) ? string.Empty : profile.Id);
		SongProgress.SetProfile(profile);
		CurrentState.LoadForProfile(profile);
		// A new profile cancels any save state left from the previous one, so a pending save never
		// runs against the newly loaded profile.
		isSaving = false;
		isSaveQueued = false;
		SetInstrument((profile == null) ? default(Instrument) : profile.LastUsedInstrument, false);
		if (IsFirstTimeLoaded)
		{
			if (OnProfileLoadedFirstTime != null)
			{
				OnProfileLoadedFirstTime(profile);
			}
			// FirstTimeLoading is an AsyncSubject created once in the constructor; after
			// OnCompleted, later logins cannot push a new value, so late subscribers always
			// receive the first profile.
			FirstTimeLoading.OnNext(profile);
			FirstTimeLoading.OnCompleted();
		}
		// When licensed songs are available and no genre filter is set, Rock is chosen as the
		// default.
		if (HasActiveSyllabus() && LegacySingleton<HHDGaDf>.Instance.IsLicensedSongFeatureAvailable() && UserData.Genre == Genre.No_Filter)
		{
			UserData.Genre = Genre.Rock;
		}
		if (profile != null)
		{
			AnalyticsTracker.SetUser(profile);
		}
	}

	private void OnProfileLoaded(ApiResponse response, System.Action<ApiResponse> callback)
	{
		if (response.IsSuccess)
		{
			// Captured before SetProfile replaces Current, so the login analytics events fire only
			// when no profile was loaded before.
			bool flag = !HasProfile();
			Dictionary<string, object> dictionary = response.DataAsDictionary();
			Profile profile = ParseProfile(dictionary);
			if (flag)
			{
				Analytics.TrackEvent("Existing User Login");
			}
			SetProfile(profile);
			AnalyticsTracker.Group = profile.Group;
			AnalyticsTracker.TrackSignup(dictionary, profile);
			if (flag)
			{
				Analytics.TrackEvent("Logged In");
				ShouldShowFailedPaymentPopUp = FailedPaymentsNotificationPage.ShouldBeShown();
			}
			if (OnProfileUpdated != null)
			{
				OnProfileUpdated(profile);
			}
		}
		else
		{
			string text = "Profile load failed: " + response;
			UnityEngine.Debug.LogWarning(text);
			GenericWaitingScreen.StopWaiting();
			OAuthManager.Logout();
		}
		if (callback != null)
		{
			callback(response);
		}
	}

	private Profile ParseProfile(System.Collections.IDictionary json)
	{
		Profile result = null;
		try
		{
			Dictionary<string, object> dictionary = ConversionHelper.Get<Dictionary<string, object>>(json, false);
			result = new Profile(dictionary);
			StatsManager = new ProfileStatsFetcher(ConversionHelper.Get<Dictionary<string, object>>(dictionary, "stats", true));
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError(ex.ToString());
		}
		return result;
	}

	private void OnProgressSaved(ApiResponse response)
	{
		// Cleared before the queued check so the follow-up SaveProfile call is not itself queued
		// again. The retry always uses UpdateProgress, whatever mode the first call used.
		isSaving = false;
		if (response.IsSuccess)
		{
			UnityEngine.Debug.Log("Profile progress saved successfully!");
		}
		else
		{
			string text = "Profile progress saving failed: " + response;
			UnityEngine.Debug.LogWarning(text);
		}
		if (isSaveQueued)
		{
			UnityEngine.Debug.Log("Profile saving was queued, save now");
			isSaveQueued = false;
			SaveProfile();
		}
	}

	/// <summary>
	/// Requests a server update on the player's reminder settings.
	/// </summary>
	public void SaveReminderSettings()
	{
		ApiRequest request = new ApiRequest("/profile/settings/daily_reminder", HTTPMethods.Post, null, true);
		request.AddParameter("days", Current.Settings.dailyReminderDays);
		request.AddParameter("enabled", Current.Settings.dailyReminderEnabled);
		request.Execute(OnReminderSettingsSaved);
	}

	private void OnReminderSettingsSaved(ApiResponse response)
	{
		if (response.IsSuccess)
		{
			UnityEngine.Debug.Log("Reminder settings saved successfully!");
		}
		else
		{
			string text = "Reminder settings saving failed: " + response;
			UnityEngine.Debug.LogWarning(text);
		}
	}

	/// <summary>
	/// Reload the profile.
	/// </summary>
	/// <param name="callback">
	/// Action to be performed upon server response.
	/// </param>
	public void ReloadProfile(Action<bool, int> callback = null)
	{
		LoadProfile(null, null, delegate(ApiResponse response)
		{
			if (callback != null)
			{
				if (response != null)
				{
					callback(response.IsSuccess, response.Status);
				}
				else
				{
					// 404 is reported when no response object arrives.
					callback(false, 404);
				}
			}
		});
	}

	/// <summary>
	/// Checks if a regex matches with a param.
	/// </summary>
	/// <param name="email">
	/// Text to be matched with regex.
	/// </param>
	/// <returns>
	/// True if it matches false if it doesn't.
	/// </returns>
	public bool IsValidEmail(string email)
	{
		return new Regex("^[^ ]*@[^ ]*\\.[^ ]*$").Match(email).Success;
	}

	/// <summary>
	/// Sets a flag for whether the user claims to be a music teacher and calls
	/// the server to save the flag.
	/// </summary>
	/// <param name="answer">
	/// The user's answer as an enum
	/// {Yes, No, Ignored}
	/// </param>
	public void SetClaimsTeacher(Profile.ClaimsTeacherResult answer)
	{
		Current.IsTeacher = answer;
		string text;
		switch (answer)
		{
			case Profile.ClaimsTeacherResult.Yes:
				text = "yes";
				break;
			case Profile.ClaimsTeacherResult.No:
				text = "no";
				break;
			case Profile.ClaimsTeacherResult.Ignored:
				text = "ignored";
				break;
			// Values outside the three answers are stored on the profile but not sent to the
			// server.
			default:
				return;
		}
		ApiRequest request = new ApiRequest("/profile/claims-teacher", HTTPMethods.Post, null, true);
		request.AddParameter("answer", text);
		request.Execute(OnClaimsTeacherResponse);
	}

	public void OnClaimsTeacherResponse(ApiResponse response)
	{
		if (!response.IsSuccess)
		{
			UnityEngine.Debug.LogError("Failed to call /profile/claims-teacher: " + response);
		}
	}

	/// <summary>
	/// Switches the profile to the desired instrument.
	/// </summary>
	/// <param name="instrument">
	///	Desired syllabus.
	/// </param>
	/// <param name="onComplete">
	/// Action to be performed upon server response.
	/// </param>
	public void SwitchInstrument(Instrument instrument, System.Action onComplete = null)
	{
		// Asking for the current instrument sends no request and completes at once.
		if (CurrentInstrument == instrument)
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}
		GenericWaitingScreen.StartWaiting(this, "Loading...");
		ApiRequest request = new ApiRequest("/profile/syllabus/switch", HTTPMethods.Post, null, true);
		request.AddParameter("syllabus", InstrumentEx.ApiString(instrument));
		request.Execute(delegate(ApiResponse response)
		{
			if (!response.IsSuccess)
			{
				GenericWaitingScreen.StopWaiting(this);
				GenericErrorPopup.Show("Could not change the instrument");
			}
			else
			{
				// The server switch has already succeeded here; the callback fires once
				// SetInstrument has handled the loaded syllabus or its profile reload has answered.
				SetInstrument(instrument, true, delegate(bool success)
				{
					GenericWaitingScreen.StopWaiting(this);
					if (success)
					{
						if (onComplete != null)
						{
							onComplete();
						}
					}
					else
					{
						GenericErrorPopup.Show("Could not change the instrument");
					}
				});
			}
		});
	}

	/// <summary>
	/// Checks if the player has an active syllabus.
	/// </summary>
	/// <returns>
	/// A bool corresponding to whether or not the player has an active
	/// syllabus.
	/// </returns>
	public bool HasActiveSyllabus()
	{
		return Current.IsOnboardingCompleted(LegacyCurrentInstrument);
	}

	/// <summary>
	/// Sends a request to the server to set the syllabus of the profile
	/// and updates the client-side profile information if the syllabus
	/// had not been set previously.
	/// </summary>
	public void SetSyllabusOnboarded()
	{
		// Bail this if the profile's syllabus is already set:
		if (Current.IsOnboardingCompleted(LegacyCurrentInstrument))
		{
			return;
		}

		ApiRequest request = new ApiRequest("/profile/onboarding", HTTPMethods.Post, null, true);
		request.AddParameter("syllabus", InstrumentEx.ApiString(LegacyCurrentInstrument));
		request.Execute(null);

		// Update the Profile client-side information:
		Current.AddOnboarding(LegacyCurrentInstrument);
		if (SingletonBehaviour<SyllabusManager>.Instance != null && SingletonBehaviour<SyllabusManager>.Instance.Syllabus != null)
		{
			Task startUpTask = SingletonBehaviour<SyllabusManager>.Instance.Syllabus.StartUpMission.Tasks.FirstOrDefault(IsStartUpTask);
			if (startUpTask != null)
			{
				// Marks the start-up task, the first task of type OnboardingTask in the start-up mission,
				// as fully complete.
				startUpTask.SetCompletion(1f);
			}
		}
	}

	/// <summary>
	/// Apply formatting to the name of the instrument.
	/// </summary>
	/// <returns>
	/// Returns a string corresponding to the formatted name
	/// </returns>
	public string FormatInstrumentName(string instrumentName)
	{
		if (SubscriptionProductInfo.IsYearly(instrumentName))
		{
			return SubscriptionProductInfo.GetYearlyId(SubscriptionProductInfo.IsForAllInstruments(instrumentName));
		}
		return SubscriptionProductInfo.GetMonthlyId(SubscriptionProductInfo.IsForAllInstruments(instrumentName));
	}

	/// <summary>
	/// Asks an observer of the OnProfileUpdated object
	/// to perform a certain function upon notification.
	/// </summary>
	public void NotifyProfileUpdated()
	{
		if (OnProfileUpdated != null)
		{
			OnProfileUpdated(Current);
		}
	}

	/// <summary>
	/// Resets the stored profile images and notifies the observers of OnProfileImageUpdated.
	/// </summary>
	public void ResetProfileImage()
	{
		// Clears the stored image for every image kind of the current profile before notifying
		// listeners.
		foreach (UdHGaaA.ImageSize kind in Enum.GetValues(typeof(UdHGaaA.ImageSize)))
		{
			ProfileImageLoader.RemoveFromCache(UdHGaaA.GetProfileImageUrl(Current.Id, kind));
		}
		if (OnProfileImageUpdated != null)
		{
			OnProfileImageUpdated(Current);
		}
	}

	private void SetInstrument(Instrument instrument, bool reload = true, System.Action<bool> callback = null)
	{
		// Setting the same instrument again skips the events; the scene is reloaded only if the
		// syllabus manager reports that the current instrument needs refreshing.
		if (LegacyCurrentInstrument == instrument)
		{
			if (SingletonBehaviour<SyllabusManager>.Instance != null && SingletonBehaviour<SyllabusManager>.Instance.CurrentInstrumentNeedsRefreshing())
			{
				ReloadScene();
			}
			return;
		}
		LegacyCurrentInstrument = instrument;
		profileInstrumentSubject.OnNext(instrument);

		// Instrument value 0 counts as "none" here and does not trigger a reload; the same rule
		// applies to the syllabus instrument below.
		if (reload && instrument != 0)
		{
			if (CurrentState.CurrentSyllabus != null)
			{
				Instrument syllabusInstrument = CurrentState.CurrentSyllabus.Instrument;
				// A loaded syllabus for a different instrument is replaced by reloading the scene
				// rather than by fetching the profile.
				if (syllabusInstrument != 0 && syllabusInstrument != LegacyCurrentInstrument)
				{
					ReloadScene();
				}
				if (callback != null)
				{
					callback(true);
				}
			}
			else
			{
				LoadProfile(null, null, delegate(ApiResponse response)
				{
					if (callback != null)
					{
						callback(response.IsSuccess);
					}
				});
			}
		}
		if (InstrumentSwitched != null)
		{
			InstrumentSwitched();
		}
	}

	private static bool IsStartUpTask(Task task)
	{
		return task is OnboardingTask;
	}

	public delegate void ProfileEventHandler<T>(T profile);

	public enum SaveMode
	{
		UpdateProgress,
		JustSave
	}
}

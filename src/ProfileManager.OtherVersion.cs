/*
 * Manages the signed-in user's profile as a singleton: it authenticates the user, loads the
 * profile from the server, saves progress and settings, switches instruments and links or unlinks
 * Facebook. Every login path (existing session, email or username with password, Facebook,
 * sign-up, admin-as-user) ends in StartLoadProfile. StartLoadProfile posts to /profile, and
 * LoadProfileFinished parses the reply, installs it through SetCurrentProfile and then raises the
 * static events. _currentProfile is the shared login state, and null means logged out.
 * CurrentInstrument and the two save flags are also shared, and SetCurrentProfile resets them.
 * Callers pass an Action<bool> that is carried through each request callback and invoked with the
 * final outcome.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using RSG;
using Hime.Redist;
using JsonFx.Json;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Globalization;

using BestHTTP;
using BestHTTP.Authentication;
using DSP.Analysis;
using DSP.Evaluation.Pitch;
using DSP.Evaluation.Time;

/// <summary>
/// Static events and static properties let other code watch profile changes without holding the
/// instance. The instance registers itself in Awake.
/// </summary>
public class ProfileManager : SingletonBehaviour<ProfileManager> {
	public static bool ProfileDirty = false;

	/// <summary>
	/// Raised only from SetCurrentProfile when the state moves from no profile to a non-null one.
	/// It fires before star counts, daily lesson and push status are applied.
	/// </summary>
	public static event EventCallback<Profile> OnProfileLoadedFirstTime;
	/// <summary>
	/// Raised after every successful profile load and on demand through NotifyProfileChanges.
	/// </summary>
	public static event EventCallback<Profile> OnProfileUpdated;
	public static event EventCallback<Profile> OnProfileImageUpdated;
	/// <summary>
	/// Raised with a null sender whenever SetCurrentInstrument actually changes the instrument,
	/// including the reset to Undefined on logout.
	/// </summary>
	public static event EventHandler InstrumentSwitched;
	/// <summary>
	/// Receives the response of each failed profile load and of every sign-up result, whether it
	/// succeeded or failed.
	/// </summary>
	public static event EventCallback<Response> OnAuthenticationResponse;
	/// <summary>
	/// Raised by Logout after the profile has been cleared and before the server logout request is
	/// sent.
	/// </summary>
	public static event Action LoggedOutEvent;

    /// <summary>
    /// When non-empty, this is sent as the "group" field of sign-up requests.
    /// </summary>
    public static string DeveloperModeRequestForSignupGroup { get; set; }
    /// <summary>
    /// Set only inside this class, through SetCurrentInstrument.
    /// </summary>
    public static Instrument CurrentInstrument { get; private set; }

    /// <summary>
    /// Returns null either when no instance is registered or when nobody is logged in.
    /// </summary>
    public static string CurrentProfileId {
        get {
            if (Instance != null && Instance._currentProfile != null)
                return Instance._currentProfile.Id;
            return null;
        }
    }

	public Profile Current {
		get { return _currentProfile; }
	}

    public StatisticsManager StatsManager { get; private set; }
    /// <summary>
    /// Set on a first login when WeeklyPlanReturningUser.ShouldBeShown is true. This class never
    /// clears it.
    /// </summary>
    public bool ShouldShowReturningWeeklyPopup;

    /// <summary>
    /// Null means logged out. LoggedIn, the first-login checks and the guards on linking all depend
    /// on this.
    /// </summary>
    Profile _currentProfile;

    [NonSerialized]
    FacebookHelper facebookHandler;
    // Use this for initialization
    void Awake() {
        // Registration comes first so that Instance is valid for anything that runs later.
        RegisterSingleton();
		facebookHandler = FacebookHelper.Instance();
		facebookHandler.ActivateApp();
    }

    void OnDestroy() {
        UnregisterSingleton();
    }

    public bool LoggedIn() {
    	return _currentProfile != null;
    }



    #region Profile setup

    /// <summary>
    /// Asks the server whether the stored session is still authenticated. On success the profile
    /// load carries loginCompleted on, so the caller hears the result only after the profile has
    /// arrived.
    /// </summary>
    public void LogInExistingUser(Action<bool> loginCompleted) {
    	GenericWaitingScreen.StartWaiting(null, "Logging in...", false, false, null);
    	
        var request = new ApiRequest("/authenticated", HTTPMethods.Post);
        loginRequestGroup.Execute<AuthenticationResult>(request, (response) =>
            OnAuthenticationCheckFinished(response, loginCompleted)
        );
    }

    /// <summary>
    /// Cancels only the requests issued through loginRequestGroup, which are the session check and
    /// admin-as-user. A profile load already started by StartLoadProfile uses its own request and
    /// is not cancelled here.
    /// </summary>
    public void CancelLogIn() {
    	GenericWaitingScreen.StopWaiting(gameObject);
    	_currentProfile = null;
    	loginRequestGroup.CancelAll();
    }

    /// <summary>
    /// A valid session goes on to a profile load, which reports through loginCompleted. A failed
    /// check or an unauthenticated session reports false straight away.
    /// </summary>
    void OnAuthenticationCheckFinished(Response<AuthenticationResult> result, Action<bool> loginCompleted) {
        // Both checks are needed: the request has to succeed, and the server has to report
        // Authenticated as true.
        if (result.IsSuccess && result.Data.Authenticated) {
            var nextAction = loginCompleted;
            StartLoadProfile(onCompletion: nextAction);
        } else {
            GenericWaitingScreen.StopWaiting();
            if (loginCompleted != null)
                loginCompleted(false);
        }
    }

    /// <summary>
    /// No separate login call is made. The credentials travel as Basic authentication on the
    /// profile request itself.
    /// </summary>
    public void LogIn(string email, string password, Action<bool> loginCompleted) {
    	StartLoadProfile(email, password, loginCompleted);
    }

    /// <summary>
    /// The server switches the session to the target user, and reloading the profile afterwards
    /// then brings in that user's data.
    /// </summary>
    public void AdminLoginAsUser(string usernameOrEmail) {
        if (!Current.IsAdmin) {
            Debug.LogWarning("User is not admin, can't login as User");
            return;
        }

        ApiRequest request = new ApiRequest("/login/admin/as_user", HTTPMethods.Post);
        request.AddField("usernameOrEmail", usernameOrEmail);
        loginRequestGroup.Execute(request, OnLoginAsUserFinished);
    }

    /// <summary>
    /// The dev menu is closed whether the switch worked or not.
    /// </summary>
    void OnLoginAsUserFinished(Response response) {
        if (MenuPage<DevMenu>.Instance != null)
            MenuPage<DevMenu>.Instance.CloseMenu();

        if (response.IsSuccess) {
            // No completion callback is passed, so the result is seen only through
            // OnProfileUpdated or OnAuthenticationResponse.
            StartLoadProfile();
        } else {
            GenericWaitingScreen.StopWaiting();
            string msg = "Login as user failed: "+response;
            Debug.LogWarning(msg);
            GenericErrorPopup.Show(msg);
        }
    }
	
	/// <summary>
	/// The username goes into PostSignUp's username slot and the email goes in separately. A
	/// successful sign-up then logs the user in from SignUpFinished.
	/// </summary>
	public void SignUp(String email, String username, string password, Action<bool> loginCompleted) {		
        string emailOrUsername = username;
        
        PostSignUp(email, password, null, emailOrUsername, loginCompleted);
    }
	
	/// <summary>
	/// Local state is cleared at once, before the server replies. Instrument, metrics and screen
	/// tracking are reset even when nobody was logged in.
	/// </summary>
	public void Logout(bool shouldReload = true) {
		if (_currentProfile != null) {
			GenericWaitingScreen.StartWaiting(gameObject);
			NotificationManager.HandleLogout();
			StarManager.Reset();
			_currentProfile = null;

			if (LoggedOutEvent != null)
				LoggedOutEvent();

			var request = new ApiRequest("/logout", HTTPMethods.Post);
			request.Execute((response) => OnLogoutFinished(response, shouldReload));
		}

        SetCurrentInstrument(Instrument.Undefined, false);
        MetricsManager.Reset();
        AppseeUnity.Instance.StopScreen(false, true);
	}

    private void OnLogoutFinished(Response response, bool shouldReload) {
        GenericWaitingScreen.StopWaiting();
        // The session is cleared only after the server has answered, so the logout request still
        // carries it.
        ApiRequest.ClearSession();
        if (shouldReload) {
            // Reloading the active scene by build index rebuilds everything without a profile.
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        }
    }

    /// <summary>
    /// Installs a profile, or null, as current. Resetting both save flags drops any save queued for
    /// the previous profile, so an in-flight save's completion then finds nothing queued.
    /// </summary>
    void SetCurrentProfile(Profile profile) {
        GenericWaitingScreen.StopWaiting();

        // True only for a move from null to non-null. Replacing one profile with another skips the
        // first-login work below.
        bool wasntLoggedInBefore = false;
        if (_currentProfile == null && profile != null)
            wasntLoggedInBefore = true;

        // The instrument below is set with shouldReload false, so installing a profile never
        // reloads a scene or the profile. It only updates CurrentInstrument and may raise
        // InstrumentSwitched.
        _currentProfile = profile;
        SongLevelCache.Initialise(profile);
        GameSetup.SetCurrentProfile(profile);
        profileSavingOngoing = false;
        profileSavingQueued = false;

        // Initial instrument
        SetCurrentInstrument((Instrument)((profile == null) ? Instrument.Undefined : profile.LastUsedInstrument), false);

        // profile loaded for the first time, let everyone else know
        if (wasntLoggedInBefore) {
			// notify subscribers
			if (OnProfileLoadedFirstTime != null)
				OnProfileLoadedFirstTime(profile);

			// Star count fetch, daily lesson status and push provider status are set up only on a
			// first login.
			StarManager.Get<StarCount>(StarType.Stars, null, false);
			DailyLessonManager.SetStatus(profile.DailyLessonStatus);
			NotificationManager.SetPushProviderStatus(profile.PushProviderStatus);
		}

        if (profile != null)
            MetricsManager.UpdateProfile(profile);
    }
    /// <summary>
    /// Shared by profile loads and sign-ups. The same RDID value fills both ad_id and identifier,
    /// and game_version falls back to "n/a".
    /// </summary>
    public static void AddDeviceInformation(ApiRequest request) {
        AppVersion appVersion = AutoLocalisation.GetCurrentAppVersion();
        request.AddField("OS", SystemInfo.operatingSystem);
        request.AddField("device_model", SystemInfo.deviceModel);
        request.AddField("platform", PlatformDefines.Platform.ToString());
        request.AddField("game_version", appVersion != null ? appVersion.ToString() : "n/a");
        request.AddField("ad_id", AndroidPaymentUI.GetAndroidRDID());
        request.AddField("identifier", AndroidPaymentUI.GetAndroidRDID());
    }
	#endregion


	#region EMail login/signup

	/// <summary>
	/// Every login path ends here. Credentials are attached only when both email and password are
	/// non-empty; otherwise the request relies on the existing session.
	/// </summary>
	void StartLoadProfile(string email = null, string password = null, Action<bool> onCompletion = null) {
        ApiRequest request = new ApiRequest("/profile", HTTPMethods.Post);

        // track_login is true only when nobody is logged in yet, so reloading for a logged-in user
        // is not counted as a login.
        if(!LoggedIn())
        {
            request.AddField("track_login", true);
        }
        else
        {
            request.AddField("track_login", false);
        }

		if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password)) {
            request.Credentials = new Credentials(AuthenticationTypes.Basic, email, password);
        }

        TimeZone thisTimeZone = TimeZone.CurrentTimeZone;
        // The offset is a TimeSpan string. For example, UTC+2 gives "02:00:00" and UTC-5 gives
        // "-05:00:00".
        request.AddField("utc_offset", thisTimeZone != null ? thisTimeZone.GetUtcOffset(DateTime.Now).ToString() : "n/a");
        AddDeviceInformation(request);

        request.Execute((response) => LoadProfileFinished(response, onCompletion));
	}

    void LoadProfileFinished(Response response, Action<bool> onCompletion) {
        if (response.IsSuccess) {
            // Must be read before SetCurrentProfile, which makes LoggedIn true.
            bool wasntLoggedInBefore = !LoggedIn();
            var dict = response.GetDataAsDictionary();
            var profile = ParseProfile(dict);

            if (wasntLoggedInBefore) {
                MetricsManager.TrackEvent("Existing User Login", "Login");
            }

            SetCurrentProfile(profile);
            MetricsManager.Group = profile.Group;

            // Metrics
            MetricsManager.TrackProfileProperties(dict, profile);

            // track as registered user incl. super properties that don't change
            if (wasntLoggedInBefore) {
                Nanigans.SetUserID(profile.Id);
                MetricsManager.TrackEvent("Logged In", "Login");
                if (WeeklyPlanReturningUser.ShouldBeShown()) {
                    ShouldShowReturningWeeklyPopup = true;
                }
            }

            if (OnProfileUpdated != null)
                OnProfileUpdated(profile);
        } else {
            // On failure the session is cleared and _currentProfile is left untouched.
            Debug.LogWarning("Profile load failed: " + response);
            GenericWaitingScreen.StopWaiting();
            ApiRequest.ClearSession();
            if (OnAuthenticationResponse != null)
                OnAuthenticationResponse(response);
        }
        // Runs in both branches, after the events have fired, with the request's success flag.
        if (onCompletion != null)
            onCompletion(response.IsSuccess);
    }

    /// <summary>
    /// Builds the Profile, replaces StatsManager from the "stats" sub-dictionary, then loads
    /// cross-session metrics. Any exception is logged and swallowed, and null is returned if the
    /// Profile constructor is what threw.
    /// </summary>
    Profile ParseProfile(IDictionary inDict) {
        Profile parsedProfile = null;
        try {
            var dict = JSONHelper.Get<Dictionary<string, object>>(inDict, false, null);
            parsedProfile = new Profile(dict);
            StatsManager = new StatisticsManager(JSONHelper.Get<Dictionary<string, object>>(dict, "stats", true, null));
            CrossSessionMetricsManager.Load(dict);
        } catch (Exception exception) {
            Debug.LogError(exception.ToString());
        }
        return parsedProfile;
    }

    /// <summary>
    /// Only non-empty credentials, token and group are added. The install id, vendor identifier and
    /// device information are always sent.
    /// </summary>
    void PostSignUp(string email = null, string password = null, string fbToken = null, string username = null, Action<bool> loginCompleted = null) {
        ApiRequest request = new ApiRequest("/signup", HTTPMethods.Post);

        if (!String.IsNullOrEmpty(email)) {
            request.AddField("email", email);
        }

        if (!String.IsNullOrEmpty(username)) {
            request.AddField("username", username);
        }

        if (!String.IsNullOrEmpty(password)) {
            request.AddField("password", password);
        }

        if (!String.IsNullOrEmpty(fbToken)) {
            request.AddField("fb_token", fbToken);
        }

        if (!String.IsNullOrEmpty(DeveloperModeRequestForSignupGroup)) {
            request.AddField("group", DeveloperModeRequestForSignupGroup);
        }

        request.AddField("install_id", MetricsManager.InstallId);
        request.AddField("identifier_vendor", AndroidPaymentUI.GetAndroidRDID());
        AddDeviceInformation(request);

        // Email, password and username are captured so that SignUpFinished can choose how to log
        // in afterwards.
        request.Execute<SignUpResult>((response) => SignUpFinished(email, password, username, response, loginCompleted));
    }

    void SignUpFinished(string email, string password, string username, Response<SignUpResult> result, Action<bool> loginCompleted) {
        if (result.IsSuccess) {
            if (!string.IsNullOrEmpty(result.Data.Group)) {
                MetricsManager.Group = result.Data.Group;
            }
            var metricsProperties = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(result.Data.Source)) {
                metricsProperties.Add("source", result.Data.Source);
                // The registration event receives the source, or the literal string "null" when
                // none was returned.
                facebookHandler.CompletedRegistration(result.Data.Source);
            } else {
                facebookHandler.CompletedRegistration("null");
            }
            Kochava.FireEvent("Account Created");
            if ((email != null) && (password != null)) {
                metricsProperties.Add("Account Created Method", "Email");
                LogIn(email, password, loginCompleted);
            } else if ((username != null) && (password != null)) {
                metricsProperties.Add("Account Created Method", "Username");
                LogIn(username, password, loginCompleted);
            } else {
                metricsProperties.Add("Account Created Method", "Facebook");
                FacebookLogInSucceeded(loginCompleted);
            }
            MetricsManager.TrackEvent("Account Created", "Registration", string.Empty, metricsProperties);

            // These identify and tracking calls run once login has been started, without waiting
            // for it to finish.
            MetricsManager.IdentifyUser(result.Data.UserID.ID);
            Nanigans.SetUserID(result.Data.UserID.ID);
            Nanigans.Event_AccountCreated(result.Data.UserID.ID);
        } else {
            GenericWaitingScreen.StopWaiting();
            ApiRequest.ClearSession();

            if (loginCompleted != null)
                loginCompleted(false);
        }

        // Fires for both success and failure, after any login has been started.
        if (OnAuthenticationResponse != null)
            OnAuthenticationResponse(result);
    }
	#endregion

	#region Facebook Login
	/// <summary>
	/// The waiting screen can be cancelled, which calls facebookHandler.CancelLogin. Each of the
	/// three outcomes ends in one of the handlers below.
	/// </summary>
	public void FacebookLogIn(Action<bool> loginCompleted) {
		GenericWaitingScreen.StartWaiting(null, "Connecting to Facebook...", true, true, facebookHandler.CancelLogin);
        facebookHandler.Login(() => FacebookLogInSucceeded(loginCompleted), () => FacebookLogInFailed(loginCompleted), () => FacebookLogInCancelled(loginCompleted));
    }

	/// <summary>
	/// Shows the error and records it, then reuses the cancel path to hide the waiting screen and
	/// report false.
	/// </summary>
	private void FacebookLogInFailed(Action<bool> loginCompleted) {
		GenericErrorPopup.Show("Failed to sign in via Facebook");
        FacebookLoginMetrics.TrackResult("Failed (local)");

        FacebookLogInCancelled(loginCompleted);
    }

	private void FacebookLogInCancelled(Action<bool> loginCompleted) {
		GenericWaitingScreen.StopWaiting();

		if (loginCompleted != null)
			loginCompleted(false);
	}

	/// <summary>
	/// Sends the platform token to the server, and FacebookTokenCheckFinished decides what happens
	/// next.
	/// </summary>
	private void FacebookLogInSucceeded(Action<bool> loginCompleted) {
		var request = new ApiRequest("/facebook/login", HTTPMethods.Post);
		request.AddField("access_token", facebookHandler.GetToken());
		request.Execute((response) => FacebookTokenCheckFinished(response, loginCompleted));
	}

	/// <summary>
	/// A 404 means the server has no account for this Facebook user, so sign-up starts. Any other
	/// error reports false.
	/// </summary>
	void FacebookTokenCheckFinished(Response response, Action<bool> loginCompleted) {		
		if (!response.IsSuccess) {
			// no profile found on our server, so start registration
			if (response.Status == 404) {
				StartFacebookSignUp(loginCompleted);
                // Recorded as a success as soon as sign-up has been started, before it completes.
                FacebookLoginMetrics.TrackResult("Success (sign up)");
            } else {
				// some other error
				GenericWaitingScreen.StopWaiting();
				GenericErrorPopup.Show("Failed to sign in via Facebook");
                FacebookLoginMetrics.TrackResult("Failed (backend)");

                if (loginCompleted != null)
					loginCompleted(false);
			}
			return;
		}
		
		// token is OK and userid has been found, so start profile load
		Debug.Log("Facebook login on server succeeded, now load profile!");

        var nextAction = loginCompleted;
        StartLoadProfile(onCompletion: nextAction);

        FacebookLoginMetrics.TrackResult("Success (login)");
    }

    /// <summary>
    /// Prefers the Facebook email. Failing that, the Facebook name is sent as the username, with no
    /// password, so SignUpFinished takes its Facebook branch. With neither, an error is shown and
    /// loginCompleted is not invoked.
    /// </summary>
    void StartFacebookSignUp(Action<bool> loginCompleted) {
        string email = facebookHandler.GetEmail();
        string name = facebookHandler.GetName();
        string token = facebookHandler.GetToken();
        if (!string.IsNullOrEmpty(email)) {
            string fbToken = token;
            PostSignUp(email, null, fbToken, null, loginCompleted: loginCompleted);
        } else if (!string.IsNullOrEmpty(name)) {
            string str4 = name;
            string fbToken = token;
            PostSignUp(null, null, fbToken, str4, loginCompleted: loginCompleted);
        } else {
            GenericWaitingScreen.StopWaiting();
            GenericErrorPopup.Show("Failed to retrieve your Facebook email. Please check that you have authorized the app to access your email.");
        }
    }
	#endregion


	#region Server syncing
	/// <summary>
	/// Together these coalesce saves. At most one progress request is in flight, and any
	/// SaveProfile calls made meanwhile collapse into one follow-up save.
	/// </summary>
	bool profileSavingOngoing;
	bool profileSavingQueued;

	public void SaveProfile(SaveType type = SaveType.UpdateProgress) {
		var currentSyllabus = GameSetup.CurrentSyllabus;
		if (currentSyllabus == null) {
			Debug.LogWarning("Cannot save profile - no sillabus selected");
			return;
		}

		// A save requested while another is in flight, or while the profile is not ReadyForSaving,
		// only sets the queued flag.
		if (profileSavingOngoing || !_currentProfile.ReadyForSaving) {
			profileSavingQueued = true;
			return;
		}

		profileSavingOngoing = true;

		JsonObject progressPackage = Current.CurrentSyllabusData;

		// for now, saving any level completion will update tasks AND songs
		if (type == SaveType.UpdateProgress) {
			// get tasks
			JsonObject tasks = new JsonObject(false);
			// Only tasks with completion above zero are sent, keyed by task id. Completion uses
			// the invariant culture, so 0.5 stays "0.5" and never becomes "0,5".
			foreach (KeyValuePair<string, ILevelItem> levelItem in currentSyllabus.GetLevels()) {
				foreach (LevelTask task in levelItem.Value.Tasks) {
					if (task.Completion > 0.0f) {
						Dictionary<string, string> taskInfo = new Dictionary<string, string>();
						taskInfo["completion"] = task.Completion.ToString(CultureInfo.InvariantCulture);
						taskInfo["stars"] = task.Stars.ToString();
						tasks.AddUniqueKey(task.Id, taskInfo);
					}
				}
			}

			// get songs
			JsonObject songs = new JsonObject(false);
			// Songs nest as song id, then segment index, then stars. For example, stars [3,0,2]
			// become {"0":{"stars":3},"1":{"stars":0},"2":{"stars":2}}.
			List<string> songIds = SongLevelCache.GetSongIds();
			foreach (string songId in songIds) {
				JsonObject songsForLevel = new JsonObject(false);
				int[] numStarsPerSegment = SongLevelCache.GetStarsPerSegment(songId);
				for (int i = 0; i < numStarsPerSegment.Length; ++i) {
					JsonObject songSegment = new JsonObject(false);
					songSegment.SetValue("stars", numStarsPerSegment[i]);
					songsForLevel.AddUniqueKey(i.ToString(), songSegment);
				}
				songs.AddUniqueKey(songId, songsForLevel);
			}

			// add to package
			progressPackage.AddUniqueKey("tasks", tasks);
			progressPackage.AddUniqueKey("songs", songs);
		} else {
			// JustSave reuses the stored tasks and songs instead of rebuilding them from the
			// syllabus and song cache.
			progressPackage.AddUniqueKey("tasks", _currentProfile.CurrentSyllabusData.GetValue("tasks"));
			progressPackage.AddUniqueKey("songs", _currentProfile.CurrentSyllabusData.GetValue("songs"));
		}

		// add levels in all cases
		progressPackage.AddUniqueKey("levels", _currentProfile.CurrentSyllabusData.GetValue("levels"));

		// save progress
		var request = new ApiRequest("/profile/update/progress", HTTPMethods.Post);
		// Each top-level key of the package becomes its own request field.
		foreach (var pair in progressPackage)
			request.AddField(pair.Key, pair.Value);
		request.Execute(OnSaveProgressCompleted);
	}

	/// <summary>
	/// The ongoing flag is cleared whatever the result, and a failed save is not retried. A queued
	/// follow-up always runs as UpdateProgress, even if the call that was queued asked for
	/// JustSave.
	/// </summary>
	void OnSaveProgressCompleted(Response response) {
		profileSavingOngoing = false;
		if (response.IsSuccess)
			Debug.Log("Profile progress saved successfully!");
		else
			Debug.LogWarning("Profile progress saving failed: " + response);

		if (profileSavingQueued) {
            Debug.Log("Profile saving was queued, save now");
			profileSavingQueued = false;
			SaveProfile(SaveType.UpdateProgress);
		}
	}

	/// <summary>
	/// Sends the current reminder settings; the local profile is not changed.
	/// </summary>
	public void SaveReminder() {
        var request = new ApiRequest("/profile/settings/daily_reminder", HTTPMethods.Post);
		request.AddField("days", Current.Settings.dailyReminderDays);
		request.AddField("enabled", Current.Settings.dailyReminderEnabled);
		request.Execute(OnSaveReminderCompleted);
	}

	void OnSaveReminderCompleted(Response response) {
		if (response.IsSuccess)
			Debug.Log("Reminder settings saved successfully!");
		else
			Debug.LogWarning("Reminder settings saving failed: " + response);
	}

	/// <summary>
	/// Without a callback, the result shows only through OnProfileUpdated or
	/// OnAuthenticationResponse.
	/// </summary>
	public void ReloadProfile() {
		StartLoadProfile();
	}

	public void ReloadProfile(Action<bool> completion) {
		var nextAction = completion;
        StartLoadProfile(onCompletion: nextAction);
	}
	#endregion


	#region Facebook linking/unlinking
	/// <summary>
	/// Requires a logged-in user and reports false at once otherwise. The platform login comes
	/// first, and its token is then sent to /facebook/link.
	/// </summary>
	public void LinkFacebookAccount(Action<bool> completion) {
		if (_currentProfile == null) {
			Debug.LogError("Trying to link a facebook account but you are not logged in.");
			completion(false);
			return;
		}

		facebookHandler.Login(delegate() {FacebookLogInLinkSucceeded(completion);}, 
									delegate() { FacebookLogInFailed(completion); completion(false);}, 
									delegate() {FacebookLogInCancelled(completion);});
	}

	/// <summary>
	/// Requires a logged-in user; the server unlink result is handled by FacebookUnlinkFinished.
	/// </summary>
	public void UnlinkFacebookAccount(Action<bool> completion) {
		if (_currentProfile == null) {
			Debug.LogError("Trying to unlink a facebook account but you are not logged in.");
			completion(false);
			return;
		}

		var request = new ApiRequest("/facebook/unlink", HTTPMethods.Post);
		request.Execute((response) => FacebookUnlinkFinished(response, completion));
	}

	private void FacebookLogInLinkSucceeded(Action<bool> completion) {
		var request = new ApiRequest("/facebook/link", HTTPMethods.Post);
		request.AddField("access_token", facebookHandler.GetToken());
		request.Execute((response) => FacebookLinkFinished(response, completion));
	}

	/// <summary>
	/// On success, completion reports true before the profile reload starts, so the caller sees
	/// true before the refreshed profile arrives.
	/// </summary>
	void FacebookLinkFinished(Response response, Action<bool> completion) {
		if (!response.IsSuccess) {
			Debug.LogError("Failed to link facebook account: " + response);
			GenericWaitingScreen.StopWaiting();
			GenericErrorPopup.Show("Failed to link your Facebook profile. Please try again.");
			completion(false);
		} else {
			completion(true);
			ReloadProfile();
		}
	}

	/// <summary>
	/// Works the same way as linking: true is reported first, then the profile reloads.
	/// </summary>
	void FacebookUnlinkFinished(Response response, Action<bool> completion) {
		if (!response.IsSuccess) {
			Debug.LogError("Failed to unlink facebook account: " + response);
			GenericWaitingScreen.StopWaiting();
			GenericErrorPopup.Show("Failed to unlink your Facebook profile. Please try again.");
			completion(false);
		} else {
			completion(true);
			ReloadProfile();
		}
	}
	#endregion


	#region Utilities
	public bool IsEmailValid(string email) {
		Regex regex = new Regex("^[^ ]*@[^ ]*\\.[^ ]*$");
		Match match = regex.Match(email);

		return match.Success;
	}

	/// <summary>
	/// The local state is set first. A state other than Yes, No or Ignored is stored locally but
	/// not sent to the server.
	/// </summary>
	public void SetIsTeacher(Profile.IsTeacherState state) {
		_currentProfile.IsTeacher = state;

		string value = string.Empty;
		if (state == Profile.IsTeacherState.Yes)
			value = "yes";
		else if (state == Profile.IsTeacherState.No)
			value = "no";
		else if (state == Profile.IsTeacherState.Ignored)
			value = "ignored";
		else
			return;

		var request = new ApiRequest("/profile/claims-teacher", HTTPMethods.Post);
		request.AddField("answer", value);
		request.Execute(ClaimedTeacherFinished);
	}

	public void ClaimedTeacherFinished(Response response) {
		if (!response.IsSuccess)
			Debug.LogError("Failed to call /profile/claims-teacher: " + response);
	}

	/// <summary>
	/// Asking for the current instrument completes at once with no request. Otherwise the server
	/// switch comes first, then the local switch with reload, and completion runs only if both
	/// succeed.
	/// </summary>
	public void SwitchInstrument(Instrument newInstrument, Action completion = null) {
        if (CurrentInstrument == newInstrument) {
            if (completion != null)
                completion();

            return;
        }

        GenericWaitingScreen.StartWaiting(gameObject);

		var request = new ApiRequest("/profile/syllabus/switch", HTTPMethods.Post);
        request.AddField("syllabus", InstrumentEx.ApiString(newInstrument));
		request.Execute((response) => {
            if (!response.IsSuccess) {
                GenericWaitingScreen.StopWaiting(gameObject);
                GenericErrorPopup.Show("Could not change the instrument");
            } else {
                // With shouldReload true, SetCurrentInstrument either reloads the scene or reloads
                // the profile. The success callback is passed only to the profile reload.
                SetCurrentInstrument(newInstrument, true, (success) => {
                    GenericWaitingScreen.StopWaiting(gameObject);
                    if (success) {
                        if (completion != null) {
                            completion();
                        }
                    } else {
                        GenericWaitingScreen.StopWaiting(gameObject);
                        GenericErrorPopup.Show("Could not change the instrument");
                    }
                });
            }
        });
	}

    public bool GetOnboardingCompletedForCurrentInstrument() {
        return Current.IsOnboardingCompleted(CurrentInstrument);
    }

    /// <summary>
    /// Fire-and-forget request with a null callback. The local flag is set at once, without waiting
    /// for the server.
    /// </summary>
    public void SetOnboardingCompletedForCurrentInstrument() {
        if (Current.IsOnboardingCompleted(CurrentInstrument))
            return;

        var request = new ApiRequest("/profile/onboarding", HTTPMethods.Post);
        request.AddField("syllabus", InstrumentEx.ApiString(CurrentInstrument));
        request.Execute(null);
        Current.SetOnboardingCompleted(CurrentInstrument);
    }

    /// <summary>
    /// Custom plans and default plans look up their display names differently.
    /// </summary>
    public string GetPlanName(string planId) {
        if (WeeklyPlanManager.IsCustomPlan(planId))
            return WeeklyPlanManager.GetCustomPlanName(WeeklyPlanManager.GetPlan(planId));

        return WeeklyPlanManager.GetDefaultPlanName(WeeklyPlanManager.GetPlan(planId));
    }

    public void NotifyProfileChanges() {
        if (OnProfileUpdated != null)
            OnProfileUpdated(Current);
    }

    public void NotifyProfileImageUpdate() {
        if (OnProfileImageUpdated != null)
            OnProfileImageUpdated(Current);
    }

    /// <summary>
    /// Does nothing, and raises no event, if the instrument is unchanged. With reload and a defined
    /// instrument, the scene reloads if the loaded syllabus belongs to another defined instrument,
    /// and the profile reloads if no syllabus is loaded. For example, switching Guitar to Piano
    /// with a guitar syllabus loaded reloads the scene.
    /// </summary>
    void SetCurrentInstrument(Instrument instrument, bool shouldReload = true, Action<bool> completion = null) {
        if (CurrentInstrument == instrument)
            return;

        CurrentInstrument = instrument;

        if (shouldReload && instrument != Instrument.Undefined) {
            if (GameSetup.CurrentSyllabus != null) {
                Instrument syllabusInstrument = GameSetup.CurrentSyllabus.GetInstrument();
                if (syllabusInstrument != Instrument.Undefined && syllabusInstrument != CurrentInstrument) {
                    ReloadCurrentScene();
                }
            } else {
                var nextAction = completion;
                StartLoadProfile(onCompletion: nextAction);
            }
        }

        // notify subscribers
        if (InstrumentSwitched != null)
            InstrumentSwitched(null, EventArgs.Empty);
    }

    /// <summary>
    /// Reloads the active scene by build index.
    /// </summary>
    private static void ReloadCurrentScene() {
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
    }
    #endregion

    #region Nested types
    /// <summary>
    /// Response body of /authenticated.
    /// </summary>
    public class AuthenticationResult {
        public bool Authenticated { get; set; }
    }

    /// <summary>
    /// The server's user id comes nested under the JSON key "$oid".
    /// </summary>
    public class ObjectId {
        [JsonProperty("$oid")]
        public string ID { get; set; }
    }

    /// <summary>
    /// Response body of /signup; "uid" holds the nested id object.
    /// </summary>
    public class SignUpResult {
        [JsonProperty("uid")]
        public ObjectId UserID { get; set; }
        public string Group { get; set; }
        public string Source { get; set; }
    }

    /// <summary>
    /// Groups the login requests so that CancelLogIn can cancel them together.
    /// </summary>
    private RequestGroup loginRequestGroup = new RequestGroup();
    public delegate void EventCallback<T>(T value);
    public delegate void CompletionCallback(bool success);
    public delegate void SimpleCallback();
    /// <summary>
    /// UpdateProgress rebuilds tasks and songs from the current data; JustSave resends the stored
    /// ones.
    /// </summary>
    public enum SaveType {
        UpdateProgress,
        JustSave
    }

    #endregion
}

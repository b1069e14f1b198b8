using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MusicRepresentations;
using UnityEngine;
using BestHTTP;
using BestHTTP.Authentication;
using Networking;
using UnityEngine.SceneManagement;
using UniRx;
using Zenject;

public class ProfileManager : SingletonBehaviour<ProfileManager>
{
    // These are used in conjuction with the welcome back popup for whatever game
    // we currently decide to send to the player.
    // ShouldShowReturningWeeklyPopup -> Weekly Plan
    // ShouldShowFailedPaymentPopUp -> Failed Payment Pop-up
    public bool ShouldShowReturningWeeklyPopup = false;
    public bool ShouldShowFailedPaymentPopUp = false;

    /// <summary>
    /// Set while a progress save request is running
    /// </summary>
    [NonSerialized]
    private bool profileSavingOngoing = false;
    private bool profileSavingQueued = false;

    /// <summary>
    /// Current profile object
    /// </summary>
    private Profile userCurrentProfile;

    public static string DeveloperModeRequestForSignupGroup { get; set; }

    /// <summary>
    /// These two are static and they are 
    /// used throughout the app for reference to profile and to instrument
    /// </summary>
    public static Instrument CurrentInstrument { get; private set; }

    public static string CurrentProfileId
    {
        get
        {
            // Returns null when there is no instance or no profile loaded.
            if (ProfileManager.Instance != null && ProfileManager.Instance.userCurrentProfile != null)
            {
                return ProfileManager.Instance.userCurrentProfile.Id;
            }

            return null;
        }
    }

    /// <summary>
    /// Called when a profile is loaded for the first time
    /// </summary>
    public static event ProfileEventHandler<Profile> OnProfileLoadedFirstTime;

    /// <summary>
    /// Called when profile update has ended without any errors
    /// </summary>
    public static event ProfileEventHandler<Profile> OnProfileUpdated;

    /// <summary>
    /// Called when profile image changes
    /// </summary>
    public static event ProfileEventHandler<Profile> OnProfileImageUpdated;

    /// <summary>
    /// Triggered when the current instrument changes
    /// </summary>
    public static event System.Action InstrumentSwitched;

    /// <summary>
    /// Logged out callback is invoked so that all of the relevant objects can clean up
    /// </summary>
    public static event System.Action LoggedOutEvent;

    /// <summary>
    /// The currently loaded profile
    /// </summary>
    public Profile Current
    {
        get { return userCurrentProfile; }
    }

    /// <summary>True when the signed-in player said they are a teacher.</summary>
    public static bool IsTeacher
    {
        get { return Instance != null && Instance.Current != null && Instance.Current.IsTeacher == Profile.ClaimsTeacherResult.Yes; }
    }

    public bool IsDummyProfile
    {
        get { return HasProfile() && Current.IsDummyUser; }
    }

    /// <summary>
    /// Stats parsed from the loaded profile
    /// </summary>
    public ProfileStatsFetcher StatsManager { get; private set; }

    private ZenjectSceneLoader sceneLoader;

    private ProfileRequest profileRequest = new ProfileRequest();

    /// <summary>
    /// Reload current scene
    /// </summary>
    private void ReloadCurrentScene()
    {
        Scene s = SceneManager.GetActiveScene();
        this.sceneLoader.LoadScene(s.name);
    }

    /// <summary>
    /// Subject which will track observable instrument state. 
    /// Creating it from BehaviorSubject so that if there is no instrument chosen 
    /// ( = Instrument.None), this position is used to trigger "Select instrument"
    /// flow
    /// </summary>
    private static readonly BehaviorSubject<Instrument> InstrumentObserver = new BehaviorSubject<Instrument>(Instrument.None);

    /// <summary>
    /// Observable used to trigger state changes for instrument
    /// </summary>
    public static readonly UniRx.IObservable<Instrument> ProfileInstrument = InstrumentObserver.AsObservable();

    void Awake()
    {
        RegisterSingleton();
        KochavaTracker.Instance.Init(null, null);
    }

    [Inject]
    public void Initialize(ZenjectSceneLoader SceneLoader)
    {
        this.sceneLoader = SceneLoader;
    }

    private void OnDestroy()
    {
        UnregisterSingleton();
    }

    public bool HasProfile()
    {
        return userCurrentProfile != null;
    }

    /// <summary>True while a player is signed in (a profile is loaded).</summary>
    public bool LoggedIn()
    {
        return HasProfile();
    }

    public static bool ProfileDirty = false;

    public void LogInExistingUser(Action<bool, int> onFinish)
    {
        OAuthManager.TrySilentLogin((success, status) => OnLoginFinished(success, status, null, onFinish));
    }

    public void CancelLogIn()
    {
        // Stops the waiting screen, the OAuth flow and any pending profile request together, so a
        // cancelled login cannot finish later and set a profile.
        GenericWaitingScreen.StopWaiting(gameObject);
        OAuthManager.CancelLogin();
        profileRequest.Cancel();
    }

    public void LogIn(string email, string pass, System.Action<ApiResponse> onFinish)
    {
        LoadProfile(email, pass, onFinish);
    }

    public void LoginWithProvider(OAuthManager.AccessProvider provider, Action<bool, int> onFinish)
    {
        string providerName = OAuthManager.GetName(provider);

        GenericWaitingScreen.StartWaiting(null, string.Format("Connecting with {0}...", providerName), true, CancelLogIn);

        OAuthManager.Login(provider, (success, status) => OnLoginFinished(success, status, providerName, onFinish));
    }

    /// <summary>
    /// Called when oAuth authentication succeedes, then all of the necessary things are called
    /// </summary>
    /// <param name="onFinish"></param>
    private void OnLoginFinished(bool success, int status, string providerName, Action<bool, int> onFinish)
    {
        if (success)
        {
            // The waiting screen stays up until SetCurrentProfile stops it after a successful
            // load, or OnProfileLoaded stops it on failure.
            LoadProfile(null, null, result => onFinish(result.IsSuccess, result.Status));
        }
        else
        {
            GenericWaitingScreen.StopWaiting(null);
            // Silent login passes a null provider name, so its failures never show a popup. Status
            // 0 is also silent.
            if (!string.IsNullOrEmpty(providerName) && status != 0)
            {
                GenericErrorPopup.Show(string.Format("Failed to sign in via {0}", providerName));
            }

            if (onFinish != null)
            {
                onFinish(false, status);
            }

        }
    }

    public void LinkProvider(OAuthManager.AccessProvider provider, Action<bool, int> onFinish)
    {
        string providerName = OAuthManager.GetName(provider);

        System.Action cancelLink = OAuthManager.GetLink(provider).CancelLogin;
        GenericWaitingScreen.StartWaiting(null, string.Format("Linking to {0}...", providerName), true, cancelLink);

        OAuthManager.Link(provider, (success, status) => OnLinkFinished(success, status, providerName, onFinish));
    }

    public void UnlinkProvider(OAuthManager.AccessProvider provider, Action<bool, int> onFinish)
    {
        string providerName = OAuthManager.GetName(provider);

        GenericWaitingScreen.StartWaiting(null, string.Format("Unlinking {0} profile...", providerName), false, null);

        OAuthManager.UnLink(provider, (success, status) => OnUnlinkFinished(success, status, providerName, onFinish));
    }

    /// <summary>
    /// Lets an admin log in as the user with the given email
    /// </summary>
    /// <param name="email"></param>
    public void AdminLoginAsUser(string email)
    {
        // The admin check uses the profile currently signed in, so a profile must be loaded before
        // calling this.
        if (!Current.IsAdmin)
        {
            Debug.LogWarning("User is not admin, can't login as User");
            return;
        }

        OAuthManager.AdminLoginAsUser(email, OnLoginAsUserFinished);
    }

    public void SignupWithUserPass(string email, string username, string password, Action<ApiResponse> onFinish)
    {
        OAuthManager.Signup(email, username, password, result =>
        {
            if (result.IsSuccess)
            {
                // After a successful signup, the same credentials are used to log in. onFinish
                // then receives the login result instead of the signup result.
                LogIn(email, password, onFinish);
            }
            else if (onFinish != null)
            {
                onFinish(result);
            }
        });
    }

    /// <summary>
    /// Whether to reload current scene on logout
    /// default true for playing songs (so that song switches back to menu)
    /// </summary>
    public void Logout(bool reloadScene = true)
    {
        if (userCurrentProfile != null)
        {
            GenericWaitingScreen.StartWaiting(this.gameObject, "Loading...");
            // Cleared before LoggedOutEvent fires, so handlers already see HasProfile() false and
            // CurrentProfileId null.
            userCurrentProfile = null;

            if (LoggedOutEvent != null)
            {
                LoggedOutEvent();
            }

            OAuthManager.Logout((success) => OnLogoutFinished(reloadScene));
        }
        // Set current instrument here explicitly because earlier it was 
        // not possible to set because this would conflict quite heavily with the main app needing initialization
        //when in Song scene
        SetCurrentInstrument(Instrument.None, false);

        AnalyticsTracker.Stop();
        AppseeUnity.Appsee.EndSession(false, true);
    }

    void OnUnlinkFinished(bool success, int status, string providerName, Action<bool, int> onFinish)
    {
        if (!success)
        {
            GenericWaitingScreen.StopWaiting(null);
            if (!string.IsNullOrEmpty(providerName) && status != 0)
            {
                GenericErrorPopup.Show(string.Format("Failed to unlink your {0} profile. Please try again.", providerName));
            }

            onFinish(false, status);
        }
        else
        {
            // Unlike linking, the caller is told about success before the profile reload starts,
            // and the reload's result is not reported.
            onFinish(true, status);
            ReloadProfile();
        }
    }

    void OnLinkFinished(bool success, int status, string providerName, Action<bool, int> onFinish)
    {
        if (!success)
        {
            GenericWaitingScreen.StopWaiting(null);
            if (!string.IsNullOrEmpty(providerName) && status != 0)
            {
                // 409 and 403 both get the "already in use" wording. A status of 0, or a missing
                // provider name, shows no popup at all.
                string errorMsg = status == 409 || status == 403 ? "Profile already in use" : "Please try again";
                GenericErrorPopup.Show(string.Format("Failed to link your {0} profile. {1}", providerName, errorMsg));
            }

            onFinish(false, status);
        }
        else
        {
            // On success the profile is reloaded first, and onFinish receives the reload's result.
            ReloadProfile(onFinish);
        }
    }

    private void OnLoginAsUserFinished(ApiResponse response)
    {
        //Close dev menu when finished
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
            GenericWaitingScreen.StopWaiting(null);
            string message = "Login as user failed: " + response;
            Debug.LogWarning(message);
            GenericErrorPopup.Show(message);
        }
    }

    private void OnLogoutFinished(bool reloadScene)
    {
        GenericWaitingScreen.StopWaiting(null);

        // Buffered requests are resent only once logout has completed.
        ApiRequest.ResendBufferedRequests();

        if (reloadScene)
        {
            ReloadCurrentScene();
        }
    }

    /// <summary>
    /// Loads the profile from the server
    /// </summary>
    private void LoadProfile(string email = null, string pass = null, Action<ApiResponse> onFinish = null)
    {
        ApiRequest request = new ApiRequest("/profile", HTTPMethods.Post, null, true);

        // Disables auto login in new device, if the user had auto login disabled in last device.
        if (!HasProfile())
        {
            // true only for the first load, when no profile is held yet. Reloads after linking,
            // switching or updates send false.
            request.AddParameter("track_login", true);
        }
        else
        {
            request.AddParameter("track_login", false);
        }

        // Basic credentials are attached only when both email and password are non-empty.
        // Otherwise the request relies on OAuthManager.SignRequest.
        if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(pass))
        {
            request.Credentials = new Credentials(AuthenticationTypes.Basic, email, pass);
        }
        TimeZone localZone = TimeZone.CurrentTimeZone;
        // TimeSpan text such as "-05:00:00" or "01:00:00", or "n/a" when no local zone is
        // available.
        request.AddParameter("utc_offset", localZone != null ? localZone.GetUtcOffset(DateTime.Now).ToString() : "n/a");

        OAuthManager.SignRequest(request);

        profileRequest.Execute(request, (response) => OnProfileLoaded(response, onFinish));
    }

    /// <summary>
    /// How the current profile is saved
    /// </summary>
    public enum ProfileSaveMode
    {
        UpdateProgress, // send numerical values
        JustSave, // send whole profile
    }

    public void SaveProfileAndStandAloneTasks(List<Task> completedStandAloneTasks)
    {
        SaveProfileHelper(ProfileSaveMode.UpdateProgress, completedStandAloneTasks);
    }

    public void SaveProfile(ProfileSaveMode saveMode = ProfileSaveMode.UpdateProgress)
    {
        SaveProfileHelper(saveMode);
    }

    private void ProcessTaskProgress(DictionaryData out_Progress, Task task)
    {
        // Tasks with zero completion are left out of the payload entirely.
        if (task.Completion > 0.0f)
        {
            var taskProgress = new Dictionary<string, string>();

            // Server wants invariant culture.
            taskProgress["completion"] = task.Completion.ToString(CultureInfo.InvariantCulture);
            // Completion is formatted invariantly, so 0.5 is sent as "0.5" even under a
            // comma-decimal locale.
            taskProgress["stars"] = task.Stars.ToString();

            out_Progress.SetProgress(task.Id, taskProgress);
        }
    }

    /// <summary>
    /// Saves all player progress for current syllabus on syllabus changes in local progress data
    /// </summary>
    /// <param name="saveMode"></param>
    /// <param name="completedStandAloneTasks"></param>
    private void SaveProfileHelper(ProfileSaveMode saveMode = ProfileSaveMode.UpdateProgress,
                                   List<Task> completedStandAloneTasks = null)
    {
        Syllabus syllabus = Syllabi.CurrentSyllabus;
        if (syllabus == null)
        {
            Debug.LogWarning("Cannot save profile - no syllabus selected");
            return;
        }

        // Saves never overlap: a call made while one is running, or before the profile is ready
        // for saving, only sets the queued flag. Several such calls collapse into one rerun, which
        // OnSaveProgressCompleted starts through SaveProfile(), so it uses UpdateProgress mode and
        // sends no stand-alone tasks.
        if (profileSavingOngoing || !userCurrentProfile.ReadyForSaving)
        {
            profileSavingQueued = true;
            return;
        }

        profileSavingOngoing = true;

        DictionaryData data = Current.CurrentSyllabusData;

        if (saveMode == ProfileSaveMode.UpdateProgress)
        {
            DictionaryData progress = new DictionaryData(false);

            // Tasks
            foreach (var pair in syllabus.Missions)
            {
                foreach (var task in pair.Value.Tasks)
                {
                    ProcessTaskProgress(progress, task);
                }
            }

            //Process stand alone tasks
            if (completedStandAloneTasks != null)
            {
                foreach (var standAloneTask in completedStandAloneTasks)
                {
                    ProcessTaskProgress(progress, standAloneTask);
                }
            }

            //Songs
            DictionaryData songs = new DictionaryData(false);
            List<string> playableNames = SongProgress.GetChangedPlayables();
            foreach (string playableName in playableNames)
            {
                DictionaryData sync = new DictionaryData(false);
                int[] stars = SongProgress.GetStars(playableName);
                for (int i = 0; i < stars.Length; i++)
                {
                    DictionaryData value = new DictionaryData(false);
                    value.Set("stars", stars[i]);
                    // Each song's stars are keyed by index as text, e.g. stars [3, 1] becomes
                    // {"0": {"stars": 3}, "1": {"stars": 1}}. Only playables reported as changed
                    // are included.
                    sync.SetProgress("" + i, value);
                }
                songs.SetProgress(playableName, sync);
            }

            data.SetProgress("tasks", progress);
            data.SetProgress("songs", songs);
        }
        else
        {
            // JustSave sends the stored tasks and songs as they are, instead of rebuilding them
            // from syllabus state.
            data.SetProgress("tasks", userCurrentProfile.CurrentSyllabusData.GetPrimitive("tasks"));
            data.SetProgress("songs", userCurrentProfile.CurrentSyllabusData.GetPrimitive("songs"));
        }

        // Level boosts
        data.SetProgress("levels", userCurrentProfile.CurrentSyllabusData.GetPrimitive("levels"));

        ApiRequest request = new ApiRequest("/profile/update/progress", HTTPMethods.Post, null, true);
        // Every top-level entry of the syllabus data becomes its own request field.
        foreach (KeyValuePair<string, object> pair in data)
        {
            request.AddParameter(pair.Key, pair.Value);
        }
        request.Execute(OnSaveProgressCompleted);
    }

    /// <summary>
    /// Update dummy profile credentials in the server
    /// </summary>
    /// <param name="email"></param>
    /// <param name="username"></param>
    /// <param name="password"></param>
    /// <param name="onFinish"></param>
    public void UpdateDummyProfile(string email, string username, string password, Action<ApiResponse> onFinish)
    {
        ApiRequest request = new ApiRequest("/profile/updatedummy", HTTPMethods.Post, null, true);
        request.AddParameter("password", password);
        request.AddParameter("username", username);
        request.AddParameter("email", email);
        request.Execute((info) => OnUpdateDummyFinish(info, onFinish));
    }

    private void OnUpdateDummyFinish(ApiResponse response, Action<ApiResponse> onFinish)
    {
        if (!response.IsSuccess)
        {
            if (onFinish != null)
            {
                onFinish(response);
            }
            return;
        }

        // The update response, not the reload result, is what reaches onFinish.
        ReloadProfile((success, status) => onFinish(response));
    }

    // This is called on login
    private void SetCurrentProfile(Profile value)
    {
        GenericWaitingScreen.StopWaiting(null);

        bool initiallyLoaded = false;
        // Set profile on start
        if (userCurrentProfile == null && value != null)
        {
            initiallyLoaded = true;
        }

        userCurrentProfile = value;
        SongProgress.SetProfile(value);
        Syllabi.LoadForProfile(value);

        // Dropped on every profile change, so a save queued for the previous profile does not run
        // against the new one.
        profileSavingOngoing = false;
        profileSavingQueued = false;

        // reloadIfChanged is false here, so loading a profile sets its last-used instrument
        // without reloading the scene or fetching the profile again.
        SetCurrentInstrument(value == null ? Instrument.None : value.LastUsedInstrument, false);

        if (initiallyLoaded)
        {
            OnProfileLoadedFirstTime(value);
            DailyLesson.SetState(value.DailyLessonStatus);
        }

        if (value != null)
        {
            AnalyticsTracker.SetUser(value);
        }
    }

    // This is called when attempting to login using the credentials given by user

    void OnProfileLoaded(ApiResponse response, Action<ApiResponse> onFinish)
    {
        if (response.IsSuccess)
        {
            // Read before SetCurrentProfile, which assigns the profile and makes HasProfile true.
            // Read any later, both first-time branches below would be skipped.
            bool initiallyLoaded = !this.HasProfile();
            Dictionary<string, object> profileDict = response.DataAsDictionary();
            Profile value = ParseProfile(profileDict);

            if (value == null)
            {
                Debug.LogWarning("Profile parse failed: " + response);
                GenericWaitingScreen.StopWaiting(null);
                OAuthManager.Logout();
                if (onFinish != null)
                {
                    onFinish(response);
                }
                return;
            }

            if (initiallyLoaded)
            {
                //Add tracking data for first time user
                AnalyticsTracker.CreateRegisterEvent("Existing User Login", null, false, true);
            }

            //Set current profile and clean stuff
            SetCurrentProfile(value);

            AnalyticsTracker.Group = value.Group;
            AnalyticsTracker.TrackSignup(profileDict, value);

            if (initiallyLoaded)
            {
                //Add tracking data for first time user
                AnalyticsTracker.CreateRegisterEvent("Logged In", null, false, true);

                ShouldShowReturningWeeklyPopup = WeeklyPlanReturningUser.ShouldBeShown();
                ShouldShowFailedPaymentPopUp = FailedPaymentsNotificationPage.ShouldBeShown();
            }

            if (ProfileManager.OnProfileUpdated != null)
            {
                ProfileManager.OnProfileUpdated(value);
            }
        }
        else
        {
            Debug.LogWarning("Profile load failed: " + response);
            GenericWaitingScreen.StopWaiting(null);
            // Only the OAuth session is ended here. ProfileManager.Logout is not called, so
            // LoggedOutEvent does not fire and no scene reload happens.
            OAuthManager.Logout();
        }

        // Called on both success and failure with the raw load response.
        if (onFinish != null)
        {
            onFinish(response);
        }
    }

    /// <summary>
    /// Converts profile output to Profile object -> Main profile parsing
    /// </summary>
    /// <param name="profileData"></param>
    /// <returns></returns>
    private Profile ParseProfile(IDictionary profileData)
    {
        Profile profile = null;
        try
        {
            Dictionary<string, object> json = ConversionHelper.Get<Dictionary<string, object>>(profileData, false, null);
            profile = new Profile(json);

            StatsManager = new ProfileStatsFetcher(
                ConversionHelper.Get<Dictionary<string, object>>(json, "stats", true, null));
            ServerConfig.Load(json);
            FeatureToggles.LoadFromProfile(json);
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }

        return profile;
    }

    /// <summary>
    /// Called when profile save to /profile/update/progress fails or succeeds
    /// </summary>
    /// <param name="response"></param>
    private void OnSaveProgressCompleted(ApiResponse response)
    {
        // Cleared on failure as well as success, so a failed request never blocks later saves. The
        // queued rerun happens either way.
        profileSavingOngoing = false;

        if (response.IsSuccess)
        {
            Debug.Log("Profile progress saved successfully!");
        }
        else
        {
            Debug.LogWarning("Profile progress saving failed: " + response);
        }

        if (profileSavingQueued)
        {
            Debug.Log("Profile saving was queued, save now");
            profileSavingQueued = false;
            SaveProfile();
        }
    }

    /// <summary>
    /// Saves reminder settings
    /// </summary>
    public void SaveReminder()
    {
        ApiRequest request = new ApiRequest("/profile/settings/daily_reminder", HTTPMethods.Post, null, true);
        request.AddParameter("days", Current.Settings.dailyReminderDays);
        request.AddParameter("enabled", Current.Settings.dailyReminderEnabled);
        request.Execute(OnSaveReminderCompleted);
    }

    private void OnSaveReminderCompleted(ApiResponse response)
    {
        if (response.IsSuccess)
        {
            Debug.Log("Reminder settings saved successfully!");
        }
        else
        {
            Debug.LogWarning("Reminder settings saving failed: " + response);
        }
    }

    public void ReloadProfile()
    {
        LoadProfile();
    }

    public void ReloadProfile(Action<bool, int> onFinish)
    {
        LoadProfile(null, null, (response) => onFinish(response.IsSuccess, response.Status));
    }

    public bool IsEmailValid(string email)
    {
        Regex reg = new Regex(@"^[^ ]*@[^ ]*\.[^ ]*$");
        var regMatch = reg.Match(email);
        return regMatch.Success;
    }

    public void SetIsTeacher(Profile.ClaimsTeacherResult value)
    {
        // The local value is set before the switch. A value outside the three handled cases is
        // kept locally but never sent.
        userCurrentProfile.IsTeacher = value;
        string valueStr;
        switch (value)
        {
            case Profile.ClaimsTeacherResult.Yes:
                valueStr = "yes";
                break;
            case Profile.ClaimsTeacherResult.No:
                valueStr = "no";
                break;
            case Profile.ClaimsTeacherResult.Ignored:
                valueStr = "ignored";
                break;
            default:
                return;
        }

        ApiRequest request = new ApiRequest("/profile/claims-teacher", HTTPMethods.Post, null, true);
        request.AddParameter("answer", valueStr);
        request.Execute(ClaimedTeacherFinished);
    }

    public void ClaimedTeacherFinished(ApiResponse response)
    {
        if (!response.IsSuccess)
            Debug.LogError("Failed to call /profile/claims-teacher: " + response);
    }

    public void SwitchInstrument(Instrument instrument, System.Action onSuccess = null)
    {
        // When the instrument is already current, onSuccess runs at once and no server request is
        // made.
        if (CurrentInstrument == instrument)
        {
            if (onSuccess != null)
            {
                onSuccess();
            }

            return;
        }

        GenericWaitingScreen.StartWaiting(this.gameObject, "Loading...");

        ApiRequest request = new ApiRequest("/profile/syllabus/switch", HTTPMethods.Post, null, true);
        request.AddParameter("syllabus", InstrumentEx.ApiString(instrument));
        request.Execute(
            response =>
            {
                if (!response.IsSuccess)
                {
                    GenericWaitingScreen.StopWaiting(this.gameObject);
                    GenericErrorPopup.Show("Could not change the instrument");
                }
                else
                {
                    // The local switch happens only after the server has accepted it. A server
                    // failure leaves CurrentInstrument unchanged.
                    this.SetCurrentInstrument(instrument, true, success =>
                    {
                        GenericWaitingScreen.StopWaiting(this.gameObject);
                        if (success)
                        {
                            if (onSuccess != null)
                            {
                                onSuccess();
                            }
                        }
                        else
                        {
                            GenericWaitingScreen.StopWaiting(this.gameObject);
                            GenericErrorPopup.Show("Could not change the instrument");
                        }
                    });
                }
            });
    }

    public bool GetOnboardingCompletedForCurrentInstrument()
    {
        return Current.IsOnboardingCompleted(CurrentInstrument);
    }

    public void SetOnboardingCompletedForCurrentInstrument()
    {
        if (Current.IsOnboardingCompleted(CurrentInstrument))
        {
            return;
        }

        ApiRequest request = new ApiRequest("/profile/onboarding", HTTPMethods.Post, null, true);
        request.AddParameter("syllabus", InstrumentEx.ApiString(CurrentInstrument));
        // Fire-and-forget. The local onboarding flag and the welcome task are updated whatever the
        // server answers.
        request.Execute(null);

        Current.AddOnboarding(CurrentInstrument);

        if (SyllabusManager.Instance != null && SyllabusManager.Instance.Syllabus != null)
        {
            Task welcomeTask = SyllabusManager.Instance.Syllabus.StartUpMission.Tasks.FirstOrDefault(t => t is OnboardingTask);
            // Marks the welcome task of the start-up mission fully complete, if such a task
            // exists.
            welcomeTask?.SetCompletion(1.0f);
        }
    }

    public string GetPlanName(string metadataProductId)
    {
        if (PlanNames.StreaksEnabled(metadataProductId))
        {
            // The same target streak feeds both plan names. Only whether streaks are enabled
            // decides which name is used.
            return PlanNames.GetLearnAPhraseDayPlanName(PlanNames.GetTargetStreak(metadataProductId));
        }
        else
        {
            return PlanNames.GetLearnAPhrasePlanName(PlanNames.GetTargetStreak(metadataProductId));
        }
    }

    public void NotifyProfileChanges()
    {
        if (OnProfileUpdated != null)
        {
            OnProfileUpdated(Current);
        }
    }

    public void NotifyProfileImageUpdate()
    {
        // Every cached size of the current user's image is dropped before the event fires, so
        // listeners fetch the new image.
        foreach (ProfileImageLoader.ImageSize type in Enum.GetValues(typeof(ProfileImageLoader.ImageSize)).Cast<ProfileImageLoader.ImageSize>())
        {
            // removing old cache on change of user profile
            ProfileImageLoader.RemoveFromCache(ProfileImageLoader.GetProfileImageUrl(Current.Id, type));
        }

        if (ProfileManager.OnProfileImageUpdated != null)
        {
            ProfileManager.OnProfileImageUpdated(Current);
        }
    }

    /// <summary>
    /// Set current instrument used by the user, if user has currently selected an instrument type then
    /// the user may have multiple instruments
    /// </summary>
    /// <param name="instrument"></param>
    private void SetCurrentInstrument(Instrument instrument, bool reloadIfChanged = true, Action<bool> onFinish = null)
    {
        // Picking the same instrument changes nothing and raises no InstrumentSwitched. The scene
        // can still reload if SyllabusManager reports that its instrument needs refreshing.
        if (ProfileManager.CurrentInstrument == instrument)
        {
            // Support #3643 pre-karma note selection is left stuck when instrument switch is requested in the interrupted state.
            if (SyllabusManager.Instance != null && SyllabusManager.Instance.CurrentInstrumentNeedsRefreshing())
            {
                this.ReloadCurrentScene();
            }
            return;
        }

        // CurrentInstrument is assigned before OnNext so that subscribers reading the static
        // property see the new value.
        ProfileManager.CurrentInstrument = instrument;
        InstrumentObserver.OnNext(instrument);

        // A reload happens only when asked for and the instrument is not None. With a syllabus
        // loaded, the scene reloads only if that syllabus has a real, different instrument. With
        // no syllabus, the profile is loaded again. onFinish is called on both of these paths;
        // every other path returns without calling it.
        if (reloadIfChanged && instrument != Instrument.None)
        {
            if (Syllabi.CurrentSyllabus != null)
            {
                Instrument current = Syllabi.CurrentSyllabus.Instrument;

                if (current != Instrument.None && current != CurrentInstrument)
                {
                    this.ReloadCurrentScene();
                }

                if (onFinish != null)
                {
                    onFinish(true);
                }
            }
            else
            {
                this.LoadProfile(null, null, onFinish: (responseStatus) =>
                {
                    if (onFinish != null)
                    {
                        onFinish(responseStatus.IsSuccess);
                    }
                });
            }
        }

        if (ProfileManager.InstrumentSwitched != null)
        {
            ProfileManager.InstrumentSwitched();
        }
    }

    public delegate void ProfileCallback();

    public delegate void ProfileEventHandler<T>(T profile);

    public delegate void SuccessCallback(bool success);
}

using System;
using UniRx;
using Zenject;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Manages the lesson timer and also advertisements.
/// </summary>
public class LessonAdSystem : LegacySingleton<LessonAdSystem>, IPlaytimeManager, PlaytimeConsumer, ITickable, IDisposable
{
    /// <summary>
    /// Amount of time to wait before the next lesson is available in dev mode.
    /// </summary>
    public static readonly TimeSpan TimeUntilNextLessonDevMode = TimeSpan.FromSeconds(120);

    /// <summary>
    /// These keys live in the profile's CurrentSyllabusData, so progress is kept per syllabus.
    /// Renaming one drops the saved values.
    /// </summary>
    private const string NextLessonAvailableUTCKey = "NextLessonAvailableUTC";
    private const string CurrentLessonIndexKey     = "AdsCurrentLessonIndex";
    private const string CurrentAdIndexKey         = "AdsCurrentAdIndex";

    /// <summary>
    /// Raised with the new value whenever NoFeedbackToUser changes.
    /// </summary>
    public static event Action<bool> OnNoUserFeedbackChanged;

    public IAdLessonsManager adsManager;
    private IUserProfileManager profileManager;
    private ZFWDfPB purchasedLessonsApi;

    /// <summary>
    /// Subject which indicates whether level-complete feedback should be withheld from the user (true) or not (false).
    /// </summary>
    /// <remarks>
    /// Source of the ShowFeedbackToUser property, which is defined in the constructor,
    /// so that we can use Rx operators to construct it.
    /// </remarks>
    private readonly BehaviorSubject <bool> noFeedbackToUser = new BehaviorSubject <bool>(false);

    /// <summary>
    /// Injects dependencies and subscribes to profile and development mode changes.
    /// </summary>
    [Inject]
    public void Constructor(IAdLessonsManager adsManager, IUserProfileManager profileManager, ZFWDfPB purchasedLessonsApi)
    {
        this.adsManager = adsManager;
        this.profileManager = profileManager;
        this.purchasedLessonsApi = purchasedLessonsApi;

        // React to profile updates. Expect the profile to be ready when we are constructed.
        ProfileManager.OnProfileUpdated += OnProfileUpdated;
        PrivarenSettings.OnDevelopmentModeChanged += OnDevelopmentModeChanged;

        // True whenever the instrument is NoInstrument, whatever noFeedbackToUser holds. Value
        // stays false until both sources have emitted. DistinctUntilChanged makes
        // OnShowFeedbackChanged run once per real change. Tick and SetShowFeedbackToUser read this
        // property, so it must exist before they run.
        this.ShowFeedbackToUser = this.noFeedbackToUser
            .CombineLatest(ProfileManager.ProfileInstrument, (noFeedback, instrument) => instrument == Instrument.NoInstrument || !noFeedback)
            .DistinctUntilChanged()
            .Do(this.OnShowFeedbackChanged)
            .ToReadOnlyReactiveProperty();
    }

    /// <summary>
    /// Recompute next lesson time.
    /// </summary>
    /// <param name="profile">Profile.</param>
    private void OnProfileUpdated(Profile profile)
    {
        // Updates are ignored until there is a current profile and an instrument.
        if (this.profileManager == null || this.profileManager.Current == null)
        {
            return;
        }

        if (this.profileManager.CurrentInstrument == Instrument.NoInstrument)
        {
            return;
        }

        this.UpdateState(profile);
    }

    /// <summary>
    /// Updates state based on the profile.
    /// </summary>
    /// <param name="profile">Profile.</param>
    private void UpdateState(Profile profile)
    {
        this.NextLessonAvailableUTC = LessonAdSystem.GetNextLessonAvailableUTC(profile);
        this.UpdateTimeToNextLesson();

        // Development mode only shortens the wait, to at most 120 seconds. A saved wait of 3600 s
        // becomes 120 s; a wait of 60 s stays 60 s.
        if (PrivarenSettings.DevelopmentMode && this.SecondsUntilNextLessonAvailable > LessonAdSystem.TimeUntilNextLessonDevMode.TotalSeconds)
        {
            this.NextLessonAvailableUTC = TimeUtils.Now().Add(LessonAdSystem.TimeUntilNextLessonDevMode);
            this.UpdateTimeToNextLesson();
        }

        long currentLessonIndex = profile.CurrentSyllabusData.GetLong(LessonAdSystem.CurrentLessonIndexKey, 0L);
        long currentAdIndex     = profile.CurrentSyllabusData.GetLong(LessonAdSystem.CurrentAdIndexKey, 0L);

        // Apply progress from profile.
        this.adsManager.SetCurrentLesson((int)currentLessonIndex);
        // Must follow SetCurrentLesson so the saved ad index goes to the restored lesson. Indices
        // are stored as long and narrowed to int.
        this.adsManager.GetCurrentLesson().Scheduler.SetCurrentAdForAppearance((int)currentAdIndex);

        var currentLesson = this.adsManager.GetCurrentLesson();
        // && binds tighter than ||. The lesson changes on a new day since it started, or once the
        // wait has run out and HasReachedEndOfAds holds. Reading IsAlreadyNextDayForThisLesson can itself
        // store today's day.
        bool lessonChanged = this.IsAlreadyNextDayForThisLesson || this.SecondsUntilNextLessonAvailable < 0f && currentLesson.Scheduler.HasReachedEndOfAds();

        // Normally we show feedback only when we can start a new lesson, but if unlimited lessons are enabled the
        // situation is not necessarily so.
        bool show;

        // One-lesson mode: no lesson change while HasReachedEndOfAds holds. Otherwise the ad index restarts
        // at 0 before the next lesson starts.
        if (this.profileManager.OneLessonPay2Play && this.purchasedLessonsApi.ShouldUseLessons())
        {
            if (currentLesson.Scheduler.HasReachedEndOfAds())
            {
                show = false;
                lessonChanged = false;
            }
            else
            {
                show = true;
                if(lessonChanged)
                {
                    currentLesson.Scheduler.SetCurrentAdForAppearance(0);
                }
            }
        }
        else if (this.purchasedLessonsApi.ShouldUseLessons())
        {
            // Feedback only once the wait has run out; zero counts.
            show = (this.SecondsUntilNextLessonAvailable <= 0);
        }
        else
        {
            show = true;
        }

        this.SetShowFeedbackToUser(show);

        if (lessonChanged)
        {
            this.StartNextLessonAndSaveProfile();
        }
    }

    /// <summary>
    /// React to dev mode changes and recompute lesson time.
    /// </summary>
    /// <param name="developmentMode">Whether dev mode is enabled or not.</param>
    private void OnDevelopmentModeChanged(bool developmentMode)
    {
        if (this.profileManager.Current != null)
        {
            this.UpdateState(this.profileManager.Current);
        }
    }

    /// <summary>
    /// Stop listening to stuff on destruction.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        // Static events keep this instance reachable until these handlers are removed.
        ProfileManager.OnProfileUpdated -= this.OnProfileUpdated;
        PrivarenSettings.OnDevelopmentModeChanged -= this.OnDevelopmentModeChanged;
    }

    /// <summary>
    /// Time at which the next lesson becomes available.
    /// </summary>
    public System.DateTime NextLessonAvailableUTC
    {
        get;
        private set;
    }

    /// <summary>
    /// Seconds until next lesson.
    /// </summary>
    public int SecondsUntilNextLessonAvailable
    {
        get;
        private set;
    }

    /// <summary>
    /// Whether we should ask for user feedback or not.
    /// </summary>
    public bool NoFeedbackToUser
    {
        get;
        private set;
    }

    /// <summary>
    /// Called by Zenject on each frame.
    /// </summary>
    public void Tick()
    {
        // Count down to next lesson only while practicing.
        if (this.ShouldUpdateTimer())
        {
            // The lesson scheduler advances by frame time only while ShouldUpdateTimer allows. The
            // countdown below uses clock time regardless.
            this.adsManager.GetCurrentLesson().Scheduler.ReduceSecondsToNextAd(UnityEngine.Time.deltaTime);
        }

        // Once the lesson is available, Tick stops recomputing; starting the next lesson is then
        // left to UpdateState.
        if (this.SecondsUntilNextLessonAvailable <= 0)
        {
            return;
        }

        // In one-lesson mode the countdown never starts a lesson from here.
        if (this.profileManager.OneLessonPay2Play)
        {
            return;
        }

        this.UpdateTimeToNextLesson();

        // Update is called every frame, so if delta is negative, the lesson is available. We
        // must also check if the user has feedback ready to prevent extra feedback views.
        if (this.SecondsUntilNextLessonAvailable <= 0 && !this.ShowFeedbackToUser.Value)
        {
            this.SetShowFeedbackToUser(true);
            this.StartNextLessonAndSaveProfile();
        }
    }

    private string CurrentLessonStartDayKey 
    {
        get
        {
            var type = this.profileManager.Current;
            // One key per profile id and instrument, kept in PlayerPrefs on the device rather than
            // in the profile. Requires a current profile.
            return "CurrentLessonStartDay_" + type.Id + "_" + this.profileManager.CurrentInstrument.ApiString();
        }
    }

    private bool IsAlreadyNextDayForThisLesson
    {
        get
        {
            // 0 means nothing saved, since a day of month is 1 to 31. With nothing saved, today is
            // stored and the call reports false.
            var savedDay = UnityEngine.PlayerPrefs.GetInt(this.CurrentLessonStartDayKey, 0);
            if (savedDay > 0)
            {
                // Compares the local day of month, so passing local midnight counts as a new day
                // even after less than 24 hours.
                return DateTime.Now.Day != savedDay;
            }

            this.UpdateCurrentLessonStartDay();
            return false;
        }
    }

    /// <summary>
    /// Checks if we should update the timer or not.
    /// </summary>
    /// <returns><c>true</c>, if update timer should be performed, <c>false</c> otherwise.</returns>
    private bool ShouldUpdateTimer()
    {
        if (OPAcXae.Instance.InOnboardingMode)
        {
            // Timer disabled during onboarding.
            return false;
        }

        if (!this.adsManager.LessonsAvailable)
        {
            return false;
        }

        // Beyond onboarding and lesson checks, the timer runs only while the DSP check holds or a
        // PlaytimeConsumer is alive.
        return LanleTor.VfNRIWf.IsPlaying() || PlaytimeConsumer.IsConsumersAlive;
    }

    /// <summary>
    /// Start the next lesson if it is available and also update the profile.
    /// </summary>
    private void StartNextLessonAndSaveProfile()
    {
        // With no lessons, nothing is started or saved.
        if (!this.adsManager.LessonsAvailable)
        {
            return;
        }

        this.adsManager.StartNextLesson();
        // The start day is recorded only when a lesson actually became current.
        if (this.adsManager.GetCurrentLesson() != null)
        {
            this.UpdateCurrentLessonStartDay();
        }

        if (this.profileManager == null)
        {
            Debug.LogError("StartNextLessonAndSaveProfile: profile manager is null");
            return;
        }

        var syllabusData = this.profileManager.Current.CurrentSyllabusData;
        if (syllabusData == null)
        {
            Debug.LogError("StartNextLessonAndSaveProfile: CurrentSyllabusData is null");
            return;
        }
        
        // Both indices are written before the single save below, so they persist together.
        syllabusData[LessonAdSystem.CurrentLessonIndexKey] = this.adsManager.CurrentLessonIndex;
        syllabusData[LessonAdSystem.CurrentAdIndexKey]     = this.adsManager.GetCurrentLesson().Scheduler.CurrentAdIndex;
        this.profileManager.SaveProfile(ProfileManager.ProfileSaveMode.UpdateProgress);
    }

    /// <summary>
    /// Updates the time to next lesson based on the current time and NextLessonAvailableUTC.
    /// </summary>
    private void UpdateTimeToNextLesson()
    {
        DateTime now = TimeUtils.Now();
        TimeSpan timeUntilNextLesson = this.NextLessonAvailableUTC - now;
        // The cast truncates toward zero: 0.9 s left gives 0, which already counts as available.
        // The value goes negative once the time has passed.
        this.SecondsUntilNextLessonAvailable = (int)timeUntilNextLesson.TotalSeconds;
    }

    /// <summary>
    /// Shows the next ad and updates the profile.
    /// </summary>
    /// <returns><c>true</c>, if ad was shown, <c>false</c> otherwise.</returns>
    /// <param name="onCompleted">On completed.</param>
    public bool ShowNextAdAndUpdateProfile(System.Action onCompleted = null)
    {
        // Returns true only when an ad or paywall page was opened. ProceedToNextAd runs in every
        // branch, straight after any page is opened.
        var lesson = this.adsManager.GetCurrentLesson();
        var profile = this.profileManager.Current;
        bool isFreeUser = profile.Subscription.ZbNAcMf();
        bool reachEndOfLesson = lesson.Scheduler.ShowCurrentAd();

        // Before the lesson's end, free users and NoAdsPay2Play users see nothing; the scheduler
        // just advances.
        if (!reachEndOfLesson && (this.profileManager.NoAdsPay2Play || isFreeUser))
        {
            this.ProceedToNextAd();
            return false;
        }

        // Haz the Ads or, call the payment dialog
        if (isFreeUser)
        {
            // Free users at the end of a lesson get this page instead of an ad.
            FailedPaymentsNotificationPage.Show("End of Free Lesson", onCompleted, true, false);
            this.ProceedToNextAd();
            return true;
        }

        // NoAdsPay2Play users get the paywall ad; everyone else gets a random one.
        AdContent ad = this.profileManager.NoAdsPay2Play ? this.adsManager.GetPaywallAd() : this.adsManager.GetRandomAd();
        this.ShowAdvertisement(ad, onCompleted);
        
        this.ProceedToNextAd();
        return true;
    }

    private void ProceedToNextAd()
    {
        var currentLesson = this.adsManager.GetCurrentLesson();
        var currentScheduler = currentLesson.Scheduler;
        var profile = this.profileManager.Current;

        // Update profile
        this.EndLessonIfFinished();
        // Runs after EndLessonIfFinished, so the finished check sees the scheduler before it
        // advances.
        currentScheduler.MoveToNextAd();
        profile.CurrentSyllabusData[LessonAdSystem.CurrentAdIndexKey] = currentScheduler.CurrentAdIndex;

        // Save profile immediately to prevent losing the ad progress.
        SingletonBehaviour<ProfileManager>.Instance.SaveProfile(ProfileManager.ProfileSaveMode.UpdateProgress);
    }

    /// <summary>
    /// Shows the advertisement.
    /// </summary>
    /// <param name="ad">Advertisement to be shown.</param>
    /// <param name="onCompleted">On completed.</param>
    private void ShowAdvertisement(AdContent ad = null, System.Action onCompleted = null)
    {
        var currentLesson = this.adsManager.GetCurrentLesson();
        int adAppearanceIndex = currentLesson.Scheduler.CurrentAdIndex;
        int numberOfAppearances = currentLesson.Scheduler.AdAppearanceTimes.Length;
        int currentLessonIndex = this.adsManager.CurrentLessonIndex;
        bool isFirstAd = currentLessonIndex == 0 && adAppearanceIndex == 0; // First ad in first lesson?

        int lessonIndex = this.adsManager.CurrentLessonIndex;
        
        // Analytics only for ads 0 and 3 of lessons 0 and 1. Index 3 is reached only when there
        // are at least four appearance times.
        if(adAppearanceIndex < numberOfAppearances && (lessonIndex == 1 || lessonIndex == 0) &&  (adAppearanceIndex == 0 || adAppearanceIndex == 3))
        {
            if (adAppearanceIndex == 0)
            {
                AnalyticsTracker.TrackAdMilestone(this.profileManager.Current, AdLessonMilestone.L1AD1);
            }
            else if (adAppearanceIndex == 3)
            {
                AnalyticsTracker.TrackAdMilestone(this.profileManager.Current, AdLessonMilestone.L1AD4);
            }
        }

        var profile = this.profileManager.Current;

        // DLTEcTf selects the free-trial page over the plain ad page. Both receive the same lesson
        // and ad indices.
        if (profile.Subscription.DLTEcTf())
        {
            FreeTrialMenuPage.Show(onCompleted, ad, false, lessonIndex, adAppearanceIndex, "Ad");
        }
        else
        {
            AdvertisementMenuPage.Show(ad, isFirstAd, onCompleted, lessonIndex, adAppearanceIndex);
        }
    }

    /// <summary>
    /// Sets the next lesson available to an update future time.
    /// </summary>
    /// <param name="secondsUntilNextLesson">Seconds until next lesson.</param>
    private void SetNextLessonAvailableToday(float secondsUntilNextLesson, Profile profile)
    {
        // Sets the time in memory and in syllabus data but does not save the profile;
        // ProceedToNextAd saves right after.
        this.NextLessonAvailableUTC = TimeUtils.Now().AddSeconds(secondsUntilNextLesson);
        SetNextLessonAvailableUTC(this.NextLessonAvailableUTC, profile);
        this.UpdateTimeToNextLesson();
    }

    /// <summary>
    /// Sets the next lesson available UTC to the specified time.
    /// </summary>
    /// <param name="nextLessonAvailableUTC">Next lesson available UTC.</param>
    /// <param name="profile">Profile.</param>
    public static void SetNextLessonAvailableUTC(DateTime nextLessonAvailableUTC, Profile profile)
    {
        // Only writes the formatted string into syllabus data; saving is up to the caller.
        var nextUTCStr = TimeUtils.ToISOString(nextLessonAvailableUTC);
        profile.CurrentSyllabusData[LessonAdSystem.NextLessonAvailableUTCKey] = nextUTCStr;
    }

    /// <summary>
    /// Gets the next lesson available UTC and assumes only lessons finished today.
    /// </summary>
    /// <returns>The next lesson available UTC.</returns>
    /// <param name="profile">Profile.</param>
    public static DateTime GetNextLessonAvailableUTC(Profile profile)
    {
        DateTime parsedDateTime;

        // A missing or unparseable value means the lesson is available now, so the wait becomes
        // zero.
        if (profile.CurrentSyllabusData.ContainsKey(LessonAdSystem.NextLessonAvailableUTCKey) &&
            TimeUtils.TryParseExact(profile.CurrentSyllabusData.GetString(LessonAdSystem.NextLessonAvailableUTCKey, string.Empty), out parsedDateTime))
        {
            return parsedDateTime;
        }

        // Available now
        return TimeUtils.Now();
    }

    /// <summary>
    /// Formats seconds as hours, minutes and seconds.
    /// </summary>
    /// <returns>The formatted time.</returns>
    /// <param name="seconds">Seconds.</param>
    public static string FormatSeconds(float seconds)
    {
        // Hours come from TotalHours and do not wrap at 24: 90061 seconds gives "25:01:01".
        var timeSpan = TimeSpan.FromSeconds(seconds);
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
    }

    public void UpdateCurrentLessonStartDay()
    {
        // Uses local time, while the lesson schedule uses the time from TimeUtils.
        UnityEngine.PlayerPrefs.SetInt(this.CurrentLessonStartDayKey, DateTime.Now.Day);
    }

    /// <summary>
    /// Sets a flag which determines whether user feedback should be shown or not.
    /// </summary>
    /// <param name="showFeedback">True: show feedback to user, false: don't show.</param>
    private void SetShowFeedbackToUser(bool showFeedback)
    {
        // Pushes only on a real change. The subject holds the inverse of the requested value.
        if (this.ShowFeedbackToUser.Value != showFeedback)
        {
            this.noFeedbackToUser.OnNext(!showFeedback);
        }
    }

    /// <summary>
    /// Hides feedback and schedules the next lesson once the current lesson has been finished.
    /// </summary>
    private void EndLessonIfFinished()
    {
        var currentLesson = this.adsManager.GetCurrentLesson();
        // Runs only while feedback is shown, so a finished lesson hides it and schedules the next
        // one once. A TimeUntilNextLesson of 86400 seconds puts the next lesson 24 hours ahead.
        if (this.ShowFeedbackToUser.Value && currentLesson != null)
        {
            if (currentLesson.Scheduler.ShowCurrentAd() || currentLesson.Scheduler.IsLastAd())
            {
                this.SetShowFeedbackToUser(false);
                this.SetNextLessonAvailableToday(Convert.ToSingle(currentLesson.TimeUntilNextLesson.TotalSeconds), this.profileManager.Current);
            }
        }
    }

    /// <summary>
    /// Called through Do in the ShowFeedbackToUser chain, once per distinct value. Listeners
    /// receive the inverted value.
    /// </summary>
    private void OnShowFeedbackChanged(bool showFeedback)
    {
        this.NoFeedbackToUser = !showFeedback;
        if (OnNoUserFeedbackChanged != null)
        {
            OnNoUserFeedbackChanged(!showFeedback);
        }
    }

    public ReadOnlyReactiveProperty<bool> ShowFeedbackToUser { get; private set; }

    public System.IDisposable StartConsumingPlaytime()
    {
        return new PlaytimeConsumer();
    }

    /// <summary>
    /// Tick keeps the lesson timer running while IsConsumersAlive is set. Initialize sets the flag
    /// and DeInitialize clears it.
    /// </summary>
    private class PlaytimeConsumer : RefcountedInitializer<PlaytimeConsumer>
    {
        public static bool IsConsumersAlive
        {
            private set;
            get;
        }

        protected override void Initialize()
        {
            IsConsumersAlive = true;
        }

        protected override void DeInitialize()
        {
            IsConsumersAlive = false;
        }
    }
}

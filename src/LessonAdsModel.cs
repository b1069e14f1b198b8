/*
 * Selects which lesson of ad content is current and picks ads from it. Ad definitions are loaded
 * for an ads context and instrument, and they are reloaded when a profile event brings a different
 * instrument or when development mode toggles. The lesson index is clamped into the loaded lesson
 * range, and the persisted lesson number in PrivarenSettings only moves upward. Ads are looked up
 * by id in the loaded definitions, either directly or at random from the current lesson's ad set.
 */
using System.Linq;
using UnityEngine;

public class LessonAdsModel : IAdLessonsManager, System.IDisposable
{
    private const string OnboardingAdId = "OnboardingAd";
    private const string PaywallAdId = "HardwallAd1";

    public const string OnboardingAdSource = "OnboardingAd";

    private IPlaytimeManager lessonProgress;

    private IUserProfileManager userSettings;

    private AdsContext adsContext;

    private Instrument currentInstrument;

    public LessonAdsModel(IPlaytimeManager lessonProgress, IUserProfileManager userSettings)
    {
        this.lessonProgress = lessonProgress;
        this.userSettings = userSettings;
        // Initial context used until a profile event with a different instrument rebuilds it from
        // the subscription and pay-to-play flags.
        adsContext = new AdsContext(true, false);
        ProfileManager.OnProfileLoadedFirstTime += OnProfileChanged;
        ProfileManager.OnProfileUpdated += OnProfileChanged;
        PrivarenSettings.OnDevelopmentModeChanged += OnDevelopmentModeChanged;
    }

    public AdDefinitions AdsDefinitions
    {
        get;
        private set;
    }

    public int CurrentLessonIndex
    {
        get;
        private set;
    }

    public bool LessonsAvailable
    {
        get
        {
            return AdsDefinitions != null && AdsDefinitions.Lessons != null && AdsDefinitions.Lessons.Count > 0;
        }
    }

    public void Dispose()
    {
        ProfileManager.OnProfileLoadedFirstTime -= new ProfileManager.ProfileEventHandler<Profile>(this.OnProfileChanged);
        ProfileManager.OnProfileUpdated -= new ProfileManager.ProfileEventHandler<Profile>(this.OnProfileChanged);
        PrivarenSettings.OnDevelopmentModeChanged -= new System.Action<bool>(this.OnDevelopmentModeChanged);
        if (this.AdsDefinitions != null)
        {
            this.AdsDefinitions.Dispose();
        }
    }

    private void OnProfileChanged(Profile profile)
    {
        // Profile events that leave the instrument unchanged don't rebuild the context or reload
        // definitions.
        if (this.currentInstrument == this.userSettings.CurrentInstrument)
        {
            return;
        }
        // Either of the two pay-to-play flags counts as pay-to-play for the context.
        bool isPayToPlay = this.userSettings.Pay2Play || this.userSettings.OneLessonPay2Play;
        this.currentInstrument = this.userSettings.CurrentInstrument;
        this.adsContext = new AdsContext(profile.Subscription.DLTEcTf(), isPayToPlay);
        this.ReloadAdsDefinitions();
    }

    private void OnDevelopmentModeChanged(bool enabled)
    {
        this.ReloadAdsDefinitions();
    }

    private void ReloadAdsDefinitions()
    {
        this.AdsDefinitions = AdDefinitionsLoader.LoadAdDefinitions(this.adsContext, this.currentInstrument);
        // Keeps the index valid for the new definitions; for example, index 5 with 3 lessons
        // becomes 2. With no lessons the index is left unchanged.
        if (this.LessonsAvailable)
        {
            this.CurrentLessonIndex = UnityEngine.Mathf.Clamp(this.CurrentLessonIndex, 0, this.AdsDefinitions.Lessons.Count - 1);
        }
    }

    public AdLesson GetCurrentLesson()
    {
        if (!this.LessonsAvailable)
        {
            return null;
        }
        return this.AdsDefinitions.Lessons[this.CurrentLessonIndex];
    }

    public void SetCurrentLesson(int lessonIndex)
    {
        if (!this.LessonsAvailable)
        {
            return;
        }
        // Out-of-range requests snap to the nearest end, for example -1 becomes 0 and 10 with 4
        // lessons becomes 3.
        this.CurrentLessonIndex = UnityEngine.Mathf.Clamp(lessonIndex, 0, this.AdsDefinitions.Lessons.Count - 1);
        // The persisted lesson number is only raised here, never lowered.
        if (PrivarenSettings.CurrentLessonNumber < this.CurrentLessonIndex)
        {
            PrivarenSettings.CurrentLessonNumber = this.CurrentLessonIndex;
        }
    }

    public void StartNextLesson()
    {
        AdLesson currentLesson = this.GetCurrentLesson();
        // In one-lesson pay-to-play mode the lesson doesn't advance once its scheduler has shown
        // all its ads.
        if (this.userSettings.OneLessonPay2Play && currentLesson.Scheduler.HasReachedEndOfAds())
        {
            return;
        }
        // At the last lesson the clamp keeps the same index, and its scheduler is still reset to
        // the first ad.
        this.SetCurrentLesson(this.CurrentLessonIndex + 1);
        currentLesson = this.GetCurrentLesson();
        if (currentLesson != null)
        {
            currentLesson.Scheduler.SetCurrentAdForAppearance(0);
            this.lessonProgress.UpdateCurrentLessonStartDay();
        }
        // The guard stops the increment from overflowing past int.MaxValue. If SetCurrentLesson
        // has already raised the number to the new index, this adds one more; for example, 2
        // becomes 3 and then 4.
        if (PrivarenSettings.CurrentLessonNumber < 2147483646)
        {
            PrivarenSettings.CurrentLessonNumber++;
        }
    }

    public AdContent GetRandomAd()
    {
        AdLesson currentLesson = this.GetCurrentLesson();
        string key = currentLesson.GetCurrentAdSet();
        // Throws KeyNotFoundException if the lesson names an ad set that is missing. Random.Range
        // with integers excludes the upper bound, so every entry in the set can be picked.
        System.Collections.Generic.List<string> list = this.AdsDefinitions.AdSets[key];
        string adId = list[UnityEngine.Random.Range(0, list.Count)];
        return this.GetAdById(adId);
    }

    public AdContent GetPaywallAd()
    {
        return this.GetAdById("HardwallAd1");
    }

    public AdContent GetAdById(string adId)
    {
        // Returns the first ad with a matching id, or null if none matches.
        return this.AdsDefinitions.Ads.FirstOrDefault((AdContent ad) => ad.AdId == adId);
    }

     public AdContent GetOnboardingAd()
     {
         return GetAdById("OnboardingAd");
     }
}

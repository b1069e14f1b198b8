/*
 * Holds the loaded ad definitions and the current lesson position, and picks ads to show. Zenject
 * construction wires an AdDefinitionsLoader whose callback replaces AdsDefinitions, and subscribes
 * to profile and development-mode events that reload definitions for the current instrument.
 * CurrentLessonIndex is clamped into the lesson list on every load and every set, and
 * PrivarenSettings.CurrentLessonNumber is raised alongside it. Ads are drawn at random from the ad
 * set that the current lesson's scheduler points to.
 */
using System;
using UnityEngine;
using Zenject;

public class AdLessonsManager : IAdLessonsManager, IDisposable
{
    private IPlaytimeManager _notifications;
    private Instrument _currentInstrument;
    private bool _instrumentLoaded;
    private AdDefinitionsLoader _loader;

    public AdDefinitions AdsDefinitions { get; private set; }

    public int CurrentLessonIndex { get; private set; }

    public bool LessonsAvailable
    {
        get { return AdsDefinitions != null && AdsDefinitions.Lessons != null && AdsDefinitions.Lessons.Count > 0; }
    }

    /// <summary>
    /// Zenject calls this injected method. An empty AdDefinitions is set first so that reads before
    /// the first load see no lessons rather than null.
    /// </summary>
    [Inject]
    private void Construct(IPlaytimeManager notificationsService)
    {
        _notifications = notificationsService;
        AdsDefinitions = new AdDefinitions();
        _loader = new AdDefinitionsLoader(OnAdDefinitionsLoaded);
        ProfileManager.OnProfileLoadedFirstTime += OnProfileChanged;
        ProfileManager.OnProfileUpdated += OnProfileChanged;
        PrivarenSettings.OnDevelopmentModeChanged += OnDevelopmentModeChanged;
    }

    public void Dispose()
    {
        ProfileManager.OnProfileLoadedFirstTime -= OnProfileChanged;
        ProfileManager.OnProfileUpdated -= OnProfileChanged;
        PrivarenSettings.OnDevelopmentModeChanged -= OnDevelopmentModeChanged;
        if (AdsDefinitions != null)
        {
            AdsDefinitions.Dispose();
        }
    }

    private void OnProfileChanged(Profile profile)
    {
        // Definitions reload only on the first profile event or when the instrument has changed;
        // other profile updates keep what is already loaded.
        if (!_instrumentLoaded || _currentInstrument != ProfileManager.CurrentInstrument)
        {
            _instrumentLoaded = true;
            _currentInstrument = ProfileManager.CurrentInstrument;
            LoadAdDefinitions();
        }
    }

    private void OnDevelopmentModeChanged(bool developmentMode)
    {
        // Development mode changes lesson timings in AdLesson.ParseLessons, so the definitions are
        // loaded and parsed again for the current instrument.
        LoadAdDefinitions();
    }

    private void LoadAdDefinitions()
    {
        _loader.LoadAdDefinitions(_currentInstrument);
    }

    private void OnAdDefinitionsLoaded(AdDefinitions definitions)
    {
        AdsDefinitions = definitions;
        if (LessonsAvailable)
        {
            // A reload may bring fewer lessons: an index of 5 with 3 lessons becomes 2.
            CurrentLessonIndex = Mathf.Clamp(CurrentLessonIndex, 0, AdsDefinitions.Lessons.Count - 1);
        }
    }

    public AdLesson GetCurrentLesson()
    {
        if (LessonsAvailable)
        {
            return AdsDefinitions.Lessons[CurrentLessonIndex];
        }
        return null;
    }

    public void SetCurrentLesson(int lessonIndex)
    {
        if (LessonsAvailable)
        {
            CurrentLessonIndex = Mathf.Clamp(lessonIndex, 0, AdsDefinitions.Lessons.Count - 1);
            // The stored lesson number only grows here; moving back to an earlier lesson does not
            // lower it.
            if (PrivarenSettings.CurrentLessonNumber < CurrentLessonIndex)
            {
                PrivarenSettings.CurrentLessonNumber = CurrentLessonIndex;
            }
        }
    }

    public void StartNextLesson()
    {
        SetCurrentLesson(CurrentLessonIndex + 1);
        AdLesson currentLesson = GetCurrentLesson();
        if (currentLesson != null)
        {
            currentLesson.Scheduler.SetCurrentAdForAppearance(0);
            _notifications.UpdateCurrentLessonStartDay();
        }
        // The bound keeps the increment below int.MaxValue so it cannot overflow. It runs even
        // when no lessons are loaded.
        if (PrivarenSettings.CurrentLessonNumber < 2147483646)
        {
            PrivarenSettings.CurrentLessonNumber++;
        }
    }

    public AdContent GetRandomAd()
    {
        AdLesson currentLesson = GetCurrentLesson();
        // Precondition: lessons are loaded and the current set name is a key of AdSets. Otherwise
        // GetCurrentLesson gives null, or the dictionary lookup throws.
        string key = currentLesson.GetCurrentAdSet();
        System.Collections.Generic.List<string> adIds = AdsDefinitions.AdSets[key];
        // The integer overload of Random.Range excludes its upper bound, so 3 ids give index 0, 1
        // or 2. If no ad has the chosen id, null is returned.
        string text = adIds[UnityEngine.Random.Range(0, adIds.Count)];
        for (int i = 0; i < AdsDefinitions.Ads.Count; i++)
        {
            if (AdsDefinitions.Ads[i].AdId == text)
            {
                return AdsDefinitions.Ads[i];
            }
        }
        return null;
    }

    public static AdContent FindAd(string adId, System.Collections.Generic.List<AdContent> ads)
    {
        for (int i = 0; i < ads.Count; i++)
        {
            if (ads[i].AdId == adId)
            {
                return ads[i];
            }
        }
        return null;
    }

    public bool ShouldShowOnboardingAd()
    {
        // The onboarding ad is offered only when AcMEHGf.LJEDKOB() is true and an ad with id
        // "OnboardingAd" exists in the loaded definitions.
        if (!AcMEHGf.LJEDKOB())
        {
            return false;
        }
        return GetOnboardingAd() != null;
    }

    public AdContent GetOnboardingAd()
    {
        return AdsDefinitions.Ads.Find(IsOnboardingAd);
    }

    private static bool IsOnboardingAd(AdContent ad)
    {
        return ad.AdId == OnboardingAdId;
    }

    public const string OnboardingAdSource = "OnboardingAd";

    private const string OnboardingAdId = "OnboardingAd";
}

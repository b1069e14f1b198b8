/*
 * Keeps named feature flags whose effective state depends on whether their key is in one shared
 * set of toggled keys. Each Feature adds itself to AllFeatures when constructed, and IsEnabled
 * reads that set through IsFeatureToggled. The set is filled either from profile data, which
 * resets it first, or by Initialize, whose HTTP callback adds keys without clearing. Initialized
 * becomes true when that request completes, whether it succeeded or not, and Reset sets it back to
 * false.
 */
using BestHTTP;
using HumanAPI;
using System.Collections.Generic;
using UnityEngine;

public static class FeatureToggles
{
  [System.Serializable]
  public class Feature
  {
    [SerializeField]
    private string key;

    [SerializeField]
    private bool enabledIfToggled = false;

    public Feature(string key, bool enabledIfToggled)
    {
      this.key = key;
      this.enabledIfToggled = enabledIfToggled;
      // Dictionary.Add throws on a duplicate key, so every Feature key must be unique or the
      // static initialisation of FeatureToggles fails.
      AllFeatures.Add(key, this);
    }

    public string Key { get { return key; } }
    public bool EnabledIfToggled { get { return enabledIfToggled; } }

    public bool IsEnabled
    {
      get
      {
        // For example, with enabledIfToggled false, an absent key gives true and a toggled key
        // gives false; with enabledIfToggled true, the feature stays off until its key is toggled.
        return IsToggled ? enabledIfToggled : !enabledIfToggled;
      }
    }

    public bool IsDisabled { get { return !IsEnabled; } }

    private bool IsToggled
    {
      get
      {
        return IsFeatureToggled(this);
      }
    }
  }

  public const string ToggledFeaturesProfileKey = "disabled_features";

  /// <summary>
  /// Static initialisers run in textual order, so this must stay above the Feature fields, whose
  /// constructors add to it.
  /// </summary>
  public static readonly Dictionary<string, Feature> AllFeatures = new Dictionary<string, Feature>();

  /// <summary>
  /// Contains toggled feature keys
  /// <see cref="Feature.Key"/>
  /// </summary>
  private static HashSet<string> ToggledFeatures = new HashSet<string>();

  public static readonly Feature WebSockets = new Feature("websocket", false);
  public static readonly Feature WebPaymentPages = new Feature("web_payment_pages", false);
  public static readonly Feature ImpulseResponseSending = new Feature("impulse_response_sending", false);
  public static readonly Feature FreeTrialStandaloneExperiment = new Feature("free_trial_standalone2", true);
  public static readonly Feature YouTubeLinksInEditor = new Feature("youtube_links_in_editor", false);
  public static readonly Feature MultithreadedEvaluation = new Feature("multithreaded_evaluation", false);
  public static readonly Feature YearlyFreeTrial = new Feature("yearly_free_trial", true);
  public static readonly Feature DisplayHigherPricesOnIos = new Feature("display_higher_prices_on_ios", true);
  public static readonly Feature DisplayOnlyYearlyPlansInTheShop = new Feature("display_only_yearly_plans_in_the_shop", true);
  public static readonly Feature DNNEvaluationForPiano = new Feature("dnn_evaluation_for_piano", false);
  public static readonly Feature EarPuzzleMinigame = new Feature("minigame_ear_puzzle", true);
  public static readonly Feature UserLevelLeaderboard = new Feature("disable_user_level_leaderboard", false);
  public static readonly Feature DailyGoal = new Feature("daily_goal", false);
  public static readonly Feature FreeTrialAndroid = new Feature("free_trial_android", true);
  public static readonly Feature FreeTrialAndroidExperiments = new Feature("free_trial_android_experiments", true);
  public static readonly Feature FreeTrialIos = new Feature("free_trial_ios", true);
  public static readonly Feature FreeTrialIosExperiments = new Feature("free_trial_ios_experiments", true);
  public static readonly Feature FreeTrialOnboardingAd = new Feature("free_trial_onboarding_ad", true);
  public static readonly Feature TeacherDashboard = new Feature("teacher_dashboard", true);
  public static readonly Feature AttributionQuestion = new Feature("attribution_question", true);
  public static readonly Feature DailyLesson = new Feature("enable_daily_lesson", true);
  public static readonly Feature HomeWorkouts = new Feature("home_workouts_tab", false);
  public static readonly Feature NoteDurationVisualisationOnGuitar = new Feature("note_duration_visualisation_guitar", true);
  public static readonly Feature NoteDurationVisualisationOnPiano = new Feature("note_duration_visualisation_piano", true);
  public static readonly Feature DontSuggestPracticeLevel0 = new Feature("dont_suggest_practice_level_0", true);
  public static readonly Feature HardPayWall = new Feature("hard_paywall", true);
  public static readonly Feature WeeklyPlan = new Feature("weekly_plan", true);
  public static readonly Feature IosUpgrade = new Feature("ios_upgrade", true);
  public static readonly Feature BlockAfterOnboarding = new Feature("block_after_onboarding", true);
  public static readonly Feature TermsOfServiceScreen = new Feature("terms_of_service_screen", true);
  public static readonly Feature SuggestBackToPerform = new Feature("suggest_back_to_perform", true);
  public static readonly Feature AutoAutoPractice = new Feature("auto_auto_practice", true);
  public static readonly Feature HideOnboardingTask = new Feature("hide_onboarding_task", true);

  public static bool Initialized { get; private set; }

  public static bool IsFeatureToggled(Feature feature)
  {
    return ToggledFeatures.Contains(feature.Key);
  }

  public static void InitWithProfileData(Dictionary<string, object> profileData)
  {
    // Without the key, the current toggled set and Initialized are left as they were.
    if (!profileData.ContainsKey(ToggledFeaturesProfileKey))
    {
      return;
    }

    var toggledFeaturesJson = profileData[ToggledFeaturesProfileKey];
    InitWithJsonObject(toggledFeaturesJson);
  }

  public static void Reset()
  {
    ToggledFeatures.Clear();
    Initialized = false;
  }

  private static void InitWithJsonObject(object json)
  {
    // Clears keys from any earlier load and sets Initialized to false; nothing in this method sets
    // it back to true.
    Reset();

    List<object> toggledFeatureKeys = json.Get<List<object>>();
    // A null list leaves the set empty after the reset above.
    if (toggledFeatureKeys == null)
    {
      return;
    }
    foreach (var toggledFeatureKeyJson in toggledFeatureKeys)
    {
      // Entries that give null are skipped, so the remaining keys still load.
      var toggledFeatureKey = toggledFeatureKeyJson.Get<string>();
      if (toggledFeatureKey == null)
      {
        continue;
      }

      ToggleFeature(toggledFeatureKey);
    }
  }

  /// <summary>
  /// Adds to the existing set without clearing it; a key that is already present has no effect, and
  /// keys are not checked against AllFeatures.
  /// </summary>
  public static void InitFeatures(List<string> features)
  {
    foreach (var feature in features)
    {
      ToggleFeature(feature);
    }
  }

  public static void ToggleFeature(string featureKey)
  {
    ToggledFeatures.Add(featureKey);
  }

  /// <summary>
  /// Removing a key puts the feature back in its untoggled state, which for enabledIfToggled false
  /// means enabled.
  /// </summary>
  public static void DisableFeature(string featureKey)
  {
    ToggledFeatures.Remove(featureKey);
  }

  private static System.Action<List<string>> setFeatures;

  public static void Initialize()
  {
    // The delegate is created once and cached, but each call still sends a new request.
    if (setFeatures == null)
    {
      setFeatures = OnFeatures;
    }
    LoadFeatures(setFeatures);
  }

  private static void LoadFeatures(System.Action<List<string>> setFeatures)
  {
    var request = new OfflineHTTPRequest("/feature_toggles_before_login", HTTPMethods.Get, null, false);
    request.WithParameter("platform", PlatformDefines.Platform);
    request.WithParameter("install_id", Heartbeat.InstallId);
    request.Execute<FeaturesResponse>((response) =>
    {
      // A failed request passes null, so OnFeatures marks the toggles initialised without adding
      // any keys.
      if (!response.IsSuccess)
      {
        setFeatures(null);
        return;
      }

      setFeatures(response.Data.Features);
    });
  }

  private static void OnFeatures(List<string> features)
  {
    // This is set before keys are added and also on failure, so it means that loading finished,
    // not that it succeeded.
    Initialized = true;
    if (features != null)
    {
      InitFeatures(features);
    }
  }

  /// <summary>
  /// Shape of the response body; a null Features list is treated like a failure by OnFeatures.
  /// </summary>
  public class FeaturesResponse
  {
    public List<string> Features { get; set; }
  }
}

/*
 * Defines named features that are on or off by default, with the default flipped when the
 * feature's key is in a shared set of toggled keys. Each Feature registers itself in AllFeatures
 * by key when the static fields are built. The toggled set is filled from a list in the user
 * profile or through ToggleFeature, so IsEnabled reflects whichever set was loaded last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pry.MiniJson;

public static class FeatureToggles
{
    [Serializable]
    public class Feature
    {
        [SerializeField]
        private string key;
        [SerializeField]
        private bool enabledIfToggled;

        public Feature(string featureKey, bool enabledWhenToggled)
        {
            key = featureKey;
            enabledIfToggled = enabledWhenToggled;
            // Dictionary.Add throws on a key that is already registered, so every feature key must
            // be unique.
            FeatureToggles.AllFeatures.Add(featureKey, this);
        }

        public string Key => key;
        public bool EnabledIfToggled => enabledIfToggled;
        /// <summary>
        /// A toggle inverts the default: with enabledIfToggled true the feature is on only while
        /// toggled, and with false it is on until toggled, so DailyGoal is enabled unless
        /// "daily_goal" is in the set.
        /// </summary>
        public bool IsEnabled => IsToggled ? enabledIfToggled : !enabledIfToggled;
        public bool IsDisabled => !IsEnabled;

        bool IsToggled => FeatureToggles.IsFeatureToggled(this);
    }

    /// <summary>
    /// Must stay above the Feature fields, because static initializers run in textual order and
    /// each Feature constructor adds to this dictionary.
    /// </summary>
    public static readonly Dictionary<string, Feature> AllFeatures = new Dictionary<string, Feature>();
    /// <summary>
    /// Holds keys only, so keys with no matching Feature can be toggled without error.
    /// </summary>
    static HashSet<string> toggledFeatureKeys = new HashSet<string>();

    public const string ToggledFeaturesProfileKey = "disabled_features";
    public static readonly Feature WeeklyPlan = new Feature("weekly_plan", true);
    public static readonly Feature BlockAfterOnboarding = new Feature("block_after_onboarding", true);
    public static readonly Feature DailyGoal = new Feature("daily_goal", false);
    public static readonly Feature TeacherDashboard = new Feature("teacher_dashboard", true);
    public static readonly Feature UserLevelLeaderboard = new Feature("disable_user_level_leaderboard", false);
    public static readonly Feature DailyLesson = new Feature("enable_daily_lesson", true);
    public static readonly Feature HomeWorkouts = new Feature("home_workouts_tab", false);
    public static readonly Feature NoteDurationVisualisationOnGuitar = new Feature("note_duration_visualisation_guitar", true);
    public static readonly Feature NoteDurationVisualisationOnPiano = new Feature("note_duration_visualisation_piano", true);
    public static readonly Feature TermsOfServiceScreen = new Feature("terms_of_service_screen", true);
    public static readonly Feature DontSuggestPracticeLevel0 = new Feature("dont_suggest_practice_level_0", true);
    public static readonly Feature SuggestBackToPerform = new Feature("suggest_back_to_perform", true);
    public static readonly Feature AutoAutoPractice = new Feature("auto_auto_practice", true);
    public static readonly Feature PublicProfile = new Feature("public_profile", true);

    public static bool IsFeatureToggled(Feature feature)
    {
        return FeatureToggles.toggledFeatureKeys.Contains(feature.Key);
    }

    public static void LoadFromProfile(Dictionary<string, object> profile)
    {
        // A profile without this entry leaves the current toggles untouched rather than resetting
        // them.
        if (!profile.ContainsKey(FeatureToggles.ToggledFeaturesProfileKey))
        {
            return;
        }

        object toggledFeaturesValue = profile[FeatureToggles.ToggledFeaturesProfileKey];
        FeatureToggles.ParseToggledFeatures(toggledFeaturesValue);
    }

    public static void Reset()
    {
        FeatureToggles.toggledFeatureKeys.Clear();
    }

    static void ParseToggledFeatures(object toggledFeaturesValue)
    {
        // Clearing first makes the profile list replace earlier toggles; if the value does not
        // convert to a list, the set stays empty.
        FeatureToggles.Reset();
        List<object> entries = ConversionHelper.Get<List<object>>(toggledFeaturesValue, true, default(List<object>));
        if (entries == null)
        {
            return;
        }

        foreach (object entry in entries)
        {
            string featureKey = ConversionHelper.Get<string>(entry, true, default(string));
            if (featureKey == null)
            {
                // Entries that do not convert to a string are skipped.
                continue;
            }

            FeatureToggles.ToggleFeature(featureKey);
        }
    }

    public static void ToggleFeatures(List<string> featureKeys)
    {
        foreach (string featureKey in featureKeys)
        {
            FeatureToggles.ToggleFeature(featureKey);
        }
    }

    public static void ToggleFeature(string featureKey)
    {
        FeatureToggles.toggledFeatureKeys.Add(featureKey);
    }

    public static void UntoggleFeature(string featureKey)
    {
        FeatureToggles.toggledFeatureKeys.Remove(featureKey);
    }
}

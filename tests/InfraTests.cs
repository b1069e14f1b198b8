using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Xunit;

// Mixer presets, the settings page's cache label and the screen curtain. AudioEffectsManager's
// volume is static, so the class shares the "Engine" collection with the other engine users.
[Collection("Engine")]
public class InfraTests
{
    // Job: the clean guitar preset plays the input at gain times volume.
    [Fact]
    public void CleanPresetOutputsGainTimesVolume()
    {
        var preset = new Feedthrough();

        preset.AdjustGain(0.5f);   // squared to 0.25 of the nominal 1..10 range: 3.25
        preset.AdjustVolume(0.8f); // taken as it is

        Assert.Equal(3.25f * 0.8f, AudioEffectsManager.Volume, 4);
        Assert.Equal(0.8f, preset.RelativeVolume);
        Assert.Equal(0.5f, preset.RelativeGain);
    }

    // Rule: a calibrated input moves the preset to its calibrated gain range (1..3).
    [Fact]
    public void CalibratedInputUsesTheCalibratedGainRange()
    {
        var preset = new Feedthrough();
        preset.AdjustVolume(1f);

        preset.SetCalibration(Calibration.Calibrated);
        preset.AdjustGain(0.5f);

        Assert.Equal(1.5f, AudioEffectsManager.Volume, 4);
    }

    // Job: the game settings page's label for the song data cache.
    [Fact]
    public void CacheLabelShowsTheSizeInTheLargestWholeUnit()
    {
        var label = string.Format(FileSizeFormatProvider.Instance, "Song data cache ({0:fs0} used)", 3L * 1024 * 1024);

        Assert.Equal("Song data cache (3 MB used)", label);
        Assert.Equal("2 KB", string.Format(FileSizeFormatProvider.Instance, "{0:fs0}", 2048));
        Assert.Equal("512 B", string.Format(FileSizeFormatProvider.Instance, "{0:fs0}", 512));
    }

    // Rule: other formats and other values are left to the value itself.
    [Fact]
    public void OtherFormatsPassThrough()
    {
        Assert.Equal("007", string.Format(FileSizeFormatProvider.Instance, "{0:000}", 7));
        Assert.Equal("abc", string.Format(FileSizeFormatProvider.Instance, "{0:fs0}", "abc"));
    }

    // Job: the tuner page lowers the curtain before it opens; the curtain is down when the page
    // is told to open.
    [Fact]
    public void CurtainIsDownWhenThePageOpens()
    {
        var closing = ScreenCurtainController.ClosePage(true);
        int opened = 0;

        closing.Subscribe(_ =>
        {
            Assert.True(ScreenCurtainController.IsClosed);
            opened++;
        });

        Assert.Equal(1, opened);
    }
    // Job: an object gated on a feature follows the profile's toggles. A toggle flips the
    // feature's default: teacher_dashboard is off until toggled, daily_goal on until toggled.
    [Fact]
    public void FeatureGatedObjectFollowsTheProfileToggles()
    {
        EngineLoop.Reset();
        FeatureToggles.LoadFromProfile(new Dictionary<string, object>
        {
            { FeatureToggles.ToggledFeaturesProfileKey, new List<object> { "teacher_dashboard", "daily_goal" } }
        });

        Assert.True(MakeGatedObject(FeatureToggles.TeacherDashboard).activeSelf);
        Assert.False(MakeGatedObject(FeatureToggles.DailyGoal).activeSelf);
        Assert.False(MakeGatedObject(FeatureToggles.DailyLesson).activeSelf); // not toggled, off by default
        Assert.True(MakeGatedObject(FeatureToggles.HomeWorkouts).activeSelf); // not toggled, on by default
        FeatureToggles.Reset();
    }

    // Rule: a profile answer without the toggles key keeps the toggles already loaded.
    [Fact]
    public void ProfileWithoutTogglesKeepsTheCurrentOnes()
    {
        FeatureToggles.LoadFromProfile(new Dictionary<string, object>
        {
            { FeatureToggles.ToggledFeaturesProfileKey, new List<object> { "teacher_dashboard" } }
        });

        FeatureToggles.LoadFromProfile(new Dictionary<string, object>());

        Assert.True(FeatureToggles.TeacherDashboard.IsEnabled);
        FeatureToggles.Reset();
        Assert.False(FeatureToggles.TeacherDashboard.IsEnabled);
    }

    private static GameObject MakeGatedObject(FeatureToggles.Feature feature)
    {
        var go = new GameObject("gated");
        go.SetActive(false);
        go.AddComponent<EnableOnFeature>().Feature = feature;
        go.SetActive(true); // Awake runs now, with the feature set
        return go;
    }
}

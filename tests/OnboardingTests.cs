using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Onboarding and ads: the pieces of them that are in the build.
[Collection("Engine")]
public class OnboardingTests
{
    // Job: the ads come from the remote settings as one dictionary per ad id; each becomes an AdContent.
    [Fact]
    public void AdsAreReadFromRemoteDictionary()
    {
        var ads = AdContent.CreateAllAdContentsFromDictionary(new Dictionary<string, object>
        {
            { "spring", Ad("Learn faster", "http://127.0.0.1/a.ogg", "http://127.0.0.1/bg.png", "http://127.0.0.1/icon.png") },
        });

        var ad = Assert.Single(ads);
        Assert.Equal("spring", ad.AdId);
        Assert.Equal("Learn faster", ad.TitleText);
        Assert.False(ad.TeacherButton);
        Assert.True(ad.CheckIfLoadable());
        Assert.False(ad.HaveAllAssetsBeenDownloaded());
    }

    // Rule: an ad without its icon is still read but is not loadable (body and teacher button are optional).
    [Fact]
    public void AdWithoutIconIsNotLoadable()
    {
        var ads = AdContent.CreateAllAdContentsFromDictionary(new Dictionary<string, object>
        {
            { "noicon", Ad("Learn faster", "http://127.0.0.1/a.ogg", "http://127.0.0.1/bg.png", null) },
        });

        Assert.False(ads.Single().CheckIfLoadable());
    }

    // Rule: the skill-level step of onboarding opens on the next frame, not inside the caller's callback.
    [Fact]
    public void SkillTestGateRunsStepNextFrame()
    {
        EngineLoop.Reset();
        int runs = 0;

        SkillTestGate.Check(() => runs++);
        Assert.Equal(0, runs);

        EngineLoop.Run(3);
        Assert.Equal(1, runs);
    }

    // Rule: a skill test's score saved with the onboarding comes back when the onboarding is loaded again after a restart.
    [Fact]
    public void SavedOnboardingScoresLoadAgain()
    {
        var saved = JObject.FromObject(new OnboardingState { SkillLevel = SkillLevel.Beginner });
        saved["LeadScore"] = JObject.FromObject(new EvaluationScore(3, 80, 70, false));
        PlayerPrefs.SetString("OnboardingState", saved.ToString());
        try
        {
            OnboardingState.LoadState().SaveState();
            Assert.Equal(3, OnboardingState.LoadState().AchievedLeadLevel);
        }
        finally
        {
            OnboardingState.ClearState();
        }
    }

    static Dictionary<string, object> Ad(string title, string ogg, string background, string icon)
    {
        var ad = new Dictionary<string, object> { { "title", title }, { "ogg", ogg }, { "bgImageURL", background } };
        if (icon != null)
        {
            ad["iconImageURL"] = icon;
        }
        return ad;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Shop, subscriptions, sign-up forms and analytics: the pieces of them that are in the build.
[Collection("Engine")]
public class CommerceTests
{
    // Job: the sign-up form checks what was typed before anything is sent (no hint shown here).
    [Fact]
    public void SignUpFormChecksEmailAndUsername()
    {
        EngineLoop.Reset();

        Assert.True(FormValidation.ValidateInput(Field("player@example.org"), FormValidation.Validation.ValidEmail, false));
        Assert.False(FormValidation.ValidateInput(Field("player@example"), FormValidation.Validation.ValidEmail, false));
        Assert.True(FormValidation.ValidateInput(Field("player"), FormValidation.Validation.ValidEmailOrUsername, false));
        Assert.False(FormValidation.ValidateInput(Field("pl@yer"), FormValidation.Validation.ValidUsername, false));
    }

    // Rule: a new password needs at least four characters; signing in only needs one.
    [Fact]
    public void NewPasswordNeedsFourCharacters()
    {
        EngineLoop.Reset();

        Assert.False(FormValidation.ValidateInput(Field("abc"), FormValidation.Validation.ValidNewPassword, false));
        Assert.True(FormValidation.ValidateInput(Field("abcd"), FormValidation.Validation.ValidNewPassword, false));
        Assert.True(FormValidation.ValidateInput(Field("abc"), FormValidation.Validation.ValidPassword, false));
    }

    static InputField Field(string text)
    {
        var field = new GameObject("field").AddComponent<InputField>();
        field.text = text;
        return field;
    }

    // Job: the shop reads a plan id from the server's premium answer into its period and scope.
    [Fact]
    public void PlanIdGivesPeriodAndScope()
    {
        var plan = SubscriptionProductInfo.FromProductId("com.privaren.privaren.subscriptionAll366.2016.1");

        Assert.Equal(SubscriptionProductInfo.Period.Yearly, plan.SubscriptionPeriod);
        Assert.True(plan.ForAllInstruments);
        Assert.Equal("Yearly", plan.GetDescription());
    }

    // Rule: an id that names no period is no plan at all.
    [Fact]
    public void UnknownPlanIdIsNoPlan()
    {
        Assert.Null(SubscriptionProductInfo.FromProductId("com.privaren.privaren.lifetime"));
    }

    // Rule the subscription's expiry check rests on: server dates are compared in UTC, offsets applied.
    [Fact]
    public void ServerDatesAreReadInUtc()
    {
        DateTime until;

        Assert.True(DateUtility.TryParseIso8601("2026-12-13T12:30:00+01:00", out until));
        Assert.Equal(new DateTime(2026, 12, 13, 11, 30, 0, DateTimeKind.Utc), until);
        Assert.Equal(DateTimeKind.Utc, until.Kind);
    }

    // Error path: an unreadable date is no date (the subscription then counts as inactive).
    [Fact]
    public void UnreadableDateIsRefused()
    {
        DateTime until;

        Assert.False(DateUtility.TryParseIso8601("Indefinetly?", out until));
        Assert.False(DateUtility.TryParseIso8601(null, out until));
    }

    // Job: a sign-up screen's event goes out with its attributes and the outlets it names.
    [Fact]
    public void AnalyticsEventKeepsAttributesAndOutlets()
    {
        AnalyticsService.LogEvent("Attribution Selected", new Dictionary<string, object> { { "Attribution Source", "Friend" } }, true, false);
        AnalyticsService.LogScreen("Attribution", null);

        var events = AnalyticsService.LoggedEvents.ToList();
        var selected = events.Last(e => e.Name == "Attribution Selected");
        Assert.Equal("Friend", selected.Attributes["Attribution Source"]);
        Assert.True(selected.ToFirstOutlet);
        Assert.False(selected.ToSecondOutlet);
        Assert.True(events.Last(e => e.Name == "Attribution").IsScreen);
    }

    // Job: an onboarding event goes out under its category, and a player's properties add up.
    [Fact]
    public void OnboardingAnalyticsKeepsCategoryAndPlayerProperties()
    {
        var profile = new Profile(new Dictionary<string, object> { { "_id", "player-7" }, { "last_used_instrument", "guitar" } });

        AnalyticsUtil.TrackEvent("Skill Level Selected", "Onboarding", string.Empty, new Dictionary<string, string> { { "skillLevel", "Newbie" } }, true, true);
        AnalyticsUtil.SetPeopleProperties(profile, new Dictionary<string, string> { { "Starting Instrument", "guitar" } });
        AnalyticsUtil.SetPeopleProperties(profile, new Dictionary<string, string> { { "Skill", "Newbie" } });

        var sent = AnalyticsService.LoggedEvents.Last(e => e.Name == "Skill Level Selected");
        Assert.Equal("Onboarding", sent.Category);
        Assert.Equal("Newbie", sent.Attributes["skillLevel"]);
        var properties = AnalyticsService.GetUserProperties("player-7");
        Assert.Equal("guitar", properties["Starting Instrument"]);
        Assert.Equal("Newbie", properties["Skill"]);
    }
}

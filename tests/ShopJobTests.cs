using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Plans, the shop, paywalls and in-house ads as a user meets them: the game started as the Player starts it, the
// user's input through the Player's commands, the game's server stand-in in-process on a free port. Nothing but a
// test's own call to the server's store sets a paid state.
[Collection("Engine")]
public class ShopJobTests : JobRun
{
    // Job: a free player opens the shop from the profile: the plans and prices come from the server; buying the
    // monthly plan with a card number that fails its check is stopped by the page, with a good one the server
    // declines the payment, the page says so and the player stays without premium.
    [Fact]
    public void TheShopListsTheServersPlansAndAPurchaseIsDeclined()
    {
        GameServer.User user = Onboarded("ann");
        List<List<string>> screens = Run("ann@example.com", @"
press TopMenuButton[Settings].OnClicked
press BottomMenuButton[Profile].OnClicked
frames 10
press ProfileSettingsMenuPage.OpenShop
frames 60
screen
press ShopItemView[12.99].OnButtonClick
frames 60
type AndroidPaymentUI.FullNameInput Ann Lee
type AndroidPaymentUI.CardNumberInput 4111 1111 1111 1112
press AndroidPaymentUI.OnPurchaseClicked
frames 10
screen
key Escape
frames 10" + Payment);
        Assert.Equal("ShopMenuPage", Top(screens[0]));
        Assert.Contains("    shows: \"12.99\"", screens[0]);
        Assert.Contains("    shows: \"15.00\"", screens[0]);
        Assert.Contains("    Message: text \"Please enter valid credit card number\"", screens[1]);
        Assert.Contains("    Message: text \"Purchase failed: This server takes no payment\"", screens[2]);
        Assert.Null(user.Premium);
        Assert.False(ProfileManager.Instance.Current.Subscription.IsPremiumActive());
    }

    const string RockCollection = @"
press TopMenuButton[Songs].OnClicked
frames 30
press CollectionGridItem[Rock].EnterCollection
frames 60";

    // Job: in a song list the free song opens its overview, the premium one the shop, for a free player.
    [Fact]
    public void APremiumSongOpensTheShopForAFreePlayer()
    {
        Onboarded("ann");
        List<List<string>> screens = Run("ann@example.com", RockCollection + @"
press ContentListRow[Open A].OnPlaySelected
frames 60
screen
key Escape
frames 30
press ContentListRow[Open D].OnPlaySelected
frames 60
screen");
        Assert.Equal("SongOverviewMenuPage", Top(screens[0]));
        Assert.Equal("ShopMenuPage", Top(screens[1]));
    }

    // Rule: the premium song opens once the player has a subscription, and only the store's grant (a test's own
    // call) gives one. Job: the licensed song stays locked by the game's licence check, a subscriber's too (no account
    // has the licensed content): it opens the shop instead of its overview.
    [Fact]
    public void OnlyAGrantedSubscriptionOpensThePremiumSongAndNoneTheLicensedOne()
    {
        server.Store.GrantSubscription(Onboarded("ann"), "monthly", "guitar", DateTime.UtcNow.AddDays(30));
        List<List<string>> screens = Run("ann@example.com", RockCollection + @"
press ContentListRow[Open D].OnPlaySelected
frames 60
screen
key Escape
frames 30
press ContentListRow[Stadium Riff].OnPlaySelected
frames 60
screen");
        Assert.Equal("SongOverviewMenuPage", Top(screens[0]));
        Assert.Equal("ShopMenuPage", Top(screens[1]));
    }

    // Job: a player whose card was declined until the subscription ran out is told so on the first top page; the
    // button asks the server for a one-time token for the payment web page; premium songs stay locked.
    [Fact]
    public void APlayerWhosePaymentFailedIsToldAndStaysLocked()
    {
        server.Store.AddSeedAccounts(Path.Combine(AppContext.BaseDirectory, "data"));
        List<List<string>> screens = Run("lapsed", @"
screen
press FailedPaymentsNotificationPage.DoAction
frames 30");
        Assert.Equal("FailedPaymentsNotificationPage", Top(screens[0]));
        Assert.Contains(screens[0], l => l.Contains("your card has been declined after many attempts"));
        Assert.Contains(server.Store.FindByEmailOrUsername("lapsed").Id, server.Store.WebTokens.Values);
        Song premium = new Song { SongId = "guitar-open-d", Availability = Song.AvailabilityType.Premium };
        Assert.False(SongDataManager.IsUserAllowedToPlaySong(premium));
    }

    // Rule: the notice names the method of the stored subscription: one paid through PayPal sends the player there.
    [Fact]
    public void AFailedPayPalPaymentNamesPayPal()
    {
        Onboarded("ann").Premium = new System.Text.Json.Nodes.JsonObject { ["subscribed-until"] = "2024-01-31T00:00:00.000Z",
            ["subscription-plan"] = "monthly", ["subscription_type"] = "paypal", ["payment_incident"] = "severe" };
        List<List<string>> screens = Run("ann", "screen");
        Assert.Contains(screens[0], l => l.Contains("your PayPal transaction has been declined"));
    }

    // Job: with the "block after onboarding" feature a new free player meets the trial paywall after choosing the
    // instrument, with the server's prices and no close button; all instruments is the all-instrument plan's price and
    // payment page; subscribing is declined and the paywall stays.
    [Fact]
    public void TheOnboardingPaywallBlocksAFreePlayer()
    {
        server.Store.Settings["disabled_features"] = new System.Text.Json.Nodes.JsonArray("block_after_onboarding");
        Start();
        Do(@"frames 20
press AuthStartUpMenuPage.OnCreateAccountButtonClick
type AuthSignUpMenuPage.EmailInput kim@example.com
press AuthSignUpMenuPage.OnEmailEntered
type AuthSignUpMenuPage.PasswordInput secret
press AuthSignUpMenuPage.OnPasswordEntered
type AuthSignUpMenuPage.UsernameInput kim
press AuthSignUpMenuPage.OnUsernameEntered
frames 60
press OnboardingInstrumentMenuPage.SetInstrument Guitar
frames 20
press GenericChoicePopup.OnButtonClicked 1
frames 60
screen
press WeeklyFreeTrialMenuPage.OnToggleInstrumentsClicked
frames 60
press WeeklyFreeTrialMenuPage.OnSubscribeClicked
frames 60
screen" + Payment + @"
key Escape
frames 30
key Escape
frames 30
screen");
        string all = string.Join("\n", output);
        Assert.Contains("WeeklyPriceSingleInstrument: text \"12.99 USD\"", all);
        Assert.Contains("WeeklyPriceAllInstruments: text \"19.99 USD\"", all);
        Assert.Contains("PremiumAmountChargedLabel: text \"$19.99*\"", all);
        Assert.Contains("CloseButton: not active", all);
        Assert.Contains("Purchase failed: This server takes no payment", all);
        Assert.Equal("WeeklyFreeTrialMenuPage", Top(output.Skip(output.LastIndexOf("> screen") + 1).ToList()));
    }

    // Job: with the weekly plan on, a returning player (the seed's "remy": the free trial used, premium run out) meets
    // the renewal page on the first top page: it fetches the plans and shows the monthly prices of the guitar and of all
    // instruments; the toggle switches to all instruments, whose renewal is that plan's payment page, declined.
    [Fact]
    public void AReturningPlayerIsOfferedTheMonthlyPlans()
    {
        server.Store.Settings["disabled_features"] = new System.Text.Json.Nodes.JsonArray("weekly_plan");
        server.Store.AddSeedAccounts(Path.Combine(AppContext.BaseDirectory, "data"));
        List<List<string>> screens = Run("remy", @"
frames 30
screen
press WeeklyPlanReturningUser.ToggleInstruments
press WeeklyPlanReturningUser.OnRenewSubscriptionClicked
frames 30
screen" + Payment);
        Assert.Contains("    SingleInstrumentPrice: text \"12.99 USD\"", screens[0]);
        Assert.Contains("    AllInstrumentsPrice: text \"19.99 USD\"", screens[0]);
        Assert.Contains("    AllInstruments: active", screens[1]);
        Assert.Contains("    PremiumAmountChargedLabel: text \"$19.99*\"", screens[1]);
        Assert.Contains("    Message: text \"Purchase failed: This server takes no payment\"", screens[2]);
        NoException();
    }

    // Job: the ad lessons load from the server's content CDN; a free player's lesson starts with an ad due, and the
    // ad page shows the ad of the lesson's set.
    [Fact]
    public void AFreePlayersLessonStartsWithAnAd()
    {
        Onboarded("ann");
        Run("ann@example.com", "frames 30");
        Assert.False(AdLessonController.Instance.IsPlaybackAllowed());
        AdLessonController.Instance.ShowAd();
        EngineLoop.Run(30);
        Assert.True(InterpolatedMenuPage<AdvertisementMenuPage>.Visible.Value);
        Assert.Equal("Play every song", MenuPage<AdvertisementMenuPage>.Instance.AdvertisementUI.titleText.text);
    }

    // Rule: a subscribed player's playback is never held for an ad.
    [Fact]
    public void ASubscribedPlayerIsShownNoAd()
    {
        server.Store.GrantSubscription(Onboarded("ann"), "monthly", "guitar", DateTime.UtcNow.AddDays(30));
        Run("ann@example.com", "frames 30");
        Assert.True(AdLessonController.Instance.adsManager.LessonsAvailable);
        Assert.True(AdLessonController.Instance.IsPlaybackAllowed());
    }
}

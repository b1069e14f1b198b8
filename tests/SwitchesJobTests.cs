using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// The pages behind the remote switches (the remote-config variables of VariableDeclarations) as a user meets them
// once the service turns the switches on: the game started as the Player starts it, the user's input through the
// Player's commands, the game's server stand-in in-process on a free port. The switches are set as the game's own
// variables menu sets them (an override) and cleared after each test. None of them lets a purchase or trial through.
[Collection("Engine")]
public class SwitchesJobTests : JobRun
{
    public override void Dispose()
    {
        base.Dispose();
        VariableDeclarations.Reset();
    }

    const string Shop = @"
press TopMenuButton[Settings].OnClicked
press BottomMenuButton[Profile].OnClicked
frames 10
press ProfileSettingsMenuPage.OpenShop
frames 60
screen";

    // Job: with the daily lesson and the new home screen on, a home link opens the new home screen with the server's
    // home rows, whose Premium song opens the shop; on the voice it opens the voice's home.
    [Fact]
    public void AHomeLinkOpensTheNewHomeScreenAndTheVoicesHome()
    {
        VariableDeclarations.Retention.DailyLesson.SetValueOverride(true);
        VariableDeclarations.Engagement.NewHomeScreen.SetValueOverride(true);
        Onboarded("ann");
        List<List<string>> screens = Run("ann", @"
link privaren://home
frames 60
screen
press HomeContentItem[Open D].button
frames 30
screen
key Escape
press TopMenuButton[Settings].OnClicked
press BottomMenuButton[Game].OnClicked
press GameSettingsMenuPage.SelectInstrument Voice
frames 150
link privaren://home
frames 30
screen");
        Assert.Equal("NewHomeMenuPage", Top(screens[0]));
        Assert.Contains("    shows: \"Start here\"", screens[0]);
        Assert.Contains("    shows: \"Welcome\"", screens[0]);
        Assert.Equal("ShopMenuPage", Top(screens[1]));
        Assert.Equal("HomeVoiceMenuPage", Top(screens[2]));
        Assert.Contains(screens[2], l => l.Contains("Headline: text \"Hi ann!"));
        NoException();
    }

    // Rule: with the transcription choices by level, the locked ones faded, a player who has since reached level 4
    // sees the page shown again with all four choices in their own colours.
    [Fact]
    public void TheTranscriptionChoicesFadedAtLevelThreeShowAgainInTheirColoursAtLevelFour()
    {
        const YouTubeTranscriptionChoicesMode byLevel = YouTubeTranscriptionChoicesMode.LevelDependentWithShowInActive;
        VariableDeclarations.Retention.YouTubeTranscriptionChoicesMode.SetValueOverride((int)byLevel);
        Onboarded("ann");
        Run("ann", "frames 10");
        YouTubeTranscriptionLevelMenuPage.Show(byLevel);
        var advanced = (UnityEngine.GameObject)typeof(YouTubeTranscriptionLevelMenuPage).GetField("advancedMelodyButton",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(MenuPage<YouTubeTranscriptionLevelMenuPage>.Instance);
        // The button's art, which the blank placeholder lacks.
        UnityEngine.UI.Image art = advanced.AddComponent<UnityEngine.UI.Image>();
        YouTubeTranscriptionLevelMenuPage.Show(byLevel);
        Assert.Equal(0.3f, art.color.a, 3);

        ProfileManager.Instance.Current.SetSkillLevel(4, "Lead");
        ProfileManager.Instance.Current.SetSkillLevel(4, "Rhythm");
        YouTubeTranscriptionLevelMenuPage.Show(byLevel);

        Assert.Equal(UnityEngine.Color.white, art.color);
    }

    // Job: with the delayed sign-up on, "play now" plays on the device's own account; buying asks for an account
    // first (the page checks the e-mail, the server refuses a taken one), then the purchase goes on to the payment
    // page, which the server declines.
    [Fact]
    public void PlayNowMakesTheAccountWhenBuying()
    {
        VariableDeclarations.Activation.DelayedSignup.SetValueOverride(true);
        Onboarded("lapsed");
        List<List<string>> screens = Run(@"frames 20
screen
press AuthStartUpMenuPage.OnPlayNowButtonClick
frames 60
press OnboardingInstrumentMenuPage.SetInstrument Guitar
frames 20
press GenericChoicePopup.OnButtonClicked 1
frames 60
press OnboardingSkillsMenuPage.SetSkillLevel Newbie
frames 60
press TunerIntroMenuPage.OnSkipClicked
frames 120
key Escape" + Shop + @"
press ShopItemView[12.99].OnButtonClick
frames 30
type CreateAccountMenuPage.EmailInput pat@example
type CreateAccountMenuPage.PasswordInput secret
type CreateAccountMenuPage.UsernameInput pat
press CreateAccountMenuPage.SignupButtonClicked
frames 10
screen
type CreateAccountMenuPage.EmailInput lapsed@example.com
press CreateAccountMenuPage.SignupButtonClicked
frames 60
screen
type CreateAccountMenuPage.EmailInput pat@example.com
press CreateAccountMenuPage.SignupButtonClicked
frames 90
screen" + Payment);
        Assert.Contains("    PlayNowButton: active", screens[0]);
        Assert.Contains("    SignupButton: not active", screens[0]);
        Assert.Equal("CreateAccountMenuPage", Top(screens[2]));
        Assert.Contains("    shows: \"You have to enter a valid email address\"", screens[2]);
        Assert.Contains("    shows: \"This email is already in use, please choose a different one.\"", screens[3]);
        Assert.Equal("AndroidPaymentUI", Top(screens[4]));
        Assert.Contains("    EmailInput: field \"pat@example.com\"", screens[4]);
        Assert.Equal("pat", server.Store.FindByEmailOrUsername("pat@example.com").Username);
        Assert.Contains("    Message: text \"Purchase failed: This server takes no payment\"", screens[5]);
        NoException();
    }

    // Job: with the free trial and the yearly plans billed monthly on, the shop is the trial page; starting the trial
    // is the payment page (its billing details explained: the monthly charge), which the server declines: no trial, no
    // premium.
    [Fact]
    public void TheFreeTrialOfferGoesThroughThePaymentAndIsDeclined()
    {
        VariableDeclarations.Revenue.FreeTrialEnabled.SetValueOverride(true);
        VariableDeclarations.Revenue.YearlyM.SetValueOverride(true);
        Onboarded("ann");
        List<List<string>> screens = Run("ann", Shop + @"
press FreeTrialMenuPage.OnSubscribeClicked
frames 60
press AndroidPaymentUI.ShowPaymentInfoPage
frames 30
screen
key Escape
frames 30" + Payment);
        Assert.Equal("FreeTrialMenuPage", Top(screens[0]));
        Assert.Contains("    TitleLabel: text \"Start 7-Day Free Premium Trial\"", screens[0]);
        Assert.Equal("PaymentDetailsVerticalPage", Top(screens[1]));
        Assert.Contains(screens[1], l => l.Contains("charge your card 10 USD every month"));
        Assert.Contains("    Message: text \"Purchase failed: This server takes no payment\"", screens[2]);
        Assert.Null(server.Store.FindByEmailOrUsername("ann").Premium);
        Assert.False(ProfileManager.Instance.Current.Subscription.IsPremiumActive());
    }

    // Job: with the licensed songs on for the guitar (and the trial and yearly plans), the shop is the licensed plans
    // page, Premium and Premium+; Premium+ goes to the payment page, which the server declines.
    [Fact]
    public void TheLicensedPlansAreOfferedAndDeclined()
    {
        VariableDeclarations.Retention.LicensedSongs.SetValueOverride(true);
        VariableDeclarations.Revenue.LicensedContentInstruments.SetValueOverride(new Dictionary<string, string> { { "0", "guitar" } });
        VariableDeclarations.Revenue.FreeTrialEnabled.SetValueOverride(true);
        VariableDeclarations.Revenue.YearlyM.SetValueOverride(true);
        Onboarded("ann");
        List<List<string>> screens = Run("ann", Shop + @"
press LicensedPremiumMenuPage.RightSubscribe
frames 60" + Payment);
        Assert.Equal("LicensedPremiumMenuPage", Top(screens[0]));
        Assert.Contains("    RightPremiumTypeLabel: text \"Premium+\"", screens[0]);
        Assert.Contains("    RightPriceLabel: text \"13.33\"", screens[0]);
        Assert.Contains("    Message: text \"Purchase failed: This server takes no payment\"", screens[1]);
        Assert.False(ProfileManager.Instance.Current.Subscription.LicensedContent);
    }

    // Job: with the licensed songs on for the bass, a new bass player's onboarding offers the server's song of each genre
    // it has, "Low A" (Rock); a genre it has none of chooses nothing; the song shows Continue, which goes on with the
    // onboarding (the tuner's introduction).
    [Fact]
    public void TheBassSongChoiceOffersItsSongAndGoesOn()
    {
        VariableDeclarations.Retention.LicensedSongs.SetValueOverride(true);
        VariableDeclarations.Revenue.LicensedContentInstruments.SetValueOverride(new Dictionary<string, string> { { "0", "bass" } });
        Start();
        SignUpAndChoose("lia", "secret", "Bass");
        Do("frames 20");
        if (MenuPage<GenericChoicePopup>.IsTopmost()) Do("press GenericChoicePopup.OnButtonClicked 1");
        FramesUntil(() => MenuPage<OnboardingSongMenuPage>.IsTopmost());
        List<string> screens = Texts(@"frames 10
screen
press OnboardingSongMenuPage.OnMenuItemSelected Pop
screen
press OnboardingSongMenuItem[Low A].songButton
screen
press OnboardingSongMenuPage.OnContinuePressed
frames 30");
        Assert.Contains("shows: \"Low A\"", screens[0]);
        Assert.Contains("continueButton: not active", screens[1]);
        Assert.Contains("continueButton: active", screens[2]);
        Assert.True(MenuPage<TunerIntroMenuPage>.IsTopmost());
        NoException();
    }

    // Job: with the licensed plans on, a player whose free trial was used (the seed's "remy") is offered no trial: the
    // licensed plans page shows Premium+ and "see other plans", the Premium plans; the yearly one goes to the payment
    // page, which the server declines.
    [Fact]
    public void APlayerWhoseTrialWasUsedSeesTheOtherPlans()
    {
        VariableDeclarations.Retention.LicensedSongs.SetValueOverride(true);
        VariableDeclarations.Revenue.LicensedContentInstruments.SetValueOverride(new Dictionary<string, string> { { "0", "guitar" } });
        VariableDeclarations.Revenue.FreeTrialEnabled.SetValueOverride(true);
        VariableDeclarations.Revenue.YearlyM.SetValueOverride(true);
        server.Store.AddSeedAccounts(Path.Combine(AppContext.BaseDirectory, "data"));
        List<List<string>> screens = Run("remy", Shop + @"
press LicensedPremiumMenuPage.ChangeSeenPlans
frames 10
screen
press LicensedPremiumMenuPage.RightSubscribe
frames 60" + Payment);
        Assert.Contains("    SeeOtherPlansButton: active", screens[0]);
        Assert.Contains("    RightPriceLabel: text \"13.33\"", screens[0]);
        Assert.Contains("    TitleLabel: text \"Get Premium for guitar\"", screens[1]);
        Assert.Contains("    LeftPriceLabel: text \"12.99\"", screens[1]);
        Assert.Contains("    RightPriceLabel: text \"10\"", screens[1]);
        Assert.Contains("    Message: text \"Purchase failed: This server takes no payment\"", screens[2]);
        NoException();
    }
}

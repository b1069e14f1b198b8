/// <summary>
/// Adds follow-up steps after the base rows are built. When a challenge is loaded, it logs an
/// analytics event with the challenge id and current instrument. It clears any pending notification
/// count on the challenge page and records the challenge as last seen. It fills the welcome popup
/// while the intro flag is unset.
/// </summary>
public class CurrentChallengeUI : ChallengeUI
{
    public ChallengeWelcomePopup WelcomePopup;
    
    protected override void Populate()
    {
        base.Populate();

        if (WeeklyChallenge != null)
        {
            Analytics.TrackEvent("Weekly Challenge Accessed", new System.Collections.Generic.Dictionary<string, object>()
            {
                { "Challenge Id", WeeklyChallenge.Id },
                { "Instrument", InstrumentSettings.LegacyCurrentInstrument.ApiString() }
            }, true, true);
            
            if (TopMenuPage<CurrentChallengeMenuPage>.NotificationHandler.NotificationCount > 0)
            {
                TopMenuPage<CurrentChallengeMenuPage>.NotificationHandler.NotificationCount = 0;
                CurrentChallengeMenuPage.Settings.LastSeenChallengeId = WeeklyChallenge.Id;
            }

            if (!TutorialFlags.IsWeeklyChallengeIntroduced)
            {
                WelcomePopup.Populate(WeeklyChallenge);
            }
        }
    }
}

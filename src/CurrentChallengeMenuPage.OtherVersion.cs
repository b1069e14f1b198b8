/*
 * Runs the page for the ongoing weekly challenge. A dummy profile sent to Show goes to account
 * creation first; any other profile opens the page and logs access analytics. Populate shows the
 * welcome popup once. When the challenge id differs from the last seen id stored for the
 * instrument, Populate sets the shared notification count to 1, and it fires ChallengeReadyEvent a
 * second later. Opening the page later clears that count and stores the id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Object = UnityEngine.Object;

public class CurrentChallengeMenuPage : ChallengeMenuPage<CurrentChallengeMenuPage>
{
    private const string CurrentId = "current";
    private const string LastSeenChallengePref = "LastSeenChallengeId";

    public ChallengeWelcomePopup WelcomePopup;

    public static event Action ChallengeReadyEvent;

    /// <summary>
    /// The value is kept in PlayerPrefs under a key that includes the instrument, so each
    /// instrument tracks its own last seen challenge. The setter saves right away.
    /// </summary>
    public string LastSeenChallengeId
    {
        get { return PlayerPrefs.GetString(GetChallengePrefKey(LastSeenChallengePref)); }
        set
        {
            PlayerPrefs.SetString(GetChallengePrefKey(LastSeenChallengePref), value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Static, so every instance of this page shares one notification count.
    /// </summary>
    public static NotificationData NotificationHandler = new NotificationData();
    
    public static void Show()
    {
        if (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
        {
            AnalyticsManager.TrackAccountModalShown("Weekly Challenge");
            AuthSignUpMenuBase<CreateAccountMenuPage>.Show(Show);
            return;
        }

        CreateInstance();
        Instance.ShowInstance();
    }

    private void ShowInstance()
    {
        SingletonBehaviour<MenuManager>.Instance.HideMenus(this);
        Open();
        if (Visible.Value && WeeklyChallenge != null)
        {
            Analytics.TrackEvent("Weekly Challenge Accessed", new Dictionary<string, object>
            {
                { "Challenge Id", WeeklyChallenge.Id },
                { "Instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument) }
            });
        }
    }

    protected override void Open()
    {
        base.Open();

        // The id is recorded only while a notification is pending, which happens after Populate
        // finds an id that differs from the stored one.
        if (WeeklyChallenge != null && NotificationHandler.NotificationCount > 0)
        {
            NotificationHandler.NotificationCount = 0;
            LastSeenChallengeId = WeeklyChallenge.Id;
        }

        ShowInstance(CurrentId);
    }

    protected override void Populate()
    {
        base.Populate();

        if (!UICache.IsWeeklyChallengeIntroduced)
        {
            WelcomePopup.Populate(WeeklyChallenge);
        }

        if (WeeklyChallenge != null && LastSeenChallengeId != WeeklyChallenge.Id)
        {
            NotificationHandler.NotificationCount = 1;
        }

        // Wait an extra bit to send the ready event so that the loading indicator has time to show up.
        this.DoAfterSeconds(1f, () =>
        {
            if (ChallengeReadyEvent != null) ChallengeReadyEvent();
        });
    }

    private string GetChallengePrefKey(string challengePref)
    {
        return challengePref + InstrumentEx.ApiString(ProfileManager.CurrentInstrument);
    }

    public override void OnBackPressed()
    {
        // Back on this page shows the exit question instead of using the base back handling.
        MenuManager.ShowExitQuestion();
    }
}

/*
 * Page for the current weekly challenge, fetched with the special id "current", which also drives
 * a notification count. Opening the page clears a pending count and stores the challenge id as
 * last seen for the current instrument. Populating sets the count to 1 when the loaded id differs
 * from the stored one, shows the welcome popup the first time, and raises ChallengeReadyEvent a
 * second later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CurrentChallengeMenuPage : ChallengeMenuPage<CurrentChallengeMenuPage>
{
    public static event System.Action ChallengeReadyEvent;

    private const string CurrentId = "current"; //special word retrieves 'current' challenge
    private const string LastSeenChallengePref = "LastSeenChallengeId";

    public static BindableInt NotificationHandler = new BindableInt();

    public string LastSeenChallengeId {
        get { return PlayerPrefs.GetString(GetChallengePrefKey(LastSeenChallengePref)); }
        set
        {
            PlayerPrefs.SetString(GetChallengePrefKey(LastSeenChallengePref), value);
            PlayerPrefs.Save();
        }
    }

    public static void Show()
    {
        CreateInstance();
        Instance.ShowInstance();
    }

    private void ShowInstance()
    {
        MenuManager.Instance.HideMenus(Instance);
        PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToNothing");

        Open();

        // Opening with an id not yet loaded clears WeeklyChallenge through Reload, so the event is
        // logged when an earlier load of "current" is kept or when the request has already
        // answered.
        if (Visible.Value && WeeklyChallenge != null)
        {
			Analytics.Log("Weekly Challenge Accessed", "Menu", String.Empty,
							 new Dictionary<string, string>{
				{ "Challenge Id", WeeklyChallenge.Id },
				{ "Instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument) }
			});
        }
    }

    protected override void Open()
    {
        base.Open();
        if (WeeklyChallenge != null && NotificationHandler.NotificationCount > 0)
        {
            NotificationHandler.NotificationCount = 0;
            LastSeenChallengeId = WeeklyChallenge.Id;
        }

        ShowInstance(CurrentId);
    }

    public ChallengeWelcomePopup WelcomePopup;

    protected override void Populate()
    {
        base.Populate();
        if (!WelcomePopup.IsIntroducedToWC)
        {
            WelcomePopup.Populate(WeeklyChallenge);
        }

        if (WeeklyChallenge != null && LastSeenChallengeId != WeeklyChallenge.Id)
        {
            NotificationHandler.NotificationCount = 1;
        }

        this.SafelyStartDelayedCoroutine(1f, () =>
        {
            if (ChallengeReadyEvent != null)
            {
                ChallengeReadyEvent();
            }
        });
    }

    /// <summary>
    /// Keys are per instrument, LastSeenChallengeId followed by the instrument's API string, so
    /// each instrument tracks its own last seen challenge.
    /// </summary>
    private string GetChallengePrefKey(string prefix)
    {
        return prefix + InstrumentEx.ApiString(ProfileManager.CurrentInstrument);
    }
}

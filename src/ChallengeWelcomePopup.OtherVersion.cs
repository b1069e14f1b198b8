/*
 * Presents a one-time weekly challenge introduction. Awake hides it, Populate colours it from the
 * challenge, sets the introduced flag and fades it in, and the play button logs an event and fades
 * it out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ChallengeColoring), typeof(Fader))]
public class ChallengeWelcomePopup : MonoBehaviour
{
    public Image Background;

    private Fader fader;

    void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Populate(Challenge weeklyChallenge)
    {
        GetComponent<ChallengeColoring>().Populate(weeklyChallenge);
        Background.color = weeklyChallenge.BackgroundColor;

        // CurrentChallengeMenuPage.Populate checks this flag, so after this call it stops
        // populating the popup.
        UICache.IsWeeklyChallengeIntroduced = true;

        fader = gameObject.GetComponent<Fader>();
        fader.Show();
    }

    /// <summary>
    /// fader is assigned only in Populate, so Populate must run before this button is pressed.
    /// </summary>
    public void OnLetsPlayButtonPressed()
    {
        Analytics.TrackEvent("Weekly Challenge Introduction", new Dictionary<string, object> { { "Instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument) } });
        fader.Hide();
    }
}

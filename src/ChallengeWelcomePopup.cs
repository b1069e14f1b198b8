/*
 * A one-time introduction popup for weekly challenges that colours itself from a challenge and
 * records in PlayerPrefs that the player has seen it. Populate must run before the play button
 * handler, because Populate is what fetches the Fader that the handler hides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ChallengeColoring), typeof(Fader))]
public class ChallengeWelcomePopup : MonoBehaviour
{
    //used as a bool
    private const string IsIntroducedToWCPref = "IsIntroducedToWC";
    private Fader fader;

    public bool IsIntroducedToWC
    {
        get { return PlayerPrefs.GetInt(IsIntroducedToWCPref, 0) != 0; }
        set
        {
            PlayerPrefs.SetInt(IsIntroducedToWCPref, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public Image Background;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Populate(WeeklyChallenge challenge)
    {
        GetComponent<ChallengeColoring>().Populate(challenge);
        Background.color = (Color)challenge.BackgroundColor;
        // The flag is set as soon as the popup is shown, not when it is dismissed, so leaving
        // before pressing play still counts as introduced.
        IsIntroducedToWC = true;
        fader = gameObject.GetComponent<Fader>();
        fader.Show();
    }

    public void OnLetsPlayButtonPressed()
    {
		Analytics.Log("Weekly Challenge Introduction", "Menu", String.Empty,
						 new Dictionary<string, string>{
			{ "Instrument", InstrumentEx.ApiString(ProfileManager.CurrentInstrument) }
		});
        fader.Hide();
    }
}
